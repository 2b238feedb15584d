/*
 * Schedules local notifications as exact Android alarms that fire a broadcast to
 * ScheduledNotificatorReceiver, carrying the title, message, sound and type as intent extras. Each
 * alarm is tracked in two static dictionaries keyed by the same request id: one holds the
 * PendingIntent for cancelling, the other its notification type, so alarms can be cancelled all at
 * once or by type. Init must be called with the main activity before any other member, because
 * every method uses the stored activity or alarm service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using FocusBox.Dependencies;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FocusBox.Droid.Dependencies
{
    public class Notificator : INotificator
    {
        private static MainActivity _mainActivity;
        private static AlarmManager alarmManager;
        private static readonly Dictionary<int, PendingIntent> _scheduledNotifications = new Dictionary<int, PendingIntent>();
        private static readonly Dictionary<int, NotificationType> _pendingIntentIdTypeMapping = new Dictionary<int, NotificationType>();

        public static void Init(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
            alarmManager = (AlarmManager)_mainActivity.GetSystemService(Context.AlarmService);
        }

        public void Schedule(string title, string message, System.TimeSpan delay, bool isSoundEnabled,
            string soundFileName, NotificationType notificationType)
        {
            // Warning notifications are never scheduled; the call returns without doing anything.
            if (notificationType == NotificationType.Warning) return;
            Intent notificationIntent = new Intent(_mainActivity, typeof(ScheduledNotificatorReceiver));

            notificationIntent.PutExtra("title", title);
            notificationIntent.PutExtra("message", message);
            notificationIntent.PutExtra("sound", soundFileName);
            notificationIntent.PutExtra("soundenabled", isSoundEnabled);
            notificationIntent.PutExtra("id", (int)notificationType);
            notificationIntent.SetFlags(ActivityFlags.NewTask);

            // The request id comes from the current time of day, so each call normally gets its
            // own PendingIntent; if the same id came up twice, Add would throw.
            int pendingIntentId = System.DateTime.Now.TimeOfDay.Ticks.GetHashCode();

            PendingIntent pendingIntent = PendingIntent.GetBroadcast(_mainActivity, pendingIntentId, notificationIntent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            _scheduledNotifications.Add(pendingIntentId, pendingIntent);
            _pendingIntentIdTypeMapping.Add(pendingIntentId, notificationType);

            // The trigger time is on the elapsed-realtime clock plus the delay: at 1,000,000 ms
            // since boot with a 90 s delay it fires at 1,090,000 ms, waking the device even in
            // idle mode.
            alarmManager.SetExactAndAllowWhileIdle(AlarmType.ElapsedRealtimeWakeup, (long)(SystemClock.ElapsedRealtime() + delay.TotalMilliseconds), pendingIntent);
        }

        public void CancelAllScheduled()
        {
            KeyValuePair<int, PendingIntent> scheduledNotification = _scheduledNotifications.FirstOrDefault();

            // On an empty dictionary FirstOrDefault yields a pair with a null PendingIntent, which
            // ends the loop.
            while (scheduledNotification.Value is not null)
            {
                alarmManager.Cancel(scheduledNotification.Value);
                _scheduledNotifications.Remove(scheduledNotification.Key);

                scheduledNotification = _scheduledNotifications.FirstOrDefault();
            }

            _pendingIntentIdTypeMapping.Clear();
        }

        public void ClearHistory()
        {
            NotificationManager notificationManager = (NotificationManager)_mainActivity.GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
            notificationManager.Dispose();
        }

        public void CancelScheduledNotification(NotificationType notificationType)
        {
            // ToList takes a snapshot, so entries can be removed from both dictionaries while
            // looping.
            var scheduleIds = _pendingIntentIdTypeMapping.Where(x=>x.Value == notificationType).ToList();
            foreach (var scheduleId in scheduleIds)
            {
                alarmManager.Cancel(_scheduledNotifications.GetValueOrDefault(scheduleId.Key));
                _scheduledNotifications.Remove(scheduleId.Key);
                _pendingIntentIdTypeMapping.Remove(scheduleId.Key);
            }
            scheduleIds.Clear();
        }
    }
}
