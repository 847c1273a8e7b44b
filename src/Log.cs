using System;
using ConsolePP;
using UnityEngine;

/// <summary>
/// Simple utility class over Unity's debug.
/// </summary>
public static class Log
{
    #region Event
    /// <summary>
    /// Delegate declaration
    /// </summary>
    private static Action<LogEntry> onLogAdded;

    /// <summary>
    /// Event to be signaled when a new log happens.
    /// </summary>
    public static event Action<LogEntry> OnLogAdded
    {
        // Explicit add/remove over a private delegate means only Log itself can raise the event.
        add
        {
            onLogAdded += value;
        }
        remove
        {
            onLogAdded -= value;
        }
    }
    #endregion

    /// <summary>
    /// Display a message at the tracing level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Trace(string id, string msg)
    {
        Add(id, LogEntry.Level.Trace, msg);
    }
    
    /// <summary>
    /// Display a message at the debug level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Debug(string id, string msg)
    {
        Add(id, LogEntry.Level.Debug, msg);
    }
    
    /// <summary>
    /// Display a message at the information level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Info(string id, string msg)
    {
        Add(id, LogEntry.Level.Info, msg);
    }

    /// <summary>
    /// Display a message at the warning level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Warning(string id, string msg)
    {
        Add(id, LogEntry.Level.Warning, msg);
    }
    
    /// <summary>
    /// Display a message at the error level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Error(string id, string msg)
    {
        Add(id, LogEntry.Level.Error, msg);
    }

    /// <summary>
    /// Display a message at the commands level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    public static void Command(string id, string msg)
    {
        Add(id, LogEntry.Level.Command, msg);
    }

    /// <summary>
    /// Display a message at the tracing level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Trace(string id, string msg, params object[] pars)
    {
        // A call with just id and msg binds to the non-params overload, so its braces stay
        // literal. Here, string.Format throws FormatException for a placeholder index past the end
        // of pars or an unescaped brace.
        Trace(id, string.Format(msg, pars));
    }
    
    /// <summary>
    /// Display a message at the debug level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Debug(string id, string msg, params object[] pars)
    {
        Debug(id, string.Format(msg, pars));
    }
    
    /// <summary>
    /// Display a message at the information level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Info(string id, string msg, params object[] pars)
    {
        Info(id, string.Format(msg, pars));
    }

    /// <summary>
    /// Display a message at the warning level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Warning(string id, string msg, params object[] pars)
    {
        Warning(id, string.Format(msg, pars));
    }
    
    /// <summary>
    /// Display a message at the error level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Error(string id, string msg, params object[] pars)
    {
        Error(id, string.Format(msg, pars));
    }

    /// <summary>
    /// Display a message at the commands level.
    /// </summary>
    /// <param name="id">The channel to write to.</param>
    /// <param name="msg">The message to display.</param>
    /// <param name="pars">Additional user data.</param>
    public static void Command(string id, string msg, params object[] pars)
    {
        Command(id, string.Format(msg, pars));
    }

    /// <summary>
    /// Add a log entry to the system.
    /// </summary>
    /// <param name="id">The channel to add the log to.</param>
    /// <param name="type">The type of log.</param>
    /// <param name="msg">The message to display.</param>
    public static void Add(string id, LogEntry.Level type, string msg)
    {
        // Listeners run before Unity's console. When nobody listens, no LogEntry is built at all.
        if (onLogAdded != null)
        {
            // An exception from a listener escapes Add, and the Unity console output below is then
            // skipped.
            onLogAdded(new LogEntry(id, type, msg));
        }
        
        //# For Unity debug console.
        if (!Application.isEditor)
        {
            // Unity's debug log receives messages only outside the editor. In the editor, only the
            // OnLogAdded listeners see them.
            switch(type)
            {
            case LogEntry.Level.Error:
                UnityEngine.Debug.LogError(string.Format("{0}: {1}", id, msg));
                break;
            case LogEntry.Level.Warning:
                UnityEngine.Debug.LogWarning(string.Format("{0}: {1}", id, msg));
                break;
            // Trace, Debug, Info and Command all map to Debug.Log. Every form prints "id: msg",
            // e.g. ("net", "up") gives "net: up".
            default:
                UnityEngine.Debug.Log(string.Format("{0}: {1}", id, msg));
                break;
            }
        }
    }
}
