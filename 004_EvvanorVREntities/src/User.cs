using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Base of every kind of user the server converts its user entities to.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    [KnownType(typeof(Admin))]
    [KnownType(typeof(Therapist))]
    [KnownType(typeof(Patient))]
    [KnownType(typeof(Distributor))]
    [KnownType(typeof(Supplier))]
    [KnownType(typeof(Producer))]
    public abstract class User
    {
        public abstract UserType UserType { get; }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Mobile { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public bool IsPasswordChangeReminderEnabled { get; set; }

        [DataMember]
        public int PasswordChangeReminderTimeSpanInDays { get; set; }

        [DataMember]
        public DateTime LastTimePasswordChanged { get; set; }

        [DataMember]
        public DateTime GDPRConfirmationTime { get; set; }

        [DataMember]
        public List<AgreementAcceptance> Agreements { get; set; }

        [DataMember]
        public string SessionToken { get; set; }
    }
}
