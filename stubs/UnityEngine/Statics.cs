// Stand-in for part of the Unity engine: Time, Input/KeyCode, Application, Debug, PlayerPrefs, Screen, Shader (written for this project, not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Advanced only by EngineLoop.Frame; realtimeSinceStartup is the sum of unscaled frame times.
    public static class Time
    {
        private static double s_Time;
        private static double s_FixedTime;
        private static double s_UnscaledTime;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static float s_FixedDeltaTime = 0.02f;
        private static float s_TimeScale = 1f;
        private static int s_FrameCount;
        private static bool s_InFixedStep;

        public static float time
        {
            get { return (float)Internal_CurrentTime; }
        }

        // During FixedUpdate this is fixedDeltaTime, as in Unity.
        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0f, value); }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_UnscaledTime; }
        }

        internal static double Internal_CurrentTime
        {
            get { return s_InFixedStep ? s_FixedTime : s_Time; }
        }

        internal static double Internal_UnscaledTime
        {
            get { return s_UnscaledTime; }
        }

        internal static void Internal_Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_UnscaledTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }

        internal static void Internal_BeginFrame(float deltaTime)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = deltaTime;
            s_UnscaledTime += deltaTime;
            s_DeltaTime = deltaTime * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        // True (and fixedTime advanced) while fixed time lags behind time by a whole step.
        internal static bool Internal_BeginFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-6)
            {
                return false;
            }
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void Internal_EndFixedStep()
        {
            s_InFixedStep = false;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
    }

    // Keys are the host's/test's device: SetKey and PressKey take effect at the start of the next EngineLoop.Frame;
    // GetKeyDown/GetKeyUp are then true for that whole frame (its fixed steps, Update, coroutines, LateUpdate).
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_ReleaseAfterFrame = new HashSet<KeyCode>();
        private static readonly List<(KeyCode key, bool down, bool once)> s_Pending = new List<(KeyCode, bool, bool)>();

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            s_Pending.Add((key, down, false));
        }

        // Down for the next frame, released (GetKeyUp) the frame after.
        public static void PressKey(KeyCode key)
        {
            s_Pending.Add((key, true, true));
        }

        internal static void Internal_Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_ReleaseAfterFrame.Clear();
            s_Pending.Clear();
        }

        internal static void Internal_BeginFrame()
        {
            foreach ((KeyCode key, bool down, bool once) in s_Pending)
            {
                if (down && s_Held.Add(key))
                {
                    s_Down.Add(key);
                }
                else if (!down && s_Held.Remove(key))
                {
                    s_Up.Add(key);
                }
                if (down && once)
                {
                    s_ReleaseAfterFrame.Add(key);
                }
            }
            s_Pending.Clear();
        }

        internal static void Internal_EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            foreach (KeyCode key in s_ReleaseAfterFrame)
            {
                s_Pending.Add((key, false, false));
            }
            s_ReleaseAfterFrame.Clear();
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_PersistentDataPath;
        private static string s_StreamingAssetsPath;

        // Every Debug message (also those from other threads); tests read the log here. Kept across EngineLoop.Reset.
        public static event LogCallback logMessageReceived;

        public static event Func<bool> wantsToQuit;

        public static event Action quitting;

        public static bool isPlaying
        {
            get { return true; }
        }

        // Stand-in's own: true once Quit went through (no wantsToQuit handler refused).
        public static bool HasQuit { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        // Stand-in's own settings (reset by EngineLoop.Reset).
        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
        }

        public static void SetStreamingAssetsPath(string path)
        {
            s_StreamingAssetsPath = path;
        }

        // Asks every wantsToQuit handler; if none refuses, saves PlayerPrefs, sets HasQuit and raises quitting.
        public static void Quit()
        {
            if (HasQuit)
            {
                return;
            }
            bool allowed = true;
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    try
                    {
                        allowed &= handler();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            if (!allowed)
            {
                return;
            }
            HasQuit = true;
            PlayerPrefs.Save();
            try
            {
                quitting?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Internal_Reset()
        {
            wantsToQuit = null;
            quitting = null;
            HasQuit = false;
            s_PersistentDataPath = null;
            s_StreamingAssetsPath = null;
        }

        internal static void Internal_Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    // Writes "[Log] ...", "[Warning] ...", "[Error] ...", "[Exception] ..." lines to standard output.
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message, "");
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), "");
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), "");
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), "");
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true)
        {
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = "[" + (type == LogType.Assert ? "Error" : type.ToString()) + "] " + text;
            Console.Out.WriteLine(stackTrace.Length > 0 ? line + Environment.NewLine + stackTrace : line);
            Application.Internal_Log(text, stackTrace, type);
        }
    }

    // Kept in PlayerPrefs.json under Application.persistentDataPath; every change is written through.
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key) is int value ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key) is float value ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key) is string value ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
        }

        public static bool HasKey(string key)
        {
            return Get(key) != null;
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values != null)
                {
                    Write();
                }
            }
        }

        internal static void Internal_Reset()
        {
            lock (s_Lock)
            {
                s_Values = null;
                s_LoadedFrom = null;
            }
        }

        private static object Get(string key)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out object value) ? value : null;
            }
        }

        private static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                Write();
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path)
                {
                    return s_Values;
                }
                s_Values = new Dictionary<string, object>();
                s_LoadedFrom = path;
                if (File.Exists(path))
                {
                    try
                    {
                        foreach (JProperty property in JObject.Parse(File.ReadAllText(path)).Properties())
                        {
                            JToken v = property.Value;
                            s_Values[property.Name] = v.Type == JTokenType.Integer ? (int)v : v.Type == JTokenType.Float ? (float)v : (object)(string)v;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        private static void Write()
        {
            JObject json = new JObject();
            foreach (KeyValuePair<string, object> pair in s_Values)
            {
                json[pair.Key] = pair.Value is float f ? new JValue((double)f) : JToken.FromObject(pair.Value);
            }
            File.WriteAllText(s_LoadedFrom, json.ToString(Formatting.Indented));
        }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
        }

        internal static void Internal_Reset()
        {
            s_Width = 1920;
            s_Height = 1080;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }
    }
}
