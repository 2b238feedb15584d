using System;
using Android.App;
using Android.Content;
using Android.OS;
using FocusBox.Data.Todo;

namespace FocusBox.Droid
{
    // The browser ends the sign-ins of AppleAuth and the todo providers at the app's redirect URI; this activity takes it
    // and hands it to the authenticator that opened the browser.
    [Activity(Label = "FocusBox", Exported = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "com.quavanex.dordalia", DataPath = "/oauth2redirect")]
    public class CustomUrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            TodoProvider.Authenticator?.OnPageLoading(new Uri(Intent.Data.ToString()));

            Finish();
        }
    }
}
