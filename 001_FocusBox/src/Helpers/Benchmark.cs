/*
 * Times a block of code used in a using statement. Construction logs a start session event and
 * starts a stopwatch; disposal logs the elapsed milliseconds. Both events carry the caller member,
 * file and line that the compiler filled in at construction.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using FocusBox.ViewModel;

namespace FocusBox.Helpers
{
    public class Benchmark : IDisposable
    {
        Stopwatch stopwatch;
        string callerName;
        string callerFilePath;
        int callerLineNumber;

        public Benchmark([CallerMemberName]string callerName = null,
            [CallerFilePath]string callerFilePath = null,
            [CallerLineNumber]int callerLineNumber = 0)
        {
            // The start event is registered before the stopwatch starts, so its logging cost is
            // not part of the measured time.
            AppData.RegisterSessionEvent($"{callerName} start", null,
                callerName, callerFilePath, callerLineNumber);
            stopwatch = Stopwatch.StartNew();
            this.callerName = callerName;
            this.callerFilePath = callerFilePath;
            this.callerLineNumber = callerLineNumber;
        }

        public void Dispose()
        {
            // The elapsed time is read before Stop, so the logged figure covers everything up to
            // this call.
            AppData.RegisterSessionEvent($"{callerName} finished in {stopwatch.ElapsedMilliseconds} ms", null,
                callerName, callerFilePath, callerLineNumber);
            stopwatch.Stop();
        }
    }
}
