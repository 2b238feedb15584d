/*
 * Implements the platform store interface on top of the Google Play Billing client: it loads
 * product details, runs purchase and subscription-change flows, reads the user's purchases and
 * acknowledges completed ones. The constructor only starts building the billing client, which
 * appears about one second later on a background continuation, so the other methods need that
 * client to exist and be connected before they are called. A purchase flow and the
 * purchases-updated listener meet through the shared purchaseTask field, which lets one unfinished
 * flow run at a time. Failed connections and disconnects both schedule a new connection attempt
 * after five seconds, with no limit on attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.BillingClient.Api;
using FocusBox.Data;
using Context = Android.Content.Context;
using FocusBox.Dependencies;
using FocusBox.Droid.Helpers;
using FocusBox.Helpers;
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using FocusBox.Store.StoreResults;
using FocusBox.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Droid.Dependencies
{
    /// <summary>
    /// Each public method builds its result from billingClient, the product tables in
    /// BasePurchaseManager and the purchaseTask handshake, logging each step through
    /// AppData.RegisterSessionEvent.
    /// </summary>
    public class GooglePlayStore : IPlatformStore
    {
        /// <summary>
        /// Values are cast to int and passed to SetReplaceSkusProrationMode; within this class only
        /// ImmediateWithTimeProration is used, by ChangeSubscription.
        /// </summary>
        public enum ProrationMode
        {
            UnknownSubscriptionUpgradeDowngradePolicy = 0,

            ImmediateWithTimeProration = 1,

            ImmediateAndChargeProratedPrice = 2,

            ImmediateWithoutProration = 3,

            Deferred = 4
        }

        public StoreType StoreType { get; } = StoreType.GooglePlay;
        private readonly Context context;
        private readonly Android.App.Activity activity;
        private BillingClient billingClient;
        private readonly DordaliaStoreClient dordaliaStoreClient;
        /// <summary>
        /// Null until the first purchase flow; ExecutePurchaseFlow replaces it for each flow and
        /// OnPurchaseChanged completes it, and TrySetResult ignores any later update once it is
        /// completed.
        /// </summary>
        private TaskCompletionSource<(BillingResult result, IList<Purchase> purchases)> purchaseTask;
        private readonly IPurchaseManager purchaseManager;
        /// <summary>
        /// Wait used by both reconnect paths before calling StartConnection again.
        /// </summary>
        private readonly TimeSpan delayConnectionRestart = TimeSpan.FromSeconds(5);
        private App СurrentApp => Application.Current as App;


        /// <summary>
        /// InitBillingClient is async void, so the constructor returns before billingClient is
        /// assigned and any exception thrown there never reaches the caller.
        /// </summary>
        public GooglePlayStore()
        {
            using var bench = new Benchmark();
            context = Android.App.Application.Context;
            activity = Xamarin.Essentials.Platform.CurrentActivity;
            dordaliaStoreClient = Startup.ServiceProvider.GetService<DordaliaStoreClient>();
            purchaseManager = DependencyService.Get<IPurchaseManager>();
            InitBillingClient();
        }

        private async void InitBillingClient()
        {
            // Until this delay ends, billingClient stays null.
            await Task.Delay(1000);

            using var _ = new Benchmark();
            var builder = BillingClient.NewBuilder(context);
            // Every purchase update from Play, including those from flows started elsewhere, is
            // routed to OnPurchaseChanged.
            builder.SetListener(OnPurchaseChanged);
            billingClient = builder
                .EnablePendingPurchases()
                .Build();

            billingClient.StartConnection(
                OnBillingServiceStart,
                OnBillingServiceDisconnected
            );
            
            // StartConnection reports its outcome later through OnBillingServiceStart, so IsReady
            // logged here may still be false.
            AppData.RegisterSessionEvent($"Google billing is ready: {billingClient.IsReady}");
        }

        /// <summary>
        /// Queries the configured Google ids under both product types, then maps each SkuDetails
        /// that GetImplementedProducts keeps into a ProductStore whose key is derived back from the
        /// SKU.
        /// </summary>
        public async Task<ICollection<ProductStore>> GetDetailsForAllProducts()
        {
            using var _ = new Benchmark();
            var skuForStoreProductList = (await GetGoogleStoreProductsAndSubscriptions()).GetImplementedProducts();
            AppData.RegisterSessionEvent($"GetProductDetails. storeProducts.Count: {skuForStoreProductList?.Count}");

            return skuForStoreProductList.Select(p => new ProductStore()
            {
                StoreType = StoreType,
                ProductId = p.Sku,
                ProductKey = BasePurchaseManager.GetProductKey(p.Sku, StoreType),
                Title = p.Title,
                Description = p.Description,
                Type = p.Type,
                Price = p.Price
            }).ToList();
        }

        public async Task<PurchasePlatformResult> Purchase(string productId)
        {
            // Exceptions thrown before ExecutePurchaseFlow reach the caller, while failures inside
            // the flow come back in the result's Exception instead.
            using var _ = new Benchmark();

            if (string.IsNullOrEmpty(productId))
            {
                throw new PurchaseException($"Purchase has empty input: {productId}");
            }

            // Details are requested only under the subscription type, so an id that exists only as
            // an in-app product returns no details and ends in the null check below.
            var skuType = BillingClient.SkuType.Subs;
            var products = new List<string>();
            products.Add(productId);
            var skuDetailToBuy = (await GetSkuDetailListByType(skuType, products)).FirstOrDefault();

            if (skuDetailToBuy == null)
            {
                throw new PurchaseException($"skuDetailToBuy is null.");
            }

            var billingFlowParams = BillingFlowParams.NewBuilder()
                .SetSkuDetails(skuDetailToBuy)
                .Build();

            return await ExecutePurchaseFlow(productId, billingFlowParams);
        }

        /// <summary>
        /// Changes subscription. oldProductId will be deactivated and newProductId will be activated
        /// To understand better what is ProrationMode see https://developer.android.com/google/play/billing/subscriptions#changing-using-api
        /// </summary>
        public async Task<PurchasePlatformResult> ChangeSubscription(string oldProductId, string newProductId)
        {
            // Exceptions here reach the caller directly, as in Purchase; only failures inside
            // ExecutePurchaseFlow are returned in the result.
            using var _ = new Benchmark();

            // Searches both in-app and subscription purchases from the cache, matching any SKU of
            // a purchase against the old id without regard to case.
            var currentPurchase = GetActivePurchaseListFromGoogleStore().FirstOrDefault(p => p.Skus != null && p.Skus.Any(sku => sku.Equals(oldProductId, StringComparison.OrdinalIgnoreCase)));

            // A missing active purchase for the old id gives an empty token and fails this same
            // check as a blank id.
            if (string.IsNullOrEmpty(oldProductId) || string.IsNullOrEmpty(newProductId) || string.IsNullOrEmpty(currentPurchase?.PurchaseToken))
            {
                throw new PurchaseException($"ChangeSubscription has empty input: {oldProductId}, {newProductId}, {currentPurchase?.PurchaseToken}");
            }

            var skuType = BillingClient.SkuType.Subs;
            var products = new List<string>();
            products.Add(newProductId);
            var newPurchaseSkuDetails = (await GetSkuDetailListByType(skuType, products)).FirstOrDefault();

            if (newPurchaseSkuDetails == null)
            {
                throw new PurchaseException($"newPurchaseSkuDetails is null: {newPurchaseSkuDetails == null}");
            }

            // The old purchase token tells Play which subscription is replaced; the new SKU
            // details come from the outer builder.
            var subscriptionUpdateParams = BillingFlowParams.SubscriptionUpdateParams.NewBuilder()
                .SetOldSkuPurchaseToken(currentPurchase.PurchaseToken)
                .SetReplaceSkusProrationMode((int)ProrationMode.ImmediateWithTimeProration)
                .Build();

            var billingFlowParams = BillingFlowParams.NewBuilder()
                .SetSubscriptionUpdateParams(subscriptionUpdateParams)
                .SetSkuDetails(newPurchaseSkuDetails)
                .Build();

            // Passes the new id so ExecutePurchaseFlow looks for the purchase of the new
            // subscription, not the old one.
            return await ExecutePurchaseFlow(newProductId, billingFlowParams);

        }

        /// <summary>
        /// Runs synchronously despite being async; with two matching purchases whose PurchaseTime
        /// is 1000 and 2000, the one at 2000 supplies the token.
        /// </summary>
        public async Task<string> GetReceipt(string productKey)
        {
            using var _ = new Benchmark();

            string sku = BasePurchaseManager.GetSkuByProductKey(productKey, StoreType);
            var purchaseList = GetActivePurchaseListFromGoogleStore();

            AppData.RegisterSessionEvent($"purchase count: {purchaseList?.Count}");
            AppData.RegisterSessionEvent($"sku: {sku}");

            var purchase = purchaseList?
                .OrderByDescending(x => x.PurchaseTime)
                .FirstOrDefault(x => x.Skus != null && x.Skus.Any(s => s.Equals(sku, StringComparison.OrdinalIgnoreCase)));

            if (purchase == null)
            {
                throw new PurchaseException($"Purchase with {productKey} id was not found.");
            }

            return purchase.PurchaseToken;
        }

        /// <summary>
        /// Only purchases in the Purchased state survive the conversion.
        /// </summary>
        public async Task<List<PurchaseStore>> GetActiveProducts()
        {
            using var _ = new Benchmark();

            var purchaseList = GetActivePurchaseListFromGoogleStore();
            AppData.RegisterSessionEvent($"purchase count: {purchaseList?.Count}");
            return ConvertPurchase(purchaseList);
        }

        /// <summary>
        /// PurchaseTime is milliseconds since the Unix epoch, so 60000 becomes one minute after the
        /// epoch in UTC; the same instant fills both date fields and Region is left empty.
        /// </summary>
        private List<PurchaseStore> ConvertPurchase(List<Purchase> purchaseList)
        {
            return purchaseList.Where(x => x.PurchaseState == Android.BillingClient.Api.PurchaseState.Purchased).Select(x =>
            {

                string productKey = BasePurchaseManager.GetProductKeyBySkuList(x.Skus, StoreType);
                DateTime startLifeTimeDateUtc = DateTimeOffset.FromUnixTimeMilliseconds(x.PurchaseTime).UtcDateTime;

                return new PurchaseStore()
                {
                    TransactionId = x.OrderId,
                    ProductKey = productKey,
                    Status = x.PurchaseState.ToString(),
                    Region = String.Empty,
                    TransactionDateUtc = startLifeTimeDateUtc,
                    StartLifeTimeDateUtc = startLifeTimeDateUtc
                };
            }).ToList();
        }


        /// <summary>
        /// Launching the billing flow only reports whether the Play UI started; the actual outcome
        /// arrives later through OnPurchaseChanged. Any exception is caught and stored, and Status
        /// keeps the last value assigned before it.
        /// </summary>
        private async Task<PurchasePlatformResult> ExecutePurchaseFlow(string productId, BillingFlowParams billingFlowParams)
        {
            using var _ = new Benchmark();
            var purchaseResult = new PurchasePlatformResult();

            try
            {
                // Refuses a second flow while one is still waiting for its listener result.
                if (purchaseTask?.Task != null && !purchaseTask.Task.IsCompleted)
                {
                    throw new PurchaseException($"There is current purchase task and it is not completed");
                }

                // Created before LaunchBillingFlow so that a listener call made during or after
                // the launch completes this flow's task rather than an older one.
                purchaseTask = new TaskCompletionSource<(BillingResult result, IList<Purchase> purchases)>();
                var billingFlowResult = billingClient.LaunchBillingFlow(activity, billingFlowParams);
                AppData.RegisterSessionEvent($"billingFlowResult {billingFlowResult.ResponseCode}");
                purchaseResult.Status = billingFlowResult.ResponseCode.GetPurchaseStatusFromBillingResponseCode();
                AppData.RegisterSessionEvent($"purchaseResult {purchaseResult.Status}");

                // A failed launch never waits on the listener; the exception is caught below and
                // Status keeps the launch status.
                if (purchaseResult.Status != PurchaseStatus.Success)
                {
                    throw new PurchaseException($"Operation failed with status: {purchaseResult.Status}");
                }

                // No timeout applies; this completes only when OnPurchaseChanged runs.
                var onPurchaseChangedResult = await purchaseTask.Task;
                AppData.RegisterSessionEvent($"onPurchaseChangedResult {onPurchaseChangedResult.result.ResponseCode}");
                purchaseResult.Status = onPurchaseChangedResult.result.ResponseCode.GetPurchaseStatusFromBillingResponseCode();

                if (purchaseResult.Status == PurchaseStatus.Success)
                {
                    onPurchaseChangedResult = await purchaseTask.Task;
                    // The listener's purchase list may not contain the requested product, so it is
                    // matched by SKU first.
                    var purchase = onPurchaseChangedResult.purchases?.FirstOrDefault(p => p.Skus != null && p.Skus.Any(sku => sku.Equals(productId, StringComparison.OrdinalIgnoreCase)));

                    if (purchase == null)
                    {
                        // Falls back to the cached purchase list when the listener's list has no
                        // matching purchase.
                        AppData.RegisterSessionEvent($"onPurchaseChangedResult is null. Try to get purchase from {nameof(GetActivePurchaseListFromGoogleStore)}");
                        purchase = GetActivePurchaseListFromGoogleStore().FirstOrDefault(p => p.Skus != null && p.Skus.Any(sku => sku.Equals(productId, StringComparison.OrdinalIgnoreCase)));
                    }

                    // An empty token makes AcknowledgePurchaseByToken throw, which is caught
                    // below; a non-Ok acknowledgement maps to ConsumeFailed.
                    bool isAcknowledged = await AcknowledgePurchaseByToken(purchase.PurchaseToken);
                    purchaseResult.Status = isAcknowledged ? PurchaseStatus.Success : PurchaseStatus.ConsumeFailed;
                }
            }
            catch (Exception ex)
            {
                AppData.RegisterSessionEvent(ex.Message + " " + ex.StackTrace);
                purchaseResult.Exception = ex;
            }

            return purchaseResult;
        }

        private async Task<List<SkuDetails>> GetGoogleStoreProductsAndSubscriptions()
        {
            using var _ = new Benchmark();

            // The same id list is sent under both types, and Play returns details only for ids
            // that exist under the type asked.
            var productsSkuList = BasePurchaseManager.ProductResourceInfos.Select(x => x.Value.GoogleId).ToList();

            productsSkuList.ForEach(p =>
            {
                AppData.RegisterSessionEvent($"{p}");
            });

            var result = new List<SkuDetails>();
            result.AddRange(await GetSkuDetailListByType(BillingClient.SkuType.Inapp, productsSkuList));
            // A failure in either query throws and ends the whole call, so results are never
            // partial.
            result.AddRange(await GetSkuDetailListByType(BillingClient.SkuType.Subs, productsSkuList));
            AppData.RegisterSessionEvent($"Total products Count: {result.Count}");
            return result;
        }

        /// <summary>
        /// Get products by sku  
        /// </summary>
        private async Task<IList<SkuDetails>> GetSkuDetailListByType(string skuType, List<string> productsSkuList)
        {
            // Throws on any response code other than zero, which is Ok in the billing library, and
            // returns an empty list when Play gives no details.
            using var _ = new Benchmark();

            AppData.RegisterSessionEvent($"{nameof(GetSkuDetailListByType)} {skuType}");
            productsSkuList?.ForEach(p => { AppData.RegisterSessionEvent($"{nameof(productsSkuList)} {p}"); });

            SkuDetailsParams skuDetailsParams = SkuDetailsParams.NewBuilder()
                .SetSkusList(productsSkuList)
                .SetType(skuType)
                .Build();

            var result = await billingClient.QuerySkuDetailsAsync(skuDetailsParams);
            AppData.RegisterSessionEvent($"{skuType} from Google play. Count: {result?.SkuDetails?.Count}");

            // A null result makes the left side null, which is not equal to 0, so it also throws.
            if (result?.Result.ResponseCode != 0)
            {
                throw new PurchaseException($"Can't get sku details. Reason: {result?.Result.ResponseCode}");
            }

            return result?.SkuDetails ?? new List<SkuDetails>();
        }

        /// <summary>
        /// QueryPurchases is a synchronous call answered from the Play Store's local cache, and
        /// in-app purchases come before subscriptions in the merged list.
        /// </summary>
        private List<Purchase> GetActivePurchaseListFromGoogleStore()
        {
            using var _ = new Benchmark();

            var resultList = new List<Purchase>();

            Purchase.PurchasesResult inappResult = billingClient.QueryPurchases(BillingClient.SkuType.Inapp);
            AppData.RegisterSessionEvent($"User's Inapp from google play cache. Count: {inappResult?.PurchasesList?.Count}");
            resultList.AddRange(inappResult.PurchasesList ?? new List<Purchase>());

            Purchase.PurchasesResult subsResult = billingClient.QueryPurchases(BillingClient.SkuType.Subs);
            AppData.RegisterSessionEvent($"User's Subscription from google play cache. Count: {subsResult?.PurchasesList?.Count}");
            resultList.AddRange(subsResult.PurchasesList ?? new List<Purchase>());

            return resultList;
        }

        /// <summary>
        /// Throws on a null or empty token before any billing call is made.
        /// </summary>
        private async Task<bool> AcknowledgePurchaseByToken(string purchaseToken)
        {
            using var _ = new Benchmark();
            AppData.RegisterSessionEvent($"purchaseToken {purchaseToken}");

            if (string.IsNullOrEmpty(purchaseToken))
            {
                throw new PurchaseException("Purchase token null or empty");
            }

            var tokenParams = AcknowledgePurchaseParams.NewBuilder()
                .SetPurchaseToken(purchaseToken)
                .Build();
            var result = await billingClient.AcknowledgePurchaseAsync(tokenParams);

            // Any code other than Ok, including one where the purchase was already acknowledged,
            // counts as not acknowledged.
            return result.ResponseCode == BillingResponseCode.Ok;
        }

        /// <summary>
        /// With no flow pending, or with its task already completed, the update is only logged.
        /// </summary>
        private void OnPurchaseChanged(BillingResult billingResult, IList<Purchase> purchaseList)
        {
            using var _ = new Benchmark();


            AppData.RegisterSessionEvent($"ResponseCode {billingResult.ResponseCode}");
            AppData.RegisterSessionEvent($"purchasesCollection {purchaseList?.Count}");
            purchaseTask?.TrySetResult((billingResult, purchaseList));
        }

        /// <summary>
        /// Only a non-Ok setup result triggers a retry; each failed retry comes back here, so
        /// attempts repeat every five seconds until one succeeds.
        /// </summary>
        private async void OnBillingServiceStart(BillingResult billingResult)
        {
            AppData.RegisterSessionEvent();

            if (billingResult.ResponseCode != BillingResponseCode.Ok)
            {
                await Task.Delay(delayConnectionRestart);
                billingClient.StartConnection(OnBillingServiceStart, OnBillingServiceDisconnected);
            }
        }

        /// <summary>
        /// Every disconnect schedules a reconnect after the same five-second delay, regardless of
        /// what caused it.
        /// </summary>
        private async void OnBillingServiceDisconnected()
        {
            AppData.RegisterSessionEvent();
            
            await Task.Delay(delayConnectionRestart);
            billingClient.StartConnection(OnBillingServiceStart, OnBillingServiceDisconnected);
        }
    }
}
