// Stand-in for the engine's Time, Application (scene loading, data paths), SceneManager, Screen,
// SystemInfo, Debug and the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        /// <summary>
        /// timeScale is never applied in this stub, so deltaTime and unscaledDeltaTime both give
        /// the step passed to Advance, whereas Unity scales deltaTime by timeScale.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float unscaledTime { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        /// <summary>
        /// Unity's fixedDeltaTime is the settable physics step interval, not the frame step. Here
        /// it just returns deltaTime.
        /// </summary>
        public static float fixedDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Unlike Unity, Error and Exception messages are also collected in Host.Errors, and
            // every message goes to Host.LogSink when one is set, with no console or editor
            // output.
            if (type == LogType.Error || type == LogType.Exception)
            {
                lock (Host.Errors) Host.Errors.Add(text);
            }
            Action<LogType, string> sink = Host.LogSink;
            if (sink != null) sink(type, text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context argument is ignored here, while Unity uses it to point the log entry at that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        /// <summary>
        /// The DrawLine, DrawRay, Break and DebugBreak methods do nothing in this stub, while Unity
        /// draws the line or ray in the editor, or pauses it.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
        public static void DebugBreak() { }
        public static bool isDebugBuild { get { return true; } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string dataPath, cachePath;

        /// <summary>The scenes in build order, for loadedLevel and LoadLevel(int); the host sets it.</summary>
        public static List<string> Levels = new List<string>();

        public static string loadedLevelName { get; internal set; } = string.Empty;
        public static int loadedLevel { get; internal set; } = -1;

        internal static int LevelIndex(string name) { return Levels.IndexOf(name); }

        public static void LoadLevel(string name) { Host.RequestScene(name); }

        public static void LoadLevel(int index) { Host.RequestScene(Levels[index]); }

        /// <summary>
        /// Platform, editor flag, versions, language and reachability are fixed values here, not
        /// read from the running system as Unity does.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static string version { get { return "1.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        /// <summary>URLs the app asked the system to open, newest last.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Unlike Unity, the URL is only recorded and nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); }

        /// <summary>
        /// No screenshot file is written here, unlike Unity.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }

        public static void Quit() { Host.Quit(); }

        /// <summary>Folders under which PlayerPrefs and the download cache are kept; the player and
        /// the tests may set them (BULLDOG_DATA otherwise).</summary>
        public static string persistentDataPath
        {
            get { return dataPath ?? (dataPath = Folder("persistent")); }
            // Unity's persistentDataPath is read-only. Here it can be set, and setting it creates
            // the folder and reloads PlayerPrefs.
            set { dataPath = value; Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }

        public static string temporaryCachePath
        {
            get { return cachePath ?? (cachePath = Folder("cache")); }
            set { cachePath = value; Directory.CreateDirectory(value); }
        }

        static string Folder(string name)
        {
            string root = Environment.GetEnvironmentVariable("BULLDOG_DATA");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bulldog");
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public enum SystemLanguage { Dutch, English, French, German, Spanish, Catalan, Unknown }

    public static class Screen
    {
        /// <summary>
        /// Unity's width and height are read-only and report the real screen. Here they are
        /// writable fields with fixed defaults, and dpi is always 96.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
    }

    public static class SystemInfo
    {
        static string deviceId;

        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

        /// <summary>Stays the same for one data folder, as a device's identifier does.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId != null) return deviceId;
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return deviceId = File.ReadAllText(file).Trim();
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }

    /// <summary>
    /// Range and the other inspector attributes drop their arguments here, while Unity's keep them,
    /// for example in RangeAttribute.min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Application.loadedLevelName, buildIndex = Application.loadedLevel }; }

        public static void LoadScene(string sceneName) { Application.LoadLevel(sceneName); }
    }
}
