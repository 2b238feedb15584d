// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the local store a sync
// context is initialized with (the SQLite store is the only one).
namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceLocalStore
    {
    }
}
