/*
 * Resolves Android file paths: plain file names under the documents folder, and error logs under
 * an app-specific external directory taken from the activity given to Init.
 */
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
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
        }

        public string GetExceptionsPath()
        {
            // Needs Init to have run first, since it reads the static activity.
            return mainActivity.GetExternalFilesDir("BoxByBoxErrorLogs").AbsolutePath;
        }
    }
}
