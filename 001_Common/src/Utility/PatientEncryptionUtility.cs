using System;
using System.Text;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Encrypts a patient's personal data, split by who may read it: the data only the patient's own panels and
    /// therapists show (contact, body), the institution's own ids, and the name shared by both. Each part is
    /// serialized to XML and encrypted with its own key into a base64 string, as the Patients table keeps it.
    /// </summary>
    public static class PatientEncryptionUtility
    {
        private const string PatientOnlyDataKey = "PATIENT_ONLY_DATA_KEY_PLACEHOLDER";
        private const string InstitutionOnlyDataKey = "INSTITUTION_ONLY_DATA_KEY_PLACEHOLDER";
        private const string SharedDataKey = "SHARED_DATA_KEY_PLACEHOLDER";

        public class PatientOnlyData
        {
            public string Language { get; set; }
            public string Sex { get; set; }
            public DateTime BirthDate { get; set; }
            public int BodyHeight { get; set; }
            public double BodyWeight { get; set; }
            public string Mobile { get; set; }
            public string Phone { get; set; }
            public string Email { get; set; }
            public string Country { get; set; }
        }

        public class InstitutionOnlyData
        {
            public string ExtId { get; set; }
            public string ExtId2 { get; set; }
        }

        public class SharedData
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public static string EncryptPatientOnlyData(PatientOnlyData data)
        {
            return Encrypt(data, PatientOnlyDataKey);
        }

        public static string EncryptInstitutionOnlyData(InstitutionOnlyData data)
        {
            return Encrypt(data, InstitutionOnlyDataKey);
        }

        public static string EncryptSharedData(SharedData data)
        {
            return Encrypt(data, SharedDataKey);
        }

        private static string Encrypt<T>(T data, string key)
        {
            var xml = Serialization.SerializeToString(data);
            return Convert.ToBase64String(SymmetricEncryptor.FastEncrypt(Encoding.UTF8.GetBytes(xml), key));
        }

        public static bool TryDecryptPatientOnlyData(string encrypted, out PatientOnlyData data)
        {
            return TryDecrypt(encrypted, PatientOnlyDataKey, out data);
        }

        public static bool TryDecryptInstitutionOnlyData(string encrypted, out InstitutionOnlyData data)
        {
            return TryDecrypt(encrypted, InstitutionOnlyDataKey, out data);
        }

        public static bool TryDecryptSharedData(string encrypted, out SharedData data)
        {
            return TryDecrypt(encrypted, SharedDataKey, out data);
        }

        /// <summary>
        /// Reads a part encrypted by Encrypt; false (and no data) for an empty or unreadable one.
        /// </summary>
        private static bool TryDecrypt<T>(string encrypted, string key, out T data)
        {
            data = default(T);
            if (string.IsNullOrEmpty(encrypted))
            {
                return false;
            }

            try
            {
                var xml = SymmetricEncryptor.FastDecrypt(Convert.FromBase64String(encrypted), Encoding.UTF8.GetBytes(key));
                data = Serialization.FromString<T>(xml);
                return data != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
