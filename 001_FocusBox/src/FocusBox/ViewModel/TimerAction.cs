/*
 * View model for one action button of the timer page: its text, icon, colour, command and
 * visibility. Each Config method picks a preset and hands it to the private Configure. Configure
 * replaces all five bindable values and raises a change notification for each, so a bound button
 * redraws at once. The commands call back into the page passed to the constructor. They change
 * state, refuse the award, move the explanation on, or show a tooltip or custom break over the
 * page's timer grid.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FocusBox.Controls.Tooltips;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Resx;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// One of the two action buttons of the timer page
    /// </summary>
    public class TimerAction : INotifyPropertyChanged
    {
        private readonly TimerPage page;

        public event PropertyChangedEventHandler PropertyChanged;

        public TimerAction(TimerPage page)
        {
            this.page = page;
        }

        public string Text { get; private set; }

        public string Icon { get; private set; }

        public Color Color { get; private set; }

        public ICommand Command { get; private set; }

        public bool IsVisible { get; private set; }

        public void ConfigStartFocus()
        {
            // ConfigStopFocus and ConfigPackBox use this same page callback; only the look
            // differs.
            Configure(AppResources.TimerState_Focused, ImageSourceName.FocusImageSource, Colors.FocusColor, () => page.OnStateChangeTapped());
        }

        public void ConfigStartBreak()
        {
            // The break button opens a custom break control for the page's timer instead of
            // calling the state change.
            Configure(AppResources.TimerState_Break, ImageSourceName.BreakImageSource, Colors.BreakColor,
                () => new CustomBreak(page.Timer).Show(page.TimerGrid));
        }

        public void ConfigAddStep()
        {
            Configure(TooltipResources.CreateNewStep_New_Step, ImageSourceName.AddStepImageSource, Colors.FocusColorAlt,
                () => TooltipControl.CreateNewStepTooltip(page).Show(page.TimerGrid));
        }

        public void ConfigStopFocus()
        {
            Configure(AppResources.Stop, ImageSourceName.IdleImageSource, Colors.IdleColor, () => page.OnStateChangeTapped());
        }

        public void ConfigCompleteStep()
        {
            ConfigCompleteStep(Colors.FocusColorAlt);
        }

        /// <summary>
        /// A white button gets the black flag, any other colour the white one
        /// </summary>
        public void ConfigCompleteStep(Color color)
        {
            // Only an exact match with Color.White counts, so near-white colours still get the
            // white icon.
            var icon = color.Equals(Color.White) ? ImageSourceName.CompleteStepBlackImageSource : ImageSourceName.CompleteStepWhiteImageSource;
            Configure(TooltipResources.COMPLETE, icon, color,
                () => TooltipControl.CreateCompleteStepTooltip(page.Timer).Show(page.TimerGrid));
        }

        public void ConfigInterruptStep()
        {
            Configure(TooltipResources.InterruptStep_STOP_FOCUS, ImageSourceName.InterruptStepImageSource, Colors.IdleColor,
                () => TooltipControl.CreateInterruptStepTooltip(page).Show(page.TimerGrid));
        }

        /// <summary>
        /// Packs the box: the text is the award, the dordalia of the focused box
        /// </summary>
        public void ConfigPackBox(ITimerModel timer)
        {
            // The award length is the focused chunk minutes plus the focused overtime minutes, in
            // seconds; for example, 25 plus 5 gives 1800 seconds. The cast drops any fractional
            // second.
            var lengthSeconds = (int)(60 * (timer.Settings.FocusedChunkMinutes + timer.FocusedOvertimeMinutesLength));
            // A throwaway focused Chunk of that length is built only to read its Dordalia, so the
            // value comes from the Chunk's own calculation.
            var award = new Chunk { ChunkType = ChunkType.Focused, LengthSeconds = lengthSeconds }.Dordalia;
            Configure("+" + award, ImageSourceName.PackingImageSource, Colors.PackingButtonColor, () => page.OnStateChangeTapped());
        }

        public void ConfigureRefuseAward()
        {
            Configure(AppResources.Cancel, ImageSourceName.RefuseAwardImageSource, Colors.IdleColor, () => page.RefuseAward());
        }

        /// <summary>
        /// The explanation wizard's button; its icon shows the state that is explained
        /// </summary>
        public void ConfigureExplainNextFlow(TimerState newState)
        {
            Configure(AppResources.GotIt, TimerStateToContainerImageConverter.GetImageSource(newState), Colors.MainButtonColor, () => page.ShowNextExplanation());
        }

        public void Hide()
        {
            // Text, icon, colour and command keep their last values.
            IsVisible = false;
            OnPropertyChanged(nameof(IsVisible));
        }

        /// <summary>
        /// Every property is set before any notification is raised, so a listener reacting to one
        /// change already sees the whole new configuration. A new Command object is created on each
        /// call.
        /// </summary>
        private void Configure(string text, string icon, Color color, Action action)
        {
            Text = text;
            Icon = icon;
            Color = color;
            Command = new Command(action);
            IsVisible = true;
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(Command));
            OnPropertyChanged(nameof(IsVisible));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
