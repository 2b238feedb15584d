// Stand-in for Mono.Android (not served here): android.content.Context. Every context of the app talks to the one
// device (AndroidDevice): system services, activities, services and the app's folders.
using System.IO;
using Android.App;
using Android.OS;

namespace Android.Content
{
	/// <summary>
	/// Every call is passed to AndroidDevice. StartForegroundService is plain StartService here, so
	/// nothing checks that the service calls StartForeground in time, as Android does. External
	/// files live in a folder inside FilesDir.
	/// </summary>
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string NotificationService = "notification";
		public const string VibratorService = "vibrator";
		public const string PowerService = "power";

		public virtual string PackageName => AndroidDevice.PackageName;

		public virtual Context ApplicationContext => Application.Context;

		public Java.IO.File FilesDir => new Java.IO.File(AndroidDevice.FilesDir);

		public Res.AssetManager Assets { get; } = new Res.AssetManager();

		public Java.IO.File GetExternalFilesDir(string type)
		{
			string path = Path.Combine(AndroidDevice.FilesDir, "external", type ?? "");
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case AlarmService: return AlarmManager.Instance;
				case NotificationService: return new NotificationManager();
				case VibratorService: return new Vibrator();
				case PowerService: return new PowerManager();
				default: return null;
			}
		}

		public virtual void StartActivity(Intent intent) => AndroidDevice.StartActivity(intent);

		public ComponentName StartService(Intent service) => AndroidDevice.StartService(service);

		public ComponentName StartForegroundService(Intent service) => AndroidDevice.StartService(service);

		public bool StopService(Intent service) => AndroidDevice.StopService(service);

		public bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidDevice.BindService(service, conn, flags);

		public void UnbindService(IServiceConnection conn) => AndroidDevice.UnbindService(conn);

		public void SendBroadcast(Intent intent) => AndroidDevice.SendBroadcast(intent);
	}
}
