// Stand-in for the Unity engine (UnityEngine): Application, Screen, Input, PlayerPrefs (a file in
// persistentDataPath), Resources (ScriptableObjects read from JSON, prefabs the host registered), Debug
// and Analytics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
    public enum SystemLanguage { English, Japanese, ChineseSimplified, ChineseTraditional, Chinese }

    public static class Application
    {
        public static string identifier { get; set; } = "com.app.poppinballz";
        /// <summary>
        /// The platform is always LinuxPlayer, unlike Unity, which reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PoppinBallz");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static SystemLanguage systemLanguage
        {
            get
            {
                var lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                if (lang.StartsWith("ja")) return SystemLanguage.Japanese;
                if (lang.StartsWith("zh_TW") || lang.StartsWith("zh_HK")) return SystemLanguage.ChineseTraditional;
                if (lang.StartsWith("zh")) return SystemLanguage.ChineseSimplified;
                return SystemLanguage.English;
            }
        }
        public static void OpenURL(string url) => Console.WriteLine($"[url] {url}");
    }

    public static class Screen
    {
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;
        static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> Data => data ??= File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        static PlayerPrefs() { PlayerLoop.onReset += () => data = null; }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void SetInt(string key, int value) => Data[key] = value.ToString();
        /// <summary>
        /// Values are stored as strings without their type, so a key set with SetString("k", "5")
        /// reads back as 5 here, unlike Unity, which returns the default when the stored type
        /// differs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static void SetString(string key, string value) => Data[key] = value;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) ? v : defaultValue;
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Data));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        /// <summary>The host registers the prefabs that the game loads by path; each is built once, when first asked for.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { prefabBuilders[path] = build; prefabs.Remove(path); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        static Object Load(string path, Type type)
        {
            if (prefabBuilders.TryGetValue(path, out var build) && type.IsAssignableFrom(typeof(GameObject)))
            {
                if (!prefabs.TryGetValue(path, out var go) || go == null)
                {
                    go = prefabs[path] = PlayerLoop.BuildPrefab(build);
                    go.name = Path.GetFileName(path);
                }
                return go;
            }
            var json = Path.Combine(folder, path + ".json");
            if (!File.Exists(json)) return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(json));
            var soType = type != typeof(Object) ? type : AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(Path.GetFileName(path))).First(t => t != null);
            // Each call deserializes a new instance, unlike Unity, where repeated loads of the
            // same path return the same asset object.
            var so = (Object)JsonSerializer.Deserialize(File.ReadAllText(json), soType, options);
            so.name = Path.GetFileName(path);
            return so;
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter(), new BlankConverter<Sprite>(Sprite.Blank), new BlankConverter<AudioClip>(AudioClip.Blank) },
        };

        // a sprite or a clip is a blank placeholder named by its string
        class BlankConverter<T> : JsonConverter<T> where T : Object
        {
            readonly Func<string, T> make;
            public BlankConverter(Func<string, T> make) { this.make = make; }
            public override T Read(ref Utf8JsonReader reader, Type t, JsonSerializerOptions o) =>
                reader.TokenType == JsonTokenType.Null ? null : make(reader.GetString());
            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions o) => writer.WriteStringValue(value?.name);
        }
    }

    public static class Debug
    {
        public static int errorCount { get; set; }
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) { errorCount++; Console.Error.WriteLine("error: " + message); }
        public static void LogException(Exception e) { errorCount++; Console.Error.WriteLine("exception: " + e); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
    // Stand-in for Unity Analytics: the event is logged.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log($"[analytics] {customEventName} " + string.Join(", ", eventData.Select(p => $"{p.Key}={p.Value}")));
            return AnalyticsResult.Ok;
        }
    }
}
