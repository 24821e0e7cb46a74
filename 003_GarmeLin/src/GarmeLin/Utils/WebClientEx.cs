/*
 * Web client that attaches a caller-supplied cookie container to every HTTP request. Cookies
 * therefore persist across calls and across clients that share the container.
 */
using System;
using System.Net;

namespace GarmeLin.Utils
{
    public class WebClientEx : WebClient
    {
        private readonly CookieContainer _cookies;

        public WebClientEx(CookieContainer cookies)
        {
            _cookies = cookies;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Requests that are not HTTP are returned unchanged.
            if (request is HttpWebRequest httpRequest)
                httpRequest.CookieContainer = _cookies;
            return request;
        }
    }
}
