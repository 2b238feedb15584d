// Stand-in for Xamarin.Azure.NotificationHubs.Android (not served here). Push registration is plain: it succeeds
// locally and nothing is sent.
using System;
using Android.Content;

namespace WindowsAzure.Messaging
{
	// The legacy API.
	public class NotificationHub : Java.Lang.Object
	{
		public NotificationHub(string notificationHubPath, string connectionString, Context context)
		{
			NotificationHubPath = notificationHubPath;
		}

		public string NotificationHubPath { get; }

		public void UnregisterAll(string pnsHandle)
		{
		}

		/// <summary>
		/// Invents a registration id without contacting the hub, whereas the real Register
		/// registers the handle with Azure.
		/// </summary>
		public Registration Register(string pnsHandle, params string[] tags) => new Registration(Guid.NewGuid().ToString(), pnsHandle, tags);
	}

	public class Registration : Java.Lang.Object
	{
		internal Registration(string registrationId, string pnsHandle, string[] tags)
		{
			RegistrationId = registrationId;
			PNSHandle = pnsHandle;
			Tags = tags;
		}

		public string RegistrationId { get; }

		public string PNSHandle { get; }

		public string[] Tags { get; }
	}
}

namespace WindowsAzure.Messaging.NotificationHubs
{
	// The current API (static).
	public static class NotificationHub
	{
		public static bool IsStarted { get; private set; }

		public static INotificationListener Listener { get; private set; }

		public static void Start(Android.App.Application application, string notificationHubName, string connectionString) => IsStarted = true;

		public static void SetListener(INotificationListener listener) => Listener = listener;
	}

	public interface INotificationListener
	{
		void OnPushNotificationReceived(Context context, INotificationMessage message);
	}

	public interface INotificationMessage
	{
	}
}
