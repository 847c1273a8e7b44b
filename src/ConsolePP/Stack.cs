using System;
using System.Collections.Generic;


namespace ConsolePP
{
    /// <summary>
    /// Represents the stack trace of a log entry.
    /// </summary>
    [Serializable]
    public class Stack
    {
        /// <summary>
        /// Represents a single entry in a Stack Trace.
        /// </summary>
        [Serializable]
        public class Trace
        {
            /// <summary>
            /// The method (or message) of the trace entry.
            /// </summary>
            public string method;

            /// <summary>
            /// The file of the trace entry, or null when unknown.
            /// </summary>
            public string file;

            /// <summary>
            /// The line number in the file of the trace entry.
            /// </summary>
            public int lineNumber;

            /// <summary>
            /// Gets a value indicating whether this file trace can be opened.
            /// </summary>
            /// <value><c>true</c> if it is a file.</value>
            public bool CanOpen { get { return file != null; } }
        }


        /// <summary>
        /// Attempts to parse the given trace in to a more detailed trace list.
        /// Compilation traces are parsed separately from regular traces.
        /// </summary>
        /// <returns>The new list of input traces.</returns>
        /// <param name="trace">The full Unity trace.</param>
        /// <param name="xb">Extra bits from the crash that can be checked for compilation.</param>
        public  static List<Trace> Parse(string trace, LogEntry.ExtraBits xb)
        {
            // The Compile bit selects the "file(line,column): message" parser; all other entries
            // use the per-line parser.
            if ((xb & LogEntry.ExtraBits.Compile) != 0) {
                return  ParseTraceCompile(trace);
            }
            else {

                return  ParseTrace(trace);
            }
        }
    
        /// <summary>
        /// Parses a Unity trace based on the standard debug trace sequence.
        /// </summary>
        /// <returns>The trace.</returns>
        /// <param name="trace">Trace.</param>
        private static List<Trace> ParseTrace(string trace)
        {
            List<Trace> traceParsed = new List<Trace>();

            // Only lines ending in '\n' are parsed. Text after the last newline is dropped, and a
            // trace with no newline yields an empty list.
            int EOL = trace.IndexOf('\n');
            while (EOL != -1)
            {
                //#break the string apart at the delimitter and remove it from the remaining trace
                string single = trace.Substring(0, EOL);
                trace = trace.Substring(trace.IndexOf('\n')+1);
                EOL = trace.IndexOf('\n');

                //# basic trace method / filename / line number
                string file = null;
                // A line without ')' keeps the whole line as method, with file null and line 0, so
                // CanOpen is false.
                int lineNumber = 0;
                string method = single;
                
                //# parse out the method name
                int pos = single.IndexOf(')');
                if (pos != -1)
                {
                    // The method keeps text up to the first ')'. Skipping pos+6 drops ") (at ", so
                    // "Foo.Bar () (at Assets/X.cs:12)" leaves "Assets/X.cs:12)".
                    method = single.Substring(0, pos+1);

                    //# do we have enough data to attempt to parse out a filename and the line
                    if (single.Length >= pos+6)
                    {
                        //# strip away the unneeded calling section
                        single = single.Substring(pos + 6);
                        
                        // The file name runs up to the first ':' in what remains.
                        pos = single.IndexOf(':');
                        if (pos != -1)
                        {
                            file = single.Substring(0, pos);
                            single = single.Substring(pos+1);

                            pos = single.IndexOf(')');
                            if (pos != -1)
                            {
                                // int.Parse throws FormatException when the text before ')' is not
                                // a whole number, and the exception escapes Parse.
                                lineNumber = int.Parse(single.Substring(0, pos));
                            }
                        }
                    }
                }

                //# trace all trace lines into a string
                traceParsed.Add(new Trace(){ file=file, method=method, lineNumber=lineNumber });
            }

            return traceParsed;
        }

        /// <summary>
        /// Parses a compilation trace of the form "file(line,column): message".
        /// </summary>
        /// <returns>The trace compile.</returns>
        /// <param name="trace">Trace.</param>
        private static List<Trace> ParseTraceCompile(string trace)
        {
            //# parse the compilation
            List<Trace> traceParsed = new List<Trace>();
            // With no '(' the whole text is kept as the method, with file null and line 0.
            string method = trace;
            string file = null;
            int lineNumber = 0;

            //# file name up to the opening bracket
            int pos = trace.IndexOf('(');
            if (pos != -1)
            {
                file = trace.Substring(0, pos);
                trace = trace.Substring(pos + 1);

                //# line number up to the comma
                pos = trace.IndexOf(',');
                if (pos != -1)
                {
                    // Worked example: "Assets/A.cs(10,5): warn: text" gives file "Assets/A.cs" and
                    // line 10. The column is skipped.
                    lineNumber = int.Parse(trace.Substring(0, pos));

                    //# message section after the first colon
                    pos = trace.IndexOf(':');
                    if (pos != -1)
                    {
                        // pos+2 skips the colon and one space. For the example above this gives
                        // "warn: text", and method becomes "warn"; the text after it is dropped.
                        trace = trace.Substring(pos + 2);

                        pos = trace.IndexOf(':');
                        if (pos != -1)
                        {
                            method = trace.Substring(0, pos);
                        }
                    }
                }
            }

            //# trace all trace lines into a string
            traceParsed.Add(new Trace(){ file=file, method=method, lineNumber=lineNumber });


            // The compile parser always returns exactly one entry.
            return traceParsed;
        }
    }
}
