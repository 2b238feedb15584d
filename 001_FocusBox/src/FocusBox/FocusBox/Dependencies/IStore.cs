/*
 * Describes a platform store: it reports its StoreType and offers asynchronous restore, purchase,
 * already-bought check and product listing.
 */
using FocusBox.Store;
using System.Threading.Tasks;

namespace FocusBox.Dependencies
{
    public interface IStore
    {
        StoreType TypeOfStore { get; }

        Task<RestoreResult> Restore();

        Task<PurchaseResult> Purchase(string productId);

        Task<CheckAlreadyBuyResult> CheckAlreadyBuy(string productId);

        Task<GetProductsResult> GetProducts();
    }
}
