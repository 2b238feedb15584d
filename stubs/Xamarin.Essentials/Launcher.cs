// Stand-in for Xamarin.Essentials (not served here): Launcher; the device opens the URI through EssentialsHost.OpenUri.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Internals;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri) => EssentialsHost.OpenUri?.Invoke(uri) ?? Task.CompletedTask;
    }
}
