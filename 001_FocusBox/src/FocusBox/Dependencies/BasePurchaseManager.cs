/*
 * Holds the catalogue of subscription products, maps between product keys and each store's SKU,
 * and runs the startup purchase checks. Initialize first writes a storage dump to the trace. It
 * then starts the store-version refresh and, for logged-in users, the UWP token check. Last, it
 * scans the stored purchases. An expired purchase, one in its second week, or the stored restore
 * flag leads to a purchase-list fetch on Android or a store restore elsewhere. Subclasses supply
 * the platform step that sends a store token.
 */
using FocusBox.Data;
using FocusBox.Helpers;
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using FocusBox.Logic;

namespace FocusBox.Dependencies
{
    public abstract class BasePurchaseManager : IPurchaseManager
    {
        private ILogTracer tracer;

        /// <summary>
        /// Lifetime of the cached store version: 600 seconds, or ten minutes, checked by
        /// GetStoreStatus.
        /// </summary>
        private const int DordaliaStoreVersionExpirationSeconds = 600;

        private readonly IStorage storage;
        protected readonly DordaliaStoreClient userClient;

        /// <summary>
        /// Keyed by product key; each entry holds resource keys for header and period text, two
        /// feature lists and the product's id in each store.
        /// </summary>
        public static readonly IDictionary<string, ProductResourceInfo> ProductResourceInfos = new Dictionary<string, ProductResourceInfo>
        {
            { "ProFocusMonthly", new ProductResourceInfo("Product_ProFocusMonthly_Header", "Product_ProFocusMonthly_Period",
                new List<Feature> { Feature.Tasks },  
                new[] { Feature.Synchronization, Feature.AutoPickUp, Feature.ManualAddChunk, Feature.UnlimitReports, Feature.PomodoroTimer, })
                {
                    MicrosoftId = "9N9KB3B35Z04",
                    GoogleId = "dordalia.focus.monthly",
                    AppleId = string.Empty,
					WebId = string.Empty
                } },
            { "ProFocusYearly", new ProductResourceInfo("Product_ProFocusYearly_Header", "Product_ProFocusYearly_Period",
                new List<Feature> { Feature.Tasks },  
                new[] { Feature.Synchronization, Feature.AutoPickUp, Feature.ManualAddChunk, Feature.UnlimitReports, Feature.PomodoroTimer, })
                {
                    MicrosoftId = "9P44XB66FXH8",
                    GoogleId = "quavovik.focus.yearly",
                    AppleId = string.Empty,
					WebId = string.Empty
                } },
            { "ProTasksMonthly", new ProductResourceInfo("Product_ProTasksMonthly_Header", "Product_ProTasksMonthly_Period",
                new List<Feature>(),
                new[] { Feature.Synchronization, Feature.AutoPickUp, Feature.ManualAddChunk, Feature.UnlimitReports, Feature.PomodoroTimer, Feature.Tasks })
                {
                    MicrosoftId = "9PK17Z7Z96KW",
                    GoogleId = "dordalia.pro.monthly",
                    AppleId = string.Empty,
					WebId = string.Empty
                } },
            { "ProTasksYearly", new ProductResourceInfo("Product_ProTasksYearly_Header", "Product_ProTasksYearly_Period",
                new List<Feature>(),
                new[] { Feature.Synchronization, Feature.AutoPickUp, Feature.ManualAddChunk, Feature.UnlimitReports, Feature.PomodoroTimer, Feature.Tasks })
                {
                    MicrosoftId = "9NP475MNWPM0",
                    GoogleId = "dordalia.pro.yearly",
                    AppleId = string.Empty,
					WebId = string.Empty
                } },
        };

        /// <summary>
        /// Both services come from Startup.ServiceProvider, which must be built before any subclass
        /// is constructed; GetService gives null for an unregistered type.
        /// </summary>
        protected BasePurchaseManager()
        {
            this.storage = Startup.ServiceProvider.GetService<IStorage>();
            this.userClient = Startup.ServiceProvider.GetService<DordaliaStoreClient>();
        }

        public async Task Initialize(ILogTracer tracer, StoreType storeType)
        {
            this.tracer = tracer;
            this.tracer.CollectLog("Init BasePurchaseManager\r\n" + this.storage.GetDebugLog());

            // Started without await, so the method carries on while the version refresh runs.
            this.GetStoreStatus();

            // Logged-out users skip the token check and the purchase scan.
            if (!DeviceParameters.IsLoggedIn)
            {
                return;
            }

            try
            {
                this.ValidateStoreTokenStatus(storeType);
            }
            catch (Exception exc)
            {
                (Application.Current as App).LogError(exc, "ERROR:", true);
            }

            var haveExpiredPurchases = false;

            foreach (var purchase in this.storage.Purchases)
            {
                // A purchase still marked Purchased whose end date has passed is marked Expired
                // and flags a refresh.
                if (purchase.EndLifeTimeDateUtc != null && DateTime.UtcNow > purchase.EndLifeTimeDateUtc && purchase.State == PurchaseState.Purchased)
                {
                    haveExpiredPurchases = true;

                    purchase.State = PurchaseState.Expired;
                }

                // A purchased item between 7 and 14 days after its start also flags a refresh,
                // without changing its state. For a start on day 0, this fires from day 7 through
                // day 14 inclusive.
                if (purchase.State == PurchaseState.Purchased && purchase.StartLifeTimeDateUtc != null && (DateTime.UtcNow >= purchase.StartLifeTimeDateUtc.Value.AddDays(7) && DateTime.UtcNow <= purchase.StartLifeTimeDateUtc.Value.AddDays(14)))
                {
                    haveExpiredPurchases = true;
                }
            }

            // The stored restore flag forces the same refresh even when no purchase qualifies.
            if (haveExpiredPurchases || this.storage.IsRestorePurchasesRequired)
            {
                // Android asks the store service for the cross-platform purchase list; every other
                // platform calls Restore on the same service.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Startup.ServiceProvider.GetService<IStoreService>().GetCrossplatformPurchaseList();
                }
                else
                {
                    await Startup.ServiceProvider.GetService<IStoreService>().Restore();
                }
            }
        }

        /// <summary>
        /// An unknown key gets a placeholder with "No text" resource keys instead of null.
        /// </summary>
        public static ProductResourceInfo GetProductResourceInfo(string productKey)
        {
            return ProductResourceInfos.TryGetValue(productKey, out var resourceInfo) ? resourceInfo : new ProductResourceInfo("No text", "No text", new List<Feature>(), Feature.Synchronization);
        }

        /// <summary>
        /// Returns the key whose id for the given store equals productId, ignoring case. On no
        /// match FirstOrDefault yields a default pair, so the result is null. A store type outside
        /// the four cases also gives null.
        /// </summary>
        public static string GetProductKey(string productId, StoreType storeType)
        {
            switch (storeType)
            {
                case StoreType.MicrosoftStore:
                    return ProductResourceInfos.FirstOrDefault(x => x.Value.MicrosoftId.Equals(productId, StringComparison.InvariantCultureIgnoreCase)).Key;
                case StoreType.GooglePlay:
                    return ProductResourceInfos.FirstOrDefault(x => x.Value.GoogleId.Equals(productId, StringComparison.InvariantCultureIgnoreCase)).Key;
                case StoreType.AppleStore:
                    return ProductResourceInfos.FirstOrDefault(x => x.Value.AppleId.Equals(productId, StringComparison.InvariantCultureIgnoreCase)).Key;
                case StoreType.WebStore:
                    return ProductResourceInfos.FirstOrDefault(x => x.Value.WebId.Equals(productId, StringComparison.InvariantCultureIgnoreCase)).Key;
            }

            return null;
        }

        /// <summary>
        /// With nothing cached the pair is default and its date is DateTime.MinValue. MinValue plus
        /// 600 seconds is long past, so the fetch runs. Local time is both stored and compared.
        /// </summary>
        public async Task GetStoreStatus()
        {
            if (this.storage.DordaliaStoreVersion.Value + TimeSpan.FromSeconds(DordaliaStoreVersionExpirationSeconds) > DateTime.Now)
            {
                return;
            }

            var storeStatus = await this.userClient.GetDordaliaStoreStatus();

            this.storage.DordaliaStoreVersion = new System.Collections.Generic.KeyValuePair<string, DateTime>(storeStatus.DordaliaStoreVersion, DateTime.Now);
        }

        /// <summary>
        /// Only UWP does anything here.
        /// </summary>
        public async Task ValidateStoreTokenStatus(StoreType storeType)
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            // Runs at most once per 24 hours. For example, if the date was stored at 09:00
            // yesterday, then at 10:00 today 09:00 plus 24 hours is earlier, so the status is
            // fetched. With no stored date, default(DateTime) makes the check due at once.
            if (this.storage.LastUpdateTokenStatusDate.AddHours(24) < DateTime.Now)
            {
                var status = await this.userClient.GetTokenStatus(storeType);

                if (status.IsStoreTokenRequired)
                {
                    var sendTokenResult = await this.SendTokenToPurchaseStore(storeType);

                    // Returning before the date is saved leaves the check due, so the next call
                    // retries the send.
                    if (!sendTokenResult)
                    {
                        return;
                    }
                }

                this.storage.LastUpdateTokenStatusDate = DateTime.Now;
            }
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException from the indexer; an unlisted store type
        /// throws InvalidOperationException.
        /// </summary>
        public static string GetSkuByProductKey(string productKey, StoreType storeType)
        {
            var skuGroup = ProductResourceInfos[productKey];

            switch (storeType)
            {
                case StoreType.AppleStore:
                    return skuGroup.AppleId;
                case StoreType.GooglePlay:
                    return skuGroup.GoogleId;
                case StoreType.MicrosoftStore:
                    return skuGroup.MicrosoftId;
                case StoreType.WebStore:
                    return skuGroup.WebId;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns the key of the first entry found whose id for the store matches any given SKU,
        /// ignoring case, or null if none does. A null or empty list returns null before the store
        /// type is checked.
        /// </summary>
        public static string GetProductKeyBySkuList(IList<string> skus, StoreType storeType)
        {
            if (skus == null || skus.Count == 0)
            {
                return null;
            }

            switch (storeType)
            {
                case StoreType.AppleStore:
                    return ProductResourceInfos.FirstOrDefault(x => skus.Any(sku => sku.Equals(x.Value.AppleId, StringComparison.InvariantCultureIgnoreCase))).Key;
                case StoreType.GooglePlay:
                    return ProductResourceInfos.FirstOrDefault(x => skus.Any(sku => sku.Equals(x.Value.GoogleId, StringComparison.InvariantCultureIgnoreCase))).Key;
                case StoreType.MicrosoftStore:
                    return ProductResourceInfos.FirstOrDefault(x => skus.Any(sku => sku.Equals(x.Value.MicrosoftId, StringComparison.InvariantCultureIgnoreCase))).Key;
                case StoreType.WebStore:
                    return ProductResourceInfos.FirstOrDefault(x => skus.Any(sku => sku.Equals(x.Value.WebId, StringComparison.InvariantCultureIgnoreCase))).Key;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returning false keeps the 24-hour check due, so ValidateStoreTokenStatus tries again on
        /// its next call.
        /// </summary>
        protected abstract Task<bool> SendTokenToPurchaseStore(StoreType storeType);
    }
}
