// Stand-in for UnityEngine's Application, Screen, Cursor and Debug.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Player-wide settings and paths.</summary>
    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode { get; internal set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string productName => "ArenaPrototype";

        /// <summary>The data folder: ARENA_DATA_DIR, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            // The folder comes from ARENA_DATA_DIR or the user's home and is created on every
            // read, whereas Unity derives the path per platform from the company and product
            // names.
            get
            {
                string dir = Environment.GetEnvironmentVariable("ARENA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string dataPath => AppContext.BaseDirectory;

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    /// <summary>The screen the game draws to: a fixed 1280x720 window.</summary>
    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed in this stub, unlike Unity, where they report the current
        /// window or display size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static float dpi => 96f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>Mouse cursor state (kept, nothing is drawn).</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>Log output; every line is written to the host's log sink as it comes.</summary>
    public static class Debug
    {
        public static void Log(object message) => EngineHost.WriteLog(Convert.ToString(message));

        public static void Log(object message, Object context) => Log(message);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => EngineHost.WriteLog("Warning: " + message);

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogError(object message) => EngineHost.WriteLog("Error: " + message);

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception) => EngineHost.WriteLog("Exception: " + exception);

        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }
}
