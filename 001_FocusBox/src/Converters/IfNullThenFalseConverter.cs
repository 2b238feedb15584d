/*
 * Returns false for null or an empty string and true for anything else, including whitespace-only
 * strings and non-string objects.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class IfNullThenFalseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && !(value is string text && text.Length == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
