/*
 * Holds the user's timer and notification settings for data binding. Each field starts from
 * Settings.Default, and TransferValuesFromDb later copies a stored Settings record in through the
 * property setters. Every setter goes through Set, which stores the value and raises
 * PropertyChanged only when the value differs. The setters of FocusedChunkMinutes and
 * DistractedChunkPercent also announce the properties computed from them, and CurrentLevel also
 * raises LevelChanged when it moves from one non-null level to another. GetChunkLength turns a
 * timer state into the length of its chunk from these values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Logic;

namespace FocusBox.ViewModel
{
    public class SettingsModel : INotifyPropertyChanged
    {
        private int breakChunkMinutes = Settings.Default.BreakChunkMinutes;
        private int longBreakChunkMinutes = Settings.Default.LongBreakChunkMinutes;
        private int shortBreaksCount = Settings.Default.ShortBreaksCount;
        private int distractedChunkPercent = Settings.Default.DistractedChunkPercent;
        private int focusedChunkMinutes = Settings.Default.FocusedChunkMinutes;
        private int targetDailyFocusedHours = Settings.Default.TargetDailyFocusedHours;
        private int packingChunkMinutes = Settings.Default.PackingChunkMinutes;
        private ReminderType idleReminder = Settings.Default.IdleReminder;
        private ReminderType focusReminder = Settings.Default.FocusReminder;
        private bool isSoundStartFocusEnabled = Settings.Default.SoundOnStartFocus;
        private bool isNotifyBreakFinishedEnabled = Settings.Default.NotifyBreakFinished;
        private bool isSoundPackedBoxEnabled = Settings.Default.SoundOnPackedBox;
        private bool isNotifyBrokenBoxEnabled = Settings.Default.NotifyBrokenBox;
        private bool isSoundInterruptFocusEnabled = Settings.Default.SoundOnInterruptFocus;
        private bool isNotifySoundsEnabled = Settings.Default.SoundsOnNotifyBox;
        private bool isSyncDeviceStateEnabled = Settings.Default.IsSyncDeviceStateEnabled;
        private bool isNoPomodoroFlow = Settings.Default.IsFlowWithoutBreaks;
        /// <summary>
        /// Unlike the other fields, this one has no default and starts as null, so the first level
        /// assigned is stored without a LevelChanged event.
        /// </summary>
        private Level currentLevel;
        private DateTime? trialStartDate;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<LevelChangedEventArgs> LevelChanged;

        /// <summary>
        /// A plain auto-property: changing Id raises no PropertyChanged.
        /// </summary>
        public string Id { get; set; }

        public int BreakChunkMinutes { get => breakChunkMinutes; set => Set(ref breakChunkMinutes, value); }

        public int LongBreakChunkMinutes { get => longBreakChunkMinutes; set => Set(ref longBreakChunkMinutes, value); }

        public int ShortBreaksCount { get => shortBreaksCount; set => Set(ref shortBreaksCount, value); }

        public int DistractedChunkPercent
        {
            get => distractedChunkPercent;
            set
            {
                Set(ref distractedChunkPercent, value);
                // DistractedChunkMinutes is computed from this percent, so its bindings are told
                // as well; this second notice goes out even when Set found the value unchanged.
                // Example: 25 focused minutes at 40 percent gives 25 * 40 / 100 = 10, and at 30
                // percent gives 750 / 100 = 7, because integer division truncates.
                OnPropertyChanged(nameof(DistractedChunkMinutes));
            }
        }

        public int FocusedChunkMinutes
        {
            get => focusedChunkMinutes;
            set
            {
                Set(ref focusedChunkMinutes, value);
                // Both computed properties read FocusedChunkMinutes, so both are re-announced
                // whenever it is assigned.
                OnPropertyChanged(nameof(DistractedChunkMinutes));
                OnPropertyChanged(nameof(StandardChunkLength));
            }
        }

        public int TargetDailyFocusedHours { get => targetDailyFocusedHours; set => Set(ref targetDailyFocusedHours, value); }

        public int PackingChunkMinutes { get => packingChunkMinutes; set => Set(ref packingChunkMinutes, value); }

        public ReminderType IdleReminder { get => idleReminder; set => Set(ref idleReminder, value); }

        public ReminderType FocusReminder { get => focusReminder; set => Set(ref focusReminder, value); }

        public bool IsSoundStartFocusEnabled { get => isSoundStartFocusEnabled; set => Set(ref isSoundStartFocusEnabled, value); }

        public bool IsNotifyBreakFinishedEnabled { get => isNotifyBreakFinishedEnabled; set => Set(ref isNotifyBreakFinishedEnabled, value); }

        public bool IsSoundPackedBoxEnabled { get => isSoundPackedBoxEnabled; set => Set(ref isSoundPackedBoxEnabled, value); }

        public bool IsNotifyBrokenBoxEnabled { get => isNotifyBrokenBoxEnabled; set => Set(ref isNotifyBrokenBoxEnabled, value); }

        public bool IsSoundInterruptFocusEnabled { get => isSoundInterruptFocusEnabled; set => Set(ref isSoundInterruptFocusEnabled, value); }

        public bool IsNotifySoundsEnabled { get => isNotifySoundsEnabled; set => Set(ref isNotifySoundsEnabled, value); }

        public bool IsSyncDeviceStateEnabled { get => isSyncDeviceStateEnabled; set => Set(ref isSyncDeviceStateEnabled, value); }

        public bool IsNoPomodoroFlow { get => isNoPomodoroFlow; set => Set(ref isNoPomodoroFlow, value); }

        public Level CurrentLevel
        {
            get => currentLevel;
            set
            {
                // The old value must be read before Set overwrites the field, or the event would
                // carry the new level twice.
                var previousLevel = currentLevel;
                // Set returns false for an equal level, so nothing fires. A null on either side
                // ends here too, after PropertyChanged has already been raised. Example: null to
                // the first level raises PropertyChanged only, while level 1 to level 2 raises
                // both events.
                if (!Set(ref currentLevel, value) || previousLevel == null || value == null)
                {
                    return;
                }
                LevelChanged?.Invoke(this, new LevelChangedEventArgs { PreviousLevel = previousLevel, NewLevel = value });
            }
        }

        public DateTime? TrialStartDate { get => trialStartDate; set => Set(ref trialStartDate, value); }

        /// <summary>
        /// Read from Settings.Default on every access rather than from a field, so
        /// TransferValuesFromDb never changes it and it raises no PropertyChanged.
        /// </summary>
        public int IdleChunkMinutes => Settings.Default.IdleChunkMinutes;

        public int IdleChunkSeconds => IdleChunkMinutes * 60;

        /// <summary>
        /// A focus interrupted after this many minutes is a distracted box
        /// </summary>
        public int DistractedChunkMinutes => FocusedChunkMinutes * DistractedChunkPercent / 100;

        public TimeSpan StandardChunkLength => TimeSpan.FromMinutes(FocusedChunkMinutes);

        /// <summary>
        /// A fixed 60, whatever the stored settings are.
        /// </summary>
        public double UserBreakChunkMaxMinutes => 60;

        public TimeSpan GetChunkLength(TimerState state, int shortBreakStreak = 0)
        {
            switch (state)
            {
                case TimerState.Idle:
                    return TimeSpan.FromMinutes(IdleChunkMinutes);
                case TimerState.Focused:
                    return TimeSpan.FromMinutes(FocusedChunkMinutes);
                case TimerState.Packing:
                    return TimeSpan.FromMinutes(PackingChunkMinutes);
                case TimerState.Break:
                    // Only a streak of exactly 0 picks the long break; any other value, negative
                    // ones included, gives BreakChunkMinutes. The default argument therefore
                    // yields the long break.
                    return TimeSpan.FromMinutes(shortBreakStreak == 0 ? LongBreakChunkMinutes : BreakChunkMinutes);
                default:
                    // Any state other than the four listed has a zero-length chunk.
                    return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The work is synchronous and the returned task is already complete. Because each value
        /// passes through its setter, listeners get one PropertyChanged for each value that differs
        /// from the current one.
        /// </summary>
        public Task TransferValuesFromDb(Settings settings)
        {
            Id = settings.Id;
            BreakChunkMinutes = settings.BreakChunkMinutes;
            LongBreakChunkMinutes = settings.LongBreakChunkMinutes;
            ShortBreaksCount = settings.ShortBreaksCount;
            DistractedChunkPercent = settings.DistractedChunkPercent;
            FocusedChunkMinutes = settings.FocusedChunkMinutes;
            TargetDailyFocusedHours = settings.TargetDailyFocusedHours;
            PackingChunkMinutes = settings.PackingChunkMinutes;
            IdleReminder = settings.IdleReminder;
            IsSoundStartFocusEnabled = settings.SoundOnStartFocus;
            FocusReminder = settings.FocusReminder;
            IsNotifyBreakFinishedEnabled = settings.NotifyBreakFinished;
            IsSoundPackedBoxEnabled = settings.SoundOnPackedBox;
            IsNotifyBrokenBoxEnabled = settings.NotifyBrokenBox;
            IsSoundInterruptFocusEnabled = settings.SoundOnInterruptFocus;
            IsNotifySoundsEnabled = settings.SoundsOnNotifyBox;
            IsSyncDeviceStateEnabled = settings.IsSyncDeviceStateEnabled;
            IsNoPomodoroFlow = settings.IsFlowWithoutBreaks;
            // A record with no level falls back to the first level's order. LevelChanged fires
            // here only when a level was already set before this call and the loaded one differs
            // from it.
            CurrentLevel = Level.GetByOrder(settings.Level ?? Level.FirstLevel.Order);
            return Task.CompletedTask;
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses static object.Equals, so two nulls count as equal and null against a value
            // counts as a change.
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Runs synchronously on the caller's thread; with no subscribers nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
