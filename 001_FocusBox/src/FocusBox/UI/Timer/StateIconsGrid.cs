/*
 * Two icons side by side: the current timer state at full size, and the next state smaller and
 * faded. RotateStateIcons animates a change by fading the current icon out while sliding the next
 * one left, then swapping both sources and fading back in.
 */
using System.Threading.Tasks;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.ViewModel;
using Xamarin.Forms;

namespace FocusBox.Controls.Timer
{
    /// <summary>
    /// Icon of the timer state and, beside it, the icon of the state that follows
    /// </summary>
    public class StateIconsGrid : Grid
    {
        private readonly Image currentStateIcon = new Image { HeightRequest = 32, WidthRequest = 32, AutomationId = "CurrentStateIcon" };
        private readonly Image nextStateIcon = new Image { HeightRequest = 24, WidthRequest = 24, Opacity = 0.5, AutomationId = "NextStateIcon" };
        private ITimerModel timer;

        public StateIconsGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
            Children.Add(currentStateIcon);
            Children.Add(nextStateIcon);
            SetColumn(nextStateIcon, 1);
        }

        public void SetInitialState(ITimerModel timer)
        {
            this.timer = timer;
            ShowState(timer.TimerState);
        }

        public async Task RotateStateIcons(TimerState oldState, TimerState newState)
        {
            if (oldState == newState)
            {
                ShowState(newState);
                return;
            }

            // The fade-out and a 32-unit slide left run together for 150 ms; with the fade-in, a
            // change takes about 300 ms.
            await Task.WhenAll(currentStateIcon.FadeTo(0, 150), nextStateIcon.TranslateTo(-32, 0, 150));
            ShowState(newState);
            // The next icon jumps back to its column at once, already showing the new next state.
            nextStateIcon.TranslationX = 0;
            await currentStateIcon.FadeTo(1, 150);
        }

        private static ImageSource GetIcon(TimerState state) =>
            state == TimerState.NotActive ? null : TimerStateToContainerImageConverter.GetImageSource(state);

        private void ShowState(TimerState state)
        {
            // Falls back to BindingContext before SetInitialState has run; with no model, the next
            // icon is blank.
            var model = timer ?? BindingContext as ITimerModel;
            currentStateIcon.Source = GetIcon(state);
            nextStateIcon.Source = model == null ? null : GetIcon(model.GetNextTimerStateForCarousel(state));
        }

    }
}
