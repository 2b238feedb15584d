/*
 * The Android entry activity. On create it records itself as Instance, initialises Xamarin.Forms,
 * Xamarin.Essentials and Firebase Analytics, hands the activity to the platform helpers, and
 * registers each platform implementation with DependencyService. Only then does it load the App,
 * so these registrations are in place when App is constructed. The remote config part keeps a
 * dictionary that FetchRemoteConfig fills with a copy of the built-in defaults and that
 * GetStringValue reads.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using FocusBox.Dependencies;
using FocusBox.Droid.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FocusBox.Droid
{
    [Activity(Label = "FocusBox", MainLauncher = true, Exported = true)]
    [IntentFilter(new[] { "android.intent.action.CLICK" }, Categories = new[] { Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Resources/xml/remote_config_defaults; "2" marks the default value (see Experimentator)
        static readonly Dictionary<string, string> remoteConfigDefaults = new Dictionary<string, string>
        {
            { "pomodoroTimer", "2" },
        };
        // Empty until FetchRemoteConfig runs, so before that GetStringValue gives string.Empty for
        // every key.
        static Dictionary<string, string> remoteConfig = new Dictionary<string, string>();

        public static MainActivity Instance { get; private set; }

        public static global::Firebase.Analytics.FirebaseAnalytics FirebaseAnalytics { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            // Xamarin.Forms must be initialised before the App and its pages are created by
            // LoadApplication below.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            FirebaseAnalytics = global::Firebase.Analytics.FirebaseAnalytics.GetInstance(this);

            // These helpers receive the activity before their types are registered, so a
            // registered implementation can rely on it.
            Authenticator.Init(this);
            FileHelper.Init(this);
            Notificator.Init(this);
            TitleBarConfigurator.Init(this);

            DependencyService.Register<IAuthenticator, Authenticator>();
            DependencyService.Register<IExperimentator, Experimentator>();
            DependencyService.Register<IFeatureManager, FeatureManager>();
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IFirebase, Dependencies.Firebase>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<INotificator, Notificator>();
            DependencyService.Register<IPlatformSoundPlayer, PlatformSoundPlayer>();
            DependencyService.Register<IPlatformStore, GooglePlayStore>();
            DependencyService.Register<IPurchaseManager, PurchaseManager>();
            DependencyService.Register<IPushServiceRegistrator, PushServiceRegistrator>();
            DependencyService.Register<IStorage, Storage>();
            DependencyService.Register<ITitleBarConfigurator, TitleBarConfigurator>();
            DependencyService.Register<ITracer, Tracer>();
            DependencyService.Register<IUIHelper, UIHelper>();

            LoadApplication(new App());
        }

        // Sets the defaults; no Remote Config server is reachable, so nothing is fetched over them.
        public static void FetchRemoteConfig()
        {
            // A new dictionary copied from the defaults, so later changes to remoteConfig never
            // reach remoteConfigDefaults.
            remoteConfig = new Dictionary<string, string>(remoteConfigDefaults);
        }

        public static string GetStringValue(string key)
        {
            return remoteConfig.TryGetValue(key, out string value) ? value : string.Empty;
        }
    }
}
