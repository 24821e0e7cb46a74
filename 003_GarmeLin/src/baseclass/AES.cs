/*
 * Encrypts bytes or strings with AES in CBC mode, building a fresh Aes object on each call from a
 * text key; the string form returns Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace baseclass
{
    public static class AES
    {
        /// <summary>
        /// The UTF-8 bytes of as_key become the key, so they must be 16, 24 or 32 bytes long or
        /// setting Key throws; the IV is the first 16 of those same bytes.
        /// </summary>
        private static Aes of_Create(string as_key)
        {
            Aes laes = Aes.Create();
            laes.Key = Encoding.UTF8.GetBytes(as_key);
            laes.IV = laes.Key.AsSpan(0, 16).ToArray();
            return laes;
        }

        public static byte[] AESEncryIntoByte(byte[] abt_value, string as_key)
        {
            using Aes laes = of_Create(as_key);
            return laes.EncryptCbc(abt_value, laes.IV);
        }

        public static byte[] AESDecryPtoByte(byte[] abt_value, string as_key)
        {
            using Aes laes = of_Create(as_key);
            return laes.DecryptCbc(abt_value, laes.IV);
        }

        public static string Encrypt(string as_str, string as_key)
        {
            return Convert.ToBase64String(AESEncryIntoByte(Encoding.UTF8.GetBytes(as_str), as_key));
        }
    }
}
