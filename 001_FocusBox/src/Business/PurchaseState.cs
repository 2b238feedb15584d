/*
 * Two purchase states: expired or purchased.
 */
namespace FocusBox.Store
{
    public enum PurchaseState
    {
        Expired,
        Purchased
    }
}
