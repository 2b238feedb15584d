// The local store the jobs rest on: what the first start creates, settings and progress read back on the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.ViewModel;
using Microsoft.Data.Sqlite;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    /// <summary>
    /// Besides the app's own model, these tests open the SQLite file itself, so they check what was
    /// written to disk and not only what is held in memory.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The harness's AppData; other test classes reach it and the helpers below through using
        /// static.
        /// </summary>
        internal static AppData Data => AppHarness.AppData;

        /// <summary>Runs <paramref name="job"/> on the main thread and waits for it.</summary>
        internal static T OnMain<T>(Func<Task<T>> job) => DeviceHost.Run(job).GetAwaiter().GetResult();

        /// <summary>
        /// Blocks the test thread until the task started on the main thread completes;
        /// GetAwaiter().GetResult() rethrows the job's own exception rather than an
        /// AggregateException.
        /// </summary>
        internal static void OnMain(Func<Task> job) => DeviceHost.Run(job).GetAwaiter().GetResult();

        /// <summary>The rows of the app's SQLite store (in the current data folder) that <paramref name="sql"/> selects.</summary>
        internal static List<Dictionary<string, object>> Rows(string sql)
        {
            // The store's subfolder isn't fixed here, so the whole data folder is searched; Single
            // fails when the file is missing or found more than once.
            var file = Directory.GetFiles(DataFolder, "FocusBoxSQLite.db3", SearchOption.AllDirectories).Single();
            // ReadOnly keeps the test from changing the store the app has open, and Pooling=False
            // lets disposal close the file, with no pooled connection left on it when the app
            // restarts.
            using var connection = new SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue, StringComparer.OrdinalIgnoreCase));
            return rows;
        }

        [Fact]
        public void FirstStartCreatesDeviceStateSettingsAndDefaultContextOnce()
        {
            Start();
            // The first start must create exactly one device row, whose id matches the device's
            // id, which must not be empty.
            var device = Assert.Single(Rows("SELECT * FROM DeviceState"));
            Assert.Equal(DeviceParameters.DeviceId, device["id"]);
            Assert.NotEqual("", DeviceParameters.DeviceId);
            var settings = Assert.Single(Rows("SELECT * FROM Settings"));
            Assert.Equal(Data.Settings.Id, settings["id"]);
            Assert.Equal((long)Settings.Default.FocusedChunkMinutes, settings["FocusedChunkMinutes"]);
            var context = Assert.Single(Rows("SELECT * FROM Context"));
            Assert.Equal(ViewModel.AppData.DefaultContextName, context["Name"]);
            Assert.Equal(context["id"], Assert.Single(Data.Dashboard.FocusContexts).Id);

            // Restarting on the same folder must reuse the rows: no second device or settings row,
            // and the default context keeps its id.
            Start(DataFolder);

            Assert.Single(Rows("SELECT * FROM DeviceState"));
            Assert.Single(Rows("SELECT * FROM Settings"));
            Assert.Equal(context["id"], Assert.Single(Data.Dashboard.FocusContexts).Id);
            Assert.False(DeviceParameters.IsLoggedIn);
        }

        [Fact]
        public void SavedSettingsComeBackOnTheNextStart()
        {
            Start();
            var s = Data.Settings;
            // Every setting is moved off its default on the main thread before UpdateSettingsLocal
            // writes them, so a value that failed to load would show as a default.
            OnMain(() =>
            {
                s.BreakChunkMinutes = 12; s.LongBreakChunkMinutes = 30; s.ShortBreaksCount = 4; s.DistractedChunkPercent = 25;
                s.FocusedChunkMinutes = 45; s.TargetDailyFocusedHours = 3; s.PackingChunkMinutes = 2;
                s.IdleReminder = ReminderType.Disabled; s.FocusReminder = ReminderType.When_Chunk_Finished;
                s.IsSoundStartFocusEnabled = false; s.IsNotifyBreakFinishedEnabled = false; s.IsSoundPackedBoxEnabled = false;
                s.IsNotifyBrokenBoxEnabled = false; s.IsSoundInterruptFocusEnabled = false; s.IsNotifySoundsEnabled = false;
                s.IsSyncDeviceStateEnabled = false; s.IsNoPomodoroFlow = false;
                return Data.UpdateSettingsLocal();
            });

            Start(DataFolder);

            var r = Data.Settings;
            Assert.Equal((12, 30, 4, 25, 45, 3, 2), (r.BreakChunkMinutes, r.LongBreakChunkMinutes, r.ShortBreaksCount,
                r.DistractedChunkPercent, r.FocusedChunkMinutes, r.TargetDailyFocusedHours, r.PackingChunkMinutes));
            Assert.Equal((ReminderType.Disabled, ReminderType.When_Chunk_Finished), (r.IdleReminder, r.FocusReminder));
            Assert.False(r.IsSoundStartFocusEnabled || r.IsNotifyBreakFinishedEnabled || r.IsSoundPackedBoxEnabled
                || r.IsNotifyBrokenBoxEnabled || r.IsSoundInterruptFocusEnabled || r.IsNotifySoundsEnabled
                || r.IsSyncDeviceStateEnabled || r.IsNoPomodoroFlow);
            // The same Id after the restart shows the row was updated in place rather than
            // replaced.
            Assert.Equal(s.Id, r.Id);
            // With IsNoPomodoroFlow saved as false, the restarted app must build the pomodoro
            // timer.
            Assert.IsType<PomodoroTimerModel>(Data.Timer);
        }

        [Fact]
        public void NextStartSumsStoredBoxesAndStepsByPeriod()
        {
            Start();
            var now = ViewModel.AppData.Now;
            // The box begins 25 minutes before now, or at midnight if that would fall on the day
            // before, so it always begins today; at 09:00 it begins at 08:35.
            var today = now.AddMinutes(-25) < now.Date ? now.Date : now.AddMinutes(-25);
            OnMain(async () =>
            {
                var context = Data.GetDefaultContext();
                Chunk Box(ChunkType type, DateTime begin, int minutes) =>
                    Chunk.Create(type, context, begin, begin.AddMinutes(minutes), 1200, minutes);
                // The trailing numbers are each item's Dordalia; the step adds 30 more, also
                // today.
                await Data.SaveLocal(Box(ChunkType.Focused, today, 20));                     // 100
                await Data.SaveLocal(Box(ChunkType.Distracted, now.AddDays(-10), 30));       // 50
                await Data.SaveLocal(Box(ChunkType.Focused, now.AddDays(-40), 40));          // 200
                await Data.SaveLocal(Box(ChunkType.Idle, now.AddDays(-2), 20));              // 10
                await Data.SaveLocal(step: new Step
                {
                    ContextId = context.Id, Name = "step", Dordalia = 30, IsCompleted = true,
                    CompleteTime = today.KindUtc(), CompleteTimeUTC = today, CreateTimeUTC = today,
                });
            });

            Start(DataFolder);

            var dashboard = Data.Dashboard;
            // The last thirty days leave out the 40-day-old box: 100 + 50 + 10 + 30 = 190.
            Assert.Equal(190, dashboard.LastThirtyDaysDordalia);
            // The total adds everything, 190 + 200 = 390; the step adds Dordalia but no count, so
            // there are 2 focused, 1 distracted and 1 idle.
            Assert.Equal((390, 2, 1, 1), (dashboard.Total.Dordalia, dashboard.Total.FocusCount, dashboard.Total.DistractedCount, dashboard.Total.IdleCount));
            // Today holds the 100 box and the 30 step, 130 in all, with one focus and no idle
            // chunk.
            Assert.Equal((130, 1, 0), (dashboard.Current.Dordalia, dashboard.Current.FocusCount, dashboard.Current.IdleCount));
            var context = Assert.Single(dashboard.FocusContexts);
            Assert.Equal(130, context.Current.Dordalia);
            // The box and the step are the two items of today's list.
            Assert.Equal(2, dashboard.Current.DordaliaItems.Count);
        }
    }
}
