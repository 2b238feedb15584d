/*
 * A database subclass that reads its backend address from the "BackendUrl" configuration entry. It
 * hands sign-in to the platform IAuthenticator registered with DependencyService, passing the
 * mobile client, the provider converted to the Azure Mobile Services enum, and the caller's
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using Microsoft.Azure.Mobile.Client;
using Xamarin.Forms;

namespace FocusBox.Data
{
    public class FocusBoxDatabasePKCEAuthFlow : FocusBoxDatabase
    {
        public FocusBoxDatabasePKCEAuthFlow()
            : base(Startup.ServiceProvider.GetService<Microsoft.Extensions.Configuration.IConfiguration>()["BackendUrl"])
        {
        }

        protected override async Task<AzureMobileServiceAuthResult> TryAuthenticate(
            IDictionary<string, string> parameters)
        {
            return await DependencyService
                .Get<IAuthenticator>()
                .Authenticate(MobileServiceClient, (Microsoft.WindowsAzure.MobileServices.MobileServiceAuthenticationProvider)MobileServiceAuthenticationProvider, parameters);
        }
    }
}
