using System;
using System.Linq;
using System.Security.Cryptography;
using Evvanor.Common.Utility;
using System.Net.Mail;
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Evvanor.VR.WebServicesClient.Server
{
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "Patient", Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Patient : PatientSearchResult, IPatient, ILocalUser
    {
        /// <summary>
        /// Returns true if specified patient ID is anonymous.
        /// </summary>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public static bool IsPatientAnonymous(string patientId)
        {
            return patientId != null && patientId.Contains("#");
        }

        /// <summary>
        /// true if this is and ID that exists only on the client and will not be sent to server
        /// </summary>
        public bool IsLocalOnly { get { return User.IsUserLocalOnly(this.ID); } }
        public bool IsAnonymous
        {
            get
            {
                return IsPatientAnonymous(this.ID);
            }
        }

        public string DisplayedName
        {
            get
            {
                if (IsAnonymous ||
                    string.IsNullOrWhiteSpace(this.FullName))
                    return this.ID;
                else
                    return this.FullName;
            }
        }

        public DateTime GetHomeTherapyActiveTo(string adminID)
        {
            var inv = string.IsNullOrEmpty(this.xInventory) ? null : XElement.Parse(xInventory);
            if (!string.IsNullOrEmpty(this.xInventory)
                && inv.Elements("HomeTherapy").FirstOrDefault(i => i.Attribute("AdminId").Value == adminID) != null
                )
            {
                var node = inv.Elements("HomeTherapy").FirstOrDefault(i => i.Attribute("AdminId").Value == adminID);
                return Convert.ToDateTime(node.Attribute("ActiveTo").Value);
            }
            else
                return DateTime.Today;
        }

        [OptionalField]
        string AdditionalInfoField;
        [DataMember]
        public string AdditionalInfo
        {
            get { return this.AdditionalInfoField; }
            set { if ((object.ReferenceEquals(this.AdditionalInfoField, value) != true)) { this.AdditionalInfoField = value; this.RaisePropertyChanged("AdditionalInfo"); } }
        }

        [OptionalField]
        int BodyHeightField;
        [DataMember]
        public int BodyHeight
        {
            get { return this.BodyHeightField; }
            set { if ((this.BodyHeightField.Equals(value) != true)) { this.BodyHeightField = value; this.RaisePropertyChanged("BodyHeight"); } }
        }

        [OptionalField]
        double BodyWeightField;
        [DataMember]
        public double BodyWeight
        {
            get { return this.BodyWeightField; }
            set { if ((this.BodyWeightField.Equals(value) != true)) { this.BodyWeightField = value; this.RaisePropertyChanged("BodyWeight"); } }
        }

        [OptionalField]
        string EncryptedInstitutionOnlyDataField;
        [DataMember]
        public string EncryptedInstitutionOnlyData
        {
            get { return this.EncryptedInstitutionOnlyDataField; }
            set { if ((object.ReferenceEquals(this.EncryptedInstitutionOnlyDataField, value) != true)) { this.EncryptedInstitutionOnlyDataField = value; this.RaisePropertyChanged("EncryptedInstitutionOnlyData"); } }
        }

        [OptionalField]
        string EncryptedPatientOnlyDataField;
        [DataMember]
        public string EncryptedPatientOnlyData
        {
            get { return this.EncryptedPatientOnlyDataField; }
            set { if ((object.ReferenceEquals(this.EncryptedPatientOnlyDataField, value) != true)) { this.EncryptedPatientOnlyDataField = value; this.RaisePropertyChanged("EncryptedPatientOnlyData"); } }
        }

        [OptionalField]
        string EncryptedSharedDataField;
        [DataMember]
        public string EncryptedSharedData
        {
            get { return this.EncryptedSharedDataField; }
            set { if ((object.ReferenceEquals(this.EncryptedSharedDataField, value) != true)) { this.EncryptedSharedDataField = value; this.RaisePropertyChanged("EncryptedSharedData"); } }
        }

        [OptionalField]
        string ExtIdField;
        [DataMember]
        public string ExtId
        {
            get { return this.ExtIdField; }
            set { if ((object.ReferenceEquals(this.ExtIdField, value) != true)) { this.ExtIdField = value; this.RaisePropertyChanged("ExtId"); } }
        }

        [OptionalField]
        string ExtId2Field;
        [DataMember]
        public string ExtId2
        {
            get { return this.ExtId2Field; }
            set { if ((object.ReferenceEquals(this.ExtId2Field, value) != true)) { this.ExtId2Field = value; this.RaisePropertyChanged("ExtId2"); } }
        }

        [OptionalField]
        DateTime LastTimeMessageReadField;
        [DataMember]
        public DateTime LastTimeMessageRead
        {
            get { return this.LastTimeMessageReadField; }
            set { if ((this.LastTimeMessageReadField.Equals(value) != true)) { this.LastTimeMessageReadField = value; this.RaisePropertyChanged("LastTimeMessageRead"); } }
        }

        [OptionalField]
        DateTime LastTimeMessageRecivedField;
        [DataMember]
        public DateTime LastTimeMessageRecived
        {
            get { return this.LastTimeMessageRecivedField; }
            set { if ((this.LastTimeMessageRecivedField.Equals(value) != true)) { this.LastTimeMessageRecivedField = value; this.RaisePropertyChanged("LastTimeMessageRecived"); } }
        }

        [OptionalField]
        string SockInfoField;
        [DataMember]
        public string SockInfo
        {
            get { return this.SockInfoField; }
            set { if ((object.ReferenceEquals(this.SockInfoField, value) != true)) { this.SockInfoField = value; this.RaisePropertyChanged("SockInfo"); } }
        }

        [OptionalField]
        string xInventoryField;
        [DataMember]
        public string xInventory
        {
            get { return this.xInventoryField; }
            set { if ((object.ReferenceEquals(this.xInventoryField, value) != true)) { this.xInventoryField = value; this.RaisePropertyChanged("xInventory"); } }
        }

        [OptionalField]
        string xSettingsField;
        [DataMember]
        public string xSettings
        {
            get { return this.xSettingsField; }
            set { if ((object.ReferenceEquals(this.xSettingsField, value) != true)) { this.xSettingsField = value; this.RaisePropertyChanged("xSettings"); } }
        }

        public static Patient Fake()
        {
            return new Patient
            {
                FirstName = "John",
                LastName = "Doe",
                ExtId = "91111534032",
                ExtId2 = "0006",
                BodyHeight = 166,
                BodyWeight = 50.0
            };
        }

        public override object Clone()
        {
            var cloned = new Patient();
            StaticHelpers.CopyProperties(this, cloned);
            return cloned;
        }

        public string SerializeToString()
        {
            // can't encrypt on demand since clone can be set with null ID
            // which throws exceptions in encryption functions
            var cloned = (Patient)this.Clone();
            cloned.OnSerialize();
            return Serialization.SerializeToString(cloned);
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext c)
        {
            OnDeserialize();
        }

        [OnSerializing]
        public void OnSerialize(StreamingContext c)
        {
            OnSerialize();
        }

        [OnSerialized]
        private void OnSerializedRestore(StreamingContext c)
        {
            OnDeserialize();
        }

        public void OnDeserialize()
        {
            DecryptPatientOnlyData();
            DecryptInstitutionOnlyData();
            DecryptSharedData();
        }

        public void OnSerialize()
        {
            EncryptPatientOnlyData();
            EncryptInstitutionOnlyData();
            EncryptSharedData();
        }

        void EncryptSharedData()
        {
            EncryptedSharedData = PatientEncryptionUtility.EncryptSharedData(new PatientEncryptionUtility.SharedData
            {
                FirstName = this.FirstName,
                LastName = this.LastName
            });
            this.FirstName = LastName = string.Empty;
        }

        void EncryptInstitutionOnlyData()
        {
            EncryptedInstitutionOnlyData = PatientEncryptionUtility.EncryptInstitutionOnlyData(new PatientEncryptionUtility.InstitutionOnlyData
            {
                ExtId = this.ExtId,
                ExtId2 = this.ExtId2
            });
            this.ExtId = ExtId2 = string.Empty;
        }

        void EncryptPatientOnlyData()
        {
            EncryptedPatientOnlyData = PatientEncryptionUtility.EncryptPatientOnlyData(new Evvanor.Common.Utility.PatientEncryptionUtility.PatientOnlyData
            {
                BirthDate = this.BirthDate,
                BodyHeight = BodyHeight,
                BodyWeight = BodyWeight,
                Country = this.Country,
                Email = this.Email,
                Language = this.Language,
                Mobile = this.Mobile,
                Phone = this.Phone,
                Sex = this.Sex.ToString()
            });
            this.Email = this.Mobile = this.Phone = this.Language = this.Country = string.Empty;
            this.Sex = Sex.Male;
            this.BodyWeight = this.BodyHeight = 0;
            this.BirthDate = new DateTime(1950, 1, 1);

        }

        public void DecryptSharedData()
        {
            PatientEncryptionUtility.SharedData sharedData;
            if (PatientEncryptionUtility.TryDecryptSharedData(this.EncryptedSharedData, out sharedData))
            {
                this.FirstName = sharedData.FirstName;
                this.LastName = sharedData.LastName;
            }
        }

        public void DecryptInstitutionOnlyData()
        {
            PatientEncryptionUtility.InstitutionOnlyData instOnlyData;
            if (PatientEncryptionUtility.TryDecryptInstitutionOnlyData(this.EncryptedInstitutionOnlyData, out instOnlyData))
            {
                this.ExtId = instOnlyData.ExtId;
                this.ExtId2 = instOnlyData.ExtId2;
            }
        }

        public void DecryptPatientOnlyData()
        {
            Evvanor.Common.Utility.PatientEncryptionUtility.PatientOnlyData pod;
            if (PatientEncryptionUtility.TryDecryptPatientOnlyData(this.EncryptedPatientOnlyData, out pod))
            {
                this.Email = pod.Email;
                this.Mobile = pod.Mobile;
                this.Phone = pod.Phone;
                this.Language = pod.Language;
                this.Sex = StaticHelpers.ParseEnum<Sex>(pod.Sex);
                this.BirthDate = pod.BirthDate;
                this.BodyHeight = pod.BodyHeight;
                this.BodyWeight = pod.BodyWeight;
                this.Country = pod.Country;
            }
        }

        public bool IsSelected { get; set; }
    }
}
