/*
 * Forwards screen views and user properties to the static analytics instance on MainActivity,
 * which must be set before any call.
 */
using FocusBox.Dependencies;


namespace FocusBox.Droid.Dependencies
{
	internal class Firebase : IFirebase
	{
		public void SetScreenView(string screenName, string className)
		{
			MainActivity.FirebaseAnalytics.SetCurrentScreen(Xamarin.Essentials.Platform.CurrentActivity, screenName, className);
		}

		public void SetScreenView(string screenName)
		{
			// The screen name doubles as the class name.
			SetScreenView(screenName, screenName);
		}

		public void SetUserProperty(string name, string value)
		{
			MainActivity.FirebaseAnalytics.SetUserProperty(name, value);
		}
	}
}
