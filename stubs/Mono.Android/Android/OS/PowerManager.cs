// Stand-in for Mono.Android (not served here): android.os.PowerManager. Wake locks are counted (one acquired with a
// timeout is released when it runs out); the app is not
// exempt from battery optimizations until the device says so.
using System;

namespace Android.OS
{
	public class PowerManager : Java.Lang.Object
	{
		public static bool IgnoringBatteryOptimizations { get; set; }

		public static int HeldWakeLocks { get; private set; }

		public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

		public bool IsIgnoringBatteryOptimizations(string packageName) => IgnoringBatteryOptimizations;

		public class WakeLock : Java.Lang.Object
		{
			public bool IsHeld { get; private set; }

			public void Acquire()
			{
				// A second Acquire does nothing here, while Android wake locks are
				// reference-counted by default and need one release per acquire.
				if (IsHeld)
					return;
				IsHeld = true;
				lock (typeof(PowerManager))
					HeldWakeLocks++;
			}

			public void Acquire(long timeout)
			{
				Acquire();
				System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(timeout)).ContinueWith(_ =>
				{
					lock (typeof(PowerManager))
						if (IsHeld)
						{
							IsHeld = false;
							HeldWakeLocks--;
						}
				});
			}
		}
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 0x1,
		Full = 0x1a,
		AcquireCausesWakeup = 0x10000000,
	}
}
