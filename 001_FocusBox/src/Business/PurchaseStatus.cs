/*
 * Purchase results; Successed shares Success's value, so the two compare equal.
 */
namespace FocusBox.Store
{
    public enum PurchaseStatus
    {
        Undefined,
        Success,
        Successed = Success,
        AlreadyPurchased,
        Waiting,
        Error,
        Canceled,
        ConsumeFailed
    }
}
