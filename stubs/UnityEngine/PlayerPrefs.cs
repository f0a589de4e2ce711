// Part of a small stand-in for the Unity engine (UnityEngine.PlayerPrefs), not Unity itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Preferences kept in memory and saved to a file: the path in UNITY_PLAYERPREFS, else ~/.unity-playerprefs.
    /// One line per key: type (i, f or s), a tab, the key, a tab, the value; keys and strings are escaped.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string path;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity-playerprefs");
                if (!File.Exists(path)) return values;
                foreach (var line in File.ReadAllLines(path))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[1]);
                    switch (parts[0])
                    {
                        case "i": if (int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) values[key] = i; break;
                        case "f": if (float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) values[key] = f; break;
                        case "s": values[key] = Unescape(parts[2]); break;
                    }
                }
                return values;
            }
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        /// <summary>
        /// Values reach the file only when Save is called, with no automatic save on quit as in
        /// Unity.
        /// </summary>
        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string type, value;
                if (kv.Value is int i) { type = "i"; value = i.ToString(CultureInfo.InvariantCulture); }
                else if (kv.Value is float f) { type = "f"; value = f.ToString("R", CultureInfo.InvariantCulture); }
                else { type = "s"; value = Escape((string)kv.Value); }
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(value).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>Forgets the values in memory; the next use reads the file again (path taken anew from the environment).</summary>
        internal static void Reload() { values = null; path = null; }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
    }
}
