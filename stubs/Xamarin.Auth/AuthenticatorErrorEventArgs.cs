// Stand-in for Xamarin.Auth (not served here): AuthenticatorErrorEventArgs.
using System;

namespace Xamarin.Auth
{
    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public AuthenticatorErrorEventArgs(Exception exception)
        {
            Message = exception.Message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }
}
