using UnityEngine;
using Xunit;

/// <summary>The daily bonus, the store, the settings, from a log-in.</summary>
public class AppShellDashboardTests
{
    [Fact]
    public void DailyBonusAfterLogInGivesCoinsAndCollectingItLeadsToTheDashboard()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.StartAt("DailyBonus", user);
        try
        {
            Assert.Equal("DailyBonus", Application.loadedLevelName);
            // The balance must be above zero while DailyBonus is showing, before the collect call.
            Assert.True(AppShellHost.Server.GetUserValue(user, "coins") > 0);
            host.Commands.Execute("call DailyBonus.CollectDailyBonus");
            Assert.True(AppShellHost.Reach("Dashboard"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void StorePurchaseRunsToTheUnpaidAnswerAndAPaidOneAddsTheCoins()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.StoreClick");
            Assert.True(AppShellHost.Reach("Store"));
            Host.Advance(3);
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            Assert.Contains("_iapViewPrefab(Clone)", host.Commands.Execute("show"));

            // Errors are cleared so that the failure asserted below can only come from this click.
            Host.Errors.Clear();
            host.Commands.Execute("click _iapGrid/_iapViewPrefab(Clone)");
            Host.Advance(3);
            // Without payment the purchase runs to a logged failure and the balance stays as it
            // was.
            Assert.Contains(Host.Errors, e => e.Contains("STORE PURCHASE FAILED"));
            Assert.Equal(coins, AppShellHost.Server.GetUserValue(user, "coins"));

            UnityEngine.Purchasing.PurchasingStandIn.PayNextPurchase = true;
            host.Commands.Execute("click _iapGrid/_iapViewPrefab(Clone)");
            Host.Advance(5);
            // One paid purchase of the first offer is expected to add 1000 coins.
            Assert.Equal(coins + 1000, AppShellHost.Server.GetUserValue(user, "coins"));
        }
        finally { UnityEngine.Purchasing.PurchasingStandIn.PayNextPurchase = false; AppShellHost.Stop(); }
    }

    [Fact]
    public void SettingsShowKeyAndVersionAndKeepAVolumeAcrossAStart()
    {
        string user = AppShellHost.NewUser();
        string data = TestHost.NewDataDir();
        // The data directory is kept so that the second start finds what the first one saved.
        PlayerHost host = AppShellHost.Start(data);
        try
        {
            AppShellHost.Reach("EULA");
            host.Commands.Execute("call Eula.ClickIAgree");
            AppShellHost.Reach("First_Run");
            // Continuing offline reaches the dashboard without any log-in.
            host.Commands.Execute("call FirstRun.ContinueOfflineClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            host.Commands.Execute("call Dashboard.SettingsClick");
            Assert.True(AppShellHost.Reach("Settings"));
            Host.Advance(2);
            string shown = host.Commands.Execute("show");
            Assert.Contains("\"" + BulldogAppManager.COBRA_APPLICATION_VERSION + "\"", shown);
            Assert.Contains("\"" + BulldogAppManager.COBRA_INSTALLATION_KEY + "\"", shown);
            host.Commands.Execute("call Settings.AudioInterfaceVolumeChanged 0.25");
        }
        finally { AppShellHost.Stop(); }

        // The second start is not led through the licence screen; it waits for First_Run, and the
        // volume set before must read back as 0.25.
        AppShellHost.Start(data);
        try
        {
            AppShellHost.Reach("First_Run");
            Assert.Equal(0.25f, Jalvanor.Thylacine.Commons.Util.MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.ChannelInterface.Volume);
        }
        finally { AppShellHost.Stop(); }
    }
}
