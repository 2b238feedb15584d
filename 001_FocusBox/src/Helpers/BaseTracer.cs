/*
 * Buffers timestamped client log lines in memory, but only while storage has log collection turned
 * on. PushCollectedLog adds the stored debug log, joins the buffer into one report and clears it.
 * It then passes the report to the current App's LogError as a CollectedClientLogs error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace FocusBox.Helpers
{
    /// <summary>
    /// Collects client log messages and pushes them as an error report.
    /// </summary>
    public class BaseTracer : ILogTracer
    {
        private readonly ICollection<string> collectedLogs;
        private readonly IStorage storage;

        private App CurrentApp => (Xamarin.Forms.Application.Current as App);
        public BaseTracer()
        {
            // Storage is resolved once at construction, so Startup.ServiceProvider must be ready
            // before a tracer is created.
            storage = Startup.ServiceProvider.GetService<IStorage>();
            collectedLogs = new List<string>();
        }

        public void CollectLog(string message)
        {
            if (!storage.IsCollectLogs) return;

            collectedLogs.Add($"[{DateTime.UtcNow}]: {message}");
        }

        /// <summary>
        /// The delegate runs only when collection is on, so an expensive message is never built
        /// otherwise; a null delegate records a fixed placeholder text.
        /// </summary>
        public void CollectLog(Func<string> logAction)
        {
            if (!storage.IsCollectLogs) return;

            var message = logAction?.Invoke() ?? "null logAction";
            collectedLogs.Add($"[{DateTime.UtcNow}]: {message}");
        }

        public void PushCollectedLog()
        {
            var log = new StringBuilder();
            // Goes through CollectLog, so the debug log is added only while collection is enabled.
            CollectLog(storage.GetDebugLog());
            foreach (var item in collectedLogs)
            {
                log.AppendLine(item);
            }
            collectedLogs.Clear();

            // Sent even when the buffer was empty, in which case the report text is empty.
            CurrentApp.LogError(new CollectedClientLogs(log.ToString()), "", true);
        }
    }
}
