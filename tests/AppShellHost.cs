using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Starts the app from scene Init against one backend stand-in shared by the app-shell
/// tests (the app reads its backend setting once per process). Each start is a fresh program:
/// the app's static state (its singletons) is cleared, as a new process would have it.</summary>
static class AppShellHost
{
    public static readonly BackendServer Server = BackendServer.Start();

    public static PlayerHost Start(string dataDir = null)
    {
        // Set before the reset below first touches the app's classes, which read it once.
        Environment.SetEnvironmentVariable(PlayerHost.BackendSetting, "http://" + Server.Host);
        foreach (Type t in typeof(Init).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            // The lazily made singletons (also those of the generic MonoSingleton base) and the
            // static events.
            for (Type cur = t; cur != null && cur.Assembly == typeof(Init).Assembly; cur = cur.BaseType)
            {
                if (cur != t && !cur.IsConstructedGenericType) continue;
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.DeclaringType == typeof(JalvaNor.Cobra.Core.Util.TimerUtil)) continue;
                    string n = f.Name.ToLowerInvariant();
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || ((n.Contains("singleton") || n.Contains("instance") || n.Contains("initialized") || n.Contains("inited")) && (!f.FieldType.IsValueType || f.FieldType == typeof(bool))))
                        f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
                }
            }
        }
        typeof(Facebook.Unity.FB).GetProperty("IsInitialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        Facebook.Unity.FB.LogOut();
        BulldogAppManager.sessionStoredUsername = BulldogAppManager.sessionStoredPassword = string.Empty;
        SendFeedback.GoToGameDashboard = false;
        Buddies.SceneMode = "buddies";
        // The app uses the backend by its address, as a player started with --backend does.
        PlayerHost host = PlayerHost.Start(dataDir ?? TestHost.NewDataDir(), null, false, Server.BaseUrl);
        TestHost.RenewTimer();
        // The keyboard also makes its object when its class loads (at its first use, so it is kept).
        GameObject keyboard = new GameObject("Keyboard");
        UnityEngine.Object.DontDestroyOnLoad(keyboard);
        typeof(Jalvanor.Thylacine.Commons.View.Keyboard).GetField("_keyboard", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, keyboard);
        Host.LoadScene("Init");
        return host;
    }

    public static void Stop()
    {
        Host.Quit();
        Host.Reset();
        TestHost.RenewTimer();
    }

    /// <summary>Runs frames until the scene is loaded (at most the given game seconds).</summary>
    public static bool Reach(string scene, float seconds = 60f)
    {
        return Host.RunUntil(() => Application.loadedLevelName == scene, seconds);
    }

    /// <summary>Starts with the licence accepted, and logs in when a user is given: the app's own
    /// start, as a person who accepted it before.</summary>
    public static PlayerHost StartAt(string scene, string user = null, string password = "secret1")
    {
        PlayerHost host = Start();
        Reach("EULA");
        host.Commands.Execute("call Eula.ClickIAgree");
        Reach("First_Run");
        if (user != null)
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            Reach("Login");
            LogIn(host, user, password);
        }
        Reach(scene);
        return host;
    }

    /// <summary>Fills the Login screen's form and presses its button, as a person logs in.</summary>
    public static void LogIn(PlayerHost host, string user, string password = "secret1")
    {
        host.Commands.Execute("type username " + user);
        host.Commands.Execute("type password " + password);
        host.Commands.Execute("click loginButton");
    }

    /// <summary>Logs the user in and collects the daily bonus, which leads to the dashboard.</summary>
    public static PlayerHost AtDashboard(string user)
    {
        PlayerHost host = StartAt("DailyBonus", user);
        host.Commands.Execute("call DailyBonus.CollectDailyBonus");
        Reach("Dashboard");
        Host.Advance(3);
        return host;
    }

    /// <summary>A new verified user on the backend.</summary>
    public static string NewUser(string prefix = "u")
    {
        string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        Server.AddUser(name, "secret1");
        return name;
    }
}
