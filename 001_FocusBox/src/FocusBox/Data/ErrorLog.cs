/*
 * Builds an error record from an exception, capturing its type, its message text from
 * ConvertExceptionToString, a UTC timestamp and the connectivity flag passed in by the caller.
 */
namespace FocusBox.Data
{
    using System;
    using FocusBox.Extensions;

    public class ErrorLog
    {
        public string Id { get; set; }

        public bool IsInternetConnected { get; set; }

        public DateTime ExceptionDateTime { get; set; }

        public string ExceptionType { get; set; }

        public string ExceptionMessage { get; set; }

        public static ErrorLog Create(Exception exception, bool isInternetConnected)
        {
            return new ErrorLog
            {
                Id = Guid.NewGuid().ToString("N"),
                ExceptionDateTime = DateTime.Now.ToUniversalTime(),
                ExceptionType = exception.GetType().ToString(),
                ExceptionMessage = exception.ConvertExceptionToString(),
                IsInternetConnected = isInternetConnected
            };
        }

    }
}
