// The device's part for the tests: a backend stand-in and a fresh data folder per new device (or a given folder and the same backend),
// MainActivity launched as the launcher does, alerts answered with a settable answer, and small page helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using FocusBox.Controls.Levels;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FocusBox.Tests
{
    public static class AppHarness
    {
        static readonly string[] UrlSettings =
        {
            "BackendUrl", "BackendTestUrl", "DordaliaUrl", "StoreUrl", "ZbbServiceUrl", "GoogleAuthUrl", "GoogleTokenUrl",
            "GoogleTasksApiUrl", "MicrosoftLoginUrl", "MicrosoftGraphUrl", "TodoistAuthUrl", "TodoistApiUrl", "AppleAuthUrl"
        };

        static Backend.Server backend;
        static bool running;

        /// <summary>What the next alerts answer (true: accept).</summary>
        public static bool AlertAnswer { get; set; } = true;

        /// <summary>The alerts shown since the last start: title, message, accept, cancel.</summary>
        public static List<(string Title, string Message, string Accept, string Cancel)> Alerts { get; } =
            new List<(string, string, string, string)>();

        public static string DataFolder { get; private set; }

        /// <summary>The page shown right after MainActivity's OnCreate/OnStart/OnResume returned.</summary>
        public static Page LaunchPage { get; private set; }

        public static string BackendUrl => backend.Url;

        /// <summary>Where the backend stand-in keeps what it received (backend.json).</summary>
        public static string BackendFolder { get; private set; }

        /// <summary>Stops a running app, boots the device on <paramref name="dataFolder"/> (if null: a new temp folder and,
        /// unless <paramref name="sameBackend"/>, a new backend), launches MainActivity and waits for the dashboard (closing
        /// the level's welcome page with its primary action, unless <paramref name="keepWelcome"/>).</summary>
        public static App Start(string dataFolder = null, bool sameBackend = false, bool keepWelcome = false)
        {
            Stop();
            // && binds before ||: a new backend comes when a new folder is asked for without
            // sameBackend, or when none exists yet.
            if (dataFolder == null && !sameBackend || backend == null)
            {
                // a new device gets its own servers, so no test sees another's synced data
                backend?.Dispose();
                // Port 0 leaves the port to be chosen, so the address in use is read back from
                // backend.Url.
                backend = Backend.Program.Start("http://127.0.0.1:0", BackendFolder = NewFolder());
                foreach (string key in UrlSettings)
                    Environment.SetEnvironmentVariable("FOCUSBOX_" + key, backend.Url);
            }
            DataFolder = dataFolder ?? NewFolder();
            // The alert handler adds from its own calls, so clearing takes the same lock.
            lock (Alerts)
                Alerts.Clear();
            // Reset so a test that answered false does not leave later starts cancelling alerts.
            AlertAnswer = true;
            DeviceHost.AlertHandler = (page, title, message, accept, cancel) =>
            {
                lock (Alerts)
                    Alerts.Add((title, message, accept, cancel));
                return Task.FromResult(AlertAnswer);
            };
            AndroidDevice.Boot(DataFolder);
            // Tests move the app clock. Every start sets it back to real time, and a restart on
            // the same folder relies on that.
            AppData.CurrentTimeOffset = TimeSpan.Zero;
            // in one main-thread job, so nothing the start queued has run yet
            LaunchPage = AndroidDevice.RunOnMainThread(() =>
            {
                AndroidDevice.Launch<FocusBox.Droid.MainActivity>();
                return DeviceHost.CurrentPage;
            });
            FocusBox.Data.DeviceParameters.IsDebugMode = false;
            // Set before the wait, so a start that times out is still stopped by the next Start.
            running = true;
            // A level reached on the way shows its welcome page before the dashboard.
            WaitFor(() => DeviceHost.CurrentPage is DashboardPage || DeviceHost.CurrentPage is WelcomeLevelPage, "the dashboard");
            if (!keepWelcome && CurrentPage is WelcomeLevelPage)
                CloseLevelWelcome();
            Settle();
            return (App)Xamarin.Forms.Application.Current;
        }

        /// <summary>Waits for the welcome page of a level just reached and closes it with its primary action.</summary>
        public static void CloseLevelWelcome()
        {
            WaitFor(() => DeviceHost.CurrentPage is WelcomeLevelPage, "the level's welcome page");
            Tap("WelcomePrimaryButtonId");
            WaitFor(() => DeviceHost.CurrentPage is DashboardPage, "the dashboard after the welcome page");
        }

        /// <summary>Pauses, stops and destroys the activity, and ends the process: the app's timer ticks no more.</summary>
        public static void Stop()
        {
            // Start always calls Stop first, so a second Stop does nothing.
            if (!running)
                return;
            running = false;
            AndroidDevice.Pause();
            AndroidDevice.Stop();
            AndroidDevice.Destroy();
            // Without this, the stopped app's timer would go on ticking into the next test.
            DeviceHost.Run(() => AppData.Timer.SuspendTick());
            Settle();
        }

        public static string NewFolder()
        {
            // Each call gives a new folder, so no device sees another's data. The folders are not
            // deleted here.
            string folder = Path.Combine(Path.GetTempPath(), "focusbox-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static AppData AppData => ((App)Xamarin.Forms.Application.Current).AppData;

        public static Page CurrentPage => DeviceHost.Run(() => DeviceHost.CurrentPage);

        /// <summary>Lets the main thread finish what is queued.</summary>
        public static void Settle(int milliseconds = 200)
        {
            // The sleep lets timers post their work. The empty job then returns only after the
            // main thread reaches it.
            Thread.Sleep(milliseconds);
            DeviceHost.Run(() => { });
        }

        /// <summary>Polls <paramref name="condition"/> on the main thread until it holds; fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, string what, int timeoutSeconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            // The condition runs on the main thread, so it never reads the UI while the UI
            // changes. The timeout message lists the page, its texts and the crashes.
            while (!DeviceHost.Run(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"waited {timeoutSeconds} s for {what}; page: {CurrentPage?.GetType().Name}, texts: "
                        + string.Join(" | ", Texts()) + "; crashes: " + string.Join("; ", AndroidDevice.Crashes.Select(c => c.Message)));
                Thread.Sleep(100);
            }
        }

        /// <summary>The visible elements of <paramref name="root"/> (the current page if null), in tree order.</summary>
        public static List<Element> Visible(Element root = null) => DeviceHost.Run(() => VisibleOf(root ?? DeviceHost.CurrentPage).ToList());

        static IEnumerable<Element> VisibleOf(Element element)
        {
            // A hidden element hides its whole subtree.
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in DeviceHost.ChildrenOf(element))
                foreach (var item in VisibleOf(child))
                    yield return item;
        }

        /// <summary>
        /// Images give their file name, so image buttons such as "play.png" can be found by it.
        /// </summary>
        public static string TextOf(Element e) => e switch
        {
            Label label when label.FormattedText != null => string.Concat(label.FormattedText.Spans.Select(s => s.Text)),
            Label label => label.Text,
            Entry entry => entry.Text,
            Image image => (image.Source as FileImageSource)?.File,
            _ => null
        };

        /// <summary>The visible texts (image files too) of <paramref name="root"/> or the current page.</summary>
        public static List<string> Texts(Element root = null) =>
            DeviceHost.Run(() => Visible(root).Select(TextOf).Where(t => !string.IsNullOrWhiteSpace(t)).ToList());

        /// <summary>The visible element with this StyleId (x:Name) or AutomationId, else the one showing this text (exactly, then in part), else null.</summary>
        public static Element Find(string nameOrText, Element root = null)
        {
            // Matches are tried in order: id first, then exact text, then text containing it. So
            // "Got it" finds its button before a longer label that contains it.
            var all = Visible(root);
            return DeviceHost.Run(() => all.FirstOrDefault(e => e.StyleId == nameOrText || e.AutomationId == nameOrText)
                ?? all.FirstOrDefault(e => string.Equals(TextOf(e), nameOrText, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => TextOf(e)?.Contains(nameOrText, StringComparison.OrdinalIgnoreCase) == true));
        }

        /// <summary>Waits until the element shows, taps it and lets the main thread settle.</summary>
        public static void Tap(string nameOrText, Element root = null)
        {
            Element element = null;
            WaitFor(() => (element = Find(nameOrText, root)) != null, "\"" + nameOrText + "\"");
            Assert.True(DeviceHost.Tap(element), "nothing to tap at \"" + nameOrText + "\"");
            Settle();
        }

        /// <summary>Types into the Entry with this x:Name and completes it.</summary>
        public static void Type(string name, string text)
        {
            // The cast throws if the name finds something other than an Entry.
            var entry = (Entry)Find(name) ?? throw new InvalidOperationException("no entry " + name);
            DeviceHost.Run(() =>
            {
                entry.Text = text;
                // Completed handlers run as they would when the keyboard's done key is pressed.
                entry.SendCompleted();
            });
            Settle();
        }
    }
}
