using System;
using System.Net;

namespace OSOT
{
    /// <summary>
    /// A web client that keeps the cookies of its responses for its later requests and sends
    /// them with the method set.
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        private readonly CookieContainer _cookies;

        public CookieAwareWebClient(CookieContainer cookies)
        {
            _cookies = cookies;
        }

        /// <summary>
        /// The HTTP method of the next request; null keeps the one the call chooses.
        /// </summary>
        public string Method { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = _cookies;
            }
            if (Method != null)
            {
                request.Method = Method;
            }
            return request;
        }
    }
}
