namespace FocusBox.Data
{
    /// <summary>
    /// Outcome of an authentication attempt. InProgress is first, so it is the default value.
    /// </summary>
    public enum AuthorizationResult
    {
        InProgress,
        Successful,
        UnfinishedAuthorization,
        Failure
    }
}
