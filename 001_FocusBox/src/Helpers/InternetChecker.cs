using FocusBox.Resx;
using Xamarin.Essentials;

namespace FocusBox.Helpers
{
    public static class InternetChecker
    {
        /// <summary>
        /// Tells the user (title, message) when there is no internet connection.
        /// </summary>
        public static bool IsInternetConnected(string title, string message, string callerName)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }

            App.DisplayAppInfoAlert(title, message, AppResources.Close, callerName);
            return false;
        }
    }
}
