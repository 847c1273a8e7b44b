// Stand-in for the engine's UnityEngine.Object: names, instantiation, destruction and the
// "destroyed object equals null" rule that the code relies on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode() { return instanceId; }

        // ---- creation ----

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            if (go != null) return Cloner.Clone(go, null);
            Component c = original as Component;
            if (c != null)
            {
                GameObject clone = Cloner.Clone(c.gameObject, null);
                return clone.GetComponent(c.GetType());
            }
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            Cloner.CopyFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object o = Instantiate(original);
            Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
            // The copy's life cycle has already started in Cloner.Clone before the position and
            // rotation are set here, whereas Unity places the copy first, so its Awake there
            // already sees the given pose.
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            Object o = Instantiate(original);
            Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
            // As above, the copy is activated before it is parented here; Unity parents it first,
            // so Awake there already sees the parent.
            if (t != null) t.SetParent(parent, false);
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        // ---- destruction ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Host.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored and any object, assets included, is marked destroyed;
        /// Unity refuses to destroy an asset unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                // A search for Object returns the active game objects alone, not their components;
                // Unity returns the components too.
                if (type == typeof(GameObject) || type == typeof(Object)) { found.Add(go); continue; }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>Copies game objects the way instantiation does: serialized fields, with references
    /// into the copied hierarchy pointed at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateShell(original, map, true);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            if (parent != null) root.transform.SetParent(parent, false);
            // Life cycle runs once the whole copy exists, as in the engine.
            Host.ActivateTree(root);
            return root;
        }

        static GameObject CreateShell(GameObject original, Dictionary<Object, Object> map, bool isRoot)
        {
            GameObject go = new GameObject(isRoot ? original.name + "(Clone)" : original.name, true);
            go.layer = original.layer;
            go.tag = original.tag;
            go.activeSelfFlag = original.activeSelfFlag;
            map[original] = go;
            Transform ot = original.transform, nt = go.transform;
            nt.CopyLocalFrom(ot);
            map[ot] = nt;
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.AddComponentSilently(c.GetType());
                if (c is Behaviour) ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in ot.children.ToList())
            {
                GameObject childCopy = CreateShell(child.gameObject, map, false);
                childCopy.transform.SetParentRaw(nt);
            }
            return go;
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (Type cur = t; cur != null && cur != typeof(MonoBehaviour) && cur != typeof(Object); cur = cur.BaseType)
            {
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) yield return f;
                }
            }
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object v = f.GetValue(from);
                Object uo = v as Object;
                if (uo != null && map != null && map.TryGetValue(uo, out Object mapped)) v = mapped;
                else if (v is Events.UnityEventBase) v = ((Events.UnityEventBase)v).CloneMapped(o => map != null && map.TryGetValue(o, out Object m) ? m : o);
                else if (v is System.Collections.IList && map != null && !(v is Array && !(((Array)v).GetType().GetElementType().IsSubclassOf(typeof(Object)))))
                {
                    v = MapList((System.Collections.IList)v, map);
                }
                f.SetValue(to, v);
            }
        }

        static object MapList(System.Collections.IList list, Dictionary<Object, Object> map)
        {
            System.Collections.IList copy;
            if (list is Array)
            {
                Array a = Array.CreateInstance(list.GetType().GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++) a.SetValue(Map(list[i], map), i);
                return a;
            }
            copy = (System.Collections.IList)Activator.CreateInstance(list.GetType());
            foreach (object o in list) copy.Add(Map(o, map));
            return copy;
        }

        static object Map(object o, Dictionary<Object, Object> map)
        {
            Object uo = o as Object;
            return uo != null && map.TryGetValue(uo, out Object m) ? m : o;
        }
    }

    /// <summary>Raised when a destroyed object is used.</summary>
    public class MissingReferenceException : Exception
    {
    }
}
