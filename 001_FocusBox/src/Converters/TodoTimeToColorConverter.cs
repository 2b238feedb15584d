/*
 * Colours a running time: black below 3 hours, PackingColor from 3 up to but not including 6
 * hours, and BadColor from 6 hours on.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    class TodoTimeToColorConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var runningTime = (TimeSpan)value;
            if (runningTime >= TimeSpan.FromHours(3) && runningTime < TimeSpan.FromHours(6))
            {
                return Colors.PackingColor;
            }
            if (runningTime >= TimeSpan.FromHours(6))
            {
                return Colors.BadColor;
            }
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, and converting back returns null.
            return null;
        }
    }
}
