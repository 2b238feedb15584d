/*
 * Builds a dashboard overlay in two modes: syncing, with a wait message and a cancel control that
 * calls the app data's sync cancellation, and plain loading with only a message. Each factory runs
 * InitializeComponent before it touches any named element.
 */
using System;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FocusBox.Data;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingFrame : Frame
    {
        AppData AppData { get; set; }
        int tapCounter;

        public static LoadingFrame CreateSyncing(AppData appData)
        {
            var result = new LoadingFrame();
            result.InitializeComponent();
            result.WaitMessage.Text = AppResources.PleaseWait + "\r\n" + AppResources.Sync_InProgress;
            result.CancelMessage.Text = XAMLResources.CancelSync;
            result.CancelButton.IsVisible = true;
            result.CancelButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(appData.CancelSync) });
            result.AppData = appData;
            return result;
        }

        public static LoadingFrame CreateLoading()
        {
            var result = new LoadingFrame();
            result.InitializeComponent();
            result.WaitMessage.Text = AppResources.Loading;
            return result;
        }

        void OnUnfreezeViewTapped(object sender, EventArgs arg)
        {
            // The counter alternates between 1 and 0, so only every second tap reaches zero (taps
            // 2, 4, ...). In loading mode AppData stays null, so the tap does nothing.
            if ((tapCounter = (tapCounter + 1) % 2) == 0)
            {
                AppData?.ReopenAndroidApp();
            }
        }
    }
}
