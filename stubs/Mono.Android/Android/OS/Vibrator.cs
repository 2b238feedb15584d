// Stand-in for Mono.Android (not served here): android.os.Vibrator and VibrationEffect; the device has no motor,
// it only counts how long it was asked to vibrate.
namespace Android.OS
{
	public class Vibrator : Java.Lang.Object
	{
		public static long TotalMilliseconds { get; private set; }

		public void Vibrate(VibrationEffect effect) => Vibrate(effect.Milliseconds);

		public void Vibrate(long milliseconds)
		{
			lock (typeof(Vibrator))
				TotalMilliseconds += milliseconds;
		}
	}

	public class VibrationEffect : Java.Lang.Object
	{
		public const int DefaultAmplitude = -1;

		VibrationEffect(long milliseconds)
		{
			Milliseconds = milliseconds;
		}

		internal long Milliseconds { get; }

		public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds);
	}
}
