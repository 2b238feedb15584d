/*
 * Labels a time of day "today" if it is still ahead of AppData.Now's time of day, else "tomorrow":
 * at 14:00, 15:30 gives today, while 09:00 or exactly 14:00 gives tomorrow.
 */
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class TimeSpanToTodayTomorrowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (TimeSpan)value > AppData.Now.TimeOfDay
                ? XAMLResources.ScheduledContextSettings_Today
                : XAMLResources.ScheduledContextSettings_Tomorrow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
