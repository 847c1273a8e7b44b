using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.IO;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Trumps;
using JalvaNor.Cobra.Game.View;
using UnityEngine;
using Xunit;

public class CardEngineTests : IDisposable
{
    // The state games' CardGame is abstract; a game of classic cards with no reward rules.
    class TestGame : CardGame
    {
        public override Type CardDataType { get { return typeof(ClassicCard); } }
        public override int CurrentReward(GamePlayer p) { return 0; }
        public override CardGame Copy() { return null; }
    }

    const string Layout = @"<layout>
  <property name='reference-width'>1000</property>
  <property name='reference-height'>600</property>
  <region id='deck' left='10' top='10' width='100' height='150' z='1'><layout type='deck'/></region>
  <region id='hand0' name='hand' player-id='0' left='100' right='100' bottom='10' height='150' z='2'>
    <layout type='hand'><property name='spaceBetweenCards'>0.05</property></layout><sort type='suit_rank'/></region>
  <region id='hand1' name='hand' player-id='1' left='100' right='100' top='10' height='150' z='2'>
    <layout type='hand'/><sort type='suit_rank'/></region>
  <region id='table' left='400' top='200' right='400' bottom='200' z='3'><layout type='pile'/><sort type='rank'/></region>
</layout>";

    const string Deck = @"<deck>
  <card id='h13' suit='hearts' rank='13'/>
  <card id='s1' suit='spades' rank='1'/>
  <card id='h2' suit='hearts' rank='2'/>
  <card id='c13' suit='clubs' rank='13'/>
  <card id='s12' suit='spades' rank='12'/>
</deck>";

    const string DeckLayout = @"<deck>
  <default-card back='cards/back'/>
  <card suit='hearts' rank='13' front='cards/h13'/>
  <card suit='spades' rank='1' front='cards/s1'/>
  <card suit='hearts' rank='2' front='cards/h2'/>
  <card suit='clubs' rank='13' front='cards/c13'/>
</deck>";

    GamePlayer me = new GamePlayer(new CobraPlayer(7, "me", true, null));
    GamePlayer ai = new GamePlayer(new CobraPlayer(-1, "ai", false, true, true, null));
    TestGame game = new TestGame();
    List<CardRegionViewInfo> infos;
    List<Card> cards;

    public CardEngineTests()
    {
        Host.Reset();
        // The game scenes' camera holds the toolkit's upper-right anchor that GameSizeInfo reads.
        GameObject anchor = new GameObject("UpperRight");
        anchor.transform.parent = Camera.main.transform;
        anchor.AddComponent<tk2dCameraAnchor>().AnchorPoint = tk2dBaseSprite.Anchor.UpperRight;
        // This client sits at index 1, so the layout's player 0 is this client's own seat.
        game.Players = new List<GamePlayer> { ai, me };
        infos = LayoutParser.Parse(Xml(Layout), game, new GameSizeInfo(600), new PropertyBasedData());
        CardRegion deck = game.GetRegion("deck");
        cards = DeckParser.Parse(Xml(Deck), Xml(DeckLayout), deck, game);
        foreach (Card c in cards)
        {
            c.Region = deck;
        }
    }

    public void Dispose() { Host.Reset(); }

    static XmlDocument Xml(string text)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(text);
        return doc;
    }

    CardRegion Region(string id) { return game.GetRegion(id); }

    static string Ids(CardRegion r) { return string.Join(" ", r.Cards.Select(c => c.Data.Id)); }

    [Fact]
    public void LayoutAndDeckAreReadIntoRegionsAndCards()
    {
        Assert.Equal(new[] { "deck", "hand0", "hand1", "table" }, game.Regions.Select(r => r.Id));
        Assert.Same(me, game.GetRegion("hand", me).Owner);
        Assert.Same(ai, Region("hand1").Owner);
        Assert.Null(Region("deck").Owner);

        // Edges missing from the XML come from the reference size and the width or height.
        CardRegionViewInfo deckInfo = infos[0], handInfo = infos[1];
        Assert.Equal(890, deckInfo.Right);
        Assert.Equal(440, deckInfo.Bottom);
        Assert.Equal(440, handInfo.Top);
        Assert.Equal("deck", deckInfo.LayoutBehaviour);
        Assert.Equal("suit_rank", handInfo.SortBehaviour);
        Assert.Null(deckInfo.SortBehaviour);
        // The hand layout reads its spacing the same on a device whose locale has comma decimals.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            Assert.Equal(0.05f, handInfo.LayoutProperties.GetFloat("spaceBetweenCards", 0.08f));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(5, Region("deck").CardCount);
        ClassicCard h13 = (ClassicCard)game.GetCard("h13").Data;
        Assert.Equal(SUIT.HEARTS, h13.Suit);
        Assert.Equal(13, h13.Rank);
        // Front and back come from the deck layout's card of the same suit and rank.
        Assert.Equal("cards/h13", h13.Front);
        Assert.Equal("cards/back", h13.Back);
        // A card the deck layout lacks keeps no images.
        Assert.True(string.IsNullOrEmpty(game.GetCard("s12").Data.Front));
    }

    [Fact]
    public void MovedCardsLeaveTheirRegionAndAreOrderedByTheSortOfTheNewOne()
    {
        // The sorts named in the layout, as the manager builds them; suit and rank orders as a game
        // sets them.
        ClassicCardGameManager manager = new GameObject("manager").AddComponent<ClassicCardGameManager>();
        foreach (CardRegionViewInfo info in infos)
        {
            info.Region.Sort = manager.GetSort(info.SortBehaviour);
        }
        game.SetSortIndex("suit", new List<string> { "spades", "hearts", "clubs", "diamonds" });
        game.SetSortIndex("rank", new List<string> { "1", "13", "12", "2" });

        foreach (string id in new[] { "h2", "c13", "s12", "h13", "s1" })
        {
            game.GetCard(id).Region = Region("hand0");
        }
        Assert.Equal(0, Region("deck").CardCount);
        Assert.Equal("s1 s12 h13 h2 c13", Ids(Region("hand0")));
        Assert.All(Region("hand0").Cards, c => Assert.Same(me, c.Owner));

        Card h13 = game.GetCard("h13");
        h13.Region = Region("table");
        game.GetCard("s12").Region = Region("table");
        game.GetCard("s1").Region = Region("table");
        Assert.Equal("s1 h13 s12", Ids(Region("table")));
        Assert.Equal("h2 c13", Ids(Region("hand0")));
        Assert.Same(Region("hand0"), h13.PreviousRegion);
        // The table has no owner, so a card keeps the owner it had.
        Assert.Same(me, h13.Owner);

        // A card that returns to a player's hand goes to the place its suit and rank give it.
        h13.Region = Region("hand1");
        game.GetCard("c13").Region = Region("hand1");
        game.GetCard("s1").Region = Region("hand1");
        Assert.Equal("s1 h13 c13", Ids(Region("hand1")));
        Assert.Same(ai, h13.Owner);
    }

    /// <summary>A card copied with its data (as a game's state is copied) stays a trumps card with
    /// the units, name and face it had.</summary>
    [Fact]
    public void CopiedTrumpsCardKeepsItsUnitsAndFace()
    {
        TrumpsCard data = new TrumpsCard();
        data.ParseFromXmlElement(Xml("<card id='t1' name='Lion' card_number='3'><image>lion</image><info>fast</info><units><unit type='1' amount='80'/></units></card>").DocumentElement);
        TrumpsCard copy = Assert.IsType<TrumpsCard>(new Card(new Card(data), Region("deck")).Data);
        Assert.Equal(new[] { "t1", "Lion", "lion", "fast" }, new[] { copy.Id, copy.Name, copy.Image, copy.Info });
        Assert.Equal(3, copy.Number);
        Assert.Equal(80f, Assert.Single(copy.Units).Amount);
    }

    /// <summary>A classic game's dirty hand laid straight: each card gets its own tilt on top of the
    /// hand's.</summary>
    [Fact]
    public void DirtyHandTiltsEachCardByItsOwnJitter()
    {
        JalvaNor.Cobra.Core.Manager.IResourceLoader loader = JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader;
        JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = new BlankCardImages();
        try
        {
            GameObject container = new GameObject("dirty");
            ClassicCardGameManager manager = container.AddComponent<ClassicCardGameManager>();
            manager.LoadGameConfig(Xml(@"<game><property name='reference-width'>1000</property><property name='reference-height'>600</property>
  <region id='deck' left='10' top='10' width='100' height='150' z='0'><layout type='deck' default='true'/></region>
  <region id='hand' left='100' right='100' bottom='10' height='150' z='0'><layout type='dirtyhand' default='true'>
    <property name='x1'>-300</property><property name='x2'>300</property><property name='rotationVariation'>30</property></layout></region></game>"),
                Xml(Deck), Xml("<deck/>"), "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
            manager.LayoutGame(container, "deck", 600);
            Host.Frame();
            JalvaNor.Cobra.Game.View.Region.IRegion hand = manager.GetRegion("hand");
            while (manager.GetRegion("deck").GetRegionObjectList().Count > 0)
            {
                manager.GetRegion("deck").GetRegionObjectList()[0].SetCurrentRegion(hand);
            }
            hand.SortAndLayout();
            Host.Advance(2);
            Assert.True(hand.GetRegionObjectList().Select(c => c.GetGameObject().transform.eulerAngles.z).Distinct().Count() > 1);
        }
        finally
        {
            JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = loader;
        }
    }

    [Fact]
    public void RegionOwnedByPlayerAndTeamIsRejected()
    {
        TestGame other = new TestGame();
        other.Players = new List<GamePlayer> { me };
        Exception e = Assert.Throws<Exception>(() => LayoutParser.Parse(Xml(
            "<layout><property name='reference-width'>100</property><property name='reference-height'>100</property>" +
            "<region id='r' name='hand' player-id='0' team-id='0' left='0' top='0' right='0' bottom='0'><layout type='hand'/></region></layout>"),
            other, new GameSizeInfo(100), new PropertyBasedData()));
        Assert.Contains("player-id", e.Message);
    }
}
