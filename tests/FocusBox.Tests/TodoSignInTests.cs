// Sign-ins through the device's browser: the app opens the provider's page with Launcher, the test plays the browser
// (the backend's plain sign-in redirects to the app's scheme) and hands that URI to the device as a VIEW intent, which
// the app's redirect activity passes to the authenticator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using FocusBox.Data;
using FocusBox.Data.Todo;
using FocusBox.Logic;
using Xamarin.Essentials.Internals;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static FocusBox.Tests.AppHarness;

namespace FocusBox.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test. The constructor hooks Launcher's open call, and
    /// Dispose unhooks it so later tests stop writing into this instance.
    /// </summary>
    public class TodoSignInTests : IDisposable
    {
        /// <summary>
        /// Automatic redirects are off so the backend's redirect response is kept, and its
        /// Location, the URI with the app's scheme, can be read instead of followed.
        /// </summary>
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// Holds the URI the app last asked the browser to open. It stays null until the app opens
        /// one, and a test can reset it to wait for the next.
        /// </summary>
        Uri opened;

        public TodoSignInTests()
        {
            // The hook records the URI and completes at once, so no real browser opens.
            EssentialsHost.OpenUri = uri =>
            {
                opened = uri;
                return Task.CompletedTask;
            };
        }

        public void Dispose()
        {
            EssentialsHost.OpenUri = null;
        }

        void SignInInBrowser()
        {
            WaitFor(() => opened != null, "the browser");
            // The GET plays the browser's sign-in, and the Location header carries the redirect
            // that a real browser would hand to the app.
            var redirect = http.GetAsync(opened).Result.Headers.Location;
            AndroidDevice.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(redirect.OriginalString)));
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws on a non-success status, so a failed setup post fails the
        /// test here rather than later.
        /// </summary>
        static void PutTask(string provider, string list, string title) =>
            http.PostAsync(BackendUrl + "/site/" + provider + "/tasks",
                new FormUrlEncodedContent(new Dictionary<string, string> { { "list", list }, { "title", title } })).Result.EnsureSuccessStatusCode();

        [Fact]
        public void GoogleTasksSignInComesBackThroughTheRedirectActivityAndTheTasksPutThereShow()
        {
            Start();
            PutTask("google", "Home", "Buy milk");
            PutTask("google", "Home", "Call mom");
            DeviceHost.Run(() => AppData.Settings.CurrentLevel = Level.GetByOrder(5));
            Tap("My context");
            Tap("MANAGE");
            Tap("Todo lists");
            Tap("Google Tasks");

            SignInInBrowser();
            // The switch for each offered list is found by its AutomationId, which is
            // IsConnectedSwitch_ followed by the list's name.
            WaitFor(() => Find("IsConnectedSwitch_Home") != null, "the lists offered");
            // After the VIEW intent the app's MainActivity must be in front again.
            Assert.IsType<FocusBox.Droid.MainActivity>(AndroidDevice.CurrentActivity);
            Assert.Equal(new[] { "Home" }, Visible().Where(e => e.AutomationId == "TitleLabel").Select(TextOf));
            DeviceHost.Run(() => ((Switch)Find("IsConnectedSwitch_Home")).IsToggled = true);
            Tap("SaveButton");
            Assert.True(DeviceHost.Back());
            CloseLevelWelcome();
            WaitFor(() => CurrentPage is DashboardPage && Texts().Contains("Buy milk") && Texts().Contains("Call mom"), "the list's tasks on the context");

            // the task in the timer: its complete tooltip opens again after it was closed
            AppJobTests.StartFocus("Play Buy milk");
            // The second pass proves the tooltip opens again after HideButton closed it.
            for (int i = 0; i < 2; i++)
            {
                Tap("TodoTimer");
                Settle();
                Assert.Contains(FocusBox.Resx.TooltipResources.CreateCompleteTask_Title, Texts());
                Tap("HideButton");
                Settle();
                Assert.DoesNotContain(FocusBox.Resx.TooltipResources.CreateCompleteTask_Title, Texts());
            }
        }

        [Fact]
        public void AppleSignInCancelledInTheBrowserEndsAndASecondOneComesBackThroughTheRedirectActivityAndSignsTheUserIn()
        {
            Start();
            // The sync task is discarded and not awaited. The test only needs the account page it
            // leads to.
            DeviceHost.Run(() => { _ = AppData.TrySyncAndLoadData(null); });
            WaitFor(() => CurrentPage is AccountPage, "the account page");
            Tap("Apple");
            Tap("SignInButton");
            WaitFor(() => opened != null, "the browser");
            // Clearing `opened` makes the second sign-in wait for a fresh URI rather than reuse
            // the cancelled one.
            opened = null;
            // OnCancelled is called straight on the authenticator, as a browser cancel would end
            // the sign-in.
            TodoProvider.Authenticator.OnCancelled();
            WaitFor(() => Texts().Contains("SIGN IN"), "the sign-in to end");
            Assert.False(DeviceParameters.IsLoggedIn);

            Tap("SignInButton");
            SignInInBrowser();
            WaitFor(() => DeviceParameters.IsLoggedIn && Texts().Contains("SIGN OUT"), "the signed-in account page");
            Assert.Equal("user@apple.example", DeviceParameters.UserName);
        }
    }
}
