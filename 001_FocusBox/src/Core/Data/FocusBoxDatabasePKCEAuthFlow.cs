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
            : base("https://backend.example")
        {
        }

        protected override async Task<AzureMobileServiceAuthResult> TryAuthenticate(
            IDictionary<string, string> parameters)
        {
            return await DependencyService
                .Get<IAuthenticator>()
                .Authenticate(MobileServiceClient, MobileServiceAuthenticationProvider, parameters);
        }
    }
}
