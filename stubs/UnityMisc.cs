// Stand-in for the Unity engine (UnityEngine): Time, Input, Application, PlayerPrefs, Debug, settings, Resources, WWW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine;

public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
public enum SystemLanguage
{
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
    French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
    Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
    Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
}

/// <summary>Simulated time: advanced by Engine.Frame().</summary>
public static class Time
{
    internal static double s_time, s_real;
    static float s_timeScale = 1;
    public static float time => (float)s_time;
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float realtimeSinceStartup => (float)s_real;
    public static int frameCount { get; private set; }
    public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Max(0, value); }
    internal static void Advance(float step)
    {
        frameCount++; unscaledDeltaTime = step; deltaTime = step * s_timeScale;
        s_time += deltaTime; s_real += step;
    }
    internal static void Reset() { s_time = s_real = 0; deltaTime = unscaledDeltaTime = 0; frameCount = 0; s_timeScale = 1; }
}

/// <summary>Input values are set by the host: SetAxis (stays until changed), PressButton (down during the next frame).</summary>
public static class Input
{
    static readonly Dictionary<string, float> s_axes = new();
    static HashSet<string> s_pending = new(), s_down = new(), s_up = new();
    public static void SetAxis(string name, float value) => s_axes[name] = value;
    public static void PressButton(string name) => s_pending.Add(name);
    public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;
    public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    public static bool GetButton(string buttonName) => s_down.Contains(buttonName) || GetAxis(buttonName) != 0;
    public static bool GetButtonDown(string buttonName) => s_down.Contains(buttonName);
    public static bool GetButtonUp(string buttonName) => s_up.Contains(buttonName);
    internal static void NextFrame() { s_up = s_down; s_down = s_pending; s_pending = new(); }
    internal static void Clear() { s_axes.Clear(); s_pending.Clear(); s_down.Clear(); s_up.Clear(); }
}

public static class Application
{
    internal static string s_level = "";
    static string s_dataPath;
    public static void LoadLevel(string name) => Engine.LoadLevel(name);
    public static string loadedLevelName => s_level;
    public static bool isPlaying => true;
    /// <summary>
    /// Returns a fixed "1.0" in this stub, whereas Unity gives the version set in the player
    /// settings.
    /// </summary>
    public static string version => "1.0";
    /// <summary>
    /// Always Android in this stub, whereas Unity reports the platform the player is actually
    /// running on.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.Android;
    public static int targetFrameRate { get; set; } = -1;
    /// <summary>
    /// This stub only logs the URL, whereas Unity opens it.
    /// </summary>
    public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    public static NetworkReachability internetReachability =>
        System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    public static SystemLanguage systemLanguage
    {
        get
        {
            var c = CultureInfo.CurrentUICulture;
            var n = (c.IsNeutralCulture ? c : c.Parent).EnglishName.Split(' ')[0];
            return Enum.TryParse(n, out SystemLanguage l) ? l : SystemLanguage.Unknown;
        }
    }
    /// <summary>UNITY_PERSISTENT_DATA, else &lt;cwd&gt;/PersistentData; created on demand. The setter is a stand-in extra for tests.</summary>
    public static string persistentDataPath
    {
        get
        {
            var p = s_dataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
            if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
            Directory.CreateDirectory(p);
            return p;
        }
        set => s_dataPath = value;
    }
}

/// <summary>Kept in memory, saved to PlayerPrefs.json in Application.persistentDataPath, loaded on first use.</summary>
public static class PlayerPrefs
{
    sealed class Store
    {
        public Dictionary<string, int> Ints { get; set; } = new();
        public Dictionary<string, float> Floats { get; set; } = new();
        public Dictionary<string, string> Strings { get; set; } = new();
    }
    static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { WriteIndented = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
    static Store s_store;
    static string s_file;
    static Store S
    {
        get
        {
            var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (s_store != null && s_file == file) return s_store;
            s_file = file;
            s_store = new Store();
            try { if (File.Exists(file)) s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file), s_json) ?? new Store(); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + file + ": " + e.Message); }
            return s_store;
        }
    }
    static void Drop(string key) { S.Ints.Remove(key); S.Floats.Remove(key); S.Strings.Remove(key); }
    public static void SetInt(string key, int value) { Drop(key); S.Ints[key] = value; }
    public static void SetFloat(string key, float value) { Drop(key); S.Floats[key] = value; }
    public static void SetString(string key, string value) { Drop(key); S.Strings[key] = value ?? ""; }
    public static int GetInt(string key, int defaultValue = 0) => S.Ints.TryGetValue(key, out var v) ? v : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0) => S.Floats.TryGetValue(key, out var v) ? v : defaultValue;
    public static string GetString(string key, string defaultValue = "") => S.Strings.TryGetValue(key, out var v) ? v : defaultValue;
    public static bool HasKey(string key) => S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key);
    public static void DeleteKey(string key) => Drop(key);
    public static void DeleteAll() { S.Ints.Clear(); S.Floats.Clear(); S.Strings.Clear(); }
    public static void Save() { var s = S; File.WriteAllText(s_file, JsonSerializer.Serialize(s, s_json)); }
    /// <summary>Stand-in extra: drops the in-memory copy; the next read loads the file again.</summary>
    public static void Reload() => s_store = null;
}

public static class Debug
{
    static void Write(string prefix, object message) => Console.Error.WriteLine(prefix + (message?.ToString() ?? "Null"));
    public static void Log(object message) => Write("", message);
    public static void LogWarning(object message) => Write("Warning: ", message);
    public static void LogError(object message) => Write("Error: ", message);
    public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
    public static void LogException(Exception exception) => Write("Exception: ", exception);
    /// <summary>
    /// Draws nothing in this stub, whereas Unity draws the line in the Scene view.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
    /// <summary>
    /// Draws nothing in this stub, whereas Unity draws the ray in the Scene view.
    /// </summary>
    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0, bool depthTest = true) { }
}

public static class RenderSettings
{
    public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f);
    public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
}

public static class QualitySettings
{
    public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
    static int s_level = 2;
    public static int GetQualityLevel() => s_level;
    /// <summary>
    /// applyExpensiveChanges is ignored in this stub, and the level names come from this fixed
    /// list, not from the project's quality settings.
    /// </summary>
    public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = Mathf.Clamp(index, 0, names.Length - 1);
}

public static class AudioListener { public static float volume { get; set; } = 1; }

public static class Screen
{
    public static int width { get; private set; } = 1280;
    public static int height { get; private set; } = 720;
    /// <summary>
    /// The fullscreen argument is ignored, and width and height change at once, whereas Unity
    /// applies a resolution switch when the current frame ends.
    /// </summary>
    public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
}

/// <summary>Load(path) builds the asset with the static method marked [ResourceAsset(path)], once (in an asset scope).</summary>
public static class Resources
{
    static readonly Dictionary<string, Object> s_cache = new();
    public static Object Load(string path)
    {
        if (s_cache.TryGetValue(path, out var cached)) return cached;
        var stubs = typeof(Object).Assembly;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm.IsDynamic || asm != stubs && Array.FindIndex(asm.GetReferencedAssemblies(), a => a.Name == stubs.GetName().Name) < 0) continue;
            Type[] types;
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.GetCustomAttribute<ResourceAssetAttribute>()?.Path != path || m.GetParameters().Length != 0) continue;
                    Object built = null;
                    using (Engine.Assets())
                        try { built = m.Invoke(null, null) as Object; }
                        catch (TargetInvocationException e) { Engine.Report(e.InnerException); return null; }
                    return s_cache[path] = built;
                }
        }
        return null;
    }
    public static T Load<T>(string path) where T : Object
    {
        var o = Load(path);
        return o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : o as T;
    }
}

/// <summary>A real HTTP GET (HttpClient: honours HTTP_PROXY; 10 s timeout). A coroutine yielding it waits until it is done.</summary>
public class WWW : CustomYieldInstruction, IDisposable
{
    static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
    volatile bool m_done;
    string m_text = "", m_error;
    byte[] m_bytes = new byte[0];
    public WWW(string url) { this.url = url; Task.Run(() => Fetch(url)); }
    async Task Fetch(string address)
    {
        try
        {
            using (var r = await s_http.GetAsync(address, m_cancel.Token))
            {
                m_bytes = await r.Content.ReadAsByteArrayAsync(m_cancel.Token);
                m_text = Encoding.UTF8.GetString(m_bytes);
                if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
            }
        }
        catch (Exception e) { m_error = m_cancel.IsCancellationRequested ? "Aborted" : e is TaskCanceledException ? "Request timeout" : e.Message; }
        finally { m_done = true; }
    }
    public string url { get; }
    public bool isDone => m_done;
    /// <summary>
    /// Only ever 0 or 1 in this stub, whereas Unity's WWW reports intermediate download progress.
    /// </summary>
    public float progress => m_done ? 1 : 0;
    public string error => m_done ? m_error : null;
    public string text => m_done ? m_text : "";
    public byte[] bytes => m_done ? m_bytes : new byte[0];
    public override bool keepWaiting => !m_done;
    public void Dispose() { if (!m_done) m_cancel.Cancel(); }
}
