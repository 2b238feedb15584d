// Stand-in for Xamarin.Android.Google.BillingClient (not served here): the test hook. Nothing is ever bought through
// the stand-in; only a test's own call records a purchase that QueryPurchases then reports (and that the store stand-in,
// stubs/Backend, verifies by its token).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.BillingClient.Api
{
	public static class TestPurchases
	{
		static readonly List<Purchase> purchases = new List<Purchase>();

		public static Purchase Record(string sku, string skuType = BillingClient.SkuType.Subs)
		{
			var purchase = new Purchase(sku, skuType, Guid.NewGuid().ToString("N"), "GPA.test-" + Guid.NewGuid().ToString("N").Substring(0, 8),
				DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			lock (purchases)
				purchases.Add(purchase);
			return purchase;
		}

		public static void Clear()
		{
			lock (purchases)
				purchases.Clear();
		}

		internal static IList<Purchase> OfType(string skuType)
		{
			lock (purchases)
				return purchases.Where(p => p.SkuType == skuType).ToList();
		}

		internal static Purchase ByToken(string purchaseToken)
		{
			lock (purchases)
				return purchases.FirstOrDefault(p => p.PurchaseToken == purchaseToken);
		}
	}
}
