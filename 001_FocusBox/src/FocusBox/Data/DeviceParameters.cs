/*
 * Keeps the app's persisted per-device values (device and user identity, auth data, language,
 * tooltip and welcome flags, scheduled-context data) as static properties over the cross-platform
 * settings store. Each getter reads a key with a default, and each setter writes through
 * immediately, so there is no in-memory copy to keep in sync. Dates are kept as invariant-culture
 * strings and tooltip choices as one concatenated string. The three scheduled-context values are
 * meant to be set and cleared together, which is what ResetScheduledContext and
 * IsScheduledContextExists rely on. A few flags are computed from the runtime platform instead of
 * being stored.
 */
namespace FocusBox.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using FocusBox.Dependencies;
    using Plugin.Settings;
    using Plugin.Settings.Abstractions;

    using Xamarin.Forms;

    public class DeviceParameters
    {
        /// <summary>
        /// The properties for saving and loading
        /// information such as session and user data
        /// </summary>
        private static ISettings Properties
        {
            // CrossSettings.Current is fetched on every access, so every property below reads or
            // writes the persisted store directly.
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can refer to the same key.
        /// </summary>
        internal const string DeviceIdKey = "DeviceId";
        private const string UserIdKey = "userid";
        private const string UserNameKey = "username";
        private const string UserNameOnFirstLoginKey = "usernameonfirstlogin";
        private const string AzureUserNameIdentifierKey = "azurenameidentifier";
        private const string AppCenterUserIdKey = "appcenteruserid";
        private const string AuthProviderKey = "authprovider";
        private const string AuthTokenKey = "authtoken";
        private const string MasterStepKey = "masterstep";

        /// <summary>
        /// Zero hours means the reminder offset is zero until a value is stored.
        /// </summary>
        private const float ReminderHoursBeforeScheduledContextDefault = 0f;

        private const string AppCultureInfoKey = "applanguage";
        private const string AppCultureInfoDefault = "en";
        private const string LanguageSetByUserKey = "languagesetbyuser";
        private const bool LanguageSetByUserDefault = false;

        private const string ToolTipsToIgnoreKey = "tooltipstoignore";
        private const string ScheduledContextIdKey = "scheduledcontextid";
        private const string ScheduledContextStartTimeKey = "scheduledcontextstarttimekey";
        private const string ScheduledContextReminderStartTimeKey = "scheduledcontextreminderstarttimekey";
        private const string NonAuthorizedDeviceIdKey = "nonauthorizeddeviceid";
        private const string SendingDeviceActivityKey = "sendingdeviceactivity";
        

        //WARNING! - Scheduling CustomEventsLastSendDate shall be stored as string,
        //else values are changed on different device languages
        private const string CustomEventsLastSendDateKey = "customEventsLastSendDateKey";

        internal static bool IsPlatformAndroidOrIOS
        {
            get
            {
                return (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS);
            }
        }

        /// <summary>
        /// A static field, so it is evaluated once at type initialization. On Android an IUIHelper
        /// must already be registered with DependencyService before DeviceParameters is first
        /// touched. On other platforms the &amp;&amp; short-circuits and Get is never called.
        /// </summary>
        internal static bool IsDroid12 = Device.RuntimePlatform == Device.Android && 
                                      DependencyService.Get<IUIHelper>()
                                          .GetAPIVersion() >= 31;

        internal static bool IsDebugUser
        {
            get
            {
                // The call is made on the literal, so a null UserId gives false instead of
                // throwing. A fresh install has an empty UserId, so it is also false.
                return DebugUser.Equals(UserId, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public static bool IsPurchaseImplemented
        {
            get
            {
                return Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP;
            }
        }

        /// <summary>
        /// this device user id is unique per device user, and used for parsing device information
        /// </summary>
        public static string DeviceId
        {
            get
            {
                return Properties.GetValueOrDefault(DeviceIdKey, string.Empty);
            }
        }

        public static void SetNewDeviceId()
        {
            // Overwrites any existing id with a fresh GUID in "N" format: 32 hex digits with no
            // hyphens.
            Properties.AddOrUpdateValue(DeviceIdKey, Guid.NewGuid().ToString("N"));
        }

        public static string DebugUser { get { return "DebugUser"; } }

        public static string AuthToken
        {
            get { return Properties.GetValueOrDefault(AuthTokenKey, AuthTokenDefault); }
            set { Properties.AddOrUpdateValue(AuthTokenKey, value); }
        }

        public static string UserId
        {
            get { return Properties.GetValueOrDefault(UserIdKey, UserIdDefault); }
            set { Properties.AddOrUpdateValue(UserIdKey, value); }
        }

        public static string UserName
        {
            get { return Properties.GetValueOrDefault(UserNameKey, UserNameDefault); }
            set
            {
                Properties.AddOrUpdateValue(UserNameKey, value);
                // Also forwards the name to UserNameOnFirstLogin, whose setter keeps only the
                // first value. Setting "a" and then "b" leaves UserNameOnFirstLogin as "a".
                UserNameOnFirstLogin = value;
            }
        }

        private static readonly string UserIdDefault = String.Empty;
        private static readonly string UserNameDefault = String.Empty;
        private static readonly string UserNameOnFirstLoginDefault = String.Empty;
        private static readonly string AzureUserNameIdentifierDefault = String.Empty;
        private static readonly string AppCenterUserIdDefault = String.Empty;
        private static readonly string AuthProviderDefault = String.Empty;
        private static readonly string AuthTokenDefault = String.Empty;
        private static readonly string NonAuthorizedDeviceIdDefault = String.Empty;

        public static string UserNameOnFirstLogin
        {
            get { return Properties.GetValueOrDefault(UserNameOnFirstLoginKey, UserNameOnFirstLoginDefault); }
            set
            {
                // Writes only while nothing is stored yet. Later assignments, including the null
                // from ClearAuthData, are ignored.
                if (string.IsNullOrEmpty(UserNameOnFirstLogin))
                    Properties.AddOrUpdateValue(UserNameOnFirstLoginKey, value);
            }
        }

        public static string AzureUserNameIdentifier
        {
            get { return Properties.GetValueOrDefault(AzureUserNameIdentifierKey, AzureUserNameIdentifierDefault); }
            set { Properties.AddOrUpdateValue(AzureUserNameIdentifierKey, value); }
        }

        public static MobileServiceAuthenticationProviderExtended? AuthProvider
        {
            get
            {
                // An empty stored value falls back to Facebook when a user is logged in, and to
                // null otherwise. A non-empty value is parsed as an enum name by Enum.Parse, which
                // is case-sensitive and throws on an unknown name.
                var authProviderString = Properties.GetValueOrDefault(AuthProviderKey, AuthProviderDefault);
                return string.IsNullOrEmpty(authProviderString) ?
                        (IsLoggedIn ? MobileServiceAuthenticationProviderExtended.Facebook : (MobileServiceAuthenticationProviderExtended?)null)
                    : (MobileServiceAuthenticationProviderExtended)Enum.Parse(typeof(MobileServiceAuthenticationProviderExtended), authProviderString);
            }
            // A null value's ToString() is an empty string, so assigning null makes the getter use
            // the fallback above.
            set { Properties.AddOrUpdateValue(AuthProviderKey, value.ToString()); }
        }

        public static bool IsLoggedIn
        {
            // Login status comes only from UserId; null, empty or whitespace all count as logged
            // out.
            get { return !string.IsNullOrWhiteSpace(UserId); }
        }

        /// <summary>
        /// Sets and gets whether this is the first launch of the app since
        /// it was installed.
        /// </summary>
        public static bool IsFirstLaunch
        {
            // Defaults to true until something stores false.
            get { return Properties.GetValueOrDefault("IS_FIRST_LAUNCH", true); }
            set { Properties.AddOrUpdateValue("IS_FIRST_LAUNCH", value); }
        }



        /// <summary>
        /// Sets and gets whether the timer flow has already been explained.
        /// </summary>
        public static bool TimerFlowExplained
        {
            get { return Properties.GetValueOrDefault("TIMER_FLOW_EXPLAINED", false); }
            set { Properties.AddOrUpdateValue("TIMER_FLOW_EXPLAINED", value); }
        }


        /// <summary>
        /// sets the value of the tool tip to ignore
        /// </summary>
        /// <param name="tooltipType">the type of tooltip to ignore</param>
        public static void IgnoreTooltip(TooltipType tooltipType)
        {
            // Ignored tooltips are kept as one string of brace-wrapped enum integers. Ignoring 3
            // and then 12 stores "{3}{12}". Calling this twice for the same type appends a
            // duplicate, which TooltipIsIgnored tolerates.
            var toolTips = Properties.GetValueOrDefault(ToolTipsToIgnoreKey, string.Empty);
            Properties.AddOrUpdateValue(ToolTipsToIgnoreKey, toolTips + "{" + (int)tooltipType + "}");
        }

        public static bool TooltipIsIgnored(TooltipType tooltipType)
        {
            // The braces stop partial matches: "{1}" does not match inside "{12}".
            var isIgnored = Properties.GetValueOrDefault(ToolTipsToIgnoreKey, string.Empty).Contains("{" + (int)tooltipType + "}");
            return isIgnored;
        }

        public static bool GetLevelWelcomeShown(string key)
        {
            // Each key gets its own "WelcomeShown_"-prefixed setting, and the default is false.
            return Properties.GetValueOrDefault("WelcomeShown_" + key, false);
        }

        public static void SetLevelWelcomeShown(string key, bool val = true)
        {
            Properties.AddOrUpdateValue("WelcomeShown_" + key, val);
        }

        public static CultureInfo AppCultureInfo
        {
            // A new CultureInfo is built from the stored name on every read, with "en" when
            // nothing is stored.
            get { return new CultureInfo(Properties.GetValueOrDefault(AppCultureInfoKey, AppCultureInfoDefault)); }
            // Only the culture's Name (for example "de-DE") is persisted.
            set { Properties.AddOrUpdateValue(AppCultureInfoKey, value.Name); }
        }

        public static bool LanguageSetByUser
        {
            get { return Properties.GetValueOrDefault(LanguageSetByUserKey, LanguageSetByUserDefault); }
            set { Properties.AddOrUpdateValue(LanguageSetByUserKey, value); }
        }

        /// <summary>
        /// Clears only id, name and token. AuthProvider, AzureUserNameIdentifier and
        /// AppCenterUserId stay stored, and UserNameOnFirstLogin survives because its setter
        /// ignores the write. IsLoggedIn is false afterwards.
        /// </summary>
        internal static void ClearAuthData()
        {
            UserId = null;
            UserName = null;
            AuthToken = null;
        }

        internal static string AppCenterUserId
        {
            get { return Properties.GetValueOrDefault(AppCenterUserIdKey, AppCenterUserIdDefault); }
            set { Properties.AddOrUpdateValue(AppCenterUserIdKey, value); }
        }

        public static string ScheduledContextId
        {
            get { return Properties.GetValueOrDefault(ScheduledContextIdKey, string.Empty); }
            set { Properties.AddOrUpdateValue(ScheduledContextIdKey, value); }
        }

        public static DateTime? CustomEventsLastSendDate
        {
            get
            {
                var savedString = Properties.GetValueOrDefault(CustomEventsLastSendDateKey, (string)null);
                // A missing or empty string reads back as null. Anything else is parsed with the
                // same invariant culture it was written with.
                return string.IsNullOrEmpty(savedString) ? (DateTime?)null : DateTime.Parse(savedString, CultureInfo.InvariantCulture);
            }
            // Null is stored as an empty string, which the getter turns back into null.
            set { Properties.AddOrUpdateValue(CustomEventsLastSendDateKey, value == null ? string.Empty : value.Value.ToString(CultureInfo.InvariantCulture)); }
        }


        public static DateTime? ScheduledContextStartTime
        {
            get
            {
                var savedString = Properties.GetValueOrDefault(ScheduledContextStartTimeKey, (string)null);
                // Same invariant-string round trip as CustomEventsLastSendDate, so the stored
                // value does not depend on the device language.
                return string.IsNullOrEmpty(savedString) ? (DateTime?)null : DateTime.Parse(savedString, CultureInfo.InvariantCulture);
            }
            set { Properties.AddOrUpdateValue(ScheduledContextStartTimeKey, value == null ? string.Empty : value.Value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static float ReminderHoursBeforeScheduledContext
        {
            get { return Properties.GetValueOrDefault(ScheduledContextReminderStartTimeKey, ReminderHoursBeforeScheduledContextDefault); }
            set { Properties.AddOrUpdateValue(ScheduledContextReminderStartTimeKey, value); }
        }

        public static TimeSpan ReminderTimeSpanBeforeScheduledContext
        {
            // Converts hours to whole seconds: 0.5 gives 1800 s (30 minutes), and 2 gives 7200 s.
            get { return new TimeSpan(0, 0, (int)(3600 * ReminderHoursBeforeScheduledContext)); }
        }

        /// <summary>
        /// Reminder choices in hours, the same unit as ReminderHoursBeforeScheduledContext.
        /// </summary>
        public static List<float> StartTimeReminderTimeSpans = new List<float> { 0, 0.5f, 1, 2, 3 };

        /// <summary>
        /// Clears id, start time and reminder together, which makes IsScheduledContextExists false.
        /// </summary>
        internal static void ResetScheduledContext()
        {
            ScheduledContextId = string.Empty;
            ScheduledContextStartTime = null;
            ReminderHoursBeforeScheduledContext = 0;
        }

        public static bool IsScheduledContextExists
        {
            get
            {
                // Needs a start time, a non-empty id, and a start still in the future on the app's
                // clock (local time plus AppData.CurrentTimeOffset). With a 10:00 start and a zero
                // offset, this is true at 9:50 and false at 10:01.
                return (ScheduledContextStartTime != null && !string.IsNullOrEmpty(ScheduledContextId) && DateTime.Now + ViewModel.AppData.CurrentTimeOffset < ScheduledContextStartTime);
            }
        }

        /// <summary>
        /// Kept under its own key, separate from DeviceId.
        /// </summary>
        public static string NonAuthorizedDeviceId
        {
            get { return Properties.GetValueOrDefault(NonAuthorizedDeviceIdKey, NonAuthorizedDeviceIdDefault); }
            set { Properties.AddOrUpdateValue(NonAuthorizedDeviceIdKey, value); }
        }

        /// <summary>
        /// An in-memory flag only; it is never persisted and starts false on each launch.
        /// </summary>
        public static bool IsDebugMode=false;

        public static bool IsSendingDeviceActivityEnabled
        {
            // Defaults to true until the user turns it off.
            get { return Properties.GetValueOrDefault(SendingDeviceActivityKey, true); }
            set { Properties.AddOrUpdateValue(SendingDeviceActivityKey, value); }
        }
    }

}
