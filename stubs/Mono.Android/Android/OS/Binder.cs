// Stand-in for Mono.Android (not served here): android.os.IBinder and Binder (local binders of bound services).
using System;

namespace Android.OS
{
	public interface IBinder : IDisposable
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}
}
