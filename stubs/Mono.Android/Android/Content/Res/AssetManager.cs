// Stand-in for Mono.Android (not served here): the app's assets, read from the "Assets" folder beside the app.
using System;
using System.IO;

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		public AssetFileDescriptor OpenFd(string fileName)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
			if (!File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), new FileInfo(path).Length);
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long length)
		{
			FileDescriptor = fileDescriptor;
			Length = length;
			DeclaredLength = length;
		}

		public Java.IO.FileDescriptor FileDescriptor { get; }

		/// <summary>
		/// Always 0 here, since each asset is its own file; Android gives the asset's offset inside
		/// the APK.
		/// </summary>
		public long StartOffset => 0;

		public long Length { get; }

		public long DeclaredLength { get; }

		public void Close() { }
	}
}
