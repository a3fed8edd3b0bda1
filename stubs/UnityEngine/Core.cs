// Stand-in for the Unity engine: log, time, prefs, application, screen, camera and input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always false in this stub; Unity reports true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        private static void Write(string level, object message)
        {
            string line = level + ": " + (message == null ? "Null" : message.ToString());
            EngineHost.Log.Add(line);
            if (EngineHost.EchoLog) Console.WriteLine(line);
        }

        public static void Log(object message) { Write("Log", message); }

        public static void LogWarning(object message) { Write("Warning", message); }

        public static void LogError(object message) { Write("Error", message); }

        /// <summary>
        /// Only writes a log line in this stub; in the editor, Unity pauses play.
        /// </summary>
        public static void Break() { Write("Log", "Debug.Break"); }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Restart()
        {
            deltaTime = time = 0f;
            frameCount = 0;
            timeScale = 1f;
            clock.Restart();
        }
    }

    /// <summary>Values live in memory and reach the file prefs.json in the prefs folder on Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath { get { return Path.Combine(EngineHost.prefsFolder, "prefs.json"); } }

        internal static void Unload() { values = null; }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                    {
                        JsonElement v = p.Value;
                        if (v.ValueKind == JsonValueKind.String) values[p.Name] = v.GetString();
                        else if (v.TryGetInt32(out int i)) values[p.Name] = i;
                        else values[p.Name] = v.GetSingle();
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(EngineHost.prefsFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Arabic, Chinese, Czech, Danish, Dutch, English, Finnish, French, German, Greek, Hebrew, Indonesian, Italian,
        Japanese, Korean, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Spanish, Swedish, Turkish,
        Ukrainian, Vietnamese, Unknown
    }

    public static class Application
    {
        /// <summary>The game is built for Android, so the player reports that platform.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; }
        }

        public static NetworkReachability internetReachability
        {
            get { return EngineHost.Reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        /// <summary>
        /// Always English in this stub; Unity reports the language of the device's operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        /// <summary>No web page hosts this build, so the call is written to the log.</summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("ExternalCall: " + functionName + (args.Length > 0 ? " " + string.Join(", ", args) : ""));
        }
    }

    public static class SystemInfo
    {
        private static string deviceId;

        /// <summary>Derived from the machine's name, so it stays the same on this machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                    deviceId = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return deviceId;
            }
        }
    }

    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }
        public static int height { get { return EngineHost.ScreenHeight; } }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The first camera of the scene that is active, or null.</summary>
        public static Camera main
        {
            get
            {
                // Any enabled camera on an active object counts here, and tags are not looked at;
                // Unity's Camera.main only returns a camera whose GameObject is tagged MainCamera.
                return World.Live().Where(o => o.activeInHierarchy)
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        /// <summary>Orthographic: the screen's height spans twice orthographicSize world units.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // Camera rotation and perspective projection are not applied in this stub; Unity uses
            // the camera's full transform and its projection.
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - Screen.width / 2f) * unitsPerPixel,
                               p.y + (screen.y - Screen.height / 2f) * unitsPerPixel,
                               p.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) * pixelsPerUnit + Screen.width / 2f,
                               (world.y - p.y) * pixelsPerUnit + Screen.height / 2f,
                               world.z - p.z);
        }
    }

    public enum KeyCode
    {
        A = 97, D = 100, M = 109,
        RightArrow = 275, LeftArrow
    }

    /// <summary>Reads what the host set for the current frame; down and up only in the frame of the change.</summary>
    public static class Input
    {
        internal static Vector2 pendingPointer;
        internal static bool pendingPressed;
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<string> pendingButtons = new HashSet<string>();
        internal static readonly Dictionary<string, float> pendingAxes = new Dictionary<string, float>();

        private static bool pressed, pressedBefore;
        private static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static HashSet<string> buttons = new HashSet<string>();
        private static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        internal static void BeginFrame()
        {
            pressedBefore = pressed;
            pressed = pendingPressed;
            mousePosition = pendingPointer;
            keys = new HashSet<KeyCode>(pendingKeys);
            buttons = new HashSet<string>(pendingButtons);
            axes = new Dictionary<string, float>(pendingAxes);
        }

        internal static void Clear()
        {
            pendingPressed = pressed = pressedBefore = false;
            pendingPointer = Vector2.zero;
            mousePosition = Vector3.zero;
            pendingKeys.Clear();
            pendingButtons.Clear();
            pendingAxes.Clear();
            keys.Clear();
            buttons.Clear();
            axes.Clear();
        }

        /// <summary>
        /// Only button 0 is tracked in this stub, so buttons 1 and 2 always read false; Unity
        /// reports each mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && pressed; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && pressed && !pressedBefore; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && !pressed && pressedBefore; }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }

        public static bool GetButton(string name) { return buttons.Contains(name); }

        /// <summary>
        /// An axis the host never set reads 0 here, and a set value is returned unchanged; Unity
        /// throws for an axis or button name not defined in its Input Manager and smooths keyboard
        /// axes over time.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class UnityException : Exception { }

    /// <summary>A GUI event; the project only passes it through.</summary>
    public class Event { }
}
