/*
 * Picks the container image for a timer state: focused, packing and break each have their own
 * image, and any other state, such as NotActive, falls back to the idle image. GetImageSource is
 * static, so code outside bindings can share the mapping.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class TimerStateToContainerImageConverter : IValueConverter
    {
        /// <summary>
        /// The box the falling icons drop into
        /// </summary>
        public static readonly string BoxImage = ImageSourceName.FocusImageSource;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a TimerState; the unboxing cast throws for null or any other type.
            return GetImageSource((TimerState)value);
        }

        public static string GetImageSource(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Focused:
                    return ImageSourceName.FocusImageSource;
                case TimerState.Packing:
                    return ImageSourceName.PackingImageSource;
                case TimerState.Break:
                    return ImageSourceName.BreakImageSource;
                default:
                    return ImageSourceName.IdleImageSource;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
