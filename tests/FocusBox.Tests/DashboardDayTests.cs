/*
 * Checks how the dashboard handles the day boundary and an edit made in the history, driving the
 * running app through the harness's Start, Tap, Find, Texts and WaitFor. The app's clock is moved
 * by setting AppData.CurrentTimeOffset, the gap between ViewModel.AppData.Now and the real clock,
 * so Now can be placed just past the next midnight or a few minutes away. Dashboard state is read
 * on the main thread through DeviceHost.Run or polled with WaitFor. Start(folder) reopens the app
 * on a data folder kept from an earlier Start.
 */
using System;
using System.Linq;
using Android.App;
using FocusBox.Controls;
using FocusBox.Data;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    public class DashboardDayTests
    {
        /// <summary>
        /// Starts a focus chunk and packs it through the shared job helpers; in these tests each
        /// call adds one box worth 100, as the asserts below count.
        /// </summary>
        static void PackBox()
        {
            AppJobTests.StartFocus();
            AppJobTests.PackFocusedBox();
        }

        [Fact]
        public void AfterMidnightTheDashboardShowsOnlyTheNewDaysBox()
        {
            Start();
            PackBox();
            // the app's clock passes midnight while the dashboard is shown
            ViewModel.AppData.CurrentTimeOffset = ViewModel.AppData.Now.Date.AddDays(1).AddHours(1) - DateTime.Now;
            // The offset set above is tomorrow's 01:00 minus the real clock, so Now lands one hour
            // after midnight and this second box falls in the new day.
            PackBox();

            // the new day's boxes are loaded and the dashboard redrawn (which closes the history) before the history opens
            WaitFor(() => AppData.Dashboard.Current.DateFrom == ViewModel.AppData.Now.Date
                && AppData.Dashboard.Current.DordaliaItems?.Count == 1
                && AppData.Dashboard.Current.DordaliaItems[0].Time >= ViewModel.AppData.Now.Date, "the new day's boxes");
            Tap("HistoryButton");
            WaitFor(() => Texts(Find("HistoryContainer")).Contains("+100"), "the packed box in the history");
            // Only the new day's box may be listed, so the first day's +100 must be gone from the
            // history.
            Assert.Single(Texts(Find("HistoryContainer")), t => t == "+100");
            var card = DeviceHost.Run(() => AppData.Dashboard.FocusContexts.Single().Current);
            Assert.Equal((1, 100), (card.FocusCount, card.Dordalia));
            // The total still holds both days (100 + 100 = 200), while the context card counts
            // only today's box.
            Assert.Equal(200, DeviceHost.Run(() => AppData.Dashboard.Total.Dordalia));
        }

        [Fact]
        public void AppResumedAfterMidnightStartsTheNewDay()
        {
            Start();
            AndroidDevice.Pause();
            AndroidDevice.Stop();
            ViewModel.AppData.CurrentTimeOffset = ViewModel.AppData.Now.Date.AddDays(1).AddHours(1) - DateTime.Now;
            // The day change must be picked up on resume alone, with no box packed to set it off.
            AndroidDevice.Resume();
            WaitFor(() => AppData.Dashboard.Current.DateFrom == ViewModel.AppData.Now.Date, "the new day period");
        }

        [Fact]
        public void BoxDeletedFromTheHistoryListLeavesTheChartSummingToTheCards()
        {
            Start();
            Tap("HistoryButton");
            for (int i = 0; i < 5; i++)
            {
                Tap("AddBoxesTitle");
                Tap("AddBoxesSave");
            }
            // Five boxes make 500 Dordalia, the sum that raises the level from 1 to 2 in
            // RuleTests, so the level welcome is closed before the chart is read.
            CloseLevelWelcome();
            // Sums only the chart columns on screen, so the drawn chart is checked at 100 per box
            // rather than the model.
            int chartSum() => Visible(Find("ChartContainer")).OfType<SimpleCol>().Sum(c => c.Progress.Dordalia);
            WaitFor(() => chartSum() == 500, "the chart of five boxes");

            // Deleting one box must redraw the chart (500 - 100 = 400), and the model's current
            // period must agree with it.
            Tap("baseline_delete_forever_black_24.png", Find("HistoryContainer"));
            WaitFor(() => chartSum() == 400, "the chart without the deleted box", 5);
            Assert.Equal(400, DeviceHost.Run(() => AppData.Dashboard.Current.Dordalia));
        }

        [Fact]
        public void ScheduledContextWhoseTimeHasPassedIsOfferedOnceAndNotAfterDiscard()
        {
            Start();
            string folder = DataFolder;
            // scheduled a minute ahead of an app clock two minutes behind: its time has passed at the next start
            ViewModel.AppData.CurrentTimeOffset = TimeSpan.FromMinutes(-2);
            AppJobTests.CreateScheduledContext("Morning", (ViewModel.AppData.Now + TimeSpan.FromMinutes(1)).TimeOfDay);
            Tap("SaveButton");
            WaitFor(() => CurrentPage is DashboardPage, "the dashboard");

            // Reopening on the same folder must offer the overdue context as the not-completed
            // session.
            Start(folder);
            Assert.Equal("Morning", DeviceHost.Run(() => AppData.Dashboard.NotCompletedContext?.Name));
            Tap("DISCARD");
            WaitFor(() => !AppData.Dashboard.HasNotCompletedContext, "the discarded session");

            // A third start checks that the discard was stored: nothing is offered and no "Recent
            // session" text shows.
            Start(folder);
            Assert.False(DeviceHost.Run(() => AppData.Dashboard.HasNotCompletedContext));
            Assert.DoesNotContain("Recent session", Texts());
        }

        [Fact]
        public void ScheduledContextOfferedOnResumeLosesItsAlarmOnTheCard()
        {
            Start();
            AppJobTests.CreateScheduledContext("Morning", (ViewModel.AppData.Now + TimeSpan.FromMinutes(1)).TimeOfDay);
            Tap("SaveButton");
            // Texts includes image file names, so the alarm icon's name marks the card of a
            // scheduled context.
            WaitFor(() => Texts().Contains("baseline_alarm_black_18.png"), "the scheduled context's card");

            AndroidDevice.Pause();
            AndroidDevice.Stop();
            // Two minutes ahead puts the app clock past the scheduled minute while the app is
            // stopped; on resume the session must be offered and the card must drop its alarm
            // icon.
            ViewModel.AppData.CurrentTimeOffset = TimeSpan.FromMinutes(2);
            AndroidDevice.Resume();
            WaitFor(() => AppData.Dashboard.NotCompletedContext?.Name == "Morning" && !Texts().Contains("baseline_alarm_black_18.png"),
                "the session offered and the card without its alarm", 5);
        }
    }
}
