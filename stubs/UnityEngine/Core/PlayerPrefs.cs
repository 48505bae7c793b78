// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keeps the values in memory and writes them to
// PlayerPrefs.json in Application.persistentDataPath on Save; reads that file on first use.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values are reloaded from the file whenever Application.persistentDataPath differs from the
    /// path they were read from, which drops changes not yet saved; Unity's PlayerPrefs has no such
    /// reload.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) && (value is long || value is int) ? System.Convert.ToInt32(value) : defaultValue;
        }

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var value) && (value is double || value is float) ? System.Convert.ToSingle(value) : defaultValue;
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
    }
}
