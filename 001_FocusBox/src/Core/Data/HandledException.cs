/*
 * Exception type that carries only a message, so catch blocks can tell it apart.
 */
using System;

namespace FocusBox.Data
{
    public class HandledException : Exception
    {
        public HandledException(string message) : base(message)
        { }
    }
}
