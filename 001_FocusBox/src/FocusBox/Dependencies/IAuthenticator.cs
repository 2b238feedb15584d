/*
 * Platform sign-in with a given mobile service client and SDK provider. The optional parameters
 * default to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.Data;
using Microsoft.WindowsAzure.MobileServices;

namespace FocusBox.Dependencies
{
    public interface IAuthenticator
    {
        Task<AzureMobileServiceAuthResult> Authenticate(MobileServiceClient mobileServiceClient, MobileServiceAuthenticationProvider mobileServiceAuthenticationProvider, IDictionary<string, string> parameters = null);
    }
}
