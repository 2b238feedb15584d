// Stand-in for Mono.Android (not served here): android.content.ContentProvider and its manifest attribute. The device
// creates each provider that the app's or a library's manifest declares as the app's process starts.
using System;

namespace Android.Content
{
	public abstract class ContentProvider : Java.Lang.Object
	{
		public abstract bool OnCreate();
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities)
		{
			Authorities = authorities;
		}

		public string[] Authorities { get; }
	}
}
