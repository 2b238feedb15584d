// Stand-in for Xamarin.Firebase.Analytics (not served here). Analytics is plain: nothing is sent; the instance keeps
// the current screen, the user properties and the logged event names.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

		readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();
		readonly List<string> events = new List<string>();

		public static FirebaseAnalytics GetInstance(Context context) => instance;

		public string CurrentScreen { get; private set; }

		public IReadOnlyDictionary<string, string> UserProperties => userProperties;

		public IReadOnlyList<string> Events
		{
			get { lock (events) return events.ToArray(); }
		}

		public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) => CurrentScreen = screenName;

		public void SetUserProperty(string name, string value) => userProperties[name] = value;

		public void LogEvent(string name, Bundle parameters)
		{
			lock (events)
				events.Add(name);
		}

		public static class Param
		{
			public const string ItemId = "item_id";
			public const string ItemName = "item_name";
		}
	}
}
