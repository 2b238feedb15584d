/*
 * Test helpers that move the app's clock by changing the static AppData.CurrentTimeOffset. After
 * each move they refresh the timer's scheduled notifications and its service notification. A
 * separate helper turns device-state auto sync on or off and saves the settings locally.
 */
using System;
using FocusBox.ViewModel;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using FocusBox.Data;
using FocusBox.Converters;
using Xamarin.Forms;

namespace FocusBox.TestsHelpers
{
    public static class AppDataUITestsExtensions
    {
        public static void EnableAutoSync(this AppData appData, bool isAutoSyncEnabled)
        {
            appData.Settings.IsSyncDeviceStateEnabled = isAutoSyncEnabled;
            appData.UpdateSettingsLocal(false);
        }

        public static void SetCurrentChunkPreTimeout(this AppData appData, int pretimeoutSeconds)
        {
            // With TimeLeft at 300 s and pretimeoutSeconds at 10, the offset is 290 s. The int
            // cast drops fractions, and a pretimeout larger than TimeLeft gives a negative offset.
            var offset = (int)(appData.Timer.TimeLeft - TimeSpan.FromSeconds(pretimeoutSeconds)).TotalSeconds;
            UpdateApplicationAndNotificationTime(appData, offset);
        }

        public static void IncreaseCurrentTimeOffset(this AppData appData, int addSeconds)
        {
            UpdateApplicationAndNotificationTime(appData, addSeconds);
        }

        private static void UpdateApplicationAndNotificationTime(AppData appData, int addSeconds)
        {
            var timer = appData.Timer;
            // The offset changes before this method returns. The rescheduling below runs on an
            // unawaited task, so it may finish later, and it does nothing while the timer is not
            // active.
            AppData.CurrentTimeOffset += TimeSpan.FromSeconds(addSeconds);
            Task.Run(() =>
            {
                if (timer.TimerState != Data.TimerState.NotActive)
                {
                    appData.ScheduleNotifications(timer.TimerState, timer.StartTime, timer.ChunkLength);
                    var timeLeft = timer.TimeLeft;
                    var notificationText = TimerStateToTextConverter.GetText(timer.TimerState);
                    var uiHelper = DependencyService.Get<IUIHelper>();
                    uiHelper.UpdateTimerServiceNotification(notificationText, timeLeft);
                }
            });
        }
    }
}
