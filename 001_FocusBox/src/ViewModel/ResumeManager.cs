using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Extensions;
using FocusBox.Logic;
using FocusBox.Resx;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// Brings the timer up to date after the app slept or another device went on with the context:
    /// finds the chunks that were completed meanwhile and the state the timer is in now
    /// </summary>
    public class ResumeManager
    {
        /// <summary>
        /// Result of replaying the timer: the chunks completed meanwhile, plus the state and start
        /// time the timer has reached now.
        /// </summary>
        public class TimerStateChange
        {
            public List<Chunk> ChunksToAdd { get; } = new List<Chunk>();

            public TimerState NewState { get; set; }

            public DateTime NewStartTime { get; set; }
        }

        public static ResumeManager Instance { get; } = new ResumeManager();

        private ResumeManager()
        {
        }

        public bool IsResumeRunning { get; private set; }

        private AppData AppData => (Application.Current as App)?.AppData;

        /// <summary>
        /// Replays the timer flow from the last state saved in the device state up to now,
        /// at most for Settings.ActiveChunkResetTime
        /// </summary>
        public TimerStateChange GetStateChange(ContextModel context, DeviceState deviceState, SettingsModel settings)
        {
            // With no saved start time, replay starts from now, so no whole chunk can have ended
            // yet.
            var change = new TimerStateChange
            {
                NewState = deviceState.LastTimerState,
                NewStartTime = deviceState.LastTimerStartTime ?? AppData.Now,
            };
            // A timer that was not running has nothing to replay.
            if (change.NewState == TimerState.NotActive)
            {
                return change;
            }

            var now = AppData.Now;
            // LastChunkLength is in seconds; zero or less ends the loop before its first pass,
            // returning the saved state unchanged.
            var chunkLength = TimeSpan.FromSeconds(deviceState.LastChunkLength);
            var focusStart = deviceState.LastFocusChunkStart ?? change.NewStartTime;
            var plusFiveCount = deviceState.PlusFiveCount;
            var plusFiveLengthMinutes = AppData?.Timer?.PlusFiveLengthMinutes ?? 0;
            // The reset deadline is fixed from the saved start and does not move with each
            // replayed chunk: with a two-hour reset time and a start at 10:00, any chunk ending
            // after 12:00 stops the replay.
            var resetTime = change.NewStartTime + Settings.ActiveChunkResetTime;

            // Each pass consumes one chunk that has fully ended by now; a chunk still running
            // stays as the returned state and start time.
            while (chunkLength > TimeSpan.Zero && change.NewStartTime + chunkLength <= now)
            {
                var chunkEnd = change.NewStartTime + chunkLength;
                if (chunkEnd > resetTime)
                {
                    // too long ago: the flow is not replayed further, the timer starts anew
                    change.NewState = TimerState.Idle;
                    change.NewStartTime = now;
                    break;
                }
                var chunkType = Flow.GetCompletedChunkTypeForTimeout(change.NewState);
                if (chunkType.HasValue)
                {
                    // A distracted chunk spans from the start of focus, not from the start of its
                    // own state.
                    var chunkStart = chunkType == ChunkType.Distracted ? focusStart : change.NewStartTime;
                    change.ChunksToAdd.Add(Chunk.Create(chunkType.Value, context, chunkStart, chunkEnd,
                        settings.IdleChunkSeconds, settings.FocusedChunkMinutes, plusFiveCount, plusFiveLengthMinutes));
                    // The plus-five count belongs only to the first chunk created; later chunks
                    // get zero.
                    plusFiveCount = 0;
                }

                var nextState = Flow.GetNextTimerStateForTimeout(change.NewState);
                change.NewState = nextState;
                change.NewStartTime = chunkEnd;
                // A zero length from settings ends the loop on its next check.
                chunkLength = settings.GetChunkLength(nextState);
            }

            return change;
        }

        /// <summary>
        /// Adds the chunks of the change to the progress, the timer page and the database
        /// </summary>
        public async Task AddChunksCreatedDuringSleep(TimerStateChange change)
        {
            var appData = AppData;
            // While set, HandleResumeFromTimer returns at once; finally clears it even when saving
            // a chunk fails.
            IsResumeRunning = true;
            try
            {
                foreach (var chunk in change.ChunksToAdd)
                {
                    var context = appData.GetContextById(chunk.ContextId);
                    appData.HandleChunkComplete(chunk, context, context.CurrentTodoItem, context.CurrentStep);
                    await appData.SaveLocal(chunk, context, context.CurrentTodoItem, context.CurrentStep);
                    App.TraceCustomEvent(chunk.ChunkType + "ChunkAddedAfterSleep");
                }
            }
            finally
            {
                IsResumeRunning = false;
            }
            // Reached only when every chunk was added without an exception.
            await appData.SendDeviceActivity();
        }

        /// <summary>
        /// Resumes the context of the device state on the timer: asks whether the chunks completed meanwhile
        /// are to be added, then starts the timer in the state it has reached
        /// </summary>
        public async Task AskUserToAddChunksCreatedDuringSleep(ContextModel context, DeviceState deviceState, SettingsModel settings)
        {
            var timer = AppData.Timer;
            var change = GetStateChange(context, deviceState, settings);
            // The new timer state is applied whatever the user answers about the missed chunks.
            timer.ApplyStateChange(deviceState, change);

            if (change.ChunksToAdd.Any())
            {
                var message = string.Join(Environment.NewLine, change.ChunksToAdd.Select(c => $"{c.ChunkType} {c.BeginTimeUTC:t} - {c.EndTimeUTC:t}"));
                if (await App.DisplayAppConfirmAlert(TooltipResources.MissedChunks_Title, message, AppResources.Ok, AppResources.Cancel, nameof(AskUserToAddChunksCreatedDuringSleep)))
                {
                    await AddChunksCreatedDuringSleep(change);
                }
            }

            // A NotActive result is started as Idle from now.
            if (change.NewState == TimerState.NotActive)
            {
                change.NewState = TimerState.Idle;
                change.NewStartTime = AppData.Now;
            }
            timer.StartTimer(change.NewState, change.NewStartTime, null, false);
        }

        /// <summary>
        /// Called by the running timer shortly before its chunk ends: if another device went on with the
        /// timer meanwhile, this timer stops and the dashboard shows the other device's context
        /// </summary>
        public async void HandleResumeFromTimer()
        {
            var appData = AppData;
            // Skipped while another resume runs, when signed out, or when device-state sync is
            // off.
            if (IsResumeRunning || !DeviceParameters.IsLoggedIn || !appData.Settings.IsSyncDeviceStateEnabled)
            {
                return;
            }

            IsResumeRunning = true;
            try
            {
                if (await appData.LoadLastActiveDeviceData())
                {
                    var page = appData.Timer.Page;
                    // The tick is suspended even when no timer page is shown.
                    appData.Timer.SuspendTick();
                    if (page != null)
                    {
                        await page.ReturnToDashboard(false);
                    }
                }
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex);
            }
            finally
            {
                IsResumeRunning = false;
            }
        }
    }
}
