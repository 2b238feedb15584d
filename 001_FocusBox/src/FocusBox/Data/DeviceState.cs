namespace FocusBox.Data
{
    using System;

    using FocusBox.ViewModel;

	using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Plugin.DeviceInfo;

    using Xamarin.Forms;

    public class DeviceState
    {
        public string Id { get; set; }

        public string DeviceId { get; set; }

        public DateTime? LastTimerStartTime { get; set; }

        private TimerState lastTimerState;

        public TimerState LastTimerState
        {
            get
            {
                return lastTimerState;
            }
            set
            {
                // Compares case-insensitively against the id stored in DeviceParameters, so
                // records that belong to other devices never log.
                var isDeviceIdMatched = string.Equals(DeviceParameters.DeviceId, DeviceId, StringComparison.InvariantCultureIgnoreCase);
                // Only a NotActive to NotActive assignment counts as unchanged. Moving from
                // NotActive to any other state, or between two active states, is logged.
                var isTimerStateModified = (value != TimerState.NotActive || lastTimerState != TimerState.NotActive);
                var shouldRegisterEvent = isDeviceIdMatched && Id != null && isTimerStateModified;
                if (shouldRegisterEvent)
                    AppData.RegisterSessionEvent($"DeviceState Timer State Changed = {value}, was ({lastTimerState})");
                // The value is stored whether or not an event was logged.
                lastTimerState = value;
            }
        }

        public int LastChunkLength { get; set; }

        public string LastActiveContextId { get; set; }

        public int ShortBreakStreak { get; set; }

        public DateTime? UpdateTime { get; set; }

        public string DisplayName { get; set; }

        public bool IsUserBreak { get; set; }

        public string LastActiveStepId { get; set; }

        public string LastActiveTodoItemId { get; set; }

        public int PlusFiveCount { get; set; }

        public DateTime? LastFocusChunkStart { get; set; }

        public string UserProfileInfo { get; set; }

        public string PushHubPnsHandle { get; set; }
					   
        /// <summary>
        /// The "as" cast yields null if Application.Current is not App.
        /// </summary>
        private App CurrentApp { get { return Application.Current as App; } }

        [JsonIgnore]
        public string AzureUserSid
        {
            get
            {
                var userId = string.Empty;
                if (!string.IsNullOrEmpty(UserProfileInfo))
                {
                    try
                    {
                         userId = (string)JObject.Parse(UserProfileInfo)["UserId"];
                    }
                    catch (Exception e)
                    {
                        CurrentApp.LogError(e);
                    }
                }
                return userId;
            }
        }

        public static DeviceState CreateNew()
        {
            // Logs the old id before SetNewDeviceId replaces it in persisted settings.
            AppData.RegisterSessionEvent("Current DeviceParameters.DeviceId: " + DeviceParameters.DeviceId);
            DeviceParameters.SetNewDeviceId();
            var newDeviceState = new DeviceState { DeviceId = DeviceParameters.DeviceId};
            AppData.RegisterSessionEvent("newDeviceState " + newDeviceState.DeviceId);
            // DisplayName stays null on platforms where CrossDeviceInfo is not supported.
            if (CrossDeviceInfo.IsSupported)
                newDeviceState.DisplayName = CrossDeviceInfo.Current.DeviceName;
            newDeviceState.SetUserProfileInfo();
            return newDeviceState;
        }

        internal void SetUserProfileInfo()
        {
            // A null provider becomes "" rather than the string "null".
            var authProvider = DeviceParameters.AuthProvider == null ? "" : DeviceParameters.AuthProvider.ToString();

            // Snapshots the current login values from DeviceParameters into JSON. AzureUserSid
            // reads UserId back out of it.
            this.UserProfileInfo = JsonConvert.SerializeObject(new
            {
                UserNameOnFirstLogin = DeviceParameters.UserNameOnFirstLogin,
                UserName = DeviceParameters.UserName,
                AzureUserNameIdentifier = DeviceParameters.AzureUserNameIdentifier,
                UserId = DeviceParameters.UserId,
                AuthProvider = authProvider
            });
        }
  
        public static void StartModify() { IsModifying = true; }

        public static void FinishModify() { IsModifying = false; }

        /// <summary>
        /// Static, so one flag covers all DeviceState instances. The two methods above just set and
        /// clear it with no nesting count.
        /// </summary>
        public static bool IsModifying { get; private set; }

        public void SetPropertiesFromTimer(ITimerModel timer)
        {
            var context = timer.CurrentContext;
            LastActiveStepId = context.CurrentStep?.Id;
            LastActiveTodoItemId = context.CurrentTodoItem?.Id;
            LastActiveContextId = context.Id;
            LastTimerStartTime = timer.StartTime;
            // Truncates to whole seconds: a 1500.9 s chunk is stored as 1500.
            LastChunkLength = (int)timer.ChunkLength.TotalSeconds;
            LastTimerState = timer.TimerState;
            IsUserBreak = timer.IsUserBreak;
            // Only a PomodoroTimerModel carries a break streak; any other timer stores 0.
            ShortBreakStreak = (timer as PomodoroTimerModel)?.ShortBreakStreak ?? 0;
            PlusFiveCount = timer.PlusFiveCount;
            LastFocusChunkStart = timer.LastFocusedTimerStart;
        }

        public void SetPropertiesFromOtherDeviceState(DeviceState latestDeviceState)
        {
            // Copies only timer-related fields. Id, DeviceId, DisplayName, UserProfileInfo,
            // PushHubPnsHandle and UpdateTime keep this record's values.
            LastActiveContextId = latestDeviceState.LastActiveContextId;
            LastActiveStepId = latestDeviceState.LastActiveStepId;
            LastActiveTodoItemId = latestDeviceState.LastActiveTodoItemId;
            LastTimerStartTime = latestDeviceState.LastTimerStartTime;
            LastChunkLength = latestDeviceState.LastChunkLength;
            LastTimerState = latestDeviceState.LastTimerState;
            IsUserBreak = latestDeviceState.IsUserBreak;
            ShortBreakStreak = latestDeviceState.ShortBreakStreak;
            PlusFiveCount = latestDeviceState.PlusFiveCount;
            LastFocusChunkStart = latestDeviceState.LastFocusChunkStart;
         }

        public void SetLastStateFromScheduledContext()
        { 
            LastActiveContextId = DeviceParameters.ScheduledContextId;
            LastTimerState = TimerState.Idle;
            LastTimerStartTime = DeviceParameters.ScheduledContextStartTime;
            LastChunkLength = ((App)Application.Current).AppData.Settings.IdleChunkSeconds;
        }

        public void ResetProperties()
        {
            if(((App)Application.Current).AppData.Dashboard.NotCompletedContext != null)
            {
                ((App)Application.Current).AppData.Dashboard.NotCompletedContext.CurrentStep = null;
                ((App)Application.Current).AppData.Dashboard.NotCompletedContext.CurrentTodoItem = null;
                ((App)Application.Current).AppData.Dashboard.NotCompletedContext = null;
            }
            AppData.RegisterSessionEvent(null);

            LastActiveContextId = null;
            LastActiveStepId = null;
            LastActiveTodoItemId = null;
            LastTimerStartTime = null;
            LastChunkLength = 0;
            // Goes through the LastTimerState setter, so clearing an active state logs an event
            // for this device's own record.
            LastTimerState = TimerState.NotActive;
            ShortBreakStreak = 0;
            IsUserBreak = false;
            PlusFiveCount = 0;
            LastFocusChunkStart = null;
        }

    }
}
