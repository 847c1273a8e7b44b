/*
 * Checks the state games' rule methods on models built the way the controllers build them, with no
 * play loop running. Load seats the players, pairs teams if asked, parses the layout and then the
 * deck XML from Resources, and leaves every card in the "deck" region. After that, Give and Play
 * move cards only by assigning Card.Region, and each test asks the game's rule methods about the
 * resulting table. Load must come first, because GetCard and GetRegion depend on what it parsed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Bulldog.StateGame;
using JalvaNor.Bulldog.StateGame.Doppelkopf;
using JalvaNor.Bulldog.StateGame.Manillen;
using JalvaNor.Bulldog.StateGame.Romme;
using JalvaNor.Bulldog.StateGame.SchieberJass;
using JalvaNor.Bulldog.StateGame.Skat;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.IO;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the state games rest on, on their models as the controllers load them: the game's
/// layout and deck data read by the project's parsers, cards placed by hand.
/// </summary>
public class GamesStateRulesTests
{
    /// <summary>Seats the person and AI players, then reads the game's layout and deck.</summary>
    static T Load<T>(T game, string layout, string deck, int players, bool teams = false) where T : CardGame
    {
        // Seat 0 is the person and seats 1 to players-1 are AI players named "ai1", "ai2" and so
        // on; for example, players=4 gives me, ai1, ai2 and ai3.
        game.Players = new List<GamePlayer> { new GamePlayer(CobraPlayer.CreateSinglePlayer(null, "me")) };
        for (int i = 1; i < players; i++) game.Players.Add(new GamePlayer(CobraPlayer.CreateAIPlayer("ai" + i)));
        if (teams)
        {
            // Seats 0 and 2 form team 0 and seats 1 and 3 form team 1, so teams needs at least
            // four players; every caller passing teams passes 4.
            GameTeam t0 = new GameTeam(0), t1 = new GameTeam(1);
            t0.AddPlayer(game.Players[0]); t0.AddPlayer(game.Players[2]);
            t1.AddPlayer(game.Players[1]); t1.AddPlayer(game.Players[3]);
            game.Teams = new List<GameTeam> { t0, t1 };
        }
        Host.Reset();
        SceneTable.CameraRig();
        // The layout is parsed before the deck because the deck call below takes the "deck" region
        // from it.
        LayoutParser.Parse(Xml("GameConfig/Layout/" + layout), game, new GameSizeInfo(768), new PropertyBasedData());
        // Every parsed card starts in the deck region, so a card never given or played, such as
        // hearts_1_a below, is moved straight from there.
        foreach (Card c in DeckParser.Parse(Xml("GameConfig/DeckData/" + deck), null, game.GetRegion("deck"), game)) c.Region = game.GetRegion("deck");
        return game;
    }

    static XmlDocument Xml(string path)
    {
        XmlDocument doc = new XmlDocument();
        // Resources.Load returns null for a missing asset, which makes the cast's .text throw
        // here.
        doc.LoadXml(((TextAsset)Resources.Load(path)).text);
        return doc;
    }

    static void Give(CardGame game, int player, params string[] ids)
    {
        foreach (string id in ids) game.GetCard(id).Region = game.GetRegion("hand", game.Players[player]);
    }

    /// <summary>
    /// Cards on the shared "table" region are what the rule methods read as the current trick, as
    /// the valid-card checks below show.
    /// </summary>
    static void Play(CardGame game, string id) { game.GetCard(id).Region = game.GetRegion("table"); }

    [Fact]
    public void DoppelkopfFollowsTheLedSuitOrTrumpsAndTheFirstOfTwoEqualCardsWins()
    {
        DoppelkopfGame game = Load(new DoppelkopfGame(), "doppelkopf", "doppelkopf_normal", 4);
        Give(game, 0, "hearts_10_a", "clubs_1_a", "spades_1_a", "diamonds_9_a");
        Give(game, 1, "hearts_10_b", "clubs_12_a");
        Give(game, 2, "clubs_12_b", "clubs_1_b");

        // A trump lead (the queen of clubs) is followed with trump only.
        Play(game, "clubs_12_a");
        // With the queen of clubs led, player 0 may play only diamonds_9_a and hearts_10_a out of
        // the four cards. The ids are sorted so the comparison does not depend on hand order.
        Assert.Equal(new[] { "diamonds_9_a", "hearts_10_a" }, game.GetValidCards(game.Players[0]).Select(c => c.Data.Id).OrderBy(s => s));
        // Clubs led: the player holding clubs must follow clubs.
        game.GetCard("clubs_12_a").Region = game.GetRegion("hand", game.Players[1]);
        // clubs_12_a was returned to player 1's hand first, so clubs_1_b is the table's only card
        // and therefore the lead.
        Play(game, "clubs_1_b");
        // Of player 0's four cards, clubs_1_a is the only one allowed.
        Assert.Equal(new[] { "clubs_1_a" }, game.GetValidCards(game.Players[0]).Select(c => c.Data.Id));
        // Hearts led: without a plain heart the player may play any card, not only trump.
        game.GetCard("clubs_1_b").Region = game.GetRegion("hand", game.Players[2]);
        Play(game, "hearts_1_a");
        // All four cards count, including hearts_10_a, which the trick below treats as the highest
        // trump.
        Assert.Equal(4, game.GetValidCards(game.Players[0]).Count);

        // The two tens of hearts are the highest trump; of two equal cards the first one wins.
        Card winner = game.CalculateWinningCard(new List<Card> { game.GetCard("clubs_12_b"), game.GetCard("hearts_10_b"), game.GetCard("hearts_10_a") });
        // In list order, hearts_10_b beats the queen of clubs, and the equal hearts_10_a that
        // comes after it does not take the trick.
        Assert.Equal("hearts_10_b", winner.Data.Id);
        // The two aces of clubs are equal, so the one listed first wins.
        Assert.Equal("clubs_1_b", game.CalculateWinningCard(new List<Card> { game.GetCard("clubs_1_b"), game.GetCard("clubs_1_a") }).Data.Id);
    }

    [Fact]
    public void DoppelkopfReIsWhoeverHoldsOrPlayedAQueenOfClubsAndCardPointsMake240()
    {
        DoppelkopfGame game = Load(new DoppelkopfGame(), "doppelkopf", "doppelkopf_normal", 4);
        Give(game, 1, "clubs_12_a");
        Give(game, 3, "clubs_12_b");
        Play(game, "clubs_12_b");
        // RePlayers is sorted by seat before comparing, and seat 3 still counts after its queen
        // has moved to the table.
        Assert.Equal(new[] { game.Players[1], game.Players[3] }, game.RePlayers.OrderBy(p => game.Players.IndexOf(p)));
        // KontraPlayers is compared unsorted, so it must come back in seat order 0, 2.
        Assert.Equal(new[] { game.Players[0], game.Players[2] }, game.KontraPlayers);

        // Every card, including those in hands and on the table, ends in seat 0's discard pile, so
        // the points over all players cover the whole deck: 240.
        foreach (Card c in game.GetCardList().ToList()) c.Region = game.GetPlayerDiscardPile(game.Players[0]);
        Assert.Equal(240, game.GetCardPoints(game.Players));
    }

    [Fact]
    public void SchieberJassFindsQuartetsAndSequencesAndTheQuartetOfJacksBeatsAFourSequence()
    {
        SchieberJassGame game = Load(new SchieberJassGame(), "jass", "jass_data", 4, teams: true);
        // Player 0 holds all four jacks and the six to nine of hearts; each seat holds nine cards,
        // 36 in all.
        Give(game, 0, "1_clubs_jack", "1_spades_jack", "1_hearts_jack", "1_diamonds_jack", "1_hearts_six", "1_hearts_seven", "1_hearts_eight", "1_hearts_nine", "1_clubs_one");
        Give(game, 1, "1_spades_ten", "1_spades_seven", "1_spades_eight", "1_spades_nine", "1_diamonds_one", "1_diamonds_six", "1_diamonds_king", "1_clubs_six", "1_clubs_king");
        Give(game, 2, "1_spades_one", "1_spades_six", "1_spades_queen", "1_diamonds_seven", "1_diamonds_nine", "1_clubs_seven", "1_clubs_nine", "1_hearts_one", "1_hearts_king");
        Give(game, 3, "1_spades_king", "1_diamonds_eight", "1_diamonds_ten", "1_diamonds_queen", "1_clubs_eight", "1_clubs_ten", "1_clubs_queen", "1_hearts_ten", "1_hearts_queen");
        // CheckWeis runs only after all hands are filled; GetWeis reads what it found.
        game.CheckWeis();

        List<SchieberJassWeis> mine = game.GetWeis(game.Players[0]);
        Assert.Contains(mine, w => w.Weis == WEIS.QUARTET_JACK && w.Points == 200);
        Assert.Contains(mine, w => w.Weis == WEIS.SEQUENCE_FOUR && w.Points == 50);

        // Single throws unless player 1 has exactly one weis: the seven to ten of spades.
        List<SchieberJassWeis> announced = new List<SchieberJassWeis> { game.GetWeis(game.Players[1]).Single(), mine.Single(w => w.Weis == WEIS.QUARTET_JACK) };
        // SortWeis reorders the list in place through ref, and the test reads the first entry as
        // the winner.
        SchieberJassWeis.SortWeis(ref announced, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE);
        Assert.Equal(WEIS.QUARTET_JACK, announced[0].Weis);

        // Of two four-sequences the one up to the ten beats the one up to the nine.
        announced = new List<SchieberJassWeis> { mine.Single(w => w.Weis == WEIS.SEQUENCE_FOUR), game.GetWeis(game.Players[1]).Single() };
        SchieberJassWeis.SortWeis(ref announced, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE);
        // Player 1's sequence up to the ten comes before player 0's sequence up to the nine.
        Assert.Equal(game.Players[1], announced[0].Player);
    }

    /// <summary>Manillen's controller as the round's end asks it: the teams' scores, then a
    /// player's ranking points.</summary>
    class ManillenScores : ManillenController
    {
        /// <summary>
        /// The test calls these wrappers as Score first and then Rank, with all cards already
        /// placed.
        /// </summary>
        public int Rank(GamePlayer player) { return CalculateRankingPoints(player); }
        public void Score() { CalculateScores(); }
    }

    [Fact]
    public void ManillenLosersRankTheWinnersPointsBelowZero()
    {
        // Load fills the controller's own Game rather than a new instance, so the controller
        // scores the very cards placed below.
        ManillenScores controller = new GameObject("controller").AddComponent<ManillenScores>();
        ManillenGame game = Load((ManillenGame)controller.Game, "manillen", "manillen_data", 4, teams: true);
        PointManager points = new PointManager(null);
        // The room lists the four seated players' data, with seat 0 passed as the room's owner
        // argument.
        points.StartNewGame(new CobraRoom(0, null, 4, 4, game.Players.Select(p => p.Data).ToList(), game.Players[0].Data, true));
        // The manager is set through reflection on BaseController's PointManager property before
        // scoring.
        typeof(BaseController).GetProperty("PointManager").SetValue(controller, points);
        // The second team takes the tens and the aces (36 of the deck's 60 points), the first the rest.
        foreach (Card c in game.GetCardList().ToList())
            c.Region = game.GetRegion("discard-pile", game.Teams[c.Data.Id.EndsWith("_10") || c.Data.Id.EndsWith("_1") ? 1 : 0]);
        controller.Score();

        // Team 1's reward must be positive. Seat 1 on team 1 ranks +won, while seats 0 and 2 on
        // team 0 rank -won; seat 3 is not checked.
        int won = game.CurrentReward(game.Teams[1]);
        Assert.True(won > 0);
        Assert.Equal(won, controller.Rank(game.Players[1]));
        Assert.Equal(-won, controller.Rank(game.Players[0]));
        Assert.Equal(-won, controller.Rank(game.Players[2]));
    }

    [Fact]
    public void RummyMergesAMeldThatContinuesAnotherIntoOneSequence()
    {
        JalvaNor.Bulldog.StateGame.Rummy.RummyGame game = Load(new JalvaNor.Bulldog.StateGame.Rummy.RummyGame(), "rummy", "rummy_data", 2);
        foreach (string id in new[] { "hearts_4", "hearts_5", "hearts_6" }) game.GetCard(id).Region = game.GetRegion("meld-1");
        foreach (string id in new[] { "hearts_7", "hearts_8" }) game.GetCard(id).Region = game.GetRegion("meld-2");
        // meld-2's hearts 7 and 8 continue meld-1's hearts 4 to 6, so afterwards meld-2 is empty
        // and meld-1, running from 4 to 8, counts as one sequence.
        game.TryMergeMelds();
        Assert.Equal(0, game.GetRegion("meld-2").CardCount);
        Assert.Equal(MeldType.SEQUENCE, game.GetMeldTypeForCardList(game.GetRegion("meld-1").Cards));
    }

    [Fact]
    public void RommeMeldsGroupsAndSequencesWithAJokerStandingForTheMissingCard()
    {
        RommeGame game = Load(new RommeGame(), "romme", "romme_data", 2);
        Give(game, 0, "hearts_4_a", "joker_1", "hearts_6_a", "clubs_9_a", "spades_9_a", "diamonds_2_a");
        List<Card> run = new List<Card> { game.GetCard("hearts_4_a"), game.GetCard("joker_1"), game.GetCard("hearts_6_a") };
        // The run is only required to be a meld of some type; the joker's rank is the check that
        // is pinned down.
        Assert.NotEqual(CardCombination.MeldTypeEnum.NONE, new CardCombination(run).MeldType);
        // The joker between the 4 and the 6 of hearts stands for the 5.
        Assert.Equal(5, RommeGame.GetJokerRank(game.GetCard("joker_1"), run));

        List<Card> group = new List<Card> { game.GetCard("clubs_9_a"), game.GetCard("spades_9_a"), game.GetCard("joker_1") };
        Assert.Equal(CardCombination.MeldTypeEnum.GROUP, new CardCombination(group).MeldType);
        List<Card> nothing = new List<Card> { game.GetCard("clubs_9_a"), game.GetCard("diamonds_2_a"), game.GetCard("hearts_6_a") };
        // Three cards of different suits and ranks form no meld.
        Assert.Equal(CardCombination.MeldTypeEnum.NONE, new CardCombination(nothing).MeldType);
    }

    [Fact]
    public void SkatHigherTrumpWinsAnotherSuitsTrickAndADefendersPointlessTrickEndsSchwarz()
    {
        SkatGame game = Load(new SkatGame(), "Skat", "Skat_data", 3);
        game.Contract = new SkatContract(SUIT.HEARTS);
        // Spades led, trumped with the seven of hearts, over-trumped with the ace of hearts.
        Assert.Equal("hearts_1", game.CalculateWinningCard(new List<Card> { game.GetCard("spades_1"), game.GetCard("hearts_7"), game.GetCard("hearts_1") }).Data.Id);

        // Schwarz announced: a defender's trick of no card points ends the game.
        game.Declarer = game.Players[0];
        game.Schwarz = true;
        Give(game, 0, "clubs_8");
        // Seat 0 declares schwarz, so three spades from seven to nine going to defender seat 1's
        // discard pile as a trick is enough for Finished to turn true.
        foreach (string id in new[] { "spades_7", "spades_8", "spades_9" }) game.GetCard(id).Region = game.GetPlayerDiscardPile(game.Players[1]);
        Assert.True(game.Finished);
    }
}
