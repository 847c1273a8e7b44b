// Stand-in for the engine's player loop: keeps the live objects, runs the life cycle messages,
// coroutines, Invoke and end-of-frame destruction frame by frame, loads scenes from the scene
// table that the host (stubs/Player or a test) gives, and keeps game time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Game seconds per frame.</summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        // Live behaviours run in the order they were made, as a hash set's order shifts with what
        // was destroyed before (a card's new tween could start first and give way to a stale one).
        static readonly SortedSet<MonoBehaviour> live = new SortedSet<MonoBehaviour>(Comparer<MonoBehaviour>.Create((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID())));
        static readonly ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static string pendingScene;
        static int pendingNetwork;
        static Thread mainThread = Thread.CurrentThread;

        /// <summary>Scene name to the type names of the project's components that the scene holds,
        /// one root object each. Set by the host; it stands in for the scene files.</summary>
        public static Func<string, IEnumerable<string>> SceneTable;

        /// <summary>Called when a scene is built, before its table's objects: the host adds what every
        /// scene file holds (the camera rig).</summary>
        public static Action<string> SceneSetup;

        /// <summary>Where Debug output goes; null drops it. Errors are kept in Errors too.</summary>
        public static Action<LogType, string> LogSink;

        public static readonly List<string> Errors = new List<string>();

        public static bool QuitRequested { get; internal set; }

        internal sealed class Invocation
        {
            public string method;
            public float due;
            public float repeat;
        }

        // ---- reset and threads ----

        /// <summary>Destroys everything and resets time, so that a test starts from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) go.DestroyNow();
            objects.Clear();
            live.Clear();
            toDestroy.Clear();
            while (mainThreadQueue.TryDequeue(out _)) { }
            pendingScene = null;
            Application.loadedLevelName = string.Empty;
            Application.loadedLevel = -1;
            Time.Reset();
            Input.Reset();
            Errors.Clear();
            QuitRequested = false;
            mainThread = Thread.CurrentThread;
        }

        /// <summary>Runs an action on the main thread at the start of the next frame.</summary>
        public static void QueueOnMainThread(Action action) { mainThreadQueue.Enqueue(action); }

        public static bool IsMainThread { get { return Thread.CurrentThread == mainThread; } }

        /// <summary>Network work in flight keeps game time at the wall clock's pace, so a reply never
        /// loses to a timeout because game time ran fast.</summary>
        public static void NetworkStarted() { Interlocked.Increment(ref pendingNetwork); }

        public static void NetworkFinished() { Interlocked.Decrement(ref pendingNetwork); }

        public static bool NetworkPending { get { return Volatile.Read(ref pendingNetwork) > 0 || HttpActivity.InFlight > 0; } }

        // ---- objects ----

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Unregister(GameObject go) { objects.Remove(go); }

        internal static IEnumerable<GameObject> Objects() { return objects.Where(g => !g.destroyed).ToList(); }

        internal static void ScheduleDestroy(Object obj, float delay) { toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        // ---- life cycle ----

        internal static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) Awaken(c);
            foreach (Transform child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelfFlag) ActivateTree(child.gameObject);
            }
        }

        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.enabledCalled) Disable(b);
            }
            foreach (Transform child in go.transform.children.ToList()) DeactivateTree(child.gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (c.destroyed || c.gameObject == null || !c.gameObject.activeInHierarchy) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (!c.awoken)
            {
                c.awoken = true;
                if (mb != null)
                {
                    live.Add(mb);
                    Call(mb, "Awake");
                }
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledFlag && !b.enabledCalled && !c.destroyed && c.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            b.enabledCalled = true;
            if (b is MonoBehaviour) Call((MonoBehaviour)b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            b.enabledCalled = false;
            if (b is MonoBehaviour) Call((MonoBehaviour)b, "OnDisable");
        }

        internal static void Retire(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledCalled) Disable(b);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            if (c.awoken) Call(mb, "OnDestroy");
            mb.coroutines.Clear();
            mb.invocations.Clear();
            live.Remove(mb);
        }

        internal static void AddInvocation(MonoBehaviour mb, string method, float time, float repeat)
        {
            mb.invocations.Add(new Invocation { method = method, due = Time.time + time, repeat = repeat });
            live.Add(mb);
        }

        // ---- reflection calls ----

        static MethodInfo Find(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                }
                methodCache[key] = found;
                return found;
            }
        }

        static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = Find(mb.GetType(), message, 0);
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                if (r is System.Collections.IEnumerator && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.StartCoroutine((System.Collections.IEnumerator)r);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Calls a method by name with no argument or one, as SendMessage, Invoke and
        /// StartCoroutine(string) do. Returns false when the object has no such method.</summary>
        internal static bool InvokeByName(MonoBehaviour mb, string method, object arg)
        {
            MethodInfo m = Find(mb.GetType(), method, arg == null ? 0 : 1) ?? Find(mb.GetType(), method, arg == null ? 1 : 0);
            if (m == null) return false;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
                object r = m.Invoke(mb, args);
                if (r is System.Collections.IEnumerator && mb.gameObject.activeInHierarchy) mb.StartCoroutine((System.Collections.IEnumerator)r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static object CallByName(MonoBehaviour mb, string method, object arg)
        {
            MethodInfo m = Find(mb.GetType(), method, arg == null ? 0 : 1) ?? Find(mb.GetType(), method, 1);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            return m.Invoke(mb, args);
        }

        // ---- the frame ----

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            mainThread = Thread.CurrentThread;
            Time.Advance(FrameTime);
            Input.BeginFrame();

            while (mainThreadQueue.TryDequeue(out Action action))
            {
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            }

            List<MonoBehaviour> behaviours = live.Where(mb => !mb.destroyed && mb.gameObject != null).ToList();

            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.started && mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            Rigidbody2D.Simulate(FrameTime);
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (mb.started && mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message);
                }
            }
            RunInvocations(behaviours);
            TickCoroutines(behaviours, false);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.started && mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "LateUpdate");
            }
            TickCoroutines(behaviours, true);
            DestroyDue();
            if (pendingScene != null) LoadPendingScene();
        }

        static void RunInvocations(List<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.invocations.Count == 0) continue;
                foreach (Invocation inv in mb.invocations.ToList())
                {
                    if (mb.destroyed || Time.time < inv.due || !mb.invocations.Contains(inv)) continue;
                    if (inv.repeat > 0f) inv.due += inv.repeat; else mb.invocations.Remove(inv);
                    // As in the engine, an inactive object's invocations run too.
                    InvokeByName(mb, inv.method, null);
                }
            }
        }

        static void TickCoroutines(List<MonoBehaviour> behaviours, bool endOfFrame)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.coroutines.Count == 0) continue;
                foreach (Coroutine c in mb.coroutines.ToList()) c.Tick(endOfFrame);
            }
        }

        static void DestroyDue()
        {
            if (toDestroy.Count == 0) return;
            List<KeyValuePair<Object, float>> due = toDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (KeyValuePair<Object, float> p in due)
            {
                toDestroy.Remove(p);
                p.Key.DestroyNow();
            }
        }

        /// <summary>How many times faster than the wall clock game time may run in Advance and
        /// RunUntil; a request goes out within that margin, and from then on NetworkPending holds
        /// game time to the wall clock until the reply is in.</summary>
        public static float MaxSpeed = 40f;

        /// <summary>Runs frames for the given game seconds, faster than the wall clock, but no
        /// faster than it while network work is in flight.</summary>
        public static void Advance(float seconds)
        {
            float end = Time.time + seconds;
            RunUntil(() => Time.time >= end, seconds + 1f);
        }

        /// <summary>Runs frames until the condition holds or the game seconds run out; returns
        /// whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            float gameStart = Time.time;
            Stopwatch wall = Stopwatch.StartNew();
            while (Time.time < end && !QuitRequested)
            {
                if (condition()) return true;
                long start = Stopwatch.GetTimestamp();
                Frame();
                if (NetworkPending) SleepRest(start);
                else
                {
                    double ahead = (Time.time - gameStart) / MaxSpeed - wall.Elapsed.TotalSeconds;
                    if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            return condition();
        }

        public static void SleepRest(long start)
        {
            double spent = (Stopwatch.GetTimestamp() - start) / (double)Stopwatch.Frequency;
            double rest = FrameTime - spent;
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }

        // ---- scenes ----

        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Loads a scene at once (the host's first scene); Application.LoadLevel loads at
        /// the end of the frame.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = name;
            LoadPendingScene();
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) go.DestroyNow();
            toDestroy.RemoveAll(p => p.Key.destroyed);
            Application.loadedLevelName = name;
            Application.loadedLevel = Application.LevelIndex(name);
            if (SceneSetup != null) SceneSetup(name);
            List<GameObject> roots = new List<GameObject>();
            IEnumerable<string> typeNames = SceneTable == null ? null : SceneTable(name);
            if (typeNames == null) Debug.LogError("Scene '" + name + "' couldn't be loaded because it is not in the scene table.");
            else
            {
                List<Component> made = new List<Component>();
                foreach (string typeName in typeNames)
                {
                    Type t = FindType(typeName);
                    GameObject prefab = t == null ? Resources.Load(typeName, typeof(GameObject)) as GameObject : null;
                    if (prefab != null)
                    {
                        // A Resources prefab path: the scene holds an instance of that prefab.
                        Object.Instantiate(prefab).name = prefab.name;
                        continue;
                    }
                    if (t == null)
                    {
                        Debug.LogWarning("Scene '" + name + "': no class " + typeName);
                        continue;
                    }
                    GameObject go = new GameObject(t.Name, false);
                    go.activeSelfFlag = false;
                    made.Add(go.AddComponentSilently(t));
                    roots.Add(go);
                }
                foreach (Component c in made) Placeholders.Fill(c, made, 0);
                foreach (GameObject go in roots)
                {
                    objects.Add(go);
                    go.activeSelfFlag = true;
                }
                foreach (GameObject go in roots) ActivateTree(go);
            }
            foreach (MonoBehaviour mb in live.ToList())
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) InvokeByName(mb, "OnLevelWasLoaded", Application.loadedLevel);
            }
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>A project class by full or simple name, from the loaded assemblies.</summary>
        public static Type FindType(string name)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(name, out Type cached)) return cached;
                Type found = null;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic) continue;
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    found = types.FirstOrDefault(t => t.FullName == name)
                        ?? types.Where(t => t.Name == name && typeof(Component).IsAssignableFrom(t)).OrderBy(t => t.Namespace == null ? 0 : 1).FirstOrDefault();
                    if (found != null) break;
                }
                typeCache[name] = found;
                return found;
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in live.ToList())
            {
                if (!mb.destroyed) InvokeByName(mb, "OnApplicationQuit", null);
            }
            QuitRequested = true;
        }
    }
}
