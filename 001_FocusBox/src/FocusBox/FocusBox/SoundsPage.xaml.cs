/*
 * Sound settings page that exposes the shared settings model as Settings for its XAML, sets a
 * localized title, builds the compiled layout and reports its screen name to analytics.
 */
using FocusBox.Resx;
using FocusBox.ViewModel;
using FocusBox.Dependencies;

using FocusBox.Extensions;
using FocusBox.Logic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SoundsPage : BasePageWithUIBlocker
	{
		public SettingsModel Settings { get; }

		public SoundsPage(AppData appData)
		{
			Settings = appData.Settings;

			Title = AppResources.Sound_Title;

			InitializeComponent();

			DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
		}
	}
}
