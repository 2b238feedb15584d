// Stand-in for Mono.Android (not served here): android.os.Bundle, a key/value map.
using System.Collections.Generic;

namespace Android.OS
{
	/// <summary>
	/// A Dictionary-backed map. Put stores any object, and the copy constructor copies the entries
	/// shallowly.
	/// </summary>
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		internal Bundle(Bundle other)
		{
			if (other != null)
				foreach (var pair in other.values)
					values[pair.Key] = pair.Value;
		}

		public void PutString(string key, string value) => values[key] = value;

		public string GetString(string key) => Get(key) as string;

		public object Get(string key) => key != null && values.TryGetValue(key, out object value) ? value : null;

		public ICollection<string> KeySet() => values.Keys;

		internal void Put(string key, object value) => values[key] = value;
	}
}
