// Stand-in for the Unity engine (UnityEngine): Debug, Camera, Screen, Input, PlayerPrefs, Application, device, media.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("[Warning] " + (message ?? "Null"));
        public static void LogError(object message, Object context = null) => Console.WriteLine("[Error] " + (message ?? "Null"));
        public static void LogException(Exception e) => LogError(e);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    }

    // Orthographic: pixels per unit = Screen.height / (2 * orthographicSize), the camera at the screen's centre.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public static Camera main
        {
            get
            {
                Camera found = null;
                PlayerLoop.ForEachActive(g => { if (found == null && g.tag == "MainCamera" && g.GetComponent<Camera>() is Camera c && c.enabled) found = c; });
                return found;
            }
        }
        float Ppu => Screen.height / (2f * orthographicSize);
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            return new Vector3((w.x - c.x) * Ppu + Screen.width / 2f, (w.y - c.y) * Ppu + Screen.height / 2f, w.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position;
            return new Vector3((s.x - Screen.width / 2f) / Ppu + c.x, (s.y - Screen.height / 2f) / Ppu + c.y, s.z + c.z);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    // Fed by the player (or a test): the mouse position and button 0..2; Down/Up hold for exactly one frame.
    public static class Input
    {
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void PressMouse(int button = 0) { if (!held[button]) { held[button] = true; down[button] = true; } }
        public static void ReleaseMouse(int button = 0) { if (held[button]) { held[button] = false; up[button] = true; } }
        internal static void EndFrame() { Array.Clear(down); Array.Clear(up); }
        internal static void ResetAll() { EndFrame(); Array.Clear(held); mousePosition = Vector3.zero; }
    }

    // In memory; with FilePath set (by the player) it is loaded from and written to that JSON file on every change.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> data = new Dictionary<string, object>();
        static string filePath;
        internal const string DeviceKey = "unity.deviceUniqueIdentifier";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string FilePath
        {
            get => filePath;
            set
            {
                lock (data)
                {
                    filePath = value;
                    data.Clear();
                    if (value == null || !File.Exists(value)) return;
                    foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(value)))
                    {
                        var v = kv.Value.Substring(2);
                        data[kv.Key] = kv.Value[0] == 'i' ? int.Parse(v, Inv) : kv.Value[0] == 'f' ? float.Parse(v, Inv) : (object)v;
                    }
                }
            }
        }
        static void Put(string key, object v) { lock (data) { data[key] = v; Save(); } }
        static T Get<T>(string key, T def) { lock (data) return data.TryGetValue(key, out var v) && v is T t ? t : def; }

        public static bool HasKey(string key) { lock (data) return data.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value ?? "");
        public static void DeleteKey(string key) { lock (data) { data.Remove(key); Save(); } }
        // Keeps the device id, as a device keeps its id when an app clears its prefs.
        public static void DeleteAll()
        {
            lock (data)
            {
                data.TryGetValue(DeviceKey, out var id);
                data.Clear();
                if (id != null) data[DeviceKey] = id;
                Save();
            }
        }
        public static void Save()
        {
            lock (data)
                if (filePath != null)
                    File.WriteAllText(filePath, JsonSerializer.Serialize(data.ToDictionary(kv => kv.Key,
                        kv => (kv.Value is int ? "i:" : kv.Value is float ? "f:" : "s:") + Convert.ToString(kv.Value, Inv))));
        }
        internal static void ResetAll() { lock (data) { data.Clear(); filePath = null; } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static bool quitRequested { get; private set; }
        public static void Quit() { Debug.Log("[Application] Quit"); quitRequested = true; }
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
        internal static void ResetAll() { internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; platform = RuntimePlatform.Android; quitRequested = false; }
    }

    public static class SystemInfo
    {
        // Made at random on first use and kept in PlayerPrefs, so that each prefs file is one device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = PlayerPrefs.GetString(PlayerPrefs.DeviceKey, null);
                if (string.IsNullOrEmpty(id)) { id = Guid.NewGuid().ToString("N"); PlayerPrefs.SetString(PlayerPrefs.DeviceKey, id); }
                return id;
            }
        }
    }

    // A real ICMP echo, sent in the background.
    public sealed class Ping
    {
        readonly System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
        volatile bool done;
        volatile int ms = -1;
        public string ip { get; }
        public Ping(string address)
        {
            ip = address;
            Task.Run(async () =>
            {
                try
                {
                    var r = await ping.SendPingAsync(address, 2000);
                    ms = r.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)r.RoundtripTime : -1;
                }
                catch { ms = -1; }
                done = true;
            });
        }
        public bool isDone => done;
        public int time => done ? ms : -1;
        public void DestroyPing() { try { ping.Dispose(); } catch { } }
    }

    // Answers CallStatic from a table of device readings that the player's `device` command sets.
    public class AndroidJavaClass : IDisposable
    {
        public static readonly Dictionary<string, int> Readings = new Dictionary<string, int>();
        static AndroidJavaClass() => ResetReadings();
        internal static void ResetReadings()
        {
            Readings.Clear();
            Readings["getBatteryLevel"] = 100;
            Readings["getBatteryState"] = 2;
            Readings["getSignalStrength"] = 4;
            Readings["getWifiStrength"] = 4;
        }
        public string className { get; }
        public AndroidJavaClass(string className) => this.className = className;
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (!Readings.TryGetValue(methodName, out int v)) { Debug.LogWarning("AndroidJavaClass: no reading " + methodName); return default; }
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }
        public void CallStatic(string methodName, params object[] args) => Debug.Log("[Android] " + className + "." + methodName);
        public void Dispose() { }
    }

    // Records the state it was told to play.
    public class Animator : Behaviour
    {
        public string currentStateName { get; private set; } = "";
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0) => currentStateName = stateName;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0) => currentStateName = stateName;
    }

    public class AudioClip : Object
    {
        public float length;
        internal static AudioClip Blank(string name) => new AudioClip { name = name, length = 1 };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, mute;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Debug.Log("[Audio] Play " + (clip != null ? clip.name : "(none)")); }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) => Debug.Log("[Audio] PlayOneShot " + (c != null ? c.name : "(none)"));
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Reads the size from a PNG header; anything else is refused.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        internal static Sprite Blank(string name) => new Sprite { name = name, rect = new Rect(0, 0, 100, 100), pivot = new Vector2(0.5f, 0.5f) };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}
