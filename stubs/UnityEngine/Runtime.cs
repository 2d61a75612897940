// Stand-in for the game engine (not the engine itself): time, input set by the host, the
// cursor, the log, saved settings, loaded assets, and the application's quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Length of one simulated frame, set by the host.</summary>
        public static float frameDeltaTime = 0.02f;
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, Space, Escape, A, C, D, H, R, S, W, LeftShift, LeftControl }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        /// <summary>
        /// In this stub the size is a fixed, writable pair of fields, unlike Unity, where
        /// Screen.width and height are read-only and follow the real window.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    /// <summary>Keys and buttons are held by the host; a press is the first frame a key is held.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>(), pressing = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsBefore = new bool[3], buttonsPressing = new bool[3];
        static Vector2 mouseDelta;
        /// <summary>
        /// In this stub the pointer always sits at the centre of the screen (960, 540 at the
        /// default size), unlike Unity, which reports where the real pointer is.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        public static void SetMouseButton(int button, bool down) => buttons[button] = down;
        public static void SetMouseDelta(float dx, float dy) => mouseDelta = new Vector2(dx, dy);

        internal static void BeginFrame()
        {
            pressing.Clear();
            pressing.UnionWith(held.Where(k => !before.Contains(k)));
            before.Clear();
            before.UnionWith(held);
            for (int i = 0; i < 3; i++)
            {
                buttonsPressing[i] = buttons[i] && !buttonsBefore[i];
                buttonsBefore[i] = buttons[i];
            }
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressing.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsPressing[button];

        public static float GetAxisRaw(string axis) => axis switch
        {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            "Mouse X" => mouseDelta.x,
            "Mouse Y" => mouseDelta.y,
            _ => throw new ArgumentException($"Input axis {axis} is not set up"),
        };
        /// <summary>
        /// In this stub GetAxis gives exactly GetAxisRaw, unlike Unity, which smooths keyboard axes
        /// so they ramp towards ±1 and back over several frames.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static void Quit() => Engine.quitRequested = true;

        internal static void Log(string message, string stackTrace, LogType type)
        {
            string prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Exception => "Exception: ", _ => "" };
            Console.WriteLine(prefix + message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), "", LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception e)
        {
            string at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() ?? "";
            Application.Log($"{e.GetType().Name}: {e.Message} {at}", e.StackTrace ?? "", LogType.Exception);
        }
        /// <summary>
        /// DrawLine and DrawRay here and Gizmos.DrawWireSphere below do nothing in this stub,
        /// unlike Unity, which draws these lines in the scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Settings kept in a small text file, one "key type value" line each.</summary>
    public static class PlayerPrefs
    {
        static string file;
        static Dictionary<string, object> values;

        /// <summary>The file; MAZE_PLAYERPREFS names it, else it sits in the user's data folder.</summary>
        public static string path
        {
            get => file ??= Environment.GetEnvironmentVariable("MAZE_PLAYERPREFS") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "maze", "playerprefs.txt");
            set { file = value; values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(path)) return values;
                foreach (var line in File.ReadAllLines(path))
                {
                    var parts = line.Split('\t', 3);
                    if (parts.Length < 3) continue;
                    values[parts[0]] = parts[1] switch
                    {
                        "int" => int.Parse(parts[2], CultureInfo.InvariantCulture),
                        "float" => float.Parse(parts[2], CultureInfo.InvariantCulture),
                        _ => (object)parts[2],
                    };
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() => Values.Clear();
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.Select(p => p.Key + "\t" + (p.Value switch
            {
                int i => "int\t" + i.ToString(CultureInfo.InvariantCulture),
                float f => "float\t" + f.ToString("R", CultureInfo.InvariantCulture),
                _ => "string\t" + p.Value,
            })));
        }
    }

    /// <summary>Assets by path and type, as the host registers them.</summary>
    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        public static void Register(string path, Object asset) => assets.Add((path, asset));

        public static T Load<T>(string path) where T : Object =>
            assets.Where(a => a.path == path).Select(a => a.asset).OfType<T>().FirstOrDefault();
    }
}
