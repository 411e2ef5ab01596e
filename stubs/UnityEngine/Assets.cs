// Stand-in for the Unity engine (UnityEngine): ScriptableObject, Resources (assets registered by the start) and PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.CallAsset(so, "Awake");
            Engine.CallAsset(so, "OnEnable");
            return so;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new();
        /// <summary>Registers an asset under a Resources path (the start does this for each asset it ships).</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        /// <summary>A component type gets that component of a registered prefab, as in Unity.</summary>
        public static Object Load(string path, Type type) => Load(path) is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : Load(path) is Object a && type.IsInstanceOfType(a) ? a : null;
        public static T[] LoadAll<T>(string path) where T : Object => assets.Where(p => p.Key == path || p.Key.StartsWith(path.TrimEnd('/') + "/") || path == "").Select(p => p.Value).OfType<T>().ToArray();
        /// <summary>
        /// Does nothing and returns nothing here; Unity unloads the assets that are no longer
        /// referenced and returns an AsyncOperation to wait on.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        /// <summary>The file the preferences are kept in (UNITY_PLAYERPREFS sets it; tests point it at a temporary file).</summary>
        public static string FilePath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) values[Uri.UnescapeDataString(line[..i])] = Uri.UnescapeDataString(line[(i + 1)..]);
                    }
                return values;
            }
        }
        /// <summary>Forgets the loaded values so that the next read comes from FilePath again.</summary>
        public static void Reload() => values = null;
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
        /// <summary>
        /// Every Set, DeleteKey and DeleteAll rewrites the whole file at once, whereas Unity keeps
        /// changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor, WindowsServer, LinuxServer }

    public static class Application
    {
        public static string persistentDataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-standin");
        public static string dataPath => AppContext.BaseDirectory;
        /// <summary>
        /// Always LinuxPlayer here, and isEditor is always false, whatever machine runs the code.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode { get; set; }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.0";
        public static bool quitRequested { get; private set; }
        public static event Action quitting;
        /// <summary>
        /// Only sets quitRequested and raises quitting, and the process keeps running, whereas a
        /// Unity player closes.
        /// </summary>
        public static void Quit() { quitRequested = true; quitting?.Invoke(); }
        /// <summary>
        /// Does nothing here; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        /// <summary>
        /// Lists only the current size, whereas Unity lists every mode the display supports; dpi is
        /// likewise fixed at 96.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        public static float dpi => 96f;
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => 0;
        /// <summary>
        /// The index is ignored and GetQualityLevel stays 0, with a single level named Default,
        /// whereas Unity switches among the project's quality levels.
        /// </summary>
        public static void SetQualityLevel(int index) { }
        public static string[] names => new[] { "Default" };
    }
}
