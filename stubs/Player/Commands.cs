// The player's commands, one a line, so that a person or a script can use the app:
// show, click PATH, drag PATH PATH, type PATH TEXT, call TYPE[#N].METHOD [ARG], wait SECONDS, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class Commands
{
    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Execute(string line)
    {
        line = (line ?? string.Empty).Trim();
        if (line.Length == 0) return string.Empty;
        string[] parts = line.Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        try
        {
            switch (parts[0])
            {
                case "show": return Show();
                case "click": return Click(arg);
                case "drag": return Drag(arg);
                case "type": return TypeInto(arg);
                case "call": return Call(arg);
                case "wait": return Wait(arg);
                case "quit": Host.Quit(); return "bye";
                default: return "unknown command: " + parts[0] + " (show, click PATH, drag PATH PATH, type PATH TEXT, call TYPE.METHOD [ARG], wait SECONDS, quit)";
            }
        }
        catch (Exception e)
        {
            return "failed: " + e.GetBaseException().Message;
        }
    }

    // ---- show ----

    public string Show()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("scene ").Append(Application.loadedLevelName).Append('\n');
        foreach (GameObject root in Roots()) Describe(root, 0, sb);
        return sb.ToString().TrimEnd('\n');
    }

    static IEnumerable<GameObject> Roots()
    {
        return Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null);
    }

    static void Describe(GameObject go, int depth, StringBuilder sb)
    {
        if (!go.activeInHierarchy) return;
        sb.Append(new string(' ', depth * 2)).Append(go.name);
        List<string> types = new List<string>();
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Transform) continue;
            types.Add(c.GetType().Name);
        }
        if (types.Count > 0) sb.Append(" [").Append(string.Join(", ", types)).Append(']');
        foreach (Component c in go.GetComponents<Component>())
        {
            string text = Text(c);
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            bool? interactable = Interactable(c);
            if (interactable == false) sb.Append(" (disabled)");
            if (c is Behaviour && !((Behaviour)c).enabled) sb.Append(" (" + c.GetType().Name + " off)");
            string seen = Seen(c);
            if (seen != null) sb.Append(" {").Append(seen).Append('}');
        }
        sb.Append('\n');
        foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, sb);
    }

    static string Text(Component c)
    {
        PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
        if (p == null || p.PropertyType != typeof(string) || c.GetType().Assembly != typeof(Host).Assembly) return null;
        try { return (string)p.GetValue(c); } catch { return null; }
    }

    /// <summary>What a person sees of a card: its face (the card's id) or its back, whether the
    /// game has greyed it out, and the region it lies in.</summary>
    static string Seen(Component c)
    {
        bool faceUp, enabled;
        string id, region;
        if (c is JalvaNor.Cobra.Game.View.RegionObject.CardView)
        {
            JalvaNor.Cobra.Game.View.RegionObject.CardView card = (JalvaNor.Cobra.Game.View.RegionObject.CardView)c;
            if (card.GetData() == null) return null;
            faceUp = card.IsFaceUp();
            enabled = card.IsEnabled();
            id = card.GetData().Id;
            region = card.GetCurrentRegion() == null ? null : card.GetCurrentRegion().GetData().Id;
        }
        else if (c is JalvaNor.Cobra.Game.View.CardView)
        {
            JalvaNor.Cobra.Game.View.CardView card = (JalvaNor.Cobra.Game.View.CardView)c;
            if (card.Model == null) return null;
            faceUp = card.Model.IsFacingUp;
            enabled = card.IsEnabled;
            id = card.Model.Data.Id;
            region = card.Model.Region == null ? null : card.Model.Region.Id;
        }
        else return null;
        return (faceUp ? id : "back") + (enabled ? "" : ", greyed") + (region == null ? "" : ", in " + region);
    }

    static bool? Interactable(Component c)
    {
        PropertyInfo p = c.GetType().GetProperty("interactable", BindingFlags.Instance | BindingFlags.Public);
        if (p == null || p.PropertyType != typeof(bool)) return null;
        return (bool)p.GetValue(c);
    }

    // ---- finding ----

    static string PathOf(GameObject go)
    {
        List<string> names = new List<string>();
        for (Transform t = go.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
        return string.Join("/", names);
    }

    /// <summary>The active object at a path from a root, else the one whose path ends with it.</summary>
    public static GameObject Find(string path)
    {
        path = path.Trim('/');
        List<GameObject> all = Object.FindObjectsOfType<GameObject>().ToList();
        GameObject exact = all.FirstOrDefault(g => PathOf(g) == path);
        if (exact != null) return exact;
        return all.Where(g => PathOf(g).EndsWith("/" + path) || g.name == path).OrderBy(g => PathOf(g).Length).FirstOrDefault();
    }

    // ---- click, type, call, wait ----

    string Click(string path)
    {
        GameObject go = Find(path);
        if (go == null) return "nothing at " + path;
        foreach (Component c in go.GetComponents<Component>())
        {
            MethodInfo click = c.GetType().GetMethod("Press", BindingFlags.Instance | BindingFlags.Public, null, System.Type.EmptyTypes, null)
                ?? c.GetType().GetMethod("SimulateClick", BindingFlags.Instance | BindingFlags.Public, null, System.Type.EmptyTypes, null);
            if (click != null && c.GetType().Assembly == typeof(Host).Assembly)
            {
                bool taken = (bool)click.Invoke(c, null);
                Host.Frame();
                return (taken ? "clicked " : "not clickable (disabled or inactive): ") + PathOf(go);
            }
        }
        // A card, a region or anything else: a touch at its position through the project's input code.
        Vector3 screen = Camera.main.WorldToScreenPoint(SeenPoint(go));
        Input.Tap(new Vector2(screen.x, screen.y));
        Host.Frame();
        Host.Frame();
        return "touched " + PathOf(go) + " at " + screen.x.ToString("0", CultureInfo.InvariantCulture) + "," + screen.y.ToString("0", CultureInfo.InvariantCulture);
    }

    /// <summary>The part of an object that is seen: the first point across it where nothing of its
    /// layer lies over it (the input code looks for a card among the cards, not under a region's
    /// bounds), else its position.</summary>
    static Vector3 SeenPoint(GameObject go)
    {
        Collider2D own = go.GetComponent<Collider2D>();
        for (int i = 1; own != null && i < 20; i++)
        {
            Vector2 p = new Vector2(Mathf.Lerp(own.bounds.min.x, own.bounds.max.x, i / 20f), own.bounds.center.y);
            if (Physics2D.OverlapPoint(p, 1 << go.layer) == own) return p;
        }
        return go.transform.position;
    }

    /// <summary>A card dragged by a touch from where it shows, so that it lands on another object's
    /// position (a region).</summary>
    string Drag(string arg)
    {
        string[] parts = arg.Split(new[] { ' ' }, 2);
        GameObject from = Find(parts[0]), to = parts.Length > 1 ? Find(parts[1]) : null;
        if (from == null || to == null) return "nothing at " + (from == null ? parts[0] : parts.Length > 1 ? parts[1] : "(no target)");
        Vector3 seen = SeenPoint(from), grip = seen - from.transform.position;
        Vector3 a = Camera.main.WorldToScreenPoint(seen), b = Camera.main.WorldToScreenPoint(to.transform.position + new Vector3(grip.x, grip.y, 0f));
        Input.Drag(new Vector2(a.x, a.y), new Vector2(b.x, b.y));
        for (int i = 0; i < 44; i++) Host.Frame();
        return "dragged " + PathOf(from) + " to " + PathOf(to);
    }

    string TypeInto(string arg)
    {
        string[] parts = arg.Split(new[] { ' ' }, 2);
        GameObject go = Find(parts[0]);
        if (go == null) return "nothing at " + parts[0];
        string text = parts.Length > 1 ? parts[1] : string.Empty;
        foreach (Component c in go.GetComponents<Component>())
        {
            MethodInfo type = c.GetType().GetMethod("Type", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(string) }, null);
            if (type != null && c.GetType().Assembly == typeof(Host).Assembly)
            {
                bool taken = (bool)type.Invoke(c, new object[] { text });
                Host.Frame();
                return (taken ? "typed into " : "not editable: ") + PathOf(go);
            }
        }
        // A field that a tap opens the touch keyboard for: tap it, type, press Done.
        if (Click(parts[0]).StartsWith("clicked") && TouchScreenKeyboard.Type(text))
        {
            Host.Frame();
            return "typed on the keyboard into " + PathOf(go);
        }
        return "no input field at " + PathOf(go);
    }

    string Call(string arg)
    {
        string[] parts = arg.Split(new[] { ' ' }, 2);
        int dot = parts[0].LastIndexOf('.');
        if (dot <= 0) return "call TYPE.METHOD [ARG]";
        string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
        string value = parts.Length > 1 ? parts[1] : null;
        // TYPE#N: the Nth active component of that type (a grid's Nth cell), else the first.
        int hash = typeName.IndexOf('#'), nth = 1;
        if (hash > 0 && int.TryParse(typeName.Substring(hash + 1), out nth)) typeName = typeName.Substring(0, hash);
        foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
        {
            System.Type t = mb.GetType();
            if (t.Name != typeName && t.FullName != typeName) continue;
            if (--nth > 0) continue;
            // As a message sent by name, a private handler of a base class is reached too.
            foreach (MethodInfo m in Hierarchy(t).SelectMany(b => b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(m => m.Name == methodName))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != (value == null ? 0 : 1)) continue;
                // A handler that takes the pressed button (a component) gets the one at the path ARG.
                object[] args = ps.Length == 0 ? null : new[] { typeof(Component).IsAssignableFrom(ps[0].ParameterType) ? (Find(value) == null ? null : Find(value).GetComponent(ps[0].ParameterType)) : Convert(value, ps[0].ParameterType) };
                object result = m.Invoke(mb, args);
                if (result is System.Collections.IEnumerator) mb.StartCoroutine((System.Collections.IEnumerator)result);
                Host.Frame();
                return "called " + t.Name + "." + methodName + (result != null && !(result is System.Collections.IEnumerator) ? " = " + result : "");
            }
        }
        return "no active " + typeName + " with " + methodName;
    }

    static IEnumerable<System.Type> Hierarchy(System.Type t)
    {
        for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType) yield return t;
    }

    static object Convert(string value, System.Type type)
    {
        if (type == typeof(string)) return value;
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (type == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        // An object's component, as a button that sends its click by name passes itself.
        if (typeof(Component).IsAssignableFrom(type)) { GameObject go = Find(value); return go == null ? null : go.GetComponent(type); }
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    string Wait(string arg)
    {
        float seconds;
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) seconds = 1f;
        Host.Advance(seconds);
        return "waited " + seconds.ToString(CultureInfo.InvariantCulture) + " s, scene " + Application.loadedLevelName;
    }
}
