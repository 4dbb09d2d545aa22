// Stand-in for UnityEngine Debug, Time, Application, Screen, Input and KeyCode: console logging and host-driven state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        // Writes to the console; warnings and errors carry a prefix so a reader can tell them apart.
        internal static void Write(LogType type, string message, string stack = "")
        {
            string prefix = type switch { LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Assert => "[Assert] ", LogType.Exception => "[Exception] ", _ => "" };
            lock (typeof(Debug)) Console.WriteLine(prefix + message);
            Application.RaiseLog(message, stack, type);
        }
        static string Str(object message) => message == null ? "Null" : message is Object o && o == null && !(o is null) ? "null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Str(message));
        public static void Log(object message, Object context) => Write(LogType.Log, Str(message));
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Str(message));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Str(message));
        public static void LogError(object message, Object context) => Write(LogType.Error, Str(message));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception == null ? "Null" : $"{exception.GetType().Name}: {exception.Message}", exception?.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);

        [Conditional("UNITY_ASSERTIONS"), Conditional("DEBUG")] public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        [Conditional("UNITY_ASSERTIONS"), Conditional("DEBUG")] public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message)); }
        [Conditional("UNITY_ASSERTIONS"), Conditional("DEBUG")] public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static int s_frameCount;
        internal static double s_timeAtLevelLoad;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float deltaTime => s_deltaTime;
        public static float unscaledTime => (float)s_unscaledTime;
        public static double unscaledTimeAsDouble => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get => (float)s_fixedTime; internal set => s_fixedTime = value; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_frameCount;
        public static float timeSinceLevelLoad => (float)(s_time - s_timeAtLevelLoad);
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_clock.Elapsed.TotalSeconds;
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += dt;
        }
        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = s_timeAtLevelLoad = 0; s_deltaTime = s_unscaledDeltaTime = 0f; s_frameCount = 0;
            fixedDeltaTime = 0.02f; timeScale = 1f; maximumDeltaTime = 0.3333333f; inFixedTimeStep = false;
        }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        internal static bool s_quit;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "StandIn", "persistent");

        public static void Quit() => Quit(0);
        public static void Quit(int exitcode)
        {
            if (!s_quit) { s_quit = true; quitting?.Invoke(); }
        }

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
        internal static int s_width = 1920, s_height = 1080;
        public static int width => s_width;
        public static int height => s_height;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; fullScreen = fullscreen; }
        internal static void Reset() { s_width = 1920; s_height = 1080; fullScreen = true; }
    }

    // Key and button state set by EngineHost; edges (…Down/…Up) compare this frame's snapshot with the previous one.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_now = new HashSet<KeyCode>(), s_prev = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        internal static Vector3 s_mousePosition;
        internal static Vector2 s_scroll;

        internal static void BeginFrame()
        {
            var t = s_prev; s_prev = s_now; s_now = t;
            s_now.Clear();
            foreach (var k in s_held) s_now.Add(k);
        }
        internal static void Reset() { s_held.Clear(); s_now.Clear(); s_prev.Clear(); s_axes.Clear(); s_mousePosition = Vector3.zero; s_scroll = Vector2.zero; }
        internal static bool Now(KeyCode k) => s_now.Contains(k);
        internal static bool Prev(KeyCode k) => s_prev.Contains(k);

        public static bool GetKey(KeyCode key) => Now(key);
        public static bool GetKeyDown(KeyCode key) => Now(key) && !Prev(key);
        public static bool GetKeyUp(KeyCode key) => !Now(key) && Prev(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => s_mousePosition;
        public static Vector2 mouseScrollDelta => s_scroll;
        public static bool anyKey => s_now.Count > 0;
        public static bool anyKeyDown { get { foreach (var k in s_now) if (!s_prev.Contains(k)) return true; return false; } }

        static float KeyAxis(KeyCode pos, KeyCode pos2, KeyCode neg, KeyCode neg2)
            => (Now(pos) || Now(pos2) ? 1f : 0f) - (Now(neg) || Now(neg2) ? 1f : 0f);
        public static float GetAxis(string axisName)
        {
            if (s_axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": case "Mouse Y": case "Mouse ScrollWheel": return 0f;
            }
            throw new ArgumentException($"Input Axis {axisName} is not setup.\n To change the input settings use: Edit -> Settings -> Input");
        }
        public static float GetAxisRaw(string axisName) { var v = GetAxis(axisName); return v > 0 ? 1f : v < 0 ? -1f : 0f; }

    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }
}
