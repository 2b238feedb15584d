namespace FocusBox.Data
{
    /// <summary>
    /// There is no in-progress state. Reopening returns a task to NotStarted.
    /// </summary>
    public enum TodoTaskStatus
    {
        NotStarted,
        Completed
    }
}
