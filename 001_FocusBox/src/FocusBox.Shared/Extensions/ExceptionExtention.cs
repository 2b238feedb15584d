using System;

namespace FocusBox.Extensions
{
    /// <summary>
    /// расширение исключений
    /// </summary>
    public static class ExceptionExtention
    {
        /// <summary>
        /// Вернуть строковое представление исключения
        /// </summary>
        /// <param name="exeption"></param>
        /// <returns></returns>
        public static string ConvertExeptionToString(this Exception exeption)
        {
            var maxLength = 10000;
            var exceptionString = new System.Text.StringBuilder("Exception: ");
            exceptionString.AppendLine(exeption.GetType().FullName);
            exceptionString.AppendLine(exeption.Message);
            exceptionString.AppendLine("StackTrace: ");
            var stackTrace = exeption.StackTrace?.Length > maxLength / 2 ? exeption.StackTrace.Substring(0, maxLength / 2) : exeption.StackTrace;
            exceptionString.AppendLine(stackTrace);
            var inner = exeption.InnerException;
            while (inner != null && exceptionString.Length < maxLength)
            {
                exceptionString.AppendLine("InnerException: ");
                exceptionString.AppendLine(inner.GetType().FullName);
                exceptionString.AppendLine(inner.Message);
                exceptionString.AppendLine("StackTrace: ");
                var remainingStackTraceLenght = Math.Max(0, maxLength - exceptionString.Length);
                stackTrace = inner.StackTrace?.Length > remainingStackTraceLenght ? inner.StackTrace?.Substring(0, remainingStackTraceLenght) : inner.StackTrace;
                exceptionString.AppendLine(stackTrace);
                inner = inner.InnerException;
            }
            return exceptionString.ToString();
        }
    }
}
