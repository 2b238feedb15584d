/*
 * Receives Firebase Cloud Messaging callbacks. Incoming messages are posted as a high-priority
 * notification under one fixed id, new registration tokens are saved to the app's storage service,
 * and send errors are logged through the app.
 */
using Android.App;
using Android.Content;
using Android.Util;

using Firebase.Messaging;

using FocusBox.Dependencies;
using FocusBox.Droid.Helpers;
using FocusBox.Resx;

using Java.Lang;

using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace FocusBox.Droid.Dependencies
{
	[Service(Exported = true)]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT", "com.google.firebase.BOOT_COMPLETED", "com.google.firebase.INSTANCE_ID_EVENT" })]         // enable the Firebase MessagingService behavior!
	[BroadcastReceiver(
		Enabled = true,
		Exported = true,
		DirectBootAware = true,
		Permission = "android.permission.RECEIVE_BOOT_COMPLETED")]
	public class FirebasePushMessagingService : FirebaseMessagingService
	{
		// Every push notification uses this fixed id, so each new push replaces the previous one
		// in the tray.
		public const int PushNotificationId = 10001;

		public override void OnMessageReceived(RemoteMessage message)
		{
			Log.Debug(nameof(FirebasePushMessagingService), "From: " + message.From);
			// Notification payloads supply the title and body. Data-only messages get a fixed
			// resource title and use the first data value as the body, and First throws if the
			// data map is empty.
			if (message.GetNotification() != null)
			{
				Log.Debug(nameof(FirebasePushMessagingService), "Notification Message Body: " + message.GetNotification().Body);
				SendNotification(message.GetNotification().Title, message.GetNotification().Body);
			}
			else
				SendNotification(OSDependedResources.Dordalia, message.Data.Values.First());
		}

		private void SendNotification(string title, string body)
		{
			// PushImportant makes NotificationHelper pick the push channel and apply maximum
			// priority with lights.
			Notification.Builder builder = NotificationHelper.BuildNotification(this, title, body, NotificationType.PushImportant);

			Notification notification = builder.Build();
			NotificationHelper.ShowNotification(notification, PushNotificationId);
		}

		public override void OnNewToken(string pnsHandle)
		{
			// Storing FcmToken here is fallback action for EnsurePushNotificationIsActive xplat method
			Startup.ServiceProvider.GetService<IStorage>().FcmToken = pnsHandle;
			Log.Debug(nameof(FirebasePushMessagingService), "FCM token received.");
		}

		public override async void OnSendError(string messageID, Exception exception)
		{
			await Task.Delay(1);     // need await call to get rid of as error notification
			base.OnSendError(messageID, exception);
			(Xamarin.Forms.Application.Current as App)?.LogError(exception);
		}
	}
}
