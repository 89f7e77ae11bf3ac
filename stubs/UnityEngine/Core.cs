// Stand-in for Unity's Time, Application, Screen, SystemInfo, Debug, Random, Resources and the
// attributes the scripts carry. Time advances only when the host runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Internal;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static float m_Time, m_UnscaledTime, m_DeltaTime, m_UnscaledDeltaTime, m_FixedTime, m_FixedAccumulator, m_LevelLoadTime;
        internal static bool m_InFixedStep;
        private static float m_TimeScale = 1f;

        public static float time { get { return m_InFixedStep ? m_FixedTime : m_Time; } }
        public static float deltaTime { get { return m_InFixedStep ? fixedDeltaTime : m_DeltaTime; } }
        public static float unscaledDeltaTime { get { return m_UnscaledDeltaTime; } }
        /// <summary>
        /// Follows frame time, not the wall clock as in Unity: it grows by 1/30 s per frame,
        /// whatever timeScale is and however long the frame really took.
        /// </summary>
        public static float realtimeSinceStartup { get { return m_UnscaledTime; } }
        /// <summary>
        /// Unity's default is 0.02 s; starting at the frame length gives one fixed step per frame
        /// while timeScale is 1 (accumulator 1/30 ≥ 1/30, one step, 0 left).
        /// </summary>
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get { return m_TimeScale; } set { m_TimeScale = Mathf.Max(0f, value); } }

        internal static void BeginFrame(float frame)
        {
            frameCount++;
            m_UnscaledDeltaTime = frame;
            m_UnscaledTime += frame;
            m_DeltaTime = frame * m_TimeScale;
            m_Time += m_DeltaTime;
        }

        internal static void Reset()
        {
            m_Time = m_UnscaledTime = m_DeltaTime = m_UnscaledDeltaTime = m_FixedTime = m_FixedAccumulator = m_LevelLoadTime = 0f;
            m_TimeScale = 1f;
            frameCount = 0;
            fixedDeltaTime = Engine.FrameTime;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static partial class Application
    {
        internal static string m_LoadedLevelName = string.Empty;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string loadedLevelName { get { return m_LoadedLevelName; } }
        public static int loadedLevel { get { return Engine.SceneOrder.IndexOf(m_LoadedLevelName); } }

        public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }
        public static void LoadLevel(int index) { Engine.LoadLevel(Engine.SceneOrder[index], false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.LoadLevel(name, true); }

        /// <summary>
        /// Unlike Unity, nothing exits: the stub sends OnApplicationQuit, saves PlayerPrefs and
        /// sets Engine.QuitRequested, which ends Engine.Run; a second call does nothing.
        /// </summary>
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Records the URL for the host instead of opening it.
        /// </summary>
        public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static partial class SystemInfo
    {
        /// <summary>
        /// Fixed strings, where Unity reports the device's own.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "host-device"; } }
        public static string deviceModel { get { return "Host"; } }
        public static string deviceName { get { return "host"; } }
    }

    public static partial class Debug
    {
        private static void Write(string level, object message) { if (Engine.Log != null) Engine.Log.WriteLine(level + message); }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void Break() { }
    }

    /// <summary>Seeded, so that every run repeats exactly.</summary>
    public static partial class Random
    {
        /// <summary>
        /// Unity seeds its generator differently on each start; here it starts at 0, and
        /// Engine.Reset sets seed back to 0.
        /// </summary>
        private static System.Random random = new System.Random(0);
        private static int m_Seed;
        public static int seed { get { return m_Seed; } set { m_Seed = value; random = new System.Random(value); } }
        public static float value { get { return (float)random.NextDouble(); } }
        public static float Range(float min, float max) { return min + (max - min) * (float)random.NextDouble(); }
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
    }

    public partial class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public byte[] bytes { get { return m_Bytes; } }
    }

    /// <summary>Loads files from the game's Resources folders (Resources.Root); objects the host registers come first.</summary>
    public static partial class Resources
    {
        public static readonly List<string> Roots = new List<string>();
        public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

        /// <summary>
        /// Any file with the name, whatever its extension, comes back as a TextAsset of its bytes,
        /// not Unity's imported asset type, so a type other than TextAsset yields null unless the
        /// host registered an object under the path; the first root and first match win.
        /// </summary>
        public static Object Load(string path)
        {
            Object registered;
            if (Registered.TryGetValue(path, out registered)) return registered;
            foreach (string root in Roots)
            {
                string dir = Path.GetDirectoryName(Path.Combine(root, path));
                if (!Directory.Exists(dir)) continue;
                foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static Object Load(string path, Type type) { Object o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
