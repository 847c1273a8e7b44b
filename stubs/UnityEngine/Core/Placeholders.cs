// Stand-in for what the scene and prefab files would hold: the engine's deserialised defaults
// (empty strings, arrays and lists, serializable classes made) and, for a null field that refers
// to a game object or a component, a blank child object of that type named after the field, or
// the scene's own component of that type where the scene holds one.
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
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t == typeof(GameObject))
                {
                    GameObject named = scene == null ? null : scene.Select(s => s.gameObject).FirstOrDefault(g => g.name == f.Name && g != c.gameObject && g.transform.IsChildOf(c.transform));
                    if (named != null) value = named;
                    else if (depth < MaxDepth) value = Blank(c, f.Name, null, scene, depth);
                }
                else if (typeof(Component).IsAssignableFrom(t))
                {
                    // One named after the field under this component's object comes first, then one
                    // of that name elsewhere, then any of that type.
                    Component existing = scene == null ? null : scene.Where(s => t.IsInstanceOfType(s) && s != c && !(s is Transform && s.gameObject.name != f.Name))
                        .OrderBy(s => s.gameObject.name != f.Name ? 2 : s.transform.IsChildOf(c.transform) ? 0 : 1).FirstOrDefault();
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
