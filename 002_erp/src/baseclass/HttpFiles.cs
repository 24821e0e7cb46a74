/*
 * Talks to a file server mostly through one POST endpoint: Login stores a session token that most
 * later calls send with an action name. Parameters go as a query-style string in a header named
 * action, and the body holds either the action name or raw file bytes. Uploads ask how much the
 * server already has, skip or register duplicates, seek past the stored bytes, stream the rest in
 * 10 KB chunks with speed reports, and call themselves again after a pause if a failure follows
 * sent bytes. Downloads use the reply headers for name, length, range and Etag, and can resume
 * through Range. Results are OK-prefixed strings or -1 sizes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace baseclass
{
    /// <summary>
    /// Holds one session's state: the endpoint, the credentials and token set by Login, and the raw
    /// text of the last reply. Many methods clear _responseStr at their start and store the reply
    /// body in it, so ResponseStr and GetMsg describe only the most recent call made on this
    /// instance.
    /// </summary>
    public class HttpFiles
    {
        /// <summary>
        /// Every POST in this class goes to this address. DownDownLoad removes the text a/post and
        /// GetDownUrl removes /a/post to reach sibling paths on the same host, so a replacement URL
        /// set through HttpURL must keep that ending for those two methods to build their
        /// addresses.
        /// </summary>
        string _httpURL = "https://files.example/a/post";
        public string HttpURL
        {
            set { _httpURL = value; }
            get { return _httpURL; }
        }
        /// <summary>
        /// Set only by the credential overload of Login and read by GetDownUrl, which puts it into
        /// the encrypted share payload; after a token-only Login it keeps whatever value it had
        /// before, which is null on a fresh instance.
        /// </summary>
        public string ComName;
        /// <summary>
        /// UserName and Password are copied from Login's arguments just before they are encoded
        /// into the login body; no other method in this class reads them.
        /// </summary>
        string UserName;
        string Password;
        /// <summary>
        /// Session token taken from a successful Login reply and sent in the token field of most
        /// actions. It is replaced only when a reply carries errcode 0, so a failed Login leaves
        /// the previous token in place; an empty value makes the upload methods stop with the
        /// login-expired message. The sync methods never read it and send 0 instead.
        /// </summary>
        string _Token;
        /// <summary>
        /// Raw body of the latest reply or, for some methods, the message of the exception that
        /// ended the call; GetMsg parses this text.
        /// </summary>
        string _responseStr;
        public string ResponseStr
        {
            get { return _responseStr; }
        }
        public string Token
        {
            get { return _Token; }
        }
#pragma warning disable CS8632 // 只能在 "#nullable" 注释上下文内的代码中使用可为 null 的引用类型的注释。
        /// <summary>
        /// Signs in with company, user and password and stores all three. The result is OK only
        /// when the server replies with JSON whose errcode is 0. Otherwise it is the server's
        /// errmsg, the raw reply when that is not JSON or has no errcode, or the exception text
        /// when the request itself fails. Callers must test for the exact string OK, because
        /// failures are returned, not thrown.
        /// </summary>
        public string? Login(string as_comname,string as_username,string as_password)
#pragma warning restore CS8632 // 只能在 "#nullable" 注释上下文内的代码中使用可为 null 的引用类型的注释。
        {
            // Cleared first so ResponseStr never shows a previous call's reply if this request
            // fails before any response arrives.
            _responseStr = "";
            ComName = as_comname;
            UserName = as_username;
            Password = as_password;
            as_username = GYstring.UrlEncode(as_username);
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "application/x-www-form-urlencoded;charset=gb2312";
            string actionstr = "login";
            string postData = "action={0}&comname={1}&username={2}&password={3}";
            // Company, user and password each pass through GYstring.UrlEncode before being joined
            // with & into the form string, while the action field is the fixed word login; the
            // result serves both as the body and as the action header, so the two always agree.
            postData = string.Format(postData, actionstr, GYstring.UrlEncode(ComName), GYstring.UrlEncode(UserName), GYstring.UrlEncode(Password));
            // Length is taken from the UTF-8 byte count rather than the character count because
            // buffering is turned off: the request must then declare exactly the number of bytes
            // written below, and multi-byte characters would otherwise make the two counts differ.
            req.ContentLength = Encoding.UTF8.GetBytes(postData).Length;
            byte[] data = Encoding.UTF8.GetBytes(postData);
            // The same form string also goes out as a header named action; the other methods in
            // this class carry their parameters in that header alone, with only the action name in
            // the body.
            req.Headers.Add("action", postData);
            try
            {
                // Body and response are handled inside one using block; the Timeout of 300000 ms,
                // five minutes, applies to obtaining the request stream and to obtaining the
                // response.
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                // A reply that is not JSON is returned unchanged as the result,
                                // and the stored token is left as it was.
                                return resultStr;
                            }
                            // JSON without an errcode field is also treated as a failure and
                            // returned as raw text.
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                // A non-zero errcode returns the server's errmsg when present,
                                // otherwise the whole reply; errcode is compared through its text
                                // form against 0.
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // On success the token field becomes the new session token; a success
                            // reply without it stores an empty string, which the upload methods
                            // then treat as an expired login.
                            _Token = resultObj["token"] == null ? "" : resultObj["token"].ToString();
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection errors, timeouts and HTTP error statuses raised by GetResponse all
                // end here and are returned as the exception's full text, including the stack
                // trace, instead of being thrown.
                return ex.ToString();
            }
            return "OK";
        }

#pragma warning disable CS8632 // 只能在 "#nullable" 注释上下文内的代码中使用可为 null 的引用类型的注释。
        /// <summary>
        /// Re-authenticates with an existing token instead of credentials, follows the same reply
        /// rules as the credential overload and, on success, replaces the stored token with the one
        /// the server returns. ComName, UserName and Password are left untouched, so GetDownUrl
        /// keeps using whatever company was stored earlier.
        /// </summary>
        public string? Login(string as_token)
#pragma warning restore CS8632 // 只能在 "#nullable" 注释上下文内的代码中使用可为 null 的引用类型的注释。
        {
            _responseStr = "";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "application/x-www-form-urlencoded;charset=gb2312";
            string actionstr = "login";
            string postData = "action={0}&token={1}";
            // The token is inserted without GYstring.UrlEncode, unlike the credential fields of
            // the other overload.
            postData = string.Format(postData, actionstr, as_token);
            // The declared length is the character count of the form string, so the token must
            // consist of single-byte UTF-8 characters; only then does it equal the byte count of
            // data written below, which must match exactly with buffering off.
            req.ContentLength = postData.Length;
            byte[] data = Encoding.UTF8.GetBytes(postData);
            req.Headers.Add("action", postData);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // Same success rule as the credential overload: a missing token field
                            // empties the stored token.
                            _Token = resultObj["token"] == null ? "" : resultObj["token"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return "OK";
        }
        //获取已上传文件的大小
        public long GetFileSize(string as_fileMd5,out string as_fileid)
        {
            // Asks the server how many bytes it holds for content identified by as_fileMd5 and
            // returns that count, or -1 for any failure: an unparsable reply, a missing or
            // non-zero errcode, a size that is not a number, or an exception. The upload methods
            // compare the result with the local length to detect complete copies and use a
            // positive result as the resume offset. as_fileid is cleared first so a failed call
            // never reports a stale id.
            _responseStr = "";
            as_fileid = "";
            string actionstr = "getfilesize";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            // The body is only the action name, so its character count is also its byte count; all
            // real parameters, the token included, go in the action header built below.
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";
            string postData = "action={0}&filemd5={1}&token={2}";
            postData = string.Format(postData, actionstr, as_fileMd5, _Token);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                // Any reply that cannot be parsed maps to -1, which never equals a
                                // real file length, so uploaders send the whole file.
                                return -1;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode"))return -1;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return - 1;
                            }
                            // fileid is stored in the out parameter before the size is converted,
                            // so a reply with a fileid but no size still reports the id, even
                            // though Convert.ToInt64 on an empty string throws and the method
                            // returns -1 through the outer catch.
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            String fileSize = resultObj["size"] == null ? "" : resultObj["size"].ToString();
                            as_fileid = fileId;
                            // Example: a reply with size 409600 returns 409600, which an uploader
                            // holding a 1,000,000-byte file treats as 409600 bytes already stored,
                            // seeking there and sending the other 590400.
                            return Convert.ToInt64(fileSize);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Every exception, from the connection to the number conversion, collapses into
                // the same -1 sentinel; ResponseStr holds the reply text only if one was read.
                return -1;
            }
        }
        //重复上传
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string RepeatUpload(string as_fileMd5, string as_FileName, string as_filetype)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            // Registers content the server already holds, matched by as_fileMd5, under a new file
            // name and type without sending any file bytes. TmpUpLoad and both ErpUpLoad overloads
            // call it when the server's stored size equals the local length. Success returns OK
            // followed by the fileid, so callers take the id from the third character on.
            _responseStr = "";
            string actionstr = "repeatupload";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";
            string postData = "action={0}&filemd5={1}&token={2}&filename={3}&filetype={4}";
            // Only the file name is passed through GYstring.UrlEncode; the md5 value, token and
            // type are placed in the header as given.
            postData = string.Format(postData, actionstr, as_fileMd5, _Token,GYstring.UrlEncode(as_FileName),as_filetype);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                // A non-JSON reply is returned verbatim. On the next check, JSON
                                // lacking errcode returns sb.ToString(), which is an empty string
                                // because nothing is ever appended to sb, whereas the other
                                // methods return the raw body in that case.
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return  sb.ToString();
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                // A non-zero errcode returns errmsg when present, otherwise the
                                // whole reply text.
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            // Example: a reply with fileid 5821 gives OK5821; a success reply
                            // without fileid gives just OK.
                            return "OK" + fileId ;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Failures before or during the request come back as the exception's full text.
                return err.ToString();
            }
        }

        /// <summary>
        /// Used by the download methods when a reply lacks Content-Disposition, which they treat as
        /// an error reply: the body is read into _responseStr and handed to GetMsg for decoding.
        /// The response stream is disposed here, so the caller cannot read the body again.
        /// </summary>
        void GetErrMsg(HttpWebResponse webRespon, out int errcode, out string errmsg, out string stackTrace)
        {
            using (Stream stream = webRespon.GetResponseStream())
            {
                using (StreamReader readerRes = new StreamReader(stream))
                {
                    var responseStr = readerRes.ReadToEnd();
                    _responseStr = responseStr;
                    GetMsg(out errcode, out errmsg, out stackTrace);
                }
            }
        }
        /// <summary>
        /// Decodes _responseStr, the body of the last reply, into errcode, errmsg and stackTrace.
        /// If the text is not JSON or errcode is missing or not an integer, errcode becomes -999
        /// and both strings receive the whole raw text, so a download that concatenates errmsg and
        /// stackTrace shows the raw body twice; a body of Not found yields Not foundNot found.
        /// </summary>
        public void GetMsg(out int errcode,out string errmsg, out string stackTrace)
        {
            string responseStr = string.Empty;
            responseStr = _responseStr;
            Newtonsoft.Json.Linq.JObject resultObj = null;
            try
            {
                resultObj = Newtonsoft.Json.Linq.JObject.Parse(responseStr);
                // A missing errcode yields null here and int.Parse throws, which routes the call
                // to the -999 branch; errmsg and stackTrace become null when only their keys are
                // absent.
                errcode = int.Parse(resultObj["errcode"]?.ToString());
                errmsg = resultObj["errmsg"]?.ToString();
                stackTrace = resultObj["stackTrace"]?.ToString();
            }
            catch
            {
                errcode = -999;
                errmsg = responseStr;
                stackTrace = responseStr;
            }
        }

        //断点上传
        public delegate void ProgressDelegate(string ls_filename,decimal li_speed,long li_readSize,long li_total, object? obj);


        //断点上传(仅作为服务器执行档或图片上传，路径为[服务器及路径]/excute/get/[网页连接文件名])
        //返回值 OK:，DATA=执行档网页连接文件名
        //需指定文件路径，下载文件名，及上传路径
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string DownUpLoad(string as_LocalfileName, string as_dir,ProgressDelegate? ad_progress=null, object? obj=null)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            // Uploads a local file into server directory as_dir by name, resuming after whatever
            // length DwonFileSize reports. Returns OK plus the server's file name on success, OK
            // plus the cleaned local name when the server already has the full length, the
            // login-expired message without a token, or the server's message or exception text.
            // ad_progress receives the display name, speed in KB per second, bytes done including
            // the resumed part, the full local length, and obj.
            _responseStr = "";
            // The token check comes before any disk or network access, so without a login nothing
            // is hashed or queried.
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            // The value from FilesMD5.getMD5File is only sent in the filemd5 header field; it
            // plays no part in deciding whether or where to resume.
            string lsMd5 = FilesMD5.getMD5File(as_LocalfileName);
            // Size lookup is by file name in as_dir, not by content; -1 on any failure never
            // equals a real length and fails the existsLen > 0 test below, so the whole file is
            // sent.
            long existsLen = DwonFileSize(as_LocalfileName, as_dir);
            long localLen = new FileInfo(as_LocalfileName).Length;
            var fileName = Path.GetFileName(as_LocalfileName);
            // ASCII and full-width parentheses all become underscores before the name is sent; for
            // example report(1).xls becomes report_1_.xls.
            fileName = fileName.Replace("(","_");
            fileName = fileName.Replace(")", "_");
            fileName = fileName.Replace("（", "_");
            fileName = fileName.Replace("）", "_");
            // An equal length counts as already uploaded; no content comparison is made, so any
            // same-sized file under that name in as_dir is taken as complete.
            if (localLen == existsLen)
            {
                return "OK" + fileName;
            }
            //定义
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            // With buffering off the request streams the file directly, so ContentLength has to be
            // set before the request stream is opened; the five-minute Timeout applies to each of
            // those calls.
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            var filenameEnc = GYstring.UrlEncode(fileName);
            // The file is opened outside the try block; the finally below closes it on every path
            // that reaches the try, while the early returns above happen before it is opened.
            FileStream fileStream = new FileStream(as_LocalfileName, FileMode.Open, FileAccess.Read);
            long fileLen = fileStream.Length;
            // Resume example: a 1,000,000-byte file with 400,000 bytes stored seeks to 400,000 and
            // sends the remaining 600,000, which becomes both filesize in the header and
            // ContentLength. Seeking from Current equals seeking from the start because the stream
            // was just opened. A stored length larger than the local file clamps to 0 and an empty
            // body is sent.
            if (existsLen > 0)
            {
                fileStream.Seek(existsLen, SeekOrigin.Current);
                fileLen = fileStream.Length - existsLen;
                if (fileLen < 0) fileLen = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "down-upload";
            postData1 = "action={0}&token={1}&filename={2}&filesize={3}&dir={4}&filemd5={5}";
            // filesize is the number of bytes in this request, not the full file length; dir is
            // inserted without encoding, while the name is the encoded cleaned name.
            postData1 = string.Format(postData1, action, _Token, filenameEnc, fileLen,as_dir, lsMd5);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            // Counts bytes actually written to the request; the catch below retries only when this
            // is above zero, so failures before the first write are reported instead of retried.
            long hasUpSize = 0;
            try
            {
                //readStream
                int byteLen = 1024 * 10;
                // A 10 KB buffer: 1024 * 10 = 10240 bytes per read and write.
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                // The first chunk is read before the request stream is opened; an empty remainder
                // gives size 0, so the loop is skipped and only the final progress call and the
                // reply follow.
                int size = fileStream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    // Speed bookkeeping: listTimes starts with the moment streaming began and
                    // gains one entry per chunk, listLen holds each chunk's byte count, and speed
                    // is the sum of listLen divided by the time since listTimes[0].
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        // The next chunk is read before progress is reported, so when ad_progress
                        // runs, hasUpSize already covers every chunk written so far.
                        size = fileStream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            // Guards against dividing by zero when the first chunks go out within
                            // the same clock tick; only an exact zero is replaced, so very short
                            // intervals can still show large speeds.
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            // Example: 200 chunks of 10240 bytes, 2,048,000 bytes, over 4 seconds
                            // give 2048000 / 1024 / 4 = 500 KB per second.
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            // After 5000 chunks, about 51,200,000 bytes at full 10 KB chunks, each
                            // iteration drops the oldest time and length, so the speed reflects a
                            // sliding window of recent chunks rather than the whole transfer.
                            if (i > 5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            // Progress includes the already-stored bytes, so a resumed upload
                            // starts near existsLen rather than zero; the name is decoded back
                            // from filenameEnc for display.
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + existsLen, localLen, obj);
                        }
                    }
                    //进度条
                    if (ad_progress != null)
                    ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    // The reply is requested only after the loop has written all fileLen bytes and
                    // the last progress call has reported the full local length with speed 0.
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                // Non-JSON replies, and on the next check JSON without errcode,
                                // are returned as raw text.
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // The server's name for the stored file follows OK; it may differ from
                            // the cleaned local name, and a success reply without filename returns
                            // just OK.
                            fileName = resultObj["filename"] == null ? "" : resultObj["filename"].ToString();
                            //回传数据信息
                            return "OK" + fileName;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Retry only when some bytes went out; the file is closed and the reference nulled
                // so the finally block of this call skips it, since the recursive call opens its
                // own stream.
                if (hasUpSize > 0)
                {
                    //关闭文件流
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch
                        {
                        }
                        fileStream.Dispose();
                        fileStream = null;
                    }
                    // After a two-second pause the method calls itself with the same arguments;
                    // that call asks DwonFileSize again and resumes from whatever length the
                    // server kept. Retries go on for as long as each attempt writes at least one
                    // chunk before failing.
                    Thread.Sleep(2000);
                    // Logs the megabytes sent in this attempt: 3,145,728 bytes prints 3 and
                    // 1,572,864 prints 1.5 under the 0.## format.
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    return DownUpLoad(as_LocalfileName, as_dir, ad_progress, obj);
                }
                // Nothing was sent, so the exception's full text is the result.
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    // Closes the file after success, after server error returns and on the failure
                    // path that does not retry.
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

        }
        //stream-下载上传（仅作为服务器执行档或图片上传用）
        public string DownUpLoad(Stream as_stream, string as_filename,string as_dir, ProgressDelegate? ad_progress = null, object? obj = null)
        {
            // Stream overload of the directory upload: as_filename is the server-side name as
            // given, with no parenthesis cleanup and no filemd5 field. The stream is closed in the
            // finally block, so the caller loses it once the upload starts; the token and
            // equal-length returns leave it open.
            _responseStr = "";
            
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            // DwonFileSize applies Path.GetFileName, so any directory part in as_filename is
            // ignored for the size query, while the upload header carries the whole encoded
            // as_filename.
            long existsLen = DwonFileSize(as_filename, as_dir);
            // The stream must support Length and seeking; its full length is the local size
            // compared with the server's.
            long localLen = as_stream.Length;
            if (localLen == existsLen)
            {
                return "OK" + as_filename;
            }
            //定义
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            //urlEncode
            var filenameEnc = GYstring.UrlEncode(as_filename);
            long fileLen  = localLen;
            // Seek is relative to the current position, so the resume offset is only right when
            // the caller passes the stream at position 0; when the server has nothing, Position is
            // reset to 0 so the full stream is sent wherever it stood.
            if (existsLen > 0)
            {
                as_stream.Seek(existsLen, SeekOrigin.Current);
                fileLen = as_stream.Length - existsLen;
                if(fileLen < 0) fileLen = 0;
            }
            else
            {
                as_stream.Position = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "down-upload";
            postData1 = "action={0}&token={1}&filename={2}&filesize={3}&dir={4}";
            // Same header fields as the file overload minus filemd5; filesize is the remaining
            // length after the stored part.
            postData1 = string.Format(postData1, action, _Token, filenameEnc, fileLen,as_dir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                int byteLen = 1024 * 10;

                Byte[] bArr = new byte[byteLen];

                int i = 0;
                int size = as_stream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = as_stream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i > 5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            // Same progress rule as the file overload: stored bytes plus bytes
                            // sent, out of the stream's full length.
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + existsLen, localLen, obj);
                        }
                    }

                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // Success returns OK plus the name the server stored.
                            String fileName = resultObj["filename"] == null ? "" : resultObj["filename"].ToString();
                            //回传数据信息
                            return "OK" + fileName;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //重置文件流位置
                    if (as_stream != null)
                    {
                        // Position goes back to 0 because the recursive call seeks relative to the
                        // current position; starting from 0 makes its freshly queried server
                        // length the absolute resume point.
                        as_stream.Position = 0;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    return DownUpLoad(as_stream, as_filename, as_dir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (as_stream != null)
                {
                    // Runs after every attempt, including after a recursive retry returns, so the
                    // caller's stream is disposed once this method reaches its try block.
                    as_stream.Close();
                    as_stream.Dispose();
                    as_stream = null;
                }
            }
        }
        //获取文件大小
        public long DwonFileSize(string as_filename,string as_dir)
        {
            // Returns the byte length the server holds for a file name inside as_dir, or -1 for
            // any failure, including a missing or non-numeric size. Only the bare name, encoded
            // with GYstring.UrlEncode, is sent, so callers may pass a full local path.
            as_filename = GYstring.UrlEncode(Path.GetFileName(as_filename));
            _responseStr = "";
            string actionstr = "down-size";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            // filemd5 is sent as the literal text null because this lookup works by name and
            // directory only.
            string postData = "action={0}&filemd5=null&filename={1}&token={2}&dir={3}";
            postData = string.Format(postData, actionstr, as_filename, _Token,as_dir);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return -1;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode"))return -1;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return -1;
                            }
                            String fileSize = resultObj["size"] == null ? "" : resultObj["size"].ToString();
                            // Example: a stored size of 0 returns 0, so an empty local file
                            // matches it and DownUpLoad returns OK without sending anything.
                            return Convert.ToInt64(fileSize);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                return -1;
            }
        }
        // downLoad
        public string DownDownLoad(string as_path, string as_filename,string as_dir, ProgressDelegate? ad_progress = null, object? obj=null)
        {
            // Downloads file as_filename from a server directory over a plain GET to a path
            // derived from the POST endpoint, with no token, into as_path. Returns OK plus the
            // local path, or only the exception's Message on failure.
            string url = _httpURL;
            // Removing a/post leaves the endpoint's base with its trailing slash, so down/ can be
            // appended directly.
            url = url.Replace("a/post","");
            // A single leading slash is removed and a trailing one ensured; /excute/get and
            // excute/get/ both become excute/get/, giving a path ending in down/excute/get/ plus
            // the file name.
            if (as_dir.StartsWith("/"))
            {
                as_dir = as_dir.Remove(0, 1);
            }
            if (!as_dir.EndsWith("/"))
            {
                as_dir = as_dir + "/";
            }
            url = url + "down/" + as_dir + as_filename;
            // The target folder is created when absent, so as_path may name a directory that does
            // not exist yet.
            if (!Directory.Exists(as_path))
            {
                Directory.CreateDirectory(as_path);
            }

            // Any existing local copy is deleted first, so the Append mode below always writes
            // into a fresh file; this method never resumes.
            string tempFileStr = Path.Combine(as_path, as_filename);
            if (File.Exists(tempFileStr))
            {
                File.Delete(tempFileStr);
            }

            try
            {
                // Opened inside the try and shared for read and write while it grows.
                FileStream fileStream = new FileStream(tempFileStr, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // Plain GET with no token, header or Timeout set here, so the library's default
                // timeout applies.
                HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                var responseStream = httpWebResponse.GetResponseStream();
                // Content-Length from the reply is the progress total; when the header is absent
                // Convert.ToInt64 on null gives 0.
                string responseContentLength = httpWebResponse.Headers["Content-Length"];
                byte[] stByte = new byte[1024];
                // Reads 1 KB at a time here, unlike the 10 KB chunks the other transfers use.
                int count = (int)responseStream.Read(stByte, 0, stByte.Length);
                long hasDown = 0;
                long lenTotal = 0;
                int i = 0;
                List<DateTime> listTimes = new List<DateTime>();
                List<long> listLen = new List<long>();
                listTimes.Add(DateTime.Now);
                while (count > 0)
                {
                    fileStream.Write(stByte, 0, count);
                    count = (int)responseStream.Read(stByte, 0, stByte.Length);
                    byte[] byteData = new byte[10240];
                    listLen.Add(count);
                    i++;
                    hasDown += count;
                    lenTotal += count;
                    if (ad_progress != null)
                    {
                        TimeSpan timeSpan = DateTime.Now - listTimes[0];
                        decimal seconds = (decimal)timeSpan.TotalSeconds;
                        if (seconds == 0) seconds = 1;
                        //计算当前速度
                        long lenTotal1 = 0;
                        foreach (long len in listLen) lenTotal1 += len;
                        // Same sliding-window speed in KB per second as the uploads, trimmed after
                        // 5000 reads.
                        decimal curSpeed = (decimal)lenTotal1 / 1024 / seconds;
                        //存储时间
                        listTimes.Add(DateTime.Now);
                        if (i > 5000)
                        {
                            listTimes.RemoveAt(0);
                            listLen.RemoveAt(0);
                        }
                        ad_progress(Uri.UnescapeDataString(as_filename), curSpeed, hasDown, Convert.ToInt64(responseContentLength), obj);
                    }
                }

                fileStream.Close();
                responseStream.Close();

                // Success returns OK with the full local path.
                return "OK" + tempFileStr;

            }
            catch (Exception ex)
            {
                // Failures return only the exception message, not the full text most other methods
                // return.
                return ex.Message;
            }
        }
        //取得下载地址
        public string GetDownUrl(string as_fileid,int validityHour = 48)
        {
            //变更加密方法为AES
            string httpUrl = _httpURL.Replace("/a/post","")+"/ShowFiles";
            // Builds a share link without contacting the server: the base is the endpoint without
            // /a/post plus /ShowFiles, and the query carries the action erpfiles, an encrypted
            // payload as showtoken, and a random value as md5, which is also the input from which
            // the encryption key is derived.
            string urlPara = "?action={0}&showtoken={1}&md5={2}";
            // Random value: DES.Md5_16 of a fresh GUID in N format, upper-cased; a new one is made
            // on every call, so two links for the same file differ.
            string shortRandomMd5 = DES.Md5_16(Guid.NewGuid().ToString("N")).ToUpper();
            // Payload is fileid, ComName and an expiry date joined by |. Only the date survives,
            // so the time of day is dropped: 30 hours from 20:00 lands at 02:00 two days later and
            // just that date is kept. ComName must already be set by the credential Login.
            var fileInfo = as_fileid + "|" + ComName + "|" + DateTime.Now.AddHours(validityHour).ToString("yyyy-MM-dd");//时间有效期
            // The key is DES.Md5_16 of the random value followed by a fixed suffix, so it changes
            // with every link.
            fileInfo = AES.Encrypt(fileInfo, DES.Md5_16(shortRandomMd5+"<SHOW_TOKEN_SECRET>"));
            urlPara = string.Format(urlPara, "erpfiles", fileInfo, shortRandomMd5);
            httpUrl = httpUrl + urlPara;
            // The encrypted text goes into the query as AES.Encrypt returned it, with no further
            // encoding here.
            return httpUrl;
        }
        //临时上传（仅作为服务器执行档或图片上传，路径为[服务器及路径]/excute/get/[网页连接文件名])
        //返回值 OK:，DATA=执行档网页连接文件名
        //需指定文件路径，下载文件名，及上传路径
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string TmpUpLoad(string as_LocalfileName, ProgressDelegate? ad_progress=null, object? obj=null)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            _responseStr = "";
            // Temporary upload keyed by content: the server is asked for the size stored under
            // this digest, and if it equals the local length the file is only registered again
            // through RepeatUpload with type tmp. Otherwise the remaining bytes are streamed under
            // action tmp-upload and the result is OK plus the new fileid.
            string lsMd5 = FilesMD5.getMD5File(as_LocalfileName);
            string lsExsitsFileId;
            // This lookup runs before the token check below, so it is still sent, with an empty
            // token, when no login is held.
            long lsExsitsLen = GetFileSize(lsMd5, out lsExsitsFileId);
            long localLen = new FileInfo(as_LocalfileName).Length;
            if (localLen == lsExsitsLen)
            {
                return RepeatUpload(lsMd5, Path.GetFileName(as_LocalfileName), "tmp");
            }
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            //定义
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            // The name is encoded as it stands, without the parenthesis replacement used by
            // ErpUpLoad and DownUpLoad.
            var filenameEnc = GYstring.UrlEncode(Path.GetFileName(as_LocalfileName));
            FileStream fileStream = new FileStream(as_LocalfileName, FileMode.Open, FileAccess.Read);
            long fileLen = fileStream.Length;
            // The resume offset is the size stored for this digest, not for this name.
            if (lsExsitsLen > 0)
            {
                fileStream.Seek(lsExsitsLen, SeekOrigin.Current);
                fileLen = fileStream.Length - lsExsitsLen;
                if (fileLen < 0) fileLen = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "tmp-upload";
            postData1 = "action={0}&token={1}&filemd5={2}&filename={3}&filesize={4}";
            // Unlike the directory uploads, the digest is sent here and no directory field is
            // included.
            postData1 = string.Format(postData1, action, _Token, lsMd5, filenameEnc, fileLen);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                //readStream
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = fileStream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = fileStream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i>5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            // Progress adds the stored length to the bytes sent, out of the full
                            // local length.
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + lsExsitsLen, localLen, obj);
                        }
                    }
                    //进度条
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            
                            // Success returns OK followed by the fileid, or OK alone when the
                            // reply has none.
                            return "OK" + fileId;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //关闭文件流
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch
                        {
                        }
                        fileStream.Dispose();
                        fileStream = null;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    // Retrying repeats the digest and size lookup, so the next attempt resumes
                    // from the server's new stored size for this content.
                    return TmpUpLoad(as_LocalfileName, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

        }
        //stream-临时上传（仅作为服务器执行档或图片上传用）
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string TmpUpLoad(Stream as_stream, string as_filename, ProgressDelegate? ad_progress=null, object? obj=null)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            _responseStr = "";
            // The digest is computed from the stream before anything else; wherever
            // FilesMD5.getMD5Stream leaves the position is where the relative Seek below starts
            // when the server already has part of the content.
            string lsMd5 = FilesMD5.getMD5Stream(as_stream);
            string lsExsitsFileId;
            long lsExsitsLen = GetFileSize(lsMd5, out lsExsitsFileId);
            long localLen = as_stream.Length;
            if (localLen == lsExsitsLen)
            {
                // Duplicates are registered with type erp here, while the file overload uses tmp.
                return RepeatUpload(lsMd5, as_filename, "erp");
            }
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            //定义
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            //urlencode
            var filenameEnc = GYstring.UrlEncode(as_filename);
            long fileLen = localLen;
            // With nothing stored, Position is set to 0 so the whole stream is sent; otherwise
            // Seek moves forward from the current position.
            if (lsExsitsLen > 0)
            {
                as_stream.Seek(lsExsitsLen, SeekOrigin.Current);
                fileLen = as_stream.Length - lsExsitsLen;
                if (fileLen < 0) fileLen = 0;
            }
            else
            {
                as_stream.Position = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "tmp-upload";
            postData1 = "action={0}&token={1}&filemd5={2}&filename={3}&filesize={4}";
            postData1 = string.Format(postData1, action, _Token, lsMd5, filenameEnc, fileLen);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = as_stream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = as_stream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i>5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + lsExsitsLen, localLen, obj);
                        }
                    }
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            
                            // Success returns OK plus the new fileid.
                            return "OK" + fileId;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //重置文件流位置
                    if (as_stream != null)
                    {
                        // Rewound so the recursive call's digest, lookup and relative Seek all
                        // start from the beginning.
                        as_stream.Position = 0;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    return TmpUpLoad(as_stream, as_filename, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (as_stream != null)
                {
                    // The caller's stream is disposed on every exit that reached the try block,
                    // including after a retry.
                    as_stream.Close();
                    as_stream.Dispose();
                    as_stream = null;
                }
            }
        }
        //临时下载
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string TmpDownLoad(string as_path, string as_filename,string as_fileid, ProgressDelegate? ad_progress = null, object? obj=null, bool ab_resume = false)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            // Downloads a temporary file by fileid into as_path. Without ab_resume it picks a free
            // local name, returning early when an existing candidate matches the reply's Etag;
            // with ab_resume it appends to as_path/as_filename from its current length. An empty
            // as_filename takes the name from Content-Disposition. Returns OK plus the local path,
            // decoded error text, a file-missing message, or exception text.
            if (string.IsNullOrEmpty(as_fileid))
            {
                return "文件ID不能为空";
            }

            string actionstr = "tmp-download";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            // fileid and token travel only in the action header; the body is just the action name.
            string postData = "action={0}&fileid={1}&token={2}";
            postData = string.Format(postData, actionstr, as_fileid, _Token);
            req.Headers.Add("action", postData);

            if (!Directory.Exists(as_path))
            {
                Directory.CreateDirectory(as_path);
            }
            string tempFileStr = string.Empty;
            //判断存在文件是否完整
            if (ab_resume && !string.IsNullOrEmpty(as_filename) && File.Exists(Path.Combine(as_path, as_filename)))
            {
                // Resume asks for bytes from the existing length onward through a Range header;
                // the length is cast to int, so resume offsets must stay within int.MaxValue,
                // 2,147,483,647 bytes, and an empty existing file requests the whole file.
                tempFileStr  = Path.Combine(as_path, as_filename);
                var fiSize = new System.IO.FileInfo(tempFileStr).Length;
                if(fiSize > 0)
                req.AddRange((int)fiSize);
            }

            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);
                    //返回头
                    HttpWebResponse webResponse = req.GetResponse() as HttpWebResponse;
                    var disposition = webResponse.Headers["Content-Disposition"];
                    // A reply without Content-Disposition is taken as an error body rather than
                    // file data; its decoded errmsg and stackTrace are concatenated and returned.
                    if (string.IsNullOrEmpty(disposition))
                    {
                        GetErrMsg(webResponse, out int errcode, out string errmsg, out string stackTrace);
                        writer.Close();
                        writer.Dispose();
                        webResponse.Close();
                        return errmsg + stackTrace;
                        
                    }
                    if (string.IsNullOrEmpty(as_filename))
                    {
                        // Example: attachment;filename=plan%20v2.pdf becomes plan v2.pdf after
                        // unescaping, and Path.GetFileName then drops any directory part; only
                        // that exact prefix text is removed, so other header layouts leave extra
                        // text in the name.
                        as_filename = disposition.Replace("attachment;filename=", "");
                        as_filename = Uri.UnescapeDataString(as_filename);
                        as_filename = Path.GetFileName(as_filename);
                    }
                    //单位长度
                    var contentLength = webResponse.Headers["Content-Length"];
                    // Without Content-Length the call stops with a fixed message saying the file
                    // does not exist, without reading the body.
                    if (string.IsNullOrEmpty(contentLength))
                    {
                        writer.Close();
                        writer.Dispose();
                        webResponse.Close();
                        return "文件不存在";
                    }
                    //获取断点
                    var contentRange = webResponse.Headers["Content-Range"];
                    tempFileStr = Path.Combine(as_path, as_filename);
                    // Etag is compared with the local value from FilesMD5.getMD5File to recognise
                    // a copy already downloaded.
                    var disposMd5 = webResponse.Headers["Etag"];
                    if (!ab_resume)
                    {
                        //读取tempfileStr按格式添加(1)
                        int i = 1;
                        // Example: if report.pdf exists with a different digest, report(1).pdf is
                        // tried, then report(2).pdf and so on; the first name not in use is
                        // written, and any candidate whose digest matches Etag ends the call with
                        // OK and that path.
                        while (File.Exists(tempFileStr))
                        {
                            var fileMd5 = FilesMD5.getMD5File(tempFileStr);
                            if (disposMd5 == fileMd5)
                            {
                                writer.Close();
                                writer.Dispose();
                                webResponse.Close();
                                return "OK" + tempFileStr;
                            }
                            tempFileStr = Path.Combine(as_path, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(as_filename), i, Path.GetExtension(as_filename)));
                            i++;
                        }
                    }
                    //request responseStream
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        long hasDownload = 0;
                        long totalHasDown = 0;
                        Stream fileStream = null;
                        // Only a resumed call whose reply includes Content-Range appends; if the
                        // server ignored the Range request, the file is recreated and the whole
                        // body written from the start.
                        if (ab_resume && !string.IsNullOrEmpty(contentRange))
                        {
                            // Example: Content-Range bytes 4096-9999/10000 gives 4096-9999/10000
                            // after the space and 4096 before the dash; writing then appends,
                            // progress starts at 4096, and the total becomes Content-Length 5904
                            // plus 4096, that is 10000.
                            string range = contentRange.Substring(contentRange.IndexOf(" ") + 1);
                            range = range.Substring(0, range.IndexOf("-"));
                            if (long.TryParse(range, out long result))
                            {
                                fileStream = new FileStream(tempFileStr, FileMode.Append);
                                hasDownload = result;
                                // ToString with 0.## on a long yields plain digits, so the sum
                                // converts back in the progress calls.
                                contentLength = (Convert.ToInt64(contentLength) + result).ToString("0.##");
                            }
                        }
                        if (fileStream == null)
                        {
                            // FileMode.Create truncates any file at this path, which is either a
                            // fresh numbered name or the resumed file when no range came back.
                            fileStream = new FileStream(tempFileStr, FileMode.Create);
                        }

                        try
                        {
                            int i = 0;
                            byte[] byteData = new byte[10240];
                            // Reads 10240 bytes at a time; each chunk is written before the next
                            // read, and hasDownload includes the resumed offset.
                            int byteLen = stream.Read(byteData, 0, byteData.Length);
                            List<DateTime> listTimes = new List<DateTime>();
                            List<long> listLen = new List<long>();
                            listTimes.Add(DateTime.Now);
                            while (byteLen > 0)
                            {
                                {
                                    listLen.Add(byteLen);
                                    i++;
                                    totalHasDown += byteLen;
                                    hasDownload += byteLen;
                                    //已下载大小
                                    fileStream.Write(byteData, 0, byteLen);

                                    byteLen = stream.Read(byteData, 0, byteData.Length);
                                    if (ad_progress != null)
                                    {
                                        TimeSpan timeSpan = DateTime.Now - listTimes[0];
                                        decimal seconds = (decimal)timeSpan.TotalSeconds;
                                        if (seconds == 0) seconds = 1;
                                        //计算当前速度
                                        long lenTotal1 = 0;
                                        foreach (long len in listLen) lenTotal1 += len;
                                        decimal curSpeed = (decimal)lenTotal1 / 1024 / seconds;
                                        //存储时间
                                        listTimes.Add(DateTime.Now);
                                        if (i>5000)
                                        {
                                            listTimes.RemoveAt(0);
                                            listLen.RemoveAt(0);
                                        }
                                        // Progress total is the full file length after the range
                                        // adjustment above.
                                        ad_progress(Uri.UnescapeDataString(as_filename), curSpeed, hasDownload, Convert.ToInt64(contentLength), obj);
                                    }
                                }
                            }
                        }
                        catch (WebException e)
                        {
                            // Only a WebException while streaming the body triggers a retry, and
                            // only when some bytes arrived; other exceptions reach the outer catch
                            // and return their text.
                            if (totalHasDown > 0)
                            {
                                //关闭文件流
                                if (fileStream != null)
                                {
                                    fileStream.Close();
                                    fileStream.Dispose();
                                    fileStream = null;
                                }
                                Thread.Sleep(2000);
                                Console.WriteLine("本次下载" + (totalHasDown / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                                // The retry passes the name actually in use, including any (n)
                                // suffix, with ab_resume true, so the next call sends a Range from
                                // the partial file's length and appends.
                                return TmpDownLoad(as_path, Path.GetFileName(tempFileStr), as_fileid, ad_progress, obj, true);
                            }
                            return e.ToString();
                        }
                        finally
                        {
                            // Flushes and closes the file on every exit from the streaming block;
                            // on the retry path the reference was already nulled.
                            if (fileStream != null)
                            {
                                fileStream.Flush();
                                fileStream.Close();
                                fileStream.Dispose();

                            }
                        }
                        // Final progress call reports the full total with speed 0.
                        if (ad_progress != null)
                            ad_progress(Uri.UnescapeDataString(as_filename), 0, Convert.ToInt64(contentLength), Convert.ToInt64(contentLength), obj);
                    }
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            // Success returns OK plus the local path that was written.
            return "OK" + tempFileStr;
        }
        //常规上传（需指定ERP目录）
        public string ErpUpLoad(string as_LocalfileName,string as_currentdir = "", ProgressDelegate? ad_progress = null, object? obj=null)
        {
            // Regular ERP upload keyed by content digest, like TmpUpLoad but with the parenthesis
            // cleanup, action erp-upload and a currentdir field. An equal stored length registers
            // the content again through RepeatUpload with type erp; otherwise the rest is streamed
            // and OK plus the new fileid is returned.
            string lsMd5 = FilesMD5.getMD5File(as_LocalfileName);
            string lsExsitsFileId;
            long lsExsitsLen = GetFileSize(lsMd5, out lsExsitsFileId);
            long localLen = new FileInfo(as_LocalfileName).Length;
            var fileName = Path.GetFileName(as_LocalfileName);
            fileName = fileName.Replace("(", "_");
            fileName = fileName.Replace(")", "_");
            fileName = fileName.Replace("（", "_");
            fileName = fileName.Replace("）", "_");
            // Example: a 1,000,000-byte file whose digest already has 1,000,000 bytes stored
            // returns RepeatUpload's OK plus fileid without opening the file.
            if (localLen == lsExsitsLen)
            {
                return RepeatUpload(lsMd5, fileName, "erp");
            }
            // The token check follows the size lookup, so that lookup is sent even without a
            // login.
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            //定义
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            var filenameEnc = GYstring.UrlEncode(fileName);
            FileStream fileStream = new FileStream(as_LocalfileName, FileMode.Open, FileAccess.Read);
            long fileLen = fileStream.Length;
            if (lsExsitsLen > 0)
            {
                fileStream.Seek(lsExsitsLen, SeekOrigin.Current);
                fileLen = fileStream.Length - lsExsitsLen;
                if (fileLen < 0) fileLen = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "erp-upload";
            postData1 = "action={0}&token={1}&filemd5={2}&filename={3}&filesize={4}&currentdir={5}";
            // currentdir is inserted as given; only the file name is encoded.
            postData1 = string.Format(postData1, action, _Token, lsMd5, filenameEnc, fileLen, as_currentdir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                //readStream
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = fileStream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = fileStream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i>5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            // Progress adds the stored length to the bytes sent, out of the full
                            // local length.
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + lsExsitsLen, localLen, obj);
                        }
                    }
                    //进度条
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            
                            return "OK" + fileId;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //关闭文件流
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch
                        {
                        }
                        fileStream.Dispose();
                        fileStream = null;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    // The retry repeats the digest computation and the size lookup before
                    // resuming.
                    return ErpUpLoad(as_LocalfileName, as_currentdir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

        }
        //常规上传-stream
        public string ErpUpLoad(Stream as_stream, string as_filename, string as_currentdir, ProgressDelegate? ad_progress = null, object? obj = null)
        {
            // Stream overload of the ERP upload: the digest is taken from the stream, and the
            // stream is closed in the finally block once streaming starts, so callers cannot reuse
            // it afterwards; the duplicate and token returns leave it open.
            var lsMd5 = FilesMD5.getMD5Stream(as_stream);
            string lsExsitsFileId;
            long lsExsitsLen = GetFileSize(lsMd5, out lsExsitsFileId);
            long localLen = as_stream.Length;
            if (localLen == lsExsitsLen)
            {
                return RepeatUpload(lsMd5, as_filename, "erp");
            }
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            //定义
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            //urlencode
            var filenameEnc = GYstring.UrlEncode(as_filename);
            long fileLen = localLen;
            // Seek is relative to the position left after the digest; with nothing stored, the
            // stream is rewound to 0 and sent whole.
            if (lsExsitsLen > 0)
            {
                as_stream.Seek(lsExsitsLen, SeekOrigin.Current);
                fileLen = as_stream.Length - lsExsitsLen;
                if (fileLen < 0) fileLen = 0;
            }
            else
            {
                as_stream.Position = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "erp-upload";
            postData1 = "action={0}&token={1}&filemd5={2}&filename={3}&filesize={4}&currentdir={5}";
            postData1 = string.Format(postData1, action, _Token, lsMd5, filenameEnc, fileLen, as_currentdir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = as_stream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = as_stream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i>5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + lsExsitsLen, localLen, obj);
                        }
                    }
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileId = resultObj["fileid"] == null ? "" : resultObj["fileid"].ToString();
                            
                            // Success returns OK plus the new fileid.
                            return "OK" + fileId;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //重置文件流位置
                    if (as_stream != null)
                    {
                        // Rewinding lets the recursive call's relative Seek land on its freshly
                        // queried offset.
                        as_stream.Position = 0;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    return ErpUpLoad(as_stream, as_filename, as_currentdir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (as_stream != null)
                {
                    as_stream.Close();
                    as_stream.Dispose();
                    as_stream = null;
                }
            }

        }
        //erp下载
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string ErpDownLoad(string as_path, string as_filename, string as_fileid, ProgressDelegate? ad_progress = null, object? obj =null, bool ab_resume = false)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            // Same flow as TmpDownLoad under action erp-download: error replies are recognised by
            // a missing Content-Disposition, existing matching files by Etag, and interrupted
            // transfers resume through a recursive call with ab_resume true.
            if (string.IsNullOrEmpty(as_fileid))
            {
                return "文件ID不能为空";
            }

            string actionstr = "erp-download";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&fileid={1}&token={2}";
            postData = string.Format(postData, actionstr, as_fileid, _Token);
            req.Headers.Add("action", postData);
            if (!Directory.Exists(as_path))
            {
                Directory.CreateDirectory(as_path);
            }
            string tempFileStr = string.Empty;
            //判断存在文件是否完整
            if (ab_resume && !string.IsNullOrEmpty(as_filename) && File.Exists(Path.Combine(as_path, as_filename)))
            {
                // Range resume happens only when the caller asks for it and the named file exists;
                // the cast to int limits offsets to 2,147,483,647 bytes.
                tempFileStr = Path.Combine(as_path, as_filename);
                var fiSize = new System.IO.FileInfo(tempFileStr).Length;
                if (fiSize > 0)
                    req.AddRange((int)fiSize);
            }

            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);
                    //返回头
                    HttpWebResponse webResponse = req.GetResponse() as HttpWebResponse;
                    // No Content-Disposition means an error body, decoded through GetErrMsg and
                    // returned as errmsg plus stackTrace.
                    var disposition = webResponse.Headers["Content-Disposition"];
                    if (string.IsNullOrEmpty(disposition))
                    {
                        GetErrMsg(webResponse, out int errcode, out string errmsg, out string stackTrace);
                        writer.Close();
                        writer.Dispose();
                        webResponse.Close();
                        return errmsg + stackTrace;
                    }
                    if (string.IsNullOrEmpty(as_filename))
                    {
                        as_filename = disposition.Replace("attachment;filename=", "");
                        as_filename = Uri.UnescapeDataString(as_filename);
                        as_filename = Path.GetFileName(as_filename);
                    }
                    //单位长度
                    var contentLength = webResponse.Headers["Content-Length"];
                    if (string.IsNullOrEmpty(contentLength))
                    {
                        writer.Close();
                        writer.Dispose();
                        webResponse.Close();
                        return "文件不存在";
                    }
                    //获取断点
                    var contentRange = webResponse.Headers["Content-Range"];
                    tempFileStr = Path.Combine(as_path, as_filename);
                    var disposMd5 = webResponse.Headers["Etag"];
                    // Fresh downloads do not overwrite a differing file; they try name(1).ext,
                    // name(2).ext and so on, and stop early when an existing candidate matches
                    // Etag.
                    if (!ab_resume)
                    {
                        //读取tempfileStr按格式添加(1)
                        int i = 1;
                        while (File.Exists(tempFileStr))
                        {
                            var fileMd5 = FilesMD5.getMD5File(tempFileStr);
                            if (disposMd5 == fileMd5)
                            {
                                writer.Close();
                                writer.Dispose();
                                webResponse.Close();
                                return "OK" + tempFileStr;
                            }
                            tempFileStr = Path.Combine(as_path, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(as_filename), i, Path.GetExtension(as_filename)));
                            i++;
                        }
                    }
                    //request responseStream
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        long hasDownload = 0;
                        long totalHasDown = 0;
                        Stream fileStream = null;
                        // Appending depends on Content-Range in the reply; otherwise
                        // FileMode.Create truncates the named file.
                        if (ab_resume && !string.IsNullOrEmpty(contentRange))
                        {
                            string range = contentRange.Substring(contentRange.IndexOf(" ") + 1);
                            range = range.Substring(0, range.IndexOf("-"));
                            if (long.TryParse(range, out long result))
                            {
                                fileStream = new FileStream(tempFileStr, FileMode.Append);
                                hasDownload = result;
                                contentLength = (Convert.ToInt64(contentLength) + result).ToString("0.##");
                            }
                        }
                        if (fileStream == null)
                        {
                            fileStream = new FileStream(tempFileStr, FileMode.Create);
                        }

                        try
                        {
                            int i = 0;
                            byte[] byteData = new byte[10240];
                            int byteLen = stream.Read(byteData, 0, byteData.Length);
                            List<DateTime> listTimes = new List<DateTime>();
                            List<long> listLen = new List<long>();
                            listTimes.Add(DateTime.Now);
                            while (byteLen > 0)
                            {
                                {
                                    listLen.Add(byteLen);
                                    i++;
                                    totalHasDown += byteLen;
                                    hasDownload += byteLen;
                                    //已下载大小
                                    fileStream.Write(byteData, 0, byteLen);
                                    byteLen = stream.Read(byteData, 0, byteData.Length);
                                    if (ad_progress != null)
                                    {
                                        TimeSpan timeSpan = DateTime.Now - listTimes[0];
                                        decimal seconds = (decimal)timeSpan.TotalSeconds;
                                        if (seconds == 0) seconds = 1;
                                        //计算当前速度
                                        long lenTotal1 = 0;
                                        foreach (long len in listLen) lenTotal1 += len;
                                        decimal curSpeed = (decimal)lenTotal1 / 1024 / seconds;
                                        //存储时间
                                        listTimes.Add(DateTime.Now);
                                        if (i>5000)
                                        {
                                            listTimes.RemoveAt(0);
                                            listLen.RemoveAt(0);
                                        }
                                        // Progress reports hasDownload, which starts at the range
                                        // offset, against the adjusted total.
                                        ad_progress(Uri.UnescapeDataString(as_filename), curSpeed, hasDownload, Convert.ToInt64(contentLength), obj);
                                    }
                                }
                            }
                        }
                        catch (WebException e)
                        {
                            if (totalHasDown > 0)
                            {
                                //关闭文件流
                                if (fileStream != null)
                                {
                                    fileStream.Close();
                                    fileStream.Dispose();
                                    fileStream = null;
                                }
                                Thread.Sleep(2000);
                                Console.WriteLine("本次下载" + (totalHasDown / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                                // Retries with the name actually written so the partial file is
                                // extended instead of a new numbered name being picked.
                                return ErpDownLoad(as_path, Path.GetFileName(tempFileStr), as_fileid, ad_progress, obj, true);
                            }
                            return e.ToString();
                        }
                        finally
                        {
                            if (fileStream != null)
                            {
                                fileStream.Flush();
                                fileStream.Close();
                                fileStream.Dispose();

                            }
                        }
                        if(ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(as_filename), 0, Convert.ToInt64(contentLength), Convert.ToInt64(contentLength), obj);
                    }
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            // Success returns OK plus the local path.
            return "OK" + tempFileStr;
        }

        //product-set-bills
        public string ErpSetBills(string as_fileid, string as_billno, string as_type, string as_memo)
        {
            // Links a stored file to a bill number, type and memo under action erp-bills. Returns
            // OK on errcode 0, the raw reply when it is not JSON or lacks errcode, errmsg for
            // other codes, and the exception message on failure, which is also stored in
            // ResponseStr.
            _responseStr = "";
            
            string actionstr = "erp-bills";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&fileid={1}&token={2}&billno={3}&type={4}&memo={5}";
            // Only the memo is encoded; fileid, bill number and type are inserted as given.
            postData = string.Format(postData, actionstr, as_fileid, _Token, as_billno, as_type, GYstring.UrlEncode(as_memo));
            req.Headers.Add("action", postData);

            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);
                    //返回头
                    WebResponse webResponse = req.GetResponse();
                    //request responseStream
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                // There is no fallback to the raw reply here: if errmsg is absent,
                                // the dereference throws and the catch below returns that
                                // exception's message.
                                return resultObj["errmsg"].ToString();
                            }
                            return "OK";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _responseStr = ex.Message;
                return _responseStr;
            }
        }
        //备份服务器upload
        public string BackUpLoad(string as_LocalfileName,string as_ServerNo,string ad_dir, ProgressDelegate? ad_progress = null, object? obj=null)
        {
            // Uploads a local file to backup server as_ServerNo in directory ad_dir, resuming from
            // the length BackFileSize reports for that name. The digest is computed first and sent
            // as filemd5; an equal stored length returns OK plus the cleaned local name without
            // uploading.
            string lsMd5 = FilesMD5.getMD5File(as_LocalfileName);
            // The size query runs before the token check, so it is still sent when no token is
            // held.
            long existsLen = BackFileSize(as_LocalfileName,as_ServerNo,ad_dir);
            long localLen = new FileInfo(as_LocalfileName).Length;
            var fileName = Path.GetFileName(as_LocalfileName);
            fileName = fileName.Replace("(", "_");
            fileName = fileName.Replace(")", "_");
            fileName = fileName.Replace("（", "_");
            fileName = fileName.Replace("）", "_");
            if (localLen == existsLen)
            {
                return "OK" + fileName;
            }
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            //定义
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            var filenameEnc = GYstring.UrlEncode(fileName);
            FileStream fileStream = new FileStream(as_LocalfileName, FileMode.Open, FileAccess.Read);
            long fileLen = fileStream.Length;
            if (existsLen > 0)
            {
                fileStream.Seek(existsLen, SeekOrigin.Current);
                fileLen = fileStream.Length - existsLen;
                if (fileLen < 0) fileLen = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "backup-upload";
            // serverno and dir are inserted as given; only the cleaned file name is encoded.
            postData1 = "action={0}&token={1}&filemd5={2}&filename={3}&filesize={4}&serverno={5}&dir={6}";
            postData1 = string.Format(postData1, action, _Token, lsMd5, filenameEnc, fileLen,as_ServerNo,ad_dir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                //readStream
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = fileStream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = fileStream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i>5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            // Progress adds the backup server's stored length to the bytes sent.
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + existsLen, localLen, obj);
                        }
                    }
                    //进度条
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // Success returns OK plus the name the backup server stored.
                            fileName = resultObj["filename"] == null ? "" : resultObj["filename"].ToString(); 
                            //回传数据信息
                            return "OK" + fileName;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //关闭文件流
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch
                        {
                        }
                        fileStream.Dispose();
                        fileStream = null;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    // Each retry re-queries the backup server's stored length for this name and
                    // resumes from there.
                    return BackUpLoad(as_LocalfileName,as_ServerNo, ad_dir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
        }
        //获取备份服务器文件大小
        public long BackFileSize(string as_filename,string as_ServerNo,string ad_dir)
        {
            // Returns the length the backup server holds for a bare file name in ad_dir, or -1 on
            // any failure; after an exception its message is kept in ResponseStr, while a reply
            // that fails the checks leaves the raw reply there.
            as_filename = GYstring.UrlEncode(Path.GetFileName(as_filename));
            _responseStr = "";
            string actionstr = "backup-size";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            // filemd5 is the literal text null; the lookup is by name, server number and
            // directory.
            string postData = "action={0}&filemd5=null&filename={1}&token={2}&serverno={3}&dir={4}";
            postData = string.Format(postData, actionstr, as_filename, _Token,as_ServerNo,ad_dir);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return -1;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return -1;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return -1;
                            }
                            String fileSize = resultObj["size"] == null ? "" : resultObj["size"].ToString();
                            return Convert.ToInt64(fileSize);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _responseStr = err.Message;
                return -1;
            }
        }

        //获取备份服务器文件MD5
        public string BackFileMd5(string as_filename, string as_ServerNo, string ad_dir)
        {
            // Asks the backup server for the md5 field of a file by name and directory; an empty
            // string stands for any failure, so only ResponseStr tells a refused request from a
            // network error.
            as_filename = GYstring.UrlEncode(Path.GetFileName(as_filename));
            _responseStr = "";
            string actionstr = "backup-md5";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&filemd5=null&filename={1}&token={2}&serverno={3}&dir={4}";
            postData = string.Format(postData, actionstr, as_filename, _Token, as_ServerNo, ad_dir);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return "";
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return "";
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return "";
                            }
 
                            // An empty string also results when the reply has errcode 0 but no md5
                            // field.
                            String fileSize = resultObj["md5"] == null ? "" : resultObj["md5"].ToString();
                            return fileSize;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _responseStr = err.Message;
                return "";
            }
        }

        //文件名改名
        public string BackupReName(string as_filename,string as_newname, string as_ServerNo, string ad_dir)
        {
            // Asks the backup server to rename a file in ad_dir and returns the resulting name
            // from the reply, or an empty string on any failure.
            as_filename = GYstring.UrlEncode(Path.GetFileName(as_filename));
            _responseStr = "";
            string actionstr = "backup-rename";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&filemd5=null&filename={1}&token={2}&serverno={3}&dir={4}&newname={5}";
            // The current name is encoded; as_newname, serverno and dir are inserted as given.
            postData = string.Format(postData, actionstr, as_filename, _Token, as_ServerNo, ad_dir,as_newname);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return "";
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return "";
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return "";
                            }
 
                            // A success reply without newname also yields an empty string, the
                            // same as a failure.
                            String fileSize = resultObj["newname"] == null ? "" : resultObj["newname"].ToString();
                            return fileSize;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _responseStr = err.Message;
                return "";
            }
        }

        //setup
        public string SetUpUpLoad(string as_LocalfileName, string as_dir, ProgressDelegate? ad_progress = null, object? obj = null)
        {
            // Uploads a local file into as_dir under action setup-upload, following DownUpLoad's
            // flow: token check, size lookup, name cleanup, skip on equal length, resume,
            // streaming and recursive retry. The stored length comes from DwonFileSize, the
            // down-size action, not from SetUpFileSize.
            _responseStr = "";
            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            // The lookup uses the uncleaned local name, while the upload header carries the
            // cleaned one.
            long existsLen = DwonFileSize(as_LocalfileName, as_dir);
            long localLen = new FileInfo(as_LocalfileName).Length;
            var fileName = Path.GetFileName(as_LocalfileName);
            fileName = fileName.Replace("(", "_");
            fileName = fileName.Replace(")", "_");
            fileName = fileName.Replace("（", "_");
            fileName = fileName.Replace("）", "_");
            if (localLen == existsLen)
            {
                return "OK" + fileName;
            }
            //定义
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            var filenameEnc = GYstring.UrlEncode(fileName);
            FileStream fileStream = new FileStream(as_LocalfileName, FileMode.Open, FileAccess.Read);
            long fileLen = fileStream.Length;
            if (existsLen > 0)
            {
                fileStream.Seek(existsLen, SeekOrigin.Current);
                fileLen = fileStream.Length - existsLen;
                if (fileLen < 0) fileLen = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "setup-upload";
            // No filemd5 field is sent for this action.
            postData1 = "action={0}&token={1}&filename={2}&filesize={3}&dir={4}";
            postData1 = string.Format(postData1, action, _Token, filenameEnc, fileLen, as_dir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                //readStream
                int byteLen = 1024 * 10;
                Byte[] bArr = new byte[byteLen];
                int i = 0;
                int size = fileStream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = fileStream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i > 5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + existsLen, localLen, obj);
                        }
                    }
                    //进度条
                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            // Success returns OK plus the name the server stored.
                            fileName = resultObj["filename"] == null ? "" : resultObj["filename"].ToString();
                            //回传数据信息
                            return "OK" + fileName;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //关闭文件流
                    if (fileStream != null)
                    {
                        try
                        {
                            fileStream.Close();
                        }
                        catch
                        {
                        }
                        fileStream.Dispose();
                        fileStream = null;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    // The retry repeats the size lookup through DwonFileSize and resumes from its
                    // result.
                    return SetUpUpLoad(as_LocalfileName, as_dir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

        }
        /// <summary>
        /// Stream overload of the setup upload: the name is used as given, the stream is read from
        /// the server's stored offset relative to its current position, and it is disposed in the
        /// finally block once the try is reached; the token and equal-length returns leave it open.
        /// </summary>
        public string SetUpUpLoad(Stream as_stream, string as_filename, string as_dir, ProgressDelegate? ad_progress = null, object? obj = null)
        {
            _responseStr = "";

            if (string.IsNullOrEmpty(_Token))
            {
                return "登陆已过期,请重新登陆";
            }
            long existsLen = DwonFileSize(as_filename, as_dir);
            long localLen = as_stream.Length;
            if (localLen == existsLen)
            {
                return "OK" + as_filename;
            }
            //定义
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            //urlEncode
            var filenameEnc = GYstring.UrlEncode(as_filename);
            long fileLen = localLen;
            // With nothing stored, Position is reset to 0; otherwise Seek moves forward from
            // wherever the caller left the stream.
            if (existsLen > 0)
            {
                as_stream.Seek(existsLen, SeekOrigin.Current);
                fileLen = as_stream.Length - existsLen;
                if (fileLen < 0) fileLen = 0;
            }
            else
            {
                as_stream.Position = 0;
            }
            //actionstr
            string postData1 = string.Empty;
            string action = "setup-upload";
            postData1 = "action={0}&token={1}&filename={2}&filesize={3}&dir={4}";
            postData1 = string.Format(postData1, action, _Token, filenameEnc, fileLen, as_dir);
            req.Headers.Add("action", postData1);
            req.ContentLength = fileLen;
            long hasUpSize = 0;
            try
            {
                int byteLen = 1024 * 10;

                Byte[] bArr = new byte[byteLen];

                int i = 0;
                int size = as_stream.Read(bArr, 0, byteLen);
                using (Stream changeStream = req.GetRequestStream())
                {
                    List<DateTime> listTimes = new List<DateTime>();
                    List<long> listLen = new List<long>();
                    listTimes.Add(DateTime.Now);
                    while (size > 0)
                    {
                        changeStream.Write(bArr, 0, size);
                        hasUpSize += size;
                        listLen.Add(size);
                        i++;
                        size = as_stream.Read(bArr, 0, byteLen);
                        if (ad_progress != null)
                        {
                            TimeSpan timeSpan = DateTime.Now - listTimes[0];
                            decimal seconds = (decimal)timeSpan.TotalSeconds;
                            if (seconds == 0) seconds = 1;
                            //计算当前速度
                            long lenTotal = 0;
                            foreach (long len in listLen) lenTotal += len;
                            decimal curSpeed = (decimal)lenTotal / 1024 / seconds;
                            //存储时间
                            listTimes.Add(DateTime.Now);
                            if (i > 5000)
                            {
                                listTimes.RemoveAt(0);
                                listLen.RemoveAt(0);
                            }
                            ad_progress(Uri.UnescapeDataString(filenameEnc), curSpeed, hasUpSize + existsLen, localLen, obj);
                        }
                    }

                    if (ad_progress != null)
                        ad_progress(Uri.UnescapeDataString(filenameEnc), 0, localLen, localLen, obj);
                    //读取回复
                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return resultStr;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return resultStr;
                            //成功
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return resultObj["errmsg"] == null ? resultStr : resultObj["errmsg"].ToString();
                            }
                            String fileName = resultObj["filename"] == null ? "" : resultObj["filename"].ToString();
                            //回传数据信息
                            return "OK" + fileName;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (hasUpSize > 0)
                {
                    //重置文件流位置
                    if (as_stream != null)
                    {
                        // Rewound so the recursive call's relative Seek starts from the beginning.
                        as_stream.Position = 0;
                    }
                    Thread.Sleep(2000);
                    Console.WriteLine("本次上传" + (hasUpSize / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                    return SetUpUpLoad(as_stream, as_filename, as_dir, ad_progress, obj);
                }
                return err.ToString();
            }
            finally
            {
                //关闭文件流
                if (as_stream != null)
                {
                    as_stream.Close();
                    as_stream.Dispose();
                    as_stream = null;
                }
            }
        }
        //获取文件大小
        public long SetUpFileSize(string as_filename, string as_dir)
        {
            // Size lookup by bare encoded name and directory under action setup-size, returning -1
            // on any failure or a non-numeric size.
            as_filename = GYstring.UrlEncode(Path.GetFileName(as_filename));
            _responseStr = "";
            string actionstr = "setup-size";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&filemd5=null&filename={1}&token={2}&dir={3}";
            postData = string.Format(postData, actionstr, as_filename, _Token, as_dir);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return -1;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return -1;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return -1;
                            }
                            String fileSize = resultObj["size"] == null ? "" : resultObj["size"].ToString();
                            return Convert.ToInt64(fileSize);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                return -1;
            }
        }
        //sync-download
#pragma warning disable CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        public string SyncDownLoad(string as_user,string as_pass,string as_serverno,string as_path, string as_filename, string as_fileid, ProgressDelegate? ad_progress = null, object? obj = null)
#pragma warning restore CS8764 // 返回值的为 Null 性与重写成员不匹配(可能是由为 Null 性特性引起的)。
        {
            // Downloads a file by fileid using as_user, as_pass and as_serverno instead of the
            // session token, which is sent as 0. Resume needs no flag: if as_path/as_filename
            // exists with data, a Range request starts at its length. Returns OK plus the local
            // path, decoded error text, a file-missing message, or exception text.
            if (string.IsNullOrEmpty(as_fileid))
            {
                return "文件ID不能为空";
            }
            string actionstr = "sync-download";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&fileid={1}&token={2}&user={3}&pass={4}&serverno={5}";
            // User and password are placed unencoded in the action header, and token is the
            // literal 0.
            postData = string.Format(postData, actionstr, as_fileid, "0", as_user,as_pass,as_serverno);
            req.Headers.Add("action", postData);

            if (!Directory.Exists(as_path))
            {
                Directory.CreateDirectory(as_path);
            }
            string tempFileStr = string.Empty;
            //判断存在文件是否完整
            if (File.Exists(Path.Combine(as_path, as_filename)))
            {
                // When as_filename is empty, Path.Combine yields the directory itself and
                // File.Exists is false for directories, so no Range is requested and tempFileStr
                // stays empty until the reply's name is known.
                tempFileStr = Path.Combine(as_path, as_filename);
                var fiSize = new System.IO.FileInfo(tempFileStr).Length;
                if (fiSize > 0)
                    req.AddRange((int)fiSize);
            }

            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);
                    //返回头
                    HttpWebResponse webResponse = req.GetResponse() as HttpWebResponse;
                    var disposition = webResponse.Headers["Content-Disposition"];
                    if (string.IsNullOrEmpty(disposition))
                    {
                        // Error replies without Content-Disposition return errmsg plus stackTrace,
                        // decoded as in the other downloads.
                        GetErrMsg(webResponse, out int errcode, out string errmsg, out string stackTrace);
                        writer.Close();
                        writer.Dispose();
                        return errmsg + stackTrace;
                    }
                    if (string.IsNullOrEmpty(as_filename))
                    {
                        as_filename = disposition.Replace("attachment;filename=", "");
                        as_filename = Uri.UnescapeDataString(as_filename);
                        as_filename = Path.GetFileName(as_filename);
                        // The path comes from the header name; if that file already exists, no
                        // Range was sent, so it is later rewritten from the start.
                        tempFileStr = Path.Combine(as_path, as_filename);
                    }
                    //单位长度
                    var contentLength = webResponse.Headers["Content-Length"];
                    if (string.IsNullOrEmpty(contentLength))
                    {
                        writer.Close();
                        writer.Dispose();
                        webResponse.Close();
                        return "文件不存在";
                    }
                    //获取断点
                    var contentRange = webResponse.Headers["Content-Range"];
                    // This branch runs only when a caller-named file did not exist locally, so the
                    // existence checks find nothing: fileExiSize stays 0, SyncFileSize reporting 0
                    // returns OK with an empty path, and any other result sets the target path and
                    // downloads.
                    if (string.IsNullOrEmpty(tempFileStr))
                    {
                        //判断存在文件是否一致退出
                        long fileExiSize = 0;
                        if(File.Exists(tempFileStr))
                        {
                            var fileinfo = new System.IO.FileInfo(tempFileStr);
                            fileExiSize = fileinfo.Length;
                        }
                        // SyncFileSize makes a separate request with the same credentials while
                        // this reply is still open.
                        long fileNetSize = SyncFileSize(as_user,as_pass,as_serverno,as_fileid);
                        if (fileExiSize == fileNetSize)
                        {
                            writer.Close();
                            writer.Dispose();
                            webResponse.Close();
                            return "OK" + tempFileStr;
                        }
                        //判断是指定文件名则指定tempfilestr
                        tempFileStr = Path.Combine(as_path, as_filename);
                        int i = 1;
                        var disposMd5 = webResponse.Headers["Etag"];
                        while (File.Exists(tempFileStr))
                        {
                            var fileMd5 = FilesMD5.getMD5File(tempFileStr);
                            if (disposMd5 == fileMd5)
                            {
                                writer.Close();
                                writer.Dispose();
                                webResponse.Close();
                                return "OK" + tempFileStr;
                            }
                            tempFileStr = Path.Combine(as_path, string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(as_filename), i, Path.GetExtension(as_filename)));
                            i++;
                        }
                    }
                    //request responseStream
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        long hasDownload = 0;
                        long totalHasDown = 0;
                        Stream fileStream = null;
                        // A Content-Range in the reply means the Range request was honoured, and
                        // the partial file is extended from its end.
                        if (!string.IsNullOrEmpty(contentRange))
                        {
                            string range = contentRange.Substring(contentRange.IndexOf(" ") + 1);
                            range = range.Substring(0, range.IndexOf("-"));
                            if (long.TryParse(range, out long result))
                            {
                                fileStream = new FileStream(tempFileStr, FileMode.Append);
                                hasDownload = result;
                                contentLength = (Convert.ToInt64(contentLength) + result).ToString("0.##");
                            }
                        }
                        if (fileStream == null)
                        {
                            fileStream = new FileStream(tempFileStr, FileMode.Create);
                        }

                        try
                        {
                            int i = 0;
                            byte[] byteData = new byte[10240];
                            int byteLen = stream.Read(byteData, 0, byteData.Length);
                            List<DateTime> listTimes = new List<DateTime>();
                            List<long> listLen = new List<long>();
                            listTimes.Add(DateTime.Now);
                            while (byteLen > 0)
                            {
                                {
                                    listLen.Add(byteLen);
                                    i++;
                                    totalHasDown += byteLen;
                                    hasDownload += byteLen;
                                    //已下载大小
                                    fileStream.Write(byteData, 0, byteLen);

                                    byteLen = stream.Read(byteData, 0, byteData.Length);
                                    if (ad_progress != null)
                                    {
                                        TimeSpan timeSpan = DateTime.Now - listTimes[0];
                                        decimal seconds = (decimal)timeSpan.TotalSeconds;
                                        if (seconds == 0) seconds = 1;
                                        //计算当前速度
                                        long lenTotal1 = 0;
                                        foreach (long len in listLen) lenTotal1 += len;
                                        decimal curSpeed = (decimal)lenTotal1 / 1024 / seconds;
                                        //存储时间
                                        listTimes.Add(DateTime.Now);
                                        if (i > 5000)
                                        {
                                            listTimes.RemoveAt(0);
                                            listLen.RemoveAt(0);
                                        }
                                        // Progress reports bytes including the range offset
                                        // against the adjusted total.
                                        ad_progress(Uri.UnescapeDataString(as_filename), curSpeed, hasDownload, Convert.ToInt64(contentLength), obj);
                                    }
                                }
                            }
                        }
                        catch (WebException e)
                        {
                            if (totalHasDown > 0)
                            {
                                //关闭文件流
                                if (fileStream != null)
                                {
                                    fileStream.Close();
                                    fileStream.Dispose();
                                    fileStream = null;
                                }
                                Thread.Sleep(2000);
                                Console.WriteLine("本次下载" + (totalHasDown / 1024.00 / 1024.00).ToString("0.##") + "，已重置");
                                // The retry passes the same arguments, except that an as_filename
                                // that came in empty has by now been replaced with the header
                                // name; the partial file then exists, so the next call requests a
                                // Range from its length.
                                return SyncDownLoad(as_user,as_pass,as_serverno, as_path, as_filename, as_fileid, ad_progress, obj);
                            }
                            return e.ToString();
                        }
                        finally
                        {
                            if (fileStream != null)
                            {
                                fileStream.Flush();
                                fileStream.Close();
                                fileStream.Dispose();

                            }
                        }
                        if (ad_progress != null)
                            ad_progress(Uri.UnescapeDataString(as_filename), 0, Convert.ToInt64(contentLength), Convert.ToInt64(contentLength), obj);
                    }
                }

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            // Success returns OK plus the local path.
            return "OK" + tempFileStr;
        }

        //取文件大小
        //获取文件大小
        public long SyncFileSize(string as_user, string as_pass, string as_serverno, string as_fileid)
        {
            // Returns the size the server reports for fileid on server as_serverno, authenticated
            // by user and password, or -1 on any failure; exception messages are kept in
            // ResponseStr.
            _responseStr = "";
            string actionstr = "sync-size";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&fileid={1}&token={2}&user={3}&pass={4}&serverno={5}";
            // Token is the literal 0; fileid, user, password and server number are inserted as
            // given.
            postData = string.Format(postData, actionstr, as_fileid, "0", as_user, as_pass, as_serverno);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return -1;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return -1;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return -1;
                            }
                            String fileSize = resultObj["size"] == null ? "" : resultObj["size"].ToString();
                            return Convert.ToInt64(fileSize);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                _responseStr = err.Message;
                return -1;
            }
        }

        //取文件列表
        public string SyncFileList(string as_user, string as_pass,string as_serverno)
        {
            // Fetches the file list for as_serverno and returns the server's JSON unchanged
            // whenever it parses and has an errcode of any value, so callers check errcode
            // themselves. Parse failures and a missing errcode become a JSON string with errcode
            // -1 and a fixed Chinese message about failing to parse the server reply.
            _responseStr = "";
            string actionstr = "sync-list";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&serverno={1}&token={2}&user={3}&pass={4}";
            postData = string.Format(postData, actionstr, as_serverno, "0", as_user, as_pass);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return "{\"errcode\":-1,\"errmsg\":\"服务器消息解析错误\"}";
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return "{\"errcode\":-1,\"errmsg\":\"服务器消息解析错误\"}";
                            //返回结果
                            return resultStr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a JSON-shaped string with errcode -9 and the exception message
                // as errmsg.
                return "{\"errcode\":-9,\"errmsg\":\""+ex.Message+"\"}";
            }
        }

        //状态取文件
        public bool SyncFileState(string as_user, string as_pass,string as_serverno,string as_fileid,string as_state, string as_msg)
        {
            // Reports a state and message for fileid back to the server with the sync credentials;
            // true only for a JSON reply with errcode 0, false for everything else, including
            // exceptions, whose message is kept in ResponseStr.
            _responseStr = "";
            string actionstr = "sync-state";
            HttpWebRequest req = WebRequest.Create(new Uri(_httpURL)) as HttpWebRequest;
            req.Method = "POST";
            req.AllowWriteStreamBuffering = false;
            req.Timeout = 300000;
            req.ContentLength = actionstr.Length;
            req.ContentType = "application/x-www-form-urlencoded";

            string postData = "action={0}&fileid={1}&token={2}&user={3}&pass={4}&state={5}&msg={6}&serverno={7}";
            // Only the message is encoded; state, credentials and serverno are inserted as given.
            postData = string.Format(postData, actionstr, as_fileid, "0", as_user, as_pass, as_state,GYstring.UrlEncode(as_msg),as_serverno);
            req.Headers.Add("action", postData);
            byte[] data = Encoding.UTF8.GetBytes(actionstr);
            try
            {
                using (Stream writer = req.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);

                    WebResponse webResponse = req.GetResponse();
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            StringBuilder sb = new StringBuilder();
                            string resultStr = reader.ReadToEnd();
                            _responseStr = resultStr;
                            Newtonsoft.Json.Linq.JObject resultObj = null;
                            try
                            {
                                resultObj = Newtonsoft.Json.Linq.JObject.Parse(resultStr);
                            }
                            catch
                            {
                                return false;
                            }
                            //不包含错误信息
                            if (!resultObj.ContainsKey("errcode")) return false;
                            //错误信息
                            if (resultObj["errcode"].ToString() != "0")
                            {
                                return false;
                            }
                            // errcode 0 is the only path to true; the reply text stays in
                            // ResponseStr either way.
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _responseStr = ex.Message;
                return false;
            }
        }
    }
}
