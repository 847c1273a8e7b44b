using UnityEngine;
using Xunit;

/// <summary>Jobs 1-3 and 7: the start, the licence, the status notice, the log-in.</summary>
public class AppShellStartTests
{
    [Fact]
    public void FirstStartShowsTheLicenceAndAcceptingItLeadsToFirstRun()
    {
        PlayerHost host = AppShellHost.Start();
        try
        {
            Assert.True(AppShellHost.Reach("EULA"));
            Host.Advance(3);
            Assert.Contains("End-user licence agreement", host.Commands.Execute("show"));
            host.Commands.Execute("call Eula.ClickIAgree");
            Assert.True(AppShellHost.Reach("First_Run"));
            Assert.Equal("1.0", PlayerPrefs.GetString(BulldogAppManager.STORED_ACCEPTED_EULA_VERSION));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void LogInWithPasswordReachesTheDashboardAndTheNextStartLogsInByToken()
    {
        string user = AppShellHost.NewUser();
        string data = TestHost.NewDataDir();
        PlayerHost host = AppShellHost.Start(data);
        try
        {
            AppShellHost.Reach("EULA");
            host.Commands.Execute("call Eula.ClickIAgree");
            AppShellHost.Reach("First_Run");
            host.Commands.Execute("call FirstRun.LoginClick");
            Assert.True(AppShellHost.Reach("Login"));
            host.Commands.Execute("type username " + user);
            host.Commands.Execute("type password secret1");
            host.Commands.Execute("click loginButton");
            Assert.True(AppShellHost.Reach("Dashboard") || Application.loadedLevelName == "DailyBonus", Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }

        AppShellHost.Start(data);
        try
        {
            Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Dashboard" || Application.loadedLevelName == "DailyBonus", 60), Application.loadedLevelName);
            Assert.Equal(user, BulldogAppManager.Singleton.Service.Services.CurrentUser.Username);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void WrongPasswordShowsTheBackendsErrorAndStaysOnLogin()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.StartAt("Login");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            host.Commands.Execute("type username " + user);
            host.Commands.Execute("type password wrong");
            host.Commands.Execute("click loginButton");
            Host.Advance(5);
            Assert.Equal("Login", Application.loadedLevelName);
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);
            Assert.Contains("_textField", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }
}
