/*
 * Colours a due date against today's date from AppData.Now: past dates get the bad colour, today
 * gets the packing colour and later dates are gray.
 */
using FocusBox.Data;
using FocusBox.ViewModel;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class DueDateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dueDate = (value as DateTime?)?.Date;
            // Only date parts are compared; a null or non-DateTime value makes both lifted
            // comparisons false, so it shows gray.
            if (dueDate < AppData.Now.Date)
            {
                return Colors.BadColor;
            }
            if (dueDate == AppData.Now.Date)
            {
                return Colors.PackingColor;
            }
            return Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
