/*
 * Shows the level 1 intro video in a Xamarin.Forms page, letting the user play, pause or skip it
 * while tracing analytics events. On appearing it either polls in the background until the shared
 * media player is prepared (Android and iOS) or pauses it at once, then enables the play button.
 * The play/stop command toggles the player according to the button label and starts a stopwatch on
 * the first play. Skip reads that stopwatch to pick which event to trace before popping the modal
 * page, and disappearing unsubscribes and stops the player.
 */
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.ViewModel;
using MediaManager;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Levels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntroVideoPage : ContentPage
    {
        public AppData AppData => (Application.Current as App)?.AppData;
        public DashboardModel Dashboard => (Application.Current as App)?.AppData.Dashboard;
        public SettingsModel Settings => (Application.Current as App)?.AppData.Settings;
        public string WelcomeTitle { get; private set; } = $"{Resx.AppResources.Level} 1. {Resx.AppResources.Level_SavingTime}";
        /// <summary>
        /// Raises the change notification only when the text really changes, so bindings refresh
        /// once per switch.
        /// </summary>
        public string PlayerButtonText { get { return playerButtonText; } private set { if (value == playerButtonText) return; playerButtonText = value; OnPropertyChanged(); } }
        public string PlayButtonText { get; private set; } = "PLAY";
        public string StopButtonText { get; private set; } = "STOP";
        /// <summary>
        /// Starts as the loading text, so the button keeps that label until the player is ready.
        /// </summary>
        public string playerButtonText = Resx.AppResources.Loading;

        public string SkipButtonText { get; private set; } = Resx.XAMLResources.SKIP;


        /// <summary>
        /// Started on the first play and never stopped or reset here, so Elapsed runs from the
        /// first play and includes paused time.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();

        public IntroVideoPage()
        {
            Title = Resx.AppResources.WelcomeProductivity_Title;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (DeviceParameters.IsPlatformAndroidOrIOS)
            {
                // Not awaited, so OnAppearing returns while the polling continues in the
                // background.
                WaitAndroidVideoForPauseOrStop();
            }
            else
            {
                CrossMediaManager.Current.Pause();
                PlayerButtonText = PlayButtonText;
                PlayButton.IsEnabled = true;
            }
            CrossMediaManager.Current.MediaPlayer.AfterPlaying += MediaPlayer_AfterPlaying;
            DependencyService.Get<IUIHelper>().VideoModeResize(true);
            App.TraceCustomEvent("Level1VideoAppear");
        }

        private async Task WaitAndroidVideoForPauseOrStop()
        {
            if (!DeviceParameters.IsPlatformAndroidOrIOS) return;
            await Task.Run(async () =>
            {
                await Task.Delay(1);
                // Polls every 500 ms with no timeout; if the player never becomes prepared, the
                // loop never ends.
                while (!CrossMediaManager.Current.IsPrepared())
                    await Task.Delay(500);
                // UI and player calls are posted to the main thread; the player is stopped when no
                // modal page is open and paused otherwise.
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (Navigation.ModalStack.Count == 0)
                        await CrossMediaManager.Current.Stop();
                    else
                        await CrossMediaManager.Current.Pause();
                    App.TraceCustomEvent("Level1VideoPrepeared");
                    PlayButton.IsEnabled = true;
                    PlayerButtonText = PlayButtonText;
                });
            });
        }

        private void MediaPlayer_AfterPlaying(object sender, MediaManager.Player.MediaPlayerEventArgs e)
        {
            App.TraceCustomEvent("Level1VideoFinished");
        }
        public Command PlayStopCommand
        {
            get => new Command(() => {
                // The play state is read from the label itself. Any label other than the play
                // text, including the loading text, takes the pause branch.
                if (PlayerButtonText.Equals(PlayButtonText))
                {
                    App.TraceCustomEvent("Level1VideoPlay");
                    CrossMediaManager.Current.Play();
                    if (!stopWatch.IsRunning)
                        stopWatch.Start();
                    PlayerButtonText = StopButtonText;
                }
                else
                {
                    PlayerButtonText = PlayButtonText;
                    CrossMediaManager.Current.Pause();
                }
            });
            private set { }
        }

        public Command SkipCommand
        {
            // Undoes the video-mode resize made in OnAppearing.
            get => new Command(async () => {
                DependencyService.Get<IUIHelper>().VideoModeResize(false);
                // If play was never pressed, "Level1Skipped" is traced. With 150 s since the first
                // play, "Level1Watched2m" is traced; with 60 s, nothing is traced.
                if (!stopWatch.IsRunning)
                    App.TraceCustomEvent("Level1Skipped");
                else if (stopWatch.Elapsed.TotalSeconds > 120)
                    App.TraceCustomEvent("Level1Watched2m");
                await Application.Current.MainPage.Navigation.PopModalAsync();
            });
            private set { }
        }


        private void StopPlayerOnMainThread()
        {
            Device.InvokeOnMainThreadAsync(async () => {
                // Stop is issued only when the player is prepared.
                if (CrossMediaManager.Current.IsPrepared())
                    await CrossMediaManager.Current.Stop();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so repeated appearances don't stack
            // handlers.
            CrossMediaManager.Current.MediaPlayer.AfterPlaying -= MediaPlayer_AfterPlaying;
            StopPlayerOnMainThread();
        }
    }
}
