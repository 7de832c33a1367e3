// Stand-in for the Unity engine: camera, renderers, text, textures, audio, prefs, resources, logging and the Android bridge.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = Screen.height / 2f;

        // The first active camera tagged MainCamera, else the first active camera.
        public static Camera main
        {
            get
            {
                Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }

        float UnitsPerPixel { get { return orthographicSize * 2 / Screen.height; } }

        // Orthographic, centred on the camera; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;

        // A text's bounds come from its TextMesh; other renderers are a point at the object.
        public Bounds bounds
        {
            get
            {
                TextMesh t = GetComponent<TextMesh>();
                return t != null ? t.Bounds() : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public float characterSize = 1;

        // Plain metrics, centred on the object: a line is characterSize * fontSize (13 when 0) world
        // units high and a character 0.6 of that wide, times the object's scale.
        internal Bounds Bounds()
        {
            string[] lines = (text ?? "").Split('\n');
            float h = characterSize * (fontSize > 0 ? fontSize : 13);
            Vector3 size = Vector3.Scale(new Vector3(lines.Max(l => l.Length) * 0.6f * h, lines.Length * h, 0), Collider.Abs(transform.lossyScale));
            return new Bounds(transform.position, size);
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Row by row from the bottom; blank until set. Coordinates are clamped to the edges.
        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        public Color GetPixel(int x, int y)
        {
            if (_pixels == null || width <= 0 || height <= 0) return new Color(0, 0, 0, 0);
            return _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Texture mainTexture;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        // Files under "Resources/" next to the running assemblies; the path has no extension.
        public static Object Load(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
        }
    }

    // Silent: "playing" from Play until Stop or Pause, or until a non-looping clip's length has passed (unscaled time).
    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool loop;
        public AudioClip clip;
        bool _playing;
        float _startedAt;

        public bool isPlaying
        {
            get
            {
                return _playing && (loop || clip == null || clip.length <= 0 || Time.realtimeSinceStartup - _startedAt < clip.length);
            }
        }
        public void Play() { _playing = true; _startedAt = Time.realtimeSinceStartup; }
        public void Stop() { _playing = false; }
        public void Pause() { _playing = false; }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUI
    {
        // Listed for the host; true once for the button whose text starts with the host's tap.
        public static bool Button(Rect position, string text)
        {
            Engine.guiButtons.Add(text);
            if (Engine.guiClick == null || !text.StartsWith(Engine.guiClick)) return false;
            Engine.guiClick = null;
            return true;
        }
    }

    public static class Debug
    {
#if DEBUG
        public static bool isDebugBuild { get { return true; } }
#else
        public static bool isDebugBuild { get { return false; } }
#endif
        public static void Log(object message) { Engine.Log(message == null ? "Null" : message.ToString(), false); }
        public static void LogWarning(object message) { Engine.Log(message == null ? "Null" : message.ToString(), false); }
        public static void LogError(object message) { Engine.Log(message == null ? "Null" : message.ToString(), true); }
    }

    // Persisted to a text file, one "key<TAB>type<TAB>value" line each, rewritten on every change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> _values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(Engine._prefsFile))
                    foreach (string line in File.ReadAllLines(Engine._prefsFile))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length < 3) continue;
                        string v = Unescape(p[2]);
                        _values[Unescape(p[0])] = p[1] == "i" ? int.Parse(v) : p[1] == "f" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
                    }
                return _values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void Save()
        {
            File.WriteAllLines(Engine._prefsFile, Values.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" +
                Escape(p.Value is float ? ((float)p.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString())));
        }

        public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    }

    // The Android bridge does nothing: each call is logged with its arguments and answers the default.
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string _className;
        public AndroidJavaObject(string className, params object[] args) { _className = className; Print("new", args); }
        protected AndroidJavaObject(string className) { _className = className; }
        protected void Print(string method, object[] args)
        {
            Debug.Log("Android " + _className + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")");
        }
        public void CallStatic(string methodName, params object[] args) { Print(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { Print(methodName, args); return default(T); }
        public T Get<T>(string fieldName) { Print(fieldName, null); return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
