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

    /// <summary>The app's timer utility makes its object once, when its class loads; after the
    /// engine is reset, a new program would make a new one.</summary>
    public static void RenewTimer()
    {
        typeof(JalvaNor.Cobra.Core.Util.TimerUtil).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            .SetValue(null, Activator.CreateInstance(typeof(JalvaNor.Cobra.Core.Util.TimerUtil), true));
    }

    /// <summary>The log lines that <paramref name="keep"/> picks while <paramref name="run"/> runs
    /// (the self-checks of the first commit report through the log).</summary>
    public static System.Collections.Generic.List<string> LogLines(Predicate<string> keep, Action run)
    {
        System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
        UnityEngine.Host.LogSink = (type, text) => { if (keep(text)) lines.Add(text); };
        try
        {
            run();
        }
        finally
        {
            UnityEngine.Host.LogSink = null;
        }
        return lines;
    }
}

/// <summary>Card images for tests that lay out a game without the app's theme: each card gets a
/// blank sprite, as the app's loader makes one from the texture it downloads.</summary>
class BlankCardImages : JalvaNor.Cobra.Core.Manager.IResourceLoader
{
    public void GetTk2SpriteFromPath(string path, JalvaNor.Cobra.Core.Manager.CobraResourceManager.ResourceLoadedHandler complete)
    {
        UnityEngine.Texture2D blank = new UnityEngine.Texture2D(2, 3);
        complete(tk2dSprite.CreateFromTexture<tk2dSprite>(blank, tk2dSpriteCollectionSize.Explicit(1, 768), new UnityEngine.Rect(0, 0, 2, 3), UnityEngine.Vector2.zero));
    }
}
