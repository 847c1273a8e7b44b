using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Bulldog.Game.Rummy;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games: the Rummy self-check, the rules the games rest on, and a round of each game.
/// </summary>
public class GamesRummyTests
{
    static XmlDocument Xml(string resource)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(((TextAsset)Resources.Load(resource)).text);
        return doc;
    }

    /// <summary>A card-game manager holding the game's regions and its whole deck in "deck".</summary>
    static ClassicCardGameManager LoadGame(string layout, string deck)
    {
        Host.Reset();
        SceneTable.CameraRig();
        JalvaNor.Cobra.Core.Manager.CobraResourceManager.Loader = new BlankCardImages();
        GameObject container = new GameObject("game");
        ClassicCardGameManager manager = container.AddComponent<ClassicCardGameManager>();
        manager.AddLayout("rummy_layout", typeof(RummyLayout));
        XmlDocument deckLayout = new XmlDocument();
        deckLayout.LoadXml("<deck/>");
        manager.LoadGameConfig(Xml(layout), Xml(deck), deckLayout, "CardGameEngine/Prefabs/Region", "CardGameEngine/Prefabs/ClassicCard");
        manager.LayoutGame(container, "deck", 768);
        Host.Frame();
        return manager;
    }

    [Fact]
    public void RummySelfCheckReportsNoFailure()
    {
        ClassicCardGameManager manager = LoadGame("GameConfig/Layout/rummy", "GameConfig/DeckData/rummy_data");
        List<string> lines = TestHost.LogLines(text => text.Contains("Test "), () => new RummyUtilTest(manager, "Rummy").RunTests());
        Assert.Equal(26, lines.Count);
        Assert.All(lines, line => Assert.Contains("OK", line));
    }

    [Fact]
    public void RummyOffersEachSequenceOfTheHandOnce()
    {
        ClassicCardGameManager manager = LoadGame("GameConfig/Layout/rummy", "GameConfig/DeckData/rummy_data");
        List<IRegionObject> deck = manager.GetRegion("deck").GetRegionObjectList();
        List<IRegionObject> hand = new[] { "hearts_4", "hearts_5", "hearts_6", "clubs_9" }.Select(id => deck.First(c => c.GetData().Id == id)).ToList();
        Assert.Single(RummyUtil.GetGroupsAndSequences(hand), m => m.Value == MeldType.SEQUENCE);
    }

    /// <summary>
    /// The melds on the Rummy table take more than one row: every card of every meld is laid out,
    /// none left where it was because another meld took its meld's place.
    /// </summary>
    [Fact]
    public void RummyTableLaysOutEveryMeldOverSeveralRows()
    {
        ClassicCardGameManager manager = LoadGame("GameConfig/Layout/rummy", "GameConfig/DeckData/rummy_data");
        List<IRegionObject> cards = manager.GetRegion("deck").GetRegionObjectList().Take(41).ToList();
        int next = 0, group = 0;
        foreach (int size in new[] { 4, 5, 5, 4, 5, 4, 5, 5, 4 })
        {
            for (int i = 0; i < size; i++) cards[next++].GetData().SetProperty("group", group + "");
            group++;
        }
        Vector3 away = new Vector3(-999f, -999f, 0f);
        cards.ForEach(c => c.SetQueuedPosition(away));
        new RummyLayout().Layout(manager, cards, manager.GetRegion("table"), new JalvaNor.Cobra.Core.Model.PropertyBasedData());
        Assert.DoesNotContain(cards, c => c.GetQueuedPosition() == away);
    }

    /// <summary>
    /// A Rummy practice round as a person plays it: a card drawn by a drag from the stock, or from
    /// the discard pile when its top card may come to a meld; melds laid on the table and
    /// confirmed, cards added to the table's melds, a card discarded (not the one just taken from
    /// the discard pile), a card laid and passed on taken back; the AI plays its seat until a hand
    /// is empty and Game_Score shows the scores.
    /// </summary>
    [Fact]
    public void RummyPracticeRoundPlaysToTheScore()
    {
        using (ClassicGameSession s = new ClassicGameSession("2a5617b5-45b1-4360-8510-7108fe789449", "Rummy"))
        {
            Assert.True(s.WaitFor(() => s.Cards("hand-player-0").Count == 10 && s.Cards("stock-pile").Count > 0, 60), "dealt");
            int drawn = 0, laid = 0, discarded = 0;
            Func<IRegionObject, ClassicCard> card = c => (ClassicCard)c.GetData();
            // Cards that may come to a meld together: one rank, or one suit two ranks apart at most.
            Func<IRegionObject, IRegionObject, bool> near = (a, b) => a != b && (card(a).InternalValue == card(b).InternalValue || card(a).Suit == card(b).Suit && Math.Abs(card(a).InternalValue - card(b).InternalValue) <= 2);
            List<string> meld = new List<string>();
            string taken = null;
            bool passedLaid = false;
            // The draw at which each card came to the hand: a pair waited on too long is given up.
            Dictionary<string, int> since = new Dictionary<string, int>();
            for (int step = 0; step < 3000 && Application.loadedLevelName == "Rummy"; step++)
            {
                Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.MyAction != null, 600), "turn");
                s.WaitFor(() => false, 1);
                string action = s.MyAction;
                if (action == null) continue;
                if (drawn == 0) s.HandsSeen();
                List<IRegionObject> hand = s.Region("hand-player-0").GetRegionObjectList().ToList();
                List<string> allowed = s.EnabledCards("hand-player-0");
                int held = hand.Count;
                hand.ForEach(c => since[c.GetData().Id] = since.ContainsKey(c.GetData().Id) ? since[c.GetData().Id] : drawn);
                var melds = s.Region("table").GetRegionObjectList().GroupBy(c => c.GetData().GetProperty("group")).Select(g => g.ToList()).ToList();
                Func<IRegionObject, List<IRegionObject>> layOff = c => melds.FirstOrDefault(m => RummyUtil.IsValidGroupLayOff(m, c) || RummyUtil.IsValidSequenceLayOff(m, c));
                // A hand is laid out to its end, or to its last card to discard, or keeps two cards
                // after the discard to wait for a third: a single card waits on the table's melds.
                Func<int, bool> mayLay = count => held - count != 2;
                if (action == "player_action_pick_card")
                {
                    IRegionObject top = s.Region("discard-pile").GetRegionObjectList().Last();
                    taken = layOff(top) != null || hand.Any(c => near(c, top)) ? top.GetData().Id : null;
                    s.Drag(taken ?? s.Cards("stock-pile").Last(), "hand-player-0");
                    Assert.True(s.WaitFor(() => s.MyAction != action, 5), "not drawn");
                    drawn++;
                    meld.Clear();
                }
                else if (action == "player_action_discard_card" || GameObject.Find("PassButton") == null && GameObject.Find("ContinueButton") == null)
                {
                    Assert.False(taken != null && allowed.Contains(taken), "the card taken from the discard pile may go back");
                    // The card with the fewest others near it goes, or one held for many turns.
                    string gone = allowed.OrderBy(id => hand.Count(c => near(c, hand.First(h => h.GetData().Id == id))) * 10 + since[id] - drawn).First();
                    s.Drag(gone, "discard-pile");
                    since.Remove(gone);
                    Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.Cards("hand-player-0").Count < held, 5), "not discarded");
                    discarded++;
                }
                else
                {
                    // The cards of a meld chosen in the hand are laid one by one as the game allows
                    // them and confirmed; a card that adds to a meld on the table is dropped on its
                    // first card.
                    string next = meld.FirstOrDefault(allowed.Contains);
                    IRegionObject extra = next != null ? null : hand.FirstOrDefault(c => allowed.Contains(c.GetData().Id) && layOff(c) != null && mayLay(1));
                    List<IRegionObject> chosen = next != null || extra != null ? null : RummyUtil.GetGroupsAndSequences(hand).Keys.FirstOrDefault(m => mayLay(m.Count));
                    if (next == null && GameObject.Find("ContinueButton") != null)
                    {
                        s.Run("call RummyGame.OnDone");
                        meld.Clear();
                    }
                    else if (next == null && extra == null && chosen == null)
                        s.Run("call RummyGame.OnPass");
                    else if (chosen != null)
                        meld = chosen.OrderBy(c => layOff(c) != null).Select(c => c.GetData().Id).ToList();
                    else
                    {
                        s.Drag(next ?? extra.GetData().Id, next != null ? "table" : layOff(extra).OrderBy(c => c.GetPos().x).First().GetData().Id);
                        Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.Cards("hand-player-0").Count < held, 5), (next ?? extra.GetData().Id) + " not laid");
                        meld.Remove(next);
                        laid++;
                        // Once, the person passes after a meld's first card: it comes back to the hand.
                        if (next != null && !passedLaid && layOff(hand.First(c => c.GetData().Id == next)) == null)
                        {
                            passedLaid = true;
                            s.Run("call RummyGame.OnPass");
                            Assert.True(s.WaitFor(() => s.Cards("hand-player-0").Contains(next), 5), next + " stays on the table");
                            meld.Clear();
                        }
                    }
                }
            }
            Assert.Equal("Game_Score", Application.loadedLevelName);
            Assert.True(drawn > 0 && discarded > 0, "drawn " + drawn + " laid " + laid + " discarded " + discarded);
            s.WaitFor(() => false, 1);
            Assert.True(UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Length >= 2);
        }
    }
}
