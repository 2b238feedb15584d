/*
 * Store call result carrying a purchase record from the DordaliaClient model.
 */
using FocusBox.Store.DordaliaClient;

namespace FocusBox.Store.StoreResults
{
    public class CheckAlreadyBuyResult : StoreResult
    {
        public PurchaseDto Purchase { get; set; }
    }
}
