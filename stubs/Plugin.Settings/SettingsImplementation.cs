// Stand-in for Plugin.Settings (not served here): the settings, kept as strings in a JSON file of the app's data folder
// (Android's files folder; fileName picks another file). A null value removes the key.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    internal class SettingsImplementation : ISettings
    {
        readonly object gate = new object();

        static string FilePath(string fileName) =>
            Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, (fileName ?? "Settings") + ".json");

        static Dictionary<string, string> Load(string fileName) => File.Exists(FilePath(fileName))
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath(fileName)))
            : new Dictionary<string, string>();

        /// <summary>
        /// Reads and parses the whole file on every call, unlike Android's SharedPreferences, which
        /// keeps the values in memory after the first load.
        /// </summary>
        string Get(string key, string fileName)
        {
            lock (gate)
                return Load(fileName).TryGetValue(key, out var value) ? value : null;
        }

        bool Set(string key, string value, string fileName)
        {
            lock (gate)
            {
                var values = Load(fileName);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath(fileName)));
                File.WriteAllText(FilePath(fileName), JsonSerializer.Serialize(values));
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, fileName) ?? defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) =>
            bool.TryParse(Get(key, fileName), out var value) ? value : defaultValue;

        public float GetValueOrDefault(string key, float defaultValue, string fileName = null) =>
            float.TryParse(Get(key, fileName), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);

        public bool AddOrUpdateValue(string key, float value, string fileName = null) =>
            Set(key, value.ToString("R", CultureInfo.InvariantCulture), fileName);
    }
}
