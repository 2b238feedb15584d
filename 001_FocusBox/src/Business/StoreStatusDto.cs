/*
 * Carries the store's version as a single string field.
 */
namespace FocusBox.Store
{
    public class StoreStatusDto
    {
        public string DordaliaStoreVersion { get; set; }
    }
}
