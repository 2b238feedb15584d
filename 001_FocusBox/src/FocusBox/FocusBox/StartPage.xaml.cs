/*
 * Start page that builds its compiled XAML and reports its screen name only when an analytics
 * service is registered.
 */
using FocusBox.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        public StartPage()
        {
            InitializeComponent();

            DependencyService.Get<IFirebase>()?.SetScreenView(GetType().Name);
        }
    }
}
