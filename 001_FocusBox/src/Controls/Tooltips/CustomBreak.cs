/*
 * Builds a break tooltip on the timer's page that lets the user choose a break length and start
 * it. A slider runs from a minimum, 5 minutes for a PomodoroTimerModel and 15 for other models, up
 * to the settings' UserBreakChunkMaxMinutes. A label bound to the slider shows the chosen value.
 * The main button passes the slider value to StartUserBreak and then hides the tooltip. Models
 * other than PomodoroTimerModel also get a row of preset lengths, each starting a break directly.
 */
using FocusBox.Data;
using FocusBox.Resx;
using FocusBox.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Tooltips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomBreak : TooltipControl
    {
        public CustomBreak(ITimerModel timerModel):
            base(timerModel.Page, 
                XAMLResources.Timer_UserBreak_Part1,
                new FormattedString[] { XAMLResources.Timer_UserBreak_Part2, XAMLResources.Timer_UserBreak_Part3})
        {
            // This flag sets the slider minimum and decides whether the preset row is built.
            var pomodoro = timerModel is PomodoroTimerModel;

            int breakMinLength = pomodoro ? 5 : 15;

            // The slider starts at 20 minutes.
            var breakLengthSlider = new Slider()
            {
                WidthRequest = 250,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Maximum = timerModel.Settings.UserBreakChunkMaxMinutes,
                Minimum = breakMinLength,
                Value = 20,
                MaximumTrackColor = Color.LightGray,
                MinimumTrackColor = Color.Black,
                ThumbColor = Colors.MainButtonColor
            };

            var breakLengthLabel = new Label()
            {
                BindingContext = breakLengthSlider
            };

            // The "{0:0." format shows no decimals, so a slider value of 17.6 displays as "18".
            breakLengthLabel.SetBinding(Label.TextProperty, "Value", stringFormat: "{0:0.}");

            var sliderStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
            };
            sliderStack.Children.Add(new Label() { Text = XAMLResources.Timer_UserBreak_BreakLength });
            sliderStack.Children.Add(breakLengthLabel);
            sliderStack.Children.Add(new Label() { Text = XAMLResources.Timer_min });


            // The caption row is added before the slider, so it sits above it.
            AddControl(sliderStack);
            AddControl(breakLengthSlider);

            AddMainButton(TooltipResources.CompleteStep_START_BREAK, Colors.MainButtonColor, () =>
            {
                // The raw double from the slider is passed, so 17.6 is sent even though the label
                // shows "18".
                timerModel.StartUserBreak(breakLengthSlider.Value);

                Hide(this, EventArgs.Empty);
            });

            // Pomodoro models end here and get no preset buttons.
            if (pomodoro)
                return;

            var buttonStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0,8,0,0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Presets bypass the slider, so 5 and 10 start breaks shorter than the 15-minute
            // slider minimum.
            CreateBreakButton(timerModel, buttonStack, 5);
            CreateBreakButton(timerModel, buttonStack, 10);
            CreateBreakButton(timerModel, buttonStack, 15);
            CreateBreakButton(timerModel, buttonStack, 30);
            CreateBreakButton(timerModel, buttonStack, 45);

            AddControl(buttonStack);
        }

        /// <summary>
        /// Adds one tappable preset showing length; tapping it starts a break of that many minutes
        /// through ExecuteTooltipAction and hides the tooltip.
        /// </summary>
        private void CreateBreakButton(ITimerModel timerModel, StackLayout buttonStack, double length)
        {
            var label = new Label()
            {
                Text = length.ToString(),
                BackgroundColor = Colors.BreakColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 8, 0, 0),
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // The preset is a Label, so a tap recognizer is what makes it respond to touches.
            label.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ExecuteTooltipAction(() =>
                    {
                        timerModel.StartUserBreak(length);

                        Hide(this, EventArgs.Empty);
                    });
                })
            });

            buttonStack.Children.Add(label);
        }
    }
}
