/*
 * Shows a picker of supported languages, preselected from the app's current culture, and saves the
 * user's choice on demand. On save it marks the language as user-set, and only when the culture
 * name differs does it store the new culture, log from/to events and await an alert. It then pops
 * the page.
 */
using FocusBox.Dependencies;
using FocusBox.Controls.Tooltips;
using FocusBox.Data;
using FocusBox.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;

namespace FocusBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LanguagePage : ContentPage
	{
		CultureInfo appCultureInfo = DeviceParameters.AppCultureInfo;

		public LanguagePage()
		{
			InitializeComponent();

			LanguageNoteLabel.FormattedText = TooltipControl.GetSupportInfoLabel(XAMLResources.Language_Note);

			// Matches case-insensitively on the exact name or the parent name, so a "de-AT"
			// culture selects a supported "de" entry; with no match FindIndex gives -1, leaving
			// nothing selected.
			LanguagePicker.SelectedIndex = Settings.SupportedLanguages.FindIndex(c =>
				c.Name.ToLowerInvariant() == appCultureInfo.Name.ToLowerInvariant() ||
				c.Name.ToLowerInvariant() == appCultureInfo.Parent.Name.ToLowerInvariant()
			);

			DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
		}

		async void OnSaveSettings(object sender, EventArgs e)
		{
			// The previous culture is kept to detect a change and to name it in the "from" trace
			// event.
			CultureInfo currAppCultureInfo = appCultureInfo;
			// With no selection, the culture built from App.defaultCultureInfoName is used
			// instead.
			appCultureInfo = LanguagePicker.SelectedItem as CultureInfo ?? new CultureInfo(App.defaultCultureInfoName);

			// This is set even when the language did not change.
			DeviceParameters.LanguageSetByUser = true;

			// Check for change in culture info selection
			if (appCultureInfo.Name != currAppCultureInfo.Name)
			{
				DeviceParameters.AppCultureInfo = appCultureInfo;

				App.TraceCustomEvent($"LangChangedFrom_{currAppCultureInfo.TwoLetterISOLanguageName}");
				App.TraceCustomEvent($"LangChangedTo_{appCultureInfo.TwoLetterISOLanguageName}");

				await App.DisplayAppInfoAlert(AppResources.Language_Changed_Title, AppResources.Language_Changed_Note, AppResources.GotIt);
			}

			// The page closes only after any change alert has been dismissed.
			await Navigation.PopAsync();
		}
	}
}
