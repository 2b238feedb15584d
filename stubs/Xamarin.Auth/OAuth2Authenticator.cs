// Stand-in for Xamarin.Auth (not served here): OAuth2Authenticator. GetInitialUrlAsync gives the authorize URL; there is
// no browser here, so the device (the example or a test) plays it: it follows that URL and hands the page it ends on,
// the redirect URL with code (or token, or error) and state, to OnPageLoading, or calls OnCancelled.
// A code is exchanged for the token at the access token URL by a real HTTP POST.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Auth
{
    public class OAuth2Authenticator
    {
        static readonly HttpClient http = new HttpClient();

        readonly string clientId;
        readonly string clientSecret;
        readonly string scope;
        readonly Uri authorizeUrl;
        readonly Uri redirectUrl;
        readonly Uri accessTokenUrl;
        readonly GetUsernameAsyncFunc getUsernameAsync;
        readonly string requestState = Guid.NewGuid().ToString("N");

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
        public event EventHandler BrowsingCompleted;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        /// <summary>
        /// isUsingNativeUI is accepted but ignored here, whereas the real authenticator uses it to
        /// choose a system browser tab over an embedded web view.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
            this.accessTokenUrl = accessTokenUrl;
            this.getUsernameAsync = getUsernameAsync;
        }

        public virtual Task<Uri> GetInitialUrlAsync()
        {
            var query = new Dictionary<string, string>
            {
                { "client_id", clientId },
                { "redirect_uri", redirectUrl.AbsoluteUri },
                { "response_type", accessTokenUrl == null ? "token" : "code" },
                { "scope", scope },
                { "state", requestState }
            };
            OnCreatingInitialUrl(query);
            var pairs = query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""));
            return Task.FromResult(new Uri(authorizeUrl.AbsoluteUri + (authorizeUrl.Query.Length > 0 ? "&" : "?") + string.Join("&", pairs)));
        }

        protected virtual void OnCreatingInitialUrl(IDictionary<string, string> query)
        {
        }

        public virtual void OnPageLoading(Uri url)
        {
            OnPageEncountered(url, Decode(url.Query), Decode(url.Fragment));
        }

        protected virtual void OnPageEncountered(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            if (url.AbsoluteUri.Split('?', '#')[0] == redirectUrl.AbsoluteUri.Split('?', '#')[0])
                OnRedirectPageLoaded(query.Concat(fragment).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value));
        }

        async void OnRedirectPageLoaded(Dictionary<string, string> all)
        {
            BrowsingCompleted?.Invoke(this, EventArgs.Empty);
            try
            {
                if (all.TryGetValue("error", out var error))
                    OnError("OAuth Error = " + (all.TryGetValue("error_description", out var description) ? description : error));
                else if (all.TryGetValue("state", out var state) && state != requestState)
                    OnError("Invalid state from server. Possible forgery!");
                else if (accessTokenUrl != null && all.TryGetValue("code", out var code))
                    await OnRetrievedAccountProperties(await RequestAccessTokenAsync(code));
                else
                    await OnRetrievedAccountProperties(all);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        async Task<Dictionary<string, string>> RequestAccessTokenAsync(string code)
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", redirectUrl.AbsoluteUri },
                { "client_id", clientId }
            };
            if (clientSecret != null)
                form.Add("client_secret", clientSecret);
            using (var response = await http.PostAsync(accessTokenUrl, new FormUrlEncodedContent(form)))
            {
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                return json.Properties().ToDictionary(p => p.Name,
                    p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None));
            }
        }

        async Task OnRetrievedAccountProperties(Dictionary<string, string> properties)
        {
            if (properties.TryGetValue("error", out var error))
                OnError("OAuth Error = " + (properties.TryGetValue("error_description", out var description) ? description : error));
            else if (!properties.ContainsKey("access_token"))
                OnError("Expected access_token in access token response, but did not receive one.");
            else
            {
                var username = getUsernameAsync == null ? "" : await getUsernameAsync(properties);
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(username, properties)));
            }
        }

        public void OnCancelled()
        {
            BrowsingCompleted?.Invoke(this, EventArgs.Empty);
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }

        public void OnError(Exception exception)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(exception));
        }

        static Dictionary<string, string> Decode(string part)
        {
            return part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .GroupBy(p => Uri.UnescapeDataString(p[0]))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1]) : "");
        }
    }
}
