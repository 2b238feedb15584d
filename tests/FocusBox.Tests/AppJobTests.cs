/*
 * End-to-end tests that boot the app on the simulated Android device through AppHarness, drive its
 * pages by tapping and typing, and check the timer, contexts, history, alarms and notifications.
 * Every test begins with Start, which gives a new data folder and backend. Tests that pass the
 * earlier DataFolder back to Start relaunch the same device with the same backend, to check what
 * the app kept. The shared steps need an order: StartFocus must run before PackFocusedBox, and
 * CreateScheduledContext leaves the editor open for the caller to save.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Droid.Dependencies;
using FocusBox.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    public class AppJobTests
    {
        [Fact]
        public void StartShowsStartPageThenDashboardWithDefaultContext()
        {
            Start();
            // LaunchPage is captured in the same main-thread job as the launch, so it is still the
            // StartPage; Texts(launch) reads that page, while Texts() reads the dashboard that
            // replaced it.
            var launch = Assert.IsType<StartPage>(LaunchPage);
            Assert.Contains(AppResources.Loading, Texts(launch));
            Assert.Contains("My context", Texts());
        }

        // Plays a context and goes through the timer's explanation as a first-time user does.
        internal static void StartFocus(string play = "play.png")
        {
            Tap(play);
            WaitFor(() => CurrentPage is TimerPage, "the timer page");
            // Taps "Got it" for as long as the timer still wants to explain the flow, capped at
            // ten taps, so a screen that never stops asking fails the assertion below instead of
            // looping forever.
            for (int i = 0; i < 10 && DeviceHost.Run(() => AppData.Timer.ShouldExplainFlow); i++)
                Tap("Got it");
            Assert.False(DeviceHost.Run(() => AppData.Timer.ShouldExplainFlow));
        }

        // Lets the focus run out, packs the box and goes back to the dashboard.
        internal static void PackFocusedBox()
        {
            // Cuts the running focus short through the UI-test helper, because WaitFor gives up
            // after 20 seconds while a focus runs for about 20 minutes; the returned 0 is
            // otherwise unused.
            DeviceHost.Run(() => { TestsHelpers.AppDataUITestsExtensions.SetCurrentChunkPreTimeout(AppData, 1); return 0; });
            WaitFor(() => AppData.Timer.TimerState == TimerState.Packing, "packing");
            // Tapping "+100" during packing ends it, and the later checks look for that 100 in the
            // context list and the history.
            Tap("+100");
            WaitFor(() => AppData.Timer.TimerState == TimerState.Idle, "the idle state after packing");
            Assert.True(DeviceHost.Back());
            WaitFor(() => CurrentPage is DashboardPage, "the dashboard");
        }

        // Fills in a new context on EditContextPage that starts automatically at the given time of day (not saved yet).
        internal static void CreateScheduledContext(string name, TimeSpan timeOfDay)
        {
            Tap("CREATE NEW CONTEXT");
            WaitFor(() => CurrentPage is EditContextPage, "the context editor");
            Type("ContextName", name);
            DeviceHost.Run(() => ((Switch)Find("ReminderSwitch")).IsToggled = true);
            DeviceHost.Run(() => ((TimePicker)Find("ScheduledContextTimeOfDayTimePicker")).Time = timeOfDay);
        }

        // The stand-in keeps the lifecycle state internal, as Android does; the device's view of it.
        static string ActivityState() => typeof(Activity).GetProperty("LifecycleState", System.Reflection.BindingFlags.NonPublic
            | System.Reflection.BindingFlags.Instance).GetValue(AndroidDevice.CurrentActivity).ToString();

        static TimeSpan TimeLeftShown()
        {
            string text = TextOf(Find("TimeLeftLabel"));
            // The label reads like "Focus · 19:58"; the part after the last '·' is parsed as
            // minutes and seconds, so that example gives 19 min 58 s.
            return TimeSpan.ParseExact(text.Split('·').Last().Trim(), @"mm\:ss", null);
        }

        [Fact]
        public void PlayOpensTimerWhoseTimeRunsAndBackReturnsToDashboard()
        {
            Start();
            StartFocus();
            // Waiting for "Focus · 19:" makes sure the first reading is taken from a running
            // focus, not from the page before the timer starts.
            WaitFor(() => TextOf(Find("TimeLeftLabel")).StartsWith("Focus · 19:"), "the focus time left");
            var first = TimeLeftShown();
            Thread.Sleep(2100);
            // After 2.1 s the shown time should drop by about 2 s (19:58 to 19:56); the 1 to 4 s
            // range allows for whole-second display and main-thread delays.
            Assert.InRange(first - TimeLeftShown(), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4));

            Assert.True(DeviceHost.Back());
            WaitFor(() => CurrentPage is DashboardPage, "the dashboard after back");
            // Back during a focus raises a stop alert; the harness accepts alerts by default, so
            // the timer ends NotActive.
            Assert.Contains(Alerts, a => a.Accept == AppResources.Stop);
            Assert.Equal(TimerState.NotActive, DeviceHost.Run(() => AppData.Timer.TimerState));
        }

        [Fact]
        public void CreatedContextIsListedKeptAndItsPackedBoxCounts()
        {
            Start();
            // Start(folder) keeps the backend, since only a null folder with sameBackend false, or
            // no backend at all, makes a new one.
            string folder = DataFolder;
            Tap("CREATE NEW CONTEXT");
            WaitFor(() => CurrentPage is EditContextPage, "the context editor");
            Type("ContextName", "Reading");
            Tap("SaveButton");
            // The page switch alone does not prove the new row is there, so both are awaited.
            WaitFor(() => CurrentPage is DashboardPage && Texts().Contains("Reading"), "the new context in the list");

            // Find matches StyleId or AutomationId first, so the context's own play button is
            // found by "StartContext_" plus its name.
            StartFocus("StartContext_Reading");
            Assert.Equal("Reading", DeviceHost.Run(() => AppData.Timer.CurrentContext.Name));
            PackFocusedBox();
            Assert.Contains("100", Texts(Find("ContextListContainer")));
            Tap("HistoryButton");
            WaitFor(() => Texts(Find("HistoryContainer")).Contains("+100"), "the packed box in the history");
            Assert.Contains("Reading", Texts(Find("HistoryContainer")));

            // The relaunch on the same folder must show both the created context and the default
            // one.
            Start(folder);
            Assert.Contains("Reading", Texts());
            Assert.Contains("My context", Texts());
        }

        [Fact]
        public void ScheduledContextSetsAlarmsAndItsReminderIsPosted()
        {
            Start();
            // The start is three hours after AppData.Now, so the 119 to 120 minute range below
            // means picker index 2 sets the reminder an hour before the start; the lower bound
            // allows for time spent saving.
            CreateScheduledContext("Morning", (FocusBox.ViewModel.AppData.Now + TimeSpan.FromHours(3)).TimeOfDay);
            DeviceHost.Run(() => ((Picker)Find("ReminderTimeSpansPicker")).SelectedIndex = 2);
            Tap("SaveButton");
            WaitFor(() => CurrentPage is DashboardPage, "the dashboard");

            var alarms = AndroidDevice.Alarms.Where(a => a.Component == typeof(ScheduledNotificatorReceiver).FullName).ToList();
            var reminder = Assert.Single(alarms, a => a.Intent.GetIntExtra("id", -1) == (int)NotificationType.ContextReminder);
            Assert.InRange(reminder.DueIn, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(120));
            Assert.Single(alarms, a => a.Intent.GetIntExtra("id", -1) == (int)NotificationType.ScheduledContextStart);
            // Nothing is posted yet: the notification comes only once the alarm's intent reaches
            // the receiver.
            Assert.DoesNotContain(AndroidDevice.Notifications, n => n.Title == reminder.Intent.GetStringExtra("title"));

            // Delivers the reminder's intent to the receiver by hand, on the main thread, as the
            // due alarm would.
            AndroidDevice.RunOnMainThread(() => new ScheduledNotificatorReceiver().OnReceive(Android.App.Application.Context, reminder.Intent));
            var posted = Assert.Single(AndroidDevice.Notifications, n => n.Title == reminder.Intent.GetStringExtra("title"));
            Assert.Equal(string.Format(NotificationsResources.ScheduledContext_Reminder_Title, "Morning"), posted.Title);
            Assert.Equal(reminder.Intent.GetStringExtra("message"), posted.Text);
        }

        [Fact]
        public void ScheduledContextDeletedOnAnotherDeviceIsUnscheduledAtTheNextStart()
        {
            Start();
            string folder = DataFolder;
            CreateScheduledContext("Morning", (FocusBox.ViewModel.AppData.Now + TimeSpan.FromHours(3)).TimeOfDay);
            Tap("SaveButton");
            WaitFor(() => CurrentPage is DashboardPage, "the dashboard");
            // gone from the store as a sync takes it, while this device still holds the schedule
            var morning = DeviceHost.Run(() => AppData.Dashboard.FocusContexts.Single(c => c.Name == "Morning"));
            DatabaseTests.OnMain(() => AppData.DeleteContextLocal(morning));

            // The relaunch must notice that the scheduled context is gone, clear the flag and
            // cancel the start alarm, while other alarms may stay.
            Start(folder);
            Assert.False(DeviceParameters.IsScheduledContextExists);
            Assert.DoesNotContain(AndroidDevice.Alarms, a => a.Component == typeof(ScheduledNotificatorReceiver).FullName
                && a.Intent.GetIntExtra("id", -1) == (int)NotificationType.ScheduledContextStart);
        }

        [Fact]
        public void FocusAlarmWakesTheAppAfterSleepAndTheTimerGoesOn()
        {
            Start();
            StartFocus();
            // The focus alarm is due between 19 and 20 minutes from now: a 20 minute focus, less
            // the seconds already spent.
            Assert.Single(AndroidDevice.Alarms, a => a.Component == typeof(ScheduledNotificatorReceiver).FullName
                && a.Intent.GetIntExtra("id", -1) == (int)NotificationType.TimerState && a.DueIn > TimeSpan.FromMinutes(19) && a.DueIn <= TimeSpan.FromMinutes(20));

            AndroidDevice.Pause();
            AndroidDevice.Stop();
            // Pause and Stop leave the activity Stopped, so the Resumed state awaited below can
            // only come from the alarm.
            Assert.Equal("Stopped", ActivityState());
            DeviceHost.Run(() => { TestsHelpers.AppDataUITestsExtensions.SetCurrentChunkPreTimeout(AppData, 2); return 0; });
            WaitFor(() => ActivityState() == "Resumed", "the alarm to bring the app back", 10);
            // The wake lock taken for the alarm must be released once the app is back, or the
            // device would stay awake.
            WaitFor(() => Android.OS.PowerManager.HeldWakeLocks == 0, "the alarm's wake lock to be released", 10);

            WaitFor(() => AppData.Timer.TimerState == TimerState.Packing, "packing after the focus ended");
            Assert.IsType<TimerPage>(CurrentPage);
            var first = TimeLeftShown();
            Thread.Sleep(2100);
            // Checks that the packing countdown keeps ticking after the alarm woke the app.
            Assert.InRange(first - TimeLeftShown(), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4));
        }

        [Fact]
        public void LongSleepAddsTheMissedBoxesAndTheTimerIsWhereTheFlowGot()
        {
            Start();
            StartFocus();
            AndroidDevice.Pause();
            AndroidDevice.Stop();
            // focus 20 min, packing 1 min, idle 20 min: the sleep ends a packing and an idle box
            FocusBox.ViewModel.AppData.CurrentTimeOffset += TimeSpan.FromMinutes(42);
            // On resume the app catches up 42 minutes: 20 + 1 + 20 = 41, so it lands one minute
            // into a new idle box.
            AndroidDevice.Resume();

            WaitFor(() => AppData.Timer.TimerState == TimerState.Idle, "the idle state after the sleep");
            // the idle box that follows began at minute 41 (an idle timer does not tick: StartChunkTick)
            WaitFor(() => TextOf(Find("TimeLeftLabel")).StartsWith("Idle · 18:"), "the idle time left");
            var progress = DeviceHost.Run(() => AppData.Timer.CurrentContext.Current);
            // No packing choice was made during the sleep, so FocusCount stays 0 and the two ended
            // boxes count as one distracted and one idle.
            Assert.Equal((0, 1, 1), (progress.FocusCount, progress.DistractedCount, progress.IdleCount));
        }
    }
}
