using System;
using System.Collections.Generic;
using FocusBox.Store.DordaliaClient;
using Xamarin.Auth;

namespace FocusBox.Dependencies
{
    public interface IStorage
    {
        ICollection<PurchaseDto> Purchases { get; set; }

        ICollection<Store.ProductStore> Products { get; set; }

        /// <summary>
        /// No setter: callers can't move this timestamp through this interface.
        /// </summary>
        DateTime LastUpdateProductsUtc { get; }

        bool IsRestorePurchasesRequired { get; set; }

        DateTime LastUpdateTokenStatusDate { get; set; }

        KeyValuePair<string, DateTime> DordaliaStoreVersion { get; set; }

        bool IsCollectLogs { get; set; }

        string FcmToken { get; set; }

        string GetDebugLog();

        /// <summary>
        /// Accounts are keyed by serviceId. Storing, retrieving and deleting one must use the same
        /// id.
        /// </summary>
        Account RetrieveOAuth2Account(string serviceId);

        void StoreOAuth2Account(Account account, string serviceId);

        void DeleteOAuth2Account(string serviceId);
    }
}
