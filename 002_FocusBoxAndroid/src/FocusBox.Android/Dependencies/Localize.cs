/*
 * Chooses the app's culture on Android and applies it. The platform locale comes from Java and is
 * turned into a .NET culture name. If .NET rejects a name, the exception is saved and
 * App.defaultCultureInfoName is used instead. SetLocale makes the chosen culture current for this
 * thread and for threads started later.
 */
using Android.OS;
using FocusBox.Dependencies;
using Java.Util;
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;
using FocusBox.ViewModel;

namespace FocusBox.Droid.Dependencies
{
    public class Localize : ILocalize
    {
        AppData AppData => (global::Xamarin.Forms.Application.Current as App)?.AppData;

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            // The thread settings above cover only the current thread; these defaults give new
            // threads and thread-pool work the same culture.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        public CultureInfo GetPlatformCultureOrDefaultCultureInfo()
        {
            // Joins Java's language and country codes, for example "en" and "US" into "en-US";
            // with no country set, the name ends in a bare dash.
            string androidLocale = Locale.Default.Language + "-" + Locale.Default.Country;
            string netLanguage = AndroidToDotnetLanguage(androidLocale);
            CultureInfo ci = null;
            try
            {
                ci = CultureInfo.CreateSpecificCulture(netLanguage);
            }
            catch (Exception ex)
            {
                App.SaveStartupException(ex);
                ci = CultureInfo.GetCultureInfo(App.defaultCultureInfoName);
            }
            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            // Java reports Indonesian with the legacy code "in", which .NET does not accept, so
            // "in-ID" becomes "id-ID"; every other name passes through unchanged.
            if (androidLanguage == "in-ID")
            {
                netLanguage = "id-ID";
            }
            return netLanguage;
        }

        public CultureInfo GetCultureInfoOrDefaultCultureInfo(string name)
        {
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (Exception ex)
            {
                App.SaveStartupException(ex);
                return CultureInfo.GetCultureInfo(App.defaultCultureInfoName);
            }
        }
    }
}
