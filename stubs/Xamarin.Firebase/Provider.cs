// Stand-in for Xamarin.Firebase.Common (not served here): FirebaseInitProvider, which Firebase's manifest declares, so the
// device creates it as the app's process starts. It starts Firebase, whose Messaging auto-init makes the app's token.
using Android.Content;
using Firebase.Messaging;

namespace Firebase.Provider
{
	[ContentProvider(new[] { "firebaseinitprovider" })]
	public sealed class FirebaseInitProvider : ContentProvider
	{
		public override bool OnCreate()
		{
			FirebaseMessagingDevice.EnsureToken();
			return false;
		}
	}
}
