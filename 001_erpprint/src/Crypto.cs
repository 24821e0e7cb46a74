/*
 * Turns a string into the uppercase hexadecimal digest of one of five hash algorithms. Each method
 * encodes the text to bytes, hashes them with a new provider instance, and formats the digest as
 * hex. MD5 encodes with UTF-8, while the SHA variants use Encoding.Default.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace erp.print
{
    /// <summary>
    /// 返回加密字符串.
    /// </summary>
    class Crypto
    {
        /// <summary>
        /// 　　MD5是一种不可逆加密，需要另外一种和它相匹配的算法。但是“穷举法”可以尝试解密MD5。
        /// 　　MD5256，MD5384，MD5512位加密都可以增加安全性，但是没有32位的一样使用广泛。
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string MD5_Hash(string strText)
        {
            // MD5 yields 16 bytes, so the result is always 32 hex characters. A null strText
            // throws from GetBytes.
            byte[] bytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(strText);
            MD5 enc = new MD5CryptoServiceProvider();
            byte[] buff = enc.ComputeHash(bytes);

            //获取加密后得到的字符串

            string outStr = string.Empty;

            // Each byte becomes two lowercase hex digits through "x2" (for example 10 gives "0a").
            // ToUpper then gives the same uppercase format that the SHA methods return.
            for (int i = 0; i < buff.Length; i++)
            {
                //字节类型的数据转化为字符串

                outStr += buff[i].ToString("x2");
            }
            //返回加密后並且把所有字符转為大寫

            return outStr.ToUpper();
        }

        public static string SHA1_Hash(string strText)
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            // Encoding.Default depends on the platform, so the digest of non-ASCII text follows
            // the platform's default encoding rather than UTF-8 as in MD5_Hash.
            byte[] bytes_in = System.Text.Encoding.Default.GetBytes(strText);
            byte[] bytes_out = sha1.ComputeHash(bytes_in);
            // BitConverter.ToString yields uppercase pairs joined by dashes ("AB-CD-...").
            // Removing the dashes leaves 40 hex characters for the 20-byte SHA-1 digest.
            string strResult = BitConverter.ToString(bytes_out);
            strResult = strResult.Replace("-", "");
            return strResult;
        }

        public static string SHA256_Hash(string strText)
        {
            SHA256 sha256 = new SHA256CryptoServiceProvider();
            byte[] bytes_in = System.Text.Encoding.Default.GetBytes(strText);
            byte[] bytes_out = sha256.ComputeHash(bytes_in);
            // Formatting is the same as SHA1_Hash; the 32-byte digest gives 64 hex characters.
            string strResult = BitConverter.ToString(bytes_out);
            strResult = strResult.Replace("-", "");
            return strResult;
        }

        public static string SHA384_Hash(string strText)
        {
            SHA384 sha384 = new SHA384CryptoServiceProvider();
            byte[] bytes_in = System.Text.Encoding.Default.GetBytes(strText);
            byte[] bytes_out = sha384.ComputeHash(bytes_in);
            // The 48-byte digest gives 96 hex characters.
            string strResult = BitConverter.ToString(bytes_out);
            strResult = strResult.Replace("-", "");
            return strResult;
        }

        public static string SHA512_Hash(string strText)
        {
            SHA512 sha512 = new SHA512CryptoServiceProvider();
            byte[] bytes_in = System.Text.Encoding.Default.GetBytes(strText);
            byte[] bytes_out = sha512.ComputeHash(bytes_in);
            // The 64-byte digest gives 128 hex characters.
            string strResult = BitConverter.ToString(bytes_out);
            strResult = strResult.Replace("-", "");
            return strResult;
        }

    }
}
