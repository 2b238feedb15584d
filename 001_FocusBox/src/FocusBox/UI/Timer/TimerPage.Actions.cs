using System;
using System.Threading.Tasks;
using FocusBox.Controls;
using FocusBox.Controls.Tooltips;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Data.Todo;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Forms;

namespace FocusBox
{
    public partial class TimerPage
    {
        private TooltipControl _completeTaskTooltip;

        public bool IsCompact => CollapsedView.IsVisible;

        #region Compact mode
        public async void Expand()
        {
            // Only the collapsed view can be expanded; a second call does nothing.
            if (!IsCompact)
            {
                return;
            }

            CollapsedView.IsVisible = false;
            await DependencyService.Get<IUIHelper>().EnterStandardMode();
        }

        private void OnExpand(object sender, EventArgs e)
        {
            Expand();
        }

        private async void OnCollapse(object sender, EventArgs e)
        {
            TooltipControl.HideAll();
            // Requests a 320 by 120 overlay. The collapsed view is shown only if the platform
            // accepted the mode switch, and it copies the page background so it does not look
            // transparent.
            if (await DependencyService.Get<IUIHelper>().EnterOverlayMode(320, 120))
            {
                CollapsedView.BackgroundColor = BackgroundColor;
                CollapsedView.IsVisible = true;
                App.TraceCustomEvent("CompactModeEntered");
            }
        }
        #endregion

        #region Timer flow
        public async void OnStateChangeTapped()
        {
            // The next state is derived from the state at tap time, before the chunk is finished
            // and the timer restarted.
            var newState = Timer.GetNextTimerStateForUserFinish(Timer.TimerState);
            await AppData.FinishChunkByUser(new ChunkData(Timer, AppData.Now));
            Timer.StartTimer(newState, AppData.Now);
        }

        public void RefuseAward()
        {
            // Chunk completion is handled before the next state is asked for.
            Timer.HandleChunkComplete();
            Timer.StartTimer(Timer.GetNextTimerStateForRefusedAward(), AppData.Now);
            App.TraceCustomEvent("AwardRefused");
        }

        public async void ShowNextExplanation()
        {
            var oldState = ExampleModel.TimerState;
            var newState = ExampleModel.GetNextTimerStateForCarousel(oldState);
            // The explanation carousel ends on Focused or NotActive. The real timer then becomes
            // the binding context, and the transition runs from the example state to the real one.
            if (newState == TimerState.Focused || newState == TimerState.NotActive)
            {
                DeviceParameters.TimerFlowExplained = true;
                Timer.ShouldExplainFlow = false;
                ExampleModel = null;
                BindingContext = Timer;
                InitCompactMode();
                App.TraceCustomEvent("TimerExplanationFinished");
                await HandleTimerStateChange(oldState, Timer.TimerState);
                return;
            }

            ExampleModel.TimerState = newState;
            await HandleTimerStateChange(oldState, newState);
        }

        private void OnAddFiveTapped(object sender, EventArgs e)
        {
            // Adding five minutes is only possible while packing.
            if (Timer.TimerState != TimerState.Packing)
            {
                return;
            }

            addFiveAnimation = Task.WhenAll(AddFiveLabel.TranslateTo(0, -40, 500), AddFiveMinStackLayout.FadeTo(0, 500));
            Timer.PlusFiveCount++;
            // Example: with a 25-minute focus setting and 10 overtime minutes, focus restarts as
            // 35 minutes. It keeps LastFocusedTimerStart, so the chunk continues instead of
            // starting over.
            var focusedMinutes = AppData.Settings.GetChunkLength(TimerState.Focused).TotalMinutes + Timer.FocusedOvertimeMinutesLength;
            Timer.StartTimer(TimerState.Focused, Timer.LastFocusedTimerStart, focusedMinutes);
            App.TraceCustomEvent("PlusFiveAdded");
        }
        #endregion

        #region Steps and tasks
        public async void CreateStep(string name)
        {
            // Blank or whitespace names create no step.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            TooltipControl.HideAll();
            var step = new Step
            {
                Name = name,
                ContextId = Timer.CurrentContext.Id,
                BeginTime = AppData.Now,
                CreateTimeUTC = AppData.Now
            };
            // The step is attached before the buttons are configured so they reflect it. The local
            // save comes before the device state is copied and pushed remotely.
            Timer.CurrentContext.CurrentStep = step;
            ConfigureButtons(Timer.TimerState);

            await AppData.SaveLocal(step: step);
            AppData.DeviceState.SetPropertiesFromTimer(Timer);
            await AppData.PushRemoteTimerState();
            App.TraceCustomEvent("StepCreated");
        }

        public void RemoveStep()
        {
            // LastActiveStepId is also cleared so the removed step is not brought back as active.
            // Nothing is saved or pushed here.
            Timer.CurrentContext.CurrentStep = null;
            AppData.DeviceState.LastActiveStepId = null;
            ConfigureButtons(Timer.TimerState);
            App.TraceCustomEvent("StepRemoved");
        }

        public void RemoveStepAndCreateNew()
        {
            RemoveStep();
            TooltipControl.CreateNewStepTooltip(this).Show(MainGrid);
        }

        private async Task CompleteStep()
        {
            // With no current step this returns without finishing the chunk, and callers still go
            // on to start their timer.
            var step = Timer.CurrentContext.CurrentStep;
            if (step == null)
            {
                return;
            }

            TooltipControl.HideAll();
            // The chunk is finished while the step is still current, before the step is marked
            // complete and detached.
            await AppData.FinishChunkByStepOrTaskComplete(new ChunkData(Timer, AppData.Now));
            step.IsCompleted = true;
            step.CompleteTime = step.CompleteTimeUTC = AppData.Now;
            Timer.CurrentContext.CurrentStep = null;
            await AppData.SaveLocal(step: step);
            DrawStep(step);
            App.TraceCustomEvent("StepCompleted");
        }

        public async void CompleteStepAndStartFocus()
        {
            await CompleteStep();
            Timer.StartTimer(TimerState.Focused, AppData.Now);
            TooltipControl.CreateNewStepTooltip(this).Show(MainGrid);
        }

        public async void CompleteStepAndStartBreak()
        {
            // Read before CompleteStep awaits. A running break keeps going and only its buttons
            // are refreshed.
            var isBreak = Timer.TimerState == TimerState.Break;
            await CompleteStep();
            if (isBreak)
            {
                ConfigureButtons(Timer.TimerState);
            }
            else
            {
                Timer.StartTimer(TimerState.Break, AppData.Now);
            }
        }

        public async void CompleteStepAndContinueBreak()
        {
            await CompleteStep();
            ConfigureButtons(Timer.TimerState);
        }

        public async void CompleteStepAndStartIdle()
        {
            await CompleteStep();
            Timer.StartTimer(TimerState.Idle, AppData.Now);
        }

        public async void CompleteStepAndCloseTimer()
        {
            await CompleteStep();
            await ReturnToDashboard();
        }

        public async void CompleteTodoAndCloseTimer()
        {
            // Captured before the awaits because the context's item is cleared afterwards.
            var todoItem = Timer.CurrentContext.CurrentTodoItem;
            TooltipControl.HideAll();
            // CompleteStep finishes the chunk itself, so the chunk is finished exactly once on
            // either path.
            if (Timer.CurrentContext.CurrentStep != null)
            {
                await CompleteStep();
            }
            else
            {
                await AppData.FinishChunkByStepOrTaskComplete(new ChunkData(Timer, AppData.Now));
            }

            try
            {
                // The item is marked completed and saved only when the provider reports success.
                // Failures are logged, and the page still returns to the dashboard.
                await TodoProvider.SendCompleted(todoItem, true, async isResultSuccess =>
                {
                    if (isResultSuccess)
                    {
                        todoItem.IsCompleted = true;
                        await AppData.SaveLocal(todoItem: todoItem);
                    }
                });
            }
            catch (Exception ex)
            {
                (Application.Current as App).LogError(ex);
            }

            Timer.CurrentContext.CurrentTodoItem = null;
            App.TraceCustomEvent("CompletedTaskFromTimer");
            await ReturnToDashboard();
        }

        public void ToggleCompleteTaskTooltip()
        {
            // Created once and reused, so Toggle can hide the same instance it showed.
            _completeTaskTooltip = _completeTaskTooltip ?? TooltipControl.CreateCompleteTaskTooltip(this);
            _completeTaskTooltip.Toggle(MainGrid);
        }
        #endregion

        #region Tooltips
        public void OnPackingTimeoutShowOrHideTooltip()
        {
            // Two or more missed packing windows switch to the stronger tooltip.
            var tooltip = Timer.MissedPackingCounter >= 2
                ? TooltipControl.CreateTwoMissedChunksTooltip(this)
                : TooltipControl.CreatePackingTimeoutTooltip(this);
            tooltip.Show(MainGrid);
        }

        public void ShowRateReminder(int focusCount)
        {
            // Shown on every tenth focus (10, 20, 30…), never on 0, and only when feedback is
            // available. A missing helper counts as unavailable.
            if (focusCount == 0 || focusCount % 10 != 0 || DependencyService.Get<IUIHelper>()?.IsFeedbackAvailable != true)
            {
                return;
            }

            TooltipControl.CreateRateReminderTooltip(this, TooltipResources.RateReminder_Message1 + "\n" + TooltipResources.RateReminder_Message2)
                .Show(MainGrid);
        }

        public void ToggleTooltipOnCanceledFocusAfterDistracted()
        {
            TooltipControl.CreateCanceledFocusAfterDistractedTooltip(this).Show(MainGrid);
        }

        public void ToggleTooltipOnCanceledFocusBeforeDistracted()
        {
            TooltipControl.CreateCanceledFocusBeforeDistractedTooltip(this).Show(MainGrid);
        }

        private void ShowRequestAlarmOrBatteryOptimizationPermissionTooltip()
        {
            var uiHelper = DependencyService.Get<IUIHelper>();
            if (Device.RuntimePlatform != Device.Android || uiHelper == null)
            {
                return;
            }

            // Battery optimisation is asked about first. The alarm permission is requested only
            // once that is granted, so at most one tooltip is shown per call.
            if (!uiHelper.IsIgnoreBatteryOptimizationsEnabled())
            {
                TooltipControl.CreateDisableBatteryOptimization(this).Show(MainGrid);
            }
            else if (!uiHelper.IsAlarmPermissionEnabled())
            {
                TooltipControl.CreateEnableAlarmPermission(this).Show(MainGrid);
            }
        }
        #endregion

        #region View
        private void InitAnimation()
        {
            TimeSource.Children.Clear();
            // Children are cleared so re-initialising does not stack old images. The image set is
            // chosen per call: negative while Idle, positive otherwise.
            _animation = new FallingImagesAnimation(
                TimeSource,
                TimeTarget,
                () => Timer.TimerState == TimerState.Idle ? NegativeImages : PositiveImages,
                () => Timer.TimerState == TimerState.Packing);
        }

        private void ShowBackgroundSync()
        {
            BlockUI();
            // Polls once a second while a resume is running. Returning false stops the timer after
            // unblocking.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (ResumeManager.Instance.IsResumeRunning)
                {
                    return true;
                }

                UnblockUI();
                return false;
            });
        }

        private void SetLightVisibility(TimerState newState)
        {
            PackingLight.IsVisible = newState == TimerState.Packing;
            // isLightBlinking prevents a second blink timer from starting while one runs.
            if (!PackingLight.IsVisible || isLightBlinking)
            {
                return;
            }

            isLightBlinking = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // Blinking stops once the light is hidden or the state leaves Packing. Opacity
                // alternates between 1 and 0.2 every 500 ms and ends at 1.
                isLightBlinking = PackingLight.IsVisible && Timer.TimerState == TimerState.Packing;
                PackingLight.Opacity = PackingLight.Opacity < 1 || !isLightBlinking ? 1 : 0.2;
                return isLightBlinking;
            });
        }

        private void SetTitle(TimerState newState)
        {
            Title = TimerStateToTextConverter.GetText(newState, Timer);
        }
        #endregion
    }
}
