// Stand-in for Xamarin.Firebase.Messaging (not served here): the messaging service base class and its messages.
// Push is plain: nothing arrives by itself; the device or a test hands a token or a message to the app's service.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Android.App.Service
	{
		public override IBinder OnBind(Intent intent) => null;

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
}
