using System;
using System.Security.Cryptography;
using System.Text;

namespace SharedComponents.Common.Helpers
{
    /// <summary>
    /// Encryption of the licence data sent to the activation server and kept in the registry; SHA-256 hashes.
    /// The encryption is the vendor's, with a key shared only with its activation server: that key is no part
    /// of this project, and no key is read from anywhere. Encrypting and decrypting therefore refuse, so no
    /// activation or registry entry is accepted and the licence stays Standard.
    /// </summary>
    public static class CryptoHelper
    {
        private const string VENDOR_KEY_MISSING = "The vendor's licence encryption key is not part of this project.";

        /// <summary>
        /// Refuses: throws CryptographicException, the vendor's key is not part of this project
        /// </summary>
        public static string EncryptAsString(string data)
        {
            // Every call throws before data is used, so callers must catch CryptographicException.
            throw new CryptographicException(VENDOR_KEY_MISSING);
        }

        /// <summary>
        /// Refuses: throws CryptographicException, the vendor's key is not part of this project
        /// </summary>
        public static string DecryptFromString(string data)
        {
            throw new CryptographicException(VENDOR_KEY_MISSING);
        }

        /// <summary>
        /// SHA-256 hash of the text as hex digits
        /// </summary>
        public static string HashData(string data)
        {
            // Gives 64 uppercase hex digits with no separators, unlike
            // CommonHelper.GetStringSha256Hash. Null data throws.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
        }
    }
}
