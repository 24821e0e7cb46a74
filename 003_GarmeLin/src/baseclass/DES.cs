/*
 * Hashing and DES helpers: MD5 and HMAC-MD5 digests as lowercase hex, Base64 encoding with
 * optional compression, and DES-CBC encryption whose key and IV both come from a text key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace baseclass
{
    public static class DES
    {
        public static string of_Md5(string as_str)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(as_str))).ToLower();
        }

        public static string Md5_16(string as_str)
        {
            // Keeps the middle 16 of the 32 hex characters, positions 8 to 23; Core.of_GetClientNo
            // and of_GetKey_64 both use this digest.
            return of_Md5(as_str).Substring(8, 16);
        }

        public static string of_Md5_Gy(string as_str, string as_key)
        {
            // as_key is the HMAC key and as_str the message, both taken as UTF-8.
            return Convert.ToHexString(HMACMD5.HashData(Encoding.UTF8.GetBytes(as_key), Encoding.UTF8.GetBytes(as_str))).ToLower();
        }

        public static string of_DE(string as_str, bool ab_upper = false)
        {
            string ls_md5 = of_Md5(as_str);
            return ab_upper ? ls_md5.ToUpper() : ls_md5;
        }

        public static string of_Get64Str(string as_str, bool ab_zip)
        {
            byte[] lbt = Encoding.UTF8.GetBytes(as_str);
            // With ab_zip the UTF-8 bytes pass through zip.ZipBtye before Base64 encoding.
            return Convert.ToBase64String(ab_zip ? zip.ZipBtye(lbt) : lbt);
        }

        private static System.Security.Cryptography.DES of_Create(string as_key)
        {
            System.Security.Cryptography.DES ldes = System.Security.Cryptography.DES.Create();
            // Padding with spaces to at least eight characters guarantees at least eight UTF-8
            // bytes, and only the first eight are kept: "abc" becomes "abc" plus five spaces,
            // while a longer key is cut at its eighth byte.
            ldes.Key = Encoding.UTF8.GetBytes(as_key.PadRight(8)).AsSpan(0, 8).ToArray();
            ldes.IV = ldes.Key;
            return ldes;
        }

        public static byte[] EncryIntoByte(byte[] abt_value, string as_key)
        {
            using System.Security.Cryptography.DES ldes = of_Create(as_key);
            return ldes.EncryptCbc(abt_value, ldes.IV);
        }

        public static byte[] DecryPtoByte(byte[] abt_value, string as_key)
        {
            using System.Security.Cryptography.DES ldes = of_Create(as_key);
            return ldes.DecryptCbc(abt_value, ldes.IV);
        }

        public static string of_GetKey_64(string as_projectkey, string as_mdkey)
        {
            return Md5_16(as_projectkey + as_mdkey);
        }

        public static string EncryStr_64(string as_str, string as_key, string as_encoding = "utf8")
        {
            // Only the exact name "utf8" selects UTF-8; any other name goes to
            // Encoding.GetEncoding, which throws for names it does not know.
            Encoding lenc = as_encoding == "utf8" ? Encoding.UTF8 : Encoding.GetEncoding(as_encoding);
            return Convert.ToBase64String(EncryIntoByte(lenc.GetBytes(as_str), as_key));
        }
    }
}
