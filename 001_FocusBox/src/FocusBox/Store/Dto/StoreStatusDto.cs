/*
 * Holds the store version string returned by the version endpoint.
 */
namespace FocusBox.Store.Dto
{
    public class StoreStatusDto
    {
        public string DordaliaStoreVersion { get; set; }
    }
}
