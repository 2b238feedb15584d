// Stand-in for Xamarin.Essentials (not served here): FileSystem, the app's data folder of the Android device.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Android.App.Application.Context.FilesDir.AbsolutePath;
    }
}
