/*
 * Persists purchase and store state as strings in SyncSecureStorage, one fixed key per property.
 * Collections and dates go through Json.NET, and booleans through ToString or JSON. Every getter
 * reads and deserializes again, so a returned list is a fresh object; changes to it are kept only
 * once it is assigned back to its property. Missing or blank entries read as empty lists, false or
 * default values. It also stores OAuth2 accounts under caller-supplied keys and builds a debug
 * dump of the purchase state.
 */
using FocusBox.Store;
using FocusBox.Store.DordaliaClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Auth;

namespace FocusBox.Dependencies
{
    public class BaseStorage : IStorage
    {
        private const string KEY_PURCHASES = "StoreStorage";
        private const string KEY_RESTORE_PURCHASES_REQUIRED = "RestorePurchasesRequired";
        private const string KEY_TOKEN_UPDATE_REQUIRED = "TokenUpdateRequired";
        private const string KEY_RESTORE_COLLECT_LOGS = "CollectLogs";
        private const string KEY_STORE_PRODUCTS = "StoreProducts";
        private const string KEY_STORE_LAST_UPDATE_PRODUCTS = "StoreLastUpdateProducts";
        private const string KEY_LAST_UPDATE_PURCHASE_STATUS = "LastUpdatePurchaseStatus";
        private const string KEY_STORE_VERSION_CACHE = "DordaliaStoreVersionCache";
        private const string KEY_FCM_TOKEN = "FcmToken";

        /// <summary>
        /// Stored as JSON under the LastUpdatePurchaseStatus key. An absent value reads as
        /// default(DateTime), which makes the purchase manager's 24-hour token check due at once.
        /// </summary>
        public DateTime LastUpdateTokenStatusDate
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_LAST_UPDATE_PURCHASE_STATUS);

                return string.IsNullOrWhiteSpace(raw)
                    ? default(DateTime)
                    : JsonConvert.DeserializeObject<DateTime>(raw);
            }
            set => SyncSecureStorage.Set(KEY_LAST_UPDATE_PURCHASE_STATUS, JsonConvert.SerializeObject(value));
        }

        public bool IsRestorePurchasesRequired
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_RESTORE_PURCHASES_REQUIRED);

                // Blank or unparsable text reads as false.
                return !string.IsNullOrWhiteSpace(raw) && bool.TryParse(raw, out var result) ? result : false;
            }
            set => SyncSecureStorage.Set(KEY_RESTORE_PURCHASES_REQUIRED, value.ToString());
        }

        public bool IsTokenUpdateRequired
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_TOKEN_UPDATE_REQUIRED);

                return !string.IsNullOrWhiteSpace(raw) && bool.TryParse(raw, out var result) ? result : false;
            }
            set => SyncSecureStorage.Set(KEY_TOKEN_UPDATE_REQUIRED, value.ToString());
        }

        public ICollection<PurchaseDto> Purchases
        {
            get
            {
                var serializedPurchases = SyncSecureStorage.Get(KEY_PURCHASES);

                return string.IsNullOrWhiteSpace(serializedPurchases) ? new List<PurchaseDto>() : JsonConvert.DeserializeObject<List<PurchaseDto>>(serializedPurchases);
            }
            set => SyncSecureStorage.Set(KEY_PURCHASES, JsonConvert.SerializeObject(value));
        }

        public ICollection<ProductStore> Products
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_STORE_PRODUCTS);

                return string.IsNullOrWhiteSpace(raw) ? new List<ProductStore>() : JsonConvert.DeserializeObject<List<ProductStore>>(raw);
            }
            set
            {
                SyncSecureStorage.Set(KEY_STORE_PRODUCTS, JsonConvert.SerializeObject(value));

                // Saving products also stamps LastUpdateProductsUtc with the current UTC time;
                // that stamp has no other writer.
                this.LastUpdateProductsUtc = DateTime.UtcNow;
            }
        }

        public DateTime LastUpdateProductsUtc
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_STORE_LAST_UPDATE_PRODUCTS);

                // Stored as a tick count and read back with kind Utc, so DateTime.UtcNow written
                // here returns as the same instant. Missing or non-numeric text gives
                // default(DateTime).
                return !string.IsNullOrWhiteSpace(raw) && long.TryParse(raw, out var ticks) ? new DateTime(ticks, DateTimeKind.Utc) : default(DateTime);
            }

            private set => SyncSecureStorage.Set(KEY_STORE_LAST_UPDATE_PRODUCTS, value.Ticks.ToString());
        }

        public KeyValuePair<string, DateTime> DordaliaStoreVersion
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_STORE_VERSION_CACHE);

                // An absent entry gives a pair with a null key and DateTime.MinValue, which
                // GetStoreStatus treats as an expired cache.
                return string.IsNullOrEmpty(raw) ? default(KeyValuePair<string, DateTime>) : JsonConvert.DeserializeObject<KeyValuePair<string, DateTime>>(raw);
            }
            set => SyncSecureStorage.Set(KEY_STORE_VERSION_CACHE, JsonConvert.SerializeObject(value));
        }

        public bool IsCollectLogs
        {
            get
            {
                var raw = SyncSecureStorage.Get(KEY_RESTORE_COLLECT_LOGS);

                // Written as JSON "true" or "false", which bool.Parse reads back. Any other stored
                // text throws FormatException rather than falling back to false as the flags above
                // do.
                return string.IsNullOrWhiteSpace(raw) ? false : bool.Parse(raw);
            }
            set => SyncSecureStorage.Set(KEY_RESTORE_COLLECT_LOGS, JsonConvert.SerializeObject(value));
        }

        public string FcmToken
        {
            get => SyncSecureStorage.Get(KEY_FCM_TOKEN);
            // Stored as given, with no serialization.
            set => SyncSecureStorage.Set(KEY_FCM_TOKEN, value);
        }

        /// <summary>
        /// Each section is headed by the constant's name from nameof, not the stored key. Only
        /// purchases, the restore flag and the log flag are included.
        /// </summary>
        public string GetDebugLog()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Storage log");

            sb.AppendLine($"{nameof(KEY_PURCHASES)}:");
            sb.AppendLine(JsonConvert.SerializeObject(this.Purchases));

            sb.AppendLine($"{nameof(KEY_RESTORE_PURCHASES_REQUIRED)}:");
            sb.AppendLine(this.IsRestorePurchasesRequired.ToString());

            sb.AppendLine($"{nameof(KEY_RESTORE_COLLECT_LOGS)}:");
            sb.AppendLine(this.IsCollectLogs.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// The account is stored under serviceId itself, in the same key space as the fixed keys
        /// above. A null account is ignored, leaving any earlier entry in place.
        /// </summary>
        public void StoreOAuth2Account(Account account, string serviceId)
        {
            if (account == null)
            {
                return;
            }

            var serializeAccount = JsonConvert.SerializeObject(account);

            SyncSecureStorage.Set(serviceId, serializeAccount);
        }

        /// <summary>
        /// Returns null when nothing, or only whitespace, is stored for serviceId.
        /// </summary>
        public Account RetrieveOAuth2Account(string serviceId)
        {
            var account = SyncSecureStorage.Get(serviceId);

            if (string.IsNullOrWhiteSpace(account))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<Account>(account);
        }

        public void DeleteOAuth2Account(string serviceId)
        {
            SyncSecureStorage.Remove(serviceId);
        }
    }
}
