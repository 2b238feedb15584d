// Stand-in for Mono.Android (not served here): android.app.PendingIntent. The device keeps one live PendingIntent per
// (kind, request code, intent filter), as Android does; CancelCurrent replaces it, UpdateCurrent refreshes its extras.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	/// <summary>
	/// Created PendingIntents are kept in one shared, locked list and matched much as Android
	/// matches them, but the context argument of GetBroadcast and GetActivity is ignored, so the
	/// package takes no part in matching.
	/// </summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> live = new List<PendingIntent>();

		readonly bool isBroadcast;

		PendingIntent(bool isBroadcast, int requestCode, Intent intent)
		{
			this.isBroadcast = isBroadcast;
			RequestCode = requestCode;
			Intent = intent;
		}

		internal int RequestCode { get; }

		internal Intent Intent { get; }

		internal bool IsCanceled { get; private set; }

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

		static PendingIntent Get(bool isBroadcast, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var created = new PendingIntent(isBroadcast, requestCode, new Intent(intent));
			lock (live)
			{
				PendingIntent existing = live.Find(p => p.Matches(created));
				if (existing != null && !flags.HasFlag(PendingIntentFlags.CancelCurrent))
				{
					if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
						existing.Intent.ReplaceExtras(intent);
					return existing;
				}
				existing?.Cancel();
				live.Add(created);
			}
			return created;
		}

		internal bool Matches(PendingIntent other) =>
			other != null && other.isBroadcast == isBroadcast && other.RequestCode == RequestCode && other.Intent.FilterEquals(Intent);

		public void Cancel()
		{
			IsCanceled = true;
			lock (live)
				live.Remove(this);
		}

		// Performs the operation: delivers the broadcast or starts the activity.
		public void Send()
		{
			if (IsCanceled)
				throw new CanceledException();
			if (isBroadcast)
				AndroidDevice.SendBroadcast(new Intent(Intent));
			else
				AndroidDevice.StartActivity(new Intent(Intent));
		}

		public class CanceledException : Java.Lang.Exception
		{
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x8000000,
		CancelCurrent = 0x10000000,
		Immutable = 0x4000000,
	}
}
