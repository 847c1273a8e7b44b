using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JalvaNor.Bulldog.Game.Bridge;
using JalvaNor.Bulldog.Game.Bridge.View;
using UnityEngine;
using Xunit;

public class GamesBridgeTests
{
    [Fact]
    public void PracticeRoundBidsPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("90449e57-b8d7-11e4-960b-123139026e46", "Bridge"))
        {
            bool bid = false, viewed = false;
            int played = 0;
            while (s.WaitFor(() => Application.loadedLevelName != "Bridge" || UIAlertView.Singleton.Visible || s.MyAction == "choose-bid" || s.MyAction != null && s.Region("table").GetData().CanDropCards, 120))
            {
                if (Application.loadedLevelName != "Bridge") break;
                // The person, dummy of an AI declarer, is asked to take the declarer's seat.
                if (UIAlertView.Singleton.Visible) { s.Run("call UIAlertView.PrimaryButtonPressed"); continue; }
                if (s.MyAction == "choose-bid")
                {
                    // The lowest bid still open, once, then passes, so the bidding ends.
                    BridgeBid open = bid ? null : Object.FindObjectsOfType<BridgeBid>().OrderBy(b => b.ButtonValue).FirstOrDefault();
                    s.Run("call BridgeGame.OnClick BidBox/" + (open == null ? "Pass" : open.name));
                    bid = true;
                    Assert.True(s.WaitFor(() => s.MyAction != "choose-bid", 30));
                    continue;
                }
                if (!viewed && s.Cards("discard-pile-team-0").Count + s.Cards("discard-pile-team-1").Count == 4)
                {
                    // The first trick, looked at again, goes back to its pile and the play goes on.
                    viewed = true;
                    s.Run("call BridgeGame.ToggleViewLastTrick");
                    Assert.True(s.WaitFor(() => s.Cards("last-trick").Count == 4, 10));
                    Assert.True(s.WaitFor(() => s.Cards("last-trick").Count == 0, 30));
                    Assert.False(s.WaitFor(() => Commands.Find("BidBox") != null, 5));
                }
                // As declarer the person plays the dummy's cards (the partner's seat) when asked to.
                string hand = s.MyAction == "leader-playcard" ? "hand-player-3" : "hand-player-1";
                // The cards are touched where they lie, once the table has laid them out.
                Assert.True(s.WaitFor(() => s.Region(hand).GetRegionObjectList().All(c => ((Component)c).GetComponent<iTween>() == null), 10));
                string refused = s.Cards(hand).Except(s.EnabledCards(hand)).FirstOrDefault();
                if (refused != null)
                {
                    // A card that doesn't follow suit stays in the hand.
                    s.Drag(refused, "table");
                    Assert.Contains(refused, s.Cards(hand));
                }
                // The dummy's hand is laid open once the first card is led.
                JalvaNor.Cobra.Core.Model.CobraPlayer dummy = (JalvaNor.Cobra.Core.Model.CobraPlayer)typeof(BridgeGame).GetField("_dummy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Game);
                if (played == 0) s.HandsSeen(p => p == dummy && s.Cards("table").Count > 0);
                Assert.NotNull(s.PlayCard(hand, "table"));
                played++;
            }
            Assert.True(played >= 13, "played " + played + ", scene " + Application.loadedLevelName);
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score" && Object.FindObjectsOfType<GameScoreTeamView>().Length == 2, 120));
            // Both sides' points: what the declarer's side wins the other loses.
            string shown = s.Run("show");
            Assert.Contains("\"game.bridge.score.screen.northsouth\"", shown);
            int[] points = Regex.Matches(shown, "line1Text .*\"(-?\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(2, points.Length);
            Assert.Equal(0, points.Sum());
        }
    }

    [Fact]
    public void BiddingEndsOnThreePassesAfterTheLastBid()
    {
        List<IBridgeBid> calls = new List<IBridgeBid> { new BridgePass(), new BridgePass(), new BridgePass(), new BridgeBid(), new BridgePass() };
        // The opening passes don't count: the other two players still call.
        Assert.False(BridgeBidUtil.CheckEndBidRound(calls));
        calls.Add(new BridgePass());
        calls.Add(new BridgePass());
        Assert.True(BridgeBidUtil.CheckEndBidRound(calls));
    }
}
