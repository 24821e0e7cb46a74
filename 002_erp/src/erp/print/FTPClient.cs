using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
namespace erp.print
{
    public class FTPClient
    {
        public enum TransferType
        {
            Binary,
            ASCII
        }
        public delegate void dg_FTPprogress(int ai_Percent, FTPClient ftp);//FTP下载进度,0-1000
        //FTP服务器IP地址
        private string strRemoteHost;
        //FTP服务器端口
        private int strRemotePort;
        //FTP服务器上的当前路径
        private string strRemotePath;
        //登录FTP服务器的用户名
        private string strRemoteUser;
        //登录FTP服务器的用户密码
        private string strRemotePass;
        //FTP连接状态
        private bool bConnected;
        //错误内容
        private string errorDetails;
        //上次下载文件大小
        private long totalLength;
        //传输文件长度
        private long transferLength;
        //本次下载文件的长度
        private long thisDownLength;

        //存储服务器消息
        private string strMsg;
        //字符串消息
        private string strReply;
        //服务器返回的应答码
        private int iReplyCode;
        //建立FTP控制连接的Socket
        private Socket socketControl;
        //文件传输方式
        private TransferType trType;
        private const int BLOCK_SIZE = 512;
        Byte[] buffer = new Byte[BLOCK_SIZE];
        Encoding ASCII = Encoding.ASCII;

        /// <summary>
        /// FTP客户端构造函数
        /// </summary>
        public FTPClient()
        {
            //参数初始化
            strRemoteHost = "";
            strRemotePath = "";
            strRemoteUser = "";
            strRemotePass = "";
            strRemotePort = 21;
            bConnected = false;
        }

        public FTPClient(string remoteHost, string remotePath, string remoteUser, string remotePass, int remotePort)
        {
            strRemoteHost = remoteHost;
            strRemotePath = remotePath;
            strRemoteUser = remoteUser;
            strRemotePass = remotePass;
            strRemotePort = remotePort;
            Connect();
        }


        /// <summary>
        /// FTP服务器IP地址
        /// </summary>
        public string RemoteHost
        {
            get
            {
                return strRemoteHost;
            }
            set
            {
                strRemoteHost = value;
            }
        }
        /// <summary>
        /// FTP服务器端口
        /// </summary>
        public int RemotePort
        {
            get
            {
                return strRemotePort;
            }
            set
            {
                strRemotePort = value;
            }
        }
        /// <summary>
        /// 当前服务器目录
        /// </summary>
        public string RemotePath
        {
            get
            {
                return strRemotePath;
            }
            set
            {
                strRemotePath = value;
            }
        }
        /// <summary>
        /// 登录用户账号
        /// </summary>
        public string RemoteUser
        {
            set
            {
                strRemoteUser = value;
            }
        }
        /// <summary>
        /// 用户登录密码
        /// </summary>
        public string RemotePass
        {
            set
            {
                strRemotePass = value;
            }
        }
        /// <summary>
        /// 是否连接到FTP服务器
        /// </summary>
        public bool Connected
        {
            get
            {
                return bConnected;
            }
        }
        /// <summary>
        /// 上次操作的发生的错误信息
        /// </summary>
        public string ErrorDetails
        {
            get
            {
                return errorDetails;
            }
        }
        /// <summary>
        /// 服务器发来的信息
        /// </summary>
        public string FtpMsg
        {
            get
            {
                return strMsg;
            }

        }

        public long TotalLength
        {
            get
            {
                return totalLength;
            }
        }

        public long TransferLength
        {
            get
            {
                return transferLength;
            }
        }

        /// <summary>
        /// 本次下载的文件大小(传到客户端了的)
        /// </summary>
        public long ThisDownLength
        {
            get
            {
                return thisDownLength;
            }
        }

        ///
        /// 连接到FTP服务器和登录
        ///        
        public bool Connect()
        {
            //获取IP地址
            IPAddress[] hosts;
            try
            {
                hosts = Dns.GetHostAddresses(RemoteHost);
            }
            catch
            {
                this.errorDetails = "Could not resolve host " + this.RemoteHost;
                return false;
            }
            //创建套接字
            socketControl = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //根据IP创建IP端口
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(hosts[0].ToString()), strRemotePort);
            try
            {
                //连接到服务器
                socketControl.Connect(ep);
            }
            catch (Exception)
            {
                errorDetails = "Couldn't connect to remote server";
                return false;
            }
            // 获取应答码
            ReadReply();
            if (iReplyCode != 220)
            {
                DisConnect();
                errorDetails = strReply.Substring(4);
                return false;
            }
            //登录FTP服务器
            SendCommand("USER " + strRemoteUser);
            if (!(iReplyCode == 331 || iReplyCode == 230))
            {
                CloseSocketConnect();//关闭连接  
                errorDetails = strReply.Substring(4);
                return false;
            }
            if (iReplyCode != 230)
            {
                SendCommand("PASS " + strRemotePass);
                if (!(iReplyCode == 230 || iReplyCode == 202))
                {
                    CloseSocketConnect();//关闭连接 
                    errorDetails = strReply.Substring(4);
                    return false;
                }
            }
            bConnected = true;
            //切换到初始目录
            ChDir(strRemotePath);
            return true;
        }

        //断开FTP服务器的连接
        public void DisConnect()
        {
            if (socketControl != null)
            {
                SendCommand("QUIT");
            }
            CloseSocketConnect();
        }

        /// <summary>
        /// 设置传输模式
        /// </summary> 
        /// <param name="ttType">传输模式</param>
        public void SetTransferType(TransferType ttType)
        {
            if (ttType == TransferType.Binary)
            {
                SendCommand("TYPE I");//binary类型传输
            }
            else
            {
                SendCommand("TYPE A");//ascii类型传输
            }
            if (iReplyCode != 200)
            {
                throw new IOException(strReply.Substring(4));
            }
            else
            {
                trType = ttType;
            }
        }
        /// <summary>
        /// 获取传输模式
        /// </summary>
        /// <returns>传输模式</returns>
        public TransferType GetTransferType()
        {
            return trType;
        }

        public string[] Dir(string strMask)
        {
            //判断是否连接 
            if (!bConnected)
            {
                if (!Connect())
                {
                    return new string[0];
                }
            }
            //建立进行数据连接的socket
            Socket socketData = CreateDataSocket();
            if (socketData == null)
            {
                return new string[0];
            }
            //传送命令
            SendCommand("NLST " + strMask);
            //分析应答代码 
            if (!(iReplyCode == 150 || iReplyCode == 125 || iReplyCode == 226))
            {
                this.errorDetails = strReply.Substring(4);
                return new string[0];
            }
            //获得结果
            this.strMsg = "";
            while (true)
            {
                int iBytes = socketData.Receive(buffer, buffer.Length, 0);
                strMsg += Encoding.Default.GetString(buffer, 0, iBytes);
                if (iBytes < buffer.Length)
                {
                    break;
                }
            }
            char[] seperator = "\r\n".ToCharArray();
            string[] strsFileList = strMsg.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
            socketData.Close();//数据socket关闭时也会有返回码
            if (iReplyCode != 226)
            {
                ReadReply();
                if (iReplyCode != 226)
                {
                    errorDetails = strReply.Substring(4);
                    return new string[0];
                }
            }
            return strsFileList;
        }
        /// <summary>
        /// 获取服务器上某个文件大小
        /// </summary>
        /// <param name="strFileName">文件名</param>
        /// <returns></returns>
        public long GetFileSize(string strFileName)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return 0;
                }
            }
            SendCommand("SIZE " + Path.GetFileName(strFileName));
            long lSize = 0;
            if (iReplyCode == 213)
            {
                lSize = Int64.Parse(strReply.Substring(4));
            }
            return lSize;
        }

        /// <summary>
        /// 获取目录列表
        /// </summary>
        /// <param name="strMask">文件类型</param>
        /// <returns></returns>
        public string[] List(string strMask)
        {
            //判断是否连接
            if (!bConnected)
            {
                if (!Connect())
                {
                    return new string[0];
                }
            }
            //建立进行数据连接的socket
            Socket socketData = CreateDataSocket();
            if (socketData == null)
            {
                return new string[0];
            }
            //传送命令
            SendCommand("LIST " + strMask);
            //分析应答代码
            if (!(iReplyCode == 150 || iReplyCode == 125 || iReplyCode == 226))
            {
                errorDetails = strReply.Substring(4);
                return new string[0];
            }
            //获得结果
            strMsg = "";
            while (true)
            {
                int iBytes = socketData.Receive(buffer, buffer.Length, 0);
                strMsg += Encoding.Default.GetString(buffer, 0, iBytes);
                if (iBytes < buffer.Length)
                {
                    break;
                }
            }
            char[] seperator = "\r\n".ToCharArray();
            string[] strsFileList = strMsg.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
            socketData.Close();//数据socket关闭时也会有返回码
            if (iReplyCode != 226)
            {
                ReadReply();
                if (iReplyCode != 226)
                {
                    this.errorDetails = strReply.Substring(4);
                    return new string[0];
                }
            }
            return strsFileList;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="strFileName">文件名</param>
        /// <returns></returns>
        public bool Delete(string strFileName)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SendCommand("DELE " + strFileName);
            if (iReplyCode != 250)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="strOldFileName">原文件名</param>
        /// <param name="strNewFileName">新文件名</param>
        /// <returns></returns>
        public bool Rename(string strOldFileName, string strNewFileName)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SendCommand("RNFR " + strOldFileName);
            if (iReplyCode != 350)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            SendCommand("RNTO " + strNewFileName);
            if (iReplyCode != 250)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下载当前目录下符合类型的所有文件到本地文件夹
        /// </summary>
        /// <param name="strFolder">保存的本地文件夹</param>
        /// <param name="strFileNameMask">要下载的文件类型</param>
        public void DownLoadFolder(string strFolder, string strFileNameMask)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return;
                }
            }
            string[] strFiles;

            strFiles = Dir(strFileNameMask);

            foreach (string file in strFiles)
            {
                if (!file.Equals("") && IsInsideFolder(strFolder, file))     //一定要加，能够保证最后的文件名不是“”
                {
                    DownLoad(strFolder, file, file);
                }
            }
        }

        /// <summary>
        /// 判断文件名与本地文件夹组合后是否仍位于该文件夹内
        /// </summary>
        private static bool IsInsideFolder(string strFolder, string strFileName)
        {
            try
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(strFolder) ? "." : strFolder);
                string fullPath = Path.GetFullPath(Path.Combine(baseDir, strFileName));
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="strFolder">保存的本地文件夹</param>
        /// <param name="strRemoteFileName">要下载的文件名</param>
        /// <param name="strLocalFileName">保存在本地的文件名</param>
        /// <param name="ftpProgress">进度条回调</param>
        /// <returns></returns>
        public bool DownLoad(string strFolder, string strRemoteFileName, string strLocalFileName, dg_FTPprogress ftpProgress = null)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SetTransferType(TransferType.Binary);//设定传输模式2进制
            if (strLocalFileName.Equals(""))
            {
                strLocalFileName = strRemoteFileName;
            }
            transferLength = 0;
            if (File.Exists(Path.Combine(strFolder, strLocalFileName)))
            {
                transferLength = new FileInfo(Path.Combine(strFolder, strLocalFileName)).Length;//获取本地文件大小              
            }
            //打开一个文件流(System.IO.FileStream) 去写入下载的文件
            FileStream output;
            try
            {
                output = new FileStream(Path.Combine(strFolder, strLocalFileName), FileMode.Append);
            }
            catch (Exception ee)
            {
                errorDetails = ee.Message;
                return false;
            }
            //判断文件是否存在
            SendCommand("SIZE " + strRemoteFileName);
            if (iReplyCode != 213)
            {
                errorDetails = strReply.Substring(4);
                output.Close();
                output.Dispose();
                return false;
            }
            string strLength = strReply.Substring(4);
            Int64.TryParse(strLength, out totalLength);
            //远端文件容量与本地相同，则不再下载  
            if (transferLength != 0)
            {
                if (transferLength == totalLength)
                {
                    errorDetails = strReply.Substring(4);
                    output.Close();
                    output.Dispose();
                    return true;
                }
                //断点续传      
                SendCommand("REST " + transferLength.ToString());
                if (iReplyCode != 350)
                {
                    //被迫从头开始传
                    output.Close();
                    output.Dispose();
                    //打开一个文件流(System.IO.FileStream) 去写入下载的文件
                    output = new FileStream(Path.Combine(strFolder, strLocalFileName), FileMode.Create);
                    transferLength = 0;
                }
                else
                {
                    output.Seek(transferLength, SeekOrigin.Begin);
                }
            }

            Socket socketData = CreateDataSocket();
            if (socketData == null)
            {
                output.Close();
                output.Dispose();
                return false;
            }
            SendCommand("RETR " + strRemoteFileName);
            //150:Opening data connection for xxxx//125:Data connection already open; transfer starting/226:closeing data connection
            if (!(iReplyCode == 150 || iReplyCode == 125 || iReplyCode == 226 || iReplyCode == 250))
            {
                errorDetails = strReply.Substring(4);
                output.Close();
                output.Dispose();
                return false;
            }

            int len;
            do
            {
                len = socketData.Receive(buffer, buffer.Length, 0);
                this.transferLength += len;
                output.Write(buffer, 0, len);
                thisDownLength = len;

                if (ftpProgress != null)
                {
                    int percentNow = (int)((transferLength * 1000) / (double)totalLength);
                    ftpProgress(percentNow, this);
                }
            }
            while (len > 0);


            output.Close();
            output.Dispose();
            if (socketData.Connected)
            {
                socketData.Close();
            }
            if (iReplyCode != 226 && iReplyCode != 250)
            {
                ReadReply();
                if (iReplyCode != 226 && iReplyCode != 250)
                {
                    errorDetails = strReply.Substring(4);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 上传某一文件夹下的所有文件到FTP服务器的当前目录下
        /// </summary>
        /// <param name="strFolder">要上传的文件夹</param>
        /// <param name="strFileNameMask">要上传的文件类型</param>
        /// <returns></returns>
        public void UpLoadFolder(string strFolder, string strFileNameMask)
        {
            string[] strFiles;

            strFiles = System.IO.Directory.GetFiles(strFolder, strFileNameMask);
            foreach (string file in strFiles)
            {
                UpLoad(file);
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="strFileName">本地文件名</param>
        /// <param name="ftpProgress">进度条回调</param>
        /// <returns></returns>
        public bool UpLoad(string strFileName, dg_FTPprogress ftpProgress = null)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SetTransferType(TransferType.Binary);//设定传输模式2进制
            //打开一个文件流 (System.IO.FileStream) 去读上传的文件
            FileStream input = new FileStream(strFileName, FileMode.Open);
            transferLength = 0;

            //获取本地文件在服务器上的大小，如果等于0表示服务器不存在此文件
            long lRemoteSize = GetFileSize(strFileName);
            //准备传输文件
            if (lRemoteSize != 0)
            {
                SendCommand("REST " + lRemoteSize.ToString());
                if (iReplyCode == 350)
                {
                    input.Seek(lRemoteSize, SeekOrigin.Begin);
                    transferLength = lRemoteSize;
                }
            }
            Socket socketData = CreateDataSocket();
            if (socketData == null)
            {
                input.Close();
                return false;
            }
            //数据传输
            SendCommand("STOR " + Path.GetFileName(strFileName));
            if (!(iReplyCode == 125 || iReplyCode == 150))
            {
                input.Close();
                errorDetails = strReply.Substring(4);
                return false;
            }
            totalLength = new FileInfo(strFileName).Length;
            int bytesRead = 0;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                socketData.Send(buffer, bytesRead, 0);
                this.transferLength += bytesRead;

                if (ftpProgress != null)
                {
                    int percentNow = (int)((transferLength * 1000) / (double)totalLength);
                    ftpProgress(percentNow, this);
                }
            }
            input.Close();
            //一定要提前关闭socket不然上传会报错（current failed because the client has abruptly closed its connection）
            if (socketData.Connected)
            {
                socketData.Close();
            }
            if (iReplyCode != 226 && iReplyCode != 250)
            {
                ReadReply();
                if (iReplyCode != 226 && iReplyCode != 250)
                {
                    this.errorDetails = strReply.Substring(4);
                    return false;
                }
            }
            return true;

        }
        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="strDirName">目录名</param>
        /// <returns></returns>
        public bool MkDir(string strDirName)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SendCommand("MKD " + strDirName);
            if (iReplyCode != 257)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="strDirName">目录名</param>
        /// <returns></returns>
        public bool RmDir(string strDirName)
        {
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SendCommand("RMD " + strDirName);
            if (iReplyCode != 250)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 改变目录
        /// </summary>
        /// <param name="strDirName">新的工作目录名</param>
        /// <returns></returns>
        public bool ChDir(string strDirName)
        {
            if (strDirName.Equals(".") || strDirName.Equals(""))
            {
                return true;
            }
            if (!bConnected)
            {
                if (!Connect())
                {
                    return false;
                }
            }
            SendCommand("CWD " + strDirName);
            if (iReplyCode != 250)
            {
                errorDetails = strReply.Substring(4);
                return false;
            }
            //重新设置主目录
            strRemotePath = strDirName;
            return true;
        }

        /// <summary>
        /// 读取Ftp服务器的应答
        /// </summary>
        void ReadReply()
        {
            strMsg = "";
            strReply = ReadLine();
            iReplyCode = Int32.Parse(strReply.Substring(0, 3));
        }

        /// <summary>
        /// 建立进行数据连接的socket
        /// </summary>
        /// <returns></returns>
        private Socket CreateDataSocket()
        {
            SendCommand("PASV");//发送命令被动模式
            if (iReplyCode != 227)
            {
                errorDetails = strReply.Substring(4);
                return null;
            }
            int index1 = strReply.IndexOf('(');
            int index2 = strReply.IndexOf(')');
            string ipData = strReply.Substring(index1 + 1, index2 - index1 - 1);
            int[] parts = new int[6];

            int len = ipData.Length;
            int partCount = 0;
            string buf = "";

            for (int i = 0; i < len && partCount <= 6; i++)
            {
                char ch = Char.Parse(ipData.Substring(i, 1));
                if (Char.IsDigit(ch))
                    buf += ch;
                else if (ch != ',')
                {
                    errorDetails = "Malformed PASV strReply: " + strReply;
                    return null;
                }

                if (ch == ',' || i + 1 == len)
                {
                    try
                    {
                        parts[partCount++] = Int32.Parse(buf);
                        buf = "";
                    }
                    catch (Exception)
                    {
                        errorDetails = "Malformed PASV strReply: " + strReply;
                        return null;
                    }
                }
            }

            string ipAddress = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3];
            int port = (parts[4] << 8) + parts[5];

            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAddress), port);

            try
            {
                s.Connect(ep);
            }
            catch (Exception)
            {
                errorDetails = "Can't connect to remote server";
                return null;
            }
            return s;
        }

        /// <summary>
        /// 关闭socket连接
        /// </summary>
        void CloseSocketConnect()
        {
            if (socketControl != null)
            {
                socketControl.Close();
                socketControl = null;
            }
            bConnected = false;
        }

        /// <summary>
        /// 读取Socket返回的所有字符串
        /// </summary>
        /// <returns></returns>
        private string ReadLine()
        {
            while (true)
            {
                if (socketControl == null)
                {
                    break;
                }
                int iBytes = socketControl.Receive(buffer, buffer.Length, 0);
                if (iBytes == 0)
                {
                    throw new IOException("Connection closed by remote server");
                }
                strMsg += ASCII.GetString(buffer, 0, iBytes);
                if (iBytes < buffer.Length)
                {
                    break;
                }
            }
            char[] seperator = { '\n' };
            string[] mess = strMsg.Split(seperator);
            if (mess.Length > 2)//有多行时,需要特殊考虑（如220-XXXX\nXXXXX\n220 XXXXX\n
            {
                strMsg = mess[mess.Length - 2];
            }
            else
            {
                strMsg = mess[0];
            }

            if (strMsg.Length < 4)//消息要加消息号和空格，所以小于四位来判断消息是否接收完
            {
                return ReadLine();
            }
            if (!strMsg.Substring(3, 1).Equals(" "))//如果第4位不是空格，代表消息还未接收完
            {
                return ReadLine();
            }

            return strMsg;
        }

        /// <summary>
        /// 向Ftp服务器发送命令
        /// </summary>
        /// <param name="strCommand"></param>
        private void SendCommand(string strCommand)
        {
            //转二进制
            Byte[] cmdBytes = Encoding.Default.GetBytes((strCommand + "\r\n").ToCharArray());
            //发送命令
            socketControl.Send(cmdBytes, cmdBytes.Length, 0);
            ReadReply();
        }
    }
}
