// Stand-in for the Google Analytics v3 plug-in: the GoogleAnalyticsV3 component (its instance is
// the first one awake, kept across scenes, as in the plug-in) and the hit builders. Hits are kept
// in a list on the component; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    static GoogleAnalyticsV3 instance;

    public string bundleVersion;
    public readonly List<string> Hits = new List<string>();
    public bool SessionRunning { get; private set; }

    public static GoogleAnalyticsV3 getInstance() { return instance; }

    void Awake()
    {
        // The first one awake is the instance, kept across scenes.
        if (instance != null) return;
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void StartSession() { SessionRunning = true; }

    public void StopSession() { SessionRunning = false; }

    public void LogScreen(AppViewHitBuilder builder) { Hits.Add("screenview " + builder.GetScreenName()); }

    public void LogEvent(EventHitBuilder builder)
    {
        Hits.Add("event " + builder.GetEventCategory() + "/" + builder.GetEventAction() + "/" + builder.GetEventLabel() + "/" + builder.GetEventValue());
    }
}

public class AppViewHitBuilder
{
    string screenName = string.Empty;

    public string GetScreenName() { return screenName; }

    public AppViewHitBuilder SetScreenName(string name)
    {
        if (name != null) screenName = name;
        return this;
    }
}

public class EventHitBuilder
{
    string category = string.Empty, action = string.Empty, label = string.Empty;
    long value;

    public string GetEventCategory() { return category; }
    public string GetEventAction() { return action; }
    public string GetEventLabel() { return label; }
    public long GetEventValue() { return value; }

    public EventHitBuilder SetEventCategory(string v) { if (v != null) category = v; return this; }
    public EventHitBuilder SetEventAction(string v) { if (v != null) action = v; return this; }
    public EventHitBuilder SetEventLabel(string v) { if (v != null) label = v; return this; }
    public EventHitBuilder SetEventValue(long v) { value = v; return this; }
}
