/*
 * End-to-end tests for Hearts that drive the running app the way a person would: they send command
 * strings ("call Type.Method", "drag card region", "show") through the host and check scene names,
 * rendered text and the server's stored coin values. NewUser registers a fresh server account, and
 * AtGameDashboard starts the app as that user and brings it to the Hearts game dashboard, so each
 * test calls them in that order. PlayRound plays one whole round by dragging cards until
 * Game_Score appears. Every test shares the app's singletons and ends with AppShellHost.Stop in a
 * finally block, so the next test starts from a stopped host.
 */
using System.Linq;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.View.Region;
using UnityEngine;
using Xunit;

/// <summary>Practice, quick match, invitations and the score screen, from a log-in,
/// with Hearts.</summary>
public class GameFlowTests
{
    /// <summary>
    /// Catalog key of Hearts: it picks the game on the dashboard and also names the game when a
    /// second client joins a quickplay room.
    /// </summary>
    const string Hearts = "02d2e075-b124-11e4-960b-123139026e46";

    /// <summary>Logged in, the daily bonus collected, Hearts picked in the dashboard's catalog
    /// (the app's own call of the catalog tile's click: the game set, its dashboard loaded).</summary>
    internal static PlayerHost AtGameDashboard(string user)
    {
        // The app starts on the daily-bonus scene as this user; only after the bonus is collected
        // is Dashboard expected.
        PlayerHost host = AppShellHost.StartAt("DailyBonus", user);
        host.Commands.Execute("call DailyBonus.CollectDailyBonus");
        Assert.True(AppShellHost.Reach("Dashboard"));
        Host.Advance(2);
        // Sets the game and loads its dashboard directly, the same two steps the catalog tile's
        // click performs.
        GameManager.Singleton.SetCurrentGameByKey(Hearts);
        BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
        Assert.True(AppShellHost.Reach("Game_Dashboard"));
        Host.Advance(2);
        return host;
    }

    /// <summary>A new verified user with a display name.</summary>
    internal static string NewUser(string displayName)
    {
        // Lower-cased display name plus the first 8 hex digits of a hyphen-free GUID, e.g. "Nora"
        // gives "nora" followed by 8 random hex characters, so repeated runs never reuse an
        // account.
        string name = displayName.ToLowerInvariant() + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        AppShellHost.Server.AddUser(name, "secret1", new System.Collections.Generic.Dictionary<string, string> { { "display-name", displayName } });
        return name;
    }

    /// <summary>
    /// Returns null until a game object exists with a manager and laid-out regions, so RunUntil
    /// conditions can poll it before the table is built.
    /// </summary>
    static IRegion Region(string id)
    {
        BaseGame game = Object.FindObjectOfType<BaseGame>();
        return game == null || game.CGManager == null || game.CGManager.GetRegions() == null ? null : game.CGManager.GetRegions().FirstOrDefault(r => r.GetData().Id == id);
    }

    /// <summary>
    /// Gives an empty array when the region is missing; with enabledOnly set, it keeps only the
    /// cards the game currently lets the person touch, which are the legal plays.
    /// </summary>
    static string[] Cards(string id, bool enabledOnly = false)
    {
        IRegion region = Region(id);
        return region == null ? new string[0] : region.GetRegionObjectList().Where(c => !enabledOnly || c.IsEnabled()).Select(c => c.GetData().Id).ToArray();
    }

    /// <summary>A round of Hearts as the person plays it: three cards passed, then a card the
    /// rules allow on each trick, by dragging them; ends on Game_Score.</summary>
    internal static void PlayRound(PlayerHost host)
    {
        // Passing can start only once all 13 cards are dealt and the passing pile accepts drops.
        Assert.True(Host.RunUntil(() => Cards("player-1").Length == 13 && Region("card-passing-region-player-1").GetData().CanDropCards, 60));
        // Three cards on the passing pile, as Done asks; a card that didn't take is dragged again.
        for (int tries = 0; tries < 6 && Cards("card-passing-region-player-1").Length < 3; tries++)
        {
            // Records the pile size so the wait below ends as soon as this drag lands, or after 5
            // seconds if it did not.
            int onPile = Cards("card-passing-region-player-1").Length;
            host.Commands.Execute("drag " + Cards("player-1")[tries] + " card-passing-region-player-1");
            Host.RunUntil(() => Cards("card-passing-region-player-1").Length > onPile, 5);
        }
        // OnDone is called only with exactly three cards on the pile.
        Assert.Equal(3, Cards("card-passing-region-player-1").Length);
        host.Commands.Execute("call HeartsGame.OnDone");
        // Each pass waits up to 120 seconds for the scene to leave Hearts, or for the person's
        // turn with the table open and a legal card in hand, then drags the first legal card. The
        // loop ends when the scene changes or the wait times out.
        while (Host.RunUntil(() => Application.loadedLevelName != "Hearts" || Region("table").GetData().CanDropCards && Object.FindObjectOfType<BaseGame>().CGManager.ActivePlayer.IsMe() && Cards("player-1", true).Length > 0, 120)
            && Application.loadedLevelName == "Hearts")
            host.Commands.Execute("drag " + Cards("player-1", true)[0] + " table");
        Assert.True(AppShellHost.Reach("Game_Score", 120));
        // One more step of game time so the score views exist before tests read them.
        Host.Advance(1);
    }

    [Fact]
    public void PracticeFromTheGameDashboardPlaysARoundAgainstAIAndShowsTheScoresForFree()
    {
        string user = NewUser("Nora");
        PlayerHost host = AtGameDashboard(user);
        try
        {
            // Practice must not cost coins, so the balance is taken before play and compared
            // afterwards.
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call GameDashboard.PlayPracticeClick");
            Assert.True(AppShellHost.Reach("Hearts"), Application.loadedLevelName + string.Join("\n", Host.Errors));
            // The person's seat is the only human one; the other three are AI players.
            Assert.Equal(3, GameManager.Singleton.CurrentRoom.Players.Count(p => p.IsAI()));
            PlayRound(host);

            string shown = host.Commands.Execute("show");
            // A column and a total for each of the four seats, the person's own name among them.
            Assert.Equal(4, shown.Split('\n').Count(l => l.Contains("total1Text [")));
            // The "show" output lists each UI object with its components in brackets and its text
            // in quotes.
            Assert.Contains("nicknameTextMesh [CanvasRenderer, TextMeshProUGUI] \"Nora\"", shown);
            Assert.Equal(coins, AppShellHost.Server.GetUserValue(user, "coins"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void QuickMatchFillsTheLobbyWithAIPaysAndRecordsTheGameAndLeaves()
    {
        string user = NewUser("Otto");
        PlayerHost host = AtGameDashboard(user);
        try
        {
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
            Assert.True(AppShellHost.Reach("Game_Lobby"));
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("usernameText [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"Otto\""), 5));
            // Nobody else comes: the room closes and AI players take the other seats.
            Assert.True(AppShellHost.Reach("Hearts"));
            Assert.Equal(3, GameManager.Singleton.CurrentRoom.Players.Count(p => p.IsAI()));
            // Hearts' lowest score wins, so the person counts as winning when no player scored
            // fewer points; a tie still counts. For example, starting with 100 coins, a cost of 10
            // and a gain of 30 give 90 after the start and 120 after a win.
            int cost = GameManager.Singleton.CurrentGame.Theme.QuickplayCost, gain = GameManager.Singleton.CurrentGame.Theme.QuickplayGain;
            Assert.True(Host.RunUntil(() => AppShellHost.Server.GetUserValue(user, "coins") == coins - cost, 20));

            PlayRound(host);
            PointManager points = GameManager.Singleton.PointManager;
            bool won = GameManager.Singleton.CurrentRoom.Players.All(p => points.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) <= points.GetPointsLastRound(p));
            Assert.True(Host.RunUntil(() => AppShellHost.Server.GetUserValue(user, "coins") == coins - cost + (won ? gain : 0), 20));

            host.Commands.Execute("call GameScore.QuitClickHandler");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));
            // Quitting the score screen must also disconnect from the multiplayer service.
            Assert.True(Host.RunUntil(() => !BulldogAppManager.Singleton.Service.Services.Multiplayer.IsConnected, 5));
            // The game entry the room's master sent shows in the game's statistics.
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"Games finished: 1\""), 10));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void APlayerWhoLeavesTheQuickMatchLobbyNoLongerShowsInASeat()
    {
        PlayerHost host = AtGameDashboard(NewUser("Kim"));
        try
        {
            // A second client logs in as another user and takes the other side of the matchmaking.
            GameInvitationTests.Friend tom = new GameInvitationTests.Friend("Tom");
            host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
            Assert.True(AppShellHost.Reach("Game_Lobby"));
            // Tom joins the same Hearts quickplay room; his name must appear in Kim's lobby before
            // he leaves.
            tom.Services.Multiplayer.JoinQuickplayRoom(Hearts, 4);
            Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("LocalizedUIText] \"Tom\"")));
            tom.Services.Multiplayer.LeaveQuickplayRoom(tom.Room);
            // The lobby reports the departure with this localization key, and Tom's name must
            // disappear from it.
            Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("\"game.playerdisconnected\"")));
            Assert.DoesNotContain("\"Tom\"", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void QuickMatchWithTooFewCoinsAsksToGoToTheStore()
    {
        string user = NewUser("Pia");
        PlayerHost host = AtGameDashboard(user);
        try
        {
            // One coin short of the quickplay cost, which is enough to trigger the
            // not-enough-coins alert.
            AppShellHost.Server.SetUserValue(user, "coins", GameManager.Singleton.CurrentGame.Theme.QuickplayCost - 1);
            host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"choosegamemode.playonline.notenoughcoins\""), 10));
            // The secondary button dismisses the alert and stays on the game dashboard; the
            // primary button, tried next, opens the store.
            host.Commands.Execute("call UIAlertView.SecondaryButtonPressed");
            Host.Advance(2);
            Assert.Equal("Game_Dashboard", Application.loadedLevelName);
            Assert.DoesNotContain("notenoughcoins", host.Commands.Execute("show"));
            host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"choosegamemode.playonline.notenoughcoins\""), 10));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(AppShellHost.Reach("Store"));
        }
        finally { AppShellHost.Stop(); }
    }

    static int Sum(string shown, string field)
    {
        // Adds up the last space-separated token of every line for the field, with quotes trimmed.
        // For example, a line ending in "13" with its quotes adds 13. int.Parse throws if that
        // token is not a number.
        return shown.Split('\n').Where(l => l.Contains(field + " [")).Sum(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1).Trim('"')));
    }

    [Fact]
    public void ScoreScreenContinuesWithTheTotalsCarriedOnAndOpensTheFeedback()
    {
        string user = NewUser("Rita");
        PlayerHost host = AtGameDashboard(user);
        try
        {
            host.Commands.Execute("call GameDashboard.PlayPracticeClick");
            Assert.True(AppShellHost.Reach("Hearts"));
            PlayRound(host);
            host.Commands.Execute("call GameScore.ContinueClickHandler");
            // The AI players ask to continue too; then the next round is dealt.
            Assert.True(AppShellHost.Reach("Hearts"));
            PlayRound(host);
            string shown = host.Commands.Execute("show");
            // The totals carry the first round's points, so over all seats they must exceed the
            // points of this round alone.
            Assert.True(Sum(shown, "total1Text") > Sum(shown, "line1Text"));

            host.Commands.Execute("call GameScore.SendFeedbackClick");
            Assert.Contains("\"sendfeedback.ingame\"", host.Commands.Execute("show"));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            // The feedback screen opens to return to the game's dashboard once sent.
            Assert.True(AppShellHost.Reach("SendFeedback"));
            // The flag makes the feedback screen return to the game's dashboard once the feedback
            // is sent.
            Assert.True(SendFeedback.GoToGameDashboard);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void PracticeOfEveryCatalogGameOpensItsGameScene()
    {
        PlayerHost host = AtGameDashboard(NewUser("Ivo"));
        try
        {
            // ToList copies the catalog before the loop, so the loop does not iterate the live
            // collection while each game is set as current.
            foreach (BulldogCatalogGame game in GameManager.Singleton.Catalog.ToList())
            {
                GameManager.Singleton.SetCurrentGameByKey(game.Theme.Key);
                BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
                Assert.True(AppShellHost.Reach("Game_Dashboard"));
                Host.Advance(1);
                host.Commands.Execute("call GameDashboard.PlayPracticeClick");
                Assert.True(AppShellHost.Reach(game.GameScene, 20), game.Theme.Name);
                // The classic game of the scene, or the state game's controller that the scene's
                // factory adds.
                MonoBehaviour played = null;
                // The assignment inside the condition keeps the object found. It is either a
                // classic BaseGame or the state-game controller, whichever exists first.
                Assert.True(Host.RunUntil(() => (played = (MonoBehaviour)Object.FindObjectOfType<BaseGame>() ?? Object.FindObjectOfType<JalvaNor.Bulldog.StateGame.BaseController>()) != null, 5), game.Theme.Name);
                // A game with no ScriptType accepts whatever object was found; otherwise the found
                // object must be exactly that type.
                Assert.Equal(game.ScriptType ?? played.GetType(), played.GetType());
                // Back as the game's quit does it (its own abandon entry aside).
                GameManager.Singleton.StopGame();
                GameManager.Singleton.ExitGameScene();
                Assert.True(AppShellHost.Reach("Game_Dashboard"), game.Theme.Name);
            }
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void LeavingTheQuickMatchLobbyStopsMatchingWithoutPaying()
    {
        string user = NewUser("Jan");
        PlayerHost host = AtGameDashboard(user);
        try
        {
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call GameDashboard.PlayQuickplayClick");
            Assert.True(AppShellHost.Reach("Game_Lobby"));
            host.Commands.Execute("call GameLobby.BackClick");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));
            Assert.True(Host.RunUntil(() => !BulldogAppManager.Singleton.Service.Services.Multiplayer.IsConnected, 5));
            // The room would have been closed and filled by now; nothing starts and nothing is paid.
            Host.Advance(GameManager.DELAY_BEFORE_AI_JOINS_EMPTY_SLOTS + GameManager.DELAY_BEFORE_GAME_BEGINS_AFTER_ROOM_FULL + 10);
            Assert.Equal("Game_Dashboard", Application.loadedLevelName);
            Assert.Equal(coins, AppShellHost.Server.GetUserValue(user, "coins"));
        }
        finally { AppShellHost.Stop(); }
    }
}
