/*
 * Platform store access: product details, purchase, subscription change, receipts and active
 * products. StoreType names the store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.Store;

namespace FocusBox.Dependencies
{
    public interface IPlatformStore
    {
        StoreType StoreType { get; }

        Task<ICollection<ProductStore>> GetDetailsForAllProducts();

        Task<PurchasePlatformResult> Purchase(string productId);

        /// <summary>
        /// Takes the old id first and then the new one, the reverse of
        /// IStoreService.ChangeSubscription.
        /// </summary>
        Task<PurchasePlatformResult> ChangeSubscription(string oldProductId, string newProductId);

        Task<string> GetReceipt(string productKey);

        Task<List<PurchaseStore>> GetActiveProducts();
    }
}
