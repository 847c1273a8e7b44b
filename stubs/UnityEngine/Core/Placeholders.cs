// Stand-in for what the scene and prefab files would hold: the engine's deserialised defaults
// (empty strings and arrays, lists (of the components on the children of the object named after
// the list), serializable classes made) and, for a null field that refers
// to a game object or a component, the object named after the field, one of that type of the
// component's own (below its object) or the scene's own (on a root of the scene), never another
// field's object; else a blank child object of that type named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const int MaxDepth = 3;

        public static void Fill(Component c, List<Component> scene, int depth)
        {
            if (!(c is MonoBehaviour) || c.GetType().Assembly == typeof(Placeholders).Assembly) return;
            foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = string.Empty;
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // A list of components holds those on the children of the object named after
                    // the field under this component's object, in their order.
                    System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(t);
                    Transform holder = c.transform.Find(f.Name);
                    Type item = t.GetGenericArguments()[0];
                    for (int i = 0; holder != null && typeof(Component).IsAssignableFrom(item) && i < holder.childCount; i++)
                    {
                        Component ic = holder.GetChild(i).GetComponent(item);
                        if (ic != null) list.Add(ic);
                    }
                    value = list;
                }
                else if (t == typeof(GameObject))
                {
                    GameObject named = scene == null ? null : scene.Select(s => s.gameObject).FirstOrDefault(g => g.name == f.Name && g != c.gameObject && g.transform.IsChildOf(c.transform));
                    if (named != null) value = named;
                    else if (depth < MaxDepth) value = Blank(c, f.Name, null, scene, depth);
                }
                else if (typeof(Component).IsAssignableFrom(t))
                {
                    // One named after the field under this component's object comes first, then one
                    // of that name elsewhere, then one of that name but for case, then one of that
                    // type of this component's own (below its object), then the scene's own (on a
                    // root of the scene). Another field's object (one named after a field above
                    // it), and what it holds, is never handed to this field.
                    Component existing = scene == null ? null : scene.Where(s => t.IsInstanceOfType(s) && s != c && !(s is Transform && s.gameObject.name != f.Name))
                        .Select(s => new { s, rank = Rank(s, c, f.Name) }).Where(x => x.rank >= 0).OrderBy(x => x.rank).Select(x => x.s).FirstOrDefault();
                    if (existing != null) value = existing;
                    else if (depth < MaxDepth && !t.IsAbstract) value = Blank(c, f.Name, t, scene, depth);
                    else if (t == typeof(Transform) || t == typeof(RectTransform)) value = ((GameObject)Blank(c, f.Name, null, scene, depth)).transform;
                }
                else if (!t.IsAbstract && !t.IsInterface && t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                    && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null && depth < MaxDepth)
                {
                    value = Activator.CreateInstance(t);
                }
                if (value != null) f.SetValue(c, value);
            }
        }

        /// <summary>The order in which a scene's component is handed to a field (lowest first), or -1
        /// when it is never handed to it.</summary>
        static int Rank(Component s, Component c, string fieldName)
        {
            if (s.gameObject.name == fieldName) return s.transform.IsChildOf(c.transform) ? 0 : 1;
            if (string.Equals(s.gameObject.name, fieldName, StringComparison.OrdinalIgnoreCase) && !OfAnotherField(s.transform.parent, c.transform)) return 2;
            if (s.gameObject != c.gameObject && s.transform.IsChildOf(c.transform) && !OfAnotherField(s.transform, c.transform)) return 3;
            if (s.transform.parent == null && s.gameObject != c.gameObject) return 4;
            return -1;
        }

        /// <summary>Whether an object, or one above it that does not hold the owner, is another
        /// field's object: named after a field of a component above it.</summary>
        static bool OfAnotherField(Transform candidate, Transform owner)
        {
            for (Transform o = candidate; o != null && !owner.IsChildOf(o); o = o.parent)
            {
                for (Transform above = o.parent; above != null; above = above.parent)
                {
                    if (above.gameObject.components.Any(a => Cloner.SerializedFields(a.GetType()).Any(x => x.Name == o.gameObject.name))) return true;
                }
            }
            return false;
        }

        static object Blank(Component owner, string fieldName, Type type, List<Component> scene, int depth)
        {
            GameObject go = new GameObject(fieldName, !owner.gameObject.IsAsset);
            go.transform.SetParentRaw(owner.transform);
            if (type == null) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            Component c = go.AddComponentSilently(type);
            Fill(c, scene, depth + 1);
            if (go.activeInHierarchy) Host.ActivateTree(go);
            return c;
        }

        /// <summary>Fills a component added from a prefab list.</summary>
        public static void FillPrefab(GameObject template)
        {
            List<Component> comps = template.components.ToList();
            foreach (Component c in comps) Fill(c, comps, 0);
        }
    }
}
