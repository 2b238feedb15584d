/*
 * Handles scheduled broadcasts. It first checks that the intent targets this app's package and
 * that a usable context exists. It then reads the id, title and message extras and either posts a
 * reminder notification or brings the main activity forward. Next it vibrates for one second,
 * plays the requested sound through the globally registered sound player unless sound is turned
 * off, and wakes the screen for every type except reminders. The vibration, sound and wake-up
 * steps each catch and log their own failures, so one failing does not stop the next.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;

using FocusBox.Dependencies;
using FocusBox.Droid.Helpers;
using FocusBox.ViewModel;

using System;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;

using Application = Xamarin.Forms.Application;

namespace FocusBox.Droid.Dependencies
{
	/// <summary>
	/// Not exported, so other apps cannot send broadcasts to this receiver.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Label = "Toasts Broadcast Receiver", Exported = false)]
	public class ScheduledNotificatorReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			string package = "quavanex.boxbybox";
			// A null intent or component gives null here, which fails the comparison below, so
			// such broadcasts are logged and dropped.
			string calledPackage = intent?.Component?.PackageName;
			if (!package.Equals(calledPackage, StringComparison.InvariantCultureIgnoreCase))
			{
				var ex = new Exception("Investigation. ScheduledNotificatorReceiver. Invalided component or package name: " + calledPackage);
				(Application.Current as App).LogError(ex);
				return;
			}

			// When the system passes no context, the current activity is used instead; the second
			// check below stops if that is also null.
			if (CheckNullAndTrace(context, nameof(context)))
			{
#pragma warning disable CS0618 // Type or member is obsolete
				context = Platform.CurrentActivity;
#pragma warning restore CS0618 // Type or member is obsolete
			}

			if (CheckNullAndTrace(context, "CrossCurrentActivity"))
			{
				var ex = new Exception("Investigation. ScheduledNotificatorReceiver. CrossCurrentActivity is null");
				(Application.Current as App).LogError(ex);
				return;
			}

			// A missing id extra gives -1, which matches no case and falls to the default branch.
			int id = intent.GetIntExtra("id", -1);
			string title = intent.GetStringExtra("title");
			string message = intent.GetStringExtra("message");


			switch (id)
			{
				// Only reminders post a notification, and the id doubles as the notification id,
				// so a newer reminder replaces the one already shown.
				case (int)NotificationType.ContextReminder:
					{
						Notification.Builder builder = NotificationHelper.BuildNotification(context, title, message, (NotificationType)id);
						Notification notification = builder.Build();
						NotificationHelper.ShowNotification(notification, id);
						break;
					}
				case (int)NotificationType.TimerState:
					{
						OpenMainActivity();
						break;
					}
				case (int)NotificationType.ScheduledContextStart:
					{
						OpenMainActivity();
						break;
					}
				default:
					{
						OpenMainActivity();
						break;
					}
			}


			// drag user
			try
			{
				// Vibrates for 1000 ms: API 26 and later need a VibrationEffect, while older
				// versions use the plain millisecond overload.
				Vibrator vibrator = (Vibrator)context.GetSystemService(Context.VibratorService);
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					vibrator.Vibrate(VibrationEffect.CreateOneShot(1000, VibrationEffect.DefaultAmplitude));
				}
				else
				{
#pragma warning disable CS0618 // Type or member is obsolete
					vibrator.Vibrate(1000);
#pragma warning restore CS0618 // Type or member is obsolete
				}
			}
			catch (Exception exception)
			{
				var ex = new Exception("Investigation. ScheduledNotificatorReceiver. Vibration issue.", exception);
				(Application.Current as App).LogError(ex);
			}

			// Sound plays unless the extra is explicitly false; a missing extra counts as enabled.
			bool soundEnabled = intent.GetBooleanExtra("soundenabled", true);
			if (soundEnabled)
				try
				{
					string soundparam = intent.GetStringExtra("sound");
					if (!CheckNullAndTrace(DependencyService.Get<IPlatformSoundPlayer>(DependencyFetchTarget.GlobalInstance), nameof(IPlatformSoundPlayer)))
					{
						DependencyService.Get<IPlatformSoundPlayer>(DependencyFetchTarget.GlobalInstance).PlaySound(soundparam);
					}
				}
				catch (Exception exception)
				{
					var ex = new Exception("Investigation. ScheduledNotificatorReceiver. Sound dependency issue.", exception);
					(Application.Current as App).LogError(ex);
				}


			// Reminders skip the wake-up; every other id, including -1, wakes the screen.
			bool disableWakeUp = id == (int)NotificationType.ContextReminder;
			if (disableWakeUp == false)
				try
				{
					// wake up phone
#pragma warning disable CS0618 // Type or member is obsolete
					PowerManager pm = (PowerManager)context.GetSystemService(Context.PowerService);
					var wakeLock = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, "TAG");
#pragma warning restore CS0618 // Type or member is obsolete
					// The 5000 ms timeout lets the wake lock release itself without a matching
					// Release call.
					wakeLock.Acquire(5000);
				}
				catch (Exception exception)
				{
					var ex = new Exception("Investigation. ScheduledNotificatorReceiver. Wakeup issue.", exception);
					(Application.Current as App).LogError(ex);
				}
		}

		/// <summary>
		/// Returns true when obj is null, after logging an ArgumentNullException and a session
		/// event tagged with the caller's member, file and line. Failures while logging are
		/// swallowed, so the check itself never throws.
		/// </summary>
		static bool CheckNullAndTrace(object obj, string objectName, [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null, [CallerLineNumber] int callerLineNumber = 0)
		{
			if (obj == null)
			{
				var nullObjMessage = $"Investigation. ScheduledNotificatorReceiver. {callerMemberName}, {callerFilePath}, {callerLineNumber}, {objectName} is null.";
				var ex = new ArgumentNullException(nullObjMessage);
				try
				{
					(Application.Current as App).LogError(ex);
					AppData.RegisterSessionEvent("Null object detected", "Object name " + objectName, callerMemberName, callerFilePath, callerLineNumber);
				}
				catch
				{ }
			}

			return obj == null;
		}

		internal static void OpenMainActivity()
		{
			try
			{
				// The current activity is both the intent's context and the one that starts it, so
				// nothing opens when there is none.
				if (CheckNullAndTrace(Platform.CurrentActivity, "CrossCurrentActivity"))
					return;
				Intent _intent = new Intent(Platform.CurrentActivity, typeof(MainActivity));
				_intent.SetFlags(ActivityFlags.FromBackground);
				_intent.AddCategory(Intent.CategoryLauncher);
				Platform.CurrentActivity.StartActivity(_intent);
			}
			catch (Exception exception)
			{
				var ex = new Exception("Investigation. ScheduledNotificatorReceiver. OpenMainActivity issue.", exception);
				(Application.Current as App).LogError(ex);
			}
		}

		/// <summary>
		/// Sends the user to the home screen by starting the system home intent from the current
		/// activity.
		/// </summary>
		internal static void CollapseApplication()
		{
			var _intent = new Intent(Intent.ActionMain);
			_intent.AddCategory(Intent.CategoryHome);
			Platform.CurrentActivity.StartActivity(_intent);
		}
	}
}
