using UnityEngine;
using Xunit;

/// <summary>Jobs 1, 2, 3 and 7: the start, the status notice, the licence, the log-in.</summary>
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
            AppShellHost.LogIn(host, user);
            Assert.True(AppShellHost.Reach("Dashboard") || Application.loadedLevelName == "DailyBonus", Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }

        AppShellHost.Start(data);
        try
        {
            Assert.True(Host.RunUntil(() => BulldogAppManager.Singleton.Service.Services.CurrentUser != null, 60));
            Assert.Equal(user, BulldogAppManager.Singleton.Service.Services.CurrentUser.Username);
            Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Dashboard" || Application.loadedLevelName == "DailyBonus", 60), Application.loadedLevelName);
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
            AppShellHost.LogIn(host, user, "wrong");
            Host.Advance(5);
            Assert.Equal("Login", Application.loadedLevelName);
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);
            Assert.Contains("_textField", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void StartUpNoticeIsReadOnPreloaderStatusAndContinues()
    {
        AppShellHost.Server.SetAppInfo("splash_title", "Maintenance tonight");
        AppShellHost.Server.SetAppInfo("splash_text", "The games rest from 22:00 to 23:00.");
        try
        {
            PlayerHost host = AppShellHost.StartAt("Preloader_Status");
            Assert.Equal("Preloader_Status", Application.loadedLevelName);
            Host.Advance(2);
            string shown = host.Commands.Execute("show");
            Assert.Contains("\"Maintenance tonight\"", shown);
            Assert.Contains("\"The games rest from 22:00 to 23:00.\"", shown);
            host.Commands.Execute("call PreloaderStatus.PrimaryButtonAction");
            Assert.True(AppShellHost.Reach("First_Run"));
        }
        finally
        {
            AppShellHost.Stop();
            AppShellHost.Server.SetAppInfo("splash_title", null);
            AppShellHost.Server.SetAppInfo("splash_text", null);
        }
    }

    [Fact]
    public void FacebookLogInReachesTheDashboard()
    {
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            host.Commands.Execute("click facebookButton");
            Assert.True(Host.RunUntil(() => Application.loadedLevelName == "Dashboard" || Application.loadedLevelName == "DailyBonus", 60), Application.loadedLevelName);
            Assert.Equal("facebook", BulldogAppManager.Singleton.Service.Services.CurrentUser.Type);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void KioskProfileStartsOnTheKioskDashboard()
    {
        string user = "k" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        AppShellHost.Server.AddUser(user, "secret1", new System.Collections.Generic.Dictionary<string, string> { { "app-mode", "kiosk" } });
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            AppShellHost.LogIn(host, user);
            Assert.True(AppShellHost.Reach("Kiosk_Dashboard"), Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }
    }
}
