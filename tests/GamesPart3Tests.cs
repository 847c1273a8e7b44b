using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Bulldog.Game.Rummy;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using Xunit;

/// <summary>
/// Classic games, part 3: the Rummy self-check, the rules the games rest on, and a round of each game.
/// </summary>
public class GamesPart3Tests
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
        List<string> lines = new List<string>();
        Host.LogSink = (type, text) => { if (text.Contains("Test ")) lines.Add(text); };
        try
        {
            new RummyUtilTest(manager, "Rummy").RunTests();
        }
        finally
        {
            Host.LogSink = null;
        }
        Assert.Equal(26, lines.Count);
        Assert.All(lines, line => Assert.Contains("OK", line));
    }

    /// <summary>
    /// A Rummy practice round as a person plays it: a card drawn by a drag from the stock, or from
    /// the discard pile when its top card makes a meld; melds laid on the table and confirmed,
    /// cards added to the table's melds, a card discarded; the AI plays its seat until a hand is
    /// empty and Game_Score shows the scores.
    /// </summary>
    [Fact]
    public void RummyPracticeRoundPlaysToTheScore()
    {
        using (ClassicGameSession s = new ClassicGameSession("2a5617b5-45b1-4360-8510-7108fe789449", "Rummy"))
        {
            Assert.True(s.WaitFor(() => s.Cards("hand-player-0").Count == 10 && s.Cards("stock-pile").Count > 0, 60), "dealt");
            int drawn = 0, laid = 0, discarded = 0;
            string lastLog = "";
            UnityEngine.Host.LogSink = (type, text) => { if (text.StartsWith("Request") || type != LogType.Log) lastLog += " | " + text.Replace("\n", " "); };
            for (int step = 0; step < 3000 && Application.loadedLevelName == "Rummy"; step++)
            {
                Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.MyAction != null, 600), "turn");
                s.WaitFor(() => false, 1);
                string action = s.MyAction;
                if (action == null) continue;
                List<IRegionObject> hand = s.Region("hand-player-0").GetRegionObjectList().ToList();
                int held = hand.Count;
                if (action == "player_action_pick_card")
                {
                    IRegionObject top = s.Region("discard-pile").GetRegionObjectList().Last();
                    GamesPart2Tests.Drag(RummyUtil.IsCardPartOfGroupOrSequel(hand, top) ? top.GetData().Id : s.Cards("stock-pile").Last(), "hand-player-0");
                    Assert.True(s.WaitFor(() => s.MyAction != action, 5), "not drawn");
                    drawn++;
                }
                else if (action == "player_action_discard_card" || GameObject.Find("PassButton") == null && GameObject.Find("ContinueButton") == null)
                {
                    List<string> allowed = s.EnabledCards("hand-player-0");
                    GamesPart2Tests.Drag(allowed.FirstOrDefault(id => !RummyUtil.IsCardPartOfGroupOrSequel(hand.Where(c => c.GetData().Id != id).ToList(), hand.First(c => c.GetData().Id == id))) ?? allowed[0], "discard-pile");
                    Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.Cards("hand-player-0").Count < held, 5), "not discarded");
                    discarded++;
                }
                else if (GameObject.Find("ContinueButton") != null)
                    s.Run("call RummyGame.OnDone");
                else
                {
                    // A card that adds to a meld on the table is dropped on that meld; else the
                    // cards of a meld in the hand, one by one as the game allows them.
                    List<string> allowed = s.EnabledCards("hand-player-0");
                    var melds = s.Region("table").GetRegionObjectList().GroupBy(c => c.GetData().GetProperty("group")).Select(g => g.ToList());
                    var layOff = hand.SelectMany(c => melds.Where(m => RummyUtil.IsValidGroupLayOff(m, c) || RummyUtil.IsValidSequenceLayOff(m, c)).Select(m => new { c, m })).FirstOrDefault(x => allowed.Contains(x.c.GetData().Id));
                    string card = layOff != null ? layOff.c.GetData().Id : RummyUtil.GetGroupsAndSequences(hand).Keys.SelectMany(m => m).Select(c => c.GetData().Id).Concat(allowed).FirstOrDefault(allowed.Contains);
                    if (card == null)
                    {
                        s.Run("call RummyGame.OnPass");
                        continue;
                    }
                    GamesPart2Tests.Drag(card, layOff != null ? layOff.m[0].GetData().Id : "table");
                    Assert.True(s.WaitFor(() => Application.loadedLevelName != "Rummy" || s.Cards("hand-player-0").Count < held, 5), card + " not laid" + (layOff != null ? " layoff on " + string.Join(",", layOff.m.Select(c => c.GetData().Id + "@" + c.GetData().GetProperty("group") + ((Component)c).transform.position)) : "") + " hand " + string.Join(",", s.Cards("hand-player-0")) + " allowed " + string.Join(",", allowed) + " table " + string.Join(",", s.Region("table").GetRegionObjectList().Select(c => c.GetData().Id + "@" + c.GetData().GetProperty("group") + ((Component)c).transform.position)) + " card at " + GameObject.Find(card).transform.position + " " + lastLog);
                    laid++;
                }
            }
            Assert.Equal("Game_Score", Application.loadedLevelName);
            Assert.True(drawn > 0 && discarded > 0, "drawn " + drawn + " laid " + laid + " discarded " + discarded);
            s.WaitFor(() => false, 1);
            Assert.True(UnityEngine.Object.FindObjectsOfType<GameScoreTeamView>().Length >= 2);
        }
    }
}
