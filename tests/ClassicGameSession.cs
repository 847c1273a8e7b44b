using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.Region;
using UnityEngine;
using Xunit;

/// <summary>A practice game started as a person starts it: from the start through the dashboard
/// and the game's dashboard, then played with the player's commands.</summary>
sealed class ClassicGameSession : IDisposable
{
    public PlayerHost Host { get; private set; }
    public string Scene { get; private set; }

    public ClassicGameSession(string gameKey, string scene)
    {
        Scene = scene;
        // A fresh program each time (the app's singletons cleared), so sessions can follow each other.
        Host = AppShellHost.Start();
        Assert.True(UnityEngine.Host.RunUntil(() => Application.loadedLevelName == "EULA", 60));
        Run("call Eula.ClickIAgree");
        Assert.True(UnityEngine.Host.RunUntil(() => Application.loadedLevelName == "First_Run", 20));
        Run("call FirstRun.ContinueOfflineClick");
        Assert.True(UnityEngine.Host.RunUntil(() => Application.loadedLevelName == "Dashboard", 20));
        // The game picked in the catalog carousel.
        UnityEngine.Host.Advance(2);
        GameManager.Singleton.SetCurrentGameByKey(gameKey);
        BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
        Assert.True(UnityEngine.Host.RunUntil(() => Application.loadedLevelName == "Game_Dashboard", 20));
        UnityEngine.Host.Advance(1);
        Run("call GameDashboard.PlayPracticeClick");
        Assert.True(UnityEngine.Host.RunUntil(() => Application.loadedLevelName == scene, 20));
    }

    public string Run(string command) { return Host.Commands.Execute(command); }

    public BaseGame Game { get { return UnityEngine.Object.FindObjectOfType<BaseGame>(); } }

    /// <summary>A region of the table, once the game has laid it out.</summary>
    public IRegion Region(string id)
    {
        BaseGame game = Game;
        return game == null || game.CGManager == null || game.CGManager.GetRegions() == null ? null : game.CGManager.GetRegions().FirstOrDefault(r => r.GetData().Id == id);
    }

    public List<string> Cards(string regionId)
    {
        IRegion region = Region(regionId);
        return region == null ? new List<string>() : region.GetRegionObjectList().Select(c => c.GetData().Id).ToList();
    }

    /// <summary>The cards of a region that the game lets the person touch.</summary>
    public List<string> EnabledCards(string regionId)
    {
        IRegion region = Region(regionId);
        return region == null ? new List<string>() : region.GetRegionObjectList().Where(c => c.IsEnabled()).Select(c => c.GetData().Id).ToList();
    }

    JalvaNor.Cobra.Game.Manager.CardGameManager tracked;
    string myAction;

    /// <summary>What the game last asked the person to do, while it is their turn.</summary>
    public string MyAction
    {
        get
        {
            BaseGame game = Game;
            if (game != null && game.CGManager != null && game.CGManager != tracked)
            {
                tracked = game.CGManager;
                tracked.OnPlayerActivatedWithAction += (player, action, time) => { myAction = player.IsMe() ? action : null; };
            }
            return MyTurn ? myAction : null;
        }
    }

    /// <summary>Plays the person's card: tries the cards the game leaves enabled, by a drag to the
    /// table, until one leaves the hand; a card refused stays in the hand.</summary>
    public string PlayCard(string hand, string table)
    {
        myAction = null;
        foreach (string card in EnabledCards(hand))
        {
            Drag(card, table);
            if (!Cards(hand).Contains(card)) return card;
        }
        return null;
    }

    public bool MyTurn { get { return Game != null && Game.CGManager != null && Game.CGManager.ActivePlayer != null && Game.CGManager.ActivePlayer.IsMe(); } }

    public string Drag(string card, string region) { return Run("drag " + card + " " + region); }

    /// <summary>Runs game time until the condition holds.</summary>
    public bool WaitFor(Func<bool> condition, float seconds) { return UnityEngine.Host.RunUntil(condition, seconds); }

    /// <summary>What `show` says is seen of each card, by the card's object name.</summary>
    public static Dictionary<string, string> Seen(string shown)
    {
        return Regex.Matches(shown, @"^\s*(\S+) \[[^\]]*CardView[^\]]*\].* \{([^}]*)\}$", RegexOptions.Multiline)
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
    }

    /// <summary>Checks what `show` says the person sees of the hands: the faces of their own cards,
    /// the backs of the others' cards but for the hands the game has laid open.</summary>
    public static void HandsSeen(JalvaNor.Cobra.Game.Manager.CardGameManager game, string shown, Func<CobraPlayer, bool> open = null)
    {
        Dictionary<string, string> seen = Seen(shown);
        Assert.NotEmpty(game.GetRegion(game.Me, "hand").GetRegionObjectList());
        foreach (CobraPlayer player in game.Room.Players)
            foreach (string card in game.GetRegion(player, "hand").GetRegionObjectList().Select(c => c.GetData().Id))
                Assert.Equal(player.IsMe() || open != null && open(player) ? card : "back", seen[card].Split(',')[0]);
    }

    public void HandsSeen(Func<CobraPlayer, bool> open = null) { HandsSeen(Game.CGManager, Run("show"), open); }

    /// <summary>Game_Score as a person reads it: the points of each row, under a title that calls
    /// the round a draw only when every row shows the same points.</summary>
    public static List<string> ScoreRows()
    {
        Assert.True(UnityEngine.Host.RunUntil(() => Commands.Find("teamPref(Clone)") != null, 5), "no scores shown in " + Application.loadedLevelName);
        List<string> rows = UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Where(v => v.name == "teamPref(Clone)")
            .Select(v => v.transform.Find("line1Text").GetComponent<TMPro.TextMeshProUGUI>().text).ToList();
        string title = Commands.Find("titleText").GetComponent<LocalizedUIText>().Key;
        Assert.True((title == "game.scorescreen.title.draw") == (rows.Distinct().Count() == 1), title + ": " + string.Join(" vs ", rows));
        return rows;
    }

    public void Dispose() { AppShellHost.Stop(); }
}
