/*
 * Shared state of a timer screen, bound to the view through PropertyChanged. Subclasses supply the
 * explanation text and the plus-five length, and they set the page and the two timer actions.
 * TimeLeft, StepTooLong and FocusedOvertimeMinutesLength are recomputed on each read from the
 * stored fields. OnPropertyChanged also raises TimeLeft whenever ChunkLength or TimePassed
 * changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FocusBox.Data;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    public abstract class BaseTimerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A one-second default that subclasses can read or replace.
        /// </summary>
        protected TimeSpan _startTimerDelay = TimeSpan.FromSeconds(1);

        private TimerState timerState;
        private DateTime startTime;
        private TimeSpan timePassed;
        private TimeSpan chunkLength;
        private ContextModel currentContext;
        private TimerAction firstAction;
        private TimerAction secondAction;
        private int plusFiveCount;
        private bool isTimerMute;
        private bool compactModeAvailable;
        private bool shouldExplainFlow;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string ExplainText { get; }

        public abstract int PlusFiveLengthMinutes { get; }

        /// <summary>
        /// Looked up from the running App on every read, and null when Application.Current is not
        /// an App; Settings and DeviceState need it to be non-null.
        /// </summary>
        public AppData AppData => (Application.Current as App)?.AppData;

        public SettingsModel Settings => AppData.Settings;

        public DeviceState DeviceState => AppData.DeviceState;

        public TimerPage Page { get; protected set; }

        public TimerState TimerState
        {
            get => timerState;
            set
            {
                timerState = value;
                OnPropertyChanged();
                // ExplainText is raised with each state change so bound text is read again.
                OnPropertyChanged(nameof(ExplainText));
            }
        }

        public DateTime StartTime
        {
            get => startTime;
            set
            {
                startTime = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan TimePassed
        {
            get => timePassed;
            set
            {
                timePassed = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan ChunkLength
        {
            get => chunkLength;
            set
            {
                chunkLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Goes negative once TimePassed exceeds ChunkLength: a 25-minute chunk with 27 minutes
        /// passed gives minus two minutes.
        /// </summary>
        public TimeSpan TimeLeft => ChunkLength - TimePassed;

        /// <summary>
        /// The current step has taken more than two focused boxes
        /// </summary>
        public bool StepTooLong
        {
            // Raises no change notification of its own, so a bound view sees a new value only when
            // it reads the property again.
            get
            {
                var step = CurrentContext?.CurrentStep;
                if (step == null || step.IsCompleted)
                {
                    return false;
                }
                // Only a running focus adds TimePassed. With 25-minute boxes the limit is 50
                // minutes, so 40 stored minutes plus 12 focused gives 52 and true, while the same
                // 40 minutes during a break gives false.
                var stepTime = TimeSpan.FromSeconds(step.LengthSeconds) + (TimerState == TimerState.Focused ? TimePassed : TimeSpan.Zero);
                return stepTime > TimeSpan.FromMinutes(2 * Settings.FocusedChunkMinutes);
            }
        }

        public DateTime LastFocusedTimerStart { get; set; }

        public bool IsUserBreak { get; set; }

        public int PlusFiveCount
        {
            get => plusFiveCount;
            set
            {
                plusFiveCount = value;
                OnPropertyChanged();
                // Raised here because the overtime length derives from the count: a count of 3
                // with a 5-minute length gives 15.
                OnPropertyChanged(nameof(FocusedOvertimeMinutesLength));
            }
        }

        public double FocusedOvertimeMinutesLength => PlusFiveCount * PlusFiveLengthMinutes;

        public int MissedPackingCounter { get; set; }

        public bool IsTimerMute
        {
            get => isTimerMute;
            set
            {
                isTimerMute = value;
                OnPropertyChanged();
            }
        }

        public bool CompactModeAvailable
        {
            get => compactModeAvailable;
            set
            {
                compactModeAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool ShouldExplainFlow
        {
            get => shouldExplainFlow;
            set
            {
                shouldExplainFlow = value;
                OnPropertyChanged();
                // The inverse flag is raised too, so views bound to either flag update.
                OnPropertyChanged(nameof(ShouldNotExplainFlow));
            }
        }

        public bool ShouldNotExplainFlow => !ShouldExplainFlow;

        public ContextModel CurrentContext
        {
            get => currentContext;
            set
            {
                currentContext = value;
                OnPropertyChanged();
            }
        }

        public TimerAction FirstAction
        {
            get => firstAction;
            protected set
            {
                firstAction = value;
                OnPropertyChanged();
            }
        }

        public TimerAction SecondAction
        {
            get => secondAction;
            protected set
            {
                secondAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has a public setter; SuspendTick only sets it to true, and this class never clears it.
        /// </summary>
        public bool IsTickSuspended { get; set; }

        /// <summary>
        /// Stops the running tick; it ends at its next call
        /// </summary>
        public void SuspendTick()
        {
            IsTickSuspended = true;
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // TimeLeft has no setter, so its change is raised whenever either of its two inputs is
            // set.
            if (name == nameof(ChunkLength) || name == nameof(TimePassed))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeLeft)));
            }
        }
    }
}
