/*
 * Gives a timer state's background colour by delegating to the TimerState GetColor extension, so
 * bindings and code share one mapping; the value must be a TimerState.
 */
using FocusBox.Data;
using FocusBox.Extensions;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class TimerStateToBackgroundColorConverter : IValueConverter
    {
        public static Color GetColor(TimerState timerState)
        {
            return timerState.GetColor();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetColor((TimerState)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
