namespace FocusBox.Data
{
    /// <summary>
    /// The value is the reminder interval in minutes.
    /// </summary>
    public enum ReminderType
    {
        Disabled = 0,
        Every_10_Minutes = 10,
        When_Chunk_Finished = -1
    }
}
