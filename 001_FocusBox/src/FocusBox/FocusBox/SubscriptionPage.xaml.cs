/*
 * Lets a signed-in user start a trial, which stamps the current time into the shared settings and
 * saves them behind a syncing blocker; resetting clears that stamp and saves again.
 */
using FocusBox.Controls.Tooltips;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPage : BasePageWithUIBlocker
    {
        public SettingsModel Settings { get; private set; }

        public SubscriptionPage(AppData appData)
        {
            Settings = appData.Settings;

            InitializeComponent();

            DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
        }

        private async void OnTrialStart(object sender, EventArgs eventArgs)
        {
            if (!DeviceParameters.IsLoggedIn)
            {
                // Signed-out users only see a sign-in tooltip over the main grid; no date is
                // written.
                TooltipControl.CreateAuthNeededInfo(true).Show(MainGrid);
                return;
            }

            // A trial already started keeps its first date, so repeat taps do nothing.
            if (AppData.Settings.TrialStartDate.HasValue)
                return;

            AppData.Settings.TrialStartDate = AppData.Now;
            await SaveSettings(BlockType.Syncing);

            App.TraceCustomEvent("TrialStarted");
        }

        private async void OnTrialReset(object sender, EventArgs e)
        {
            // Clearing the date lets OnTrialStart record a new one.
            AppData.Settings.TrialStartDate = null;
            await SaveSettings(BlockType.Syncing);
        }
    }
}
