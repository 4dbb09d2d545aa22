// Stand-in for UnityEngine Debug, Time, Application, Screen, Input and KeyCode: console logging and host-driven state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert = 1, between Error and Warning; this stub leaves it out.
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        // Writes to the console; warnings and errors carry a prefix so a reader can tell them apart.
        internal static void Write(LogType type, string message, string stack = "")
        {
            string prefix = type switch { LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Exception => "[Exception] ", _ => "" };
            lock (typeof(Debug)) Console.WriteLine(prefix + message);
            Application.RaiseLog(message, stack, type);
        }
        static string Str(object message) => message == null ? "Null" : message is Object o && o == null && !(o is null) ? "null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Str(message));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
        public static void LogError(object message) => Write(LogType.Error, Str(message));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "Null" : $"{exception.GetType().Name}: {exception.Message}", exception?.StackTrace ?? "");
    }

    public static class Time
    {
        internal static double s_time;
        internal static float s_deltaTime;
        internal static int s_frameCount;

        public static float deltaTime => s_deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_frameCount;

        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
        }
        internal static void Reset()
        {
            s_time = 0; s_deltaTime = 0f; s_frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        internal static bool s_quit;
        public static int targetFrameRate { get; set; } = -1;
        // The host runs the player loop, so it is always in play mode, never the editor's edit mode.
        public static bool isPlaying => true;

        /// <summary>
        /// Quit only sets the flag and raises quitting. Unlike Quit in a Unity player, the process
        /// does not exit from this call.
        /// </summary>
        public static void Quit() { if (!s_quit) { s_quit = true; quitting?.Invoke(); } }

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceived?.Invoke(condition, stack, type);
        }
        internal static void Reset()
        {
            s_quit = false; targetFrameRate = -1;
            logMessageReceived = null; quitting = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 here, while Unity reports the real window or screen
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    // Key and button state set by EngineHost; edges (…Down) compare this frame's snapshot with the previous one.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_now = new HashSet<KeyCode>(), s_prev = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        internal static void BeginFrame()
        {
            var t = s_prev; s_prev = s_now; s_now = t;
            s_now.Clear();
            foreach (var k in s_held) s_now.Add(k);
        }
        internal static void Reset() { s_held.Clear(); s_now.Clear(); s_prev.Clear(); s_axes.Clear(); }
        internal static bool Now(KeyCode k) => s_now.Contains(k);
        internal static bool Prev(KeyCode k) => s_prev.Contains(k);

        public static bool GetKey(KeyCode key) => Now(key);
        public static bool GetKeyDown(KeyCode key) => Now(key) && !Prev(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        static float KeyAxis(KeyCode pos, KeyCode pos2, KeyCode neg, KeyCode neg2)
            => (Now(pos) || Now(pos2) ? 1f : 0f) - (Now(neg) || Now(neg2) ? 1f : 0f);
        /// <summary>
        /// Key axes return raw -1, 0 or 1 at once, like Unity's GetAxisRaw. Unity's GetAxis smooths
        /// keyboard axes over time.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (s_axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                // The mouse axes always read 0 here unless the host sets them in s_axes. Unity
                // reports the mouse movement of the frame.
                case "Mouse X": case "Mouse Y": case "Mouse ScrollWheel": return 0f;
            }
            throw new ArgumentException($"Input Axis {axisName} is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }
    }

    public enum KeyCode
    {
        Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323,
    }
}
