using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Evvanor.VR.Entities
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Evvanor.VR.Entities")]
    public class Patient : PatientSearchResult
    {
        public override UserType UserType
        {
            get { return UserType.Patient; }
        }

        [DataMember]
        public string AdditionalInfo { get; set; }

        [DataMember]
        public int BodyHeight { get; set; }

        [DataMember]
        public double BodyWeight { get; set; }

        [DataMember]
        public string EncryptedInstitutionOnlyData { get; set; }

        [DataMember]
        public string EncryptedPatientOnlyData { get; set; }

        [DataMember]
        public string EncryptedSharedData { get; set; }

        [DataMember]
        public string ExtId { get; set; }

        [DataMember]
        public string ExtId2 { get; set; }

        [DataMember]
        public DateTime LastTimeMessageRead { get; set; }

        [DataMember]
        public DateTime LastTimeMessageRecived { get; set; }

        [DataMember]
        public string SockInfo { get; set; }

        [DataMember]
        public string xInventory { get; set; }

        [DataMember]
        public string xSettings { get; set; }

        /// <summary>
        /// Replaces every null string property with an empty string, before the patient is written to the database.
        /// </summary>
        public void EliminateNullFields()
        {
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType == typeof(string) && property.CanRead && property.CanWrite
                    && property.GetIndexParameters().Length == 0 && property.GetValue(this) == null)
                {
                    property.SetValue(this, string.Empty);
                }
            }
        }

        public string SerializeToString()
        {
            return EntitySerialization.SerializeToString(this);
        }
    }
}
