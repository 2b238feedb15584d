// Stand-in for Xamarin.Android.Google.BillingClient (not served here): the parameter objects and their builders.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	/// <summary>
	/// Each Build hands back the builder's own object rather than a new one, so setters called
	/// after Build still change it. Missing values, such as absent SkuDetails in BillingFlowParams,
	/// are not checked, unlike Google's builders, which throw.
	/// </summary>
	public class SkuDetailsParams : Java.Lang.Object
	{
		internal IList<string> Skus { get; private set; } = new List<string>();

		internal string SkuType { get; private set; }

		public static Builder NewBuilder() => new Builder();

		public class Builder : Java.Lang.Object
		{
			readonly SkuDetailsParams p = new SkuDetailsParams();

			public Builder SetSkusList(IList<string> skus) { p.Skus = new List<string>(skus); return this; }

			public Builder SetType(string type) { p.SkuType = type; return this; }

			public SkuDetailsParams Build() => p;
		}
	}

	public class BillingFlowParams : Java.Lang.Object
	{
		internal SkuDetails SkuDetails { get; private set; }

		internal SubscriptionUpdateParams UpdateParams { get; private set; }

		public static Builder NewBuilder() => new Builder();

		public class Builder : Java.Lang.Object
		{
			readonly BillingFlowParams p = new BillingFlowParams();

			public Builder SetSkuDetails(SkuDetails skuDetails) { p.SkuDetails = skuDetails; return this; }

			public Builder SetSubscriptionUpdateParams(SubscriptionUpdateParams updateParams) { p.UpdateParams = updateParams; return this; }

			public BillingFlowParams Build() => p;
		}

		public class SubscriptionUpdateParams : Java.Lang.Object
		{
			internal string OldSkuPurchaseToken { get; private set; }

			internal int ProrationMode { get; private set; }

			public static Builder NewBuilder() => new Builder();

			public class Builder : Java.Lang.Object
			{
				readonly SubscriptionUpdateParams p = new SubscriptionUpdateParams();

				public Builder SetOldSkuPurchaseToken(string purchaseToken) { p.OldSkuPurchaseToken = purchaseToken; return this; }

				public Builder SetReplaceSkusProrationMode(int prorationMode) { p.ProrationMode = prorationMode; return this; }

				public SubscriptionUpdateParams Build() => p;
			}
		}
	}

	public class AcknowledgePurchaseParams : Java.Lang.Object
	{
		internal string PurchaseToken { get; private set; }

		public static Builder NewBuilder() => new Builder();

		public class Builder : Java.Lang.Object
		{
			readonly AcknowledgePurchaseParams p = new AcknowledgePurchaseParams();

			public Builder SetPurchaseToken(string purchaseToken) { p.PurchaseToken = purchaseToken; return this; }

			public AcknowledgePurchaseParams Build() => p;
		}
	}
}
