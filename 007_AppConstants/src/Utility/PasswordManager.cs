using System;
using System.Linq;
using System.Security.Cryptography;

namespace Evvanor.VR.Shared.Utility
{
    /// <summary>
    /// Salted password hashes kept by the server, and the strength rule of the passwords users choose.
    /// </summary>
    public static class PasswordManager
    {
        private const int MinimalLength = 8;
        private const string Letters = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";

        public static string CreateSalt()
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return Convert.ToBase64String(salt);
        }

        public static string CreateHash(string password, string salt)
        {
            using (var hash = new Rfc2898DeriveBytes(password ?? "", System.Text.Encoding.UTF8.GetBytes(salt ?? ""), 10000))
            {
                return Convert.ToBase64String(hash.GetBytes(32));
            }
        }

        /// <summary>
        /// A password is strong when it has at least 8 characters with a lower-case letter, an upper-case letter and a digit.
        /// </summary>
        public static bool IsPasswordStrong(string password)
        {
            return password != null && password.Length >= MinimalLength
                && password.Any(char.IsLower) && password.Any(char.IsUpper) && password.Any(char.IsDigit);
        }

        public static string GenerateStrongPassword()
        {
            using (var random = RandomNumberGenerator.Create())
            {
                string password;
                do
                {
                    var bytes = new byte[MinimalLength];
                    random.GetBytes(bytes);
                    var alphabet = Letters + Digits;
                    password = new string(bytes.Select(b => alphabet[b % alphabet.Length]).ToArray());
                }
                while (!IsPasswordStrong(password));

                return password;
            }
        }
    }
}
