namespace FocusBox.Data
{
    public enum AuthorizationResult
    {
        InProgress,
        Successful,
        Success = Successful,
        UnfinishedAuthorization,
        Failure
    }
}
