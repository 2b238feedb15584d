/*
 * Highlights the scheduled context with the neutral colour; other contexts, null and
 * non-ContextModel values get a transparent background.
 */
using FocusBox.Data;
using FocusBox.ViewModel;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ScheduledContextToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ContextModel)?.IsScheduledContext == true ? Colors.NeutralColor : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
