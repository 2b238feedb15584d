/*
 * Sends each outgoing HTTP request as a copy. If the server rejects the call for authorization, it
 * asks FocusBoxDatabase to log out and/or sign in again, then resends once with a fresh
 * X-ZUMO-AUTH token. A single shared Instance is used, and Client and Database must be assigned
 * before the first send. CloneRequest rebuilds the request each time, because an
 * HttpRequestMessage that has been sent cannot be sent again.
 */
using FocusBox.Helpers;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FocusBox.Data
{
    internal class AuthHandler : DelegatingHandler
    {
        private AuthHandler(HttpClientHandler httpClientHandler) : base(httpClientHandler) { }

        private AuthHandler()
        {
        }

        public Microsoft.WindowsAzure.MobileServices.IMobileServiceClient Client { get; set; }
        public FocusBoxDatabase Database { get; set; }
        /// <summary>
        /// On Android and iOS the instance wraps a new HttpClientHandler; elsewhere it is built
        /// with no inner handler.
        /// </summary>
        public static AuthHandler Instance { get; } = DeviceParameters.IsPlatformAndroidOrIOS ? new AuthHandler(new HttpClientHandler()) : new AuthHandler();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A missing Client stops every send with InvalidOperationException before anything
            // goes out.
            if (Client == null)
            {
                throw new InvalidOperationException("Make sure to set the 'Client' property in this handler before using it.");
            }

            var clonedRequest = await CloneRequest(request);

            var response = await base.SendAsync(clonedRequest, cancellationToken);
            // Both 403 and 503 count as revoked tokens: the session is logged out first, then the
            // same re-authentication path as 401 runs.
            var isTokensRevoked = response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.ServiceUnavailable;
            if (isTokensRevoked)
            {
                await this.Database.Logout();
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized || isTokensRevoked)
            {
                try
                {
                    var authResult = await this.Database.Authenticate();
                    if (authResult != AuthorizationResult.Successful)
                    {
                        // Don't retry if we could not authenticate
                        return response;
                    }

                    // The untouched original is cloned again for the single retry, and the auth
                    // header is replaced rather than appended so only the new token is sent.
                    clonedRequest = await CloneRequest(request);
                    clonedRequest.Headers.Remove("X-ZUMO-AUTH");
                    clonedRequest.Headers.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
                    response = await base.SendAsync(clonedRequest, cancellationToken);
                }
                catch (InvalidOperationException)
                {
                    // If Authenticate throws InvalidOperationException, the caller gets the first
                    // failed response instead of an exception.
                    return response;
                }
            }

            return response;
        }

        private async Task<HttpRequestMessage> CloneRequest(HttpRequestMessage request)
        {
            var result = new HttpRequestMessage(request.Method, request.RequestUri);
            
            foreach (var header in request.Headers)
            {
                result.Headers.Add(header.Key, header.Value);
            }

            // Content without a Content-Type header is not copied, so the clone has no body then;
            // a copied body is re-encoded as UTF-8 text.
            if (request.Content != null && request.Content.Headers.ContentType != null)
            {
                var content = await request.Content.ReadAsStringAsync();
                var mediaType = request.Content.Headers.ContentType.MediaType;
                result.Content = new StringContent(content, System.Text.Encoding.UTF8, mediaType);

                foreach (var header in request.Content.Headers)
                {
                    // we don't want to copy the content type header, because there seems to be a bug where that will cause
                    // POST, PATCH etc. to end up not having the Content-Type header.
                    // It's already been addded to result.Content.Headers
                    if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Content.Headers.Add(header.Key, header.Value);
                    }
                }
            }

            return result;
        }
    }
}
