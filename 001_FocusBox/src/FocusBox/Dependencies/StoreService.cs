/*
 * Sits between the app and two purchase sources: the platform store (products, purchases,
 * receipts) and DordaliaStoreClient, a server that lists the user's purchases across platforms.
 * Each public async method catches its own errors, logs them through the current App, and returns
 * them in a result object's Exception property instead of throwing. Purchase and
 * ChangeSubscription share ExecutePurchaseTransaction. Restore sends platform purchases the server
 * does not already hold for receipt verification, then calls GetCrossplatformPurchaseList to
 * refresh storage.Purchases and reactivate features. In this class, IsRestorePurchasesRequired is
 * set after a FREE purchase status and cleared only by a Restore whose final refresh succeeds.
 */
using FocusBox.Data;
using FocusBox.Exceptions;
using FocusBox.Helpers;
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using FocusBox.Store.StoreResults;
using FocusBox.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FocusBox.Dependencies
{
    public class StoreService : IStoreService
    {
        private readonly IPlatformStore platformStore;
        private readonly IStorage storage;
        private readonly IFeatureManager featureManager;
        private readonly DordaliaStoreClient dordaliaStoreClient;
        private readonly IPurchaseManager purchaseManager;
        /// <summary>
        /// Resolved on each access; it is null if Application.Current is not an App.
        /// </summary>
        private App CurrentApp => Application.Current as App;

        public StoreService(IStorage storage, DordaliaStoreClient dordaliaStoreClient)
        {
            // The platform store, feature manager and purchase manager come from the Xamarin.Forms
            // DependencyService, while storage and the server client are injected.
            platformStore = DependencyService.Get<IPlatformStore>();
            this.storage = storage;
            featureManager = DependencyService.Get<IFeatureManager>();
            this.purchaseManager = DependencyService.Get<IPurchaseManager>();
            this.dordaliaStoreClient = dordaliaStoreClient;
        }

        public async Task<GetProductsResult> GetProducts()
        {
            var result = new GetProductsResult();
            try
            {
                // The cache is served only when it is non-empty and at most one day old. For
                // example, a LastUpdateProductsUtc of 10:00 UTC keeps the cache valid until 10:00
                // UTC the next day, and an empty list always goes to the platform store.
                if (this.storage.Products?.Any() == true && DateTime.UtcNow <= this.storage.LastUpdateProductsUtc.AddDays(1))
                {
                    result.Products = storage.Products;
                    AppData.RegisterSessionEvent($"Loads product count from local cache: {result.Products.Count}");
                    return result;
                }

                var products = await platformStore.GetDetailsForAllProducts();
                AppData.RegisterSessionEvent($"Products from store. Count: {products?.Count}");
                // The fresh store result replaces the cached products whatever it contains.
                storage.Products = products;
                result.Products = products;
            }
            catch (Exception e)
            {
                result.Exception = e;
                this.CurrentApp.LogError(result.Exception, "GetProducts error",true);
            }

            return result;
        }

        public async Task<CheckAlreadyBuyResult> CheckAlreadyBuy(string productKey)
        {
            var result = new CheckAlreadyBuyResult();
            try
            {
                // Throwing inside the try means the caller gets the ArgumentNullException in
                // result.Exception, not as a thrown exception.
                if (string.IsNullOrWhiteSpace(productKey))
                {
                    throw new ArgumentNullException(nameof(productKey));
                }

                var serverPurchase = await this.dordaliaStoreClient.CheckPurchase(productKey);
                // A server reply with no ProductKey leaves Purchase unset and Exception null,
                // which reads as "not bought".
                if (!string.IsNullOrEmpty(serverPurchase?.ProductKey))
                {
                    result.Purchase = serverPurchase;
                }
            }
            catch (Exception e)
            {
                result.Exception = e;
                this.CurrentApp.LogError(e, "Error when check purchases. productKey: " + productKey, true);
            }

            return result;
        }

        /// <summary>
        /// The productId check in ExecutePurchaseTransaction runs before the delegate, so an empty
        /// id never reaches the platform store.
        /// </summary>
        public async Task<PurchaseResult> Purchase(string productId)
        {
            return await this.ExecutePurchaseTransaction(async () =>
            {
                return await this.platformStore.Purchase(productId);
            }, productId);
        }

        /// <summary>
        /// Runs a platform purchase delegate and turns its PurchasePlatformResult into a
        /// PurchaseResult, catching and logging any failure. The Benchmark is disposed when the
        /// method leaves the using block.
        /// </summary>
        private async Task<PurchaseResult> ExecutePurchaseTransaction(Func<Task<PurchasePlatformResult>> executeByTransaction, string productId)
        {
            using (var bench = new Benchmark(nameof(ExecutePurchaseTransaction)))
            {
                var result = new PurchaseResult();
                try
                {
                    if (string.IsNullOrWhiteSpace(productId))
                    {
                        throw new ArgumentNullException(nameof(productId));
                    }

                    var purchaseResult = await executeByTransaction?.Invoke();
                    AppData.RegisterSessionEvent("purchaseResult " + JsonConvert.SerializeObject(purchaseResult));

                    result.PurchaseStatus = purchaseResult.Status;
                    // A platform-reported exception is copied and logged, not thrown, so callers
                    // must check result.Exception alongside PurchaseStatus.
                    result.Exception = purchaseResult.Exception;

                    if (result.Exception != null)
                    {
                        this.CurrentApp.LogError(result.Exception, "",true);
                    }

                    // A FREE status flags that a restore is needed. Restore clears the flag only
                    // after a successful cross-platform refresh.
                    if (result.PurchaseStatus == StatusPurchase.FREE) 
                    {
                        storage.IsRestorePurchasesRequired = true;
                    }
                }
                catch (Exception e)
                {
                    result.Exception = e;
                    this.CurrentApp.LogError(e, $"Purchase product: {productId} error",true);
                }

                return result;
            }
        }

        public async Task<PurchaseResult> ChangeSubscription(string newProductId, string oldProduct)
        {
            return await this.ExecutePurchaseTransaction(async () =>
            {
                // The platform store takes the old product first. The swapped order here is
                // deliberate, and only the new product id is validated.
                return await this.platformStore.ChangeSubscription(oldProduct, newProductId);
            }, newProductId);
        }

        public async Task<RestoreResult> Restore()
        {
            using (var bench = new Benchmark(nameof(Restore)))
            {
                var result = new RestoreResult();
                try
                {
                    this.purchaseManager.GetStoreStatus();

                    // The server's list is fetched first and used to skip platform purchases it
                    // already knows about.
                    var crossplatformPurchases = await this.dordaliaStoreClient.GetAllUserPurchases();
                    AppData.RegisterSessionEvent($"RESTORELOG: crossplatformPurchases count {crossplatformPurchases?.Count}");

                    var platformDependedPurchases = await this.platformStore.GetActiveProducts();
                    AppData.RegisterSessionEvent($"RESTORELOG: platformDependedPurchases count {platformDependedPurchases?.Count}");

                    var verifyReceipts = new List<VerifyReceipt>();

                    foreach (var platformDependedPurchase in platformDependedPurchases)
                    {
                        // A platform purchase counts as already recorded only if one server record
                        // matches it on transaction id, store type, both dates and status, with
                        // status compared case-insensitively. Any mismatch sends it for
                        // verification.
                        var actualProduct = crossplatformPurchases?.FirstOrDefault(x =>
                                    x.TransactionId == platformDependedPurchase.TransactionId &&
                                    x.StoreType == this.platformStore.StoreType &&
                                    x.StartLifeTimeDateUtc == platformDependedPurchase.StartLifeTimeDateUtc &&
                                    x.TransactionDateUtc == platformDependedPurchase.TransactionDateUtc &&
                                    x.ExternalState.Equals(platformDependedPurchase.Status, StringComparison.InvariantCultureIgnoreCase)
                                    );

                        if (actualProduct != null)
                        {
                            AppData.RegisterSessionEvent("RESTORELOG: actual product: " + JsonConvert.SerializeObject(actualProduct));
                            continue;
                        }

                        AppData.RegisterSessionEvent("RESTORELOG: toVerify");
                        // Only unmatched purchases cost a GetReceipt call; the receipt becomes the
                        // PurchaseToken of the VerifyReceipt.
                        var receipt = await this.platformStore.GetReceipt(platformDependedPurchase.ProductKey);
                        verifyReceipts.Add(ConvertToVerifyReceipt(platformDependedPurchase, receipt, this.platformStore.StoreType));

                        AppData.RegisterSessionEvent("RESTORELOG: toVerify: " + platformDependedPurchase.ProductKey);
                    }

                    // The total counts only purchases sent for verification. For example, 3 active
                    // platform purchases with 1 matched on the server gives a total of 2, and if
                    // the server accepts 1 of them, RestoredPurchasesCount ends at 1.
                    result.TotalPurchasesCount = verifyReceipts.Count;
                    result.RestoredPurchasesCount = 0;

                    AppData.RegisterSessionEvent($"RESTORELOG: TotalPurchasesCount {result.TotalPurchasesCount}");

                    foreach (var verifyReceipt in verifyReceipts)
                    {
                        AppData.RegisterSessionEvent("RESTORELOG: " + JsonConvert.SerializeObject(verifyReceipt));
                        var verifyPurchase = await this.dordaliaStoreClient.VerifyReceipt(verifyReceipt);

                        if (verifyPurchase)
                        {
                            result.RestoredPurchasesCount++;
                        }
                    }

                    // Verification failures do not set an error. Only the final refresh's
                    // exception decides whether the restore-required flag is cleared.
                    result.Exception = (await this.GetCrossplatformPurchaseList()).Exception;

                    if (result.Exception == null)
                    {
                        this.storage.IsRestorePurchasesRequired = false;
                    }
                }
                catch (Exception ex)
                {
                    Exception errorObject;
                    // A message containing this code becomes MsStoreNoOpException and anything
                    // else becomes PurchaseException. Both keep the original as the inner
                    // exception.
                    if (ex.Message.Contains("0x80070525"))
                    {
                        errorObject = new MsStoreNoOpException(ex.Message, ex);
                    }
                    else
                    {
                        errorObject = new PurchaseException(ex.Message, ex);
                    }

                    result.Exception = errorObject;
                    this.CurrentApp.LogError(errorObject, "",true);
                }

                return result;
            }
        }

        /// <summary>
        /// Replaces storage.Purchases with the server's full list and then awaits ActivateFeatures,
        /// so activation follows the stored update. Restore also calls it as its last step.
        /// </summary>
        public async Task<RestoreResult> GetCrossplatformPurchaseList()
        {
            using (var bench = new Benchmark(nameof(GetCrossplatformPurchaseList)))
            {
                var result = new RestoreResult();
                try
                {
                    var crossplatformPurchases = await this.dordaliaStoreClient.GetAllUserPurchases();
                    // Treating a null list as an error keeps the stored purchases and the active
                    // features unchanged.
                    if (crossplatformPurchases == null)
                    {
                        throw new PurchaseException("Restore server purchase error: crossplatformPurchases is null");
                    }

                    this.storage.Purchases = crossplatformPurchases;
                    await this.featureManager.ActivateFeatures();
                }
                catch (Exception e)
                {
                    result.Exception = e;
                    this.CurrentApp.LogError(e, "",true);
                }

                return result;
            }
        }

        /// <summary>
        /// Reads the cached storage.Purchases, so the answer reflects the last refresh. It is true
        /// if any stored purchase came from a different store type, and false for an empty list.
        /// </summary>
        public bool CheckBoughtPurchaseOnOtherPlatform()
        {
            return storage.Purchases.Any(p => p.StoreType != platformStore.StoreType);
        }

        /// <summary>
        /// Copies the platform purchase's identifying fields so the server can match it later on
        /// the same fields Restore compares. The receipt string is the PurchaseToken, and the store
        /// type is the current platform's.
        /// </summary>
        private static VerifyReceipt ConvertToVerifyReceipt(PurchaseStore product, string restoredStoreReceipts, StoreType typeOfStore)
        {
            var result = new VerifyReceipt()
            {
                TransactionDateUtc = product.TransactionDateUtc,
                PurchaseToken = restoredStoreReceipts,
                ExternalState = product.Status,
                ProductKey = product.ProductKey,
                StoreType = typeOfStore,
                Region = product.Region,
                TransactionId = product.TransactionId,
                StartLifeTimeDateUtc = product.StartLifeTimeDateUtc,
            };

            return result;
        }
    }
}
