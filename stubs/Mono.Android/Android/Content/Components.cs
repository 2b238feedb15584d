// Stand-in for Mono.Android (not served here): broadcast receivers, service connections and the flags used with them.
using System;
using Android.OS;

namespace Android.Content
{
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public interface IServiceConnection : IDisposable
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	[Flags]
	public enum Bind
	{
		AutoCreate = 0x1,
		Important = 0x40,
	}

	[Flags]
	public enum ActivityFlags
	{
		FromBackground = 0x4,
		NoHistory = 0x40000000,
		MultipleTask = 0x8000000,
		NewTask = 0x10000000,
		ClearTop = 0x4000000,
		NewDocument = 0x80000,
		ClearWhenTaskReset = 0x80000,
	}
}
