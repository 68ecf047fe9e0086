// Stand-in for UnityEngine (core): PlayerPrefs, kept in a JSON file in the persistent data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal static Dictionary<string, JsonElement> cache;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Prefs => cache ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();

        static void Set(string key, object value)
        {
            Prefs[key] = JsonSerializer.SerializeToElement(value);
            // Every Set rewrites the whole file at once, while Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
    }
}
