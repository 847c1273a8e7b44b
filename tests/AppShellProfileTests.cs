/*
 * Drives the app shell through a PlayerHost with text commands ("type", "click", "call", "show")
 * and checks scene changes, alert texts and what the test server holds. A code typed on First_Run
 * is checked against the backend: a wrong one raises an alert, and a good one opens Reward, where
 * collecting without a user leads back to First_Run. A profile edit is saved, signing out clears
 * the stored token preference, and the edit is still there after logging in again. The dashboard's
 * coin text is compared with the server's coin count, and a catalog tile opens Game_Dashboard.
 * Each test stops the host in a finally block, so a failed assertion does not leave the shell
 * running into the next test.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>A code on First_Run, the profile and signing out, the dashboard's
/// coins and catalog, a reward collected.</summary>
public class AppShellProfileTests
{
    /// <summary>
    /// Returns the text dump of the current scene that "show" produces; tests search it for a
    /// widget name, its bracketed component list and its quoted text.
    /// </summary>
    static string Show(PlayerHost host) { return host.Commands.Execute("show"); }

    [Fact]
    public void CodeTypedOnFirstRunShowsItsRewardAndAWrongOneIsRefused()
    {
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            // An unknown code goes first, so the refusal is seen before a valid code is used.
            host.Commands.Execute("type code NOSUCHCODE");
            host.Commands.Execute("click codeOKButton");
            // The code is checked by the backend, so the alert is waited for with RunUntil's limit
            // of 20 rather than asserted at once.
            Assert.True(Host.RunUntil(() => UIAlertView.Singleton.Visible, 20));
            Assert.Contains("\"extra.code.incorrect\"", Show(host));
            host.Commands.Execute("click UIAlertView(Clone)/_canvas/_primaryButton");
            // The alert is hidden at once after its primary button, with no steps advanced.
            Assert.False(UIAlertView.Singleton.Visible);

            host.Commands.Execute("type code WELCOME");
            host.Commands.Execute("click codeOKButton");
            Assert.True(AppShellHost.Reach("Reward"));
            // Two steps let the new scene fill its texts before the dump is read.
            Host.Advance(2);
            // The 500 coins match what BackendProductTests sees added when WELCOME is redeemed.
            Assert.Contains("Description [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"500 coins\"", Show(host));

            // Collecting needs a user: the alert offers to log in.
            host.Commands.Execute("click CollectButton");
            Assert.Contains("\"Please log in to use this.\"", Show(host));
            host.Commands.Execute("click UIAlertView(Clone)/_canvas/_primaryButton");
            Assert.True(AppShellHost.Reach("First_Run"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void EditedProfileIsSavedAndSigningOutForgetsTheStoredLogin()
    {
        // A fresh name per run, "p" plus the first 8 hex digits of a GUID, keeps this user apart
        // from users other tests left on the server.
        string user = "p" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        AppShellHost.Server.AddUser(user, "secret1", new Dictionary<string, string> { { "data-email-email", user + "@example.com" } });
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.ProfileClick");
            Assert.True(AppShellHost.Reach("Edit_Profile"));
            Host.Advance(2);
            host.Commands.Execute("type displaynameField Annie");
            host.Commands.Execute("type firstnameField Ann");
            // Signing out with no last name stays here, and the save after it goes back.
            host.Commands.Execute("call EditProfile.SignOutClick");
            Host.Advance(2);
            // The scene name still being Edit_Profile is how the held-back sign-out is detected.
            Assert.Equal("Edit_Profile", Application.loadedLevelName);
            host.Commands.Execute("type lastnameField Smith");
            host.Commands.Execute("call EditProfile.DoneClick");
            Assert.True(AppShellHost.Reach("Dashboard"));

            host.Commands.Execute("call Dashboard.ProfileClick");
            Assert.True(AppShellHost.Reach("Edit_Profile"));
            Host.Advance(2);
            // A stored token must exist before signing out, or the empty check after it would
            // prove nothing.
            Assert.NotEmpty(PlayerPrefs.GetString(BulldogAppManager.STORED_PROPRIETARY_TOKEN_KEY));
            host.Commands.Execute("call EditProfile.SignOutClick");
            Assert.True(AppShellHost.Reach("First_Run"));
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);
            // Signing out clears both the in-memory current user and the stored token preference.
            Assert.Empty(PlayerPrefs.GetString(BulldogAppManager.STORED_PROPRIETARY_TOKEN_KEY));

            // Logged in again, the profile shows what the backend kept.
            host.Commands.Execute("call FirstRun.LoginClick");
            // Reach's result is not asserted here; a failed scene change shows up at the Dashboard
            // check after LogIn.
            AppShellHost.Reach("Login");
            AppShellHost.LogIn(host, user);
            Assert.True(AppShellHost.Reach("Dashboard"));
            host.Commands.Execute("call Dashboard.ProfileClick");
            Assert.True(AppShellHost.Reach("Edit_Profile"));
            Host.Advance(2);
            // Annie is read after a fresh login, so it shows the edit reached the backend and was
            // not only kept on screen.
            Assert.Contains("displaynameField [TMP_InputField] \"Annie\"", Show(host));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void RewardUnlockedForTheUserIsOfferedOnTheDashboardAndCollected()
    {
        string user = "u" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        // AddUser returns the user's key, which the message below names as its receiver.
        string key = AppShellHost.Server.AddUser(user, "secret1");
        // The site where the user redeemed a code leaves them a message with it.
        using (System.Net.Http.HttpClient site = new System.Net.Http.HttpClient())
        {
            // The message is posted over HTTP straight to the test server, outside the app, with
            // type unlocked-token and the code WELCOME in its JSON data; .Result blocks until the
            // reply, and EnsureSuccessStatusCode throws on a failing status.
            site.PostAsync("http://" + AppShellHost.Server.Host + "/1.0/multiplayer/message/update", new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>
                { { "receiver-key", key }, { "type", "unlocked-token" }, { "data", "{\"token-code\":\"WELCOME\"}" } })).Result.EnsureSuccessStatusCode();
        }
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            // The waiting message raises an alert some time after the dashboard opens, so it is
            // polled for.
            Assert.True(Host.RunUntil(() => UIAlertView.Singleton.Visible, 20));
            Assert.Contains("\"reward.messages.unlockedoneviasite\"", Show(host));
            host.Commands.Execute("click UIAlertView(Clone)/_canvas/_primaryButton");
            // Accepting the alert opens the same Reward scene that a typed code does.
            Assert.True(AppShellHost.Reach("Reward"));
            Host.Advance(2);
            Assert.Contains("Description [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"500 coins\"", Show(host));
            host.Commands.Execute("click CollectButton");
            Assert.True(AppShellHost.Reach("Dashboard"));
            // Read now, the message is not offered again.
            Host.Advance(3);
            Assert.False(UIAlertView.Singleton.Visible);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void DashboardShowsTheCoinsAndACatalogTileOpensItsGame()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            // Formats the server's coin count the way the indicator shows it, N0 with a space as
            // group separator, so 12500 becomes "12 500".
            string coins = AppShellHost.Server.GetUserValue(user, "coins").ToString("N0", new NumberFormatInfo { NumberGroupSeparator = " " });
            // The indicator may update after the scene opens, so the dump is polled; on failure
            // the last dump is the assertion message.
            Assert.True(Host.RunUntil(() => Show(host).Contains("coinsTxt [CanvasRenderer, TextMeshProUGUI, LocalizedUIText, CoinIndicator] \"" + coins + " coins\""), 20), Show(host));
            // The first favorite's theme key is read before the click so it can be compared with
            // the game that opens.
            string game = GameManager.Singleton.FavoriteCatalog[0].Theme.Key;
            host.Commands.Execute("click catalog/_gridLayoutGroup/CatalogTile(Clone)");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));
            Assert.Equal(game, GameManager.Singleton.CurrentGameKey);
        }
        finally { AppShellHost.Stop(); }
    }
}

