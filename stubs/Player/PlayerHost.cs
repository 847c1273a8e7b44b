// The host's part: plays the role of the Unity player. Starts the backend stand-in on 127.0.0.1
// (or uses one already running), points the app's backend setting and the device's push plug-in
// at it, gives the engine stand-in the scene table, loads scene Init and runs frames. Used by
// Program and by the tests.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public sealed class PlayerHost : IDisposable
{
    /// <summary>The setting that points the app's backend (protocol and host) at a server.</summary>
    public const string BackendSetting = "BULLDOG_BACKEND";

    /// <summary>The backend stand-in this host started or was given; null for one of another process.</summary>
    public BackendServer Server { get; private set; }
    /// <summary>The backend's address (protocol and host).</summary>
    public string Backend { get; private set; }
    public Commands Commands { get; private set; }

    /// <summary>Starts a fresh engine with its data kept under dataDir, and the backend stand-in
    /// (or the given one, to share it across a restart), or uses the backend at the given address.</summary>
    public static PlayerHost Start(string dataDir, BackendServer server = null, bool loadInit = true, string backend = null)
    {
        PlayerHost host = new PlayerHost();
        if (backend == null) host.Server = server ?? BackendServer.Start(Path.Combine(dataDir, "backend.json"));
        host.Backend = backend ?? host.Server.BaseUrl;
        Environment.SetEnvironmentVariable(BackendSetting, host.Backend);
        GoogleCloudMessageService.PushService = host.Backend;
        Host.Reset();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = Path.Combine(dataDir, "persistent");
        Application.temporaryCachePath = Path.Combine(dataDir, "cache");
        Application.Levels = SceneTable.Scenes.Select(s => s.Key).ToList();
        Host.SceneTable = SceneTable.Get;
        Host.SceneSetup = scene => SceneTable.CameraRig();
        // The scene table names the project's classes; their assembly is loaded before a scene needs them.
        System.Reflection.Assembly.Load("Bulldog");
        host.Commands = new Commands();
        if (loadInit) Host.LoadScene("Init");
        return host;
    }

    public void Dispose()
    {
        Host.Quit();
        Host.Reset();
        if (Server != null) Server.Dispose();
    }
}
