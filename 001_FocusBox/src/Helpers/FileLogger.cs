/*
 * Writes exception reports and info messages as text files in a directory supplied by the
 * platform's IFileHelper, through one shared instance. LogError flattens an exception and its
 * inner chain into text. WriteToLogFile queues each entry, and only the caller that wins an
 * Interlocked flag drains the queue to disk. Other callers return at once, leaving their entries
 * to that drainer. Write failures go to App Center Crashes instead of being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Resx;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace FocusBox.Helpers
{
    public class FileLogger
    {
        /// <summary>
        /// Created when the class is first used, so the error directory is created then.
        /// </summary>
        public static FileLogger Instance { get; private set; } = new FileLogger();

        public const string LogFolderName = "BoxByBoxErrorLogs";

        private string errorDirectoryPath;
        private DirectoryInfo errorDirectory;

        /// <summary>
        /// 0 means no thread is draining the queue and 1 means one is; changed only through
        /// Interlocked.
        /// </summary>
        private int exceptionWriteLocker = 0;
        private ConcurrentQueue<Tuple<string, string>> exceptionsDataQueue = new ConcurrentQueue<Tuple<string, string>>();

        private FileLogger()
        {
            errorDirectoryPath = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance).GetExceptionsPath();
            errorDirectory = new DirectoryInfo(errorDirectoryPath);
            errorDirectory.Create();
        }

        /// <summary>
        /// One file per second: errors logged within the same second share a name, and later ones
        /// are appended to it.
        /// </summary>
        private string FormatDateForLogName()
            => $@"error{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt";
        
        /// <summary>
        /// The "O" format gives the round-trip ISO 8601 timestamp with fractional seconds and
        /// offset.
        /// </summary>
        private string FormatLogPrefix()
            => $"{DateTime.Now:O}: ";

        public void LogError(Exception ex)
        {
            StringBuilder sb = new StringBuilder("Exception: ");
            sb.AppendLine(ex.GetType().FullName);
            sb.AppendLine(ex.Message);
            sb.AppendLine("StackTrace: ");
            sb.AppendLine(ex.StackTrace);

            // Walks the whole InnerException chain, adding each level's type, message and stack
            // trace.
            var exInner = ex.InnerException;
            while (exInner != null)
            {
                sb.AppendLine("InnerException: ");
                sb.AppendLine(exInner.GetType().FullName);
                sb.AppendLine(exInner.Message);
                sb.AppendLine("StackTrace: ");
                sb.AppendLine(exInner.StackTrace);
                exInner = exInner.InnerException;
            }
            
            try
            {
                WriteToLogFile(sb.ToString(), "Error");
            }
            catch (Exception innerException)
            {
                // WriteToLogFile already catches its own errors, so this handler covers only
                // failures that escape it.
                Crashes.TrackError(innerException);
            }
        }

        public void WriteToLogFile(string message, string messageType, string fileName = null)
        {
            bool lockTaken = false;
            try
            {
                if (fileName == null)
                {
                    fileName = FormatDateForLogName();
                }

                var filePath = Path.Combine(errorDirectory.FullName, fileName);

                // Queued before the flag is tried, so an entry from a thread that loses the race
                // is still written by the thread that holds the flag.
                exceptionsDataQueue.Enqueue(
                    new Tuple<string, string>(filePath,
                    $"{Environment.NewLine}{FormatLogPrefix()} - {messageType}: {message}")
                );
                
                // Sets the flag to 1 only when it is 0; a result other than 0 means another thread
                // is draining, so this call returns after queuing.
                bool isWriteProcessRunning = Interlocked.CompareExchange(ref exceptionWriteLocker, 1, 0) != 0;
                if (isWriteProcessRunning)
                {
                    return;
                }
                // Marks that this call owns the flag, so only the owner resets it in finally, even
                // if writing throws.
                lockTaken = true;
                
                while (exceptionsDataQueue.TryDequeue(out var exceptionData))
                {
                    // Appends to an existing file, or creates it with the first entry.
                    if (File.Exists(exceptionData.Item1))
                    {
                        File.AppendAllText(exceptionData.Item1, exceptionData.Item2);
                    }
                    else
                    {
                        File.WriteAllText(exceptionData.Item1, exceptionData.Item2);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                if (lockTaken)
                {
                    Interlocked.Exchange(ref exceptionWriteLocker, 0);
                }
            }
        }

        public void LogMessage(string message)
        {
            // Info messages go to one file per calendar day, unlike errors, which use per-second
            // names.
            var fileName = $@"log{DateTime.Now:yyyy-MM-dd}.txt";

            WriteToLogFile(message, "Info", fileName);
        }
    }
}
