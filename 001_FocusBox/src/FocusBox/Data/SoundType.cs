namespace FocusBox.Data
{
    /// <summary>
    /// The lower-cased name is the sound file name.
    /// </summary>
    public enum SoundType
    {
        BrokenBox,
        IdleReminder,
        BreakEnded,
        FinishedFocus,
        InterruptedFocus,
        PackedBox,
        FocusReminder,
        CriticalPacking,
        StartedFocus
    }
}
