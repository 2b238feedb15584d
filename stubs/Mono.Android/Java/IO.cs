// Stand-in for Mono.Android (not served here): the Java.IO types the app uses.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }

		public override string ToString() => AbsolutePath;
	}

	public class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(string path)
		{
			FilePath = path;
		}

		internal string FilePath { get; }
	}

	public class FileNotFoundException : Java.Lang.Exception
	{
		public FileNotFoundException(string message) : base(message) { }
	}
}
