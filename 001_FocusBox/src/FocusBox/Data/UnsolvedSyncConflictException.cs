/*
 * Carries a message and the cause of a sync conflict that could not be resolved.
 */
using System;

namespace FocusBox.Data
{
    public class UnsolvedSyncConflictException : Exception
    {
        public UnsolvedSyncConflictException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
