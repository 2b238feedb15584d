// Stand-in for Mono.Android (not served here): android.app.AlarmManager. Alarms are kept by the device and their
// broadcast is delivered on the main thread when due; setting an alarm for a matching PendingIntent replaces it.
namespace Android.App
{
	public class AlarmManager : Java.Lang.Object
	{
		internal static readonly AlarmManager Instance = new AlarmManager();

		public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) =>
			AndroidDevice.SetAlarm(type, triggerAtMillis, operation);

		public void Cancel(PendingIntent operation) => AndroidDevice.CancelAlarms(operation);

		public bool CanScheduleExactAlarms() => true;
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
		Rtc = 1,
		ElapsedRealtimeWakeup = 2,
		ElapsedRealtime = 3,
	}
}
