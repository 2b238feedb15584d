// Stand-in for Xamarin.Android.Google.BillingClient (Google Play Billing v4 binding, not served here). The store
// answers unpaid: it connects, lists the subscription SKUs it is asked about with the price from its own price list,
// ends every purchase flow with UserCancelled and knows only the purchases a test recorded itself (TestPurchases).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
	/// <summary>
	/// All answers come from the Prices table and TestPurchases. Callbacks run on the same main
	/// looper that AndroidDevice uses.
	/// </summary>
	public class BillingClient : Java.Lang.Object
	{
		// The subscriptions this store sells and their prices.
		static readonly Dictionary<string, string> Prices = new Dictionary<string, string>
		{
			{ "dordalia.focus.monthly", "$2.99" },
			{ "quavovik.focus.yearly", "$24.99" },
			{ "dordalia.pro.monthly", "$4.99" },
			{ "dordalia.pro.yearly", "$39.99" },
		};

		readonly Action<BillingResult, IList<Purchase>> purchasesUpdated;

		BillingClient(Action<BillingResult, IList<Purchase>> purchasesUpdated)
		{
			this.purchasesUpdated = purchasesUpdated;
		}

		public static Builder NewBuilder(Context context) => new Builder();

		public bool IsReady { get; private set; }

		/// <summary>
		/// onBillingServiceDisconnected is never called in this stub, so once connected the client
		/// stays ready.
		/// </summary>
		public void StartConnection(Action<BillingResult> onBillingSetupFinished, Action onBillingServiceDisconnected) =>
			Application.SynchronizationContext.Post(_ =>
			{
				IsReady = true;
				onBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
			}, null);

		public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
		{
			if (!IsReady)
				return new BillingResult(BillingResponseCode.ServiceDisconnected);
			// The flow is shown and the user leaves it without paying.
			Application.SynchronizationContext.Post(_ => purchasesUpdated?.Invoke(new BillingResult(BillingResponseCode.UserCancelled), null), null);
			return new BillingResult(BillingResponseCode.Ok);
		}

		public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuDetailsParams)
		{
			if (!IsReady)
				return Task.FromResult(new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.ServiceDisconnected), null));
			IList<SkuDetails> details = skuDetailsParams.SkuType == SkuType.Subs
				? skuDetailsParams.Skus.Where(Prices.ContainsKey).Select(sku => new SkuDetails(sku, SkuType.Subs, Prices[sku])).ToList()
				: new List<SkuDetails>();
			return Task.FromResult(new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.Ok), details));
		}

		public Purchase.PurchasesResult QueryPurchases(string skuType)
		{
			if (!IsReady)
				return new Purchase.PurchasesResult(new BillingResult(BillingResponseCode.ServiceDisconnected), null);
			return new Purchase.PurchasesResult(new BillingResult(BillingResponseCode.Ok), TestPurchases.OfType(skuType));
		}

		/// <summary>
		/// Unlike Google's client, this stub does not check IsReady, so acknowledging before the
		/// connection succeeds whenever the token is known.
		/// </summary>
		public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgePurchaseParams)
		{
			Purchase purchase = TestPurchases.ByToken(acknowledgePurchaseParams.PurchaseToken);
			if (purchase == null)
				return Task.FromResult(new BillingResult(BillingResponseCode.ItemNotOwned));
			purchase.IsAcknowledged = true;
			return Task.FromResult(new BillingResult(BillingResponseCode.Ok));
		}

		public static class SkuType
		{
			public const string Inapp = "inapp";
			public const string Subs = "subs";
		}

		public class Builder : Java.Lang.Object
		{
			Action<BillingResult, IList<Purchase>> listener;

			public Builder SetListener(Action<BillingResult, IList<Purchase>> listener)
			{
				this.listener = listener;
				return this;
			}

			public Builder EnablePendingPurchases() => this;

			/// <summary>
			/// Unlike Google's v4 builder, which throws when no listener is set or pending
			/// purchases were not enabled, this stub builds without either.
			/// </summary>
			public BillingClient Build() => new BillingClient(listener);
		}
	}

	public class BillingResult : Java.Lang.Object
	{
		internal BillingResult(BillingResponseCode responseCode)
		{
			ResponseCode = responseCode;
		}

		public BillingResponseCode ResponseCode { get; }

		public string DebugMessage => ResponseCode.ToString();
	}

	public enum BillingResponseCode
	{
		ServiceTimeout = -3,
		FeatureNotSupported = -2,
		ServiceDisconnected = -1,
		Ok = 0,
		UserCancelled = 1,
		ServiceUnavailable = 2,
		BillingUnavailable = 3,
		ItemUnavailable = 4,
		DeveloperError = 5,
		Error = 6,
		ItemAlreadyOwned = 7,
		ItemNotOwned = 8,
	}

	public class QuerySkuDetailsResult
	{
		internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> skuDetails)
		{
			Result = result;
			SkuDetails = skuDetails;
		}

		public BillingResult Result { get; }

		public IList<SkuDetails> SkuDetails { get; }
	}
}
