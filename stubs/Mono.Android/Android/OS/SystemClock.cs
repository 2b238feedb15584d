// Stand-in for Mono.Android (not served here): android.os.SystemClock; milliseconds since the device's boot.
using System.Diagnostics;

namespace Android.OS
{
	public static class SystemClock
	{
		static readonly Stopwatch sinceBoot = Stopwatch.StartNew();

		public static long ElapsedRealtime() => sinceBoot.ElapsedMilliseconds;
	}
}
