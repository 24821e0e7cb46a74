using log4net;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeLin.Utils
{
    public class DownloadUtil
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum DownloadMethod
        {
           /// Specifies that download method should be read from config file parameter "DownloadClient"
           DEFAULT,
           WEB_CLIENT,
           CURL_CLIENT
        };

        static CurlThin.Enums.CURLcode globalInitResult = CurlThin.Enums.CURLcode.CURLE_OK;

        static DownloadUtil()
        {
            globalInitResult = CurlThin.CurlNative.Init(CurlThin.Enums.CURLglobal.CURL_GLOBAL_ALL);
            if (globalInitResult != CurlThin.Enums.CURLcode.CURLE_OK)
            {
                Log.Error("Cannot initialize CurlThin: " + globalInitResult.ToString());
            }
        }

        private static DownloadMethod GetDefaultDownloadMethod(DownloadMethod inputMethod)
        {
            if (inputMethod == DownloadMethod.DEFAULT)
            {
                DownloadMethod configMethod = DownloadMethod.CURL_CLIENT;
                if (Enum.TryParse(ConfigUtil.GetStringConfigParameter("DownloadClient", "CURL_CLIENT"), out configMethod))
                {
                    return configMethod;
                }
                else
                {
                    return DownloadMethod.CURL_CLIENT;
                }
            }
            else
            {
                return inputMethod;
            }
        }

        public static async Task<string> GetStringAsync(DownloadMethod method, string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            method = GetDefaultDownloadMethod(method);
            Log.Debug("GetStringAsync(): Metod=" + method.ToString() + ", url=" + url);
            Stopwatch stopWatch = Stopwatch.StartNew();
            string res = null;

            try
            {
                switch (method)
                {
                    case DownloadMethod.WEB_CLIENT:
                        res = await WebClientDownloadStringAsync(url, progress, cts, cookies, referer);
                        break;
                    case DownloadMethod.CURL_CLIENT:
                    default:
                        res = await CurlClientDownloadStringAsync(url, progress, cts, cookies, referer);
                        break;
                }

                Log.Debug("GetStringAsync(): Length=" + res?.Length + ", time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The request was canceled.") || e.Message.Contains("ABORTED_BY_CALLBACK"))
                {
                    Log.Error("GetStringAsync(): Cancelled after time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                }
                else
                {
                    Log.Error("GetStringAsync(): Failed, time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                    Log.Error("EXCEPTION:", e);
                }
                return null;
            }
            return res;
        }

        public static async Task<string> PostDataAndDownloadStringAsync(DownloadMethod method, string url, NameValueCollection postData, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            method = GetDefaultDownloadMethod(method);
            Log.Debug("PostDataAndDownloadStringAsync(): Metod=" + method.ToString() + ", url=" + url);
            Stopwatch stopWatch = Stopwatch.StartNew();
            string res = null;

            try
            {
                switch (method)
                {
                    case DownloadMethod.WEB_CLIENT:
                        res = await WebClientPostDataAndDownloadStringAsync(url, postData, progress, cts, cookies, referer);
                        break;
                    case DownloadMethod.CURL_CLIENT:
                    default:
                        res = await CurlClientPostDataAndDownloadStringAsync(url, postData, progress, cts, cookies, referer);
                        break;
                }

                Log.Debug("PostDataAndDownloadStringAsync(): Length=" + res?.Length + ", time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The request was canceled.") || e.Message.Contains("ABORTED_BY_CALLBACK"))
                {
                    Log.Error("PostDataAndDownloadStringAsync(): Cancelled after time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                }
                else
                {
                    Log.Error("PostDataAndDownloadStringAsync(): Failed, time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                    Log.Error("EXCEPTION:", e);
                }
                return null;
            }
            return res;
        }

        public static async Task<string> PostStringAndDownloadStringAsync(DownloadMethod method, string url, string postString, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            method = GetDefaultDownloadMethod(method);
            Log.Debug("PostStringAndDownloadStringAsync(): Metod=" + method.ToString() + ", url=" + url);
            Stopwatch stopWatch = Stopwatch.StartNew();
            string res = null;

            try
            {
                switch (method)
                {
                    case DownloadMethod.WEB_CLIENT:
                        res = await WebClientPostStringAndDownloadStringAsync(url, postString, progress, cts, cookies, referer);
                        break;
                    case DownloadMethod.CURL_CLIENT:
                    default:
                        res = await CurlClientPostStringAndDownloadStringAsync(url, postString, progress, cts, cookies, referer);
                        break;
                }

                Log.Debug("PostStringAndDownloadStringAsync(): Length=" + res?.Length + ", time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The request was canceled.") || e.Message.Contains("ABORTED_BY_CALLBACK"))
                {
                    Log.Error("PostStringAndDownloadStringAsync(): Cancelled after time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                }
                else
                {
                    Log.Error("PostStringAndDownloadStringAsync(): Failed, time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                    Log.Error("EXCEPTION:", e);
                }
                return null;
            }
            return res;
        }

        public static async Task<bool> DownloadFileAsync(DownloadMethod method, string url, string fileName, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            method = GetDefaultDownloadMethod(method);
            Log.Debug("DownloadFileAsync(): Metod=" + method.ToString() + ", url=" + url);
            Stopwatch stopWatch = Stopwatch.StartNew();
            bool success = false;

            try
            {
                switch (method)
                {
                    case DownloadMethod.WEB_CLIENT:
                        success = await WebClientDownloadFileAsync(url, fileName, progress, cts, cookies, referer);
                        break;
                    case DownloadMethod.CURL_CLIENT:
                    default:
                        success = await CurlClientDownloadFileAsync(url, fileName, progress, cts, cookies, referer);
                        break;
                }

                Log.Debug("DownloadFileAsync(): Success=" + success + ", time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The request was canceled.") || e.Message.Contains("ABORTED_BY_CALLBACK"))
                {
                    Log.Error("DownloadFileAsync(): Cancelled after time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                }
                else
                {
                    Log.Error("DownloadFileAsync(): Failed, time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                    Log.Error("EXCEPTION:", e);
                }
                return false;
            }
            return success;
        }

        public static async Task<byte[]> DownloadDataAsync(DownloadMethod method, string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            method = GetDefaultDownloadMethod(method);
            Log.Debug("DownloadDataAsync(): Metod=" + method.ToString() + ", url=" + url);
            Stopwatch stopWatch = Stopwatch.StartNew();
            byte[] res = null;

            try
            {
                switch (method)
                {
                    case DownloadMethod.WEB_CLIENT:
                        res = await WebClientDownloadDataAsync(url, progress, cts, cookies, referer);
                        break;
                    case DownloadMethod.CURL_CLIENT:
                    default:
                        res = await CurlClientDownloadDataAsync(url, progress, cts, cookies, referer);
                        break;
                }

                Log.Debug("DownloadDataAsync(): Length=" + res?.Length + ", time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The request was canceled.") || e.Message.Contains("ABORTED_BY_CALLBACK"))
                {
                    Log.Error("DownloadDataAsync(): Cancelled after time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                }
                else
                {
                    Log.Error("DownloadDataAsync(): Failed, time=" + stopWatch.ElapsedMilliseconds.ToString() + "ms");
                    Log.Error("EXCEPTION:", e);
                }
                return null;
            }
            return res;
        }

        #region CURL_CLIENT
        private static async Task<string> CurlClientDownloadStringAsync(string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (CurlWebClient client = SetupCurlClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    return await client.DownloadStringTaskAsync(url, cts.Token);
                }
                else
                {
                    return await client.DownloadStringTaskAsync(url, System.Threading.CancellationToken.None);
                }
            }
        }

        private static async Task<string> CurlClientPostDataAndDownloadStringAsync(string url, NameValueCollection postData, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (CurlWebClient client = SetupCurlClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    var response = await client.UploadValuesTaskAsync(url, "POST", postData, cts.Token);
                    return Encoding.UTF8.GetString(response);
                }
                else
                {
                    var response = await client.UploadValuesTaskAsync(url, "POST", postData, System.Threading.CancellationToken.None);
                    return Encoding.UTF8.GetString(response);
                }
            }
        }

        private static async Task<string> CurlClientPostStringAndDownloadStringAsync(string url, string postString, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            NameValueCollection extraHeaders = new NameValueCollection();
            extraHeaders["Content-Type"] = "application/json;charset=utf-8";
            using (CurlWebClient client = SetupCurlClient(url, progress, cookies, referer, extraHeaders))
            {
                if (cts != null)
                {
                    return await client.UploadStringTaskAsync(url, "POST", postString, cts.Token);
                }
                else
                {
                    return await client.UploadStringTaskAsync(url, "POST", postString, System.Threading.CancellationToken.None);
                }
            }
        }

        private static async Task<bool> CurlClientDownloadFileAsync(string url, string fileName, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (CurlWebClient client = SetupCurlClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    await client.DownloadFileTaskAsync(url, fileName, cts.Token);
                }
                else
                {
                    await client.DownloadFileTaskAsync(url, fileName, System.Threading.CancellationToken.None);
                }
                return true;
            }
        }

        public static async Task<byte[]> CurlClientDownloadDataAsync(string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            byte[] res = null;
            using (CurlWebClient client = SetupCurlClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    res = await client.DownloadDataTaskAsync(url, cts.Token);
                }
                else
                {
                    res = await client.DownloadDataTaskAsync(url, System.Threading.CancellationToken.None);
                }
            }

            return res;
        }

        private static CurlWebClient SetupCurlClient(string url, IProgress<int> progress, CookieContainer cookies, string referer, NameValueCollection extraHeaders = null)
        {
            CurlWebClient client = new CurlWebClient(cookies);

            if (progress != null)
            {
                client.DownloadProgressChanged += (s, e) => progress.Report(e.ProgressPercentage);
            }

            Uri uri = new Uri(url);
            if (referer == null)
            {
                referer = uri.Scheme + "://" + uri.Host;
            }

            client.Headers["Accept"] = "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,*/*;q=0.8";
            client.Headers["Accept-Language"] = "en-US,en;q=0.5";
            client.Headers["Host"] = uri.Host;
            client.Headers["Referer"] = referer;
            client.Headers["Sec-Fetch-Dest"] = "document";
            client.Headers["Sec-Fetch-Mode"] = "navigate";
            client.Headers["Sec-Fetch-Site"] = "none";
            client.Headers["Sec-Fetch-User"] = "?1";
            client.Headers["TE"] = "trailers";
            client.Headers["Upgrade-Insecure-Requests"] = "1";
            client.Headers["User-Agent"] = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:109.0) Gecko/20100101 Firefox/115.0";

            if (extraHeaders != null)
            {
                client.Headers.Add(extraHeaders);
            }

            return client;
        }
        #endregion CURL_CLIENT

        #region WEB_CLIENT
        private static async Task<string> WebClientDownloadStringAsync(string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (WebClient client = SetupWebClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    using (cts.Token.Register(client.CancelAsync))
                    {
                        return await client.DownloadStringTaskAsync(url);
                    }
                }
                else
                {
                    return await client.DownloadStringTaskAsync(url);
                }
            }
        }

        private static async Task<string> WebClientPostDataAndDownloadStringAsync(string url, NameValueCollection postData, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (WebClient client = SetupWebClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    using (cts.Token.Register(client.CancelAsync))
                    {
                        var response = await client.UploadValuesTaskAsync(url, "POST", postData);
                        return Encoding.UTF8.GetString(response);
                    }
                }
                else
                {
                    var response = await client.UploadValuesTaskAsync(url, "POST", postData);
                    return Encoding.UTF8.GetString(response);
                }
            }
        }

        private static async Task<string> WebClientPostStringAndDownloadStringAsync(string url, string postString, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            NameValueCollection extraHeaders = new NameValueCollection();
            extraHeaders["Content-Type"] = "application/json;charset=utf-8";
            using (WebClient client = SetupWebClient(url, progress, cookies, referer, extraHeaders))
            {
                if (cts != null)
                {
                    using (cts.Token.Register(client.CancelAsync))
                    {
                        return await client.UploadStringTaskAsync(url, "POST", postString);
                    }
                }
                else
                {
                    return await client.UploadStringTaskAsync(url, "POST", postString);
                }
            }
        }

        private static async Task<bool> WebClientDownloadFileAsync(string url, string fileName, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            using (WebClient client = SetupWebClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    using (cts.Token.Register(client.CancelAsync))
                    {
                        await client.DownloadFileTaskAsync(url, fileName);
                    }
                }
                else
                {
                    await client.DownloadFileTaskAsync(url, fileName);
                }
                return true;
            }
        }

        private static async Task<byte[]> WebClientDownloadDataAsync(string url, IProgress<int> progress, CancellationTokenSource cts, CookieContainer cookies = null, string referer = null)
        {
            byte[] res = null;
            using (WebClient client = SetupWebClient(url, progress, cookies, referer))
            {
                if (cts != null)
                {
                    using (cts.Token.Register(client.CancelAsync))
                    {
                        res = await client.DownloadDataTaskAsync(url);
                    }
                }
                else
                {
                    res = await client.DownloadDataTaskAsync(url);
                }
            }

            return res;
        }

        private static WebClient SetupWebClient(string url, IProgress<int> progress, CookieContainer cookies, string referer, NameValueCollection extraHeaders = null)
        {
            // Enable Tls
            ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            WebClient client = new WebClientEx(cookies);
            client.Encoding = Encoding.UTF8;

            if (progress != null)
            {
                client.DownloadProgressChanged += (s, e) => progress.Report(e.ProgressPercentage);
            }

            Uri uri = new Uri(url);
            if (referer == null)
            {
                referer = uri.Scheme + "://" + uri.Host;
            }

            client.Headers["Accept"] = "text/html,application/xhtml+xml,application/xml;q=0.9,image/avif,image/webp,*/*;q=0.8";
            client.Headers["Accept-Language"] = "en-US,en;q=0.5";
            client.Headers["Host"] = uri.Host;
            client.Headers["Referer"] = referer;
            client.Headers["Sec-Fetch-Dest"] = "document";
            client.Headers["Sec-Fetch-Mode"] = "navigate";
            client.Headers["Sec-Fetch-Site"] = "same-origin";
            client.Headers["Sec-Fetch-User"] = "?1";
            client.Headers["DNT"] = "1";
            client.Headers["Upgrade-Insecure-Requests"] = "1";
            client.Headers["User-Agent"] = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:109.0) Gecko/20100101 Firefox/115.0";

            if (extraHeaders != null)
            {
                client.Headers.Add(extraHeaders);
            }

            return client;
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            switch (error)
            {
                case SslPolicyErrors.None:
                    return true;

                case SslPolicyErrors.RemoteCertificateChainErrors:
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                case (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable):
                    break;
            }

            Log.ErrorFormat("X509Certificate [{0}] Policy Error: '{1}'",
                cert?.Subject,
                error.ToString());

            return false;
        }
        #endregion WEB_CLIENT
    }
}
