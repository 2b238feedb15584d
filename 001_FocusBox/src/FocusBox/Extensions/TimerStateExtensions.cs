using FocusBox.Data;
using Xamarin.Forms;

namespace FocusBox.Extensions
{
    public static class TimerStateExtensions
    {
        public static Color GetColor(this TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Focused:
                    return Colors.FocusColor;
                case TimerState.Packing:
                    return Colors.PackingColor;
                case TimerState.Break:
                    return Colors.BreakColor;
                // Any other state value gets the idle color.
                default:
                    return Colors.IdleColor;
            }
        }
    }
}
