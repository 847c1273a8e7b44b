using System.Linq;
using UnityEngine;
using Xunit;

public class GamesBigTwoTests
{
    static bool Shown(string path)
    {
        GameObject button = Commands.Find(path);
        return button != null && button.activeInHierarchy;
    }

    [Fact]
    public void PracticeRoundLaysSinglesPassesAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("fee69bd9-b123-11e4-960b-123139026e46", "BigTwo"))
        {
            int turns = 0, laid = 0, discarded = 0;
            // A card laid while another player is to play stays in the hand.
            Assert.True(s.WaitFor(() => s.Cards("hand-player-1").Count == 13 && s.Game.CGManager.ActivePlayer != null, 60));
            if (!s.MyTurn)
            {
                string early = s.Cards("hand-player-1")[0];
                s.Drag(early, "table");
                Assert.Contains(early, s.Cards("hand-player-1"));
            }
            System.Collections.Generic.HashSet<string> refused = new System.Collections.Generic.HashSet<string>();
            while (turns++ < 60 && s.WaitFor(() => Application.loadedLevelName != "BigTwo" || s.MyTurn && s.Region("table").GetData().CanDropCards, 120))
            {
                if (Application.loadedLevelName != "BigTwo") break;
                if (turns == 1) s.HandsSeen();
                discarded = System.Math.Max(discarded, s.Cards("discard-pile").Count);
                bool done = false;
                // A single card laid on the table shows Done when it beats the last play; else it
                // goes back to the hand and the next one is tried.
                foreach (string card in s.EnabledCards("hand-player-1").Except(refused).ToList())
                {
                    s.Drag(card, "table");
                    if (s.Cards("hand-player-1").Contains(card)) continue;
                    if (Shown("doneButton"))
                    {
                        s.Run("call BigTwoGame.OnFinish");
                        s.WaitFor(() => false, 2);
                        // A single that doesn't beat the table comes back to the hand.
                        if (s.Cards("hand-player-1").Contains(card)) refused.Add(card);
                        else laid++;
                        done = !s.MyTurn;
                        break;
                    }
                    s.Drag(card, "hand-player-1");
                }
                if (!done && s.MyTurn) s.Run("call BigTwoGame.OnPass");
                if (!s.MyTurn) refused.Clear();
                s.WaitFor(() => !s.MyTurn, 10);
            }
            Assert.True(laid > 0);
            // The tricks of a round that all passed go to the discard pile.
            Assert.True(discarded > 0);
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120));
        }
    }

    /// <summary>Any four of a kind beats a straight, so the person's quad is offered (not greyed)
    /// against a straight of higher cards.</summary>
    [Fact]
    public void FourOfAKindIsPlayableOnAStraight()
    {
        using (ClassicGameSession s = new ClassicGameSession("fee69bd9-b123-11e4-960b-123139026e46", "BigTwo"))
        {
            Assert.True(s.WaitFor(() => s.Cards("hand-player-1").Count == 13, 60));
            System.Collections.Generic.Dictionary<string, JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> cards = s.Game.CGManager.GetRegions()
                .SelectMany(r => r.GetRegionObjectList()).ToDictionary(c => c.GetData().Id);
            System.Func<string[], System.Collections.Generic.List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject>> of = ids => ids.Select(id => cards[id]).ToList();
            var straight = of(new[] { "diamonds_5", "clubs_6", "hearts_7", "spades_8", "diamonds_9" });
            var hand = of(new[] { "clubs_3", "diamonds_3", "hearts_3", "spades_3", "clubs_10" });
            var playable = JalvaNor.Bulldog.Game.BigTwo.BigTwoUtil.GetPlayableCards(straight, hand);
            Assert.Contains(playable, p => p.Count == 5 && !hand.Except(p).Any());
        }
    }
}
