/*
 * Runs a chunk-based timer that moves between idle, focus, packing and break states. StartTimer
 * sets the start time and length of a new chunk, plays the focus sound, schedules notifications,
 * saves the state locally and then pushes it remotely, and starts a repeating tick. Each tick
 * calls UpdateTime, which advances TimePassed. When the chunk length is reached, UpdateTime either
 * hands over to ResumeManager or finishes the chunk and calls StartTimer again with the next state
 * from Flow. A tick loop keeps firing only while the state is not Idle, the tick is not suspended
 * and StartTime still equals the start the loop was created with.
 */
using System;

using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Resx;
using Polly;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    public class NoPomodoroTimerModel : BaseTimerModel, ITimerModel, IWithTimerState
    {
        /// <summary>
        /// When true, StartRepeatedTask starts no platform timer, so ticks happen only when
        /// UpdateTime is called directly.
        /// </summary>
        public bool IsTest;

        public NoPomodoroTimerModel()
        {
            // Marks the tick as stopped until StartChunkTick first clears the flag.
            IsTickSuspended = true;
        }

        #region Properties

        /// <summary>
        /// There is no Break case here, so a Break state, as started by StartUserBreak, yields
        /// null.
        /// </summary>
        public override string ExplainText => TimerState switch
        {
            TimerState.Idle => AppResources.Timer_Explain_Idle,
            TimerState.Focused => AppResources.Timer_Explain_Focus,
            TimerState.Packing => AppResources.Timer_Explain_Pack,
            _ => null,
        };

        #endregion

        #region TimerAction Handling

        public void SetPage(TimerPage timerPage)
        {
            Page = timerPage;
            if (timerPage == null)
            {
                return;
            }
            FirstAction = new TimerAction(timerPage);
            SecondAction = new TimerAction(timerPage);
        }

        #endregion

        #region LogicStages

        public void StartTimer(TimerState timerState, DateTime startTime, double? overriddenChunkLengthMinutes = null, bool isStartByUser = true)
        {
            AppData.RegisterSessionEvent(); // start page reload

            // Captured before CalculateTimerStartConditions overwrites TimerState, so the page
            // receives both the old state and the new one.
            var initialTimerState = TimerState;
            CalculateTimerStartConditions(timerState, startTime, overriddenChunkLengthMinutes);
            OnTimerConditionsPropertyChanged();
            if (TimerState == TimerState.Focused && Settings.IsSoundStartFocusEnabled)
            {
                App.PlaySound(SoundType.StartedFocus, IsTimerMute);
            }
            // Must follow the calculation step because it reads the new StartTime and ChunkLength.
            AppData.ScheduleNotifications(TimerState, StartTime, ChunkLength);
            SaveTimerConditions(isStartByUser);
            // Passes the stored StartTime, already shifted for Idle, because the tick loop stops
            // as soon as StartTime no longer equals this value.
            StartChunkTick(timerState, StartTime);

            Page?.HandleTimerStateChange(initialTimerState, timerState);
            DependencyService.Get<IUIHelper>().UpdateTimerServiceNotification(TimerStateToTextConverter.GetText(TimerState), TimeLeft);
        }

        // Additional method is related to the fact, that some values should be overriden by UWP background task
        protected virtual void CalculateTimerStartConditions(TimerState timerState, DateTime startTime, double? overriddenChunkLengthMinutes = null)
        {
            var context = CurrentContext;
            if (timerState == TimerState.Idle)
            {
                AppData.RegisterSessionEvent($"IncompleteIdleTime {context.IncompleteIdleTime}");
                // Leftover idle time is applied by moving the start back. For example, 3 minutes
                // carried over makes an idle state started now show 3 minutes already passed.
                // Zeroing the value stops it from being applied twice.
                startTime -= context.IncompleteIdleTime;
                context.IncompleteIdleTime = TimeSpan.Zero;
            }

            TimerState = timerState;
            StartTime = startTime;
            TimePassed = AppData.Now - StartTime;

            if (timerState == TimerState.Focused)
            {
                LastFocusedTimerStart = StartTime;
            }

            // An override, such as the break length from StartUserBreak, takes precedence over the
            // Settings length for the state.
            ChunkLength = overriddenChunkLengthMinutes.HasValue
                            ? TimeSpan.FromMinutes(overriddenChunkLengthMinutes.Value)
                            : Settings.GetChunkLength(TimerState);
        }

        protected virtual void OnTimerConditionsPropertyChanged()
        {
            OnPropertyChanged(nameof(TimeLeft));
            OnPropertyChanged(nameof(TimePassed));
            OnPropertyChanged(nameof(StepTooLong));
        }

        private void SaveTimerConditions(bool isStartByUser)
        {
            var context = CurrentContext;
            context.LastActivityTime = StartTime;
            DeviceState.SetPropertiesFromTimer(this);
            // The remote push runs after the local save task. A user start pushes the full timer
            // state, while a timeout-driven restart (isStartByUser false) pushes only metadata.
            AppData.SaveLocal(null, context, null, null)
                .ContinueWith(t => isStartByUser ? AppData.PushRemoteTimerState() : AppData.PushRemoteMetaData());
        }

        // Chunk can be completed only when NoPomodoround started and possibly wasn't changed
        private void StartChunkTick(TimerState timerState, DateTime chunkStartTime)
        {
            IsTickSuspended = false;
            StartRepeatedTask(() =>
            {
                // Xamarin's Device.StartTimer repeats while the callback returns true. This loop
                // ends once the timer goes Idle, the tick is suspended, or a later StartTimer
                // replaces StartTime.
                bool fireAgain = TimerState != TimerState.Idle
                                    && chunkStartTime == StartTime
                                     && !IsTickSuspended;
                if (fireAgain)
                {
                    UpdateTime(timerState, chunkStartTime);
                }
                return fireAgain; // do not fire again if chunk completed
            });
        }

        private void StartRepeatedTask(Func<bool> tick)
        {
            if (IsTest)
            {
                return;
            }
            Device.StartTimer(_startTimerDelay, tick);
        }

        public void UpdateTime(TimerState initialTimerState, DateTime startTime)
        {
            var currentTime = AppData.Now;
            var calculatedTimePassed = currentTime - startTime;
            // Compares whole seconds so that updates happen about once per second. With TimePassed
            // at 10.2 s and 10.9 s elapsed, diff is 0 and the positive gap returns early; at 11.1
            // s diff is 1 and the update proceeds. A zero or negative gap, such as after the clock
            // moves back, also falls through and overwrites TimePassed.
            int diff = (int)calculatedTimePassed.TotalSeconds - (int)(TimePassed.TotalSeconds);
            if (diff < 1)
            {
                if (calculatedTimePassed.TotalSeconds - TimePassed.TotalSeconds > 0)
                {
                    return;
                }
            }
            TimePassed = calculatedTimePassed;
            if (calculatedTimePassed >= ChunkLength)
            {
                // The next chunk starts at this computed end rather than at the current time, so
                // any overrun carries over. For example, a 25-minute chunk that is ticked at 25
                // min 4 s starts the next chunk with 4 s already passed.
                var chunkEndTime = startTime + ChunkLength;

                var nextTimerState = Flow.GetNextTimerStateForTimeout(initialTimerState);
                var timerStateChange = ResumeManager.Instance.GetStateChange(CurrentContext, DeviceState, Settings);
                bool isNeedToAddBox = timerStateChange.ChunksToAdd.Count > 0;

                AppData.RegisterSessionEvent($"isNeedToAddBox, IsResumeRunning values: {isNeedToAddBox}, {ResumeManager.Instance.IsResumeRunning}");
                AppData.LogTracer.CollectLog($"isNeedToAddBox, IsResumeRunning values: {isNeedToAddBox}, {ResumeManager.Instance.IsResumeRunning}");
                // While a resume is running, chunks are due to be added and device sync is on, the
                // tick stops and the page returns to the dashboard without finishing this chunk.
                if (ResumeManager.Instance.IsResumeRunning && isNeedToAddBox && Settings.IsSyncDeviceStateEnabled)
                {
                    SuspendTick();

                    AppData.RegisterSessionEvent("Return to dashboard before sync");
                    Page?.ReturnToDashboard(false, "UpdateTime");
                    return;
                }

                // With more than one chunk to add, ResumeManager adds them and the timer restarts
                // with the state and start time that ResumeManager computed.
                if (timerStateChange.ChunksToAdd.Count > 1)
                {
                    SuspendTick();

                    AppData.RegisterSessionEvent($"Ask user to add new chunks. Count {timerStateChange.ChunksToAdd.Count}");
                    ResumeManager.Instance.AddChunksCreatedDuringSleep(timerStateChange).GetAwaiter();
                    StartTimer(timerStateChange.NewState, timerStateChange.NewStartTime);

                    return;
                }

                var chunkData = new ChunkData(this, chunkEndTime, initialTimerState);

                // A gap of 3 or more whole seconds since the last recorded TimePassed means ticks
                // were missed, so the chunk is not treated as finished at this moment.
                bool isChunkFinishedNow = diff < 3; // if suspended by OS - "offline"
                AppData.FinishChunkByTimeout(chunkData, isChunkFinishedNow);

                // Replacing StartTime stops this loop at its next tick, and the nested StartTimer
                // starts its own loop.
                StartTimer(nextTimerState, chunkEndTime, null, false);
            }
            // Raised even when no chunk ended, so bindings refresh on every processed tick.
            OnTimerConditionsPropertyChanged();
            if (Device.RuntimePlatform == Device.UWP)
            {
                if ((int)TimeLeft.TotalSeconds == 5)
                {
                    AppData.CancelScheduledNotification(NotificationType.TimerState);
                }
            }

            // These checks need exact whole-second matches, so a tick that skips that second
            // misses them.
            if ((int)TimeLeft.TotalSeconds == 120 || (int)TimeLeft.TotalSeconds == 20)
            {
                ResumeManager.Instance.HandleResumeFromTimer();
            }
        }

        public void StartUserBreak(double breakLength)
        {
            // The Idle ChunkData ending now is used only so that FinishChunkByUser saves state
            // before the break begins.
            var fakeChunkForCurrentState = new ChunkData(this, AppData.Now, TimerState.Idle); // only to properly save state
            AppData.FinishChunkByUser(fakeChunkForCurrentState, true);

            IsUserBreak = true;
            // breakLength is in minutes and replaces the Settings length for this break.
            StartTimer(TimerState.Break, AppData.Now, breakLength);
        }

        #endregion

        public void Reset()
        {
        }

        public void HandleChunkComplete()
        {
            // Clears the plus-five counter each time a chunk completes.
            PlusFiveCount = 0;
        }

        public override int PlusFiveLengthMinutes => 5;

        public TimerState GetNextTimerStateForCarousel(TimerState timerState)
        {
            return NonPomodoroFlow.Instance.GetNextTimerStateForCarousel(timerState);
        }

        public TimerState GetNextTimerStateForUserFinish(TimerState timerState)
        {
            return NonPomodoroFlow.Instance.GetNextTimerStateForUserFinish(timerState);
        }

        public TimerState GetNextTimerStateForRefusedAward()
        {
            return NonPomodoroFlow.Instance.GetNextTimerStateForRefusedAward();
        }

        public void ResumeTick()
        {
            // Restarts the tick loop for the current chunk. StartChunkTick clears IsTickSuspended
            // so the loop checks pass again.
            StartChunkTick(TimerState, StartTime);
        }
    }
}
