/*
 * Exception for purchase failures, with a message-only constructor and one that wraps an inner
 * exception.
 */
using System;

namespace FocusBox.Store
{
    public class PurchaseException : Exception
    {
        public PurchaseException(string message) : base(message)
        {
        }

        public PurchaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
