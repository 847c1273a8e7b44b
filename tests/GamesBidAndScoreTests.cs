using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Schafkopf;
using JalvaNor.Bulldog.Game.Skat;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.Region;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games: the self-check of Skat and the rules the games rest on.
/// </summary>
public class GamesBidAndScoreTests
{
    const string SkatKey = "7b0692f4-d850-11e4-a65d-123139026e46";
    const string SampleKey = "7faf5c8c-971a-11e4-bcff-123139026e46";
    const string SixNimmtKey = "3c043fa1-9adc-48c4-86e6-8e3943a055b1";
    const string WiezenKey = "0e095bee-b124-11e4-960b-123139026e46";
    const string SchafkopfKey = "df487166-b9e7-4b5b-b559-4e4e289b4c36";
    const string WizardKey = "dded5f57-dfe5-4f55-994d-5e28b79511c4";
    const string SchatzmeisterKey = "9fc3b5c4-a0b4-47bf-972e-29a756ed13d7";

    /// <summary>The person's turns of a trick game: when it is their turn and the table takes cards,
    /// a card the rules refuse is dragged first (it must stay in the hand), then the first card
    /// allowed. <paramref name="other"/> answers the game's other questions (bids, trumps) and says
    /// whether it did. Runs until the game leaves its scene. When the person first plays, they see
    /// their hand's faces and the others' backs, but for the hands the game has laid <paramref name="open"/>.</summary>
    static void PlayRound(ClassicGameSession s, string table = "table", Func<bool> other = null, int maxTurns = 80, Func<CobraPlayer, bool> open = null)
    {
        bool looked = false;
        Func<bool> mine = () => s.MyTurn && s.Region(table) != null && s.Region(table).GetData().CanDropCards && s.EnabledCards("player-1").Count > 0
            && (LastAction(s) == null || LastAction(s) == BaseGame.PLAYER_ACTION_THROW_CARD);
        for (int turn = 0; turn < maxTurns; turn++)
        {
            Assert.True(s.WaitFor(() => Application.loadedLevelName != s.Scene || (other != null && other()) || mine(), 180), "stuck in " + s.Scene + Describe(s));
            if (Application.loadedLevelName != s.Scene) return;
            if (!mine()) continue;
            if (!looked) s.HandsSeen(open);
            looked = true;
            string refused = s.Cards("player-1").Except(s.EnabledCards("player-1")).FirstOrDefault();
            if (refused != null)
            {
                s.Drag(refused, table);
                s.WaitFor(() => !s.Cards("player-1").Contains(refused), 1);
                Assert.Contains(refused, s.Cards("player-1"));
            }
            // A drag is let go when the last trick is cleared away under it, and a game that leaves
            // every card touchable refuses one the rules don't allow: the person tries again, then
            // the next card.
            int before = s.Cards("player-1").Count;
            foreach (string card in s.EnabledCards("player-1"))
            {
                for (int i = 0; i < 2 && s.Cards("player-1").Count == before && s.MyTurn; i++)
                {
                    s.Drag(card, table);
                    // The game may take a moment to take the card; the person watches before trying again.
                    s.WaitFor(() => s.Cards("player-1").Count < before || !s.MyTurn, 3);
                }
                if (s.Cards("player-1").Count < before || !s.MyTurn) break;
            }
            // (A turn that ends without the person's card was one the game had already closed.)
            Assert.True(s.Cards("player-1").Count < before || !s.MyTurn, "no card taken" + Describe(s));
            // The person waits for the turn to pass on (or the trick to be taken) before playing again.
            int onTable = s.Cards(table).Count;
            s.WaitFor(() => Application.loadedLevelName != s.Scene || !s.MyTurn || s.Cards(table).Count != onTable, 15);
        }
        Assert.Fail("the round did not end");
    }

    /// <summary>A card of the person's that the rules would let them play, dragged to the table
    /// while the game asks for no card, stays in the hand.</summary>
    static void TableTakesNoCard(ClassicGameSession s)
    {
        string card = s.Game.GetPossibleCardsToPlay(s.Game.CGManager.Me, s.Region("table"))[0].GetData().Id;
        s.Drag(card, "table");
        s.WaitFor(() => !s.Cards("player-1").Contains(card), 1);
        Assert.Contains(card, s.Cards("player-1"));
    }

    /// <summary>What the game last asked of the person (a bid, a trump, a card).</summary>
    static string LastAction(ClassicGameSession s)
    {
        Dictionary<int, string> actions = (Dictionary<int, string>)typeof(BaseGame).GetField("lastAction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Game);
        string action;
        return actions.TryGetValue(s.Game.CGManager.Me.Id(), out action) ? action : null;
    }

    static string Describe(ClassicGameSession s)
    {
        if (s.Game == null || s.Game.CGManager == null) return "";
        return ": my turn " + s.MyTurn + " (" + LastAction(s) + "), active " + string.Join(",", s.Game.CGManager.ActivePlayers.Select(p => p.Name())) + "; "
            + string.Join("; ", s.Game.CGManager.GetRegions().Where(r => r.GetRegionObjectList().Count > 0 || r.GetData().CanDropCards)
                .Select(r => r.GetData().Id + (r.GetData().CanDropCards ? " (drop)" : "") + " " + string.Join(",", r.GetRegionObjectList().Select(c => c.GetData().Id + (c.IsEnabled() ? "" : "-")))));
    }

    [Fact]
    public void SampleRoundPlaysToTheScoreWithEachTrickDiscarded()
    {
        using (ClassicGameSession s = new ClassicGameSession(SampleKey, "Sample"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 8, 60));
            IRegion pile = s.Region("discard-pile-team-0");
            PlayRound(s);
            Assert.Equal("Game_Score", Application.loadedLevelName);
            // The first seven tricks went whole to the pile (the last one is still on the table
            // when the round ends).
            Assert.Equal(28, pile.GetRegionObjectList().Count);
            // Each player scores the values of the cards they played: the whole deck's 60 points.
            Assert.Equal(60, ClassicGameSession.ScoreRows().Sum(int.Parse));
        }
    }

    /// <summary>Everyone picks a card at once; a card lower than every row's last card makes its
    /// owner take a row, which the person does by clicking it.</summary>
    [Fact]
    public void SixNimmtRoundPlaysToTheScoreWithRowsTakenByClick()
    {
        using (ClassicGameSession s = new ClassicGameSession(SixNimmtKey, "SixNimmt"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 10 && Enumerable.Range(1, 4).All(i => s.Cards("row-" + i).Count == 1), 60));
            bool revealed = false;
            PlayRound(s, other: () =>
            {
                // The cards chosen are laid open together once everyone has chosen.
                if (!revealed && Enumerable.Range(1, 4).All(i => s.Cards("played-card-player-" + i).Count == 1))
                {
                    Dictionary<string, string> seen = ClassicGameSession.Seen(s.Run("show"));
                    Assert.All(Enumerable.Range(1, 4).Select(i => s.Cards("played-card-player-" + i)[0]), c => Assert.Equal(c, seen[c].Split(',')[0]));
                    revealed = true;
                }
                // The person's card is the one waiting for a row that it fits none of.
                if (!s.MyTurn || s.Region("table").GetData().CanDropCards || s.Cards("played-card-player-1").Count == 0) return false;
                s.Run("click row-1");
                if (!s.WaitFor(() => s.Cards("played-card-player-1").Count == 0, 10)) return false;
                // The row's cards go to the person's bullhead stack; their card starts the row.
                Assert.True(s.WaitFor(() => s.Cards("row-1").Count == 1, 10), "row-1 " + string.Join(",", s.Cards("row-1")));
                return true;
            });
            Assert.True(revealed);
            Assert.Equal("Game_Score", Application.loadedLevelName);
        }
    }

    /// <summary>Each player bids the tricks they will take, on the bid screen (up, down, confirm);
    /// a dealer who turns up a wizard names the trump there.</summary>
    static void PlayWizardRound(string key, string scene, string game)
    {
        using (ClassicGameSession s = new ClassicGameSession(key, scene))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count >= 1, 60));
            int bids = 0;
            PlayRound(s, other: () =>
            {
                JalvaNor.Bulldog.Game.Wizard.WizardBidScreen screen = UnityEngine.Object.FindObjectOfType<JalvaNor.Bulldog.Game.Wizard.WizardBidScreen>();
                if (GameObject.Find("BidButton(Clone)") != null && s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me))
                {
                    s.Run("call " + game + ".IncreaseBidValue");
                    Assert.Equal(1, screen.currentBidValue);
                    s.Run("call " + game + ".ConfirmBidValue");
                    bids++;
                    return s.WaitFor(() => !s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me) || s.Region("table").GetData().CanDropCards, 10);
                }
                if (screen != null && screen.Interactable && s.MyTurn && !s.Region("table").GetData().CanDropCards)
                {
                    s.Run("call " + game + ".ChooseTrumpSpades");
                    return true;
                }
                return false;
            });
            Assert.True(bids > 0, "no bid asked of the person");
            Assert.Equal("Game_Score", Application.loadedLevelName);
        }
    }

    [Fact]
    public void WizardRoundBidsPlaysAndScores() { PlayWizardRound(WizardKey, "WizardGame", "WizardGame"); }

    [Fact]
    public void SchatzmeisterRoundBidsPlaysAndScores() { PlayWizardRound(SchatzmeisterKey, "Schatzmeister", "SchatzmeisterGame"); }

    /// <summary>The person asks once in the turned-up trump suit (clicking its button on the bid
    /// screen), passes after that, and names hearts when a bid of theirs needs a trump.</summary>
    [Fact]
    public void WiezenRoundBidsPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession(WiezenKey, "Wiezen"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 13, 60));
            int asks = 0, passes = 0;
            PlayRound(s, other: () =>
            {
                JalvaNor.Bulldog.Game.Wiezen.BidScreen screen = UnityEngine.Object.FindObjectOfType<JalvaNor.Bulldog.Game.Wiezen.BidScreen>();
                // Bids may be asked of several players at once.
                Func<bool> asked = () => s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me) && screen.Interactable;
                if (screen == null || !asked()) return false;
                // While the bidding is on the table takes no card of the person's.
                if (asks + passes == 0) TableTakesNoCard(s);
                string[] suits = { "HeartsButton", "ClubsButton", "DiamondsButton", "SpadesButton" };
                GameObject suit = suits.Select(n => GameObject.Find(n + "(Clone)/Button")).FirstOrDefault(b => b != null);
                if (GameObject.Find("PassButton(Clone)") == null)
                {
                    if (suit == null) return false;
                    s.Run("call BidScreen.ChooseBid " + suit.transform.parent.name + "/Button");
                }
                else if (asks == 0 && suit != null && suit.GetComponent<BoxCollider>().enabled)
                {
                    s.Run("call BidScreen.ChooseBid " + suit.transform.parent.name + "/Button");
                    asks++;
                }
                else
                {
                    s.Run("call BidScreen.ChooseBid PassButton(Clone)/Button");
                    passes++;
                }
                return s.WaitFor(() => !asked(), 10);
            }, open: p => ((JalvaNor.Bulldog.Game.Wiezen.WiezenGame)s.Game).Bids.HighestBid.type == JalvaNor.Bulldog.Game.Wiezen.Model.Bid.Type.OpenMisere
                && ((JalvaNor.Bulldog.Game.Wiezen.WiezenGame)s.Game).Bids.GetBid(p).type == JalvaNor.Bulldog.Game.Wiezen.Model.Bid.Type.OpenMisere);
            Assert.True(asks + passes > 0, "no bid asked of the person");
            Assert.Equal("Game_Score", Application.loadedLevelName);
        }
    }

    static XmlDocument Xml(string resource)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(((TextAsset)Resources.Load(resource)).text);
        return doc;
    }

    /// <summary>A second card-game manager in the running game's scene, holding the game's regions
    /// and its whole deck in "deck".</summary>
    static ClassicCardGameManager LoadDeck(string layout, string deck)
    {
        JalvaNor.Cobra.Core.Manager.IResourceLoader loader = JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader;
        JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = new BlankCardImages();
        try
        {
            GameObject container = new GameObject("self-check");
            ClassicCardGameManager manager = container.AddComponent<ClassicCardGameManager>();
            XmlDocument deckLayout = new XmlDocument();
            deckLayout.LoadXml("<deck/>");
            manager.LoadGameConfig(Xml(layout), Xml(deck), deckLayout, "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
            manager.LayoutGame(container, "deck", 768);
            Host.Frame();
            return manager;
        }
        finally
        {
            JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = loader;
        }
    }

    /// <summary>The person bids and follows the first time each is asked (on the bid and follow
    /// screens) and passes after that; when the game is theirs they play it hand, choose Grand on
    /// the trump screen and confirm, otherwise an AI player takes it; rounds are played out until
    /// the person has declared once.</summary>
    [Fact]
    public void SkatRoundBidsPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession(SkatKey, "Skat"))
        {
            int asked = 0;
            bool declared = false;
            for (int round = 0; round < 8 && !declared; round++)
            {
                if (round > 0)
                {
                    s.WaitFor(() => false, 1);
                    s.Run("call GameScore.ContinueClickHandler");
                    Assert.True(s.WaitFor(() => Application.loadedLevelName == "Skat", 60), "next round");
                }
                Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 10 && s.Cards("skat").Count == 2, 60));
                int bids = 0;
                PlayRound(s, other: () =>
                {
                    if (!s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me)) return false;
                    string action = LastAction(s);
                    string call = GameObject.Find("BidScreen") != null && GameObject.Find("BidScreen").activeInHierarchy ? (bids < 2 ? "SendBidRequest" : "SendPassRequestBid")
                        : GameObject.Find("FollowScreen") != null && GameObject.Find("FollowScreen").activeInHierarchy ? (bids < 2 ? "SendFollowRequest" : "SendPassRequestFollow") : null;
                    if (call != null)
                    {
                        // While the bidding asks the person, the screens of the game after it are still closed.
                        Assert.All(new[] { "TrumpScreen", "TakeSkatScreen", "TakeSkatButton" }, n => Assert.Null(GameObject.Find(n)));
                        s.Run("call SkatGame." + call);
                        asked++;
                        bids++;
                    }
                    else if (action == "ActionChooseSkat" && GameObject.Find("TakeSkatScreen") != null)
                        s.Run("call SkatGame.RequestDontTakeSkat");
                    else if (action == "ActionChooseTrump" && GameObject.Find("TrumpScreen") != null)
                    {
                        s.Run("call SkatGame.ClickGrandTrump");
                        s.Run("call SkatGame.RequestChooseTrump");
                        declared = true;
                    }
                    else return false;
                    return s.WaitFor(() => !s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me) || LastAction(s) != action, 10);
                });
                Assert.Equal("Game_Score", Application.loadedLevelName);
            }
            Assert.True(asked > 0, "no bid asked of the person");
            Assert.True(declared, "the person never declared");
        }
    }

    /// <summary>The person announces a game the first time they are asked (on the trump screen),
    /// takes the first game type and suit the screen offers when the game is theirs, passes when
    /// asked again and lets a contra or retour go (the game-type button declines once teams stand).</summary>
    [Fact]
    public void SchafkopfRoundAnnouncesPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession(SchafkopfKey, "Schafkopf"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 8, 60));
            int answers = 0;
            PlayRound(s, other: () =>
            {
                SchafkopfTrumpScreen screen = UnityEngine.Object.FindObjectOfType<SchafkopfTrumpScreen>();
                if (screen == null || !screen.Interactable || !s.Game.CGManager.ActivePlayers.Contains(s.Game.CGManager.Me)) return false;
                string action = LastAction(s);
                if (action == "announce_game")
                {
                    // While the games are announced the table takes no card of the person's.
                    if (answers == 0) TableTakesNoCard(s);
                    s.Run(answers++ == 0 ? "call SchafkopfGame.AnnouncePlayGame" : "call SchafkopfGame.PassGame");
                }
                else if (action == "choose_gametype")
                    s.Run("call SchafkopfGame.ChooseGameType" + new[] { "AceGame", "Wenz", "SuitSolo", "WenzTout", "SuitSoloTout", "Sie" }
                        .First(g => GameObject.Find(g.Replace("Game", "") + "GameButton(Clone)") != null));
                else if (action == "call_ace" || action == "choose_suit")
                    s.Run("call SchafkopfGame.ChooseSuit" + new[] { "Hearts", "Clubs", "Diamonds", "Spades" }.First(g => GameObject.Find(g + "Button(Clone)") != null));
                else if (action == "contra" || action == "retour")
                    s.Run("call SchafkopfGame.ChooseGameTypeAceGame");
                else
                    return false;
                return s.WaitFor(() => LastAction(s) != action, 10);
            });
            Assert.True(answers > 0, "nothing asked of the person");
            Assert.Equal("Game_Score", Application.loadedLevelName);
        }
    }

    /// <summary>The self-check reads the players of the room the practice game was started in.</summary>
    [Fact]
    public void SkatSelfCheckReportsNoFailure()
    {
        using (ClassicGameSession session = new ClassicGameSession(SkatKey, "Skat"))
        {
            ClassicCardGameManager manager = LoadDeck("GameConfig/Layout/Skat", "GameConfig/DeckData/Skat_data");
            List<string> lines = TestHost.LogLines(text => text.StartsWith("Test "), () => new SkatUtilTest().Test(manager));
            Assert.Equal(12, lines.Count);
            Assert.All(lines, line => Assert.Contains(" yes", line));
        }
    }

    /// <summary>A declarer who makes 90 card points plays schneider; one who makes only 30 is
    /// schneider himself.</summary>
    [Fact]
    public void SkatGameValueCountsSchneiderAt90AndAt30()
    {
        using (ClassicGameSession session = new ClassicGameSession(SkatKey, "Skat"))
        {
            SkatUtil util = new SkatUtil((ClassicCardGameManager)session.Game.CGManager, 0f);
            util.SetGame(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.HEARTS.ToString());
            // Hearts (10), with 1: game 1, matador 1, schneider 1.
            Assert.Equal(30, util.CalculateGameValue(1, 90, 8));
            Assert.Equal(-60, util.CalculateGameValue(1, 30, 2));
        }
    }

    /// <summary>Schafkopf's ace game with clubs called: the Ober of clubs led is a trump, so the
    /// holder of the clubs ace answers with a trump, not with the ace.</summary>
    [Fact]
    public void SchafkopfAceGameAnswersATrumpLeadWithATrump()
    {
        Host.Reset();
        SceneTable.CameraRig();
        ClassicCardGameManager manager = LoadDeck("GameConfig/Layout/Schafkopf", "GameConfig/DeckData/Schafkopf_data_gentlemen");
        CobraPlayer player = CobraPlayer.CreateAIPlayer("ai1");
        IRegion hand = manager.GetRegion("player-2");
        hand.SetPlayer(player);
        Func<string, JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> card = id => manager.GetRegion("deck").GetRegionObjectList().First(c => c.GetData().Id == id);
        foreach (string id in new[] { "clubs_1", "clubs_9", "hearts_9" }) card(id).SetCurrentRegion(hand);
        List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> led = new List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> { card("clubs_12") };
        // The game's rules helper (internal to the game) as the table asks it.
        object valid = typeof(SchafkopfGame).Assembly.GetType("JalvaNor.Bulldog.Game.Schafkopf.SchafkopfUtil").GetMethod("GetPossibleCardsToPlay")
            .Invoke(null, new object[] { manager, SCHAFKOPFGAMETYPE.ACEGAME, player, led, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.CLUBS });
        Assert.Equal(new[] { "hearts_9" }, ((List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject>)valid).Select(c => c.GetData().Id));
    }

    [Fact]
    public void SchafkopfGameTypesRiseInStrength()
    {
        List<SCHAFKOPFGAMETYPE> order = new List<SCHAFKOPFGAMETYPE>();
        for (SCHAFKOPFGAMETYPE type = SCHAFKOPFGAMETYPE.ACEGAME; ; type = type.GetHigherGameType())
        {
            order.Add(type);
            if (type == SCHAFKOPFGAMETYPE.SIE) break;
        }
        Assert.Equal(new[] { SCHAFKOPFGAMETYPE.ACEGAME, SCHAFKOPFGAMETYPE.WENZ, SCHAFKOPFGAMETYPE.SUITSOLO,
            SCHAFKOPFGAMETYPE.WENZTOUT, SCHAFKOPFGAMETYPE.SUITSOLOTOUT, SCHAFKOPFGAMETYPE.SIE }, order);
        Assert.Equal(SCHAFKOPFGAMETYPE.SUITSOLOTOUT, SchafkopfGameTypeHelper.GetLowerGameType(SCHAFKOPFGAMETYPE.SIE));
        Assert.Equal("game.schafkopf.wenz", SCHAFKOPFGAMETYPE.WENZ.GetDescription());
    }
}
