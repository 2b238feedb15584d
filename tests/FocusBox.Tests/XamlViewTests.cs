/*
 * Drives the context editor through the app's UI. It opens the editor for the existing context,
 * checks the name and delete button filled from it and the header's style, then turns the reminder
 * switch on and off to show and hide the time picker and its start text. Last, it opens the editor
 * for a new context.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    // EditContextPage as the dashboard opens it: x:Name fields, bindings to its context (and to other elements by
    // x:Reference), a DataTrigger and the app's styles from App.xaml.
    public class XamlViewTests
    {
        [Fact]
        public void EditContextPageReactsToItsContextAndSwitch()
        {
            Start();
            Tap("My context");
            Tap("ContextEditButton");
            WaitFor(() => CurrentPage is EditContextPage, "the editor of My context");
            var page = (EditContextPage)CurrentPage;
            Assert.Equal("My context", DeviceHost.Run(() => ((Entry)Find("ContextName")).Text));
            Assert.NotNull(Find("ContextDeleteButton"));

            // The first visible Label is taken as the header, whose size 18 and bold weight come
            // from the app's styles.
            var header = DeviceHost.Run(() => (Label)Visible(page).First(e => e is Label));
            Assert.Equal(18d, header.FontSize);
            Assert.Equal(FontAttributes.Bold, header.FontAttributes);

            Assert.Null(Find("ScheduledContextTimeOfDayTimePicker"));
            DeviceHost.Run(() => ((Switch)Find("ReminderSwitch")).IsToggled = true);
            var picker = (TimePicker)Find("ScheduledContextTimeOfDayTimePicker");
            Assert.NotNull(picker);
            var now = FocusBox.ViewModel.AppData.Now;
            // Before 23:00 the picker is set to 23:30, still today; from 23:00 it is set to 00:30,
            // which is already past and so falls tomorrow. At 22:00, for example, "Starts today
            // at" is expected.
            DeviceHost.Run(() => picker.Time = now.TimeOfDay < TimeSpan.FromHours(23) ? new TimeSpan(23, 30, 0) : new TimeSpan(0, 30, 0));
            Assert.Contains(Texts(), t => t.StartsWith(now.TimeOfDay < TimeSpan.FromHours(23) ? "Starts today at" : "Starts tomorrow at"));
            DeviceHost.Run(() => ((Switch)Find("ReminderSwitch")).IsToggled = false);
            Assert.Null(Find("ScheduledContextTimeOfDayTimePicker"));

            Assert.True(DeviceHost.Back());
            Tap("CREATE NEW CONTEXT");
            WaitFor(() => CurrentPage is EditContextPage && CurrentPage != page, "the editor of a new context");
            // A new context's editor shows an empty name and no delete button.
            Assert.True(string.IsNullOrEmpty(DeviceHost.Run(() => ((Entry)Find("ContextName")).Text)));
            Assert.Null(Find("ContextDeleteButton"));
        }
    }
}
