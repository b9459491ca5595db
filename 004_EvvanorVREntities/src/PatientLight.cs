using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// What the lists of patients show: a patient's connection to an institution.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class PatientLight
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public DateTime HomeTherapyActiveTo { get; set; }

        [DataMember]
        public DateTime LastWorkoutTime { get; set; }

        [DataMember]
        public bool IsFlagged { get; set; }

        [DataMember]
        public DateTime FlagDismissedTime { get; set; }

        [DataMember]
        public bool IsSuspended { get; set; }

        [DataMember]
        public string AssignedTherapistId { get; set; }

        [DataMember]
        public DateTime LastMessageRecivedTime { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public string EncryptedInstitutionOnlyData { get; set; }

        [DataMember]
        public string EncryptedSharedData { get; set; }

        [DataMember]
        public List<long> ActiveTherapistTasks { get; set; }

        public string SerializeToString()
        {
            return EntitySerialization.SerializeToString(this);
        }
    }
}
