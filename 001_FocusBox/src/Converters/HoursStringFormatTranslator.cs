/*
 * Formats a number of hours as localized hours and minutes. Convert accepts any value that
 * Convert.ToSingle can turn into a float.
 */
using FocusBox.Resx;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class HoursStringFormatTranslator : IValueConverter
    {
        /// <summary>
        /// 0.5 -> "30 min", 2 -> "2 h"
        /// </summary>
        public static string HoursToHumanReadableFormat(float hours)
        {
            var time = TimeSpan.FromHours(hours);
            // Below one hour only minutes are shown and seconds are dropped: 0.01 h (36 s) gives
            // "0 min".
            if (time.TotalHours < 1)
            {
                return $"{time.Minutes} {XAMLResources.Timer_min}";
            }
            // Whole hours are truncated from TotalHours, and minutes follow only when they are
            // non-zero: 1.75 gives "1 h 45 min".
            var text = $"{(int)time.TotalHours} {XAMLResources.Timer_h}";
            if (time.Minutes > 0)
            {
                text += $" {time.Minutes} {XAMLResources.Timer_min}";
            }
            return text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HoursToHumanReadableFormat(System.Convert.ToSingle(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
