/*
 * Creates or edits a focus context and can make it the device's scheduled context, with a daily
 * start time and a reminder lead time. The constructor fills the form from the context and the
 * device parameters. SaveContext checks the name, saves locally, updates the dashboard list and
 * the scheduling state, pushes metadata and pops the page. OnRemove deletes the context unless it
 * is the last one, and both paths clear scheduling through ResetScheduledContext. The name
 * handlers create one validation label lazily and then reuse it.
 */
using System;
using FocusBox.Dependencies;
using FocusBox.Resx;
using FocusBox.Data;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditContextPage : BasePageWithUIBlocker
    {
        /// <summary>
        /// Stays null until first needed, then sits at index 2 of MainContainer's children.
        /// </summary>
        private Label _validationLabel;
        /// <summary>
        /// Set once in the constructor: a context without an Id counts as new. This decides whether
        /// it is inserted into the dashboard list and which trace event is sent.
        /// </summary>
        private bool _isNewContextCreating;

        public DashboardModel Dashboard => AppData.Dashboard;
        public ContextModel Context { get; private set; }

        public DeviceState DeviceState { get => AppData?.DeviceState; }

        public bool ShowContextsDescriptions { get => AppData.CurrentLevel.ShowContextsDescriptions; }

        public EditContextPage(ContextModel context)
        {
            Context = context;
            _isNewContextCreating = Context.Id == null;
            Title = _isNewContextCreating ? AppResources.Context_CreateContext_Title : AppResources.Context_EditContext_Title;

            App.EnsureAccentColorIsSet();

            InitializeComponent();

            // Index 0 is the default lead time; for a scheduled context the stored value replaces
            // it below.
            ReminderTimeSpansPicker.SelectedIndex = 0;
            if (Context.IsScheduledContext)
            {
                ReminderSwitch.IsToggled = true;
                // Only the time of day is shown; when no start time is stored, the picker falls
                // back to midnight.
                ScheduledContextTimeOfDayTimePicker.Time = DeviceParameters.ScheduledContextStartTime?.TimeOfDay ?? new TimeSpan();
                ReminderTimeSpansPicker.SelectedItem = DeviceParameters.ReminderHoursBeforeScheduledContext;
            }

            SaveButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SaveContext()) });

            // Every toggle, whether on or off, asks for the battery-optimization exemption.
            ReminderSwitch.Toggled += (o, e) => DependencyService.Get<IUIHelper>().DisableBatteryOptimizations();

            DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
        }

        private async void SaveContext()
        {

            // Empty or whitespace-only names are rejected here, before anything is saved or the UI
            // is blocked.
            if (string.IsNullOrWhiteSpace(ContextName.Text))
            {
                ShowValidationFailure();
                return;
            }

            Context.Name = ContextName.Text;

            BlockUI(BlockType.Syncing);
            await AppData.SaveLocal(localContext: Context);
            // Inserted at position 0 after the local save, so the new context appears first on the
            // dashboard.
            if (_isNewContextCreating)
                Dashboard.FocusContexts.Insert(0, Context);
            if (ReminderSwitch.IsToggled)
            {
                var scheduleNewContext = true;
                // A confirmation is needed only when a different context already holds the
                // schedule. Ids are compared case-insensitively, so rescheduling the same context
                // never prompts.
                if (DeviceParameters.IsScheduledContextExists && !DeviceParameters.ScheduledContextId.Equals(Context.Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    var oldScheduledContextName = AppData.GetContextById(DeviceParameters.ScheduledContextId).Name;
                    scheduleNewContext = await App.DisplayAppConfirmAlert(AppResources.EditSettings_OverrideScheduledContext_Title, string.Format(AppResources.EditSettings_OverrideScheduledContext_Message, oldScheduledContextName, DeviceParameters.ScheduledContextStartTime), AppResources.Ok, AppResources.Cancel);
                }
                if (scheduleNewContext)
                {
                    // Picks the next occurrence of the chosen time. At 14:00, choosing 09:00 gives
                    // tomorrow at 09:00 and choosing 16:00 gives today at 16:00. A time equal to
                    // now also rolls over to tomorrow.
                    DeviceParameters.ScheduledContextStartTime = ScheduledContextTimeOfDayTimePicker.Time > AppData.Now.TimeOfDay ?
                            AppData.Now.Date + ScheduledContextTimeOfDayTimePicker.Time :
                            AppData.Now.Date.AddDays(1) + ScheduledContextTimeOfDayTimePicker.Time;
                    DeviceParameters.ReminderHoursBeforeScheduledContext = (float)ReminderTimeSpansPicker.SelectedItem;
                    DeviceParameters.ScheduledContextId = Context.Id;
                    AppData.TryScheduleNotificationsForScheduledContext();
                    App.TraceCustomEvent("CreateScheduledContext");
                }
            }
            else
            {
                // With the switch off, scheduling is cleared only if this context was the
                // scheduled one, so another context's schedule is left alone.
                if (Context.IsScheduledContext)
                    ResetScheduledContext();
            }

            AppData.PushRemoteMetaData();
            UnblockUI(BlockType.Syncing);

            if (_isNewContextCreating)
            {
                App.TraceCustomEvent("NewContext");
            }
            else
                App.TraceCustomEvent("EditContext");

            await PopPageFromNonEmptyNavigationStack();
        }

        private async void OnRemove(object sender, EventArgs e)
        {
            // The last remaining context can't be deleted; the user gets an info alert instead.
            if (Dashboard.FocusContexts.Count == 1)
            {
                await App.DisplayAppInfoAlert(AppResources.CantDeleteDialog_Title, AppResources.CantDeleteDialog_Message, AppResources.GotIt);
                return;
            }
            if (await App.DisplayAppConfirmAlert(AppResources.Context_DeleteDialog_Title, AppResources.Context_DeleteDialog_Message, AppResources.Delete, AppResources.Cancel))
            {
                // The context leaves the dashboard list first, and its schedule is cleared before
                // the local delete and the metadata push.
                Dashboard.FocusContexts.Remove(Context);
                if (Context.IsScheduledContext)
                    ResetScheduledContext();

                BlockUI(BlockType.Syncing);
                await AppData.DeleteContextLocal(Context);
                AppData.PushRemoteMetaData();
                UnblockUI(BlockType.Syncing);

                await PopPageFromNonEmptyNavigationStack();
            }
        }

        /// <summary>
        /// Clears the stored scheduling, cancels its history and notifications, and stops the
        /// no-termination requirement. The null-conditional skips that last step when no IUIHelper
        /// is registered.
        /// </summary>
        private void ResetScheduledContext()
        {
            DeviceParameters.ResetScheduledContext();
            AppData.CancelScheduledContextHistoryAndNotifications();
            DependencyService.Get<IUIHelper>()?.StopRequireNoTermination();
        }

        private void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ShowValidationFailure();
            }
            else
            {
                if (_validationLabel != null)
                    _validationLabel.IsVisible = false;

                // This exact text turns on debug mode, and the label field then points to a new
                // notice label inserted at the same position.
                if (e.NewTextValue == "Activate babai mode")
                {                    
                    Dashboard.EasterEggActivateDebugMode();
                    _validationLabel = new Label() { Text = "Babai mode activated", TextColor = Color.Red };
                    MainContainer.Children.Insert(2, _validationLabel);
                    _validationLabel.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Reuses the existing label, so repeated failures don't stack labels.
        /// </summary>
        private void ShowValidationFailure()
        {
            if (_validationLabel == null)
            {
                _validationLabel = new Label() { Text = AppResources.EmptyContextName_Warning, TextColor = Color.Red };
                MainContainer.Children.Insert(2, _validationLabel);
            }
            _validationLabel.IsVisible = true;
        }

        private void OnConnectTodo(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns while the push goes on.
            Navigation.PushAsync(new TodoBindingsPage(Context));
        }

        private void OnReminderHelpTapped(object sender, EventArgs args)
        {
            App.DisplayAppInfoAlert(AppResources.ScheduledContext_Help_Title, AppResources.ScheduledContext_Help_Message, AppResources.GotIt);
        }
    }
}
