namespace FocusBox.Data
{
    public static class AuthenticationResult
    {
        public const AuthorizationResult Success = AuthorizationResult.Successful;
    }
}
