// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here). The app imports the
// namespace Microsoft.Azure.Mobile.Client without using a type from it; this placeholder makes the namespace exist.
namespace Microsoft.Azure.Mobile.Client
{
    public static class MobileAppsClient
    {
        public const string Version = "4.2.0";
    }
}
