// Stand-in for Unity's runtime services: Time, Debug, Application, GUIUtility, PlayerPrefs and
// Input, plus data-only rendering, animation, camera and audio parts (no renderer or audio
// device: each keeps its settings and state so that the scripts can read them back).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount => Engine.frame;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
    }

    public enum LogType { Error, Warning, Log }

    public static class Debug
    {
        // The host can listen to what the scripts log.
        public static event Action<string, LogType> logged;
        static void Write(object message, LogType type)
        {
            if (logged == null) Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            else logged(message?.ToString(), type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        /// <summary>
        /// Draws nothing here; Unity draws the ray as a line in the editor's Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        public static bool isPlaying = true;
        public static bool quitRequested { get; private set; }
        /// <summary>
        /// Only sets quitRequested, which the host can read; a built Unity player shuts down.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string here; Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    // Kept in a file (STANDIN_PREFS, else playerprefs.txt in the temp folder) so that a second
    // start sees what the first saved.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        internal static string Path => Environment.GetEnvironmentVariable("STANDIN_PREFS") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(Path))
                    foreach (string line in File.ReadAllLines(Path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        internal static void Reload() => values = null;
        /// <summary>
        /// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or a normal quit.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }
        static void Save() =>
            File.WriteAllLines(Path, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));

        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) => Set(key, "i" + value);
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && v[0] == 'f' ? float.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
    }

    // What is held is set by the host; "down" and "up" last one frame. The Input Manager's virtual
    // buttons and axes are the project's settings and live here.
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly HashSet<string> nextDown = new HashSet<string>(), nextUp = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static int touches;
        static readonly Dictionary<string, string> buttons = new Dictionary<string, string>
        {
            ["Start Game"] = "space", ["Cancel"] = "escape"
        };
        static readonly Dictionary<string, (string neg, string pos)> keyAxes = new Dictionary<string, (string, string)>
        {
            ["Vertical"] = ("down", "up")
        };
        internal static readonly HashSet<string> keyNames = new HashSet<string>(
            "abcdefghijklmnopqrstuvwxyz0123456789".Select(c => c.ToString())
            .Concat(Enumerable.Range(0, 10).Select(i => "[" + i + "]"))
            .Concat(Enumerable.Range(0, 20).Select(i => "joystick button " + i))
            .Concat(Enumerable.Range(1, 15).Select(i => "f" + i))
            .Concat(new[] { "space", "escape", "return", "enter", "tab", "backspace", "delete", "insert", "home", "end", "page up", "page down",
                "up", "down", "left", "right", "left shift", "right shift", "left ctrl", "right ctrl", "left alt", "right alt",
                "left cmd", "right cmd", "caps lock", "-", "=", "[", "]", ";", "'", ",", ".", "/", "\\", "`",
                "[+]", "[-]", "[*]", "[/]", "[.]", "numlock" }));

        public static Vector3 mousePosition;
        public static int touchCount => touches;
        public static bool anyKeyDown => down.Count > 0;

        static string Check(string name)
        {
            if (!keyNames.Contains(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            return name;
        }
        public static bool GetKey(string name) => held.Contains(Check(name));
        public static bool GetKeyDown(string name) => down.Contains(Check(name));
        public static bool GetMouseButton(int button) => held.Contains("mouse " + button);
        public static bool GetMouseButtonDown(int button) => down.Contains("mouse " + button);
        public static bool GetMouseButtonUp(int button) => up.Contains("mouse " + button);

        static string Button(string name) => buttons.TryGetValue(name, out string key) ? key : throw new ArgumentException("Input Button " + name + " is not setup.");
        public static bool GetButtonDown(string name) => down.Contains(Button(name));

        public static float GetAxisRaw(string name)
        {
            if (keyAxes.TryGetValue(name, out var k)) return (held.Contains(k.pos) ? 1f : 0f) - (held.Contains(k.neg) ? 1f : 0f);
            if (name.StartsWith("Axis ")) return axes.TryGetValue(name, out float v) ? v : 0f;
            throw new ArgumentException("Input Axis " + name + " is not setup.");
        }

        // A press or release set between frames is "down" or "up" through the next frame.
        internal static void Set(string key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) nextDown.Add(key); }
            else if (held.Remove(key)) nextUp.Add(key);
        }
        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            down.UnionWith(nextDown); up.UnionWith(nextUp);
            nextDown.Clear(); nextUp.Clear();
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear(); axes.Clear(); touches = 0; mousePosition = Vector3.zero; }
    }

    // ---------------- rendering and animation (data only) ----------------
    public class Sprite : Object { }
    public class Material : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;
        public int sortingLayerID;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class RuntimeAnimatorController : Object { }

    // Keeps its parameters so that they can be read back; a set trigger stays set until reset.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [NonSerialized] Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        /// <summary>
        /// IsTriggerSet and GetStateName have no Unity counterpart; they let the host read back
        /// what the scripts set.
        /// </summary>
        public bool IsTriggerSet(string name) => triggers.Contains(name);
        public void Play(string stateName) => parameters["@state"] = stateName;
        public string GetStateName() => parameters.TryGetValue("@state", out object v) ? (string)v : null;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Tagged cameras are taken whether enabled or not; Unity's Camera.main gives the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
        public float orthographicSize = 5f;
        /// <summary>
        /// Fixed, settable sizes here; in Unity these are read-only and follow the screen or the
        /// camera's viewport.
        /// </summary>
        public int pixelWidth = 1600, pixelHeight = 900;

        // Screen pixels (0,0 at the lower left) to the world, for an orthographic camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = orthographicSize * 2f / pixelHeight;
            Vector3 c = transform.position;
            // The returned z is p.z itself and the camera's rotation is ignored; for a camera
            // facing along z, Unity gives the camera's z plus p.z.
            return new Vector3(c.x + (p.x - pixelWidth / 2f) * unitsPerPixel, c.y + (p.y - pixelHeight / 2f) * unitsPerPixel, p.z);
        }
    }

    // ---------------- audio (no device) ----------------
    public class AudioClip : Object
    {
        /// <summary>
        /// A fixed one second unless set; in Unity the length comes from the clip's audio data and
        /// is read-only.
        /// </summary>
        public float length = 1f;
    }
    // A source plays in real time until its clip's length has passed (or forever when looping).
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt, pausedAfter = -1f;
        float elapsed => pausedAfter >= 0 ? pausedAfter : Time.realtimeSinceStartup - startedAt;
        public float time => playing || pausedAfter >= 0 ? elapsed : 0f;
        public bool isPlaying => playing && pausedAfter < 0 && clip != null && (loop || elapsed < clip.length / Math.Max(Math.Abs(pitch), 0.01f));
        public void Play() { playing = true; pausedAfter = -1f; startedAt = Time.realtimeSinceStartup; }
        public void Stop() { playing = false; pausedAfter = -1f; }
        public void Pause() { if (isPlaying) pausedAfter = elapsed; }
        public void UnPause() { if (playing && pausedAfter >= 0) { startedAt = Time.realtimeSinceStartup - pausedAfter; pausedAfter = -1f; } }
    }
}
