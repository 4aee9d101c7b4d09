using System;
using System.Security.Cryptography;
using System.Text;

namespace BellaTro.Ribbon.Login
{
    internal static class UserCredentialsExtensions
    {
        /// <summary>
        /// The same entropy must be used for encrypting and decrypting; changing it makes all
        /// stored credentials unreadable, and they then decrypt to empty strings.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.Unicode.GetBytes(@"ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Decrypts the UserCredentials.Username and UserCredentials.Password without mutating this UserCredentials object,
        /// instead a new UserCredentials object is created and returned.
        /// Values that cannot be decrypted are returned as empty strings.
        /// </summary>
        /// <returns>A new UserCredentials object with the username and password decrypted.</returns>
        public static UserCredentials Decrypt(this UserCredentials credentials)
        {
            // ServerName is copied unchanged; only username and password are encrypted.
            return new UserCredentials
            {
                Username = DecryptToString(credentials.Username),
                Password = DecryptToString(credentials.Password),
                ServerName = credentials.ServerName
            };
        }

        /// <summary>
        /// Encrypts the UserCredentials.Username and UserCredentials.Password without mutating this UserCredentials object,
        /// instead a new UserCredentials object is created and returned.
        /// </summary>
        /// <returns>A new UserCredentials object with the username and password encrypted.</returns>
        public static UserCredentials Encrypt(this UserCredentials credentials)
        {
            return new UserCredentials
            {
                Username = EncryptFromString(credentials.Username),
                Password = EncryptFromString(credentials.Password),
                ServerName = credentials.ServerName
            };
        }

        /// <summary>
        /// Decrypts a base64 encoded string encrypted with <see cref="EncryptFromString"/>.
        /// </summary>
        private static string DecryptToString(string encryptedString)
        {
            // Null, non-base64 input, or data protected by another Windows user or with other
            // entropy all end in the catch below.
            try
            {
                var encryptedBytes = Convert.FromBase64String(encryptedString);
                // CurrentUser scope ties the data to the Windows user account, so other accounts
                // cannot decrypt it.
                var decryptedBytes = ProtectedData.Unprotect(encryptedBytes, Entropy, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedBytes);
            }
            catch
            {
                // Missing, malformed or corrupted credentials are discarded.
                return string.Empty;
            }
        }

        /// <summary>
        /// Encrypts a string. To decrypt the string it is required to pass it along with the original issued entropy.
        /// The string entropy is not returned, but it can be easily obtained with the given entropy using the 
        /// Encoding.Unicode.GetString(..) method (so we do not have to save the entropy on the system explicitly).
        /// </summary>
        private static string EncryptFromString(string unencryptedString)
        {
            // UTF-16 encoding must match the Encoding.Unicode.GetString call used when decrypting.
            var unencryptedBytes = Encoding.Unicode.GetBytes(unencryptedString);
            var encryptedBytes = ProtectedData.Protect(unencryptedBytes, Entropy, DataProtectionScope.CurrentUser);
            // Base64 makes the encrypted bytes storable as a string; DecryptToString reverses this
            // first.
            return Convert.ToBase64String(encryptedBytes);
        }
    }
}
