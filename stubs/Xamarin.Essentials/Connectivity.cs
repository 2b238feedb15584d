// Stand-in for Xamarin.Essentials (not served here): Connectivity; the device sets the state through EssentialsHost.
using Xamarin.Essentials.Internals;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => EssentialsHost.NetworkAccess;
    }
}
