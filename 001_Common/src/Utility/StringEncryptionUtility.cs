using System;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Texts kept encrypted in the settings (SymmetricEncryptor's Base64 encryption with the program's key).
    /// </summary>
    public static class StringEncryptionUtility
    {
        public static string Encrypt(string text)
        {
            return SymmetricEncryptor.Encrypt(text);
        }

        /// <summary>
        /// Decrypts the text; false (and an empty result) when it is missing or is no such encryption.
        /// </summary>
        public static bool Decrypt(string encryptedText, out string text)
        {
            text = string.Empty;
            if (string.IsNullOrEmpty(encryptedText))
            {
                return false;
            }

            try
            {
                text = SymmetricEncryptor.Decrypt(encryptedText);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }
    }
}
