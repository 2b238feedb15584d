/*
 * View model of one store product card: the store product, its resource info looked up by product
 * key, and two purchase flags. The flags are plain properties that raise nothing when set. After
 * changing them, InvokeOnPropertyChangedForPurchaseFlags must be called to refresh all three
 * bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FocusBox.Dependencies;
using FocusBox.Store;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// A product of the store as shown on its card
    /// </summary>
    public class ProductCardModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ProductCardModel(ProductStore productStore, bool isProductBought)
        {
            ProductStore = productStore;
            ProductInfo = BasePurchaseManager.GetProductResourceInfo(productStore.ProductKey);
            IsProductBought = isProductBought;
        }

        public ProductStore ProductStore { get; }

        public ProductResourceInfo ProductInfo { get; }

        public bool IsProductBought { get; set; }

        public bool IsAnyProductBought { get; set; }

        /// <summary>
        /// True when some product is bought but not this one, so the card offers changing the
        /// subscription instead of buying.
        /// </summary>
        public bool IsChangeSubscriptionEnabled => IsAnyProductBought && !IsProductBought;

        public void InvokeOnPropertyChangedForPurchaseFlags()
        {
            OnPropertyChanged(nameof(IsProductBought));
            OnPropertyChanged(nameof(IsAnyProductBought));
            OnPropertyChanged(nameof(IsChangeSubscriptionEnabled));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
