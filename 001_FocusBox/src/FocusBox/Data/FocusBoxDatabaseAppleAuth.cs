/*
 * Connects the shared database layer to the backend through Apple sign-in, using the backend
 * address from configuration. Authentication passes AppleAuth a callback that builds the
 * mobile-service user from the stored Apple account, and the stored credential is applied after
 * each sign-in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using Microsoft.Azure.Mobile.Client;
using Xamarin.Forms;

namespace FocusBox.Data
{
    class FocusBoxDatabaseAppleAuth : FocusBoxDatabase
    {
        /// <summary>
        /// The configuration value under "BackendTestUrl" becomes the base database's backend
        /// address.
        /// </summary>
        public FocusBoxDatabaseAppleAuth()
            : base(Startup.ServiceProvider.GetService<Microsoft.Extensions.Configuration.IConfiguration>()["BackendTestUrl"])
        {
            MobileServiceAuthenticationProvider = MobileServiceAuthenticationProviderExtended.Apple;
        }

        protected override async Task<AzureMobileServiceAuthResult> TryAuthenticate(
            IDictionary<string, string> parameters)
        {
            var appleAuth = new AppleAuth();
            return await appleAuth.TryAuthorizeApplication(() =>
            {
                // The stored account supplies the user id from its username and the session token
                // from its "token" property.
                var account = Startup.ServiceProvider.GetService<IStorage>().RetrieveOAuth2Account(AppleAuth.KeyName);
                return Task.FromResult(new AzureMobileServiceAuthResult(new Microsoft.WindowsAzure.MobileServices.MobileServiceUser(account.Username)
                {
                    MobileServiceAuthenticationToken = account.Properties["token"]
                }));
            });
        }

        public override async Task<AuthorizationResult> Authenticate()
        {
            var result = await base.Authenticate();
            // Runs after base authentication completes, whatever result it returned.
            SetAuthCredential();
            return result;
        }

        protected override async Task TryRefreshUserAuthToken()
        {
            // Token refresh is a no-op that completes at once.
            await Task.CompletedTask;
        }
    }
}
