// Stand-in for the engine's Time, Debug, Application, Screen, Cursor and quality/system settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Time
    {
        static float timeValue, delta;
        internal static bool inFixed;

        /// <summary>
        /// Outside a fixed step this returns the summed frame lengths, which timeScale never
        /// changes, while Unity's Time.time is scaled by timeScale.
        /// </summary>
        public static float time { get { return inFixed ? fixedTime : timeValue; } }
        public static float unscaledTime { get { return timeValue; } }
        /// <summary>
        /// Unlike Unity, this is not wall-clock time. The clock moves only when Advance adds one
        /// FrameLength, for example 1/60 s per frame at 60 Hz with vSyncCount 1, however long the
        /// frame really took.
        /// </summary>
        public static float realtimeSinceStartup { get { return timeValue; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta * timeScale; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>Each frame lasts 1/targetFrameRate seconds (60 frames a second when unset); with vsync on, vSyncCount refreshes of the screen.</summary>
        public static float FrameLength { get { return QualitySettings.vSyncCount > 0 ? QualitySettings.vSyncCount / (float)Screen.currentResolution.refreshRate : 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60); } }

        internal static void Advance()
        {
            delta = FrameLength;
            timeValue += delta;
            frameCount++;
        }
        internal static void StepFixed() { fixedTime += fixedDeltaTime; }
        internal static void Reset() { timeValue = 0; delta = 0; frameCount = 0; fixedTime = 0; timeScale = 1f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        static readonly object gate = new object();

        static void Write(LogType type, string text)
        {
            lock (gate)
            {
                Console.Error.WriteLine(text);
                try
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), text + "\n");
                }
                catch (IOException) { }
            }
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString()); }
        /// <summary>
        /// DrawLine, DrawRay and Break do nothing in this stub. Unity draws the lines in the Scene
        /// view, and Break pauses the Editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static partial class Application
    {
        /// <summary>The per-user data folder; the environment variable UNITY_PERSISTENT_DATA_PATH points it elsewhere (tests).</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, productName);
                return path;
            }
        }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), companyName, productName); } }
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "DesktopAvatar";
        public static string version { get; set; } = "1.0.0";
        /// <summary>
        /// This is always WindowsPlayer, whatever the host system, while Unity reports the platform
        /// it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// This is always true here, while Unity gives false when the player window loses focus.
        /// </summary>
        public static bool isFocused { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        internal static void ResetEvents() { wantsToQuit = null; quitting = null; targetFrameRate = -1; }

        /// <summary>Asks every wantsToQuit handler first; any false keeps the program running.</summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return;
            PlayerLoop.SendToAll("OnApplicationQuit");
            quitting?.Invoke();
            PlayerLoop.QuitRequested = true;
        }
        /// <summary>
        /// The exit code is dropped, while Unity hands it to the process on exit.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }

        /// <summary>There is no browser here: the URL is printed on the console.</summary>
        public static void OpenURL(string url) { PlayerConsole.Out.WriteLine("open " + url); PlayerConsole.Out.Flush(); }
    }

    public partial struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static float dpi { get { return 96f; } }
        /// <summary>
        /// This is a fixed 1920 x 1080 at 60 Hz, not the display's real mode as in Unity.
        /// FrameLength reads its refreshRate, so with vsync every frame lasts 1/60 s.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; } }
        /// <summary>The window takes the size, but not below the minimum that MinimumWindowSize holds.</summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = Math.Max(w, MinimumWindowSize.Width); height = Math.Max(h, MinimumWindowSize.Height); fullScreen = fullscreen; }
        /// <summary>
        /// fullScreen is set to false for every mode, while in Unity it is true for any mode but
        /// Windowed.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { SetResolution(w, h, false); fullScreenMode = mode; }
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) { SetResolution(w, h, fullscreen); }
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }
    }

    public static partial class SystemInfo
    {
    }

    public static partial class LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name) { return names.IndexOf(name); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int i = NameToLayer(n);
                // An unknown name is appended as a new layer and gets its own bit: GetMask("Foo")
                // gives 1 << 6 = 64, and NameToLayer("Foo") then returns 6. Unity's GetMask
                // instead leaves names that have no layer out of the mask.
                if (i < 0) { names.Add(n); i = names.Count - 1; }
                mask |= 1 << i;
            }
            return mask;
        }
    }

    // Attributes that the engine reads from scripts; only DefaultExecutionOrder, RequireComponent and
    // SerializeField change what this stand-in does.
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed partial class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed partial class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed partial class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed partial class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed partial class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed partial class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed partial class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    public sealed partial class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ImageEffectAllowedInSceneView : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ContextMenuItemAttribute : PropertyAttribute { public ContextMenuItemAttribute(string name, string function) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed partial class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    /// <summary>Plain: nothing is drawn.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}
