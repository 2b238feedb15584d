/*
 * Identifies the store: Microsoft Store, Google Play, Apple's store or a web store.
 */
namespace FocusBox.Store
{
    public enum StoreType
    {
        MicrosoftStore,
        GooglePlay,
        AppleStore,
        WebStore
    }
}
