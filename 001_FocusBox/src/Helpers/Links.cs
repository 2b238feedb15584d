/*
 * Holds the support web address as a compile-time constant string.
 */
namespace FocusBox.Helpers
{
    public static class Links
    {
        public const string SupportUri = "https://www.vendor.example/support";
    }
}
