/*
 * Signs a user in through the Azure Mobile Apps client on Android and returns the outcome as an
 * AzureMobileServiceAuthResult instead of throwing. Init stores the context that Authenticate
 * hands to LoginAsync, so Init must run before any login.
 */
using Android.Content;
using FocusBox.Dependencies;
using Microsoft.WindowsAzure.MobileServices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.Data;
using Context = Android.Content.Context;
using Xamarin.Forms;

namespace FocusBox.Droid.Dependencies
{
    public class Authenticator : IAuthenticator
    {
        /// <summary>
        /// Shared by every instance and null until Init is called.
        /// </summary>
        static Context _context;

        public static void Init(Context context)
        {
            _context = context;
        }

        private App CurrentApp => (global::Xamarin.Forms.Application.Current as App);

        public async Task<AzureMobileServiceAuthResult> Authenticate(MobileServiceClient mobileServiceClient, MobileServiceAuthenticationProvider mobileServiceAuthenticationProvider, IDictionary<string, string> parameters = null)
        {
            try
            {
                // The overload that takes parameters is used only when some are given; "fbox" is
                // the URI scheme the login redirect returns to.
                var result = parameters is null
                    ? await mobileServiceClient.LoginAsync(_context, mobileServiceAuthenticationProvider, "fbox")
                    : await mobileServiceClient.LoginAsync(_context, mobileServiceAuthenticationProvider, "fbox", parameters);
                ScheduledNotificatorReceiver.OpenMainActivity();
                return new AzureMobileServiceAuthResult(result, null);
            }
            catch (Exception ex)
            {
                // Failures are logged and returned inside the result, so callers check its
                // exception instead of catching one.
                CurrentApp.LogError(ex);
                return new AzureMobileServiceAuthResult(null, ex);
            }
        }
    }
}
