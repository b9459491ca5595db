using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evvanor.Common
{
    /// <summary>
    /// Fast symmetric encryption: AES with the key and the IV taken straight from the hashes of the password (no salt,
    /// no key stretching), so the same data and password always give the same bytes. The encryption of a text can so
    /// serve as the key of other data (the licence data file is encrypted with the encryption of its owner's ids).
    /// </summary>
    public static class SymmetricEncryptor
    {
        public static byte[] FastEncrypt(string text, string password)
        {
            return FastEncrypt(Encoding.UTF8.GetBytes(text), password);
        }

        public static byte[] FastEncrypt(byte[] data, string password)
        {
            return Transform(data, Encoding.UTF8.GetBytes(password), true);
        }

        public static string FastDecrypt(byte[] data, byte[] key)
        {
            return Encoding.UTF8.GetString(Transform(data, key, false));
        }

        private static byte[] Transform(byte[] data, byte[] password, bool encrypt)
        {
            using (var aes = Aes.Create())
            using (var sha256 = SHA256.Create())
            using (var md5 = MD5.Create())
            {
                aes.Key = sha256.ComputeHash(password);
                aes.IV = md5.ComputeHash(password);
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (var output = new MemoryStream())
                {
                    using (var stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    return output.ToArray();
                }
            }
        }

        public static byte[] FastDecrypt(byte[] data, string password)
        {
            return Transform(data, Encoding.UTF8.GetBytes(password), false);
        }

        /// <summary>
        /// The text encrypted with the program's own key, as Base64: the same text always gives the same result,
        /// so a password kept this way is checked by encrypting the one typed.
        /// </summary>
        public static string Encrypt(string text)
        {
            return System.Convert.ToBase64String(FastEncrypt(text, Keys.secondaryKey.ToString()));
        }

        /// <summary>
        /// The text of a Base64 encryption made by Encrypt.
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            return Encoding.UTF8.GetString(FastDecrypt(System.Convert.FromBase64String(encryptedText), Keys.secondaryKey.ToString()));
        }
    }
}
