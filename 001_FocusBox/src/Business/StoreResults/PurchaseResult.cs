/*
 * Store call result carrying the status of a purchase attempt.
 */
namespace FocusBox.Store.StoreResults
{
    public class PurchaseResult : StoreResult
    {
        public PurchaseStatus PurchaseStatus { get; set; }
    }
}
