// Stand-in for Microsoft.AppCenter.Analytics (not served here): the app imports the namespace and records nothing.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
