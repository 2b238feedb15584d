// The rules the timer jobs rest on: flows and timeouts, chunk lengths and Dordalia, settings lengths, the dashboard's
// progress sums (these without the running app); the long break after the short ones and the levels (in the app).
using System;
using System.Collections.Generic;
using System.Linq;
using FocusBox.Data;
using FocusBox.Extensions;
using FocusBox.Logic;
using FocusBox.ViewModel;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;
using static FocusBox.Tests.DatabaseTests;

namespace FocusBox.Tests
{
    /// <summary>
    /// Most cases check the flow, settings and dashboard models directly; the last two start the
    /// app because they need its timer, settings and store.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData(TimerState.Focused, null, TimerState.Packing)]
        [InlineData(TimerState.Packing, ChunkType.Distracted, TimerState.Idle)]
        [InlineData(TimerState.Break, null, TimerState.Idle)]
        [InlineData(TimerState.Idle, ChunkType.Idle, TimerState.Idle)]
        public void TimeoutMakesItsChunkAndNextState(TimerState state, ChunkType? chunk, TimerState next)
        {
            // A timeout only makes a chunk from packing (distracted) and idle (idle); focus times
            // out to packing, and break and idle time out to idle.
            Assert.Equal(chunk, Flow.GetCompletedChunkTypeForTimeout(state));
            Assert.Equal(next, Flow.GetNextTimerStateForTimeout(state));
        }

        [Theory]
        [InlineData(true, "carousel", TimerState.Idle, TimerState.Focused)]
        [InlineData(true, "carousel", TimerState.Focused, TimerState.Packing)]
        [InlineData(true, "carousel", TimerState.Packing, TimerState.Break)]
        [InlineData(true, "carousel", TimerState.Break, TimerState.Idle)]
        [InlineData(false, "carousel", TimerState.Packing, TimerState.Idle)]
        [InlineData(true, "finish", TimerState.Break, TimerState.Focused)]
        [InlineData(true, "finish", TimerState.Focused, TimerState.Idle)]
        [InlineData(true, "finish", TimerState.Packing, TimerState.Break)]
        [InlineData(false, "finish", TimerState.Packing, TimerState.Idle)]
        [InlineData(false, "finish", TimerState.Idle, TimerState.Focused)]
        [InlineData(true, "refuse", TimerState.Packing, TimerState.Break)]
        [InlineData(false, "refuse", TimerState.Packing, TimerState.Idle)]
        public void FlowGivesNextState(bool pomodoro, string move, TimerState from, TimerState expected)
        {
            // The same move differs by flow: packing goes to a break with pomodoro and to idle
            // without it.
            Flow flow = pomodoro ? PomodoroFlow.Instance : NonPomodoroFlow.Instance;
            var next = move == "carousel" ? flow.GetNextTimerStateForCarousel(from)
                : move == "finish" ? flow.GetNextTimerStateForUserFinish(from)
                : flow.GetNextTimerStateForRefusedAward();
            Assert.Equal(expected, next);
        }

        [Theory]
        [InlineData(TimerState.Focused, 0, 25)]
        [InlineData(TimerState.Packing, 0, 2)]
        [InlineData(TimerState.Idle, 0, Settings.Default.IdleChunkMinutes)]
        [InlineData(TimerState.Break, 0, 15)]
        [InlineData(TimerState.Break, 2, 7)]
        [InlineData(TimerState.NotActive, 0, 0)]
        public void ChunkLengthFollowsSettings(TimerState state, int shortBreakStreak, int minutes)
        {
            // With a streak of 0 the break is the long one (15), and with a streak of 2 the short
            // one (7); NotActive has no length.
            var settings = new SettingsModel
            {
                FocusedChunkMinutes = 25, PackingChunkMinutes = 2, BreakChunkMinutes = 7, LongBreakChunkMinutes = 15
            };
            Assert.Equal(TimeSpan.FromMinutes(minutes), settings.GetChunkLength(state, shortBreakStreak));
        }

        [Fact]
        public void StoppedFocusIsDistractedAfterItsShareOfTheFocusLength()
        {
            var settings = new SettingsModel { FocusedChunkMinutes = 30, DistractedChunkPercent = 75 };
            // 75% of 30 minutes is 22.5; the fraction is dropped, giving 22.
            Assert.Equal(22, settings.DistractedChunkMinutes);
        }

        // A timer snapshot taken `minutes` after the state started: the chunk's length, its Dordalia.
        [Theory]
        [InlineData(TimerState.Packing, ChunkType.Focused, 2, 31, 1800, 150)]
        [InlineData(TimerState.Focused, ChunkType.Distracted, 0, 15, 900, 25)]
        [InlineData(TimerState.Focused, ChunkType.Distracted, 0, 27, 1200, 33)]
        [InlineData(TimerState.Idle, ChunkType.Idle, 0, 20, 1200, 10)]
        public void ChunkLengthAndDordaliaFollowType(TimerState state, ChunkType type, int plusFive, int minutes, int seconds, int dordalia)
        {
            // A fixed start keeps the lengths independent of the clock.
            var start = new DateTime(2026, 3, 2, 9, 0, 0);
            var timer = new NoPomodoroTimerModel
            {
                CurrentContext = ContextModel.CreateEmpty(new DashboardModel()),
                TimerState = state,
                StartTime = start,
                ChunkLength = TimeSpan.FromMinutes(20 + 5 * plusFive),
                PlusFiveCount = plusFive,
            };
            timer.CurrentContext.Id = "c1";

            // A focused chunk packed with two +5s lasts its whole ChunkLength (20 + 10 = 30
            // minutes, 1800 s, 150 Dordalia) whatever time has passed; a distracted one lasts the
            // elapsed time (15 minutes, 900 s, 25) but no more than the chunk length (27 minutes
            // gives 1200 s, 33).
            var chunk = Chunk.Create(type, new ChunkData(timer, start.AddMinutes(minutes)), 1200, 20);

            Assert.Equal(seconds, chunk.LengthSeconds);
            Assert.Equal(dordalia, chunk.Dordalia);
            Assert.Equal("c1", chunk.ContextId);
            Assert.Equal(start, chunk.BeginTime);
        }

        /// <summary>
        /// A 20-minute chunk of context c1 with a fresh id unless seconds is given.
        /// </summary>
        static Chunk MakeChunk(ChunkType type, DateTime begin, int seconds = 1200) =>
            new Chunk { Id = Guid.NewGuid().ToString("N"), ContextId = "c1", ChunkType = type, BeginTime = begin, LengthSeconds = seconds };

        [Fact]
        public void ProgressAddsChunksOfItsPeriodAndRemovesThem()
        {
            var dashboard = new DashboardModel();
            var context = ContextModel.CreateEmpty(dashboard);
            context.Id = "c1";
            var today = dashboard.Current.DateFrom.AddHours(10);
            var focused = MakeChunk(ChunkType.Focused, today);
            // The focused (100) and distracted (33) chunks fall today; the idle one begins an hour
            // before the period, so it reaches only the totals.
            dashboard.AppendToProgressModels(focused, context, true);
            dashboard.AppendToProgressModels(MakeChunk(ChunkType.Distracted, today.AddHours(1)), context, true);
            dashboard.AppendToProgressModels(MakeChunk(ChunkType.Idle, dashboard.Current.DateFrom.AddHours(-1)), context, true);

            foreach (var current in new[] { dashboard.Current, context.Current })
            {
                // Today: 100 + 33 = 133 with 1 focus of 2 chunks, a productivity of 0.5.
                Assert.Equal((133, 1, 1, 0), (current.Dordalia, current.FocusCount, current.DistractedCount, current.IdleCount));
                Assert.Equal(0.5, current.Productivity);
            }
            foreach (var total in new[] { dashboard.Total, context.Total })
            {
                // The totals add the idle 10, giving 143 and 1 focus of 3 chunks.
                Assert.Equal((143, 1, 1, 1), (total.Dordalia, total.FocusCount, total.DistractedCount, total.IdleCount));
                Assert.Equal(1 / 3d, total.Productivity, 6);
            }

            // Passing false removes the chunk: 133 - 100 = 33, and with no focus left productivity
            // drops to 0.
            dashboard.AppendToProgressModels(focused, context, false);

            Assert.Equal((33, 0), (dashboard.Current.Dordalia, dashboard.Current.FocusCount));
            Assert.Equal((43, 0), (context.Total.Dordalia, context.Total.FocusCount));
            Assert.Equal(0, dashboard.Current.Productivity);
        }

        [Fact]
        public void LoadedProgressTakesOnlyItsContextAndPeriodAndKeepsTheListInStep()
        {
            var dashboard = new DashboardModel();
            var day = dashboard.Current.DateFrom;
            var items = new[]
            {
                DordaliaItem.FromChunk(MakeChunk(ChunkType.Focused, day.AddHours(9)), null, null),
                DordaliaItem.FromChunk(MakeChunk(ChunkType.Idle, day.AddHours(-2)), null, null),
                DordaliaItem.FromChunk(MakeChunk(ChunkType.Focused, day.AddDays(1)), null, null),
                DordaliaItem.FromChunk(new Chunk { Id = "x", ContextId = "c2", ChunkType = ChunkType.Focused, BeginTime = day.AddHours(8), LengthSeconds = 1200 }, null, null),
                DordaliaItem.FromStep(new Step { Id = "s", ContextId = "c1", Dordalia = 40, CreateTimeUTC = day.AddHours(11) }),
            };
            var progress = new ProgressModel(day, PeriodType.Day);

            // Only c1's items inside the day count: the 9:00 box (100) and the step (40) give 140;
            // the earlier idle, the next day's box and c2's box are skipped.
            progress.LoadProgressFromDordalia(items, "c1");

            Assert.Equal((140, 1, 0), (progress.Dordalia, progress.FocusCount, progress.IdleCount));
            Assert.Equal(new[] { items[0], items[4] }, progress.DordaliaItems);

            var later = MakeChunk(ChunkType.Distracted, day.AddHours(12));
            dashboard.Current.LoadProgressFromDordalia(items, "c1");
            // A null context is accepted; the appended chunk goes to the front of the list, and
            // removing it restores the loaded list.
            dashboard.AppendToProgressModels(later, null, true);
            Assert.Equal(later.Id, dashboard.Current.DordaliaItems[0].ChunkId);
            dashboard.AppendToProgressModels(later, null, false);
            Assert.Equal(new[] { items[0], items[4] }, dashboard.Current.DordaliaItems);
        }

        [Fact]
        public void PomodoroGivesALongBreakAfterTheSetNumberOfShortOnes()
        {
            Start();
            var breaks = DeviceHost.Run(() =>
            {
                var settings = AppHarness.AppData.Settings;
                settings.ShortBreaksCount = 2;
                settings.BreakChunkMinutes = 7;
                settings.LongBreakChunkMinutes = 25;
                // IsTest, and the timer is installed as AppData.Timer so that it reads the
                // settings just changed.
                var timer = new PomodoroTimerModel { IsTest = true, CurrentContext = AppHarness.AppData.GetDefaultContext() };
                AppHarness.AppData.Timer = timer;
                var lengths = new List<double>();
                var time = ViewModel.AppData.Now;
                for (int i = 0; i < 4; i++)
                {
                    timer.StartTimer(TimerState.Focused, time);
                    timer.StartTimer(TimerState.Packing, time);
                    timer.StartTimer(TimerState.Break, time);
                    lengths.Add(timer.ChunkLength.TotalMinutes);
                }
                return lengths;
            });
            // Two short breaks of 7, then the long one of 25, after which the count starts again
            // with a short one.
            Assert.Equal(new double[] { 7, 7, 25, 7 }, breaks);
        }

        [Fact]
        public void EnoughDordaliaRaisesTheLevelOnceAndKeepsIt()
        {
            Start();
            var data = AppHarness.AppData;
            var changes = new List<LevelChangedEventArgs>();
            // The handler is subscribed from the test thread and counts every level change.
            data.Settings.LevelChanged += (sender, e) => changes.Add(e);
            var context = DeviceHost.Run(() => data.GetDefaultContext());
            void Add(int seconds) => DeviceHost.Run(() =>
                data.Dashboard.AppendToProgressModels(MakeChunk(ChunkType.Focused, ViewModel.AppData.Now, seconds), context, true));

            // 5988 seconds is 499 Dordalia, one short of the next level.
            Add(5988);
            Assert.Equal((499, 1), (data.Dashboard.Total.Dordalia, data.Settings.CurrentLevel.Order));
            Assert.Empty(changes);

            // 12 seconds more adds 1 Dordalia, making 500, which raises the level from 1 to 2
            // once.
            Add(12);
            var change = Assert.Single(changes);
            Assert.Equal((1, 2), (change.PreviousLevel.Order, change.NewLevel.Order));

            // 36000 seconds (3000 Dordalia) reach level 3 with one more event, not one per level
            // passed.
            Add(36000);
            Assert.Equal(3, data.Settings.CurrentLevel.Order);
            Assert.Equal(2, changes.Count);
            // The level is written to the store, which the wait reads as a long, and it must
            // survive the restart.
            WaitFor(() => Equals(Rows("SELECT Level FROM Settings").Single()["Level"], 3L), "the level in the store");

            Start(DataFolder);
            Assert.Equal(3, AppHarness.AppData.Settings.CurrentLevel.Order);
        }
    }
}
