/*
 * Carries a message and its inner cause, and is declared in FocusBox.Exceptions.
 */
using System;

namespace FocusBox.Exceptions
{
    public class MsStoreNoOpException : Exception
    {
        public MsStoreNoOpException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
