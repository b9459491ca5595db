using System;
using System.Runtime.Serialization;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// The institution (clinic) that holds the subscription; its therapists and patients belong to it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Admin : Facility
    {
        [DataMember]
        public string xSubscription { get; set; }

        [DataMember]
        public int HomeSubscriptionDaysLeft { get; set; }

        [DataMember]
        public DateTime FaceRecognitionActiveTo { get; set; }

        [DataMember]
        public DateTime CreditCardValidThru { get; set; }

        [DataMember]
        public DateTime SubscriptionPlanTrialUntil { get; set; }

        [DataMember]
        public string SubscriptionId { get; set; }

        [DataMember]
        public string CustomerId { get; set; }

        [DataMember]
        public long OfflineServerHardwareId { get; set; }

        /// <summary>
        /// The subscription read from xSubscription (the patient-panel instances the admin may run).
        /// </summary>
        public Subscription Subscription
        {
            get { return string.IsNullOrEmpty(xSubscription) ? new Subscription() : new Subscription(xSubscription); }
        }

        public static Admin Fake()
        {
            return new Admin
            {
                ID = "admin",
                InstitutionName = "Clinic",
                FirstName = "John",
                LastName = "Doe",
                Address = "Main Street 1",
                City = "Springfield",
                PostalCode = "00000",
                Email = "clinic@example.com"
            };
        }
    }
}
