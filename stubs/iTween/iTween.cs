// Stand-in for the iTween animation library (global class iTween): the tweens that the scripts
// start (move, scale, rotate to/by/from, punch scale, value) run over game time as an iTween
// component on the target, driven by the engine's frame loop. A tween waits its "delay", eases over
// its "time" (or a time from "speed"), ends on the exact final value and calls the hash's
// callbacks by name with SendMessage: "onstart", "onupdate" (with the current value for a value
// tween) and "oncomplete" with "oncompleteparams", on the "...target" object or the tweened one.
// As in iTween, keys are case-insensitive, a new running tween of the same kind replaces the one
// already on the object, and Stop/StopByName end tweens without their callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, bounce, easeInBounce, easeOutBounce,
        easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, elastic, easeInElastic,
        easeOutElastic, easeInOutElastic, punch
    }

    public enum LoopType { none, loop, pingPong }

    public string type, method, _name;
    public float time, delay;
    public EaseType easeType = EaseType.easeOutExpo;
    public LoopType loopType = LoopType.none;
    public bool isRunning;
    Hashtable args;
    bool isLocal, reverse, disposed, tweenStarted;
    Space space = Space.Self;
    float launchTime, runningTime, percentage;
    Vector3 startVector, endVector, appliedBy;
    Vector3[] path;
    object fromValue, toValue;

    // ---- the hash ----

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
        return table;
    }

    /// <summary>Keys in lower case, whole and double numbers as floats, as iTween cleans them.</summary>
    static Hashtable Clean(Hashtable args)
    {
        Hashtable clean = new Hashtable(args.Count);
        foreach (DictionaryEntry e in args)
        {
            object v = e.Value;
            if (v is int) v = (float)(int)v;
            else if (v is double) v = (float)(double)v;
            else if (v is long) v = (float)(long)v;
            clean[e.Key.ToString().ToLowerInvariant()] = v;
        }
        return clean;
    }

    // ---- starting tweens ----

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }

    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        Vector3 current = local ? target.transform.localPosition : target.transform.position;
        Vector3 from = VectorArg(args, "position", current, local, t => t.position);
        if (local) target.transform.localPosition = from; else target.transform.position = from;
        args["position"] = current;
        Launch(target, args, "move", "to");
    }

    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Vector3 current = target.transform.localScale;
        target.transform.localScale = VectorArg(args, "scale", current, true, t => t.localScale);
        args["scale"] = current;
        Launch(target, args, "scale", "to");
    }

    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }

    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotate", "by"); }

    public static void RotateFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        Vector3 current = local ? target.transform.localEulerAngles : target.transform.eulerAngles;
        Vector3 from = VectorArg(args, "rotation", current, local, t => t.eulerAngles);
        if (local) target.transform.localEulerAngles = from; else target.transform.eulerAngles = from;
        args["rotation"] = current;
        Launch(target, args, "rotate", "to");
    }

    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
            return;
        }
        Launch(target, args, "value", "to");
    }

    static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null || args == null) return;
        args = Clean(args);
        iTween tween = target.AddComponent<iTween>();
        tween.Init(args, type, method);
    }

    void Init(Hashtable a, string t, string m)
    {
        args = a;
        type = t;
        method = m;
        _name = a.Contains("name") ? (string)a["name"] : null;
        time = a.Contains("time") ? (float)a["time"] : 1f;
        delay = a.Contains("delay") ? (float)a["delay"] : 0f;
        isLocal = a.Contains("islocal") && (bool)a["islocal"];
        if (a.Contains("space")) space = (Space)a["space"];
        if (a.Contains("easetype"))
        {
            object e = a["easetype"];
            easeType = e is EaseType ? (EaseType)e : (EaseType)Enum.Parse(typeof(EaseType), e.ToString(), true);
        }
        if (a.Contains("looptype"))
        {
            object l = a["looptype"];
            loopType = l is LoopType ? (LoopType)l : (LoopType)Enum.Parse(typeof(LoopType), l.ToString(), true);
        }
        launchTime = Time.time;
    }

    // ---- stopping ----

    /// <summary>Stops every tween on the target.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
    }

    /// <summary>Stops the target's tweens whose kind and method ("moveto", "scale", ...) start
    /// with the given type, in any case.</summary>
    public static void Stop(GameObject target, string type)
    {
        if (target == null) return;
        foreach (iTween t in target.GetComponents<iTween>())
        {
            string kind = t.type + t.method;
            // A type longer than the tween's kind and method matches nothing here, whereas
            // iTween's Substring throws for it.
            if (kind.Length >= type.Length && string.Equals(kind.Substring(0, type.Length), type, StringComparison.OrdinalIgnoreCase)) t.Dispose();
        }
    }

    public static void StopByName(GameObject target, string name)
    {
        if (target == null) return;
        foreach (iTween t in target.GetComponents<iTween>())
        {
            if (t._name == name) t.Dispose();
        }
    }

    void Dispose()
    {
        disposed = true;
        isRunning = false;
        Destroy(this);
    }

    // ---- the frame loop ----

    void Update()
    {
        if (disposed) return;
        if (!tweenStarted)
        {
            if (Time.time - launchTime < delay) return;
            TweenStart();
            if (disposed) return;
        }
        if (!isRunning) return;
        if (percentage < 1f && time > 0f) TweenUpdate(); else TweenComplete();
    }

    void TweenStart()
    {
        tweenStarted = true;
        CallBack("onstart");
        if (disposed) return;
        ConflictCheck();
        if (disposed) return;
        GenerateTargets();
        isRunning = true;
    }

    /// <summary>A running tween of the same kind and method on the object gives way to the new
    /// one; a new tween identical to a running one gives way to it instead.</summary>
    void ConflictCheck()
    {
        if (type == "value") return;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other == this || other.disposed || !other.isRunning || other.type != type) continue;
            if (other.method != method) return;
            bool same = other.args.Count == args.Count && args.Keys.Cast<object>().All(k => other.args.Contains(k) && Equals(other.args[k], args[k]));
            if (same) { Dispose(); return; }
            other.Dispose();
        }
    }

    void GenerateTargets()
    {
        Transform t = transform;
        switch (type)
        {
            case "move":
                startVector = isLocal ? t.localPosition : t.position;
                if (method == "by")
                {
                    startVector = Vector3.zero;
                    endVector = VectorArg(args, "amount", Vector3.zero, true, null);
                    appliedBy = Vector3.zero;
                }
                else if (args.Contains("path"))
                {
                    object p = args["path"];
                    Vector3[] points = p is Transform[] ? ((Transform[])p).Select(x => isLocal ? x.localPosition : x.position).ToArray() : (Vector3[])p;
                    path = new[] { startVector }.Concat(points).ToArray();
                    endVector = path[path.Length - 1];
                }
                else endVector = VectorArg(args, "position", startVector, isLocal, x => x.position);
                break;
            case "scale":
                startVector = t.localScale;
                endVector = VectorArg(args, "scale", startVector, true, x => x.localScale);
                break;
            case "rotate":
                if (method == "by")
                {
                    startVector = Vector3.zero;
                    endVector = VectorArg(args, "amount", Vector3.zero, true, null) * 360f;
                    appliedBy = Vector3.zero;
                }
                else
                {
                    startVector = isLocal ? t.localEulerAngles : t.eulerAngles;
                    Vector3 to = VectorArg(args, "rotation", startVector, isLocal, x => x.eulerAngles);
                    endVector = new Vector3(ShortAngle(startVector.x, to.x), ShortAngle(startVector.y, to.y), ShortAngle(startVector.z, to.z));
                }
                break;
            case "punch":
                startVector = t.localScale;
                endVector = VectorArg(args, "amount", Vector3.zero, true, null);
                break;
            case "value":
                fromValue = args["from"];
                toValue = args["to"];
                break;
        }
        if (args.Contains("speed") && type != "value" && type != "punch")
        {
            float distance = path != null ? PathLength(path) : Vector3.Distance(startVector, endVector);
            time = distance / (float)args["speed"];
        }
    }

    void TweenUpdate()
    {
        Apply(Ease(reverse ? 1f - percentage : percentage));
        CallBack("onupdate");
        runningTime += Time.deltaTime;
        percentage = runningTime / time;
    }

    void TweenComplete()
    {
        isRunning = false;
        percentage = 1f;
        ApplyFinal(reverse ? 0f : 1f);
        if (type == "value") CallBack("onupdate");
        if (loopType == LoopType.none) Dispose();
        else
        {
            if (loopType == LoopType.pingPong) reverse = !reverse;
            else if (type == "move" || type == "rotate") { if (method == "by") appliedBy = Vector3.zero; }
            // The next loop starts in the same frame without waiting the delay again, unlike
            // iTween, which waits the delay before each new loop.
            runningTime = 0f;
            percentage = 0f;
            isRunning = true;
        }
        CallBack("oncomplete");
    }

    // ---- applying values ----

    void ApplyFinal(float end)
    {
        if (end == 1f && method != "by" && type != "punch" && type != "value")
        {
            SetVector(endVector);
            return;
        }
        Apply(end);
    }

    void Apply(float e)
    {
        Transform t = transform;
        switch (type)
        {
            case "move":
                if (method == "by")
                {
                    Vector3 now = Vector3.LerpUnclamped(startVector, endVector, e);
                    t.Translate(now - appliedBy, space);
                    appliedBy = now;
                }
                else SetVector(path != null ? PointOnPath(path, e) : Vector3.LerpUnclamped(startVector, endVector, e));
                break;
            case "rotate":
                if (method == "by")
                {
                    Vector3 now = Vector3.LerpUnclamped(startVector, endVector, e);
                    t.Rotate(now - appliedBy, space);
                    appliedBy = now;
                }
                else SetVector(Vector3.LerpUnclamped(startVector, endVector, e));
                break;
            case "scale":
                SetVector(Vector3.LerpUnclamped(startVector, endVector, e));
                break;
            case "punch":
                float p = percentage >= 1f ? 1f : percentage;
                t.localScale = startVector + new Vector3(Punch(endVector.x, p), Punch(endVector.y, p), Punch(endVector.z, p));
                break;
            case "value":
                args["onupdateparams"] = ValueAt(e);
                break;
        }
    }

    void SetVector(Vector3 v)
    {
        Transform t = transform;
        switch (type)
        {
            case "move":
                if (isLocal) t.localPosition = v; else t.position = v;
                break;
            case "rotate":
                if (isLocal) t.localEulerAngles = v; else t.eulerAngles = v;
                break;
            case "scale":
                t.localScale = v;
                break;
        }
    }

    object ValueAt(float e)
    {
        if (e == 1f) return toValue;
        if (e == 0f) return fromValue;
        if (fromValue is float) return (float)fromValue + ((float)toValue - (float)fromValue) * e;
        if (fromValue is Vector2) return Vector2.LerpUnclamped((Vector2)fromValue, (Vector2)toValue, e);
        if (fromValue is Vector3) return Vector3.LerpUnclamped((Vector3)fromValue, (Vector3)toValue, e);
        if (fromValue is Color)
        {
            Color a = (Color)fromValue, b = (Color)toValue;
            return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
        }
        if (fromValue is Rect)
        {
            Rect a = (Rect)fromValue, b = (Rect)toValue;
            return new Rect(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.width + (b.width - a.width) * e, a.height + (b.height - a.height) * e);
        }
        return e < 1f ? fromValue : toValue;
    }

    /// <summary>A vector argument: a Vector3, a Transform (read through its getter) or the x, y
    /// and z keys over the default.</summary>
    static Vector3 VectorArg(Hashtable a, string key, Vector3 fallback, bool local, Func<Transform, Vector3> fromTransform)
    {
        if (a.Contains(key))
        {
            object v = a[key];
            if (v is Transform && fromTransform != null) return fromTransform((Transform)v);
            if (v is Vector2) return (Vector2)v;
            return (Vector3)v;
        }
        Vector3 r = fallback;
        if (a.Contains("x")) r.x = (float)a["x"];
        if (a.Contains("y")) r.y = (float)a["y"];
        if (a.Contains("z")) r.z = (float)a["z"];
        return r;
    }

    static float ShortAngle(float from, float to)
    {
        float d = Mathf.Repeat(to - from + 180f, 360f) - 180f;
        return from + d;
    }

    static float PathLength(Vector3[] points)
    {
        float length = 0f;
        for (int i = 1; i < points.Length; i++) length += Vector3.Distance(points[i - 1], points[i]);
        return length;
    }

    /// <summary>The point at the fraction of the path's length, along its straight pieces.</summary>
    static Vector3 PointOnPath(Vector3[] points, float e)
    {
        float total = PathLength(points);
        if (total <= 0f) return points[points.Length - 1];
        float want = Mathf.Clamp01(e) * total;
        for (int i = 1; i < points.Length; i++)
        {
            float piece = Vector3.Distance(points[i - 1], points[i]);
            if (want <= piece && piece > 0f) return Vector3.Lerp(points[i - 1], points[i], want / piece);
            want -= piece;
        }
        return points[points.Length - 1];
    }

    void CallBack(string kind)
    {
        if (!args.Contains(kind)) return;
        object targetArg = args.Contains(kind + "target") ? args[kind + "target"] : gameObject;
        // A Component given as the callback target is resolved to its game object here; iTween
        // casts the target straight to GameObject, so a component there gives a cast exception.
        GameObject target = targetArg is Component ? ((Component)targetArg).gameObject : targetArg as GameObject;
        if (target == null) return;
        string name = args[kind] as string;
        if (name == null)
        {
            Debug.LogError("iTween Error: Callback method references must be passed as a String!");
            Dispose();
            return;
        }
        target.SendMessage(name, args[kind + "params"], SendMessageOptions.DontRequireReceiver);
    }

    // ---- easing ----

    float Ease(float t)
    {
        switch (easeType)
        {
            case EaseType.linear: return t;
            case EaseType.spring:
                t = Mathf.Clamp01(t);
                return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            case EaseType.punch: return Punch(1f, t);
            case EaseType.bounce: return Out(Bounce, t);
            case EaseType.elastic: return Out(Elastic, t);
        }
        string name = easeType.ToString();
        Func<float, float> curve = Curve(name.Substring(name.StartsWith("easeInOut") ? 9 : name.StartsWith("easeOut") ? 7 : 6));
        // Each in-out form mirrors the ease-in curve, so easeInOutBack overshoots with the same
        // 1.70158 factor as easeInBack, unlike iTween, which scales that factor by 1.525 for its
        // in-out form.
        if (name.StartsWith("easeInOut")) return t < 0.5f ? curve(2f * t) / 2f : 1f - curve(2f - 2f * t) / 2f;
        if (name.StartsWith("easeOut")) return Out(curve, t);
        return curve(t);
    }

    static float Out(Func<float, float> curve, float t) { return 1f - curve(1f - t); }

    /// <summary>The ease-in form of a curve family; the out and in-out forms mirror it.</summary>
    static Func<float, float> Curve(string family)
    {
        switch (family)
        {
            case "Quad": return t => t * t;
            case "Cubic": return t => t * t * t;
            case "Quart": return t => t * t * t * t;
            case "Quint": return t => t * t * t * t * t;
            case "Sine": return t => 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case "Expo": return t => t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case "Circ": return t => 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
            case "Back": return t => t * t * (2.70158f * t - 1.70158f);
            case "Bounce": return Bounce;
            case "Elastic": return Elastic;
            default: return t => t;
        }
    }

    static float Bounce(float t)
    {
        float u = 1f - t;
        float r;
        if (u < 1f / 2.75f) r = 7.5625f * u * u;
        else if (u < 2f / 2.75f) { u -= 1.5f / 2.75f; r = 7.5625f * u * u + 0.75f; }
        else if (u < 2.5f / 2.75f) { u -= 2.25f / 2.75f; r = 7.5625f * u * u + 0.9375f; }
        else { u -= 2.625f / 2.75f; r = 7.5625f * u * u + 0.984375f; }
        return 1f - r;
    }

    static float Elastic(float t)
    {
        if (t <= 0f || t >= 1f) return Mathf.Clamp01(t);
        const float period = 0.3f;
        return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1f - period / 4f) * (2f * Mathf.PI) / period);
    }

    static float Punch(float amplitude, float value)
    {
        if (value <= 0f || value >= 1f) return 0f;
        const float period = 0.3f;
        return amplitude * Mathf.Pow(2f, -10f * value) * Mathf.Sin(value * (2f * Mathf.PI) / period);
    }
}
