// Stand-in for Unity (UnityEngine Time, Application, Resources, TextAsset, PlayerPrefs, JsonUtility, Debug,
// GUIUtility): not Unity's code, written from its public API. The host sets the clock each frame; data is kept in
// plain files (see each class).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    // The host sets these every frame.
    public static class Time
    {
        /// <summary>
        /// Unlike Unity, where these are read-only and advanced by the engine, here each keeps the
        /// last value assigned and stays at zero until the host sets it.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
        public static float unscaledDeltaTime { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static int frameCount { get; set; }
    }

    public static class Application
    {
        static string persistentPath;
        static string dataDir;

        // Default: env var GAME_DATA_DIR, else <current dir>/userdata; the folder is created when read.
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    persistentPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Directory.GetCurrentDirectory(), "userdata");
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            // The setter exists only in this stub; Unity's persistentDataPath and dataPath are
            // read-only.
            set { persistentPath = value; }
        }

        // Default <current dir>/Assets, as in Unity's editor (the project folder is the working folder).
        public static string dataPath
        {
            get { return dataDir ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets"); }
            set { dataDir = value; }
        }

        public static bool isQuitting { get; set; }
        public static List<string> openedURLs { get; } = new List<string>();

        /// <summary>
        /// Only raises isQuitting and the process keeps running, whereas a Unity player build
        /// exits.
        /// </summary>
        public static void Quit() { isQuitting = true; }

        // Records the address and logs it (as Debug.Log does); opens nothing.
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL: " + url); }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            text = System.Text.Encoding.UTF8.GetString(bytes);
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
        }

        public string text { get; private set; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static string rootDir;

        // Default: env var GAME_RESOURCES, else the first folder named Resources found walking up from the current
        // directory, then from AppContext.BaseDirectory.
        public static string root
        {
            get
            {
                if (rootDir == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                    if (!string.IsNullOrEmpty(env)) rootDir = env;
                    else rootDir = FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
                }
                return rootDir;
            }
            set { rootDir = value; }
        }

        static string FindUp(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string c = Path.Combine(d.FullName, "Resources");
                if (Directory.Exists(c)) return c;
            }
            return null;
        }

        static readonly string[] imageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".exr", ".tif", ".tiff" };
        static readonly string[] audioExt = { ".wav", ".ogg", ".mp3", ".aiff", ".aif", ".flac", ".mod", ".it", ".s3m", ".xm" };

        static bool Suits(Type type, string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == typeof(TextAsset)) return Array.IndexOf(imageExt, ext) < 0 && Array.IndexOf(audioExt, ext) < 0;
            if (typeof(Texture).IsAssignableFrom(type)) return Array.IndexOf(imageExt, ext) >= 0;
            if (type == typeof(AudioClip)) return Array.IndexOf(audioExt, ext) >= 0;
            return true;
        }

        // <root>/<path> itself, else <root>/<path>.<any extension> (a file whose extension suits the type first).
        static string FindFile(string path, Type type)
        {
            string r = root;
            if (r == null || string.IsNullOrEmpty(path)) return null;
            string full = Path.Combine(r, path.Replace('\\', '/'));
            if (File.Exists(full) && Suits(type, full)) return full;
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string fallback = null;
            var files = new List<string>(Directory.GetFiles(dir));
            files.Sort(StringComparer.Ordinal);
            for (int pass = 0; pass < 2; pass++)
            {
                var cmp = pass == 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                foreach (string f in files)
                {
                    string fn = Path.GetFileName(f);
                    if (!string.Equals(Path.GetFileNameWithoutExtension(fn), name, cmp)) continue;
                    if (Suits(type, f)) return f;
                    if (fallback == null) fallback = f;
                }
            }
            // Textures and clips are blank placeholders, so any file of that name will do.
            return type == typeof(TextAsset) ? null : fallback;
        }

        static Object Make(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object o;
            if (type == typeof(TextAsset)) o = new TextAsset(File.ReadAllBytes(file));
            else if (typeof(Texture).IsAssignableFrom(type) || Array.IndexOf(imageExt, ext) >= 0) o = new Texture2D(0, 0);
            else if (type == typeof(AudioClip) || Array.IndexOf(audioExt, ext) >= 0) o = new AudioClip();
            else o = new TextAsset(File.ReadAllBytes(file));
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path, systemTypeInstance);
            if (file == null) return null;
            Object o = Make(file, systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }
    }

    // Kept in <persistentDataPath>/playerprefs.json, written on every Set/Save.
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string storeFile;
        static readonly object sync = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Store Data
        {
            get
            {
                string f = FilePath;
                if (store == null || storeFile != f)
                {
                    storeFile = f;
                    store = null;
                    if (File.Exists(f))
                    {
                        try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(f)); }
                        catch (JsonException) { store = null; }
                    }
                    if (store == null) store = new Store();
                }
                return store;
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                var d = Data;
                File.WriteAllText(storeFile, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        static void Remove(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (sync) { var d = Data; Remove(d, key); d.ints[key] = value; }
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            lock (sync) { var d = Data; Remove(d, key); d.floats[key] = value; }
            Save();
        }

        public static void SetString(string key, string value)
        {
            lock (sync) { var d = Data; Remove(d, key); d.strings[key] = value; }
            Save();
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { lock (sync) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; } }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { lock (sync) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; } }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { lock (sync) { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; } }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                var d = Data;
                return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
            }
        }
    }

    // Public fields only (no properties), like Unity's serializer; [NonSerialized] fields are skipped.
    public static class JsonUtility
    {
        static JsonSerializerOptions MakeOptions(bool pretty)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                if (info.Kind != JsonTypeInfoKind.Object) return;
                // IncludeFields brings in public fields only, so private fields marked
                // SerializeField, which Unity's JsonUtility writes, never reach this filter and
                // are left out.
                for (int i = info.Properties.Count - 1; i >= 0; i--)
                {
                    var fi = info.Properties[i].AttributeProvider as FieldInfo;
                    if (fi == null || fi.IsDefined(typeof(NonSerializedAttribute), false) || fi.IsInitOnly) info.Properties.RemoveAt(i);
                }
            });
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pretty,
                IndentSize = 4,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        static readonly JsonSerializerOptions compact = MakeOptions(false);
        static readonly JsonSerializerOptions pretty = MakeOptions(true);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonSerializer.Deserialize<T>(json, compact);
        }
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            // Goes to standard error with the level as a text prefix, unlike Unity, which sends it
            // to its Console and log with a stack trace.
            Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
    }

    public class GUIUtility
    {
        // Kept in memory; the system clipboard is not touched.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
