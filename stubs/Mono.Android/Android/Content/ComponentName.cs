// Stand-in for Mono.Android (not served here): android.content.ComponentName; keeps the .NET type of the component.
using System;

namespace Android.Content
{
	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, Type type)
		{
			PackageName = packageName;
			Type = type;
		}

		public string PackageName { get; }

		public string ClassName => Type.FullName;

		internal Type Type { get; }

		public override bool Equals(object obj) => obj is ComponentName other && other.PackageName == PackageName && other.Type == Type;

		public override int GetHashCode() => HashCode.Combine(PackageName, Type);

		public override string ToString() => PackageName + "/" + ClassName;
	}
}
