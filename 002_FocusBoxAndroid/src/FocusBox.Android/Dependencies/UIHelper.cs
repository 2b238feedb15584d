/*
 * Supplies the Android versions of UI and system services used by the shared code: opening the
 * store review page, keeping a TimerService running and updating its notification, and checking or
 * requesting battery-optimization and exact-alarm permissions. Calls act on whichever activity
 * Xamarin.Essentials reports as current. The static service connection is created by
 * RequireNoTermination, then bound and used by UpdateTimerServiceNotification.
 * StopRequireNoTermination unbinds and discards it before stopping the service. Overlay and video
 * features are reported unavailable or do nothing here.
 */
using FocusBox.Dependencies;
using FocusBox.Resx;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Xamarin.Forms;
using Xamarin.Essentials;
using Android.OS;

namespace FocusBox.Droid.Dependencies
{
    public class UIHelper : IUIHelper
    {
        static TimerServiceConnection _serviceConnection = null;

        /// <summary>
        /// Evaluated on each access, so it follows whichever activity is current at the time.
        /// </summary>
        static Android.App.Activity _context => Platform.CurrentActivity;

        public bool IsFeedbackAvailable => true;

        public void LaunchFeedback()
        {
            OpenStoreReviewPage("example.boxbybox");
        }

        public Task<bool> OpenRatePage()
        {
            return Task.FromResult(OpenStoreReviewPage("example.boxbybox"));
        }

        private Intent GetRateIntent(string url)
        {
            Intent rateIntent = new Intent(Intent.ActionView, Uri.Parse(url));
            rateIntent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask);

            // NewDocument exists from Lollipop on; older versions use the obsolete
            // ClearWhenTaskReset flag in its place.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                rateIntent.AddFlags(ActivityFlags.NewDocument);
            }
            else
            {
#pragma warning disable CS0618 // Type or member is obsolete
                rateIntent.AddFlags(ActivityFlags.ClearWhenTaskReset);
#pragma warning restore CS0618 // Type or member is obsolete
            }
            rateIntent.AddFlags(ActivityFlags.ClearTop);
            rateIntent.AddFlags(ActivityFlags.NewTask);

            return rateIntent;
        }

        private bool OpenStoreReviewPage(string appId)
        {
            // The market scheme is tried first; if that launch throws, the https store page below
            // is tried. False is returned only when both launches throw.
            string url = "market://details?id=" + appId;

            try
            {
                Intent rateIntent = GetRateIntent(url);
                _context.StartActivity(rateIntent);

                return true;
            }
            catch (System.Exception ex)
            {
                (global::Xamarin.Forms.Application.Current as App).LogError(ex, "Unable to launch app store: ");
            }

            url = "https://play.google.com/store/apps/details?id=" + appId;

            try
            {
                Intent rateIntent = GetRateIntent(url);
                _context.StartActivity(rateIntent);

                return true;
            }
            catch (System.Exception ex)
            {
                (global::Xamarin.Forms.Application.Current as App).LogError(ex, "Unable to launch app store: ");
            }
            return false;
        }

        /// <summary>
        /// Overlay mode is not offered, so both overlay methods throw NotSupportedException;
        /// callers need to check this flag first to avoid that.
        /// </summary>
        public bool IsOverlayAvailable => false;

        public Task<bool> EnterOverlayMode(double width, double height)
        {
            throw new System.NotSupportedException();
        }

        public Task<bool> EnterStandardMode()
        {
            throw new System.NotSupportedException();
        }

        public void RequireNoTermination()
        {
            // The service is started only when no instance exists; from Android O (API 26) on, it
            // is started as a foreground service.
            if (TimerService.TimerServiceInstance == null)
            {
                Intent service = new Intent(_context, typeof(TimerService));

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    _context.StartForegroundService(service);
                }
                else
                {
                    _context.StartService(service);
                }

            }

            // The connection is only created here, not bound; binding happens in
            // UpdateTimerServiceNotification.
            if (_serviceConnection == null)
            {
                _serviceConnection = new TimerServiceConnection();
            }

        }

        public void DisableBatteryOptimizations()
        {
            TryRequestPermission(IsIgnoreBatteryOptimizationsEnabled, "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
        }

        public void StopRequireNoTermination()
        {
            Intent service = new Intent(_context, typeof(TimerService));

            // Unbinding is skipped unless the connection reports it is connected; the service is
            // stopped either way.
            if (_serviceConnection != null && _serviceConnection.IsConnected)
            {
                _context.ApplicationContext.UnbindService(_serviceConnection);
                _serviceConnection.Dispose();
                _serviceConnection = null;
            }
            _context.StopService(service);
        }

        public void SetAccentColor(byte r, byte g, byte b)
        {
        }

        public string GetFeedbackInstructions()
        {
            string shopName = "Google Play Store";
            return string.Format(OSDependedResources.Instruction_FeedBack, shopName);
        }

        public void UpdateTimerServiceNotification(string notificationText, System.TimeSpan? timeLeft = null)
        {
            // Creates the service and connection first if either is missing; if the connection is
            // still null afterwards, the update is logged and dropped.
            if (TimerService.TimerServiceInstance == null || _serviceConnection == null)
                RequireNoTermination();
            
            if (_serviceConnection == null)
            {
                var ex = new System.NullReferenceException("TimerService connection is null. Can't update notification");
                (global::Xamarin.Forms.Application.Current as App)?.LogError(ex, "ERROR:");
                return;
            }

            Intent i = new Intent(_context, typeof(TimerService));
            // The service is bound on every update, with Bind.Important, before the notification
            // is changed through the connection.
            _context.ApplicationContext.BindService(i, _serviceConnection, Bind.Important);

            // Without a remaining time, only the text is passed, using the text-only overload.
            if (timeLeft == null)
            {
                _serviceConnection.UpdateNotification(notificationText);
                return;
            }

            _serviceConnection.UpdateNotification(notificationText, timeLeft.Value);
        }

        /// <summary>
        /// Fire-and-forget: collapses the app, waits 100 ms, then brings the main activity back;
        /// callers cannot await it.
        /// </summary>
        public async void ReopenApp()
        {
            ScheduledNotificatorReceiver.CollapseApplication();
            await Task.Delay(100);
            ScheduledNotificatorReceiver.OpenMainActivity();
        }

        public bool IsIgnoreBatteryOptimizationsEnabled()
        {
            string packageName = _context.PackageName;
            PowerManager powerManager = Android.App.Application.Context.GetSystemService(Context.PowerService) as PowerManager;

            return powerManager.IsIgnoringBatteryOptimizations(packageName);
        }

        public bool IsAlarmPermissionEnabled()
        {
            Android.App.AlarmManager alarmManager = Android.App.Application.Context.GetSystemService(Context.AlarmService) as Android.App.AlarmManager;
            // Exact alarms need no special permission below Android 12 (API 31, the S code), so
            // true is returned there, and also when the alarm service is unavailable.
            if(Build.VERSION.SdkInt < BuildVersionCodes.S)
            {
                return true;
            }
            if(alarmManager is null)
            {
                return true;
            }
            return alarmManager.CanScheduleExactAlarms();
        }

        public void VideoModeResize(bool enabled)
        {
        }

        public int GetAPIVersion()
        {
            return (int)Build.VERSION.SdkInt;
        }

        public void EnableAlarmPermission()
        {
            TryRequestPermission(IsAlarmPermissionEnabled, "android.settings.REQUEST_SCHEDULE_EXACT_ALARM");
        }

        private void TryRequestPermission(System.Func<bool> isPermissionEnabled, string permissionActionName)
        {
            // A null check function counts as not granted: ?.Invoke() gives null, which is not
            // true, so the settings screen opens.
            if (isPermissionEnabled?.Invoke() != true)
            {
                string packageName = _context.PackageName;
                Intent intent = new Intent();
                intent.SetAction(permissionActionName);
                intent.SetData(Uri.Parse("package:" + packageName));

                _context.StartActivity(intent);
            }
        }
    }
}
