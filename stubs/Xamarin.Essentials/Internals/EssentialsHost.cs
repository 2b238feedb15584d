// Stand-in for Xamarin.Essentials (not served here): the device-facing hooks, used only by the example and the tests.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Internals
{
    public static class EssentialsHost
    {
        // What Connectivity.NetworkAccess answers.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        // The device's browser / app launcher for Launcher.OpenAsync; null: the launch completes at once.
        public static Func<Uri, Task> OpenUri { get; set; }
    }
}
