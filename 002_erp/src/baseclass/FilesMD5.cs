/*
 * Computes MD5 digests as 32-character uppercase hex strings by feeding 2 MB blocks to
 * HashAlgorithm.TransformBlock, finishing with an empty TransformFinalBlock and formatting
 * hasher.Hash. getMD5File and getMD5Stream hash every byte. getMD5ByHashAlgorithm does the same
 * for files up to 100 MB, but on larger files it seeks ahead after each block, so only some blocks
 * are hashed and the result differs from getMD5File. The path-based methods throw
 * ArgumentException when the file does not exist. getMD5Stream leaves the stream open and rewound
 * for the caller.
 */
using System;
using System.IO;


namespace baseclass
{
    /// <summary>
    /// Summary description for FilesMD5.
    /// </summary>
    static class FilesMD5
    {
        #region 通过散列算法获取MD5码
        /// <summary>
        /// 通过散列算法获取MD5码
        /// </summary>
        /// <param name="path">文件全路径</param>
        /// <returns></returns>
        public static string getMD5ByHashAlgorithm(string path)
        {
            // Checked before opening, so a missing path gives an ArgumentException that includes
            // the path instead of a FileNotFoundException.
            if (!System.IO.File.Exists(path))
            {
                throw new ArgumentException(string.Format("<{0}>, 不存在", path));
            }

            // 1048576 * 2 = 2,097,152 bytes are read per block.
            int bufferSize = 1048576 * 2;
            //文件大小
            long fileSize = new FileInfo(path).Length;
            byte[] buffer = new byte[bufferSize];
            // FileShare.ReadWrite lets the open succeed while another handle has the file open for
            // writing.
            System.IO.Stream stream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            System.Security.Cryptography.HashAlgorithm hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();

            //读取位置
            int readPosition = 0;
            //实际读取大小
            int readSize = 0;
            // TransformBlock only copies the input into this array, and nothing reads it; the
            // digest comes from hasher.Hash.
            byte[] hashByte = new byte[bufferSize];

            while ((readSize = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                hasher.TransformBlock(buffer, 0, readSize, hashByte, 0);
                readPosition += readSize;

                // The threshold is bufferSize * 50 = 104,857,600 bytes. Above it, after reading
                // 0–2 MB, readPosition is 2 MB and the seek moves 4 MB forward from the current
                // position to 6 MB; the next read covers 6–8 MB, readPosition becomes 4 MB and the
                // seek goes to 14 MB. The gaps therefore grow with each block.
                if (fileSize > bufferSize * 50)
                {
                    stream.Seek(readPosition + readSize, SeekOrigin.Current);
                }
            }
            // An empty final block completes the digest; hasher.Hash can be read only after this
            // call.
            hasher.TransformFinalBlock(buffer, 0, 0);
            string md5 = BitConverter.ToString(hasher.Hash);

            hasher.Clear();
            stream.Close();
            // BitConverter produces pairs joined by dashes, such as "AB-CD-…"; removing the dashes
            // leaves 32 hex characters.
            md5 = md5.Replace("-", "");
            return md5;
        }
        #endregion  通过散列算法获取MD5码
        #region 通过散列算法获取完整的MD5码
        /// <summary>
        /// 通过散列算法获取完整的MD5码
        /// Description:该方法完整读取文件
        /// </summary>
        /// <param name="path">文件全路径</param>
        /// <returns></returns>
        public static string getMD5File(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new ArgumentException(string.Format("<{0}>, 不存在", path));
            }

            int bufferSize = 1048576 * 2;
            byte[] buffer = new byte[bufferSize];
            System.IO.Stream stream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            System.Security.Cryptography.HashAlgorithm hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            int readSize = 0;
            byte[] hashByte = new byte[bufferSize];
            // Every block is hashed with no seeking, so the digest covers the whole file.
            while ((readSize = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                hasher.TransformBlock(buffer, 0, readSize, hashByte, 0);
            }
            hasher.TransformFinalBlock(buffer, 0, 0);
            string md5 = BitConverter.ToString(hasher.Hash);
            hasher.Clear();
            stream.Close();
            md5 = md5.Replace("-", "");
            return md5;
        }
        #endregion 通过散列算法获取完整的MD5码
        #region 通过散列算法获取完整的MD5码
        /// <summary>
        /// 通过散列算法获取完整的MD5码
        /// Description:该方法完整读取流
        /// </summary>
        /// <param name="stream">数据流</param>
        /// <returns></returns>
        public static string getMD5Stream(Stream stream)
        {
            // Setting Position requires a seekable stream. Hashing always starts at byte 0,
            // whatever the caller's position was.
            stream.Position = 0;
            int bufferSize = 1048576 * 2;
            byte[] buffer = new byte[bufferSize];
            System.Security.Cryptography.HashAlgorithm hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            int readSize = 0;
            byte[] hashByte = new byte[bufferSize];
            while ((readSize = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                hasher.TransformBlock(buffer, 0, readSize, hashByte, 0);
            }
            hasher.TransformFinalBlock(buffer, 0, 0);
            string md5 = BitConverter.ToString(hasher.Hash);
            hasher.Clear();
            md5 = md5.Replace("-", "");
            // Rewinds again so the caller can reuse the same stream. The stream is not closed
            // here; the caller still owns it.
            stream.Position = 0;
            return md5;
        }
        #endregion 通过散列算法获取完整的MD5码
    }
}
