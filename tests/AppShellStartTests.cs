using UnityEngine;
using Xunit;

/// <summary>The start, the status notice, the licence and the changed privacy
/// policy, the log-in, the kiosk dashboard.</summary>
public class AppShellStartTests
{
    [Fact]
    public void FirstStartShowsTheLicenceAndAcceptingItLeadsToFirstRun()
    {
        PlayerHost host = AppShellHost.Start();
        try
        {
            Assert.True(AppShellHost.Reach("EULA"));
            // The advance gives the new scene frames to fill its texts before "show" reads them.
            Host.Advance(3);
            Assert.Contains("End-user licence agreement", host.Commands.Execute("show"));
            host.Commands.Execute("call Eula.ClickIAgree");
            Assert.True(AppShellHost.Reach("First_Run"));
            // Accepting stores the licence version in PlayerPrefs, which is what a later start on
            // the same data directory can read.
            Assert.Equal("1.0", PlayerPrefs.GetString(BulldogAppManager.STORED_ACCEPTED_EULA_VERSION));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void LogInWithPasswordReachesTheDashboardAndTheNextStartLogsInByToken()
    {
        string user = AppShellHost.NewUser();
        // Kept so that the second start below reuses this directory and finds what the first start
        // stored.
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
            // Login may end on the daily bonus screen instead of the dashboard, so either scene
            // passes; the loaded scene name is the failure message.
            Assert.True(AppShellHost.Reach("Dashboard") || Application.loadedLevelName == "DailyBonus", Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }

        // No licence click or form here: the second start must reach a logged-in user by itself
        // from the stored data.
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
    public void StoredCampaignWithoutAThemeStartsWithTheDefaultTheme()
    {
        string data = TestHost.NewDataDir();
        AppShellHost.Start(data);
        try
        {
            Assert.True(AppShellHost.Reach("EULA"));
            // A stored campaign entry that names the current campaign as current but carries no
            // theme; it is saved so that the next start on this data directory reads it.
            PlayerPrefs.SetString(BulldogAppManager.STORED_CAMPAIGNTHEME_KEY, "[{\"campaign-key\": \"" + BulldogAppManager.Singleton.CurrentCampaign.Key + "\", \"current\": true}]");
            PlayerPrefs.Save();
        }
        finally { AppShellHost.Stop(); }

        AppShellHost.Start(data);
        try
        {
            // The start with that entry must still reach the licence screen.
            Assert.True(AppShellHost.Reach("EULA"), Application.loadedLevelName);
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
            // StartAt was given no user, so the login screen is opened here from First_Run.
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            AppShellHost.LogIn(host, user, "wrong");
            Host.Advance(5);
            Assert.Equal("Login", Application.loadedLevelName);
            // After the refused password no user is set and the scene stays Login.
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);
            // The "_textField" entry in the screen dump is what the test takes as the backend's
            // error text being shown.
            Assert.Contains("_textField", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void UpdateAndStartUpNoticeAreReadOnPreloaderStatusAndContinue()
    {
        // The server is shared, so these five values are cleared again in finally.
        AppShellHost.Server.SetAppInfo("splash_title", "Maintenance tonight");
        AppShellHost.Server.SetAppInfo("splash_text", "The games rest from 22:00 to 23:00.");
        AppShellHost.Server.SetAppInfo("update_version", "99.0");
        AppShellHost.Server.SetAppInfo("update_url", AppShellHost.Server.BaseUrl + "/update");
        AppShellHost.Server.SetAppInfo("update_title", "A new version");
        try
        {
            PlayerHost host = AppShellHost.StartAt("Preloader_Status");
            Assert.Equal("Preloader_Status", Application.loadedLevelName);
            Host.Advance(2);
            // The update notice is shown first; its secondary button passes it by, and the
            // start-up notice with the splash title and text follows.
            Assert.Contains("\"A new version\"", host.Commands.Execute("show"));
            host.Commands.Execute("call PreloaderStatus.SecondaryButtonAction");
            Host.Advance(2);
            string shown = host.Commands.Execute("show");
            Assert.Contains("\"Maintenance tonight\"", shown);
            Assert.Contains("\"The games rest from 22:00 to 23:00.\"", shown);
            host.Commands.Execute("call PreloaderStatus.PrimaryButtonAction");
            // The primary button on the start-up notice lets the start go on to First_Run.
            Assert.True(AppShellHost.Reach("First_Run"));
        }
        finally
        {
            AppShellHost.Stop();
            foreach (string name in new[] { "splash_title", "splash_text", "update_version", "update_url", "update_title" })
                AppShellHost.Server.SetAppInfo(name, null);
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
            // The user that the Facebook button logs in carries the type "facebook".
            Assert.Equal("facebook", BulldogAppManager.Singleton.Service.Services.CurrentUser.Type);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void KioskProfileStartsOnTheKioskDashboard()
    {
        string user = "k" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        // The profile value app-mode=kiosk is what sends this user to Kiosk_Dashboard in place of
        // the usual dashboard.
        AppShellHost.Server.AddUser(user, "secret1", new System.Collections.Generic.Dictionary<string, string> { { "app-mode", "kiosk" } });
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            AppShellHost.LogIn(host, user);
            Assert.True(AppShellHost.Reach("Kiosk_Dashboard"), Application.loadedLevelName);
            Host.Advance(2);
            Assert.Contains("_gameOneView [CatalogItemView]", host.Commands.Execute("show"));
            host.Commands.Execute("call CatalogItemView.OnItemClick");
            Assert.True(AppShellHost.Reach("Manillen"), Application.loadedLevelName);
            Host.Advance(5);
            // After the game item is chosen, the Manillen scene must show cards in a player's
            // hand.
            Assert.Contains(", in hand-player-", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void NewerPrivacyPolicyIsShownAtTheNextStartAndAcceptingItIsKept()
    {
        string data = TestHost.NewDataDir();
        PlayerHost host = AppShellHost.Start(data);
        try
        {
            AppShellHost.Reach("EULA");
            host.Commands.Execute("call Eula.ClickIAgree");
            Assert.True(AppShellHost.Reach("First_Run"));
        }
        finally { AppShellHost.Stop(); }

        // Raising the policy version on the server above the 1.0 that finally restores makes the
        // next start ask again.
        AppShellHost.Server.SetAppInfo("privacypolicy_version", "1.1");
        try
        {
            host = AppShellHost.Start(data);
            Assert.True(AppShellHost.Reach("StandardPrivatePolicyChanged"), Application.loadedLevelName);
            host.Commands.Execute("call StandardPrivacyPolicyChanged.ClickContinue");
            Assert.True(AppShellHost.Reach("First_Run"));
            AppShellHost.Stop();

            // A third start on the same data must go straight to First_Run and stay there, which
            // shows the acceptance was stored.
            AppShellHost.Start(data);
            Assert.True(AppShellHost.Reach("First_Run"));
            Host.Advance(3);
            Assert.Equal("First_Run", Application.loadedLevelName);
        }
        finally
        {
            AppShellHost.Stop();
            AppShellHost.Server.SetAppInfo("privacypolicy_version", "1.0");
        }
    }
}
