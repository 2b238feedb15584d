/*
 * Drives the timer screen. Construction registers the page with the shared timer model and may
 * switch the page to a first-run example model. After that, each state change goes through
 * HandleTimerStateChange, which sets the action buttons, the title bar colors, the light, the
 * state icons and the falling-images animation together. BlockUI and UnblockUI lay a syncing
 * overlay over part of the grid. Leaving goes through a step check, an optional confirmation and
 * finishing the chunk, then ReturnToDashboard resets state, unregisters the page with
 * SetPage(null) and pops it.
 */
using FocusBox.Controls;
using FocusBox.Controls.Dashboard;
using FocusBox.Controls.Timer;
using FocusBox.Controls.Tooltips;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Extensions;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Microsoft.AppCenter.Analytics;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    public partial class TimerPage : ContentPage
    {
        #region Fields
        /// <summary>
        /// Created only on Android at API level 28 or lower, in the constructor; null on every
        /// other platform.
        /// </summary>
        private UnfreezeTimerStackLayout unfreezeTimerStack;
        private bool isLightBlinking = false;
        /// <summary>
        /// Rebuilt by InitAnimation whenever it is reset, and each cycle is told to keep going
        /// while the timer state is not NotActive.
        /// </summary>
        private FallingImagesAnimation _animation;
        /// <summary>
        /// Set only when the flow explanation is shown. It then becomes the page's BindingContext,
        /// and ConfigureButtons drives its actions instead of Timer's.
        /// </summary>
        public ITimerModel ExampleModel;
        /// <summary>
        /// Created lazily by BlockUI and reused afterwards. Its IsVisible also records whether it
        /// is currently a child of MainGrid.
        /// </summary>
        private LoadingFrame _syncFrame = null;
        private int wizardScreenIndex = 0;
        /// <summary>
        /// Awaited by ResetAddFiveButtonAnimation before the add-five controls are hidden, so a
        /// running animation is not cut off.
        /// </summary>
        private Task addFiveAnimation;
        private int tapCounter = 0;

        /// <summary>
        /// Being async void, callers cannot await the append. StyleId carries the chunk Id, and
        /// AutomationId is the chunk type name plus "ChunkIcon"; for example, a type X gives
        /// "XChunkIcon".
        /// </summary>
        public async void DrawChunk(Chunk chunk)
        {
            var image = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,
                StyleId = chunk.Id,
                Source = ChunkTypeToContainerImageConverter.GetImageSourceForChunkType(chunk.ChunkType),
                AutomationId = chunk.ChunkType.ToString() + "ChunkIcon"
            };

            await AppendIconToHistory(image, chunk.Dordalia);
        }

        /// <summary>
        /// Same flow as DrawChunk, but with a fixed step icon and no StyleId, so the icon carries
        /// no step id.
        /// </summary>
        public async void DrawStep(Step step)
        {
            var image = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,

                Source = "ic_step_24.png",
                AutomationId = "StepIcon"
            };

            await AppendIconToHistory(image, step.Dordalia);
        }

        /// <summary>
        /// Slides the history strip left when the new icon would not fit, then appends the icon
        /// with its Dordalia number below it. The position counts 28 units per existing child after
        /// a 100-unit lead. With 10 children and a width of 300, the location is 380 and the strip
        /// moves 80 to the left over 250 ms.
        /// </summary>
        private async Task AppendIconToHistory(Image chunkIcon, int dordalia)
        {
            var location = 100 + ChunksStackLayout.Children.Count * 28;
            bool isOverflow = location > ChunksStackLayout.Width;
            // Before the strip is laid out its Width is not positive, so no slide happens until it
            // has a real size.
            bool isViewAvailable = ChunksStackLayout.Width > 0;
            if (isOverflow && isViewAvailable)
            {
                await ChunksStackLayout.TranslateTo(
                    -(location - ChunksStackLayout.Width),
                    0, 250);
            }

            // The number under the icon; NoWrap keeps multi-digit values on one line.
            Label dordaliaLabel = new Label()
            {
                Text = dordalia.ToString(),
                FontSize = 12,
                LineBreakMode = LineBreakMode.NoWrap,

                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Gray
            };

            var stackIcon = new StackLayout
            {
                Children =
                {
                   chunkIcon,
                   dordaliaLabel
                }
            };

            // The icon has to be in the layout before its screen coordinates are read and the move
            // runs.
            ChunksStackLayout.Children.Add(stackIcon);

            var stackIconScreenCoordinates = stackIcon.GetScreenCoordinates();
            await stackIcon.MoveTo(stackIconScreenCoordinates);
        }
        #endregion
        #region Properties

        /// <summary>
        /// Looked up on every access from the running App. The properties below all go through it,
        /// so they need that App instance.
        /// </summary>
        public AppData AppData => (Application.Current as App)?.AppData;

        public ITimerModel Timer => AppData.Timer;
        public DashboardModel Dashboard => AppData.Dashboard;

        public Level CurrentLevel => AppData.CurrentLevel;



        public Grid TimerGrid => this.MainGrid;
        #endregion
        #region Constructor
        /// <summary>
        /// Order matters here. The model gets this page first, and the context is set before
        /// anything reads Timer.CurrentContext. InitializeComponent must run before
        /// ConfigureExplanationControls, which reaches named XAML controls through
        /// HandleTimerStateChange.
        /// </summary>
        public TimerPage(ContextModel currentContext) : base()
        {
            AppData.Timer.SetPage(this);
            Timer.CurrentContext = currentContext;
            InitCompactMode();
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            InitDebugToolbarItems();
            ConfigureExplanationControls();
            if (CurrentLevel.EnabledTasks && Timer.CurrentContext.CurrentTodoItem != null)
            {
                var todoInTimer = new Controls.Todo.TodoInTimer();
                TimerTitleBar.Children.Insert(0, todoInTimer);
            }
            var APIVersion = DependencyService.Get<IUIHelper>().GetAPIVersion();
            // Android with an API level of 28 or below; API 29, for example, skips this.
            if (Device.RuntimePlatform == Device.Android && APIVersion <= 28)
            {
                unfreezeTimerStack = new UnfreezeTimerStackLayout();
            }

            DependencyService.Get<IFirebase>().SetScreenView(this.GetType().Name);
        }

        /// <summary>
        /// The check is posted to the main thread, so it runs later than the constructor's current
        /// step. A missing helper or an unavailable overlay leaves CompactModeAvailable as it was,
        /// because this code only ever sets it to true.
        /// </summary>
        private void InitCompactMode()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DependencyService.Get<IUIHelper>()?.IsOverlayAvailable == true)
                {
                    Timer.CompactModeAvailable = true;
                }
            });
        }

        /// <summary>
        /// A property so the debug label can bind to it. The change has to be raised by hand, since
        /// the value lives in AppData.
        /// </summary>
        public DateTime Now
        {
            get { return AppData.Now; }
        }

        /// <summary>
        /// Debug mode only: adds three small gray labels to the grid's last row. One is a tappable
        /// Timeout label, and the other two show the app's current time and the timer's start time
        /// with the long time format {0:T}.
        /// </summary>
        private void InitDebugToolbarItems()
        {
            if (DeviceParameters.IsDebugMode)
            {
                var labelTimeOut = new Label
                {
                    AutomationId = "TimeOutButtonDebug",
                    Text = AppResources.Timeout,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 24, 20, 0),
                    FontSize = 10,
                };

                Label dateTimeNow = new Label
                {
                    AutomationId = "AppDataDateTimeNow",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 24, 20, 0),
                    FontSize = 10,
                };
                Binding binding = new Binding()
                {
                    Path = nameof(Now),
                    Source = this,
                    StringFormat = "Now {0:T}"
                };
                dateTimeNow.SetBinding(Label.TextProperty, binding);

                Label startedAt = new Label
                {
                    AutomationId = "StartedAt",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 24, 20, 0),
                    FontSize = 10,
                };
                binding = new Binding()
                {
                    Path = nameof(ITimerModel.StartTime),
                    Source = Timer,
                    StringFormat = "Started at {0:T}"
                };
                startedAt.SetBinding(Label.TextProperty, binding);

                MainGrid.Children.Add(labelTimeOut);
                Grid.SetRow(labelTimeOut, MainGrid.RowDefinitions.Count - 1);
                MainGrid.Children.Add(dateTimeNow);
                Grid.SetRow(dateTimeNow, MainGrid.RowDefinitions.Count - 1);
                MainGrid.Children.Add(startedAt);
                Grid.SetRow(startedAt, MainGrid.RowDefinitions.Count - 1);

                var labelTimeOutTapGesture = new TapGestureRecognizer();
                labelTimeOutTapGesture.Tapped += (sender, args) =>
                {
                    // Adds the timer's remaining TimeLeft to AppData.CurrentTimeOffset. The bound
                    // Now label is then refreshed by raising the change here.
                    AppData.CurrentTimeOffset += Timer.TimeLeft;
                    OnPropertyChanged(nameof(Now));
                };
                labelTimeOut.GestureRecognizers.Add(labelTimeOutTapGesture);
            }
        }

        /// <summary>
        /// Beyond the first level the flag is forced to true, so the explanation is never shown
        /// there.
        /// </summary>
        private void ConfigureExplanationControls()
        {

            if (CurrentLevel.Order != Level.FirstLevel.Order && !DeviceParameters.TimerFlowExplained)
            {
                DeviceParameters.TimerFlowExplained = true;
            }
            Timer.ShouldExplainFlow = !DeviceParameters.TimerFlowExplained;

            if (Timer.ShouldExplainFlow)
            {
                // The example model follows the real timer's kind: a NoPomodoroTimerModel gets the
                // variant without breaks. Both start Focused, and the NotActive-to-Focused
                // transition paints the page in that state. Compact mode is switched off during
                // the explanation.
                this.ExampleModel = Timer is NoPomodoroTimerModel
                                       ? new ExampleTimerModelWithoutBreaks(this) { TimerState = TimerState.Focused }
                                       : (ITimerModel)new ExampleTimerModel(this) { TimerState = TimerState.Focused };
                this.HandleTimerStateChange(TimerState.NotActive, TimerState.Focused);
                this.BindingContext = this.ExampleModel;
                Timer.CompactModeAvailable = false;
                App.TraceCustomEvent("ShowTimerExplanation");
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Does nothing while the timer is NotActive. Otherwise the overlay is shown at most once,
        /// because the IsVisible check stops it from being added to MainGrid a second time.
        /// </summary>
        public void BlockUI()
        {
            if (AppData.Timer.TimerState == TimerState.NotActive)
            {
                return;
            }
            if (_syncFrame == null)
            {
                _syncFrame = LoadingFrame.CreateSyncing(AppData);
                _syncFrame.IsVisible = false;
            }

            if (_syncFrame.IsVisible)
            {
                return;
            }

            _syncFrame.IsVisible = true;
            AddFrameToMainGrid(_syncFrame);
        }

        /// <summary>
        /// The reverse of BlockUI. It returns early when no overlay is showing, then restarts the
        /// animation and repaints the colors for the current state.
        /// </summary>
        public void UnblockUI()
        {
            if (_syncFrame == null || !_syncFrame.IsVisible)
            {
                return;
            }

            _syncFrame.IsVisible = false;
            RemoveFrameFromMainGrid(_syncFrame);
            ResetAnimation();
            ConfigureTitleBarAndBackground(this.Timer.TimerState);
        }

        private void RemoveFrameFromMainGrid(LoadingFrame view)
        {
            MainGrid.Children.Remove(view);
        }

        /// <summary>
        /// Placed in column 0 and spans rows 2 and 3.
        /// </summary>
        private void AddFrameToMainGrid(LoadingFrame view)
        {
            MainGrid.Children.Add(view);
            Grid.SetColumn(view, 0);
            Grid.SetRow(view, 2);
            Grid.SetRowSpan(view, 2);
        }

        /// <summary>
        /// If the collapsed view is visible, calls OnExpand with this page as sender.
        /// </summary>
        public void ExitCollapsedViewAfterSuspension()
        {
            if (CollapsedView.IsVisible)
            {
                OnExpand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the sync overlay first if a resume is running. Then it sets the icons, starts a
        /// fresh animation cycle that lasts while the timer is active, fixes the z-order, and
        /// finally offers the permission tooltip.
        /// </summary>
        public void Activate()
        {
            if (ResumeManager.Instance.IsResumeRunning)
            {
                ShowBackgroundSync();
            }

            SetInitialState();
            InitAnimation();
            _animation?.StartFallingCycle(() => Timer.TimerState != TimerState.NotActive);
            SetViewStackOrder();
            ShowRequestAlarmOrBatteryOptimizationPermissionTooltip();
        }

        /// <summary>
        /// Each RaiseChild puts that view on top, so later calls win. TimeLeftLabel is raised twice
        /// so that it ends above both TimeTarget and the stack layouts.
        /// </summary>
        private void SetViewStackOrder()
        {
            MainGrid.RaiseChild(TimeSource);
            MainGrid.RaiseChild(TimeTarget);
            // Only after TimeTarget
            MainGrid.RaiseChild(TimeLeftLabel);

            MainGrid.RaiseChild(AddFiveMinStackLayout);
            MainGrid.RaiseChild(MuteStackLayout);
            MainGrid.RaiseChild(AlwaysOnTopStackLayout);
            // Only after AlwaysOnTopStackLayout
            MainGrid.RaiseChild(TimeLeftLabel);
        }

        private void SetInitialState()
        {
            StateIconsGrid.SetInitialState(Timer);
        }

        public void StartUserBreak(double breakLength)
        {
            Timer.StartUserBreak(breakLength);
        }

        /// <summary>
        /// Buttons, colors and light are set synchronously. The animations are reset only after the
        /// icon rotation has been awaited.
        /// </summary>
        public async Task HandleTimerStateChange(TimerState oldState, TimerState newState)
        {
            ConfigureButtons(newState);
            ConfigureTitleBarAndBackground(newState);
            SetLightVisibility(newState);

            await StateIconsGrid.RotateStateIcons(oldState, newState);

            ResetAnimation();
            await ResetAddFiveButtonAnimation();
        }

        /// <summary>
        /// async void, so callers carry on while the new cycle runs. It returns at once if no
        /// animation was ever created; otherwise the old one is cancelled and stopped before
        /// InitAnimation rebuilds it.
        /// </summary>
        private async void ResetAnimation()
        {
            if (_animation == null)
            {
                return;
            }

            _animation.CancelAllAnimations();
            _animation.StopFallingCycle();
            InitAnimation();
            await _animation.StartFallingCycle(() => Timer.TimerState != TimerState.NotActive);
        }

        /// <summary>
        /// Applies only to non-Pomodoro timers on levels with Order 2 or higher; a level with Order
        /// 1, for example, returns at once.
        /// </summary>
        private async Task ResetAddFiveButtonAnimation()
        {
            if (Timer is PomodoroTimerModel || CurrentLevel.Order < 2)
            {
                return;
            }

            // In Packing, the add-five controls are stopped and put back to their resting
            // transform and shown. AddFiveLabelMini rests at 0.7 opacity.
            if (Timer.TimerState == TimerState.Packing)
            {
                AddFiveLabel.AbortAnimation("Reset animation");
                AddFiveMinStackLayout.AbortAnimation("Reset animation");
                AddFiveLabel.TranslationX = 0;
                AddFiveLabel.TranslationY = 0;
                AddFiveLabel.Scale = 1;
                AddFiveMinStackLayout.Opacity = 1;
                AddFiveMinStackLayout.IsVisible = true;
                AddFiveLabelMini.AbortAnimation("Reset animation");
                AddFiveLabelMini.TranslationX = 0;
                AddFiveLabelMini.TranslationY = 0;
                AddFiveLabelMini.Scale = 1;
                AddFiveLabelMini.Opacity = 0.7;
                AddFiveLabelMini.IsVisible = true;
            }
            else
            {
                // In every other state they are hidden, but a pending add-five animation is
                // awaited first.
                if (addFiveAnimation != null && addFiveAnimation.Status != TaskStatus.RanToCompletion) await addFiveAnimation;
                AddFiveMinStackLayout.IsVisible = false;
                AddFiveLabelMini.IsVisible = false;
            }
        }

        /// <summary>
        /// During the explanation, the example's first action shows the next explanation step and
        /// its second action is hidden. Otherwise each state gets its own pair of actions, and
        /// states outside the switch, such as NotActive, leave the buttons unchanged.
        /// </summary>
        private void ConfigureButtons(TimerState newState)
        {
            if (Timer.ShouldExplainFlow && this.ExampleModel != null)
            {
                this.ExampleModel.FirstAction.ConfigureExplainNextFlow(newState);
                this.ExampleModel.SecondAction.Hide();
            }
            else
            {
                switch (newState)
                {
                    case TimerState.Idle:
                        Timer.FirstAction.ConfigStartFocus();
                        Timer.SecondAction.ConfigStartBreak();
                        break;
                    case TimerState.Focused:
                        // With no current step, the first action adds a step when steps are
                        // enabled (or is hidden) and the second stops focus. With a step, the pair
                        // completes or interrupts it.
                        if (Timer.CurrentContext.CurrentStep == null)
                        {
                            if (CurrentLevel.EnabledSteps)
                            {
                                Timer.FirstAction.ConfigAddStep();
                            }
                            else
                            {
                                Timer.FirstAction.Hide();
                            }

                            Timer.SecondAction.ConfigStopFocus();
                        }
                        else
                        {
                            Timer.FirstAction.ConfigCompleteStep();
                            Timer.SecondAction.ConfigInterruptStep();
                        }

                        break;
                    case TimerState.Packing:
                        Timer.FirstAction.ConfigPackBox(Timer);
                        Timer.SecondAction.ConfigureRefuseAward();
                        break;
                    // In a break, the complete-step action is drawn in white, and the second
                    // action starts focus.
                    case TimerState.Break:
                        if (Timer.CurrentContext.CurrentStep != null)
                        {
                            Timer.FirstAction.ConfigCompleteStep(Color.White);
                        }
                        else
                        {
                            Timer.FirstAction.Hide();
                        }

                        Timer.SecondAction.ConfigStartFocus();
                        break;
                }
            }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Returning true consumes the back press, so the page is left only through
        /// HandleStepAndCloseTimer and the navigation in ReturnToDashboard.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            HandleStepAndCloseTimer();
            return true;
        }

        private void OnExitTapped(object sender, EventArgs e)
        {
            HandleStepAndCloseTimer();
        }
        /// <summary>
        /// A current step that is not completed gets a tooltip over MainGrid instead of closing;
        /// any other case closes the timer directly.
        /// </summary>
        private void HandleStepAndCloseTimer()
        {
            if (Timer.CurrentContext.CurrentStep != null && !Timer.CurrentContext.CurrentStep.IsCompleted)
            {
                var tooltip = TooltipControl.CreateHandleStepOnExitTooltip(this);
                tooltip.Show(this.MainGrid);
            }
            else
            {
                CloseTimer();
            }
        }

        /// <summary>
        /// Removes the step, then closes without the confirmation dialog.
        /// </summary>
        public void RemoveStepAndCloseTimer()
        {
            RemoveStep();
            CloseTimer(true);
        }

        /// <summary>
        /// Does nothing when the state is NotActive. Idle, or skipConfirmation, closes without
        /// asking; any other state shows a Stop/Cancel dialog and returns on Cancel.
        /// </summary>
        private async void CloseTimer(bool skipConfirmation = false, [CallerMemberName] string callerMemberName = null)
        {
            if (Timer.TimerState == TimerState.NotActive)
            {
                return;
            }

            var userConfirmed = Timer.TimerState == TimerState.Idle || skipConfirmation;
            if (!userConfirmed)
            {
                userConfirmed = await DisplayAlert(AppResources.Timer_Stop_Title, AppResources.Timer_Stop_Message, AppResources.Stop, AppResources.Cancel);
            }

            if (!userConfirmed)
            {
                return;
            }

            // The chunk is finished while the timer still holds its state. ReturnToDashboard sets
            // NotActive only afterwards, so this order has to stay.
            var chunkData = new ChunkData(Timer, AppData.Now);
            await AppData.FinishChunkByUser(chunkData, false);
            await ReturnToDashboard();
            App.TraceCustomEvent("InterruptedChunk");

        }

        /// <summary>
        /// callerMemberName is filled in automatically and goes into the log and session event.
        /// With resetState false, the device state is not reset and not pushed remotely.
        /// </summary>
        public async Task ReturnToDashboard(bool resetState = true, [CallerMemberName] string callerMemberName = null)
        {
            AppData.LogTracer.CollectLog("ReturnToDashboard calls from:" + callerMemberName);
            Expand();
            AppData.RegisterSessionEvent("ReturnToDashboard from " + callerMemberName);
            // Checked before the state becomes NotActive below, after which an interrupted break
            // could no longer be told apart.
            if (this.Timer.TimerState == TimerState.Break)
            {
                App.TraceCustomEvent("InterruptedBreak");
            }
            AppData.LogTracer.CollectLog(Newtonsoft.Json.JsonConvert.SerializeObject("ReturnToDashboardStart_DeviceState: " + AppData.DeviceState?.ToString()));

            Timer.TimerState = TimerState.NotActive;
            // The no-termination requirement is released only when no scheduled context exists.
            if (!DeviceParameters.IsScheduledContextExists)
            {
                DependencyService.Get<IUIHelper>()?.StopRequireNoTermination();
            }
            AppData.CancelScheduledNotification(Dependencies.NotificationType.TimerState);
            if (resetState)
            {
                AppData.DeviceState.ResetProperties();
                AppData.PushRemoteTimerState();
            }
            _animation?.CancelAllAnimations();

            App.TraceCustomEvent("ContextClosed");
            // The page is unregistered from the model before it is popped. Notifications for a
            // scheduled context are tried only after the pop completes.
            Timer.SetPage(null);
            await Application.Current.MainPage.Navigation.PopAsync();

            AppData.TryScheduleNotificationsForScheduledContext();
            AppData.LogTracer.CollectLog(Newtonsoft.Json.JsonConvert.SerializeObject("ReturnToDashboardEnd_DeviceState: " + AppData.DeviceState?.ToString()));
        }
        #endregion
        /// <summary>
        /// The title bar gets a darker shade of the state color: each channel, from 0 to 1, is
        /// scaled by 235 and truncated, so 1.0 gives 235 and 0.5 gives 117. The page background
        /// keeps the full color, and the accent color is set only on UWP and Android.
        /// </summary>
        public void ConfigureTitleBarAndBackground(TimerState newState)
        {
            SetTitle(newState);
            var titleBarColor = newState.GetColor();
            var backgroundColor = Color.FromRgb((byte)(235 * titleBarColor.R), (byte)(235 * titleBarColor.G), (byte)(235 * titleBarColor.B));
            TimerTitleBar.BackgroundColor = backgroundColor;
            this.BackgroundColor = titleBarColor;
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.Android)
            {
                App.SetAccentColor(titleBarColor, 100);
            }
        }
    }
}
