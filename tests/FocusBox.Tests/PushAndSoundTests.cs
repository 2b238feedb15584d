// The push and sound jobs on the device: Firebase's token at the first start and the registration and device activity
// it allows, a message delivered to the device, and the timer's sounds.
using System.IO;
using System.Linq;
using Android.App;
using Firebase.Messaging;
using FocusBox.Data;
using FocusBox.Droid.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    public class PushAndSoundTests
    {
        [Fact]
        public void FirstStartGetsATokenRegistersAndSendsTheDeviceActivity()
        {
            Start();
            string token = FirebaseMessagingDevice.Token;
            Assert.False(string.IsNullOrEmpty(token));
            // backend.json in the backend folder holds what the test backend kept; the wait ends
            // when it carries the token as PnsHandle.
            string kept = Path.Combine(BackendFolder, "backend.json");
            WaitFor(() => File.Exists(kept) && File.ReadAllText(kept).Contains("\"PnsHandle\":\"" + token + "\""),
                "the device activity with the token at the backend");
        }

        [Fact]
        public void DeliveredMessageIsPostedOnThePushChannel()
        {
            Start();
            FirebaseMessagingDevice.Deliver(new RemoteMessage("focusbox", null, "Hello", "Time to focus"));
            // The notification must carry the push id and push channel along with the message's
            // title and text.
            WaitFor(() => AndroidDevice.Notifications.Any(n => n.Id == FirebasePushMessagingService.PushNotificationId
                && n.ChannelId == "Dordalia.Push.Info.ChannelId" && n.Title == "Hello" && n.Text == "Time to focus"), "the push notification");
        }

        [Fact]
        public void StartingFocusPlaysItsSoundAndMutedPackingPlaysNone()
        {
            Start();
            AppJobTests.StartFocus();
            WaitFor(() => AndroidDevice.Sounds.Contains("startedfocus.mp3"), "the focus sound");

            // Muting is set through the UI switch before packing, so the packing sound must be
            // held back.
            DeviceHost.Run(() => ((Switch)Find("MuteSwitch")).IsToggled = true);
            // Run needs a value to return, hence the 0; the wait below confirms that the timer
            // reached packing.
            DeviceHost.Run(() => { TestsHelpers.AppDataUITestsExtensions.SetCurrentChunkPreTimeout(AppData, 1); return 0; });
            WaitFor(() => AppData.Timer.TimerState == TimerState.Packing, "packing");
            // Tapping +100 packs the box, which would play a sound if muting were ignored.
            Tap("+100");
            WaitFor(() => AppData.Timer.TimerState == TimerState.Idle, "the idle state after packing");
            // Gives a late sound time to arrive before the list is compared.
            Settle(500);
            // Only the focus sound played before muting may be in the list.
            Assert.Equal(new[] { "startedfocus.mp3" }, AndroidDevice.Sounds);
        }
    }
}
