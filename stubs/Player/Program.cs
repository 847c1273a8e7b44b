// The player: `dotnet run --project stubs/Player [-- --data DIR] [--backend URL]`. Runs frames at
// the wall clock's pace while it waits for a command; reads commands on stdin until quit or end of
// input. With --backend (or the BULLDOG_BACKEND setting) it uses that backend stand-in, started on
// its own, instead of starting one.
// Errors the app logs go to stderr; PLAYER_LOG=1 shows its whole log.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bulldog");
        string backend = Environment.GetEnvironmentVariable(PlayerHost.BackendSetting);
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--backend") backend = args[i + 1];
        }
        bool verbose = Environment.GetEnvironmentVariable("PLAYER_LOG") == "1";
        Host.LogSink = (type, text) =>
        {
            if (verbose || type == LogType.Error || type == LogType.Exception) Console.Error.WriteLine("[" + type.ToString().ToLowerInvariant() + "] " + text);
        };

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };

        using (PlayerHost host = PlayerHost.Start(data, null, true, string.IsNullOrEmpty(backend) ? null : backend.TrimEnd('/')))
        {
            Console.WriteLine("player started, backend at " + host.Backend + ", scene " + Application.loadedLevelName);
            reader.Start();
            while (!Host.QuitRequested)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    string output = host.Commands.Execute(line);
                    if (output.Length > 0) Console.WriteLine(output);
                    continue;
                }
                if (lines.IsCompleted) break;
                long start = Stopwatch.GetTimestamp();
                Host.Frame();
                Host.SleepRest(start);
            }
        }
        return 0;
    }
}
