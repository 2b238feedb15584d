/*
 * Turns an exception and its chain of inner exceptions into one text, with the type name, message
 * and stack trace of each. The length is held near 10000 characters: the outer stack trace is cut
 * to 5000, each inner trace is cut to the space that is left, and the loop stops once the text
 * reaches the limit. Headers and messages aren't counted in advance, so the result can go slightly
 * over 10000.
 */
using System;

namespace FocusBox.Extensions
{
    /// <summary>
    /// расширение исключений
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Вернуть строковое представление исключения
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string ConvertExceptionToString(this Exception exception)
        {
            var maxLength = 10000;
            var exceptionString = new System.Text.StringBuilder("Exception: ");
            exceptionString.AppendLine(exception.GetType().FullName);
            exceptionString.AppendLine(exception.Message);
            exceptionString.AppendLine("StackTrace: ");
            var stackTrace = exception.StackTrace?.Length > maxLength / 2 ? exception.StackTrace.Substring(0, maxLength / 2) : exception.StackTrace;
            exceptionString.AppendLine(stackTrace);
            var inner = exception.InnerException;
            while (inner != null && exceptionString.Length < maxLength)
            {
                exceptionString.AppendLine("InnerException: ");
                exceptionString.AppendLine(inner.GetType().FullName);
                exceptionString.AppendLine(inner.Message);
                exceptionString.AppendLine("StackTrace: ");
                // This is measured after the inner header and message are appended. For example,
                // if the builder holds 9200 characters, the inner trace is cut to 800 characters.
                // Once the builder reaches 10000 or more, the value is 0.
                var remainingStackTraceLength = Math.Max(0, maxLength - exceptionString.Length);
                stackTrace = inner.StackTrace?.Length > remainingStackTraceLength ? inner.StackTrace?.Substring(0, remainingStackTraceLength) : inner.StackTrace;
                exceptionString.AppendLine(stackTrace);
                inner = inner.InnerException;
            }
            return exceptionString.ToString();
        }
    }
}
