namespace erp.print
{
    class FTPInfo
    {
        /// <summary>
        /// FTP服务器地址
        /// </summary>
        public const string FtpHost = "ftp.example";

        /// <summary>
        /// 用户名
        /// </summary>
        public const string FtpUser = "uploadfiles";

        /// <summary>
        /// 密码
        /// </summary>
        public const string FtpPass = "YOUR_FTP_PASSWORD";

        /// <summary>
        /// FTP目录
        /// </summary>
        public const string FtpRemotePath = "/";

        /// <summary>
        /// Port 21 is the standard FTP control port, the same as the FTPClient default.
        /// </summary>
        public const int FtpPort = 21;
    }
}
