/*
 * Builds and posts the app's local notifications. BuildNotification returns a builder preset with
 * title, text, icon, accent color and a tap intent. On Android 8 and later it also attaches one of
 * three channels chosen by notification type. Each channel is created lazily through
 * CreateChannel, which records created ids in a static dictionary so registration happens once per
 * process. ShowNotification and ReplaceNotification post a built notification under a
 * caller-chosen id, so reusing an id overwrites the earlier notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;

using FocusBox.Data;
using Context = Android.Content.Context;
using FocusBox.Dependencies;

using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace FocusBox.Droid.Helpers
{
	static class NotificationHelper
	{
		internal static readonly string timerServiceChannelId = "Dordalia.TimerService.ChannelId";
		internal static readonly string infoChannelId = "Dordalia.Info.ChannelId";
		internal static readonly string pushChannelId = "Dordalia.Push.Info.ChannelId";

		/// <summary>
		/// Maps each known channel id to whether it has been registered yet; ids not listed here
		/// are never created.
		/// </summary>
		static Dictionary<string, bool> notificationChannelIds = new Dictionary<string, bool>
		{
			{ timerServiceChannelId, false },
			{ infoChannelId, false },
			{ pushChannelId, false },
		};

		internal static void ShowNotification(Notification notification, int notificationId)
		{
			var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
			notificationManager.Notify(notificationId, notification);
		}

		internal static Notification.Builder BuildNotification(Context context, string title, string message, NotificationType notificationType = NotificationType.ZeroTime)
		{
			// Pass on the tap to our app by creating a new Intent
			var intent = new Intent("android.intent.action.CLICK"); 
			// Tapping starts whatever activity handles this click action, launched as a new task
			// because the context may be a service or receiver rather than an activity.
			intent.AddFlags(ActivityFlags.NewTask);
			PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			// Check whether current notification should be a sticky one
			bool enableOnGoing = notificationType == NotificationType.IsOngoing;

			// Create the notification
			var builder = new Notification.Builder(context)
				.SetContentTitle(title)
				.SetContentText(message)
				.SetSmallIcon(Resource.Drawable.pogonja)
				.SetContentIntent(pendingIntent)
				.SetVisibility(NotificationVisibility.Public)
				.SetOngoing(enableOnGoing)
				.SetAutoCancel(true) // Dismiss the notification from the notification area when the user clicks on it
				.SetColor(Colors.FocusColorAlt.ToAndroid().ToArgb());

			// Channels exist only from Android 8 (API 26); older versions ignore them and rely on
			// the priority set below.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				string currentChannelId;
				switch (notificationType)
				{
					// ZeroTime, the default type, goes to the timer channel with lights off, while
					// for example a ContextReminder falls to the info channel with lights on.
					case NotificationType.ZeroTime:
						{
							currentChannelId = timerServiceChannelId;
						}
						break;
					case NotificationType.PushImportant:
						{
							currentChannelId = pushChannelId;
						}
						break;
					default:
						{
							currentChannelId = infoChannelId;
						}
						break;
				}

				bool lightOn = notificationType != NotificationType.ZeroTime;
				var channelId = CreateChannel(currentChannelId, lightOn);
				// CreateChannel returns null for unknown ids, which leaves the builder without a
				// channel.
				if (!string.IsNullOrEmpty(channelId))
				{
					builder.SetChannelId(channelId);
				}

			}

			// Ongoing and push notifications get maximum priority, which is what counts before
			// Android 8, plus a light blinking 2000 ms on and 1000 ms off.
			if (notificationType == NotificationType.IsOngoing || notificationType == NotificationType.PushImportant)
			{
				// Make sure we have right priority
				builder.SetPriority((int)NotificationPriority.Max);

				int argb = Colors.FocusColor.ToAndroid().ToArgb();
				builder.SetLights(argb, 2000, 1000);
			}

			// Build the notification
			return builder;
		}

		internal static string CreateChannel(string channelId, bool lightOn = false)
		{
			// Returns the id unchanged once the channel is known to exist, and returns null below
			// API 26 or for ids missing from the dictionary.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O && notificationChannelIds.ContainsKey(channelId))
			{
				// Creating channel is needed only once. We are caching this fact.
				if (!notificationChannelIds[channelId])
				{
					// Importance is fixed when the channel is created: the timer channel is Low
					// and all others are Max.
					NotificationImportance notificationSetting = channelId.Equals(timerServiceChannelId, StringComparison.InvariantCulture) ? NotificationImportance.Low : NotificationImportance.Max;
					var channel = new NotificationChannel(channelId, "Notifications", notificationSetting)
					{
						Description = "Notifications which arise when chunks are finished"
					};
					channel.EnableVibration(true);
					channel.SetShowBadge(true);
					// Disable default notification sound
					channel.SetSound(null, null);
					// Enable lights
					channel.EnableLights(lightOn);
					channel.LightColor = Colors.FocusColor.ToAndroid().ToArgb();
					// Register channel 
					var notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
					notificationManager?.CreateNotificationChannel(channel);

					notificationChannelIds[channelId] = true;
				}
				return channelId;
			}

			return null;
		}

		/// <summary>
		/// Unlike ShowNotification, this uses the caller's context and ignores a null notification;
		/// notifying with an existing id updates that notification in place.
		/// </summary>
		internal static void ReplaceNotification(Context context, Notification newNotification, int notificationId)
		{
			if (newNotification == null)
				return;

			var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager.Notify(notificationId, newNotification);
		}
	}
}
