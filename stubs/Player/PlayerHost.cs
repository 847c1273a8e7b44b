// The host's part: plays the role of the Unity player. Starts the backend stand-in on 127.0.0.1,
// points the app's backend setting at it, hands the pushes it sends to the devices' push service,
// gives the engine stand-in the scene table, loads scene Init and runs frames. Used by Program and
// by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

public sealed class PlayerHost : IDisposable
{
    /// <summary>The setting that points the app's backend (protocol and host) at a server.</summary>
    public const string BackendSetting = "BULLDOG_BACKEND";

    public BackendServer Server { get; private set; }
    public Commands Commands { get; private set; }

    /// <summary>Starts a fresh engine with its data kept under dataDir, and the backend stand-in
    /// (or the given one, to share it across a restart).</summary>
    public static PlayerHost Start(string dataDir, BackendServer server = null, bool loadInit = true)
    {
        PlayerHost host = new PlayerHost();
        host.Server = server ?? BackendServer.Start(Path.Combine(dataDir, "backend.json"));
        if (PushedBy.Add(host.Server))
        {
            BackendServer pushing = host.Server;
            pushing.PushSent += (userKey, push) => Push(pushing, userKey, push);
        }
        Environment.SetEnvironmentVariable(BackendSetting, "http://" + host.Server.Host);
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

    static readonly HashSet<BackendServer> PushedBy = new HashSet<BackendServer>();

    /// <summary>The push service between the backend and the devices: a push goes to each Android
    /// device token of its receiver, as the JSON the device's push plug-in hands on.</summary>
    static void Push(BackendServer server, string userKey, IDictionary<string, string> push)
    {
        Dictionary<string, string> fields = push.Where(p => p.Key != "custom-dictionary").ToDictionary(p => p.Key, p => p.Value);
        fields["time"] = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
        string json = JsonSerializer.Serialize(fields, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        if (push.TryGetValue("custom-dictionary", out string custom)) json = json.Substring(0, json.Length - 1) + ",\"custom-dictionary\":" + custom + "}";
        foreach (string token in server.DeviceTokens(userKey))
            if (token.StartsWith("android:", StringComparison.Ordinal)) GoogleCloudMessageService.Deliver(token.Substring(8), "json=" + json);
    }

    public void Dispose()
    {
        Host.Quit();
        Host.Reset();
        if (Server != null) Server.Dispose();
    }
}
