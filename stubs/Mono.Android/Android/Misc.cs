// Stand-in for Mono.Android (not served here): Android.Media, Graphics, Net, Util and Views, only what the app calls.
// The device has no speaker and no screen: MediaPlayer hands the sounds it starts to the device, Window only remembers its
// status bar colour.
using System;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		string dataSource;

		public event EventHandler Prepared;

		public bool IsPlaying { get; private set; }

		public void Reset()
		{
			IsPlaying = false;
			dataSource = null;
		}

		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => dataSource = fd.FilePath;

		// Android's player posts Prepared to the main looper after a synchronous prepare too.
		public void Prepare() => Android.App.AndroidDevice.Looper.Post(_ => Prepared?.Invoke(this, EventArgs.Empty), null);

		// The device keeps the sound started (it has no speaker).
		public void Start()
		{
			if (IsPlaying || dataSource == null)
				return;
			IsPlaying = true;
			Android.App.AndroidDevice.Play(System.IO.Path.GetFileName(dataSource));
		}
	}

	public class AudioAttributes : Java.Lang.Object
	{
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }

		public Color(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string value;

		Uri(string value)
		{
			this.value = value;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public override string ToString() => value;
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
			return 0;
		}
	}
}

namespace Android.Views
{
	public class Window : Java.Lang.Object
	{
		public Android.Graphics.Color StatusBarColor { get; private set; }

		public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
	}
}
