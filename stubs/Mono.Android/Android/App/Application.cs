// Stand-in for Mono.Android (not served here): android.app.Application, the app's context and its main thread.
namespace Android.App
{
	public class Application : Android.Content.Context
	{
		public static Android.Content.Context Context => AndroidDevice.App;

		public static System.Threading.SynchronizationContext SynchronizationContext => AndroidDevice.Looper;
	}
}
