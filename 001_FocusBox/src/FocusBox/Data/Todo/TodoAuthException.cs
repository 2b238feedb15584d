/*
 * Carries a message and its inner cause; the only constructor takes both.
 */
using System;

namespace FocusBox.Data.Todo
{
    public class TodoAuthException : Exception
    {
        public TodoAuthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
