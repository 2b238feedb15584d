/*
 * Purchase page view model that loads the store's products once and filters them by period. Init
 * fetches the products and the stored purchases, builds one card per product with its bought flag,
 * and announces the card lists. DataLoaded is then raised on the main thread, even when loading
 * failed. ProductsCards is recomputed on each read, so changing PeriodType also notifies it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Store;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// The products of the store, monthly or yearly
    /// </summary>
    public class PurchasePageModel : INotifyPropertyChanged
    {
        private PeriodType periodType;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler DataLoaded;

        public PurchasePageModel(PeriodType periodType)
        {
            this.periodType = periodType;
        }

        public PeriodType PeriodType
        {
            get => periodType;
            set
            {
                periodType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProductsCards));
            }
        }

        public IList<ProductCardModel> AllProductCardList { get; private set; }

        /// <summary>
        /// Only yearly cards are shown when the period is Year, and only the other cards for any
        /// other period.
        /// </summary>
        public IList<ProductCardModel> ProductsCards => AllProductCardList?.Where(x => IsYearly(x) == (PeriodType == PeriodType.Year)).ToList();

        public IList<string> ProductsTitleMonthly => AllProductCardList?.Where(x => !IsYearly(x)).Select(x => x.ProductInfo.Header).ToList();

        public IList<string> ProductsTitleYearly => AllProductCardList?.Where(IsYearly).Select(x => x.ProductInfo.Header).ToList();

        /// <summary>
        /// Loads the products of the store; DataLoaded is raised when they are there
        /// </summary>
        public async void Init()
        {
            try
            {
                // Any exception from the store or storage is logged and swallowed. As an async
                // void method, Init gives its caller nothing to await.
                var result = await Startup.ServiceProvider.GetService<IStoreService>().GetProducts();
                var purchases = Startup.ServiceProvider.GetService<IStorage>().Purchases;
                // A missing product list becomes empty. A card counts as bought only when a stored
                // purchase has the same key and the Purchased state, and missing purchases mean
                // nothing is bought.
                AllProductCardList = (result.Products ?? new List<ProductStore>())
                    .Select(p => new ProductCardModel(p, purchases?.Any(x => x.ProductKey == p.ProductKey && x.State == PurchaseState.Purchased) == true))
                    .ToList();
                OnPropertyChanged(nameof(ProductsCards));
                OnPropertyChanged(nameof(AllProductCardList));
                OnPropertyChanged(nameof(ProductsTitleMonthly));
                OnPropertyChanged(nameof(ProductsTitleYearly));
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex);
            }
            Device.BeginInvokeOnMainThread(() => DataLoaded?.Invoke(this, EventArgs.Empty));
        }

        private static bool IsYearly(ProductCardModel card)
        {
            // A product counts as yearly when its key ends with "Yearly", compared
            // case-sensitively; a null key counts as monthly.
            return card.ProductStore.ProductKey?.EndsWith("Yearly") == true;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
