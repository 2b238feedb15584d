/*
 * Runs the buy, change and cancel actions for one product card in the store screen. Every tap goes
 * through ExecuteThreadSafe, which lets only one action run at a time, stops the action when a
 * purchase exists on another platform, and marks the carousel busy around it. Buy and change pass
 * their store call to ExecutePurchaseTransaction, which checks login and store version, restores
 * instead of buying when the product is already owned, and sets IsProductBought. Its finally
 * refreshes the parent's bought info and shows a tooltip at the grid and column the parent
 * supplied through the second constructor.
 */
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Store;
using FocusBox.Store.StoreResults;
using FocusBox.ViewModel;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Purchase
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCardView : Frame
    {
        private readonly IStoreService store;
        private readonly IStorage storage;
        /// <summary>
        /// 0 when idle, 1 while an action runs; it is only changed through Interlocked, so two
        /// quick taps cannot both start an action.
        /// </summary>
        private int purchaseLocker;

        #region Tie Display Controls

        /// <summary>
        /// Attached property with a null default and two-way default binding, so changes to the
        /// card model made through a binding flow back to the source.
        /// </summary>
        public static readonly BindableProperty ProductCardModelProperty = BindableProperty.CreateAttached("ProductCardModel", typeof(ProductCardModel), typeof(ProductCardView), null, BindingMode.TwoWay);

        public ProductCardModel ProductCardModel
        {
            get { return (ProductCardModel)GetValue(ProductCardModelProperty); }
            set { SetValue(ProductCardModelProperty, value); }
        }

        internal Grid ParentGrid { get; set; }
        internal int ColumnIndex { get; set; }

        public Action UpdateProductBoughtInfo { get; set;  }
        public Func<ProductCardModel> GetBoughtProduct { get; private set; }
        public Action<bool> SetCarouselViewBusyStatus { get; private set; }

        #endregion

        public ProductCardView()
        {
            InitializeComponent();
            store = Startup.ServiceProvider.GetService<IStoreService>();
            storage = Startup.ServiceProvider.GetService<IStorage>();
        }

        /// <summary>
        /// The parent uses this to wire in its callbacks; the parameterless constructor still runs
        /// first to load the XAML and resolve the store and storage services.
        /// </summary>
        public ProductCardView(ProductCardModel productCard, Grid parentGrid, int columnIndex, Action updateIsAnyProductBoughtFlagGlobal, Func<ProductCardModel> getBoughtProduct, Action<bool> setCarouselViewBusyStatus)
            : this()
        {
            ProductCardModel = productCard;
            ParentGrid = parentGrid;
            ColumnIndex = columnIndex;
            UpdateProductBoughtInfo = updateIsAnyProductBoughtFlagGlobal;
            GetBoughtProduct = getBoughtProduct;
            SetCarouselViewBusyStatus = setCarouselViewBusyStatus;
        }

        private async Task ExecuteThreadSafe(Func<Task> action)
        {
            // If the flag is already 1, another action is in flight and this tap is dropped
            // without feedback; the return is outside the try, so the finally does not run.
            if (System.Threading.Interlocked.CompareExchange(ref this.purchaseLocker, 1, 0) != 0)
            {
                return;
            }
            try
            {
                // A stop tooltip is shown and the action is skipped, but the finally still clears
                // the busy status and releases the flag.
                if (this.store.CheckBoughtPurchaseOnOtherPlatform())
                {
                    Tooltips.TooltipControl.CreatePurchaseStopTooltip().Show(this.ParentGrid, this.ColumnIndex);
                    return;
                }

                this.SetCarouselViewBusyStatus?.Invoke(true);
                await action?.Invoke();
            } 
            finally
            {
                this.SetCarouselViewBusyStatus?.Invoke(false);
                // Released after the busy status is cleared, so a new tap can start only once the
                // card is idle again.
                System.Threading.Interlocked.Exchange(ref this.purchaseLocker, 0);
            }
        }

        async void BuyProduct(object sender, EventArgs e)
        {
            await this.ExecuteThreadSafe(async () =>
            {
                using (Benchmark bench = new Benchmark(nameof(BuyProduct)))
                {
                    string newProductId = this.ProductCardModel?.ProductStore.ProductId;
                    AppData.RegisterSessionEvent("newProductId " + newProductId);

                    // The purchase is passed as a delegate so that ExecutePurchaseTransaction can
                    // first run its login, version and already-owned checks and only then call
                    // store.Purchase.
                    await ExecutePurchaseTransaction(async () => await this.store.Purchase(newProductId), nameof(this.BuyProduct));
                }
            });
        }

        private async Task ExecutePurchaseTransaction(Func<Task<PurchaseResult>> executePurchaseTransaction, [CallerMemberName] string callerName = null)
        {
            using (Benchmark bench = new Benchmark(nameof(ExecutePurchaseTransaction)))
            {
                // Default message, which stays as Issue_Title when an exception is caught because
                // the catch does not change it.
                string tooltipMessage = Resx.IssuesTextResources.Issue_Title;
                App.TraceCustomEvent(callerName + "_Clicked");

                // This return and the next one sit before the try, so neither refreshes the bought
                // info nor shows the result tooltip from the finally.
                if (!DeviceParameters.IsLoggedIn)
                {
                    Tooltips.TooltipControl.CreateAuthNeededInfo(true).Show(this.ParentGrid, this.ColumnIndex);
                    return;
                }

                // When this check returns false, the purchase stops here without a tooltip.
                if (!await AppData.CheckDordaliaStoreVersion())
                {
                    return;
                }

                try
                {
                    App.TraceCustomEvent(callerName + "_Clicked_" + this.ProductCardModel?.ProductStore?.ProductKey);
                    ProductStore productStore = this.ProductCardModel?.ProductStore;

                    // Checked before paying so that an owned product is restored rather than
                    // bought a second time.
                    CheckAlreadyBuyResult restoreResult = await this.store.CheckAlreadyBuy(productStore.ProductKey);
                    AppData.RegisterSessionEvent("wasPurchased: " + JsonConvert.SerializeObject(restoreResult));

                    //Restore purchase when product already purchased
                    if (restoreResult.Purchase?.State == PurchaseState.Purchased)
                    {
                        App.TraceCustomEvent(callerName + "_Restored");
                        App.TraceCustomEvent(callerName + "_Restored_" + this.ProductCardModel?.ProductStore?.ProductKey);
                        await this.store.Restore();
                        this.ProductCardModel.IsProductBought = true;
                        tooltipMessage = Resx.IssuesTextResources.Store_Already_Purchased;
                        // This return still runs the finally, which refreshes the bought info and
                        // shows the Already Purchased tooltip.
                        return;
                    }

                    //Normal execution when product was not purchased yet
                    PurchaseResult purchaseResult = await executePurchaseTransaction();

                    // AlreadyPurchased counts as owned, so that store reply leads to a restore and
                    // the Already Purchased message rather than a failure.
                    bool isProductPurchased =
                        purchaseResult.PurchaseStatus == PurchaseStatus.Success ||
                        purchaseResult.PurchaseStatus == PurchaseStatus.AlreadyPurchased;

                    AppData.RegisterSessionEvent($"PurchaseStatus: {purchaseResult?.PurchaseStatus}");
                    AppData.RegisterSessionEvent($"isProductPurchased: {isProductPurchased}");

                    // The status and IsSuccess must agree; for example, Success with IsSuccess
                    // false falls to the failure branch.
                    if (isProductPurchased && purchaseResult.IsSuccess)
                    {
                        RestoreResult recoverResult = await this.store.Restore();
                        AppData.RegisterSessionEvent("restoreResult: " + JsonConvert.SerializeObject(recoverResult));
                        this.ProductCardModel.IsProductBought = true;

                        if (purchaseResult.PurchaseStatus == PurchaseStatus.Success)
                        {
                            App.TraceCustomEvent(callerName + "_PaidSuccessful");
                            App.TraceCustomEvent(callerName + "_PaidSuccessful_" + this.ProductCardModel?.ProductStore?.ProductKey);
                            // A successful payment followed by a failed restore still marks the
                            // product bought, but shows the restore error message.
                            tooltipMessage = (recoverResult.IsSuccess) ? Resx.IssuesTextResources.Store_Success_Purchase : Resx.IssuesTextResources.Store_Restore_Error;
                        }
                        else
                        {
                            App.TraceCustomEvent(callerName + "_Restored");
                            App.TraceCustomEvent(callerName + "_Restored_" + this.ProductCardModel?.ProductStore?.ProductKey);
                            tooltipMessage = Resx.IssuesTextResources.Store_Already_Purchased;
                        }
                    }
                    else
                    {
                        App.TraceCustomEvent("PurchaseFailed");
                        App.TraceCustomEvent("PurchaseFailed_" + this.ProductCardModel?.ProductStore?.ProductKey);
                        tooltipMessage = Resx.IssuesTextResources.Issue_Title;
                    }
                }
                catch (Exception ex)
                {
                    (Application.Current as App).LogError(ex, "", true);
                }
                finally
                {
                    // Runs on every path that enters the try, including caught exceptions, so the
                    // parent re-evaluates which product is owned and the tooltip reports whatever
                    // tooltipMessage holds at that point.
                    this.UpdateProductBoughtInfo?.Invoke();

                    Tooltips.TooltipControl.CreateInfoTooltip(Resx.XAMLResources.Store_Dialog_Title, tooltipMessage).Show(this.ParentGrid, this.ColumnIndex);
                    AppData.RegisterSessionEvent($"IsAnyProductBought: {this.ProductCardModel.IsAnyProductBought} IsChangeSubscriptionEnabled: {this.ProductCardModel.IsChangeSubscriptionEnabled} IsProductBought: {this.ProductCardModel.IsProductBought}");
                }
            }
        }

        private async void CancelSubscription(object sender, EventArgs e)
        {
            try
            {
                await this.ExecuteThreadSafe(async () =>
                {
                    // Launcher opens the page outside the app, so the app cannot see the outcome;
                    // it sets IsRestorePurchasesRequired instead.
                    await Launcher.OpenAsync("http://support.google.com/googleplay?p=cancelsubsawf");
                    this.storage.IsRestorePurchasesRequired = true;
                });
            } 
            finally
            {
                // Runs even when the lock dropped the tap or the other-platform check stopped it.
                this.UpdateProductBoughtInfo?.Invoke();
            }
        }

        private async void ChangeSubscription(object sender, EventArgs e)
        {
            await this.ExecuteThreadSafe(async () =>
            {
                using (Benchmark bench = new Benchmark(nameof(ChangeSubscription)))
                {
                    string newProductId = this.ProductCardModel?.ProductStore.ProductId;
                    AppData.RegisterSessionEvent("newKey " + newProductId);

                    // The parent's callback supplies the card that is currently owned, and its
                    // ProductId is the subscription being replaced.
                    ProductCardModel oldProduct = this.GetBoughtProduct.Invoke();
                    string oldProductId = oldProduct.ProductStore.ProductId;
                    AppData.RegisterSessionEvent("oldKey " + oldProductId);

                    await ExecutePurchaseTransaction(async () =>
                    {
                        PurchaseResult result = await this.store.ChangeSubscription(newProductId, oldProductId);
                        // Only the old card is cleared here; ExecutePurchaseTransaction sets the
                        // new card's IsProductBought when the result counts as purchased.
                        if (result.IsSuccess)
                        {
                            oldProduct.IsProductBought = false;
                        }
                        return result;
                    }, nameof(this.ChangeSubscription));
                }
            });
        }
    }
}
