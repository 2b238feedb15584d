// Stand-in for Mono.Android (not served here): the Java.Lang types the app uses.
using System;

namespace Java.Lang
{
	/// <summary>
	/// No Java peer is held here, so Dispose(bool) does nothing, unlike Mono.Android, which
	/// releases the peer's handle.
	/// </summary>
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception cause) : base(message, cause) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(string message, System.Exception cause) : base(message, cause) { }
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}
}
