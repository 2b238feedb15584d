using FocusBox.Dependencies;
using FocusBox.Resx;
using System;
using System.IO;

namespace FocusBox.Droid.Dependencies
{
    public class FileHelper : IFileHelper
    {
        static MainActivity mainActivity;

        public static void Init(MainActivity mainActivity)
        {
            FileHelper.mainActivity = mainActivity;
        }

        public string GetAbsoluteFilePath(string filename)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
            return path;
        }

        public string GetExceptionsPath()
        {
            var dir = mainActivity.GetExternalFilesDir("BoxByBoxErrorLogs").AbsolutePath;

            return dir;
        }
    }
}
