// Stand-in for Xamarin.Essentials' Preferences (the served package throws off-device).
// Values are kept in a JSON file, its path from the environment variable PREFERENCES_FILE,
// else preferences.json in the working directory, so that settings survive a restart as on a phone.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Sync = new object();

        static string FilePath => Environment.GetEnvironmentVariable("PREFERENCES_FILE") ?? "preferences.json";

        static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        static T Get<T>(string key, T defaultValue)
        {
            lock (Sync)
            {
                var value = Load()[key];
                return value == null ? defaultValue : value.Value<T>();
            }
        }

        static void Set(string key, JToken value)
        {
            lock (Sync)
            {
                var values = Load();
                if (value.Type == JTokenType.Null)
                    values.Remove(key);
                else
                    values[key] = value;
                File.WriteAllText(FilePath, values.ToString());
            }
        }

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);

        public static void Set(string key, string value) => Set(key, JValue.CreateString(value));

        public static void Set(string key, bool value) => Set(key, new JValue(value));

        public static void Clear()
        {
            lock (Sync)
                File.Delete(FilePath);
        }
    }
}
