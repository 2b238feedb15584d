using System;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InterruptedContext : StackLayout
    {
        public InterruptedContext()
        {
            InitializeComponent();
        }

        public AppData AppData => (Application.Current as App)?.AppData;
        public DashboardModel Dashboard => AppData.Dashboard;
        /// <summary>
        /// Starts at construction time, so the first refresh happens only once a minute has passed
        /// after the control is created.
        /// </summary>
        private DateTime ControlUpdateTime { get; set; } = AppData.Now;

        private async void OnDiscardInterrupted(object sender, EventArgs e)
        {
            await UpdateInterruptedContext();
            // Re-checked after the refresh, because the reloaded device data may have cleared the
            // unfinished context.
            if (Dashboard.NotCompletedContext == null)
            {
                return;
            }

            AppData.DeviceState.ResetProperties();
            TraceExternalContext(false, AppData.IsLastActiveDeviceNotCurrent);
            App.TraceCustomEvent("DiscardedContext");
            await AppData.PushRemoteTimerState();
        }

        private async Task UpdateInterruptedContext()
        {
            // Throttles the remote reload: 90 seconds since the last update reloads, 30 seconds
            // skips it.
            if (AppData.Now - ControlUpdateTime > TimeSpan.FromMinutes(1))
            {
                try
                {
                    // A failed load is logged and swallowed, and finally always unblocks the UI.
                    Dashboard.Page.BlockUI(BlockType.Syncing);
                    await AppData.LoadLastActiveDeviceData(false);
                }
                catch (Exception ex)
                {
                    (Application.Current as App)?.LogError(ex);
                }
                finally
                {
                    Dashboard.Page.UnblockUI(BlockType.Syncing);
                }
            }

            // Set even when no reload ran or the load failed, so the next reload waits another
            // full minute.
            ControlUpdateTime = AppData.Now;
        }

        private async void OnResumeInterrupted(object sender, EventArgs e)
        {
            await UpdateInterruptedContext();
            if (Dashboard.NotCompletedContext == null)
            {
                return;
            }

            var context = Dashboard.NotCompletedContext;
            // Cleared before the awaits below.
            Dashboard.NotCompletedContext = null;

            AppData.ResetOutdatedStatesIfEnoughTimePassed(context, AppData.DeviceState);

            DependencyService.Get<IUIHelper>().RequireNoTermination();
            DeviceParameters.TimerFlowExplained = true;
            // Loads today's items for this context only when none are attached yet.
            context.TodoItems ??= await AppData.GetTodoItems(AppData.Now.Date, contextId: context.Id);
            var timerPage = new TimerPage(context);
            await Application.Current.MainPage.Navigation.PushAsync(timerPage);
            // Carries the saved chunk start over so the timer continues from it.
            if (AppData.DeviceState.LastFocusChunkStart != null)
            {
                AppData.Timer.LastFocusedTimerStart = AppData.DeviceState.LastFocusChunkStart.Value;
            }

            await ResumeManager.Instance.AskUserToAddChunksCreatedDuringSleep(context, AppData.DeviceState, AppData.Settings);
            // Activated only after the sleep-chunk prompt has been answered.
            timerPage.Activate();
            TraceExternalContext(true, AppData.IsLastActiveDeviceNotCurrent);
            App.TraceCustomEvent("RecoveredContext");
        }

        internal static void TraceExternalContext(bool isResumedContext, bool isLastActiveDeviceNotCurrent)
        {
            // The device-specific event is sent only when the context came from another device.
            if (isLastActiveDeviceNotCurrent)
            {
                App.TraceCustomEvent(isResumedContext ? "ResumedContextFromOtherDevice" : "DiscardedContextFromOtherDevice");
            }            
        }
    }
}
