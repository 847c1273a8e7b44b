// Stand-in for the engine's input, 2D/3D physics queries, camera and the plain-data components
// (colliders, renderers, rigid bodies, animators, audio sources, canvas): a touch given by the
// host goes through Input.touches; the colliders' world bounds answer the overlap tests; the
// camera maps screen to world orthographically.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Queue<Touch[]> queued = new Queue<Touch[]>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Queue<KeyCode> queuedKeys = new Queue<KeyCode>();
        static Touch[] current = new Touch[0];

        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get { return current.ToArray(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// GetKey is true only in the frame a queued key arrives, just as GetKeyDown is, unlike
        /// Unity, where GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// The button argument is ignored, so every button reads the first touch, unlike Unity,
        /// which reports each mouse button on its own.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return current.Length > 0 && current[0].phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return current.Length > 0 && current[0].phase == TouchPhase.Ended; }
        public static bool GetMouseButton(int button) { return current.Length > 0; }

        /// <summary>A tap at a screen point: the touch begins next frame and ends the frame after.</summary>
        public static void Tap(Vector2 position)
        {
            queued.Enqueue(new[] { new Touch { fingerId = 0, position = position, phase = TouchPhase.Began, tapCount = 1 } });
            queued.Enqueue(new[] { new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended, tapCount = 1 } });
        }

        /// <summary>A drag from one screen point to another: the touch begins next frame, moves
        /// there over ten frames, rests there for a second and ends.</summary>
        public static void Drag(Vector2 from, Vector2 to)
        {
            queued.Enqueue(new[] { new Touch { fingerId = 0, position = from, phase = TouchPhase.Began, tapCount = 1 } });
            for (int i = 1; i <= 10; i++) queued.Enqueue(new[] { new Touch { fingerId = 0, position = Vector2.Lerp(from, to, i / 10f), phase = TouchPhase.Moved } });
            for (int i = 0; i < 30; i++) queued.Enqueue(new[] { new Touch { fingerId = 0, position = to, phase = TouchPhase.Stationary } });
            queued.Enqueue(new[] { new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended } });
        }

        /// <summary>A key pressed in the next frame (Escape is the back button).</summary>
        public static void PressKey(KeyCode key) { queuedKeys.Enqueue(key); }

        internal static void BeginFrame()
        {
            keysDown.Clear();
            if (queuedKeys.Count > 0) keysDown.Add(queuedKeys.Dequeue());
            current = queued.Count > 0 ? queued.Dequeue() : new Touch[0];
            if (current.Length > 0) mousePosition = current[0].position;
            MouseMessages();
        }

        static GameObject pressed;

        /// <summary>The first touch also acts as the mouse: a collider under it that is released
        /// where it was pressed gets OnMouseUpAsButton.</summary>
        static void MouseMessages()
        {
            if (current.Length == 0 || Camera.main == null) return;
            if (current[0].phase != TouchPhase.Began && current[0].phase != TouchPhase.Ended) return;
            RaycastHit hit;
            GameObject under = Physics.Raycast(Camera.main.ScreenPointToRay(current[0].position), out hit) ? hit.collider.gameObject : null;
            if (current[0].phase == TouchPhase.Began) pressed = under;
            else
            {
                if (under != null && under == pressed) under.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
                pressed = null;
            }
        }

        internal static void Reset()
        {
            queued.Clear();
            queuedKeys.Clear();
            keysDown.Clear();
            current = new Touch[0];
            pressed = null;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                Bounds b = c.bounds;
                // The ray's direction and maxDistance are ignored: a collider is hit when the ray
                // origin's x and y fall inside its bounds, unlike Unity, which casts along the
                // ray.
                if (ray.origin.x >= b.min.x && ray.origin.x <= b.max.x && ray.origin.y >= b.min.y && ray.origin.y <= b.max.y)
                {
                    hits.Add(new RaycastHit { collider = c, point = new Vector3(ray.origin.x, ray.origin.y, b.min.z) });
                }
            }
            return hits.OrderBy(h => h.point.z).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            RaycastHit[] hits = RaycastAll(ray);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0)
                .OrderBy(c => c.transform.position.z);
        }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, -1); }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return OverlapPointAll(point, layerMask).FirstOrDefault(); }

        public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, -1); }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            return Candidates(layerMask).Where(c => c.OverlapPoint(point)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, -1); }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Candidates(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                float dx = Mathf.Max(b.min.x - point.x, 0f, point.x - b.max.x);
                float dy = Mathf.Max(b.min.y - point.y, 0f, point.y - b.max.y);
                return dx * dx + dy * dy <= radius * radius;
            }).ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;
        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Abs(Vector3.Scale(size, transform.lossyScale))); }
        }
        internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class Collider2D : Behaviour
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(offset), BoxCollider.Abs(Vector3.Scale(size, transform.lossyScale))); }
        }
    }

    /// <summary>A body that moves its object by its velocity each frame; forces change the
    /// velocity over a physics step and the drag (the card prefab's) slows it.</summary>
    public class Rigidbody2D : Component
    {
        static readonly HashSet<Rigidbody2D> moving = new HashSet<Rigidbody2D>();

        public float angularDrag;
        /// <summary>
        /// Drag starts at 10 here, unlike Unity, where a new body has none; there is no gravity or
        /// mass either, so AddForce changes velocity by force times fixedDeltaTime.
        /// </summary>
        public float drag = 10f;
        public Vector2 velocity;
        public bool fixedAngle;
        public bool isKinematic;
        public void AddForce(Vector2 force) { velocity += force * Time.fixedDeltaTime; moving.Add(this); }
        /// <summary>
        /// The position is ignored, so no torque results, unlike Unity.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position) { AddForce(force); }
        public void Sleep() { velocity = Vector2.zero; }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in moving.ToList())
            {
                if (body.destroyed || body.gameObject == null || body.velocity.sqrMagnitude < 1e-8f)
                {
                    moving.Remove(body);
                    continue;
                }
                if (body.isKinematic) continue;
                body.transform.position += (Vector3)(body.velocity * dt);
                body.velocity *= Mathf.Max(0f, 1f - body.drag * dt);
            }
        }
    }

    public class Renderer : Component
    {
        Material material0;

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Bounds bounds { get { return new Bounds(transform.position, BoxCollider.Abs(transform.lossyScale)); } }
        /// <summary>
        /// material and sharedMaterial are one and the same object here, unlike Unity, where
        /// reading material gives the renderer its own copy of the shared one.
        /// </summary>
        public Material material
        {
            get { return material0 ?? (material0 = new Material(Shader.Find("Standard"))); }
            set { material0 = value; }
        }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return new[] { material }; } set { material0 = value.Length > 0 ? value[0] : null; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public string LastState { get; private set; }
        /// <summary>
        /// Parameters are only stored and Play only records the state name; no state machine runs
        /// and no transition follows, unlike Unity's Animator.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool && (bool)v; }
        public void Play(string stateName) { LastState = stateName; }
        public void Play(string stateName, int layer) { LastState = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { LastState = stateName; }
    }

    /// <summary>Plays nothing; a clip counts as playing for its length of game time.</summary>
    public class AudioSource : Behaviour
    {
        float startedAt = -1f;
        bool paused;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        public float panStereo;
        public float pitch = 1f;
        /// <summary>
        /// Nothing in this stub reads playOnAwake, so a source never starts by itself; in Unity a
        /// source with a clip and this flag plays when it wakes.
        /// </summary>
        public bool playOnAwake = true;
        public float spatialBlend;

        public bool isPlaying
        {
            get { return startedAt >= 0f && !paused && clip != null && (loop || Time.time < startedAt + clip.length); }
        }

        public void Play() { startedAt = Time.time; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void Stop() { startedAt = -1f; paused = false; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 1f;
        public bool orthographic = true;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;
        public Color backgroundColor = Color.black;

        public static Camera main
        {
            get
            {
                Camera[] all = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                // Falls back to any enabled camera, and makes a kept one when none exists, unlike
                // Unity, which gives null when no enabled camera is tagged MainCamera.
                Camera found = all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
                if (found != null) return found;
                GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
                Object.DontDestroyOnLoad(go);
                return go.AddComponent<Camera>();
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        // An orthographic camera shows orthographicSize world units above and below its position
        // over the screen's height; screen points count pixels from the lower left.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / (orthographicSize * aspect) * pixelWidth / 2f + pixelWidth / 2f,
                (position.y - c.y) / orthographicSize * pixelHeight / 2f + pixelHeight / 2f, position.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - pixelWidth / 2f) / (pixelWidth / 2f) * orthographicSize * aspect,
                c.y + (position.y - pixelHeight / 2f) / (pixelHeight / 2f) * orthographicSize, c.z + position.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position) { Vector3 s = WorldToScreenPoint(position); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z)); }
        /// <summary>
        /// Rays are always orthographic, running along world z from far behind the camera whatever
        /// the orthographic flag or the camera's rotation; Unity casts perspective rays when
        /// orthographic is false.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { Vector3 w = ScreenToWorldPoint(position); return new Ray(new Vector3(w.x, w.y, transform.position.z - farClipPlane), Vector3.forward); }
    }


    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
        public float planeDistance = 100f;
        public AdditionalCanvasShaderChannels additionalShaderChannels;
        public float scaleFactor = 1f;
        public string sortingLayerName = "Default";
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;
        public float GetAlpha() { return alpha; }
        public void SetAlpha(float a) { alpha = a; }
    }

    public sealed class TouchScreenKeyboard
    {
        public static Rect area { get { return new Rect(0, 0, 0, 0); } }
        /// <summary>
        /// visible stays false even after Open, unlike on a device.
        /// </summary>
        public static bool visible { get { return false; } }
        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }

        static TouchScreenKeyboard shown;

        /// <summary>The keyboard shows until the person presses Done (see Type).</summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            return shown = new TouchScreenKeyboard { text = text, active = true };
        }

        /// <summary>The host's typing: the text on the keyboard that shows, then Done. Returns
        /// whether a keyboard was showing.</summary>
        public static bool Type(string text)
        {
            if (shown == null || !shown.active || shown.done) return false;
            shown.text = text;
            shown.done = true;
            return true;
        }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Java bridge of the Android player. Only java/util/Locale stands in (the device's
    /// locale, from the host's culture, e.g. "en_US"); any other class is not on this platform.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string locale;
        /// <summary>
        /// Any class but java/util/Locale throws here, unlike Android; and a Locale made with this
        /// constructor keeps no locale, so its toString gives null, while only the object from
        /// CallStatic("getDefault") answers with one.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            if (className != "java/util/Locale") throw new PlatformNotSupportedException(className);
        }
        AndroidJavaObject(bool unused)
        {
            string name = System.Globalization.CultureInfo.CurrentCulture.Name;
            locale = name.Contains("-") ? name.Replace('-', '_') : "en_US";
        }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return methodName == "toString" && locale != null ? (T)(object)locale : default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return methodName == "getDefault" ? (T)(object)new AndroidJavaObject(true) : default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
