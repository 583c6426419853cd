// Stands in for the Unity engine's platform services: Application, Debug, PlayerPrefs, Screen, Input,
// TouchScreenKeyboard, SystemInfo, JsonUtility, Physics (a plain stand-in that lets the scripts run off the engine).
// It reports the platform the game is built for: Android, a mobile platform, not the editor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, LinuxEditor, WindowsEditor, OSXEditor, Android, IPhonePlayer, WebGLPlayer }

    public enum SystemLanguage
    {
        English, ChineseSimplified, ChineseTraditional, French, German, Indonesian, Italian, Japanese, Korean,
        Polish, Portuguese, Russian, Spanish, Thai, Turkish, Vietnamese
    }

    public static class Application
    {
        /// <summary>Set by Quit(); the host reads it and stops stepping frames.</summary>
        public static bool quitRequested;

        /// <summary>
        /// The platform is always Android here, while Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static string identifier { get { return "norderen.client"; } }
        public static bool runInBackground { get; set; }
        public static string dataPath { get { return AppContext.BaseDirectory; } }

        /// <summary>The folder named by NORDEREN_DATA, or NordeRen under the system temp folder; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("NORDEREN_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "NordeRen");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "id": return SystemLanguage.Indonesian;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "pl": return SystemLanguage.Polish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "th": return SystemLanguage.Thai;
                    case "tr": return SystemLanguage.Turkish;
                    case "vi": return SystemLanguage.Vietnamese;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static void Quit() { quitRequested = true; }

        /// <summary>
        /// This only logs the address, while Unity opens it in the system browser or the app that
        /// handles it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("Application.ExternalCall: " + functionName); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    /// <summary>Kept in playerprefs.txt in persistentDataPath (one "type key value" line each, escaped), read on first use.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> cache;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        internal static void ClearCache() { cache = null; }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (cache != null) return cache;
                cache = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return cache;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string key = Unescape(p[1]), value = Unescape(p[2]);
                    if (p[0] == "i") cache[key] = int.Parse(value, CultureInfo.InvariantCulture);
                    else if (p[0] == "f") cache[key] = float.Parse(value, CultureInfo.InvariantCulture);
                    else cache[key] = value;
                }
                return cache;
            }
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Prefs)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every set writes the whole file at once, while Unity keeps changes in memory and writes
        /// them on Save or when the application quits.
        /// </summary>
        private static void Set(string key, object value) { Prefs[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size and dpi are fixed portrait values here, while Unity reports the real
        /// display of the device.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 160f; } }
    }

    public enum KeyCode { None, Escape }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>No device input off the engine: nothing is pressed or touched.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { return new Touch(); }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        /// <summary>
        /// This is always false here, and Open only wraps the given text with a status that never
        /// changes, while on Android Unity supports the on-screen keyboard and updates its text and
        /// status as the user types.
        /// </summary>
        public static bool isSupported { get { return false; } }
        public string text { get; set; }
        public Status status { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard { text = text, status = Status.Visible };
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // The identifier is a SHA-1 hex string built from the machine and user names, so
                // it stays the same for one user on one machine; Unity derives it from the device
                // instead.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform { get { return null; } }
    }

    /// <summary>There are no colliders in the world off the engine: rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
    }
}
