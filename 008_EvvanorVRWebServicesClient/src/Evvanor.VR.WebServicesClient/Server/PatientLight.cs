using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Evvanor.Common.Utility;

namespace Evvanor.VR.WebServicesClient.Server
{
    /// <summary>
    /// A patient as the patient list shows it; names and external ids come encrypted and are read by OnDeserialize.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class PatientLight : ILocalUser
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
        public ObservableCollection<long> ActiveTherapistTasks { get; set; }

        public string ExtId { get; set; }

        public string ExtId2 { get; set; }

        public bool IsLocalOnly
        {
            get { return User.IsUserLocalOnly(ID); }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            OnDeserialize();
        }

        /// <summary>
        /// Reads the names and the external ids from their encrypted forms.
        /// </summary>
        public void OnDeserialize()
        {
            PatientEncryptionUtility.SharedData sharedData;
            if (PatientEncryptionUtility.TryDecryptSharedData(EncryptedSharedData, out sharedData))
            {
                FirstName = sharedData.FirstName;
                LastName = sharedData.LastName;
            }

            PatientEncryptionUtility.InstitutionOnlyData institutionOnlyData;
            if (PatientEncryptionUtility.TryDecryptInstitutionOnlyData(EncryptedInstitutionOnlyData, out institutionOnlyData))
            {
                ExtId = institutionOnlyData.ExtId;
                ExtId2 = institutionOnlyData.ExtId2;
            }
        }

        public string SerializeToString()
        {
            return Serialization.SerializeToString(this);
        }
    }
}
