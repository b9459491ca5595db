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
    public class PatientLight : ILocalUser, IPatient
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

        public string FullName
        {
            get { return string.Format("{0} {1}", FirstName, LastName).Trim(); }
        }

        public bool IsAnonymous
        {
            get { return Patient.IsPatientAnonymous(ID); }
        }

        /// <summary>
        /// The name the lists show: the full name, or the id of an anonymous or unnamed patient.
        /// </summary>
        public string DisplayedName
        {
            get { return IsAnonymous || string.IsNullOrWhiteSpace(FullName) ? ID : FullName; }
        }

        public bool IsSelected { get; set; }

        /// <summary>The patient's home therapy ends within a week.</summary>
        public bool IsThereHomeTherapyAlert
        {
            get { return HomeTherapyActiveTo > DateTime.Now && HomeTherapyActiveTo <= DateTime.Now.AddDays(7); }
        }

        /// <summary>The server flagged the patient for low activity.</summary>
        public bool IsThereLowActivityAlert
        {
            get { return IsFlagged; }
        }

        /// <summary>A message came from the patient after the therapist last dismissed the patient's alerts.</summary>
        public bool IsThereMessageAlert
        {
            get { return LastMessageRecivedTime > FlagDismissedTime; }
        }

        /// <summary>The patient has therapist tasks not done yet.</summary>
        public bool IsThereTherapistTaskAlert
        {
            get { return ActiveTherapistTasks != null && ActiveTherapistTasks.Count > 0; }
        }

        public bool IsThereAnyAlert
        {
            get { return IsThereHomeTherapyAlert || IsThereLowActivityAlert || IsThereMessageAlert; }
        }

        /// <summary>
        /// Takes the values of an updated copy of the patient (the list keeps showing this object).
        /// </summary>
        public void CopyFrom(PatientLight other)
        {
            ID = other.ID;
            FirstName = other.FirstName;
            LastName = other.LastName;
            HomeTherapyActiveTo = other.HomeTherapyActiveTo;
            LastWorkoutTime = other.LastWorkoutTime;
            IsFlagged = other.IsFlagged;
            FlagDismissedTime = other.FlagDismissedTime;
            IsSuspended = other.IsSuspended;
            AssignedTherapistId = other.AssignedTherapistId;
            LastMessageRecivedTime = other.LastMessageRecivedTime;
            CreationTime = other.CreationTime;
            EncryptedInstitutionOnlyData = other.EncryptedInstitutionOnlyData;
            EncryptedSharedData = other.EncryptedSharedData;
            ActiveTherapistTasks = other.ActiveTherapistTasks;
            ExtId = other.ExtId;
            ExtId2 = other.ExtId2;
        }
    }
}
