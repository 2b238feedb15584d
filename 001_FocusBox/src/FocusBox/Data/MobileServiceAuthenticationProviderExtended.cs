namespace FocusBox.Data
{
    /// <summary>
    /// The Azure SDK's MobileServiceAuthenticationProvider values in their order, plus Apple.
    /// </summary>
    public enum MobileServiceAuthenticationProviderExtended
    {
        MicrosoftAccount,
        Google,
        Twitter,
        Facebook,
        WindowsAzureActiveDirectory,
        Apple
    }
}
