// Stand-in for the DebugConsole asset (an in-game log console): its static logging calls, written
// through UnityEngine.Debug.
using System;
using UnityEngine;

public static class DebugConsole
{
    public enum MessageType { NORMAL, WARNING, ERROR, SYSTEM, INPUT, OUTPUT }

    public static void Log(object message) { Debug.Log(message); }

    /// <summary>A line of the given kind; the colour is the console's and is not kept.</summary>
    public static void Log(object message, MessageType messageType, Color color)
    {
        switch (messageType)
        {
            case MessageType.ERROR: Debug.LogError(message); break;
            case MessageType.WARNING: Debug.LogWarning(message); break;
            default: Debug.Log(message); break;
        }
    }

    public static void LogWarning(object message) { Debug.LogWarning(message); }

    public static void LogWarning(object message, object context) { Debug.LogWarning(message, context as UnityEngine.Object); }

    public static void LogError(object message) { Debug.LogError(message); }

    public static void LogError(object message, object context) { Debug.LogError(message, context as UnityEngine.Object); }

    public static void LogException(Exception exception) { Debug.LogException(exception); }

    public static void LogException(Exception exception, object context) { Debug.LogException(exception, context as UnityEngine.Object); }
}
