/*
 * Lists a product's features as FeatureItem rows, rebuilt each time ProductResourceInfo changes.
 * The product's feature names come first, marked true, followed by its locked features under their
 * display names, marked false. The list keeps no other state; each change replaces all of its
 * rows.
 */
using FocusBox.Dependencies;
using FocusBox.Store;
using Xamarin.Forms;

namespace FocusBox.Controls.Purchase
{
    public class ProductsFeaturesList : StackLayout
    {
        public static readonly BindableProperty ProductResourceInfoProperty =
            BindableProperty.Create(nameof(ProductResourceInfo), typeof(ProductResourceInfo),
            typeof(ProductsFeaturesList), propertyChanged: OnProductResourceInfoChanged);

        public ProductResourceInfo ProductResourceInfo
        {
            get { return (ProductResourceInfo)GetValue(ProductResourceInfoProperty); }
            set { SetValue(ProductResourceInfoProperty, value); }
        }

        static void OnProductResourceInfoChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (ProductsFeaturesList)bindable;
            var info = (ProductResourceInfo)newValue;
            // Old rows are cleared before the null check, so setting null leaves the list empty
            // instead of showing the previous product.
            list.Children.Clear();
            if (info == null)
            {
                return;
            }

            foreach (var featureName in info.FeatureNames)
            {
                list.Children.Add(new FeatureItem(featureName, true));
            }

            foreach (var feature in info.LockedFeatures)
            {
                // Locked features are turned into display names through BaseFeatureManager before
                // they are shown.
                list.Children.Add(new FeatureItem(BaseFeatureManager.GetFeatureName(feature), false));
            }
        }
    }
}
