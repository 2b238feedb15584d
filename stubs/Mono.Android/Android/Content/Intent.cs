// Stand-in for Mono.Android (not served here): android.content.Intent with action, data, categories, flags,
// component and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	/// <summary>
	/// Extras live in a Bundle, and a copy made by the internal constructor gets its own Bundle.
	/// FilterEquals compares only the action, the data's text, the component and the categories,
	/// because this stub holds no MIME type, package or identifier to compare, unlike Android.
	/// </summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

		readonly List<string> categories = new List<string>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext.PackageName, type);
		}

		internal Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Flags = other.Flags;
			Component = other.Component;
			categories.AddRange(other.categories);
			Extras = new Bundle(other.Extras);
		}

		public string Action { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public ActivityFlags Flags { get; private set; }

		public ComponentName Component { get; private set; }

		public ICollection<string> Categories => categories;

		public Bundle Extras { get; private set; } = new Bundle();

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent AddCategory(string category)
		{
			if (!categories.Contains(category))
				categories.Add(category);
			return this;
		}

		public bool HasCategory(string category) => categories.Contains(category);

		public Intent PutExtra(string name, string value) => Put(name, value);

		public Intent PutExtra(string name, bool value) => Put(name, value);

		public Intent PutExtra(string name, int value) => Put(name, value);

		Intent Put(string name, object value)
		{
			Extras.Put(name, value);
			return this;
		}

		public string GetStringExtra(string name) => Extras.Get(name) as string;

		public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int value ? value : defaultValue;

		public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool value ? value : defaultValue;

		// Two intents are the same for PendingIntent and alarm matching when these agree (extras do not count).
		public bool FilterEquals(Intent other) =>
			other != null && Action == other.Action && Equals(Data?.ToString(), other.Data?.ToString())
			&& Equals(Component, other.Component) && categories.OrderBy(c => c).SequenceEqual(other.categories.OrderBy(c => c));

		internal void ReplaceExtras(Intent from) => Extras = new Bundle(from.Extras);
	}
}
