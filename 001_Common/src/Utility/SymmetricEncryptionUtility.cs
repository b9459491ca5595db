namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Symmetric encryption of data exchanged under a key both sides know (the training room's TCP channel):
    /// SymmetricEncryptor's fast AES with the key as the password.
    /// </summary>
    public class SymmetricEncryptionUtility
    {
        private readonly string key;

        public SymmetricEncryptionUtility(string key)
        {
            this.key = key;
        }

        public byte[] Encrypt(byte[] data)
        {
            return SymmetricEncryptor.FastEncrypt(data, key);
        }

        public byte[] Decrypt(byte[] data)
        {
            return SymmetricEncryptor.FastDecrypt(data, key);
        }
    }
}
