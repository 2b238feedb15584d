// Jobs that write what they do: a box the user finishes, the feature gates with billing that never pays, and the sync
// of a context and its box through the backend into a second device.
using System;
using System.Linq;
using System.Net.Http;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;
using static FocusBox.Tests.DatabaseTests;

namespace FocusBox.Tests
{
    public class StoreAndSyncTests
    {
        static AppData Data => AppHarness.AppData;

        // The timer is in `state`; the focus began `minutes` ago (packing began a minute ago).
        [Theory]
        [InlineData(TimerState.Packing, 21, ChunkType.Focused, 1200, 50)]
        [InlineData(TimerState.Focused, 12, ChunkType.Distracted, 720, 0)]
        [InlineData(TimerState.Focused, 3, null, 0, 0)]
        public void FinishedByUserRecordsTheBoxOfTheState(TimerState state, int minutes, ChunkType? type, int seconds, int stepBonus)
        {
            // `context` is declared outside the delegate so the asserts after it can read the
            // default context's totals and idle time.
            Start();
            ContextModel context = null;
            var step = new Step { Name = "step" };
            var chunk = OnMain(() =>
            {
                context = Data.GetDefaultContext();
                step.ContextId = context.Id;
                context.CurrentStep = step;
                // Now is read once, so the timer's start times and the ChunkData all use the same
                // instant and the expected lengths are exact: a focus begun 21 minutes ago with
                // packing begun 1 minute ago leaves 20 minutes, or 1200 seconds.
                var now = ViewModel.AppData.Now;
                var timer = (BaseTimerModel)Data.Timer;
                timer.CurrentContext = context;
                timer.TimerState = state;
                timer.LastFocusedTimerStart = now.AddMinutes(-minutes);
                timer.StartTime = state == TimerState.Packing ? now.AddMinutes(-1) : now.AddMinutes(-minutes);
                // A focused timer gets a 20-minute chunk, so the rows' 12-minute focus ends short
                // of it and is expected as a Distracted box of 720 seconds, while the 3-minute one
                // is expected to leave no box.
                timer.ChunkLength = TimeSpan.FromMinutes(state == TimerState.Packing ? 1 : 20);
                return Data.FinishChunkByUser(new ChunkData(Data.Timer, now), false);
            });

            // `chunk?.ChunkType` is null when no chunk came back, which matches the third row's
            // null type.
            Assert.Equal(type, chunk?.ChunkType);
            var rows = Rows("SELECT * FROM Chunk");
            if (type == null)
            {
                Assert.Empty(rows);
                // No Chunk row is written in this case. The 3 minutes (180 seconds) are expected
                // as the context's incomplete idle time, with a second below and five above as
                // slack.
                Assert.InRange(context.IncompleteIdleTime.TotalSeconds, 179, 185);
                Assert.Equal(0, Data.Dashboard.Total.Dordalia);
                return;
            }
            var row = Assert.Single(rows);
            // A single tuple compares three columns. ChunkType is stored as the enum's name and
            // LengthSeconds as a long.
            Assert.Equal((type.ToString(), (long)seconds, context.Id), ((string)row["ChunkType"], (long)row["LengthSeconds"], (string)row["ContextId"]));
            // The chunk's Dordalia is expected in both the dashboard total and the context total.
            // The step gets 50 only in the packing row, both in memory and in its Step table row.
            Assert.Equal(chunk.Dordalia, Data.Dashboard.Total.Dordalia);
            Assert.Equal(chunk.Dordalia, context.Total.Dordalia);
            Assert.Equal(stepBonus, step.Dordalia);
            Assert.Equal((long)stepBonus, Assert.Single(Rows("SELECT * FROM Step"))["Dordalia"]);
        }

        [Fact]
        public void ProFeaturesStayClosedWithoutAPaidPurchaseAndTheTrialEndsAtTheReportsLevel()
        {
            Start();
            var features = DependencyService.Get<IFeatureManager>();
            // Steps is on without being a trial feature, Synchronization is on only through the
            // trial, and PomodoroTimer starts off.
            Assert.True(features.FeatureIsActive(Feature.Steps) && !features.TrialFeatureIsActive(Feature.Steps));
            Assert.True(features.FeatureIsActive(Feature.Synchronization) && features.TrialFeatureIsActive(Feature.Synchronization));
            Assert.False(features.FeatureIsActive(Feature.PomodoroTimer));

            // The restore runs signed in, and the pair (0, 0) means billing reported no purchases
            // at all, so PomodoroTimer must stay closed.
            var restored = OnMain(async () =>
            {
                Assert.True(await Data.TrySignIn());
                return await Startup.ServiceProvider.GetService<IStoreService>().Restore();
            });
            Assert.Equal((0, 0), (restored.TotalPurchasesCount, restored.RestoredPurchasesCount));
            Assert.False(features.FeatureIsActive(Feature.PomodoroTimer));

            DeviceHost.Run(() => Data.Settings.CurrentLevel = Level.GetByOrder(6));
            // WaitFor polls for the trial to end after level 6 is set, rather than asserting at
            // once. Steps, which is not a trial feature, stays active.
            WaitFor(() => !features.FeatureIsActive(Feature.Synchronization), "the trial's end");
            Assert.True(features.FeatureIsActive(Feature.Steps));
        }

        [Fact]
        public void SignedInSyncMovesAContextAndItsBoxToASecondDevice()
        {
            Start();
            // A GUID in the name keeps the backend query from matching a context saved by an
            // earlier run against the same backend.
            var name = "synced " + Guid.NewGuid().ToString("N");
            var context = ContextModel.CreateEmpty(Data.Dashboard);
            context.Name = name;
            Chunk chunk = null;
            Assert.True(OnMain(async () =>
            {
                await Data.SaveLocal(context);
                var now = ViewModel.AppData.Now;
                // The box runs from 30 to 10 minutes ago, which is 20 minutes, and so has 1200
                // seconds.
                chunk = Chunk.Create(ChunkType.Focused, context, now.AddMinutes(-30), now.AddMinutes(-10), 1200, 20);
                await Data.SaveLocal(chunk);
                var signedIn = await Data.TrySignIn();
                await Data.PushRemoteTimerState();
                return signedIn;
            }));
            using (var http = new HttpClient())
            {
                // The backend is queried directly with the device's auth token, so the context
                // must have reached the server, not only the local store. `$top=1000` widens the
                // page the name is searched in.
                http.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
                Assert.Contains(name, http.GetStringAsync(BackendUrl + "/tables/Context?$top=1000").Result);
            }

            // A second start on the same backend stands in for the second device. The next assert
            // shows it lacks the context before any sync.
            Start(sameBackend: true);
            Assert.DoesNotContain(Data.Dashboard.FocusContexts, c => c.Name == name);
            OnMain(async () =>
            {
                Assert.True(await Data.TrySignIn());
                // Signing in and then syncing is what pulls the context and its box down to this
                // device.
                await Data.TrySyncAndLoadData(null);
            });

            Assert.Contains(Data.Dashboard.FocusContexts, c => c.Id == context.Id && c.Name == name);
            var row = Assert.Single(Rows($"SELECT * FROM Chunk WHERE ContextId = '{context.Id}'"));
            // The second device's row must keep the first device's chunk id and its 1200 seconds.
            Assert.Equal((chunk.Id, 1200L), ((string)row["id"], (long)row["LengthSeconds"]));
        }
    }
}
