/*
 * Stack layout holding one feature's name and availability flag, both fixed by the constructor
 * because their setters are private.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Purchase
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeatureItem : StackLayout
    {
        public string FeatureName { get; private set; }

        public bool IsAvailable { get; private set; }

        public FeatureItem(string featureName, bool isAvailable)
        {
            this.FeatureName = featureName;
            this.IsAvailable = isAvailable;

            // Both values are already set when the XAML-defined content is loaded.
            this.InitializeComponent();
        }
    }
}
