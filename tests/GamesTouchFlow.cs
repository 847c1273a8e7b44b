using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game;
using JalvaNor.Bulldog.Game.Presidenten;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>Michigan, Manillen, Kleurenwiezen, Piekezot, Presidenten and Rage played as a person plays them: practice vs AI from the game's dashboard,
/// cards by a touch, the game's screens by call, until Game_Score.</summary>
public class GamesTouchFlow
{
    static PlayerHost app;
    ITestOutputHelper o;
    public GamesTouchFlow(ITestOutputHelper o) { this.o = o; }

    static string Run(string command) { return app.Commands.Execute(command); }
    static bool WaitFor(Func<bool> condition, float seconds) { return UnityEngine.Host.RunUntil(condition, seconds); }
    static BaseGame Game { get { return UnityEngine.Object.FindObjectOfType<BaseGame>(); } }

    /// <summary>The app started once (EULA, offline) and the game picked and started for practice.</summary>
    static void StartPractice(string gameKey, string scene)
    {
        if (app == null)
        {
            // A fresh program (the app's singletons cleared), as the other sessions start it.
            app = AppShellHost.Start();
            Assert.True(WaitFor(() => Application.loadedLevelName == "EULA", 60));
            Run("call Eula.ClickIAgree");
            Assert.True(WaitFor(() => Application.loadedLevelName == "First_Run", 20));
            Run("call FirstRun.ContinueOfflineClick");
        }
        else
        {
            BulldogAppManager.Singleton.LoadScene("Dashboard");
        }
        Assert.True(WaitFor(() => Application.loadedLevelName == "Dashboard", 20));
        UnityEngine.Host.Advance(2);
        GameManager.Singleton.SetCurrentGameByKey(gameKey);
        BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
        Assert.True(WaitFor(() => Application.loadedLevelName == "Game_Dashboard", 20));
        UnityEngine.Host.Advance(1);
        Run("call GameDashboard.PlayPracticeClick");
        Assert.True(WaitFor(() => Application.loadedLevelName == scene, 20));
    }

    static IRegion MyHand(string name)
    {
        BaseGame g = Game;
        return g == null || g.CGManager == null || g.CGManager.Me == null ? null : g.CGManager.GetRegion(g.CGManager.Me, name);
    }

    static bool MyTurn { get { BaseGame g = Game; return g != null && g.CGManager != null && g.CGManager.ActivePlayer != null && g.CGManager.ActivePlayer.IsMe(); } }

    static List<string> Ids(IRegion r) { return r == null ? new List<string>() : r.GetRegionObjectList().Select(c => c.GetData().Id).ToList(); }

    /// <summary>A region the person may drop a card on now (not the hand itself).</summary>
    static IRegion Target(string hand)
    {
        BaseGame g = Game;
        if (g == null || g.CGManager == null || g.CGManager.GetRegions() == null) return null;
        IRegion mine = MyHand(hand);
        return g.CGManager.GetRegions().FirstOrDefault(r => r != mine && r.GetData().CanDropCards);
    }

    static int Value(string id) { return Game.CGManager.GetRegions().SelectMany(r => r.GetRegionObjectList()).First(c => c.GetData().Id == id).GetData().Value; }

    static List<string> Enabled(IRegion r) { return r == null ? new List<string>() : r.GetRegionObjectList().Where(c => c.IsEnabled()).Select(c => c.GetData().Id).ToList(); }

    /// <summary>A card dragged by a touch on a part of it that no other card covers to the middle
    /// of a region.</summary>
    static string lastDrag;
    static void Drag(string card, IRegion region)
    {
        Transform t = ((Component)Game.CGManager.GetRegions().SelectMany(r => r.GetRegionObjectList()).First(c => c.GetData().Id == card)).transform;
        Vector3 from = t.position;
        foreach (Vector3 d in new[] { new Vector3(-0.1f, 0, 0), Vector3.zero, new Vector3(0, 0.1f, 0), new Vector3(0, -0.1f, 0), new Vector3(0.1f, 0, 0) })
        {
            Collider2D hit = Physics2D.OverlapPoint(t.position + d * t.lossyScale.x / 0.3f, LayerMask.GetMask("Card"));
            if (hit != null && hit.transform == t) { from = t.position + d * t.lossyScale.x / 0.3f; break; }
        }
        Collider2D h = Physics2D.OverlapPoint(from, LayerMask.GetMask("Card"));
        lastDrag = "touch on " + (h == null ? "-" : h.name) + " at " + from + " of " + t.position + " scale " + t.lossyScale;
        Vector3 a = Camera.main.WorldToScreenPoint(from), b = Camera.main.WorldToScreenPoint(((Component)region).transform.position);
        Input.Drag(new Vector2(a.x, a.y), new Vector2(b.x, b.y));
        for (int i = 0; i < 44; i++) UnityEngine.Host.Frame();
    }

    /// <summary>Game_Score shows the round's scores (a row of points).</summary>
    static void ScoreShown()
    {
        Assert.Equal("Game_Score", Application.loadedLevelName);
        Assert.NotNull(Commands.Find("teamPref(Clone)"));
    }

    static bool TrickReady() { return MyTurn && Enabled(MyHand("hand")).Count > 0 && Target("hand") != null; }

    /// <summary>A trick turn: a card the rules refuse is dragged and stays, then a card they allow
    /// leaves the hand.</summary>
    static void TrickTurn()
    {
        IRegion r = MyHand("hand");
        string refused = Ids(r).Except(Enabled(r)).FirstOrDefault();
        if (refused != null)
        {
            Drag(refused, Target("hand"));
            UnityEngine.Host.Advance(0.5f);
            Assert.Contains(refused, Ids(MyHand("hand")));
        }
        List<string> enabled = Enabled(MyHand("hand"));
        if (enabled.Count == 0) return;
        string card = enabled[0];
        Drag(card, Target("hand"));
        if (!WaitFor(() => Game == null || !Ids(MyHand("hand")).Contains(card), 10)) Assert.Fail("card " + card + " stays; " + lastDrag + "; hand " + string.Join(",", Ids(MyHand("hand"))) + " enabled " + string.Join(",", Enabled(MyHand("hand"))) + " target " + Target("hand").GetData().Id);
    }

    /// <summary>Plays the person's turns until the game leaves its scene.</summary>
    void PlayRound(string scene, Func<bool> ready, Action turn)
    {
        List<string> log = new List<string>();
        UnityEngine.Host.LogSink = (t, x) => { if (!x.Contains("AudioTrack") && !x.Contains("GoogleAnalytics")) log.Add(t + ": " + x); };
        try
        {
            int turns = 0;
            while (Application.loadedLevelName == scene && turns < 200)
            {
                if (!WaitFor(() => Application.loadedLevelName != scene || ready(), 120))
                {
                    BaseGame g = Game;
                    o.WriteLine("stuck: active " + string.Join(",", g.CGManager.ActivePlayers.Select(p => p.Id())) + "; " + string.Join("; ", g.CGManager.GetRegions().Select(r => r.GetData().Id + (r.GetData().CanDropCards ? " drop" : "") + (r.GetData().CanTakeCards ? " take" : "") + ": " + string.Join(",", Ids(r)))));
                    break;
                }
                if (Application.loadedLevelName != scene) break;
                // Cards still moving settle first.
                UnityEngine.Host.Advance(1f);
                if (Application.loadedLevelName != scene || !ready()) continue;
                if (turns == 0) ClassicGameSession.HandsSeen(Game.CGManager, Run("show"));
                turn();
                turns++;
            }
            o.WriteLine("turns " + turns + ", scene " + Application.loadedLevelName);
            if (Application.loadedLevelName == "Game_Score") UnityEngine.Host.Advance(2);
        }
        finally
        {
            UnityEngine.Host.LogSink = null;
            foreach (string l in log.Skip(Math.Max(0, log.Count - 60))) o.WriteLine(l);
            foreach (string l in UnityEngine.Host.Errors.Distinct().Take(10)) o.WriteLine("ERR " + l);
        }
    }

    [Fact]
    public void MichiganPracticeRound()
    {
        StartPractice("7aa2adf6-da0f-44e5-bbc3-6ea18c6cd265", "Michigan");
        PlayRound("Michigan", TrickReady, TrickTurn);
        ScoreShown();
        // Each seat's points come from the round: the boodles taken and the cards left paid.
        Assert.True(ClassicGameSession.ScoreRows().Distinct().Count() > 1);
    }

    [Fact]
    public void ManillenPracticeRound()
    {
        StartPractice("32855ea8-59e8-11e4-9e61-1269db10bb79", "Manillen");
        // On the trump screen the person picks the first suit it shows at once: a trump when
        // dealing, going along with the dealer's trump otherwise; tricks by touch.
        Func<string> suit = () => new[] { "Spades", "Hearts", "Clubs", "Diamonds" }.FirstOrDefault(n => GameObject.Find(n + "Button(Clone)") != null);
        Func<bool> trumpAsked = () => Game is JalvaNor.Bulldog.Game.Manillen.ManillenGame g && g.CGManager != null && g.CGManager.ActivePlayers.Contains(g.CGManager.Me) && g.trumpScreen.Interactable && suit() != null;
        PlayRound("Manillen", () => TrickReady() || trumpAsked(), () =>
        {
            if (!trumpAsked()) { TrickTurn(); return; }
            Assert.StartsWith("called", Run("call ManillenGame.ChooseTrump" + suit()));
            // While the trump is being settled the table takes no card of the person's.
            string card = Ids(MyHand("hand"))[0];
            Drag(card, Game.CGManager.GetRegion("table"));
            Assert.Contains(card, Ids(MyHand("hand")));
        });
        ScoreShown();
    }

    [Fact]
    public void KleurenwiezenPracticeRound()
    {
        StartPractice("23d38258-5a93-11e4-9e61-1269db10bb79", "Kleurenwiezen");
        // The person passes when it is theirs to bid; tricks by touch.
        Func<JalvaNor.Bulldog.Game.Kleurenwiezen.KleurenwiezenBidScreen> bids = () => UnityEngine.Object.FindObjectsOfType<JalvaNor.Bulldog.Game.Kleurenwiezen.KleurenwiezenBidScreen>().FirstOrDefault(b => b.isActiveAndEnabled && b.Interactable);
        PlayRound("Kleurenwiezen", () => TrickReady() || bids() != null, () =>
        {
            if (bids() == null) { TrickTurn(); return; }
            Assert.StartsWith("called", Run("call KleurenwiezenBidScreen.ChoosePass PassButton/Button"));
            UnityEngine.Host.Advance(1f);
        });
        ScoreShown();
    }

    [Fact]
    public void PiekezotPracticeRound()
    {
        StartPractice("1c7c1533-9ea1-4c80-acb7-bf8417c99419", "Piekezot");
        // The person lays the pairs the game leaves enabled on the table; on the draw, a card is
        // taken from the previous player's hand.
        Func<IRegion> table = () => Game.CGManager.GetRegion("table");
        Func<IRegion> from = () => Game.CGManager.GetRegions().FirstOrDefault(r => r != MyHand("hand") && r.GetData().CanTakeCards && r.GetPlayer() != null && !r.GetPlayer().IsMe() && r.GetRegionObjectList().Count > 0);
        Func<bool> draw = () => MyHand("hand").GetData().CanDropCards && from() != null;
        PlayRound("Piekezot", () => MyHand("hand") != null && Game.CGManager.ActivePlayers.Contains(Game.CGManager.Me) && (draw() || table().GetData().CanDropCards && Enabled(MyHand("hand")).Count > 0), () =>
        {
            int count = Ids(MyHand("hand")).Count;
            if (draw())
            {
                Drag(from().GetRegionObjectList()[0].GetData().Id, MyHand("hand"));
                Assert.True(WaitFor(() => Game == null || Ids(MyHand("hand")).Count > count, 10), "no card drawn");
                return;
            }
            string card = Enabled(MyHand("hand"))[0];
            Drag(card, table());
            Assert.True(WaitFor(() => Game == null || !Ids(MyHand("hand")).Contains(card), 10), card + " stays in the hand; " + lastDrag);
        });
        ScoreShown();
        // The loser, the one left with the card, is marked by the zwartepiet icon.
        Assert.Single(Run("show").Split('\n').Where(l => l.Trim() == "iconObject"));
    }

    [Fact]
    public void PresidentenPracticeRound()
    {
        StartPractice("47f511f2-a78e-11e4-bcff-123139026e46", "Presidenten");
        // Cards of one value are laid until the turn may end, then Done; with none to lay, Pass.
        PresidentenGame game = (PresidentenGame)Game;
        PlayRound("Presidenten", () => MyTurn && (game._passButton.activeSelf || game._finishTurnButton.activeSelf || Enabled(MyHand("hand")).Count > 0 && Target("hand") != null), () =>
        {
            List<string> enabled = Enabled(MyHand("hand"));
            // A lead (the last trick moved off the table) may be any card.
            if (Game.CGManager.GetRegion("table").GetRegionObjectList().Count == 0) Assert.Equal(Ids(MyHand("hand")), enabled);
            if (game._finishTurnButton.activeSelf || enabled.Count == 0 || Target("hand") == null)
            {
                Run(game._finishTurnButton.activeSelf ? "call PresidentenGame.OnDoneTurn" : "call PresidentenGame.OnPass");
                UnityEngine.Host.Advance(0.5f);
                return;
            }
            // A card of the value this turn already laid, else the first allowed.
            IRegionObject mine = Game.CGManager.GetRegion("table").GetRegionObjectList().LastOrDefault();
            string card = mine != null && mine.GetOwner().IsMe() ? enabled.FirstOrDefault(id => Value(id) == mine.GetData().Value) ?? enabled[0] : enabled[0];
            int count = Ids(MyHand("hand")).Count;
            Drag(card, Target("hand"));
            Assert.True(WaitFor(() => Game == null || Ids(MyHand("hand")).Count < count, 10), "card " + card + " stays");
        });
        ScoreShown();
    }

    [Fact]
    public void RagePracticeRound()
    {
        StartPractice("72485b7c-eb5a-11e5-9dba-22000a7fadb4", "Rage");
        // The person bids one trick more than the least (higher, then bid) and picks the first
        // suit when the trump is theirs to choose; tricks by touch.
        Func<JalvaNor.Bulldog.Game.Rage.RageBidScreen> bids = () => UnityEngine.Object.FindObjectsOfType<JalvaNor.Bulldog.Game.Rage.RageBidScreen>().FirstOrDefault(b => b.isActiveAndEnabled && b.Interactable);
        // One card a player on the table: after a wild card the person names a suit instead.
        Func<bool> mineOnTable = () => Game.CGManager.GetRegion("table").GetRegionObjectList().Any(c => c.GetOwner() != null && c.GetOwner().IsMe());
        PlayRound("Rage", () => TrickReady() && !mineOnTable() || MyTurn && bids() != null, () =>
        {
            if (bids() == null) { if (!mineOnTable()) TrickTurn(); return; }
            if (Commands.Find("bidButton(Clone)") != null)
            {
                Run("call RageBidScreen.IncreaseBid");
                Assert.StartsWith("called", Run("call RageBidScreen.PlaceBid"));
            }
            else Assert.StartsWith("called", Run("call RageBidScreen.ChooseSuit0 bidScreen/NoneButton/Button"));
            UnityEngine.Host.Advance(1f);
        });
        ScoreShown();
    }

}
