/*
 * GZip-compresses and decompresses whole byte arrays in memory. ZipBtye closes the GZipStream
 * before calling ToArray, because closing writes the final block and trailer; reading earlier
 * would return incomplete data.
 */
using System.IO;
using System.IO.Compression;

namespace baseclass
{
    public static class zip
    {
        public static byte[] ZipBtye(byte[] abt_value)
        {
            using MemoryStream lms = new MemoryStream();
            using (GZipStream lgz = new GZipStream(lms, CompressionMode.Compress))
            {
                lgz.Write(abt_value, 0, abt_value.Length);
            }
            return lms.ToArray();
        }

        public static byte[] UnZipBtye(byte[] abt_value)
        {
            using MemoryStream lms = new MemoryStream();
            using (GZipStream lgz = new GZipStream(new MemoryStream(abt_value), CompressionMode.Decompress))
            {
                lgz.CopyTo(lms);
            }
            return lms.ToArray();
        }
    }
}
