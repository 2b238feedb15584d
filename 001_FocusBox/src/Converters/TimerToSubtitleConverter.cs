/*
 * Builds the timer subtitle from the current state's label, taken from
 * TimerStateToTextConverter.GetText with the shared AppData timer. A mm:ss remainder can follow
 * it, worked out from the bound TimeSpan and the settings.
 */
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class TimerToSubtitleConverter : IValueConverter
    {
        public AppData AppData => (Application.Current as App)?.AppData;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan remainder;
            if (AppData.Timer.TimerState == TimerState.Focused)
            {
                TimeSpan focusedChunkTimeSpan = TimeSpan.FromMinutes(AppData.Settings.FocusedChunkMinutes + AppData.Timer.FocusedOvertimeMinutesLength);
                // The chunk minus the focus span is the break share, and subtracting it from value
                // leaves the focus part. For example, a 30 min chunk with 25 focus minutes and 0
                // overtime gives a 5 min break, so a value of 12 min leaves 7 min.
                TimeSpan breakingTimeSpan = AppData.Timer.ChunkLength - focusedChunkTimeSpan;
                remainder = ((TimeSpan)value) - breakingTimeSpan;
            }
            else
            {
                remainder = (TimeSpan)value;
            }

            string resultText = TimerStateToTextConverter.GetText(AppData.Timer.TimerState, AppData.Timer);
            if (AppData.Timer.ShouldNotExplainFlow)
            {
                // The mm:ss format shows only minutes and seconds, so any whole hours are dropped
                // from the text.
                resultText += $" · {remainder:mm\\:ss}";
            }
            return resultText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimerState.NotActive;
        }
    }
}
