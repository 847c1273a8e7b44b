/*
 * Walks the catalog side of the app: buying and choosing a theme, searching the full catalog,
 * marking a favourite, opening a game's dashboard and its ranking, the achievements and the
 * how-to-play chapters. Each test reaches the dashboard as a new user through AppShellHost, then
 * navigates by command and checks the show output, the backend's coins or PlayerPrefs. The ranking
 * test uses two program runs, the first as the other player, so that two played matches exist
 * before the user opens the ranking.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Themes, the full catalog, a game's dashboard, achievements,
/// ranking, how to play.</summary>
public class AppShellCatalogTests
{
    static PlayerHost AtThemes(string user)
    {
        // Leaves the host on Themes after three game seconds so its cells are built; each caller
        // stops it in its own finally.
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
            // The balance is read just before the click so that the check below measures only the
            // unlock, against the price of 500 shown on the screen.
            host.Commands.Execute("call ThemeGridCell#2.InternalOnClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            Assert.Equal(coins - 500, AppShellHost.Server.GetUserValue(user, "coins"));
            // The chosen theme is kept in PlayerPrefs under the app's theme key and is marked
            // current.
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
            // A balance of 100 is below the 500 the unlock costs; after five seconds both the
            // scene and the balance must be unchanged.
            AppShellHost.Server.SetUserValue(user, "coins", 100);
            host.Commands.Execute("call ThemeGridCell#2.InternalOnClick");
            Host.Advance(5);
            Assert.Equal("Themes", Application.loadedLevelName);
            Assert.Equal(100, AppShellHost.Server.GetUserValue(user, "coins"));
        }
        finally { AppShellHost.Stop(); }
    }

    /// <summary>A quick match of Hearts from its dashboard, played to the score and left.</summary>
    static void PlaysAQuickMatch(PlayerHost host)
    {
        host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
        Assert.True(AppShellHost.Reach("Hearts"));
        GameFlowTests.PlayRound(host);
        host.Commands.Execute("call GameScore.QuitClickHandler");
        // The match must end back on Game_Dashboard, so callers can go on from that screen.
        Assert.True(AppShellHost.Reach("Game_Dashboard"));
    }

    [Fact]
    public void CatalogIsSearchedAFavouriteKeptAndAGameOpensItsDashboardAndTheRankingOfItsPlayers()
    {
        // A buddy-to-be asks the user and plays a quick match of Hearts.
        string user = GameFlowTests.NewUser("Ann"), buddy = GameFlowTests.NewUser("Tom");
        PlayerHost host = AppShellHost.AtDashboard(buddy);
        try
        {
            AppShellSocialTests.SendBuddyRequest(host, user);
            Host.Advance(3);
            // The game is chosen by its key and its dashboard loaded directly, not through the
            // catalog; the favourite check below uses the same key.
            GameManager.Singleton.SetCurrentGameByKey("02d2e075-b124-11e4-960b-123139026e46");
            BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));
            Host.Advance(2);
            PlaysAQuickMatch(host);
        }
        finally { AppShellHost.Stop(); }

        // A second program run as the user, started only after the buddy's run is stopped, so one
        // app is live at a time.
        host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.BuddiesClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(3);
            // The buddy's request is accepted before the ranking is opened.
            host.Commands.Execute("call FriendGridCell.OnAcceptClick");
            Host.Advance(3);
            host.Commands.Execute("call Buddies.BackClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            Host.Advance(2);

            host.Commands.Execute("call Dashboard.CatalogClick");
            Assert.True(AppShellHost.Reach("FullCatalog"));
            Host.Advance(3);
            Assert.Contains("\"Belote\"", host.Commands.Execute("show"));
            // Typing heart and raising the search handler narrows the list, after which Hearts is
            // listed and Belote is not.
            host.Commands.Execute("type searchText heart");
            host.Commands.Execute("call FullCatalog.SearchChanged");
            Host.Advance(2);
            string shown = host.Commands.Execute("show");
            Assert.Contains("\"Hearts\"", shown);
            Assert.DoesNotContain("\"Belote\"", shown);

            host.Commands.Execute("call FullCatalogGameView.OnFavoriteValueChanged true");
            Assert.True(GameManager.Singleton.IsFavoriteGame("02d2e075-b124-11e4-960b-123139026e46"));

            // The value-changed handler with true opens the game's dashboard, which shows its
            // title, its tournament and a free-price label.
            host.Commands.Execute("call FullCatalogGameView.OnValueChanged true");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));
            Host.Advance(3);
            shown = host.Commands.Execute("show");
            Assert.Contains("GameTitle [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Hearts\"", shown);
            Assert.Contains("\"Hearts tournament\"", shown);
            Assert.Contains("\"gamedashboard.price.free\"", shown);

            // The user plays too; the ranking lists both players.
            PlaysAQuickMatch(host);
            host.Commands.Execute("call GameDashboard.RankingClick");
            Assert.True(AppShellHost.Reach("Ranking"));
            Host.Advance(3);
            shown = host.Commands.Execute("show");
            // Each ranking row is one line of the show output containing its cell name, so two
            // such lines mean both the buddy and the user are ranked.
            Assert.Equal(2, shown.Split('\n').Count(l => l.Contains("RankingCell(Clone) [")));
            Assert.Contains("DisplaynameText [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Tom\"", shown);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void AchievementGroupsAreListed()
    {
        PlayerHost host = AppShellHost.AtDashboard(AppShellHost.NewUser());
        try
        {
            host.Commands.Execute("call Dashboard.AchievementsClick");
            Assert.True(AppShellHost.Reach("Achievements"));
            Host.Advance(3);
            string shown = host.Commands.Execute("show");
            // Achievement groups are built as GroupCell clones, and Games and Tournaments are two
            // of the group names expected.
            Assert.Contains("GroupCell(Clone)", shown);
            Assert.Contains("\"Games\"", shown);
            Assert.Contains("\"Tournaments\"", shown);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void HowToPlayShowsTheGamesChaptersAndTheirTexts()
    {
        PlayerHost host = AppShellHost.AtDashboard(AppShellHost.NewUser());
        try
        {
            host.Commands.Execute("call Dashboard.CatalogClick");
            AppShellHost.Reach("FullCatalog");
            Host.Advance(3);
            host.Commands.Execute("type searchText heart");
            host.Commands.Execute("call FullCatalog.SearchChanged");
            Host.Advance(2);
            host.Commands.Execute("call FullCatalogGameView.OnValueChanged true");
            AppShellHost.Reach("Game_Dashboard");
            Host.Advance(3);
            host.Commands.Execute("call GameDashboard.HowtoplayClick");
            Assert.True(AppShellHost.Reach("How_To_Play"));
            // Five game seconds let the chapters and their texts load before they are read.
            Host.Advance(5);
            string shown = host.Commands.Execute("show");
            Assert.Contains("label [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Goal\"", shown);
            Assert.Contains("\"<b>Goal</b>\\nPlay your cards", shown);

            // The video chapters: the first part plays, and with play-all on its end goes on to
            // the next chapter.
            host.Commands.Execute("call HowToPlay.ToggleTextView false");
            host.Commands.Execute("call HowToPlay.ToggleVideoView true");
            Host.Advance(1);
            shown = host.Commands.Execute("show");
            Assert.Contains("label [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"The deal\"", shown);
            Assert.Contains("_videoText [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Each player gets", shown);
            host.Commands.Execute("call HowToPlay.TogglePlayAll true");
            host.Commands.Execute("call HowToPlay.Reload true");
            // One second after the reload the movie texture must be playing; four more seconds let
            // the first part end, after which the chapter text must begin with Drag a card.
            Host.Advance(1);
            Assert.True(Object.FindObjectOfType<MMT.CustomMobileMovieTexture>().IsPlaying);
            Host.Advance(4);
            Assert.Contains("_videoText [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Drag a card", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }
}
