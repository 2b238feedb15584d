// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the platform login.
// The real Android extension opens the provider's sign-in page in a browser and comes back through uriScheme; here the
// backend's plain sign-in (/.auth/login/<provider>) answers at once. The Android Context is taken as object so that
// this assembly needs no Android reference.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceClientExtensions
    {
        public static Task<MobileServiceUser> LoginAsync(this MobileServiceClient client, object context,
            MobileServiceAuthenticationProvider provider, string uriScheme)
        {
            return client.LoginAsync(provider, null);
        }

        public static Task<MobileServiceUser> LoginAsync(this MobileServiceClient client, object context,
            MobileServiceAuthenticationProvider provider, string uriScheme, IDictionary<string, string> parameters)
        {
            return client.LoginAsync(provider, parameters);
        }
    }
}
