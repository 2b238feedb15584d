// Stand-in for Xamarin.Firebase.Messaging (not served here): the messaging service base class, its messages and the
// device's end of Firebase Cloud Messaging. Push is plain: the app's token is made on its first start, and a message
// arrives only when the device or a test delivers one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public override IBinder OnBind(Intent intent) => null;

		// Firebase starts the service with MESSAGING_EVENT for each event it hands to the app.
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			if (FirebaseMessagingDevice.Events.TryDequeue(out Action<FirebaseMessagingService> handle))
				handle(this);
			return StartCommandResult.NotSticky;
		}

		public virtual void OnMessageReceived(RemoteMessage message)
		{
		}

		public virtual void OnNewToken(string token)
		{
		}

		public virtual void OnSendError(string messageId, Java.Lang.Exception exception)
		{
		}
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		public RemoteMessage(string from, IDictionary<string, string> data, string title = null, string body = null)
		{
			From = from;
			Data = data ?? new Dictionary<string, string>();
			if (title != null || body != null)
				notification = new Notification(title, body);
		}

		public string From { get; }

		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() => notification;

		public class Notification
		{
			internal Notification(string title, string body)
			{
				Title = title;
				Body = body;
			}

			public string Title { get; }

			public string Body { get; }
		}
	}

	// The device's end of Firebase Cloud Messaging: the app's token, made on its first start and kept in its data
	// folder, and the messages sent to the device. Each goes to the app's service whose [IntentFilter] names MESSAGING_EVENT.
	public static class FirebaseMessagingDevice
	{
		internal static readonly ConcurrentQueue<Action<FirebaseMessagingService>> Events = new ConcurrentQueue<Action<FirebaseMessagingService>>();

		static string TokenFile => Path.Combine(Application.Context.FilesDir.AbsolutePath, "firebase-messaging-token");

		public static string Token => File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;

		// Firebase Messaging's auto-init: a new token goes to the app's OnNewToken; a kept one is not handed again.
		internal static void EnsureToken()
		{
			if (Token != null)
				return;
			string token = Guid.NewGuid().ToString("N");
			File.WriteAllText(TokenFile, token);
			Hand(service => service.OnNewToken(token));
		}

		public static void Deliver(RemoteMessage message) => Hand(service => service.OnMessageReceived(message));

		static void Hand(Action<FirebaseMessagingService> handle)
		{
			Events.Enqueue(handle);
			Application.Context.StartService(new Intent("com.google.firebase.MESSAGING_EVENT"));
		}
	}
}
