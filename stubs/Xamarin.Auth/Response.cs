// Stand-in for Xamarin.Auth (not served here): Response, the status and the body of an OAuth2Request.
using System.Net;

namespace Xamarin.Auth
{
    public class Response
    {
        readonly string text;

        internal Response(HttpStatusCode statusCode, string text)
        {
            StatusCode = statusCode;
            this.text = text;
        }

        public HttpStatusCode StatusCode { get; }

        public string GetResponseText() => text;
    }
}
