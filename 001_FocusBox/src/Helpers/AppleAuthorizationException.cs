/*
 * Exception type that only passes a message and an inner exception to its base.
 */
using System;

namespace FocusBox.Helpers
{
    public class AppleAuthorizationException : Exception
    {
        public AppleAuthorizationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
