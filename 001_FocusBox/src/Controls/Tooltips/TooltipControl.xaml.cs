/*
 * Builds and shows slide-down tooltip panels for the timer screens. Each factory method calls the
 * constructor (title plus one label per text), appends labels, links, images or button-like labels
 * to TooltipContent, and often calls SetTooltipType, which decides whether the "hide forever"
 * button appears. Show places the control over every row of a given grid and slides it in. The
 * static CurrentOpenTooltip lets Show hide any other open tooltip first and lets HideAll close it.
 * Button taps go through ExecuteTooltipAction, which blocks repeat taps while one action and its
 * hide animation run.
 */
namespace FocusBox.Controls.Tooltips
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using FocusBox.Data;
    using FocusBox.Dependencies;
    using FocusBox.Helpers;
    using FocusBox.Logic;
    using FocusBox.Resx;
    using FocusBox.ViewModel;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TooltipControl : Frame
    {
        /// <summary>
        /// Used for each body label the helpers create, so tooltip text shares one size.
        /// </summary>
        private static readonly int defaultBodyFontSize = 13;
        /// <summary>
        /// May be null: factories with no timer page pass null, and Show then skips expanding the
        /// page.
        /// </summary>
        private readonly TimerPage _timerPage;

        /// <summary>
        /// Shared by every instance. Show writes it and HideAll clears it, so at most one tooltip
        /// is tracked as open at a time.
        /// </summary>
        public static TooltipControl CurrentOpenTooltip;
        /// <summary>
        /// Stays null unless SetTooltipType is called. While null, Show never skips the tooltip as
        /// ignored and HideTooltipForever records nothing.
        /// </summary>
        private TooltipType? _tooltipType;
        /// <summary>
        /// Set by Show to the grid the control was added to. Hide later removes the control from
        /// this same grid.
        /// </summary>
        private Grid _grid;
        /// <summary>
        /// Per-instance lock object. It makes the check and set of IsActionRunning in
        /// ExecuteTooltipAction a single step.
        /// </summary>
        private object tooltipActionLocker = new object();
        /// <summary>
        /// Serves as both the slide-out duration in Hide and the delay ExecuteTooltipAction waits
        /// before it accepts another tap.
        /// </summary>
        private uint hideAnimationLengthMilliseconds = 250;

        /// <summary>
        /// SetTooltipType leaves HideForeverButton alone and keeps the default hide-button look for
        /// these types. That is why several factories call SetGotItInsteadOfCancel themselves.
        /// </summary>
        private static HashSet<TooltipType> hideButtonDisabledTooltips = new HashSet<TooltipType>()
                                                                                    {
                                                                                        TooltipType.OnRestingPeriod,
                                                                                        TooltipType.AddBoxesWarning,
                                                                                        TooltipType.PaidFeatureUnavailable,
                                                                                        TooltipType.LongStep,
                                                                                        TooltipType.PurchaseUnavailable,
                                                                                    };

        /// <summary>
        /// Joins the same resource parts that GetSupportInfoLabel uses, as plain text with no
        /// tappable links.
        /// </summary>
        public static string Support_Contacts => TooltipResources.Support_Contacts_Part1
                                                + TooltipResources.Support_Contacts_Part2
                                                + TooltipResources.Support_Contacts_Part3
                                                + TooltipResources.Support_Contacts_Email
                                                + TooltipResources.Dot;

        /// <summary>
        /// Each labelTexts item becomes one body label, in order. Callers pass resource strings,
        /// which convert implicitly to FormattedString.
        /// </summary>
        public TooltipControl(TimerPage timerPage, string title, params FormattedString[] labelTexts)
        {
            _timerPage = timerPage;
            // Must run before TooltipHeader, TooltipContent or the buttons are used, because those
            // named elements exist only after it.
            InitializeComponent();
            TooltipHeader.Text = title;
            TooltipHeader.AutomationId = "TooltipHeader";
            foreach (FormattedString text in labelTexts)
            {
                AddLabel(text);
            }

            // New tooltips start hidden. Only Show makes them visible and attaches them to a grid.
            IsVisible = false;
        }

        /// <summary>
        /// Starts the animated hide of the tracked tooltip and clears the static reference right
        /// away, without waiting for the animation.
        /// </summary>
        public static void HideAll()
        {
            CurrentOpenTooltip?.Hide(CurrentOpenTooltip, EventArgs.Empty);
            CurrentOpenTooltip = null;
        }

        /// <summary>
        /// Records the type for the ignore checks. For types outside hideButtonDisabledTooltips, it
        /// shows HideForeverButton and gives HideButton the "got it" look. Factories that set
        /// HideButton.Text must do so after this call, or the "got it" text would overwrite it.
        /// </summary>
        public void SetTooltipType(TooltipType tooltipType)
        {
            _tooltipType = tooltipType;
            if (!hideButtonDisabledTooltips.Contains(tooltipType))
            {
                HideForeverButton.IsVisible = true;
                SetGotItInsteadOfCancel();
            }
        }

        /// <summary>
        /// True from the moment a tap is accepted until the hide-animation delay ends. Extra taps
        /// during that window are dropped.
        /// </summary>
        private bool IsActionRunning { get; set; }

        /// <summary>
        /// Adds a tappable Label styled as a full-width button. It is appended after the existing
        /// content, so the order of Add calls sets the layout order. Its AutomationId is "Tooltip_"
        /// plus the button text.
        /// </summary>
        protected void AddMainButton(string text, Color color, Action action)
        {
            var label = new Label
                               {
                                   Text = text,
                                   BackgroundColor = color,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.End,
                                   TextColor = Color.White,
                                   FontAttributes = FontAttributes.Bold,
                                   Margin = new Thickness(0, 8, 0, 0),
                                   HeightRequest = 40,
                                   HorizontalTextAlignment = TextAlignment.Center,
                                   VerticalTextAlignment = TextAlignment.Center,
                                   AutomationId = "Tooltip_" + text
                               };

            // The tap goes through ExecuteTooltipAction rather than the action itself, so one tap
            // runs the action at most once while it is in progress.
            label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ExecuteTooltipAction(action)) });
            this.TooltipContent.Children.Add(label);
        }

        /// <summary>
        /// async void, so callers cannot await it. The action runs synchronously, and an async
        /// lambda passed as an Action returns at its first await. Only exceptions thrown before
        /// that point reach the catch below.
        /// </summary>
        protected async void ExecuteTooltipAction(Action tooltipAction)
        {
            // The lock makes the test and the set one step, so two fast taps cannot both see false
            // and both run the action.
            lock (this.tooltipActionLocker)
            {
                if (IsActionRunning)
                {
                    return;
                }

                IsActionRunning = true;
            }

            try
            {
                // Actions often call Hide, which animates for hideAnimationLengthMilliseconds.
                // Waiting that long keeps the buttons blocked until the panel has slid away.
                tooltipAction.Invoke();

                // Wait for hide animation to end and then reset flag
                await Task.Delay((int)this.hideAnimationLengthMilliseconds);
            }
            catch (Exception e)
            {
                (Application.Current as App).LogError(e, "", true);
                // On failure the error is logged and the tooltip is hidden, so it does not stay
                // open in a half-done state.
                this.Hide();
            }
            finally
            {
                // Runs on success, early failure and after the delay alike, so the control never
                // stays locked.
                IsActionRunning = false;
            }
        }

        private void AddLabel(FormattedString text)
        {
            // Every body label added here uses defaultBodyFontSize.
            this.TooltipContent.Children.Add(new Label { FormattedText = text, FontSize = defaultBodyFontSize });
        }

        /// <summary>
        /// Wraps the image in a white frame with a black border and scales the whole frame. For
        /// example, 0.75 draws it at three quarters size.
        /// </summary>
        private void AddImage(string source, double scale)
        {
            var frame = new Frame
                              {
                                  Content = new Image
                                                {
                                                    Source = source
                                                },
                                  BorderColor = Color.Black,
                                  BackgroundColor = Color.White,
                                  Scale = scale
                              };
            this.TooltipContent.Children.Add(frame);
        }

        /// <summary>
        /// Appends any view to the tooltip body after what is already there.
        /// </summary>
        protected void AddControl(View control)
        {
            this.TooltipContent.Children.Add(control);
        }

        /// <summary>
        /// Chooses by IsVisible alone. A visible tooltip is hidden, and a hidden one is shown in
        /// column 0 of the given grid.
        /// </summary>
        public void Toggle(Grid grid)
        {
            if (IsVisible)
            {
                Hide(this, EventArgs.Empty);
            }
            else
            {
                Show(grid);
            }
        }

        /// <summary>
        /// Does nothing when the grid is null, or when the tooltip has a type that DeviceParameters
        /// reports as ignored. Untyped tooltips are always shown.
        /// </summary>
        public void Show(Grid grid, int columnNumber = 0)
        {
            if (grid == null || this._tooltipType != null && DeviceParameters.TooltipIsIgnored((TooltipType)this._tooltipType))
            {
                return;
            }

            _timerPage?.Expand();

            // Hides a different open tooltip before this one becomes current, so two tooltips
            // never stay open together through this path.
            if (CurrentOpenTooltip != this)
                CurrentOpenTooltip?.Hide(CurrentOpenTooltip, EventArgs.Empty);
            // Starts 300 units above its final spot and slides down over 250 ms. Hide reverses
            // this by moving back to -300.
            TranslationY = -300;
            IsVisible = true;
            // The slide animation is not awaited, so the control is registered and placed in the
            // grid while it is still moving.
            this.TranslateTo(0, 0, 250, Easing.SinInOut);

            CurrentOpenTooltip = this;
            this._grid = grid;

            // Row 0 plus a span over all defined rows covers the full grid height. For a grid with
            // 3 row definitions the span is 3. A grid with no row definitions keeps the default
            // span.
            Grid.SetRow(this, 0);
            Grid.SetColumn(this, columnNumber);

            if (grid.RowDefinitions.Count > 0)
            {
                Grid.SetRowSpan(this, grid.RowDefinitions.Count);
            }
                
            // Calling Show again on a tooltip that is already in the grid does not add it twice.
            if (!_grid.Children.Contains(this))
                _grid.Children.Add(this);

            if (Device.RuntimePlatform == Device.UWP)
            {
                // On UWP this focuses the entry saved by the most recent CreateNewStepTooltip, if
                // any, whichever tooltip is being shown.
                NewStepName?.Focus();
            }
        }

        /// <summary>
        /// Signature suited to event handlers. It ignores its arguments and runs the animated Hide.
        /// </summary>
        public void Hide(object sender, EventArgs eventArgs)
        {
            Hide();
        }

        /// <summary>
        /// This one should be the only way to Hide tooltip
        /// Because it's asynchronic and waits while animation finishes
        /// </summary>
        public async void Hide()
        {
            // The control is hidden and detached only after the slide-out completes, so the
            // animation stays on screen for its full length.
            await this.TranslateTo(0, -300, this.hideAnimationLengthMilliseconds, Easing.SinInOut);
            this.IsVisible = false;
            // Uses the grid stored by Show.
            _grid.Children.Remove(this);
        }

        /// <summary>
        /// Records the type as ignored, so later Show calls for any tooltip of that type return
        /// early, then hides this one. An untyped tooltip is only hidden.
        /// </summary>
        private void HideTooltipForever(object sender, EventArgs e)
        {
            if (_tooltipType != null)
            {
                DeviceParameters.IgnoreTooltip((TooltipType)this._tooltipType);
            }

            Hide(sender, e);
        }

        /// <summary>
        /// The two canceled-focus tooltips share their first two body parts and differ in title,
        /// last part and type.
        /// </summary>
        public static TooltipControl CreateCanceledFocusBeforeDistractedTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.CanceledFocus_BeforeDistracted_Title,
                TooltipResources.CanceledFocus_AfterAndBeforeDistracted_Part1,
                TooltipResources.CanceledFocus_AfterAndBeforeDistracted_Part2,
                TooltipResources.CanceledFocus_BeforeDistracted);
            // This type is outside hideButtonDisabledTooltips, so the user gets the hide-forever
            // option.
            control.SetTooltipType(TooltipType.FocusInterruptedBeforeDistractionPeriod);
            return control;
        }

        public static TooltipControl CreateCanceledFocusAfterDistractedTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.CanceledFocus_AfterDistracted_Title,
                TooltipResources.CanceledFocus_AfterAndBeforeDistracted_Part1,
                TooltipResources.CanceledFocus_AfterAndBeforeDistracted_Part2,
                TooltipResources.CanceledFocus_AfterDistracted);
            control.SetTooltipType(TooltipType.FocusInterruptedAfterDistractionPeriod);
            return control;
        }

        public static TooltipControl CreateRateReminderTooltip(TimerPage timerPage, string rateReminderText)
        {
            // Only the reminder text passed in is used as body, under a fixed title.
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.RateReminder_Title,
                rateReminderText);
            // OnRestingPeriod is in hideButtonDisabledTooltips, so no hide-forever button appears
            // and HideButton keeps its default style. SetHideText below changes only its text.
            control.SetTooltipType(TooltipType.OnRestingPeriod);
            // An async lambda passed as an Action: ExecuteTooltipAction's catch sees only failures
            // before the first await.
            control.AddMainButton(XAMLResources.RATE, Colors.MainButtonColor, async () =>
                                                                                   {
                                                                                       IUIHelper uiHelper = DependencyService.Get<IUIHelper>();
                                                                                       // If no IUIHelper is registered, the tap does
                                                                                       // nothing and no event is traced.
                                                                                       if (uiHelper != null)
                                                                                       {
                                                                                           await uiHelper.OpenRatePage();
                                                                                           // Traced only after OpenRatePage has completed.
                                                                                           App.TraceCustomEvent("RateOpenedTooltip");
                                                                                       }
                                                                                   });
            control.SetHideText(XAMLResources.Timer_SHOWLATER);
            return control;
        }

        public static TooltipControl CreatePackingTimeoutTooltip(TimerPage timerPage)
        {
            // Three fixed body parts. OnPackingTimeout is outside the hide-button set, so it gets
            // the hide-forever option.
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.PackingTimeout_Title,
                TooltipResources.PackingTimeout_Part1,
                TooltipResources.PackingTimeout_Part2,
                TooltipResources.PackingTimeout_Part3);
            control.SetTooltipType(TooltipType.OnPackingTimeout);
            return control;
        }

        /// <summary>
        /// Builds the body as the first message, a framed image at 0.75 scale, a label whose middle
        /// span is bold, then an empty label as bottom spacing.
        /// </summary>
        public static TooltipControl AddBoxesTooltip()
        {
            TooltipControl control = new TooltipControl(
                null,
                TooltipResources.AddBoxes_Title,
                TooltipResources.AddBoxes_Message1);
            Span text1 = new Span() { Text = TooltipResources.AddBoxes_Message2_1 };
            // Only the middle span sets its own font size and weight. The other spans carry only
            // text.
            Span text2 = new Span() { Text = TooltipResources.AddBoxes_Message2_2, FontAttributes = FontAttributes.Bold, FontSize = defaultBodyFontSize };
            Span text3 = new Span() { Text = TooltipResources.Dot };
            Label thirdMessageLabel = new Label
                                          {
                                              FormattedText = new FormattedString()
                                                                  {
                                                                      Spans =
                                                                          {
                                                                              text1, text2, text3
                                                                          }
                                                                  },
                                              FontSize = defaultBodyFontSize
                                          };
            control.AddImage("history_button.png", 0.75);
            control.AddControl(thirdMessageLabel);
            // An empty label used as spacing before the buttons.
            control.AddControl(new Label());
            control.SetTooltipType(TooltipType.AddBoxes);
            return control;
        }

        /// <summary>
        /// Only builds and returns the tooltip. The caller still has to call Show.
        /// </summary>
        public static TooltipControl ShowBlockingNonTodayAddBoxesTooltip()
        {
            TooltipControl control = new TooltipControl(null, XAMLResources.Help_IdleTime_Part1, TooltipResources.AddBoxes_Warning_Message);
            // AddBoxesWarning is in hideButtonDisabledTooltips, so the "got it" look has to be
            // applied explicitly on the next line.
            control.SetTooltipType(TooltipType.AddBoxesWarning);
            control.SetGotItInsteadOfCancel();
            return control;
        }

        /// <summary>
        /// Generic message box. It reuses the AddBoxesWarning type, so no hide-forever button
        /// appears, and Show still checks that type against the ignore list.
        /// </summary>
        public static TooltipControl CreateInfoTooltip(string title, string body)
        {
            TooltipControl control = new TooltipControl(
                null,
                title,
                body);
            control.SetTooltipType(TooltipType.AddBoxesWarning);
            control.SetGotItInsteadOfCancel();
            return control;
        }

        /// <summary>
        /// When isRedirectToAccountPage is true, tapping the hide button also pushes AccountPage
        /// onto the main page's navigation stack.
        /// </summary>
        public static TooltipControl CreateAuthNeededInfo(bool isRedirectToAccountPage = false)
        {
            TooltipControl control = new TooltipControl(
                null,
                XAMLResources.Store_Dialog_Title,
                XAMLResources.Store_Auth_Restore_Dialog_Text);
            control.SetTooltipType(TooltipType.AddBoxesWarning);
            control.SetGotItInsteadOfCancel();
            if (isRedirectToAccountPage)
            {
                // This recognizer is added alongside whatever tap handling HideButton already has,
                // so both respond to one tap.
                control.HideButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await Application.Current.MainPage.Navigation.PushAsync(new AccountPage()); }) });
            }

            return control;
        }

        /// <summary>
        /// SetTooltipType runs first and makes HideForeverButton visible with the "got it" style.
        /// The Ok text is set afterwards so it is not overwritten.
        /// </summary>
        public static TooltipControl CreateDisableBatteryOptimization(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.DisableBatteryOptimization_Title,
                TooltipResources.DisableBatteryOptimization_Message1,
                TooltipResources.DisableBatteryOptimization_Message2,
                TooltipResources.DisableBatteryOptimization_Message3);
            control.SetTooltipType(TooltipType.DisableBatteryOptimization);
            control.HideButton.Text = AppResources.Ok;
            // Tapping OK traces an event, then asks the platform helper to open both the
            // battery-optimization and the alarm-permission settings, in that order.
            control.HideButton.GestureRecognizers.Add(
                new TapGestureRecognizer()
                    {
                        Command = new Command(
                            () =>
                                {
                                    App.TraceCustomEvent("DisableBatteryOptimization");
                                    DependencyService.Get<IUIHelper>().DisableBatteryOptimizations();
                                    DependencyService.Get<IUIHelper>().EnableAlarmPermission();
                                })
                    });

            // Tapping "hide forever" also traces a discard event, alongside the button's
            // ignore-and-hide handling.
            control.HideForeverButton.GestureRecognizers.Add(
                new TapGestureRecognizer()
                    {
                        Command = new Command(
                            () => App.TraceCustomEvent("DiscardBatteryOptimization"))
                    });
            return control;
        }

        /// <summary>
        /// Reuses the battery tooltip's title and TooltipType. Show therefore checks the same type
        /// against the ignore list for both tooltips.
        /// </summary>
        public static TooltipControl CreateEnableAlarmPermission(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.DisableBatteryOptimization_Title,
                TooltipResources.EnableExactAlarm_Message1,
                TooltipResources.EnableExactAlarm_Message2);
            control.SetTooltipType(TooltipType.DisableBatteryOptimization);
            control.HideButton.Text = AppResources.Ok;
            // Tapping OK traces an event and requests only the alarm permission.
            control.HideButton.GestureRecognizers.Add(
                new TapGestureRecognizer()
                    {
                        Command = new Command(
                            () =>
                                {
                                    App.TraceCustomEvent("EnableAlarmPermission");
                                    DependencyService.Get<IUIHelper>().EnableAlarmPermission();
                                })
                    });

            control.HideForeverButton.GestureRecognizers.Add(
                new TapGestureRecognizer()
                    {
                        Command = new Command(
                            () => App.TraceCustomEvent("DiscardEnableAlarmPermission"))
                    });
            return control;
        }

        /// <summary>
        /// Built from the title alone. All body content is appended below in display order.
        /// </summary>
        public static TooltipControl CreateTwoMissedChunksTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.MissedChunks_Title);
            control.AddControl(
                new Label
                    {
                        Text = TooltipResources.MissedChunks_Part1,
                        FontSize = defaultBodyFontSize
                    });

            // The queue keeps the spans in first-in, first-out order. Draining it below adds them
            // to the label in the order they were enqueued.
            var missedChunksMessageSpans = new Queue<Span>();
            missedChunksMessageSpans.Enqueue(new Span() { Text = TooltipResources.MissedChunks_Part2_1 });

            Span link = new Span
                            {
                                Text = TooltipResources.MissedChunks_Part2_2,
                                TextColor = Color.Blue,
                                TextDecorations = TextDecorations.Underline
                            };

            // Tapping the underlined blue span opens a system settings URI through Launcher. The
            // result of OpenAsync is not awaited.
            var quietHoursPopupForProblemSolution = new TapGestureRecognizer();
            quietHoursPopupForProblemSolution.Tapped += (s, e) =>
                {
                    Launcher.OpenAsync(new Uri("ms-settings:quiethours"));
                };
            link.GestureRecognizers.Add(quietHoursPopupForProblemSolution);

            missedChunksMessageSpans.Enqueue(link);
            missedChunksMessageSpans.Enqueue(new Span() { Text = TooltipResources.Dot });

            Label missedChunksMessage = new Label
                                            {
                                                FormattedText = new FormattedString()
                                            };
            // Moves every queued span into the label, which leaves the queue empty.
            while (missedChunksMessageSpans.Count != 0)
            {
                missedChunksMessage.FormattedText.Spans.Add(missedChunksMessageSpans.Dequeue());
            }

            missedChunksMessage.FontSize = defaultBodyFontSize;


            control.AddControl(missedChunksMessage);
            control.AddControl(
                new Label
                    {
                        Text = TooltipResources.MissedChunks_Part3,
                        FontSize = defaultBodyFontSize
                    });
            // The support text begins with MissedChunks_Part4, followed by the lower-cased first
            // support part.
            control.AddSupportInfoControl(TooltipResources.MissedChunks_Part4);
            control.AddControl(new Label());
            // OnMissedFewPacking is outside the hide-button set, so this tooltip gets the
            // hide-forever option.
            control.SetTooltipType(TooltipType.OnMissedFewPacking);
            return control;
        }

        /// <summary>
        /// Wraps the support-contacts text in a body-sized label and appends it after the current
        /// content.
        /// </summary>
        public void AddSupportInfoControl(string beginText = null)
        {
            Label supportContacts = new Label();
            supportContacts.FontSize = defaultBodyFontSize;
            supportContacts.FormattedText = GetSupportInfoLabel(beginText);
            AddControl(supportContacts);
        }

        /// <summary>
        /// Builds one FormattedString from five spans in this order: lead text, an underlined link
        /// that opens a web page, plain text, an underlined e-mail address that opens a mailto URI,
        /// and a final dot.
        /// </summary>
        public static FormattedString GetSupportInfoLabel(string beginText = null)
        {
            var supportMessageSpans = new Queue<Span>();

            // With no beginText, the first resource part is used as is. Otherwise beginText comes
            // first and the part is lower-cased, so a lead "A. " and part "Write" give "A. write".
            string currentBeginText = beginText == null ? TooltipResources.Support_Contacts_Part1 : beginText + TooltipResources.Support_Contacts_Part1.ToLower();
            supportMessageSpans.Enqueue(new Span { Text = currentBeginText });

            Span accountLinkSpan = new Span
                                       {
                                           Text = TooltipResources.Support_Contacts_Part2,
                                           TextColor = Color.Blue,
                                           TextDecorations = TextDecorations.Underline
                                       };

            var accountLinkRecognizer = new TapGestureRecognizer();
            accountLinkRecognizer.Tapped += (s, e) =>
                {
                    Launcher.OpenAsync(new Uri("https://social.example/focusapp/"));
                };
            accountLinkSpan.GestureRecognizers.Add(accountLinkRecognizer);

            supportMessageSpans.Enqueue(accountLinkSpan);
            supportMessageSpans.Enqueue(new Span { Text = TooltipResources.Support_Contacts_Part3 });

            // Reusing the variable does not touch the first link span, which the queue already
            // holds.
            accountLinkSpan = new Span
                                  {
                                      Text = TooltipResources.Support_Contacts_Email,
                                      TextColor = Color.Blue,
                                      TextDecorations = TextDecorations.Underline
                                  };

            accountLinkRecognizer = new TapGestureRecognizer();
            accountLinkRecognizer.Tapped += (s, e) =>
                {
                    // The mailto URI is built from the same e-mail resource that the span
                    // displays.
                    Launcher.OpenAsync(new Uri("mailto:" + TooltipResources.Support_Contacts_Email));
                };
            accountLinkSpan.GestureRecognizers.Add(accountLinkRecognizer);
            supportMessageSpans.Enqueue(accountLinkSpan);
            supportMessageSpans.Enqueue(new Span { Text = TooltipResources.Dot });

            FormattedString supportContactsMessage = new FormattedString();
            while (supportMessageSpans.Count != 0)
            {
                supportContactsMessage.Spans.Add(supportMessageSpans.Dequeue());
            }

            return supportContactsMessage;
        }

        /// <summary>
        /// Three button and label pairs, in order: remove, switch, stop. The remove and stop
        /// actions also hide the tooltip. The switch action only calls the page method.
        /// </summary>
        public static TooltipControl CreateInterruptStepTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.InterruptStep_Title);
            control.AddMainButton(TooltipResources.InterruptStep_REMOVE_STEP, Colors.IdleColor, () =>
                                                                                                      {
                                                                                                          timerPage.RemoveStep();
                                                                                                          control.Hide(control, EventArgs.Empty);
                                                                                                      });
            control.AddLabel(TooltipResources.InterruptStep_Remove_Message);
            control.AddMainButton(TooltipResources.InterruptStep_SWITCH_STEP, Colors.IdleColor, () =>
                                                                                                    {
                                                                                                        timerPage.RemoveStepAndCreateNew();
                                                                                                    });
            control.AddLabel(TooltipResources.InterruptStep_Switch_Message);
            control.AddMainButton(TooltipResources.InterruptStep_STOP_FOCUS, Colors.IdleColor, () =>
                                                                                                    {
                                                                                                        timerPage.OnStateChangeTapped();
                                                                                                        control.Hide(control, EventArgs.Empty);
                                                                                                    });
            control.AddLabel(TooltipResources.InterruptStep_Stop_Message);
            return control;
        }

        /// <summary>
        /// The first button always completes the step and starts focus. A second button is added
        /// only for the two timer model types matched below, and its text and action depend on the
        /// timer state. No type is set, so this tooltip is never skipped as ignored.
        /// </summary>
        public static TooltipControl CreateCompleteStepTooltip(ITimerModel timerModel)
        {
            TooltipControl control = new TooltipControl(
                timerModel.Page,
                TooltipResources.CompleteStep_Title,
                TooltipResources.CompleteStep_Message1,
                TooltipResources.CompleteStep_Message2,
                TooltipResources.CompleteStep_Message3);
            control.AddMainButton(TooltipResources.CompleteStep_NEXT_STEP, Colors.FocusColor, () =>
                                                                                                   {
                                                                                                       timerModel.Page?.CompleteStepAndStartFocus();
                                                                                                       control.Hide();
                                                                                                   });

            // Computed once here, when the tooltip is built. The buttons keep these choices even
            // if the timer state changes later.
            bool shouldStartBreak = timerModel.TimerState == TimerState.Focused;
            bool shouldPlayMoreBreak = timerModel.TimerState == TimerState.Break;

            string button2Text;
            switch (timerModel)
            {
                case PomodoroTimerModel _:
                    // Pomodoro model: Focused gives START_BREAK and any other state gives
                    // CONTINUE. Both call CompleteStepAndStartBreak.
                    button2Text = shouldStartBreak ? TooltipResources.CompleteStep_START_BREAK : TooltipResources.CompleteStep_CONTINUE;
                    control.AddMainButton(button2Text, Colors.MainButtonColor, () =>
                                                                                   {
                                                                                       timerModel.Page?.CompleteStepAndStartBreak();
                                                                                       control.Hide();
                                                                                   });
                    break;
                case NoPomodoroTimerModel _:
                    // Non-pomodoro model: in Break, CONTINUE continues the break. In any other
                    // state, COMPLETE completes the step and starts idle.
                    if (shouldPlayMoreBreak)
                    {
                        button2Text = TooltipResources.CompleteStep_CONTINUE;
                        control.AddMainButton(button2Text, Colors.MainButtonColor, () =>
                                                                                       {
                                                                                           timerModel.Page?.CompleteStepAndContinueBreak();
                                                                                           control.Hide();
                                                                                       });
                    }
                    else
                    {
                        control.AddMainButton(TooltipResources.COMPLETE, Colors.MainButtonColor, () =>
                                                                                                     {
                                                                                                         timerModel.Page?.CompleteStepAndStartIdle();
                                                                                                         control.Hide();
                                                                                                     });
                    }

                    break;
            }

            return control;
        }

        /// <summary>
        /// Static, so it holds the entry from the latest CreateNewStepTooltip call across all
        /// instances. Show focuses it on UWP.
        /// </summary>
        private static Entry NewStepName { get; set; }
        public static TooltipControl CreateNewStepTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(
                timerPage,
                TooltipResources.CreateNewStep_Title,
                TooltipResources.CreateNewStep_Message1,
                TooltipResources.CreateNewStep_Message2,
                TooltipResources.CreateNewStep_Message3,
                TooltipResources.CreateNewStep_Message4);
            Entry newStepName = new Entry
                                    {
                                        VerticalOptions = LayoutOptions.Start,
                                        HorizontalOptions = LayoutOptions.Fill,
                                        Placeholder = TooltipResources.CreateNewStep_New_Step
                                    };
            newStepName.AutomationId = "createStepEntry";
            // Pressing Enter in the entry does the same as the create button: read the name, clear
            // the entry, then create the step. The text is cleared before CreateStep runs.
            newStepName.Completed += (obj, e) =>
                                         {
                                             string name = newStepName.Text;
                                             newStepName.Text = "";
                                             timerPage.CreateStep(name);
                                         };
            control.AddControl(newStepName);
            NewStepName = newStepName;
            control.AddMainButton(TooltipResources.CreateNewStep_CREATE_STEP, Colors.FocusColor, () =>
                                                                                                     {
                                                                                                         string name = newStepName.Text;
                                                                                                         newStepName.Text = "";
                                                                                                         // Clearing the static entry after the button is used
                                                                                                         // means later Show calls on UWP have nothing to
                                                                                                         // focus until a new tooltip is built.
                                                                                                         timerPage.CreateStep(name);
                                                                                                         // For UWP issue
                                                                                                         NewStepName = null;
                                                                                                     });

            return control;
        }

        public static TooltipControl CreateCompleteTaskTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(timerPage, TooltipResources.CreateCompleteTask_Title, TooltipResources.CreateCompleteTask_Message1);
            // The second message is added only when the timer has a current step.
            if (timerPage.Timer.CurrentContext.CurrentStep != null)
            {
                control.AddLabel(TooltipResources.CreateCompleteTask_Message2);
            }
                
            // The action does not hide the tooltip itself. Closing is left to
            // CompleteTodoAndCloseTimer.
            control.AddMainButton(TooltipResources.CreateCompleteTask_COMPLETE, Colors.FocusColor, () => timerPage.CompleteTodoAndCloseTimer());
            return control;
        }

        public static TooltipControl CreateHandleStepOnExitTooltip(TimerPage timerPage)
        {
            TooltipControl control = new TooltipControl(timerPage, TooltipResources.CreateHandleStep_Title);
            // Complete only calls the page method. Remove also hides the tooltip after the page
            // method returns.
            control.AddMainButton(TooltipResources.CreateHandleStep_COMPLETE, Colors.FocusColor, () => timerPage.CompleteStepAndCloseTimer());
            control.AddLabel(TooltipResources.CreateHandleStep_Complete_Message);
            control.AddMainButton(TooltipResources.CreateHandleStep_REMOVE, Colors.IdleColor, () =>
                                                                                                   {
                                                                                                       timerPage.RemoveStepAndCloseTimer();
                                                                                                       control.Hide();
                                                                                                   });
            control.AddLabel(TooltipResources.CreateHandleStep_Remove_Message1);
            control.AddLabel(TooltipResources.CreateHandleStep_Remove_Message2);
            return control;
        }

        public static TooltipControl CreateFeatureUnavailableTooltip(Feature feature, TooltipType? tooltipType)
        {
            // Any type other than PaidFeatureUnavailable, including null, counts as trial. For
            // example, PaidFeatureUnavailable gives the paid title, the feature description plus
            // purchase info, and a purchase button. Other types give the trial title and text with
            // no button.
            var isTrial = tooltipType == null || tooltipType != TooltipType.PaidFeatureUnavailable;

            // The purchase info is appended to the list returned here, but only for the paid case.
            List<FormattedString> description = BaseFeatureManager.GetFeatureDescription(feature);
            if (!isTrial)
            {
                FormattedString info = GetCrossplatformPurchaseInfo();
                description.Add(info);
            }

            var tooltipTitle = isTrial
                                   ? XAMLResources.FeatureUnavailable_Trial_Title
                                   : XAMLResources.FeatureUnavailable_Title;
            var tooltipText =
                isTrial ? BaseFeatureManager.GetTrialDescription() : description.ToArray();
            TooltipControl control = new TooltipControl(
                null,
                tooltipTitle,
                tooltipText);
            // The purchase button hides the tooltip first, then pushes the purchase page for this
            // feature.
            if (!isTrial)
            {
                control.AddMainButton(
                    XAMLResources.FeatureUnavailable_PurchaseButton,
                    Colors.FocusColor,
                    async () =>
                    {
                        control.Hide();
                        await Application.Current.MainPage.Navigation.PushAsync(new PurchasePage(feature));
                    });
            }

            // The type is applied only when given. PaidFeatureUnavailable is in
            // hideButtonDisabledTooltips, so the paid version shows no hide-forever button.
            if (tooltipType != null)
            {
                control.SetTooltipType(tooltipType.Value);
            }

            return control;
        }

        /// <summary>
        /// Two spans: plain info text, then an underlined blue span that opens Links.SupportUri
        /// through Launcher when tapped.
        /// </summary>
        private static FormattedString GetCrossplatformPurchaseInfo()
        {
            FormattedString purchaseInfo = new FormattedString();
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += (sender, args) => Launcher.OpenAsync(Links.SupportUri);
            purchaseInfo.Spans.Add(new Span() { Text = XAMLResources.Store_CrossplatformPurchase_Info_Part1 });
            var link = new Span() { Text = XAMLResources.Store_CrossplatformPurchase_Info_Part2, TextDecorations = TextDecorations.Underline, TextColor = Color.Blue };
            link.GestureRecognizers.Add(recognizer);
            purchaseInfo.Spans.Add(link);
            return purchaseInfo;
        }

        public static TooltipControl CreateLongStepTooltip(TimerPage timerPage)
        {
            // The trailing empty string becomes an empty label that adds space below the message.
            TooltipControl control = new TooltipControl(
                timerPage,
                AppResources.LongStep_Title,
                AppResources.LongStep_Message,
                string.Empty);
            control.SetTooltipType(TooltipType.LongStep);
            control.SetGotItInsteadOfCancel();
            return control;
        }

        /// <summary>
        /// The body is the stop-switch info, then the cross-platform purchase text with its link,
        /// then an empty spacer label.
        /// </summary>
        public static TooltipControl CreatePurchaseStopTooltip()
        {
            FormattedString purchaseStopHintText = new FormattedString();
            purchaseStopHintText.Spans.Add(new Span() { Text = XAMLResources.Store_Product_StopSwitch_Info });
            FormattedString hintText = GetCrossplatformPurchaseInfo();
            TooltipControl control = new TooltipControl(null, XAMLResources.Dordalia, purchaseStopHintText, hintText, string.Empty);
            control.SetTooltipType(TooltipType.PurchaseUnavailable);
            control.SetGotItInsteadOfCancel();
            return control;
        }

        /// <summary>
        /// Applies the GotItButton style from this control's resources and the upper-cased "got it"
        /// text to HideButton.
        /// </summary>
        private void SetGotItInsteadOfCancel()
        {
            this.HideButton.Style = (Style)this.Resources["GotItButton"];
            this.HideButton.Text = AppResources.GotIt.ToUpper();
        }

        /// <summary>
        /// Changes only the text. HideButton keeps its current style.
        /// </summary>
        private void SetHideText(string hideButtonText)
        {
            HideButton.Text = hideButtonText;
        }
    }
}
