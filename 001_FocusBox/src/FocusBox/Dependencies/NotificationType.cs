namespace FocusBox.Dependencies
{
    /// <summary>
    /// The values travel through Android intents: the receiver only shows ContextReminder (2),
    /// the others bring the app to the foreground.
    /// </summary>
    public enum NotificationType
    {
        TimerState = 0,
        TimerStateSleepMode = 1,
        ContextReminder = 2,
        ScheduledContextStart = 3,
        OnOtherOSAvailable,
        IsOngoing,
        ZeroTime,
        PushImportant,
        Warning
    }
}
