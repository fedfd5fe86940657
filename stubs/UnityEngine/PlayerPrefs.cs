// Stands in for the Unity engine (no rendering): PlayerPrefs in a file in Application.persistentDataPath, written on each change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public sealed class PlayerPrefs
{
    private static Dictionary<string, string> values;

    private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");
    private static Dictionary<string, string> Values => values ?? Load();

    internal static Dictionary<string, string> Load()
    {
        return values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
    }

    public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));

    // Kept as the type letter and the text.
    private static void Set(string key, string type, string value)
    {
        Values[key] = type + value;
        Save();
    }

    private static string Get(string key, string type) => Values.TryGetValue(key, out string v) && v.StartsWith(type) ? v.Substring(1) : null;

    public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
    public static void SetString(string key, string value) => Set(key, "s", value ?? "");
    public static int GetInt(string key, int defaultValue = 0) => Get(key, "i") is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
    public static bool HasKey(string key) => Values.ContainsKey(key);

    public static void DeleteKey(string key)
    {
        Values.Remove(key);
        Save();
    }

    public static void DeleteAll()
    {
        Values.Clear();
        Save();
    }
}
