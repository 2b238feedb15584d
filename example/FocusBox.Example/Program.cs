// The device's part: boots the Android stand-in with a data folder, starts the backend stand-in on 127.0.0.1, launches
// MainActivity, prints the current page and takes commands from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Firebase.Messaging;
using Plugin.Segmented.Control;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FocusBox.Example
{
    public static class Program
    {
        /// <summary>
        /// Each of these settings becomes an environment variable FOCUSBOX_&lt;name&gt; holding the
        /// same backend URL, so every service the app calls is reached at one server.
        /// Browser.PutTask reads these variables too.
        /// </summary>
        static readonly string[] UrlSettings =
        {
            "BackendUrl", "BackendTestUrl", "DordaliaUrl", "StoreUrl", "ZbbServiceUrl", "GoogleAuthUrl", "GoogleTokenUrl",
            "GoogleTasksApiUrl", "MicrosoftLoginUrl", "MicrosoftGraphUrl", "TodoistAuthUrl", "TodoistApiUrl", "AppleAuthUrl"
        };

        /// <summary>
        /// Set by the alert handler and cleared by accept or cancel. While it is non-null, accept
        /// answers the alert instead of the browser.
        /// </summary>
        static TaskCompletionSource<bool> pendingAlert;

        // How many of the device's started sounds `notifications` has listed.
        static int soundsListed;

        // The screen; what the app itself writes to the console goes to standard error, as to a device's log.
        static TextWriter Screen;

        public static int Main(string[] args)
        {
            // "--data <folder>" picks the data folder; without it, or with --data as the last
            // argument, "focusbox-data" under the current directory is used.
            int dataArg = Array.IndexOf(args, "--data");
            string data = Path.GetFullPath(dataArg >= 0 && dataArg + 1 < args.Length ? args[dataArg + 1] : "focusbox-data");
            Directory.CreateDirectory(data);
            // Screen must capture the real standard output before SetOut redirects Console to
            // standard error; swapping these two lines would send the screen to standard error as
            // well.
            Screen = Console.Out;
            Console.SetOut(Console.Error);

            // --backend <url>: a backend that is already running (e.g. shared by two devices); else one of its own
            int backendArg = Array.IndexOf(args, "--backend");
            // Port 0 lets the system choose a free port, and backend.Url reports the one chosen.
            // With --backend, backend stays null, nothing is disposed at exit, and the next
            // argument, minus any trailing slash, is used instead.
            using var backend = backendArg >= 0 ? null : Backend.Program.Start("http://127.0.0.1:0", Path.Combine(data, "backend"));
            foreach (string key in UrlSettings)
                Environment.SetEnvironmentVariable("FOCUSBOX_" + key, backend?.Url ?? args[backendArg + 1].TrimEnd('/'));

            // Each alert replaces any alert still pending. The task it returns completes only when
            // the user types accept (true) or cancel (false).
            DeviceHost.AlertHandler = (page, title, message, accept, cancel) =>
            {
                pendingAlert = new TaskCompletionSource<bool>();
                Screen.WriteLine($"ALERT {title}: {message} [accept: {accept ?? "-"}] [cancel: {cancel ?? "-"}]");
                return pendingAlert.Task;
            };
            // A URI opened through Xamarin.Essentials lands in Browser instead of a real browser.
            Xamarin.Essentials.Internals.EssentialsHost.OpenUri = uri => Browser.Open(uri, Screen);

            AndroidDevice.Boot(Path.Combine(data, "app"));
            AndroidDevice.Launch<FocusBox.Droid.MainActivity>();
            // Gives the app's startup time to run before the first screen is printed.
            Settle(1500);
            Show();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most three parts, so the text after the second word keeps its
                // spaces: "type title Buy milk now" gives "type", "title" and "Buy milk now".
                string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                try
                {
                    // Only quit returns false. A failing command prints its message and the loop
                    // goes on.
                    if (!Execute(parts))
                        break;
                }
                catch (Exception ex)
                {
                    Screen.WriteLine("error: " + ex.Message);
                }
            }
            // End of input and quit both pause and stop the activity, then give it half a second
            // to finish.
            AndroidDevice.Pause();
            AndroidDevice.Stop();
            Settle(500);
            return 0;
        }

        static bool Execute(string[] parts)
        {
            // Everything after the command, joined by single spaces: "tap Start focus" gives
            // "Start focus". Commands that take a name and a text use parts[1] and parts[2]
            // instead.
            string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : null;
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "show":
                    break;
                case "tap":
                    Screen.WriteLine(DeviceHost.Tap(Find(arg)) ? "tapped" : "nothing to tap there");
                    break;
                case "type":
                    DeviceHost.Run(() =>
                    {
                        var element = Find(parts[1]);
                        if (element is Entry entry)
                        {
                            // A missing text clears the entry, and SendCompleted raises Completed
                            // as if the user had confirmed the input.
                            entry.Text = parts.Length > 2 ? parts[2] : "";
                            entry.SendCompleted();
                        }
                        else if (element is TimePicker timePicker)
                            timePicker.Time = TimeSpan.Parse(parts[2]);
                        else
                            ((SearchBar)element).Text = parts.Length > 2 ? parts[2] : "";
                    });
                    break;
                case "toggle":
                    DeviceHost.Run(() => { var s = (Switch)Find(parts[1]); s.IsToggled = !s.IsToggled; });
                    break;
                case "pick":
                    DeviceHost.Run(() =>
                    {
                        int index = int.Parse(parts[2]);
                        var element = Find(parts[1]);
                        if (element is SegmentedControl segmented)
                            segmented.SelectedSegment = index;
                        else
                            ((Picker)element).SelectedIndex = index;
                    });
                    break;
                // Case guards are tried in order, so while the browser shows a page, back closes
                // it and cancels the sign-in instead of navigating the app.
                case "back" when Browser.Page != null:
                    Browser.Close();
                    Screen.WriteLine("browser closed");
                    break;
                case "back":
                    Screen.WriteLine(DeviceHost.Back() ? "back" : "nothing to go back to");
                    break;
                // accept goes to the browser only when no alert is waiting; otherwise it falls to
                // the alert case below.
                case "accept" when pendingAlert == null && Browser.Page != null:
                    Screen.WriteLine(Browser.SignIn());
                    break;
                case "accept":
                case "cancel":
                    // Exchange takes and clears the pending alert in one step, so each alert is
                    // answered once.
                    var alert = Interlocked.Exchange(ref pendingAlert, null);
                    if (alert == null)
                        Screen.WriteLine("no alert shown");
                    else
                        alert.TrySetResult(parts[0] == "accept");
                    break;
                case "home":
                    AndroidDevice.Pause();
                    AndroidDevice.Stop();
                    Screen.WriteLine("the app is in the background");
                    // Returns early, skipping Settle and Show, because the app is no longer in the
                    // foreground.
                    return true;
                case "open":
                    AndroidDevice.Resume();
                    break;
                case "wait":
                    // Defaults to one second; a fraction such as "wait 2.5" is allowed.
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg ?? "1")));
                    break;
                case "task":
                    Screen.WriteLine(Browser.PutTask(parts.Length > 1 ? parts[1] : null, parts.Length > 2 ? parts[2] : null));
                    return true;
                case "notifications":
                    foreach (var n in AndroidDevice.Notifications)
                        Screen.WriteLine("notification " + n);
                    foreach (var a in AndroidDevice.Alarms)
                        Screen.WriteLine("alarm " + a);
                    var sounds = AndroidDevice.Sounds;
                    // Only sounds past the ones already listed are printed. Example: three sounds
                    // print three and set the count to 3; after two more sounds, the next call
                    // prints just those two. Notifications and alarms are printed in full every
                    // time.
                    foreach (var sound in sounds.Skip(soundsListed))
                        Screen.WriteLine("sound " + sound);
                    soundsListed = sounds.Count;
                    return true;
                case "push":
                    // The second word is the title and the rest is the body, which may be empty.
                    FirebaseMessagingDevice.Deliver(new RemoteMessage("focusbox", null, parts[1], parts.Length > 2 ? parts[2] : ""));
                    break;
                case "push-data":
                    // "a=1 b=x=y c" gives a = "1", b = "x=y" and c = "". A repeated key makes
                    // ToDictionary throw, and Main prints the error.
                    FirebaseMessagingDevice.Deliver(new RemoteMessage("focusbox", arg.Split(' ').Select(p => p.Split('=', 2))
                        .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "")));
                    break;
                default:
                    // Unknown commands print this list and skip the screen refresh.
                    Screen.WriteLine("commands: show, tap <name|text>, type <name> <text>, toggle <name>, pick <name> <index>, back, accept, cancel, home, open, wait <seconds>, notifications, push <title> <body>, push-data <key>=<value>..., task <google|microsoft|todoist> <list> <title> [due yyyy-mm-dd], quit");
                    return true;
            }
            Settle(400);
            Show();
            return true;
        }

        // Lets the main thread finish what the last command queued.
        static void Settle(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            DeviceHost.Run(() => { });
        }

        static IEnumerable<(Element element, int depth)> Visible(Element element, int depth)
        {
            // An invisible VisualElement hides its whole subtree. Elements that are not visual are
            // always walked, depth-first, with their depth.
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return (element, depth);
            foreach (var child in DeviceHost.ChildrenOf(element))
                foreach (var item in Visible(child, depth + 1))
                    yield return item;
        }

        static Element Find(string nameOrText)
        {
            var page = DeviceHost.Run(() => DeviceHost.CurrentPage);
            // The list is built inside Run, so the tree is walked there rather than lazily on this
            // thread later.
            var all = DeviceHost.Run(() => Visible(page, 0).Select(x => x.element).ToList());
            // Matches are tried in order over all visible elements: StyleId or AutomationId, then
            // a hidden child's AutomationId, then exact text ignoring case, then text containing
            // the argument. For "start", a label "Start" therefore wins over an earlier "Restart".
            return all.FirstOrDefault(e => e.StyleId == nameOrText || e.AutomationId == nameOrText)
                // a hidden element named by its AutomationId (an open todo item's check mark) is tapped at its place
                ?? DeviceHost.Run(() => all.SelectMany(DeviceHost.ChildrenOf).FirstOrDefault(e => e.AutomationId == nameOrText)?.Parent)
                ?? all.FirstOrDefault(e => string.Equals(Text(e), nameOrText, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => Text(e)?.Contains(nameOrText, StringComparison.OrdinalIgnoreCase) == true)
                ?? throw new InvalidOperationException($"nothing named or showing \"{nameOrText}\"");
        }

        /// <summary>
        /// A label with FormattedText shows its spans joined together. An empty entry shows its
        /// placeholder, a picker with no selection shows "[]", and an image whose source is not a
        /// file shows "&lt;&gt;".
        /// </summary>
        static string Text(Element e) => e switch
        {
            Label label when label.FormattedText != null => string.Concat(label.FormattedText.Spans.Select(s => s.Text)),
            Label label => label.Text,
            Entry entry => string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
            SearchBar search => search.Text,
            Switch toggle => toggle.IsToggled ? "[on]" : "[off]",
            Picker picker => "[" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + "]",
            TimePicker timePicker => "[" + timePicker.Time.ToString(@"hh\:mm") + "]",
            Image image => "<" + (image.Source as FileImageSource)?.File + ">",
            _ => null
        };

        static void Show()
        {
            DeviceHost.Run(() =>
            {
                var page = DeviceHost.CurrentPage;
                // The header line is printed even with no page, with both parts empty.
                Screen.WriteLine($"=== {page?.GetType().Name} {page?.Title}");
                if (page == null)
                    return;
                foreach (var (element, depth) in Visible(page, 0))
                {
                    string text = Text(element);
                    // An element without text is still listed when it has a StyleId and a gesture
                    // recognizer, so a named tappable view appears as its name alone.
                    if (string.IsNullOrWhiteSpace(text) && !(element.StyleId != null && element is View v && v.GestureRecognizers.Count > 0))
                        continue;
                    string name = element.StyleId != null ? $"[{element.StyleId}] " : "";
                    // Indentation is capped at 12 spaces, and line breaks are flattened so each
                    // element takes one line.
                    Screen.WriteLine(new string(' ', Math.Min(depth, 12)) + name + text?.Replace('\n', ' '));
                }
            });
        }
    }
}
