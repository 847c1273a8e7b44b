using UnityEngine;
using Xunit;

/// <summary>Job 16: themes listed, one unlocked for coins and chosen; the app reloads with it.</summary>
public class AppShellCatalogTests
{
    static PlayerHost AtThemes(string user)
    {
        PlayerHost host = AppShellHost.AtDashboard(user);
        host.Commands.Execute("call Dashboard.ThemesClick");
        AppShellHost.Reach("Themes");
        Host.Advance(3);
        return host;
    }

    [Fact]
    public void ThemeIsUnlockedForItsCostChosenAndTheAppReloadsWithIt()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AtThemes(user);
        try
        {
            Assert.Contains("\"500\"", host.Commands.Execute("show"));
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call ThemeGridCell#2.InternalOnClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            Assert.Equal(coins - 500, AppShellHost.Server.GetUserValue(user, "coins"));
            Assert.Contains("\"current\": true", PlayerPrefs.GetString(BulldogAppManager.STORED_CAMPAIGNTHEME_KEY));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void ThemeIsNotUnlockedWithTooFewCoins()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AtThemes(user);
        try
        {
            AppShellHost.Server.SetUserValue(user, "coins", 100);
            host.Commands.Execute("call ThemeGridCell#2.InternalOnClick");
            Host.Advance(5);
            Assert.Equal("Themes", Application.loadedLevelName);
            Assert.Equal(100, AppShellHost.Server.GetUserValue(user, "coins"));
        }
        finally { AppShellHost.Stop(); }
    }
}
