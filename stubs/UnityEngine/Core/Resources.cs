// Stand-in for the engine's Resources and assets: files under src/Resources (copied beside the
// program) load as text assets, prefab lists, scriptable-object field lists, and blank images and
// sounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static string root;

        /// <summary>The Resources folder: beside the program, else src/Resources above it.</summary>
        public static string Root
        {
            get
            {
                if (root != null) return root;
                string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(beside)) return root = beside;
                for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    string src = Path.Combine(d.FullName, "src", "Resources");
                    if (Directory.Exists(src)) return root = src;
                }
                return root = beside;
            }
            set { root = value; }
        }

        static string FindFile(string path, Func<string, bool> kind)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && kind(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f).FirstOrDefault();
        }

        static bool IsPrefab(string ext) { return ext == ".prefab"; }
        static bool IsImage(string ext) { return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".psd" || ext == ".tga"; }
        static bool IsAudio(string ext) { return ext == ".wav" || ext == ".mp3" || ext == ".ogg" || ext == ".aif"; }
        static bool IsAsset(string ext) { return ext == ".asset"; }
        static bool IsText(string ext) { return !IsPrefab(ext) && !IsImage(ext) && !IsAudio(ext) && !IsAsset(ext) && ext != ".meta"; }

        public static Object Load(string path)
        {
            string file = FindFile(path, e => true);
            if (file == null) return null;
            return LoadFile(file, path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab == null) return null;
                return type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
            }
            Func<string, bool> kind = e => true;
            if (type == typeof(TextAsset)) kind = IsText;
            else if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite)) kind = IsImage;
            else if (type == typeof(AudioClip)) kind = IsAudio;
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) kind = IsAsset;
            string file = FindFile(path, kind);
            return file == null ? null : LoadFile(file, path, type);
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f)
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(T)) as T)
                .Where(o => o != null).Distinct().ToArray();
        }

        /// <summary>
        /// Does nothing and returns nothing; Unity's unloads assets no longer referenced and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        static Object LoadFile(string file, string path, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (IsPrefab(ext)) return LoadPrefab(path);
            if (IsImage(ext))
            {
                Texture2D tex = Texture2D.FromBytes(File.ReadAllBytes(file));
                tex.name = name;
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return tex;
            }
            if (IsAudio(ext)) return new AudioClip { name = name };
            if (IsAsset(ext)) return LoadScriptable(file, type);
            return new TextAsset(File.ReadAllBytes(file)) { name = name };
        }

        /// <summary>A prefab file lists the component classes that the prefab holds, one a line;
        /// "Child/Path: Class" puts one on a child object; "@layer Name" sets its layer; "[Child: ]@inactive" saves that object hidden. The template stays out of the scene.</summary>
        static GameObject LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject cached) && cached) return cached;
            string file = FindFile(path, IsPrefab);
            if (file == null) return null;
            GameObject template = new GameObject(Path.GetFileNameWithoutExtension(file), false) { isAsset = true };
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("@layer "))
                {
                    template.layer = LayerMask.NameToLayer(line.Substring(7).Trim());
                    continue;
                }
                GameObject target = template;
                int eq = line.IndexOf(" = ", StringComparison.Ordinal);
                string value = null;
                if (eq > 0)
                {
                    value = line.Substring(eq + 3).Trim();
                    line = line.Substring(0, eq).Trim();
                }
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    target = Child(template, line.Substring(0, colon).Trim());
                    line = line.Substring(colon + 1).Trim();
                    if (line.Length == 0) continue;
                }
                if (line == "@inactive")
                {
                    target.activeSelfFlag = false;
                    continue;
                }
                if (value != null)
                {
                    SetField(template, target, line, value, path);
                    continue;
                }
                Type t = Host.FindType(line);
                if (t == null) Debug.LogError("Prefab " + path + ": no class " + line);
                else if (target.GetComponent(t) == null || t == typeof(Transform)) target.AddComponentSilently(t);
            }
            // Only the components the file lists stand for one another; a blank made for one field
            // is not taken for another.
            List<Component> listed = template.GetComponentsInChildren<Component>(true).ToList();
            foreach (Component c in listed) Placeholders.Fill(c, listed, 0);
            prefabs[path] = template;
            return template;
        }

        /// <summary>"[Child: ]Class.field = value" sets a serialized field of that component: a
        /// number, bool, enum or string; an event's wired call ("Class.Method"); a component or
        /// object at a child path of the prefab (a list: at child paths, comma-separated); else a
        /// Resources asset of that path.</summary>
        static void SetField(GameObject template, GameObject target, string member, string value, string path)
        {
            int dot = member.LastIndexOf('.');
            Component c = dot > 0 ? target.components.FirstOrDefault(x => x.GetType().Name == member.Substring(0, dot) || x.GetType().FullName == member.Substring(0, dot)) : null;
            FieldInfo f = c == null ? null : Cloner.SerializedFields(c.GetType()).FirstOrDefault(x => x.Name == member.Substring(dot + 1));
            if (f == null)
            {
                Debug.LogError("Prefab " + path + ": no field " + member);
                return;
            }
            Type ft = f.FieldType;
            object v;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(ft))
            {
                // A wired call: "Class.Method" of the first component of that class in the prefab.
                int m = value.LastIndexOf('.');
                Component wired = template.GetComponentsInChildren<Component>(true).FirstOrDefault(x => x.GetType().Name == value.Substring(0, m) || x.GetType().FullName == value.Substring(0, m));
                if (wired == null) Debug.LogError("Prefab " + path + ": no component for " + value);
                ((Events.UnityEventBase)f.GetValue(c)).persistent.Add(new KeyValuePair<Object, string>(wired, value.Substring(m + 1)));
                return;
            }
            if (ft == typeof(string)) v = value;
            else if (ft.IsEnum) v = Enum.Parse(ft, value, true);
            else if (ft == typeof(bool)) v = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            else if (ft.IsPrimitive) v = Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture);
            else if (ft == typeof(string[])) v = value.Split(',');
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A list: the components (or objects) at the child paths given, comma-separated.
                Type et = ft.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(ft);
                foreach (string part in value.Split(','))
                {
                    Transform child = template.transform.Find(part.Trim());
                    list.Add(et == typeof(GameObject) ? child.gameObject : (object)child.GetComponent(et));
                }
                v = list;
            }
            else
            {
                Transform child = template.transform.Find(value);
                if (child != null) v = ft == typeof(GameObject) ? child.gameObject : (object)child.GetComponent(ft);
                else v = Load(value, ft);
            }
            f.SetValue(c, v);
        }

        static GameObject Child(GameObject root, string path)
        {
            GameObject cur = root;
            foreach (string part in path.Split('/'))
            {
                Transform t = cur.transform.Find(part);
                if (t == null)
                {
                    GameObject go = new GameObject(part, false);
                    go.transform.SetParentRaw(cur.transform);
                    t = go.transform;
                }
                cur = t.gameObject;
            }
            return cur;
        }

        /// <summary>A scriptable object file holds "field: value" lines.</summary>
        static Object LoadScriptable(string file, Type type)
        {
            if (type == typeof(Object) || type == typeof(ScriptableObject)) return null;
            ScriptableObject o = ScriptableObject.CreateInstance(type);
            foreach (string raw in File.ReadAllLines(file))
            {
                int colon = raw.IndexOf(':');
                if (colon <= 0) continue;
                FieldInfo f = type.GetField(raw.Substring(0, colon).Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) continue;
                string v = raw.Substring(colon + 1).Trim();
                if (f.FieldType == typeof(bool)) f.SetValue(o, v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase));
                else f.SetValue(o, Convert.ChangeType(v, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return o;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] data) { this.data = data; }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return data; } }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    /// <summary>A blank image that knows its size (read from a PNG or JPEG header).</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        /// <summary>
        /// A new 4 by 4 texture with no pixels on each call; Unity hands back one shared white
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture { get { return new Texture2D(4, 4); } }

        internal static Texture2D FromBytes(byte[] data)
        {
            Texture2D t = new Texture2D(2, 2);
            t.LoadImage(data);
            return t;
        }

        public bool LoadImage(byte[] data)
        {
            // Only the width and height are read, from a PNG or JPEG header; no pixels are kept
            // and other formats give false, whereas Unity decodes the image into the texture.
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public void Apply() { }
        /// <summary>
        /// SetPixel is ignored and GetPixel always gives white, so a pixel written cannot be read
        /// back, unlike in Unity.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public Color GetPixel(int x, int y) { return Color.white; }
        /// <summary>
        /// Returns an empty array; Unity returns the texture encoded as PNG bytes.
        /// </summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Bounds assume 100 pixels per unit and sit centred on the origin whatever the pivot;
        /// Unity uses the sprite's own pixels per unit and pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }

        /// <summary>
        /// The pixelsPerUnit argument is ignored, so the bounds stay at 100 pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// No sound is read, so length stays 0 unless set and samples is always 0; Unity gives the
        /// clip's real values and does not let length be set.
        /// </summary>
        public float length { get; set; }
        public int samples { get { return 0; } }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, float> p in source.floats) floats[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        public Texture mainTexture { get; set; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        /// <summary>
        /// Only "_Color" is kept and other colour properties are dropped; Unity stores any named
        /// property.
        /// </summary>
        public void SetColor(string name, Color value) { if (name == "_Color") color = value; }
        /// <summary>
        /// Always reports success without rendering anything.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }
}
