/*
 * Upper-cases a bound string using the current culture's rules; null and non-string values give
 * null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class UpperCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
