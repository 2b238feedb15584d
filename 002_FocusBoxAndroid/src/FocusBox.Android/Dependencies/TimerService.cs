/*
 * Android foreground service that keeps a notification up while the timer runs. Starting it posts
 * the notification under a fixed id and marks the service sticky. Binding hands out a LocalBinder,
 * through which callers reach the instance and replace that same notification with new text or a
 * countdown. A static property also exposes the live instance between OnCreate and OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using FocusBox.Droid.Helpers;

namespace FocusBox.Droid.Dependencies
{
    [Service(Exported =false)]
    public class TimerService : Service
    {
        /// <summary>
        /// The start call and every update use this id, so updates replace the foreground
        /// notification instead of adding new ones.
        /// </summary>
        public const int ServiceRunningNotificationId = 10000;
        public IBinder Binder { get; private set; }

        internal static TimerService TimerServiceInstance
        {
            get;
            private set;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Cleared again in OnDestroy, so a null value means no service is alive.
            TimerServiceInstance = this;
            Binder = new LocalBinder(this);
        }

        public override void OnDestroy()
        {
            Binder.Dispose();
            TimerServiceInstance = null;
            base.OnDestroy();
        }

        public override IBinder OnBind(Intent intent)
        {
            return Binder;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var notificationBuild =
                NotificationHelper.BuildNotification(
                    this,
                    Resx.OSDependedResources.Dordalia,
                    Resx.OSDependedResources.Dordalia);

            StartForeground(ServiceRunningNotificationId, notificationBuild.Build());

            base.OnStartCommand(intent, flags, startId);

            // Sticky asks Android to recreate the service after its process is killed.
            return StartCommandResult.Sticky;
        }

        public void UpdateNotification(string stateName, TimeSpan timeLeft)
        {
            var notificationBuild =
                NotificationHelper.BuildNotification(
                    this,
                    Resx.OSDependedResources.Dordalia,
                    stateName);

            // The countdown chronometer needs API level 24; older devices show only the state
            // text.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                notificationBuild.SetChronometerCountDown(true);
                notificationBuild.SetUsesChronometer(true);
                notificationBuild.SetShowWhen(true);
                // The chronometer counts down to this end time; with 25 minutes left, it is the
                // current time plus 1,500,000 ms.
                notificationBuild.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis() + (long)(timeLeft.TotalMilliseconds));
            }
            var notification = notificationBuild.Build();

            NotificationHelper.ReplaceNotification(ApplicationContext, notification, ServiceRunningNotificationId);
        }

        public void UpdateNotification(string notificationText)
        {
            var notification =
            NotificationHelper.BuildNotification(
                this,
                Resx.OSDependedResources.Dordalia,
                notificationText)
            .Build();

            NotificationHelper.ReplaceNotification(ApplicationContext, notification, ServiceRunningNotificationId);
        }

        public class LocalBinder : Binder
        {
            public TimerService TimerService { get; private set; }

            public LocalBinder(TimerService timerService)
            {
                this.TimerService = timerService;
            }
        }
    }
}
