/*
 * Store call result that also carries the reported purchase status.
 */
using FocusBox.Store.StoreResults;

namespace FocusBox.Store
{
    public class PurchasePlatformResult : StoreResult
    {
        public PurchaseStatus Status { get; set; }
    }
}
