using System;
using System.Security.Cryptography;
using System.Text;

namespace Evvanor.Common
{
    /// <summary>
    /// RSA encryption of short texts (keys, puzzle answers) for the holder of a private key: anyone encrypts
    /// with the public key named by Keys, only the holder of the private key decrypts.
    /// </summary>
    public static class AsymmetricEncryptor
    {
        /// <summary>
        /// The public key of this installation (its private half is not part of the program).
        /// </summary>
        private const string PublicKeyModulus = "ov+Qo1ASI6BZ5gIhLirDzRkkACioWn2AySPtGhpEOqMngd3A00fA1KonuzNqkqvhTAkUOYnGrAfT2UgdxEv6UAaRAIkbgHPgrt38CBgLh8oiFcSAOc/NEUh1mVkVUTXblY20MZsMyenkMOWGrMInrwBFT0Wr0Zsn9frMmNuTn1Wo5ubwjZzQ3Vcdg6cSoJ9JuU9wRn/5z2gCC2xIP6sCo5IF/EJfRIrFoa3UNuCerVZAs35EkWfgyyvnKm2jIH5WwoLqx+Pc75FmiP+ktLPa47V4fj2+xOBysE3BvVHVG2S5IozLZqP2miK2JVqxGiEK0NfXwNnmfBXjG929W5x6Mw==";

        public static string Encrypt(string text, Keys key)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(new RSAParameters { Modulus = Convert.FromBase64String(PublicKeyModulus), Exponent = Convert.FromBase64String("AQAB") });
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
            }
        }

        public static string Decrypt(string encryptedText, RSAParameters privateKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(privateKey);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encryptedText), true));
            }
        }
    }
}
