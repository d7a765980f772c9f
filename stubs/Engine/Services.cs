// Stand-in for the Unity engine (UnityEngine): Debug, Camera, Screen, Input, PlayerPrefs, Application, device, media.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine;

/// <summary>
/// Engine services here return fixed or table-driven values and keep their state in statics, which
/// the ResetAll and ResetReadings methods clear. PlayerPrefs tags each saved value by type, so ints
/// and strings reload as the same type.
/// </summary>
public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message ?? "Null");
    public static void LogWarning(object message) => Console.WriteLine("[Warning] " + (message ?? "Null"));
    public static void LogError(object message) => Console.WriteLine("[Error] " + (message ?? "Null"));
    public static void LogException(Exception e) => LogError(e);
}

// Orthographic: pixels per unit = Screen.height / (2 * orthographicSize), the camera at the screen's centre.
public class Camera : Behaviour
{
    public float orthographicSize = 5f;
    public static Camera main
    {
        get
        {
            Camera found = null;
            PlayerLoop.ForEachActive(g => { if (found == null && g.tag == "MainCamera" && g.GetComponent<Camera>() is Camera c && c.enabled) found = c; });
            return found;
        }
    }
    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        var c = transform.position;
        // Only the orthographic mapping is done, and the camera's rotation is ignored, whereas
        // Unity's WorldToScreenPoint uses the camera's full transform and its perspective
        // projection.
        float ppu = Screen.height / (2f * orthographicSize);
        return new Vector3((w.x - c.x) * ppu + Screen.width / 2f, (w.y - c.y) * ppu + Screen.height / 2f, w.z - c.z);
    }
}

public static class Screen
{
    /// <summary>
    /// Fixed at 1280 by 720, where Unity reports the real screen or window size.
    /// </summary>
    public static int width => 1280;
    public static int height => 720;
}

// Fed by the player (or a test): the mouse position and button 0..2; Down/Up hold for exactly one frame.
public static class Input
{
    static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
    public static Vector3 mousePosition { get; private set; }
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
    static readonly Dictionary<string, object> data = new();
    static string filePath;
    internal const string DeviceKey = "unity.deviceUniqueIdentifier";

    public static string FilePath
    {
        set
        {
            lock (data)
            {
                filePath = value;
                data.Clear();
                if (value == null || !File.Exists(value)) return;
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(value)))
                    data[kv.Key] = kv.Value[0] == 'i' ? int.Parse(kv.Value.Substring(2), CultureInfo.InvariantCulture) : kv.Value.Substring(2);
            }
        }
    }
    static void Put(string key, object v) { lock (data) { data[key] = v; Save(); } }
    static T Get<T>(string key, T def) { lock (data) return data.TryGetValue(key, out var v) && v is T t ? t : def; }

    public static bool HasKey(string key) { lock (data) return data.ContainsKey(key); }
    public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public static void SetInt(string key, int value) => Put(key, value);
    public static void SetString(string key, string value) => Put(key, value ?? "");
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
    static void Save()
    {
        if (filePath != null)
            File.WriteAllText(filePath, JsonSerializer.Serialize(data.ToDictionary(kv => kv.Key,
                kv => (kv.Value is int ? "i:" : "s:") + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
    }
    internal static void ResetAll() { lock (data) { data.Clear(); filePath = null; } }
}

public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public static class Application
{
    /// <summary>
    /// Settable here so a caller can cut the network; in Unity this property is read-only and
    /// reflects the device.
    /// </summary>
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    internal static void ResetAll() => internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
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
    readonly System.Net.NetworkInformation.Ping ping = new();
    volatile bool done;
    volatile int ms = -1;
    public Ping(string address)
    {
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
public class AndroidJavaClass
{
    public static readonly Dictionary<string, int> Readings = new();
    static AndroidJavaClass() => ResetReadings();
    internal static void ResetReadings()
    {
        Readings.Clear();
        Readings["getBatteryLevel"] = 100;
        Readings["getBatteryState"] = 2;
        Readings["getSignalStrength"] = 4;
        Readings["getWifiStrength"] = 4;
    }
    public AndroidJavaClass(string className) { }
    public T CallStatic<T>(string methodName, params object[] args)
    {
        // A method with no reading logs a warning and gives the type's default here, whereas Unity
        // calls the real Java method and throws if it is missing.
        if (!Readings.TryGetValue(methodName, out int v)) { Debug.LogWarning("AndroidJavaClass: no reading " + methodName); return default; }
        return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
    }
}

// Records the state it was told to play.
public class Animator : Behaviour
{
    public string currentStateName { get; private set; } = "";
    public void CrossFade(string stateName, float normalizedTransitionDuration) => currentStateName = stateName;
}

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public void PlayOneShot(AudioClip c) => Debug.Log("[Audio] PlayOneShot " + (c != null ? c.name : "(none)"));
}

public class Texture2D : Object
{
    public int width { get; private set; }
    public int height { get; private set; }
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    // Reads the size from a PNG header; anything else is refused.
    public bool LoadImage(byte[] data)
    {
        if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
        width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public class Sprite : Object
{
    public Rect rect { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = texture != null ? texture.name : "" };
    internal static Sprite Blank(string name) => new Sprite { name = name, rect = new Rect(0, 0, 100, 100) };
}

public class SpriteRenderer : Component { public Sprite sprite; }
