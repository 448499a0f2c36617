// Stand-in for the Unity engine's Application, Debug, PlayerPrefs, Time and Screen: platform flags the
// host or a test may set, scene loading, the log and its callback, preferences kept in a file under
// persistentDataPath (the UNITY_DATA setting), and game time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 20
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// A plain field that defaults to WindowsPlayer and changes only when assigned; Unity's
        /// Application.platform is a read-only property that reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static bool isEditor;
        public static bool isWebPlayer;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
        internal static LogCallback s_LogCallback;

        internal static void Reset()
        {
            platform = RuntimePlatform.WindowsPlayer;
            isEditor = false;
            isWebPlayer = false;
            s_LogCallback = null;
            Screen.SetResolution(1024, 768, false);
        }

        public static string loadedLevelName { get { return Engine.s_LoadedLevelName; } }
        public static int loadedLevel { get { return Engine.s_LoadedLevel; } }
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevelAsync(name); }

        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".program-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The browser stand-in: prints the URL.</summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

        public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
    }

    public static class Debug
    {
        static bool s_InCallback;

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            if (Application.s_LogCallback != null && !s_InCallback)
            {
                s_InCallback = true;
                try { Application.s_LogCallback(text, Environment.StackTrace, type); }
                finally { s_InCallback = false; }
            }
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception e) { Write(e.ToString(), LogType.Exception); }
        /// <summary>
        /// Draws nothing and ignores all its arguments, unlike Unity, which draws the line in the
        /// Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class Time
    {
        internal static float s_Time, s_DeltaTime;
        internal static int s_FrameCount;
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        static int s_Width = 1024, s_Height = 768;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        /// <summary>
        /// The new size applies at once and fullscreen is ignored, whereas Unity switches the
        /// resolution when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { s_Width = width; s_Height = height; }
    }

    /// <summary>Preferences in a file under persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_Path;

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_Values != null && s_Path == path) return s_Values;
                s_Path = path;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length < 3) continue;
                        string value = Uri.UnescapeDataString(p[2]);
                        s_Values[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? (object)int.Parse(value) : value;
                    }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_Values)
                sb.Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(kv.Value is int ? "i" : "s").Append('\t')
                  .Append(Uri.EscapeDataString(kv.Value.ToString())).Append('\n');
            // Every SetInt and SetString rewrites the whole file here, while Unity writes
            // PlayerPrefs to disk only on PlayerPrefs.Save or when the application quits.
            File.WriteAllText(s_Path, sb.ToString());
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : string.Empty; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
        public static void DeleteAll() { Values.Clear(); if (File.Exists(s_Path)) File.Delete(s_Path); }
    }
}
