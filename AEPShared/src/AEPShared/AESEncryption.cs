/*
 * Derives an AES key and IV from a password and turns short texts into Base64 ciphertext and back.
 * Both directions call CreateAes with the same fixed salt and iteration count, so Decrypt only
 * restores text that Encrypt produced with the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AEPShared
{
    /// <summary>
    /// AES encryption of short texts such as the SMTP password. Key and IV are derived from the
    /// password with a fixed salt; the result is Base64.
    /// </summary>
    public static class AESEncryption
    {
        /// <summary>
        /// The salt is fixed, so a given password always yields the same key and IV, and a given
        /// text always encrypts to the same Base64 string.
        /// </summary>
        private static readonly byte[] cSalt = Encoding.ASCII.GetBytes("AEPShared.AESEncryption");
        private const int cIterations = 1000;

        public static string Encrypt(string text, string password)
        {
            using (Aes aes = CreateAes(password))
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ms.ToArray runs, because disposing
                // writes the final padded block; reading the stream earlier would lose the tail.
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // A null text is encrypted as an empty string, so Decrypt returns "" for it,
                    // not null.
                    byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(string cipherText, string password)
        {
            using (Aes aes = CreateAes(password))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    // Text that is not valid Base64 throws FormatException here, and nothing in
                    // this method catches it.
                    byte[] data = Convert.FromBase64String(cipherText);
                    cs.Write(data, 0, data.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static Aes CreateAes(string password)
        {
            Aes aes = Aes.Create();
            // Rfc2898DeriveBytes is PBKDF2. The two GetBytes calls read one continuous output, so
            // the IV is bytes 33 to 48 of the derived stream, and swapping them would change both
            // values.
            using (Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(password, cSalt, cIterations))
            {
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);
            }
            return aes;
        }
    }
}
