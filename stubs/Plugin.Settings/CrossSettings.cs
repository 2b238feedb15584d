// Stand-in for Plugin.Settings (not served here): CrossSettings.Current.
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }
}
