/*
 * Settings page that binds its XAML to the shared settings model and, on save, rebuilds the timer
 * model and first level entry from the edited settings before the base save runs. The timer-flow
 * switch can only stay on when the pomodoro timer feature is active; otherwise the handler turns
 * it back off and shows a tooltip.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Currencies = FocusBox.Resx.Currencies;
using FocusBox.ViewModel;
using FocusBox.Extensions;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.Helpers;
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.Services.ZbbService;
using FocusBox.Controls.Tooltips;

namespace FocusBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : BasePageWithUIBlocker
	{
		public SettingsModel Settings { get; }
		private readonly IFeatureManager featureManager;
		/// <summary>
		/// Starts true only when the saved settings have the timer flow on, so the first forced
		/// switch-off shows no tooltip; after any forced switch-off it stays false.
		/// </summary>
		private bool _isFirstHandleSwitch;

		public SettingsPage(AppData appData)
		{
			featureManager = DependencyService.Get<IFeatureManager>();

			Settings = appData.Settings;
			_isFirstHandleSwitch = !Settings.IsNoPomodoroFlow;

			Title = AppResources.Settings_Title;

			InitializeComponent();

			DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);

			if (DeviceParameters.IsDebugMode)
			{
				DebugMode();
			}
		}

		protected override void OnSaveSettings(object sender, EventArgs e)
		{
			AppData.SetTimerModelFromSettings(true);
			Level.UpdateFirstElementOfLevelCollection();

			base.OnSaveSettings(sender, e);
		}

		private void DebugMode()
		{
			// Debug builds add two small labels with reflected public property counts, findable by
			// their AutomationId.
			var modelPropertiesCount = typeof(SettingsModel).GetProperties().Length;
			var settingsPropertiesCount = typeof(Data.Settings).GetProperties().Length;

			SettingsStack.Children.Add(new Label()
			{
				Text = "Count of SettingsModel properties: " + modelPropertiesCount,
				AutomationId = "CountOfSettingModelProperties",
				FontSize = 8
			});

			SettingsStack.Children.Add(new Label()
			{
				Text = "Count of Settings properties: " + settingsPropertiesCount,
				AutomationId = "CountOfSettingsProperties",
				FontSize = 8
			});
		}

		void OnTimerFlowSwitcher(object sender, ToggledEventArgs e)
		{
			var isPLaid = featureManager.FeatureIsActive(Feature.PomodoroTimer);

			// Without the feature, turning the switch on shows the tooltip (except the first
			// time), then setting IsToggled to false raises Toggled again, and that second pass
			// hides TimeSettings.
			if (!isPLaid && TimerFlowSwitcher.IsToggled)
			{
				if (!_isFirstHandleSwitch)
				{
					var tooltip = TooltipControl.CreateFeatureUnavailableTooltip(Feature.PomodoroTimer, TooltipType.PaidFeatureUnavailable);
					tooltip.Show(MainGrid);
				}
				_isFirstHandleSwitch = false;

				TimerFlowSwitcher.IsToggled = false;
			}

			// Time settings are shown only while the switch is on.
			TimeSettings.IsVisible = TimerFlowSwitcher.IsToggled;
		}
	}
}
