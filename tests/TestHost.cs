using System;
using System.IO;

/// <summary>Starts the program the way the player does, with its data in a fresh folder.</summary>
static class TestHost
{
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "bulldog-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static PlayerHost Start() { return PlayerHost.Start(NewDataDir()); }
}
