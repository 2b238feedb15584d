/*
 * Android purchase manager whose token hand-off to the store does nothing and always reports
 * success.
 */
using System.Threading.Tasks;
using FocusBox.Dependencies;
using FocusBox.Store;

namespace FocusBox.Droid.Dependencies
{

    public class PurchaseManager : BasePurchaseManager
    {
        protected override Task<bool> SendTokenToPurchaseStore(StoreType storeType)
        {
            return Task.FromResult(true);
        }
    }
}
