/*
 * Defines eleven exception types that callers can throw and catch by type, so a catch clause can
 * pick out one condition without reading message text. Each derives directly from
 * System.Exception, adds no state and has one constructor that passes its string on as the base
 * message.
 */
namespace FocusBox.Data
{
    using System;
    
    public class EmptyPnsHandleException : Exception
    {
        /// <summary>
        /// Only this message constructor exists, so throwing code must supply text, and no inner
        /// exception can be attached to carry a wrapped cause.
        /// </summary>
        public EmptyPnsHandleException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class SolvedSyncConflictException : Exception
    {
        public SolvedSyncConflictException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class ZeroSidException : Exception
    {
        public ZeroSidException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    /// <summary>
    /// Although its name lacks the Exception suffix, this type and the similar ones below are still
    /// Exception subclasses and are thrown and caught the same way.
    /// </summary>
    public class NotRegisteredFeature : Exception
    {
        public NotRegisteredFeature(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class CompleteTaskException : Exception
    {
        public CompleteTaskException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class DisplayAlertConflict : Exception
    {
        public DisplayAlertConflict(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class CollectedClientLogs : Exception
    {
        public CollectedClientLogs(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class AzureUserSidChangedException : Exception
    {
        public AzureUserSidChangedException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    public class AzureNotificationReceiveFromStub : Exception
    {
        public AzureNotificationReceiveFromStub(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }

    /// <summary>
    /// Like the others, it carries only a message string and no task data.
    /// </summary>
    public class TodoTasksException : Exception
    {
        public TodoTasksException(string ExceptionMessage) : base(ExceptionMessage)
        {
        }
    }
}
