// Stand-in for part of the Unity engine: Time, Input/KeyCode, Application, Debug, PlayerPrefs, Screen, Shader (written for this project, not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Advanced only by EngineLoop.Frame. There is no time scale, so unscaled time is time.
    public static class Time
    {
        private static double s_Time;
        private static double s_FixedTime;
        private static float s_DeltaTime;
        private static float s_FixedDeltaTime = 0.02f;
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
            get { return (float)s_Time; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = Math.Max(0.0001f, value); }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        internal static double Internal_CurrentTime
        {
            get { return s_InFixedStep ? s_FixedTime : s_Time; }
        }

        internal static double Internal_UnscaledTime
        {
            get { return s_Time; }
        }

        internal static void Internal_Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_DeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }

        internal static void Internal_BeginFrame(float deltaTime)
        {
            s_FrameCount++;
            s_DeltaTime = deltaTime;
            s_Time += deltaTime;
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

    /// <summary>
    /// Only these seven keys exist in this stub. Their numbers match Unity's KeyCode values, but
    /// Unity defines far more keys.
    /// </summary>
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        UpArrow = 273,
        DownArrow = 274,
        End = 279,
        LeftShift = 304,
        LeftControl = 306,
    }

    // Keys are the host's/test's device: PressKey takes effect at the start of the next EngineLoop.Frame; GetKeyDown
    // is then true for that whole frame (its fixed steps, Update, coroutines, LateUpdate).
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_ReleaseAfterFrame = new HashSet<KeyCode>();
        private static readonly List<(KeyCode key, bool down)> s_Pending = new List<(KeyCode, bool)>();

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        // Down for the next frame, released the frame after.
        public static void PressKey(KeyCode key)
        {
            s_Pending.Add((key, true));
        }

        internal static void Internal_Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_ReleaseAfterFrame.Clear();
            s_Pending.Clear();
        }

        internal static void Internal_BeginFrame()
        {
            foreach ((KeyCode key, bool down) in s_Pending)
            {
                if (!down)
                {
                    s_Held.Remove(key);
                    continue;
                }
                if (s_Held.Add(key))
                {
                    s_Down.Add(key);
                }
                s_ReleaseAfterFrame.Add(key);
            }
            s_Pending.Clear();
        }

        internal static void Internal_EndFrame()
        {
            s_Down.Clear();
            foreach (KeyCode key in s_ReleaseAfterFrame)
            {
                s_Pending.Add((key, false));
            }
            s_ReleaseAfterFrame.Clear();
        }
    }

    /// <summary>
    /// Unity's LogType has Assert = 1 between Error and Warning, and this stub leaves it out.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_PersistentDataPath;

        // Every Debug message (also those from other threads); tests read the log here. Kept across EngineLoop.Reset.
        public static event LogCallback logMessageReceived;

        public static event Func<bool> wantsToQuit;

        public static bool isPlaying
        {
            // This always gives true. In Unity it is false in edit mode.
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
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        // Stand-in's own setting (reset by EngineLoop.Reset).
        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
        }

        // Asks every wantsToQuit handler; if none refuses, saves PlayerPrefs and sets HasQuit.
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
            // Quit does not end the process or stop frames from running here. It only records
            // HasQuit and saves PlayerPrefs. Unity's Application.Quit shuts the player down.
            HasQuit = true;
            PlayerPrefs.Save();
        }

        internal static void Internal_Reset()
        {
            wantsToQuit = null;
            HasQuit = false;
            s_PersistentDataPath = null;
        }

        /// <summary>
        /// The event is raised on whichever thread logged. Unity raises logMessageReceived only on
        /// the main thread and sends other threads' messages to logMessageReceivedThreaded.
        /// </summary>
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

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = "[" + type + "] " + text;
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

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key) is string value ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? "");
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
        public static int height
        {
            // This is a fixed value. Unity reports the actual screen or window height.
            get { return 1080; }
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
