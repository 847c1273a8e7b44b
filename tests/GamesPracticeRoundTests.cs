using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games: a practice round of each game played from the dashboard as a person
/// plays it, and the self-checks of Jass, Klaverjassen and Kingen, run on the table each game lays
/// out in a practice game.
/// </summary>
public class GamesPracticeRoundTests
{
    const string JassKey = "8faa88e7-d840-11e4-a65d-123139026e46";
    const string KlaverjassenKey = "0741ca8f-b124-11e4-960b-123139026e46";
    const string DoppelkopfKey = "2ceb8f8e-6504-4075-870d-bf2b21e2c5b4";
    const string FrenchTarotKey = "20d15f53-8e9b-426c-a04e-340530450b0a";
    const string GinRummyKey = "ee2392e0-b123-11e4-960b-123139026e46";
    const string KingenKey = "50ea1feb-4203-4f9c-923f-85903e6712de";

    /// <summary>The "Test N: ..." lines the self-checks log while run.</summary>
    static List<string> SelfCheck(string key, string scene, Action<ClassicCardGameManager> run)
    {
        using (ClassicGameSession s = new ClassicGameSession(key, scene))
        {
            Assert.True(s.WaitFor(() => s.Game != null && s.Game.CGManager != null && s.Game.CGManager.GetRegion("deck") != null
                && s.Game.CGManager.ActivePlayer != null && !s.Game.CGManager.IsDealing, 60));
            return TestHost.LogLines(text => text.Contains("Test ") && text.Contains(": </color>"), () => run((ClassicCardGameManager)s.Game.CGManager));
        }
    }

    /// <summary>The game's screen when it is shown and waits for the person.</summary>
    static bool Shown<T>() where T : BaseGameScreen
    {
        T screen = UnityEngine.Object.FindObjectOfType<T>();
        return screen != null && screen.gameObject.activeInHierarchy && screen.Interactable;
    }

    /// <summary>A card dragged to a region by the player's command (it takes the card where it shows).</summary>
    static void Drag(string card, string region) { new Commands().Execute("drag " + card + " " + region); }

    /// <summary>
    /// Plays one practice round: when it is the person's turn, answer (a call on the game's
    /// screens) goes first; else, where the table takes cards, a card the game refuses is dragged
    /// to it and stays in the hand, then an allowed one is played. Ends on Game_Score, which
    /// shows a view per team.
    /// </summary>
    static void PlayRound(string key, string scene, string table, Func<ClassicGameSession, bool> answer, Action<ClassicGameSession> scored = null)
    {
        using (ClassicGameSession s = new ClassicGameSession(key, scene))
        {
            Func<string> hand = () => s.Game.CGManager.GetRegion(s.Game.CGManager.Me, "hand").GetData().Id;
            Assert.True(s.WaitFor(() => s.Game != null && s.Game.CGManager != null && s.Game.CGManager.Me != null
                && s.Game.CGManager.GetRegion(s.Game.CGManager.Me, "hand") != null && s.Cards(hand()).Count > 0, 60), "dealt");
            for (int step = 0; step < 400 && Application.loadedLevelName == scene; step++)
            {
                Assert.True(s.WaitFor(() => Application.loadedLevelName != scene || s.MyTurn, 600), "turn");
                if (Application.loadedLevelName != scene) break;
                if (step == 0) s.HandsSeen();
                if (answer(s))
                {
                    s.WaitFor(() => false, 2);
                    continue;
                }
                // A screen that closes fades out first; the game takes no card while it shows.
                s.WaitFor(() => !UnityEngine.Object.FindObjectsOfType<BaseGameScreen>().Any(g => g.gameObject.activeInHierarchy), 3);
                List<string> allowed = s.EnabledCards(hand());
                // While the person's card of the last trick still lies on the table, the trick is being taken in.
                bool mineOnTable = s.Region(table).GetRegionObjectList().Any(c => c.GetOwner() != null && c.GetOwner().IsMe());
                if (!s.Region(table).GetData().CanDropCards || allowed.Count == 0 || mineOnTable)
                {
                    s.WaitFor(() => false, 1);
                    continue;
                }
                string refused = s.Cards(hand()).Except(allowed).FirstOrDefault();
                if (refused != null)
                {
                    Drag(refused, table);
                    Assert.Contains(refused, s.Cards(hand()));
                    s.WaitFor(() => false, 1);
                }
                Drag(allowed[0], table);
                Assert.True(s.WaitFor(() => !s.Cards(hand()).Contains(allowed[0]), 5), allowed[0] + " stayed in the hand");
            }
            Assert.Equal("Game_Score", Application.loadedLevelName);
            s.WaitFor(() => false, 1);
            Assert.True(UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Length >= 2);
            if (scored != null) scored(s);
        }
    }

    [Fact]
    public void JassPracticeRoundPlaysToTheScore()
    {
        PlayRound(JassKey, "Jass", "table", s =>
        {
            // The vote screen waits for its meld's card image before it takes a vote; the game
            // takes no card while a screen shows, not even while it fades out.
            s.WaitFor(() => Shown<JalvaNor.Bulldog.Game.Jass.Screens.TrumpScreen>() || Shown<JalvaNor.Bulldog.Game.Jass.Screens.VoteScreen>()
                || !UnityEngine.Object.FindObjectsOfType<BaseGameScreen>().Any(g => g.gameObject.activeSelf), 30);
            if (Shown<JalvaNor.Bulldog.Game.Jass.Screens.TrumpScreen>()) return s.Run("call JassGame.ChooseTrumpHearts") != null;
            if (Shown<JalvaNor.Bulldog.Game.Jass.Screens.VoteScreen>()) return s.Run("call JassGame.PassVoteMeld") != null;
            return false;
        });
    }

    [Fact]
    public void KlaverjassenPracticeRoundPlaysToTheScore()
    {
        PlayRound(KlaverjassenKey, "Klaverjassen", "table", s =>
        {
            if (!Shown<JalvaNor.Bulldog.Game.Klaverjassen.Screens.TrumpScreen>()) return false;
            // The suit turned up is taken (its screen offers pass), else hearts is chosen.
            return s.Run(GameObject.Find("PassButton(Clone)") != null ? "call KlaverjassenGame.ChooseTakeTrump" : "call KlaverjassenGame.ChooseTrumpHearts") != null;
        });
    }

    [Fact]
    public void KingenPracticeRoundPlaysToTheScore()
    {
        PlayRound(KingenKey, "Kingen", "table", s =>
            Shown<JalvaNor.Bulldog.Game.Kingen.Screens.TrumpScreen>() && s.Run("call KingenGame.ChooseTrumpHearts") != null);
    }

    [Fact]
    public void DoppelkopfPracticeRoundPlaysToTheScore()
    {
        PlayRound(DoppelkopfKey, "Doppelkopf", "table", s =>
            GameObject.Find("HealthyButton(Clone)") != null && s.Run("call DoppelkopfGame.ChooseHealthy") != null);
    }

    /// <summary>Doppelkopf's specials, on the game's own screens: the person opens the specials of
    /// the bid screen and picks the jack solo in its picker; the game reloads the solo's cards (only
    /// the jacks are trump, the queens follow their suits) and the person plays alone against the
    /// three others. On their turn the game offers the soloist Re; once announced, it offers No 90.</summary>
    [Fact]
    public void DoppelkopfJackSoloAndReAreMadeOnTheGamesScreens()
    {
        using (ClassicGameSession s = new ClassicGameSession(DoppelkopfKey, "Doppelkopf"))
        {
            Assert.True(s.WaitFor(() => GameObject.Find("HealthyButton(Clone)") != null, 120), "bid");
            s.Run("call DoppelkopfGame.ClickSpecials");
            s.Run("call UILegacyPickerView.SetActiveByStringValue jack");
            Assert.True(s.WaitFor(() => s.Game.CGManager.TeamList != null, 60), "teams");
            Assert.Equal(new[] { true }, s.Game.CGManager.TeamList[1].MemberList.Select(m => m.Player.IsMe()));
            Func<string, SUIT> suit = id => ((ClassicCard)s.Game.CGManager.GetRegions().SelectMany(r => r.GetRegionObjectList()).First(c => c.GetData().Id == id).GetData()).Suit;
            Assert.Equal(SUIT.NONE, suit("clubs_11_a"));
            Assert.Equal(SUIT.CLUBS, suit("clubs_12_a"));
            LocalizedTextMeshPro label = ((JalvaNor.Bulldog.Game.Doppelkopf.DoppelkopfGame)s.Game).InGameBidButton.GetComponentsInChildren<LocalizedTextMeshPro>(true)[0];
            Assert.True(s.WaitFor(() => s.MyTurn && Active("InGameBidButton"), 120), "offered");
            Assert.Equal("game.doppelkopf.re", label.Key);
            s.Run("call DoppelkopfGame.OnSpecialButtonClicked");
            Assert.True(s.WaitFor(() => label.Key == "game.doppelkopf.no90", 5), label.Key);
        }
    }

    /// <summary>Doppelkopf: a player without the plain suit led may play any card, not only a
    /// trump. The person's cards of the suit led are swapped for others of the leader's; then a
    /// plain card of another suit is played by a drag.</summary>
    [Fact]
    public void DoppelkopfPlayerWithoutTheLedSuitMayDiscardAPlainCard()
    {
        bool discarded = false;
        PlayRound(DoppelkopfKey, "Doppelkopf", "table", s =>
        {
            if (GameObject.Find("HealthyButton(Clone)") != null) return s.Run("call DoppelkopfGame.ChooseHealthy") != null;
            JalvaNor.Cobra.Game.Manager.CardGameManager m = s.Game.CGManager;
            List<IRegionObject> table = m.GetRegion("table").GetRegionObjectList();
            Func<IRegionObject, SUIT> suit = c => ((ClassicCard)c.GetData()).Suit;
            if (discarded || table.Count == 0 || table.Count == 4 || table.Any(c => c.GetOwner() != null && c.GetOwner().IsMe()) || suit(table[0]) == SUIT.NONE) return false;
            SUIT led = suit(table[0]);
            IRegion mine = m.GetRegion(m.Me, "hand"), leaders = m.GetRegion(table[0].GetOwner(), "hand");
            if (leaders.GetRegionObjectList().Count(c => suit(c) != led) < mine.GetRegionObjectList().Count(c => suit(c) == led)) return false;
            JalvaNor.Cobra.Core.Model.CobraPlayer me = mine.GetRegionObjectList()[0].GetOwner(), leader = table[0].GetOwner();
            foreach (IRegionObject c in mine.GetRegionObjectList().Where(c => suit(c) == led).ToList())
            {
                IRegionObject o = leaders.GetRegionObjectList().First(x => suit(x) != led);
                m.MoveCardToRegion(o, mine);
                m.MoveCardToRegion(c, leaders);
                o.SetOwner(me);
                c.SetOwner(leader);
            }
            IRegionObject plain = mine.GetRegionObjectList().FirstOrDefault(c => suit(c) != SUIT.NONE);
            if (plain == null || mine.GetRegionObjectList().All(c => suit(c) != SUIT.NONE)) return false;
            s.WaitFor(() => false, 1);
            ((JalvaNor.Bulldog.Game.Doppelkopf.DoppelkopfGame)s.Game).DeterminePlayableCards();
            s.WaitFor(() => !UnityEngine.Object.FindObjectsOfType<BaseGameScreen>().Any(g => g.gameObject.activeInHierarchy), 3);
            string id = plain.GetData().Id;
            Drag(id, "table");
            Assert.True(s.WaitFor(() => !s.Cards(mine.GetData().Id).Contains(id), 5), id + " stayed in the hand");
            return discarded = true;
        });
        Assert.True(discarded);
    }

    /// <summary>Doppelkopf pays the side that made the card points: with every trick but the last
    /// in the piles of the first team, that team gains and the other side loses.</summary>
    [Fact]
    public void DoppelkopfPaysTheSideThatMadeTheCardPoints()
    {
        JalvaNor.Cobra.Game.Model.Team first = null, second = null;
        PlayRound(DoppelkopfKey, "Doppelkopf", "table", s =>
        {
            if (GameObject.Find("HealthyButton(Clone)") != null) return s.Run("call DoppelkopfGame.ChooseHealthy") != null;
            JalvaNor.Cobra.Game.Manager.CardGameManager m = s.Game.CGManager;
            if (first != null || m.GetRegion(m.Me, "hand").GetRegionObjectList().Count != 1) return false;
            first = m.TeamList[0];
            second = m.TeamList[1];
            IRegion pile = m.GetRegion(first.MemberList[0].Player, "discard-pile");
            foreach (IRegionObject c in m.GetRegions().Where(r => r.GetData().Name == "discard-pile").SelectMany(r => r.GetRegionObjectList()).ToList())
                m.MoveCardToRegion(c, pile);
            return false;
        }, s =>
        {
            Assert.NotNull(first);
            Assert.All(first.MemberList, t => Assert.True(GameManager.Singleton.PointManager.GetPointsLastRound(t.Player) > 0));
            Assert.All(second.MemberList, t => Assert.True(GameManager.Singleton.PointManager.GetPointsLastRound(t.Player) < 0));
        });
    }

    [Fact]
    public void FrenchTarotPracticeRoundPlaysToTheScore()
    {
        PlayRound(FrenchTarotKey, "FrenchTarot", "table", s =>
        {
            if (GameObject.Find("NoButton(Clone)") != null) return s.Run("call FrenchTarotGame.OnNoPoignee") != null;
            return GameObject.Find("PassButton(Clone)") != null && s.Run("call FrenchTarotGame.PassBid") != null;
        });
    }

    /// <summary>The table of a practice game once dealt, and its cards by id.</summary>
    static ClassicCardGameManager Dealt(ClassicGameSession s, out Func<string, IRegionObject> card)
    {
        Assert.True(s.WaitFor(() => s.Game != null && s.Game.CGManager != null && s.Game.CGManager.GetRegion("deck") != null
            && s.Game.CGManager.ActivePlayer != null && !s.Game.CGManager.IsDealing, 60));
        ClassicCardGameManager m = (ClassicCardGameManager)s.Game.CGManager;
        List<IRegionObject> all = m.GetRegions().SelectMany(r => r.GetRegionObjectList()).ToList();
        card = id => all.First(c => c.GetData().Id == id);
        return m;
    }

    /// <summary>French Tarot: spades led and trumped with the 21; a hand with no spade and only a
    /// lower trump must still play that trump.</summary>
    [Fact]
    public void FrenchTarotHandThatCannotOvertrumpMustUndertrump()
    {
        using (ClassicGameSession s = new ClassicGameSession(FrenchTarotKey, "FrenchTarot"))
        {
            Func<string, IRegionObject> card;
            ClassicCardGameManager m = Dealt(s, out card);
            IRegion hand = m.GetRegion(m.Me, "hand");
            foreach (IRegionObject c in hand.GetRegionObjectList().ToList()) c.SetCurrentRegion(m.GetRegion("deck"));
            card("trump_3").SetCurrentRegion(hand);
            card("clubs_5").SetCurrentRegion(hand);
            List<IRegionObject> table = new List<IRegionObject> { card("spades_1"), card("trump_21") };
            Assert.Equal(new[] { "trump_3" }, JalvaNor.Bulldog.Game.FrenchTarot.FrenchTarotUtil.GetPossibleCardsToPlay(m, SUIT.NONE, m.Me, table).Select(c => c.GetData().Id));
        }
    }

    /// <summary>Kingen, hearts trump: a hand void in the led spades may play any of its trumps,
    /// the two as well as the king, since each beats the led ten.</summary>
    [Fact]
    public void KingenTrumpContractAllowsEveryTrumpOnASuitTheHandLacks()
    {
        using (ClassicGameSession s = new ClassicGameSession(KingenKey, "Kingen"))
        {
            Func<string, IRegionObject> card;
            ClassicCardGameManager m = Dealt(s, out card);
            List<IRegionObject> hand = new List<IRegionObject> { card("hearts_2"), card("hearts_13"), card("clubs_5") };
            JalvaNor.Bulldog.Game.KingenGame.Contracts.TrumpContract contract = new JalvaNor.Bulldog.Game.KingenGame.Contracts.TrumpContract(m, SUIT.HEARTS);
            Assert.Equal(new[] { "hearts_2", "hearts_13" }, contract.GetValidCards(hand, new List<IRegionObject> { card("spades_10") }).Select(c => c.GetData().Id));
        }
    }

    static bool Active(string name)
    {
        GameObject go = GameObject.Find(name);
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Gin Rummy: the person passes the first upturn, then draws from the stock and from
    /// the discard pile in turn (the top card a touch on the pile meets) and discards by drag,
    /// knocks when the game offers it once both were drawn from and goes on after a knock; a
    /// round ended before that is followed by the next. At the upturn decision neither the
    /// opponent's hand nor the discard pile takes a card of the person's.</summary>
    [Fact]
    public void GinRummyPracticeRoundPlaysToTheScore()
    {
        using (ClassicGameSession s = new ClassicGameSession(GinRummyKey, "GinRummy"))
        {
            int fromStock = 0, fromDiscard = 0, discarded = 0, upturns = 0;
            for (int round = 0; round < 5 && (fromStock == 0 || fromDiscard == 0 || upturns == 0); round++)
            {
                if (round > 0)
                {
                    s.Run("call GameScore.ContinueClickHandler");
                    Assert.True(s.WaitFor(() => Application.loadedLevelName == "GinRummy", 60), "next round");
                }
                Assert.True(s.WaitFor(() => s.Cards("player-0").Count >= 10, 60), "dealt");
                for (int step = 0; step < 400 && Application.loadedLevelName == "GinRummy"; step++)
                {
                    Assert.True(s.WaitFor(() => Application.loadedLevelName != "GinRummy" || Active("ContinueButton") || s.MyTurn, 600), "turn");
                    if (Application.loadedLevelName != "GinRummy") break;
                    s.WaitFor(() => false, 1);
                    if (step == 0) s.HandsSeen();
                    int held = s.Cards("player-0").Count;
                    if (Active("ContinueButton")) s.Run("call GinRummyGame.OnContinue");
                    else if (Active("KnockButton") && fromStock > 0 && fromDiscard > 0) s.Run("call GinRummyGame.OnKnock");
                    else if (Active("PassButton"))
                    {
                        List<string> mine = s.EnabledCards("player-0");
                        Drag(mine[0], "player-1");
                        Drag(mine[1], "discard-pile");
                        s.WaitFor(() => false, 1);
                        Assert.Equal(new[] { 10, 10, 1 }, new[] { s.Cards("player-0").Count, s.Cards("player-1").Count, s.Cards("discard-pile").Count });
                        upturns++;
                        s.Run("call GinRummyGame.OnPass");
                    }
                    // After two passes the first card is drawn from the stock for the person.
                    else if (held == 10 && s.Region("stock-pile").GetData().CanTakeCards)
                    {
                        string pile = fromStock <= fromDiscard ? "stock-pile" : "discard-pile";
                        Vector3 at = GameObject.Find(pile).transform.position;
                        Drag(Physics2D.OverlapPoint(new Vector2(at.x, at.y), LayerMask.GetMask("Card")).gameObject.name, "player-0");
                        Assert.Equal(11, s.Cards("player-0").Count);
                        if (pile == "stock-pile") fromStock++; else fromDiscard++;
                    }
                    else if (held == 11)
                    {
                        Drag(s.EnabledCards("player-0").First(), "discard-pile");
                        if (s.Cards("player-0").Count == 10) discarded++;
                    }
                }
                Assert.Equal("Game_Score", Application.loadedLevelName);
                s.WaitFor(() => false, 1);
                Assert.True(UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Length >= 2);
            }
            Assert.True(fromStock > 0 && fromDiscard > 0 && discarded > 0 && upturns > 0);
        }
    }

    /// <summary>Gin Rummy's meld choice: a card that fits both a run and a set goes where it
    /// leaves the least deadwood, and two cards are no meld.</summary>
    [Fact]
    public void GinRummyHandLeavesTheLeastDeadwood()
    {
        using (ClassicGameSession s = new ClassicGameSession(GinRummyKey, "GinRummy"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-0").Count >= 10, 60), "dealt");
            List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> all = JalvaNor.Bulldog.Game.GinRummy.GinRummyUtil.GetAllCardsInTheGame((ClassicCardGameManager)s.Game.CGManager);
            Func<string[], List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject>> cards = ids => ids.Select(id => all.First(c => c.GetData().Id == id)).ToList();
            // 4-5-6 of hearts or three sixes: the sixes leave 4 + 5 of deadwood, the run 6 + 6.
            List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> hand = cards(new[] { "hearts_4", "hearts_5", "hearts_6", "clubs_6", "spades_6", "diamonds_12", "diamonds_13" });
            Dictionary<int, List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject>> groups = new JalvaNor.Bulldog.Game.GinRummy.View.GinRummySort().GetGroupedObjList(s.Game.CGManager, hand);
            JalvaNor.Bulldog.Game.GinRummy.View.GinRummyHand best = JalvaNor.Bulldog.Game.GinRummy.GinRummyUtil.GetMostOptimalHand(hand,
                CombinationUtil.CreateSameSuitSequenceCombinations(hand), CombinationUtil.CreateSameRankCombinations(hand));
            Assert.Equal(new[] { "diamonds_12", "diamonds_13", "hearts_4", "hearts_5" }, best.DeadwoodCards.Select(c => c.GetData().Id).OrderBy(id => id));
            Assert.Equal(4 + 5 + 10 + 10, JalvaNor.Bulldog.Game.GinRummy.GinRummyUtil.GetDeadwoodValue(best.DeadwoodCards));
            Assert.Contains(groups.Values, g => g.Count == 3 && g.All(c => ((JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard)c.GetData()).Rank == 6));
        }
    }

    static void NoFailure(List<string> lines, int count)
    {
        Assert.Equal(count, lines.Count);
        Assert.All(lines, line => Assert.Contains("OK", line));
    }

    [Fact]
    public void JassSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(JassKey, "Jass", m =>
        {
            new JalvaNor.Bulldog.Game.Jass.Tests.TestUtil((JassGameManager)m).RunTests();
            new JalvaNor.Bulldog.Game.Jass.Tests.TestAI((JassGameManager)m).RunTests();
        }), 60);
    }

    [Fact]
    public void KlaverjassenSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(KlaverjassenKey, "Klaverjassen", m =>
        {
            new JalvaNor.Bulldog.Game.Klaverjassen.Tests.TestUtil((KlaverjassenGameManager)m).RunTests();
            new JalvaNor.Bulldog.Game.Klaverjassen.Tests.TestAI((KlaverjassenGameManager)m).RunTests();
        }), 16);
    }

    [Fact]
    public void KingenSelfCheckReportsNoFailure()
    {
        NoFailure(SelfCheck(KingenKey, "Kingen", m =>
        {
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowTrickCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowHeartsCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.LowSpecificRankCountContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.NoKingOfHeartsContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.NoSpecificTrickContractTest(m).RunTests();
            new JalvaNor.Bulldog.Game.KingenGame.Tests.TrumpContractTest(m).RunTests();
        }), 85);
    }
}
