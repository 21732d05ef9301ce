// Stand-in for Unity's Application, Debug, Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum SystemLanguage { English }

    public static class Application
    {
        /// <summary>The folder of the built assemblies, which holds the game's Resources folder.</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>GAME_DATA_DIR when it is set, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "GameStandIn");
                return dir;
            }
        }

        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);

        /// <summary>Ends the host: StandInPlayerLoop.Step() returns false at the end of this frame.</summary>
        public static void Quit() => StandInPlayerLoop.quitRequested = true;
    }

    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Console.WriteLine(message);

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// Text assets are read from Resources/&lt;path&gt;.txt next to the built assemblies. A prefab is what the
    /// host registered with StandInRegister; any other asset (art) is a blank placeholder.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();

        static Resources() => StandInPlayerLoop.OnReset += () => { registered.Clear(); placeholders.Clear(); };

        static string Root => Path.Combine(Application.dataPath, "Resources");

        /// <summary>Stand-in hook: registers a prefab (a blank object with the game's components) under a path.</summary>
        public static void StandInRegister(string path, Object obj)
        {
            if (obj is GameObject go)
            {
                StandInPlayerLoop.objects.Remove(go);
                go.isAsset = true;
            }
            registered[path] = obj;
        }

        public static Object Load(string path)
        {
            if (registered.TryGetValue(path, out Object obj)) return obj;
            TextAsset text = ReadText(path);
            if (text != null) return text;
            return path.StartsWith("Materials/") ? Placeholder(path, typeof(Material)) : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (registered.TryGetValue(path, out Object obj))
            {
                if (obj is T t) return t;
                if (obj is GameObject g && typeof(Component).IsAssignableFrom(typeof(T))) return g.GetComponent<T>();
            }
            if (typeof(T) == typeof(TextAsset)) return ReadText(path) as T;
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T))) return null;
            return (T)Placeholder(path, typeof(T));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset)) return new T[0];
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => textExtensions.Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal).Select(f => ReadFile(f) as T).ToArray();
        }

        static readonly string[] textExtensions = { ".txt", ".csv", ".json", ".bytes" };

        /// <summary>A text asset is Resources/&lt;path&gt; with one of the extensions Unity reads as text.</summary>
        static TextAsset ReadText(string path)
        {
            foreach (string ext in textExtensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return ReadFile(file);
            }
            return null;
        }

        static TextAsset ReadFile(string file) => new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) };

        static Object Placeholder(string path, Type type)
        {
            if (!placeholders.TryGetValue((path, type), out Object o))
            {
                o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileName(path);
                placeholders[(path, type)] = o;
            }
            return o;
        }
    }
}
