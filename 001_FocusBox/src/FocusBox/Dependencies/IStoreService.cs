/*
 * Store operations that return result objects: listing products, checking ownership, purchase,
 * subscription change, restore and a cross-platform purchase list.
 */
using System.Threading.Tasks;
using FocusBox.Store.StoreResults;

namespace FocusBox.Dependencies
{
    public interface IStoreService
    {
        Task<GetProductsResult> GetProducts();

        Task<CheckAlreadyBuyResult> CheckAlreadyBuy(string productKey);

        Task<PurchaseResult> Purchase(string productId);

        /// <summary>
        /// Takes the new product id first, unlike IPlatformStore.ChangeSubscription.
        /// </summary>
        Task<PurchaseResult> ChangeSubscription(string newProductId, string oldProduct);

        Task<RestoreResult> Restore();

        Task<RestoreResult> GetCrossplatformPurchaseList();

        bool CheckBoughtPurchaseOnOtherPlatform();
    }
}
