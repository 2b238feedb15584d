// Stand-in for Plugin.Settings (not served here): ISettings, the overloads the app calls.
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Plugin.Settings also has overloads for other value types, plus Remove, Clear and Contains;
    /// this stub leaves them out.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        float GetValueOrDefault(string key, float defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, float value, string fileName = null);
    }
}
