using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SharedComponents.Common.Helpers
{
    /// <summary>
    /// AES encryption of the licence data sent to the activation server and kept in the registry; SHA-256 hashes.
    /// The key is the vendor's, shared with the activation server: it is read from the app setting
    /// "LicenceEncryptionKey" and is no part of the code. Without it nothing is encrypted or decrypted,
    /// so no activation is accepted and the licence stays Standard.
    /// </summary>
    public static class CryptoHelper
    {
        private const string KEY_APP_SETTING = "LicenceEncryptionKey";
        private const int IV_LENGTH = 16;

        /// <summary>
        /// Encrypts the text. The same text gives the same result (client keys are compared), and the
        /// IV, a keyed hash of the text, lets <see cref="DecryptFromString"/> refuse altered data.
        /// </summary>
        public static string EncryptAsString(string data)
        {
            using (Aes aes = CreateAes())
            {
                byte[] plain = Encoding.UTF8.GetBytes(data);
                byte[] iv = GetIv(aes.Key, plain);

                return Convert.ToBase64String(iv.Concat(aes.EncryptCbc(plain, iv)).ToArray());
            }
        }

        /// <summary>
        /// Decrypts text made by <see cref="EncryptAsString"/>; throws CryptographicException for altered data or another key
        /// </summary>
        public static string DecryptFromString(string data)
        {
            using (Aes aes = CreateAes())
            {
                byte[] bytes = Convert.FromBase64String(data);
                byte[] iv = bytes.Take(IV_LENGTH).ToArray();
                byte[] plain = aes.DecryptCbc(bytes.Skip(IV_LENGTH).ToArray(), iv);

                if (!iv.SequenceEqual(GetIv(aes.Key, plain)))
                {
                    throw new CryptographicException();
                }

                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// SHA-256 hash of the text as hex digits
        /// </summary>
        public static string HashData(string data)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
        }

        private static Aes CreateAes()
        {
            string key = ConfigurationManager.AppSettings[KEY_APP_SETTING];
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException($"The app setting {KEY_APP_SETTING} is missing.");
            }

            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }

        private static byte[] GetIv(byte[] key, byte[] plain)
        {
            return HMACSHA256.HashData(key, plain).Take(IV_LENGTH).ToArray();
        }
    }
}
