// Stand-in for the ConsolePP log console asset: LogEntry (one log line with its channel and level)
// and the GeneralUtil helper that the project's vendored ConsolePP files call.
using System;
using UnityEngine;

namespace ConsolePP
{
    public class LogEntry
    {
        public enum Level { Trace, Debug, Info, Warning, Error, Command }

        [Flags]
        public enum ExtraBits { None = 0, Compile = 1 }

        public string channel;
        public Level level;
        public string message;

        public LogEntry(string channel, Level level, string message)
        {
            this.channel = channel;
            this.level = level;
            this.message = message;
        }
    }

    public static class GeneralUtil
    {
        /// <summary>A random opaque colour, e.g. for a new log channel.</summary>
        public static Color RandomColor()
        {
            return new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1f);
        }
    }
}
