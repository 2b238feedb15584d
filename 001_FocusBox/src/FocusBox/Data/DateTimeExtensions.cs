/*
 * Date helpers that parse server dates and build labels for three-hour slots, week starts and week
 * spans.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace FocusBox.Data
{
    public static class DateTimeExtensions
    {
        public static DateTime ParseISODate(string s)
        {
            // RoundtripKind keeps the kind the string carries: a trailing Z gives Utc, an offset
            // gives Local, and neither gives Unspecified.
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// The date part of a JSON date or of an ISO date string ("yyyy-MM-dd..."), or null.
        /// </summary>
        public static DateTime? ParseDate(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token.Type == JTokenType.Date)
            {
                // A date Json.NET has already parsed loses its time and kind, so the result
                // matches the string branch.
                return DateTime.SpecifyKind(token.Value<DateTime>().Date, DateTimeKind.Unspecified);
            }

            var s = (string)token;
            // Only the first ten characters are parsed, so any time or zone suffix is ignored
            // rather than converted; a non-empty string shorter than ten characters makes
            // Substring throw.
            return string.IsNullOrEmpty(s)
                ? (DateTime?)null
                : DateTime.ParseExact(s.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static DateTime KindUtc(this DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        public static string GetHourIntervalString(this DateTime dateTime)
        {
            // Labels a three-hour slot that wraps past midnight: a time in hour 22 gives "22-01".
            return $"{dateTime:HH}-{dateTime.AddHours(3):HH}";
        }

        public static DateTime GetFirstDayOfWeek(this DateTime dateTime)
        {
            var firstDayOfWeek = (DayOfWeek)Settings.Default.FirstDayOfWeek;
            // Adding 7 before the modulo keeps the difference non-negative. With Monday as the
            // first day, a Sunday gives (7 + (0 - 1)) % 7 = 6, so the date moves back six days.
            var diff = (7 + (dateTime.DayOfWeek - firstDayOfWeek)) % 7;
            return dateTime.Date.AddDays(-diff);
        }

        public static string GetWeekString(this DateTime dateTime)
        {
            // Shows the seven days starting at this date as day.month, with both ends inclusive.
            return $"{dateTime:dd.MM}-{dateTime.AddDays(6):dd.MM}";
        }
    }
}
