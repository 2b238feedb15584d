// Stand-in for Xamarin.Forms.Platform.Android (not served here): Forms.Init puts Xamarin.Forms on the device's main thread.
namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			Internals.DeviceHost.UseMainThread(global::Android.App.Application.SynchronizationContext);
			IsInitialized = true;
		}
	}
}
