/*
 * Gives the label text for a TimerState, through data binding via Convert or by direct calls to
 * the static GetText. GetText returns a localized resource string for each state. When a timer
 * model is passed during a break, it tells user breaks, long breaks and numbered short breaks
 * apart.
 */
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class TimerStateToTextConverter : IValueConverter
    {
        /// <summary>
        /// Looked up from the running App on each access; it is read only to get the short-break
        /// total for the count text.
        /// </summary>
        public static AppData AppData => (Application.Current as App)?.AppData;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetText((TimerState)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores its input and always returns NotActive.
            return TimerState.NotActive;
        }

        public static string GetText(TimerState timerState, ITimerModel timerModel = default)
        {
            switch (timerState)
            {
                case TimerState.Idle:
                    return AppResources.TimerState_Idle;

                case TimerState.Packing:
                    return AppResources.TimerState_Packing;

                case TimerState.Break:
                    // Without a model, break kinds can't be told apart, so the generic break label
                    // is used.
                    if (timerModel == default)
                    {
                        return AppResources.TimerState_Break;
                    }
                    else
                    {
                        switch (timerModel)
                        {
                            case NoPomodoroTimerModel _:
                                return AppResources.TimerState_UserBreak;

                            // This guarded case must stay above the unguarded PomodoroTimerModel
                            // case, or pomodoro user breaks would be labelled as long or short
                            // breaks.
                            case PomodoroTimerModel _ when timerModel.IsUserBreak:
                                return AppResources.TimerState_UserBreak;

                            case PomodoroTimerModel pomodoroTimerModel:
                                if (pomodoroTimerModel.ShortBreakStreak == 0)
                                {
                                    return AppResources.TimerState_LongBreak;
                                }
                                else
                                {
                                    // For example, a streak of 2 with ShortBreaksCount 4 gives the
                                    // short-break text followed by "2/4".
                                    return $"{AppResources.TimerState_ShortBreak} {pomodoroTimerModel.ShortBreakStreak}/{AppData.Settings.ShortBreaksCount}";
                                }

                            default:
                                return AppResources.TimerState_UserBreak;
                        }
                    }

                case TimerState.Focused:
                    return AppResources.TimerState_Focused;
            }
            // NotActive and any state without a case fall through to the enum name "NotActive",
            // which is not a localized string.
            return TimerState.NotActive.ToString();
        }
    }
}
