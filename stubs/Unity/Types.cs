// Stand-in for the Unity engine's value types, assets, audio state, WWW, PlayerPrefs and Resources; no rendering, sound, physics or downloads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0f) { }
    public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
    public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    public float sqrMagnitude { get { return x * x + y * y + z * z; } }
    public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    // Approximate, as in Unity.
    public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public override bool Equals(object o) { return o is Vector3 v && x == v.x && y == v.y && z == v.z; }
    public override int GetHashCode() { return HashCode.Combine(x, y, z); }
    public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
}

public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }
    public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
    public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
    public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
    public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
    public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
    public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
    public static bool operator !=(Color x, Color y) { return !(x == y); }
    public override bool Equals(object o) { return o is Color c && this == c; }
    public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
    public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
}

public struct Color32 {
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    public static implicit operator Color32(Color c) { return new Color32(to8(c.r), to8(c.g), to8(c.b), to8(c.a)); }
    static byte to8(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }
}

/// <summary>
/// Only six keys exist in this stub. Unity's enum has many more, and it gives these keys the same
/// numbers.
/// </summary>
public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

public class Texture : Object { }
public class Texture2D : Texture { }
public class Sprite : Object {
    public Texture2D texture { get; internal set; }
}
public class AudioClip : Object { }

// Audio keeps state only; nothing is heard.
public class AudioSource : Behaviour {
    public AudioClip clip;
    public float volume = 1f;
    public bool loop;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// Playing counts as on whenever a clip is set, and it stays on until Stop. In Unity, isPlaying
    /// turns false by itself once a non-looping clip has ended.
    /// </summary>
    public void Play() { isPlaying = clip is not null; }
    public void Stop() { isPlaying = false; }
}
public class AudioListener : Behaviour {
    public static float volume = 1f;
}

// Fetches nothing: done at once, its texture a blank one named after the URL.
public class WWW : IDisposable {
    public WWW(string url) {
        this.url = url;
        texture = new Texture2D { mName = url };
    }
    public string url { get; }
    public Texture2D texture { get; }
    public bool isDone { get { return true; } }
    public string error { get { return null; } }
    public void Dispose() { }
}

// Kept in the file PLAYERPREFS_FILE names (default ~/.local/share/cardgame/playerprefs.txt): read lazily, written on Save.
public static class PlayerPrefs {
    internal static Dictionary<string, object> mPrefs;

    static string path {
        get {
            string p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
            if (!string.IsNullOrEmpty(p)) return p;
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Path.Combine(home, ".local", "share", "cardgame", "playerprefs.txt");
        }
    }

    static Dictionary<string, object> prefs {
        get {
            if (mPrefs != null) return mPrefs;
            mPrefs = new Dictionary<string, object>();
            if (!File.Exists(path)) return mPrefs;
            foreach (var line in File.ReadAllLines(path)) {
                var p = line.Split(' ');
                if (p.Length != 3) continue;
                string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                var inv = CultureInfo.InvariantCulture;
                if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, inv, out int i)) mPrefs[k] = i;
                else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, inv, out float f)) mPrefs[k] = f;
                else if (p[0] == "s") mPrefs[k] = v;
            }
            return mPrefs;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
    public static float GetFloat(string key, float defaultValue = 0f) { return prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
    public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
    public static void SetInt(string key, int value) { prefs[key] = value; }
    public static void SetFloat(string key, float value) { prefs[key] = value; }
    public static void SetString(string key, string value) { prefs[key] = value ?? ""; }
    public static bool HasKey(string key) { return prefs.ContainsKey(key); }
    public static void DeleteKey(string key) { prefs.Remove(key); }
    public static void DeleteAll() { prefs.Clear(); }
    public static void Save() {
        string file = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllLines(file, prefs.Select(kv => (kv.Value is int ? "i " : kv.Value is float ? "f " : "s ")
            + Uri.EscapeDataString(kv.Key) + " " + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
    }
}

// Loads from Resources/ beside the program: an image gives a Texture2D (or a Sprite) named after the path; missing gives null.
public static class Resources {
    static readonly Dictionary<string, Object> mCache = new Dictionary<string, Object>();

    public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
    public static Object Load(string path) { return Load(path, typeof(Object)); }
    public static Object Load(string path, Type systemTypeInstance) {
        string key = systemTypeInstance.Name + ":" + path;
        if (mCache.TryGetValue(key, out var o)) return o;
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
        if (!new[] { ".png", ".jpg", "" }.Any(e => File.Exists(file + e))) return null;
        // Only a Sprite or a type that a Texture2D can be assigned to (Object, Texture, Texture2D)
        // gives anything. Any other type gives null even when the file exists, whereas Unity loads
        // assets of any type.
        if (systemTypeInstance == typeof(Sprite)) o = new Sprite { mName = path, texture = new Texture2D { mName = path } };
        else if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D { mName = path };
        else return null;
        return mCache[key] = o;
    }
}

}
