// Stand-in for Mono.Android (not served here): android.app.Service; the device runs its lifecycle.
using Android.Content;
using Android.OS;

namespace Android.App
{
	public abstract class Service : Context
	{
		internal int ForegroundNotificationId { get; private set; }

		public virtual void OnCreate() { }

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnDestroy() { }

		public void StartForeground(int id, Notification notification)
		{
			// Android checks the foreground-service permission first; this stub only records the
			// id and posts.
			ForegroundNotificationId = id;
			AndroidDevice.Post(id, notification, true);
		}
	}

	public enum StartCommandResult
	{
		StickyCompatibility = 0,
		Sticky = 1,
		NotSticky = 2,
		RedeliverIntent = 3,
	}

	[System.Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}
}
