/*
 * Keeps all settings in one string map. The map loads lazily on first access and reloads when the
 * persistent data path changes. Every SetConfig normalises the value, returns early when it is
 * unchanged, and otherwise rewrites the whole file. Save relies on loadedFrom, which every
 * SetConfig sets by reading Values first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The settings store: settings.ini in the persistent data folder, one key=value per line, UTF-8.
/// Bools are stored as 1 and 0, numbers in the invariant culture, and a vector or quaternion as one
/// key per component (keyX, keyY, keyZ, keyW). The file is written on every change.
/// </summary>
public static class VSFConfig
{
    static Dictionary<string, string> values;
    static string loadedFrom;

    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "settings.ini"); } }

    static Dictionary<string, string> Values
    {
        get
        {
            // A new path discards the map and reads the new file instead.
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(loadedFrom))
                {
                    foreach (var line in File.ReadAllLines(loadedFrom, Encoding.UTF8))
                    {
                        int eq = line.IndexOf('=');
                        // Lines with no '=' or an empty key are dropped; splitting at the first
                        // '=' lets values contain '=', so "a=b=c" stores "b=c" under "a".
                        if (eq > 0)
                            values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            return values;
        }
    }

    static void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
        var sb = new StringBuilder();
        foreach (var pair in values)
            sb.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
        // Written without a byte order mark.
        File.WriteAllText(loadedFrom, sb.ToString(), new UTF8Encoding(false));
    }

    public static string GetConfig(string key, string defaultValue)
    {
        return Values.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static bool GetConfig(string key, bool defaultValue)
    {
        // Only exactly "1" reads as true, so a stored "true" reads as false.
        return GetConfig(key, defaultValue ? "1" : "0") == "1";
    }

    public static void SetConfig(string key, string value)
    {
        // Keeps one entry per line: "a\r\nb" becomes "a b".
        value = (value ?? "").Replace("\r", "").Replace("\n", " ");
        if (Values.TryGetValue(key, out var old) && old == value)
            return;
        values[key] = value;
        Save();
    }

    public static void SetConfig(string key, bool value) { SetConfig(key, value ? "1" : "0"); }
    public static void SetConfig(string key, int value) { SetConfig(key, value.ToString(CultureInfo.InvariantCulture)); }
    public static void SetConfig(string key, long value) { SetConfig(key, value.ToString(CultureInfo.InvariantCulture)); }
    /// <summary>
    /// Invariant culture writes 0.5 as "0.5" even where the comma is the decimal separator.
    /// </summary>
    public static void SetConfig(string key, float value) { SetConfig(key, value.ToString(CultureInfo.InvariantCulture)); }
    public static void SetConfig(string key, double value) { SetConfig(key, value.ToString(CultureInfo.InvariantCulture)); }

    public static void SetConfig(string key, Vector2 value)
    {
        // Each component is stored separately, so one vector can rewrite the file once per changed
        // component.
        SetConfig(key + "X", value.x);
        SetConfig(key + "Y", value.y);
    }

    public static void SetConfig(string key, Vector3 value)
    {
        SetConfig(key + "X", value.x);
        SetConfig(key + "Y", value.y);
        SetConfig(key + "Z", value.z);
    }

    public static void SetConfig(string key, Quaternion value)
    {
        SetConfig(key + "X", value.x);
        SetConfig(key + "Y", value.y);
        SetConfig(key + "Z", value.z);
        SetConfig(key + "W", value.w);
    }
}
