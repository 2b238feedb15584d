// Stand-in for Mono.Android (not served here): the manifest attributes of Android.App (the manifest itself is
// 002_FocusBoxAndroid/AndroidManifest.xml).
using System;

namespace Android.App
{
	/// <summary>
	/// Unlike Mono.Android, whose build writes these attributes into the manifest, here they only
	/// hold their values.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public string Label { get; set; }
		public bool Exported { get; set; }
		public bool DirectBootAware { get; set; }
		public string Permission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataPath { get; set; }
	}
}
