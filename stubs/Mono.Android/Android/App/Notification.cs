// Stand-in for Mono.Android (not served here): android.app.Notification and its Builder; the device reads what was set.
using Android.Content;

namespace Android.App
{
	/// <summary>
	/// Builder setters fill one hidden Notification and Build returns a shallow copy of it; a few
	/// arguments that Android keeps are dropped here, as noted below.
	/// </summary>
	public class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }
		public string Text { get; private set; }
		public string ChannelId { get; private set; }
		public int SmallIcon { get; private set; }
		public PendingIntent ContentIntent { get; private set; }
		public NotificationVisibility Visibility { get; private set; }
		public bool Ongoing { get; private set; }
		public bool AutoCancel { get; private set; }
		public int Color { get; private set; }
		public int Priority { get; private set; }
		public int LightColor { get; private set; }
		public bool UsesChronometer { get; private set; }
		public bool ChronometerCountDown { get; private set; }
		public bool ShowWhen { get; private set; }
		public long When { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();

			/// <summary>
			/// The context is ignored in this stub, unlike Android's builder, which keeps it.
			/// </summary>
			public Builder(Context context)
			{
			}

			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetVisibility(NotificationVisibility visibility) { n.Visibility = visibility; return this; }
			public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetColor(int argb) { n.Color = argb; return this; }
			public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
			public Builder SetPriority(int priority) { n.Priority = priority; return this; }
			/// <summary>
			/// Only the colour is kept; in this stub onMs and offMs are dropped, whereas Android
			/// stores both blink timings on the notification.
			/// </summary>
			public Builder SetLights(int argb, int onMs, int offMs) { n.LightColor = argb; return this; }
			public Builder SetChronometerCountDown(bool countDown) { n.ChronometerCountDown = countDown; return this; }
			public Builder SetUsesChronometer(bool uses) { n.UsesChronometer = uses; return this; }
			public Builder SetShowWhen(bool show) { n.ShowWhen = show; return this; }
			public Builder SetWhen(long when) { n.When = when; return this; }

			public Notification Build() => (Notification)n.MemberwiseClone();
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public int LightColor { get; set; }
		public bool ShouldVibrate { get; private set; }
		public bool ShouldShowLights { get; private set; }
		public bool CanShowBadge { get; private set; }
		public Android.Net.Uri Sound { get; private set; }

		public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
		public void EnableLights(bool lights) => ShouldShowLights = lights;
		public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;
		/// <summary>
		/// The audio attributes are dropped in this stub, whereas Android's channel keeps them
		/// together with the sound.
		/// </summary>
		public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification) => AndroidDevice.Post(id, notification, false);

		public void Cancel(int id) => AndroidDevice.Cancel(id, false);

		public void CancelAll() => AndroidDevice.CancelAllNotifications();

		public void CreateNotificationChannel(NotificationChannel channel) => AndroidDevice.CreateChannel(channel);
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}

	public enum NotificationPriority
	{
		Min = -2,
		Low = -1,
		Default = 0,
		High = 1,
		Max = 2,
	}
}
