// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the client of a mobile
// backend (stubs/Backend serves it). Every request goes through the handlers given to the constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Holds only the members the app calls; the real IMobileServiceClient also declares table,
    /// custom API and login calls such as GetTable, InvokeApiAsync and LoginAsync.
    /// </summary>
    public interface IMobileServiceClient
    {
        Uri MobileAppUri { get; }

        MobileServiceUser CurrentUser { get; set; }

        IMobileServiceSyncContext SyncContext { get; }

        IMobileServiceSyncTable<T> GetSyncTable<T>();

        Task LogoutAsync();

        Task<MobileServiceUser> RefreshUserAsync();
    }

    public class MobileServiceClient : IMobileServiceClient
    {
        private readonly HttpClient httpClient;
        private readonly MobileServiceSyncContext syncContext;

        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            httpClient = new HttpClient(CreatePipeline(handlers ?? new HttpMessageHandler[0]), disposeHandler: false) { BaseAddress = MobileAppUri };
            syncContext = new MobileServiceSyncContext(this);
        }

        public Uri MobileAppUri { get; }

        public MobileServiceUser CurrentUser { get; set; }

        public IMobileServiceSyncContext SyncContext => syncContext;

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(syncContext);
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public async Task<MobileServiceUser> RefreshUserAsync()
        {
            if (CurrentUser == null)
            {
                throw new InvalidOperationException("MobileServiceUser must be set before calling refresh.");
            }
            return await ReadUserAsync(HttpMethod.Get, ".auth/refresh", null);
        }

        internal Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, IDictionary<string, string> parameters)
        {
            var name = provider == MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory ? "aad" : provider.ToString().ToLowerInvariant();
            return ReadUserAsync(HttpMethod.Post, ".auth/login/" + name, JObject.FromObject(parameters ?? new Dictionary<string, string>()));
        }

        private async Task<MobileServiceUser> ReadUserAsync(HttpMethod method, string path, JObject body)
        {
            using (var response = await SendAsync(method, path, body, CancellationToken.None))
            {
                var result = MobileServiceSerializer.Parse(await response.Content.ReadAsStringAsync()) as JObject;
                if (!response.IsSuccessStatusCode || result == null)
                {
                    throw new MobileServiceInvalidOperationException($"The request could not be completed. ({response.ReasonPhrase})", response.RequestMessage, response);
                }
                CurrentUser = new MobileServiceUser((string)result.SelectToken("user.userId"))
                {
                    MobileServiceAuthenticationToken = (string)result["authenticationToken"],
                };
                return CurrentUser;
            }
        }

        /// <summary>
        /// Only ZUMO-API-VERSION and, once signed in, X-ZUMO-AUTH are added here; the real client
        /// also sends its installation id (X-ZUMO-INSTALLATION-ID) with each request.
        /// </summary>
        internal Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, JObject body, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, path);
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (CurrentUser?.MobileServiceAuthenticationToken != null)
            {
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            }
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            }
            return httpClient.SendAsync(request, cancellationToken);
        }

        private static HttpMessageHandler CreatePipeline(HttpMessageHandler[] handlers)
        {
            for (int i = 0; i < handlers.Length - 1; i++)
            {
                var handler = handlers[i] as DelegatingHandler ?? throw new ArgumentException("All message handlers except the last must be of type DelegatingHandler.");
                if (handler.InnerHandler == null)
                {
                    handler.InnerHandler = handlers[i + 1];
                }
            }
            if (handlers.LastOrDefault() is DelegatingHandler last && last.InnerHandler == null)
            {
                last.InnerHandler = new HttpClientHandler();
            }
            return handlers.FirstOrDefault() ?? new HttpClientHandler();
        }
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    public enum MobileServiceAuthenticationProvider
    {
        MicrosoftAccount,
        Google,
        Twitter,
        Facebook,
        WindowsAzureActiveDirectory,
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public HttpRequestMessage Request { get; }

        public HttpResponseMessage Response { get; }
    }
}
