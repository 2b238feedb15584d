/*
 * Extension helpers for Google Play billing. One narrows store product details to the products the
 * app defines, and the other maps billing response codes onto the app's PurchaseStatus values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.BillingClient.Api;
using FocusBox.Dependencies;
using FocusBox.Store;
using Xamarin.Forms;

namespace FocusBox.Droid.Dependencies
{
    public static class GooglePlayStoreExtentions
    {
        public static List<SkuDetails> GetImplementedProducts(this List<SkuDetails> products)
        {
            // Holds the Google ids of every product known to BasePurchaseManager; the query is
            // lazy and runs again for each product checked below.
            var productsSkuList = BasePurchaseManager.ProductResourceInfos.Select(x => x.Value.GoogleId);

            // Keeps a product when its Sku equals any known id with case ignored, so "Pro_Month"
            // matches "pro_month"; input order is kept.
            return products.Where(p => productsSkuList.Any(sku => sku.Equals(p.Sku, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        public static PurchaseStatus GetPurchaseStatusFromBillingResponseCode(
            this BillingResponseCode responseCode)
        {
            switch (responseCode)
            {
                // Connection and timeout codes are treated as transient, so they map to Waiting
                // rather than Error.
                case BillingResponseCode.ServiceTimeout:
                case BillingResponseCode.ServiceDisconnected:
                case BillingResponseCode.ServiceUnavailable:
                    return PurchaseStatus.Waiting;
                case BillingResponseCode.FeatureNotSupported:
                case BillingResponseCode.BillingUnavailable:
                case BillingResponseCode.DeveloperError:
                case BillingResponseCode.Error:
                    return PurchaseStatus.Error;
                case BillingResponseCode.Ok:
                    return PurchaseStatus.Successed;
                case BillingResponseCode.UserCancelled:
                    return PurchaseStatus.Canceled;
                case BillingResponseCode.ItemUnavailable:
                case BillingResponseCode.ItemNotOwned:
                    return PurchaseStatus.Error;
                // An already owned item counts as neither success nor failure here, so it maps to
                // Undefined.
                case BillingResponseCode.ItemAlreadyOwned:
                    return PurchaseStatus.Undefined;
                // Any code not listed above, including codes added later, is reported as Error.
                default:
                    return PurchaseStatus.Error;
            }
        }
    }
}
