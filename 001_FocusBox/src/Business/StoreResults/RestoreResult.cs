/*
 * Store call result counting how many purchases were restored out of the total.
 */
using FocusBox.Store.StoreResults;

namespace FocusBox.Store.StoreResults
{
    public class RestoreResult : StoreResult
    {
        public int RestoredPurchasesCount { get; set; }
        public int TotalPurchasesCount { get; set; }
    }
}
