// Stand-in for Xamarin.Auth (not served here): OAuth2Request, a real HTTP request with the account's access token
// in the query (parameter AccessTokenParameterName); POST parameters go as a form, others in the query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class OAuth2Request
    {
        static readonly HttpClient http = new HttpClient();

        HttpRequestMessage request;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            Method = method;
            Url = url;
            Parameters = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
            Account = account;
        }

        public string Method { get; }

        public Uri Url { get; }

        public IDictionary<string, string> Parameters { get; }

        public virtual Account Account { get; set; }

        public string AccessTokenParameterName { get; set; } = "access_token";

        bool IsPost => string.Equals(Method, "POST", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An account without access_token fails here with KeyNotFoundException from the
        /// dictionary, whereas the real method throws ArgumentException for it.
        /// </summary>
        public static string GetAuthorizationHeader(Account account) => "Bearer " + account.Properties["access_token"];

        protected virtual Uri GetPreparedUrl()
        {
            var query = IsPost ? new Dictionary<string, string>() : new Dictionary<string, string>(Parameters);
            if (Account != null && Account.Properties.TryGetValue("access_token", out var token))
                query[AccessTokenParameterName] = token;
            if (query.Count == 0)
                return Url;
            var pairs = query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""));
            return new Uri(Url.AbsoluteUri + (Url.Query.Length > 0 ? "&" : "?") + string.Join("&", pairs));
        }

        protected virtual HttpRequestMessage GetPreparedWebRequest()
        {
            if (request == null)
            {
                request = new HttpRequestMessage(new HttpMethod(Method), Url);
                if (IsPost && Parameters.Count > 0)
                    request.Content = new FormUrlEncodedContent(Parameters);
            }
            return request;
        }

        public virtual Task<Response> GetResponseAsync() => GetResponseAsync(CancellationToken.None);

        public virtual async Task<Response> GetResponseAsync(CancellationToken cancellationToken)
        {
            var req = GetPreparedWebRequest();
            req.RequestUri = GetPreparedUrl();
            using (var message = await http.SendAsync(req, cancellationToken))
                return new Response(message.StatusCode, await message.Content.ReadAsStringAsync(cancellationToken));
        }
    }
}
