/*
 * Boots the app: the constructor sets the culture, picks a database implementation from the
 * device's auth provider, builds AppData and shows a start page. OnStart then runs startup in a
 * fixed, awaited order (experiment, AppData.StartApp, startup-error flush, feature activation,
 * notification rescheduling, interrupted-context load) before it swaps in the dashboard and marks
 * the app as started. OnResume does nothing until that flag is set, and while a timer is active it
 * only restores the timer page. Static helpers give other code logging, alerts on the visible
 * page, sounds and the accent colour; errors raised before AppData exists wait in
 * StartupExceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Helpers;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static readonly string defaultCultureInfoName = "en";

        public static bool IsUITestRun { get; set; }

        /// <summary>
        /// Errors that came before the database was ready; AppData.SaveStartupExceptions logs them
        /// </summary>
        public static ConcurrentQueue<Exception> StartupExceptions { get; } = new ConcurrentQueue<Exception>();

        public static Color AccentColor { get; private set; } = Color.Default;

        public AppData AppData { get; }

        /// <summary>
        /// Set only after the dashboard replaces the start page in OnStart, so OnResume skips its
        /// reload work while startup is still awaiting.
        /// </summary>
        private bool isStarted;

        public App()
        {
            InitializeComponent();
            Startup.Init();
            SetLocale(DeviceParameters.AppCultureInfo);

            // Apple sign-in gets FocusBoxDatabaseAppleAuth and every other provider gets the PKCE
            // flow database; the cast gives both branches of the conditional one common type.
            var database = DeviceParameters.AuthProvider == MobileServiceAuthenticationProviderExtended.Apple
                ? new FocusBoxDatabaseAppleAuth()
                : (IFocusBoxDatabase)new FocusBoxDatabasePKCEAuthFlow();
            // Until this assignment completes AppData is null, and LogError queues errors into
            // StartupExceptions instead of sending them.
            AppData = new AppData(database, new BaseTracer(), DependencyService.Get<INotificator>());

            // Shown only until OnStart finishes; it is then replaced by a NavigationPage holding
            // the dashboard.
            MainPage = new StartPage();
        }

        protected override async void OnStart()
        {
            DependencyService.Get<IExperimentator>()?.InitExperiment();
            // SaveStartupExceptions runs after StartApp, so errors queued while AppData was
            // missing are handed over once it has started.
            await AppData.StartApp();
            AppData.MapDatabaseToUITestDatabase();
            AppData.SaveStartupExceptions();

            var featureManager = DependencyService.Get<IFeatureManager>();
            // The feature manager needs AppData.LogTracer, so it can only be set up once AppData
            // exists.
            featureManager.Initialize(AppData.LogTracer);
            await featureManager.ActivateFeatures();

            // notifications of a timer that ran before the app was closed
            AppData.CancelScheduledNotifications();
            // Runs after the cancel above, so the only notifications left are the ones scheduled
            // for the current scheduled context.
            AppData.TryScheduleNotificationsForScheduledContext();
            await LoadInterruptedContext();

            MainPage = new NavigationPage(new DashboardPage());
            isStarted = true;

            AppData.NotifyAboutMobile();
            // Store and push registration failures are logged through LogError rather than
            // propagated; the dashboard is already shown by this point.
            try
            {
                await DependencyService.Get<IPurchaseManager>().Initialize(AppData.LogTracer, DependencyService.Get<IPlatformStore>().StoreType);
                await AppData.RegisterAtPushNotificatorAndSendActivity();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        protected override void OnSleep()
        {
            AppData.SleepApp();
        }

        protected override async void OnResume()
        {
            if (!isStarted)
            {
                return;
            }
            // For any timer state other than NotActive, only the timer page's collapsed view is
            // restored, and the new-day check and context reload below are skipped.
            if (AppData.Timer.TimerState != TimerState.NotActive)
            {
                AppData.Timer.Page?.ExitCollapsedViewAfterSuspension();
                return;
            }
            await AppData.Dashboard.StartNewDayIfPassed();
            await LoadInterruptedContext();
            // Level-dependent controls are refreshed only when the dashboard is the page the user
            // currently sees.
            if (CurrentPage == AppData.Dashboard.Page)
            {
                AppData.Dashboard.Page.InitLevelDependentControls();
            }
        }

        /// <summary>
        /// Sets Dashboard.NotCompletedContext: the scheduled context when it can start (offered once: its schedule is used up), else the context last active on any device
        /// </summary>
        private async Task LoadInterruptedContext()
        {
            if (await AppData.IsScheduledContextCanStart())
            {
                AppData.DeviceState.SetLastStateFromScheduledContext();
                DeviceParameters.ResetScheduledContext();
            }
            await AppData.LoadLastActiveDeviceData();
        }

        private static void SetLocale(System.Globalization.CultureInfo cultureInfo)
        {
            // The platform localizer (when one is registered) and both resource classes get the
            // same culture, so strings read in code and strings read in XAML match.
            DependencyService.Get<ILocalize>()?.SetLocale(cultureInfo);
            AppResources.Culture = cultureInfo;
            XAMLResources.Culture = cultureInfo;
        }

        public void LogError(Exception ex = null, string text = "", bool sync = false)
        {
            // LogError(null, "x") creates Exception("x"); LogError(ex) logs ex itself;
            // LogError(ex, "x") wraps ex as the inner exception of a new Exception("x").
            var exception = ex == null ? new Exception(text) : string.IsNullOrEmpty(text) ? ex : new Exception(text, ex);
            FileLogger.Instance.LogError(exception);
            // AppData is null only while the constructor has not yet assigned it, so the error is
            // queued for SaveStartupExceptions instead.
            if (AppData == null)
            {
                SaveStartupException(exception);
                return;
            }
            AppData.SaveErrorLogToAzure(exception, AppData.IsInternetConnected, sync);
        }

        public static void SaveStartupException(Exception ex)
        {
            StartupExceptions.Enqueue(ex);
        }

        public static void TraceCustomEvent(string eventName)
        {
            DependencyService.Get<ITracer>()?.TraceCustomEvent(eventName);
        }

        public static async Task DisplayAppInfoAlert(string title, string message, string cancel, string callerName = null)
        {
            // The session event is recorded first; the alert is marshalled to the main thread, so
            // callers on background threads can use it.
            AppData.RegisterSessionEvent(title, message, callerName);
            await Device.InvokeOnMainThreadAsync(() => CurrentPage.DisplayAlert(title, message, cancel));
        }

        public static Task<bool> DisplayAppConfirmAlert(string title, string message, string accept, string cancel, string callerName = null)
        {
            AppData.RegisterSessionEvent(title, message, callerName);
            // The task completes with true when the accept button is tapped and false for cancel.
            return Device.InvokeOnMainThreadAsync(() => CurrentPage.DisplayAlert(title, message, accept, cancel));
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the top page of the navigation stack
        /// </summary>
        private static Page CurrentPage
        {
            get
            {
                // The loop unwraps nested navigation pages: a modal NavigationPage whose current
                // page is X yields X, and with no modal page the search starts from MainPage.
                var page = Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Current.MainPage;
                while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                {
                    page = navigationPage.CurrentPage;
                }
                return page;
            }
        }

        public static void PlaySound(SoundType soundType, bool isMute)
        {
            if (isMute)
            {
                return;
            }
            DependencyService.Get<IPlatformSoundPlayer>()?.PlaySound(soundType.GetSoundFileName());
        }

        public static void SetAccentColor(Color color, int alpha)
        {
            AccentColor = color;
            // Colour components are doubles from 0 to 1 and are scaled to bytes; alpha multiplies
            // color.A, so alpha 100 with A = 1 gives 100, and R = 0.5 gives 127 after the cast
            // truncates. Only the title bar receives the alpha value.
            DependencyService.Get<ITitleBarConfigurator>()?.SetBackgroundColor((byte)(alpha * color.A),
                (byte)(255 * color.R), (byte)(255 * color.G), (byte)(255 * color.B));
            DependencyService.Get<IUIHelper>()?.SetAccentColor((byte)(255 * color.R), (byte)(255 * color.G), (byte)(255 * color.B));
        }

        /// <summary>
        /// Pages that read AccentColor when they are built get the dashboard's colour if no page has set one yet
        /// </summary>
        public static void EnsureAccentColorIsSet()
        {
            if (!AccentColor.IsDefault)
            {
                return;
            }
            var appData = (Current as App).AppData;
            // When productivity is enabled for the current level, the colour follows today's
            // absolute productivity; otherwise the idle colour is used, always with alpha 100.
            SetAccentColor(appData.CurrentLevel.EnabledProductivity
                ? ProductivityColorConverter.GetColor(appData.Dashboard.Current.ProductivityAbsolute, false)
                : Colors.IdleColor, 100);
        }
    }
}
