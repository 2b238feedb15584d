// Stand-in for Xamarin.Android.Google.BillingClient (not served here): purchases and SKU details.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public class Purchase : Java.Lang.Object
	{
		internal Purchase(string sku, string skuType, string purchaseToken, string orderId, long purchaseTime)
		{
			Skus = new List<string> { sku };
			SkuType = skuType;
			PurchaseToken = purchaseToken;
			OrderId = orderId;
			PurchaseTime = purchaseTime;
		}

		internal string SkuType { get; }

		public IList<string> Skus { get; }

		public string PurchaseToken { get; }

		public string OrderId { get; }

		// Unix time in milliseconds.
		public long PurchaseTime { get; }

		/// <summary>
		/// Always Purchased here; the real Purchase can also report Pending.
		/// </summary>
		public PurchaseState PurchaseState => PurchaseState.Purchased;

		public bool IsAcknowledged { get; internal set; }

		public class PurchasesResult
		{
			internal PurchasesResult(BillingResult billingResult, IList<Purchase> purchasesList)
			{
				BillingResult = billingResult;
				PurchasesList = purchasesList;
			}

			public BillingResult BillingResult { get; }

			public IList<Purchase> PurchasesList { get; }
		}
	}

	public enum PurchaseState
	{
		UnspecifiedState = 0,
		Purchased = 1,
		Pending = 2,
	}

	public class SkuDetails : Java.Lang.Object
	{
		internal SkuDetails(string sku, string type, string price)
		{
			Sku = sku;
			Type = type;
			Price = price;
		}

		public string Sku { get; }

		public string Type { get; }

		/// <summary>
		/// Title echoes the SKU and Description is empty here, unlike the store listing's texts.
		/// </summary>
		public string Title => Sku;

		public string Description => "";

		public string Price { get; }
	}
}
