// The backend stand-in as a program of its own, for players in other processes:
// `dotnet run --project stubs/Server -- --data DIR [--port N]`. Its state is kept in
// DIR/backend.json (read at start, written at stop); it serves until `quit` on stdin, Ctrl+C or
// a termination signal, and prints where the players find it.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public sealed partial class BackendServer
{
    static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bulldog");
        int port = 0;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--port") port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }
        Directory.CreateDirectory(data);
        using (BackendServer server = Start(Path.Combine(data, "backend.json"), port))
        using (var stop = new ManualResetEventSlim())
        {
            Action<PosixSignalContext> stopOn = c => { c.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stopOn))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stopOn))
            {
                // The end of input does not stop it, so it can run in the background.
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        if (line.Trim() == "quit") stop.Set();
                }) { IsBackground = true }.Start();
                Console.WriteLine("backend at " + server.BaseUrl + ", SmartFox server at 127.0.0.1:" + server.sfs.Port);
                stop.Wait();
            }
        }
        return 0;
    }
}
