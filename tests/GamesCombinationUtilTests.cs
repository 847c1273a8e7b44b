using System.Collections.Generic;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using Xunit;

public class GamesCombinationUtilTests
{
    [Fact]
    public void SelfCheckReportsNoFailure()
    {
        // The self-check finds its cards in the deck: run on a practice table with every card
        // gathered back into the deck.
        using (ClassicGameSession s = new ClassicGameSession("02d2e075-b124-11e4-960b-123139026e46", "Hearts"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 13 && !s.Game.CGManager.IsDealing, 60));
            s.Game.CGManager.MoveAllCardsToRegion(s.Region("deck"));
            Assert.Equal(52, s.Cards("deck").Count);
            List<string> lines = TestHost.LogLines(text => text.StartsWith("Test "), () => CombinationUtilTest.Test((ClassicCardGameManager)s.Game.CGManager));
            Assert.Equal(30, lines.Count);
            Assert.All(lines, line => Assert.Contains("<color=green>yes</color>", line));

            // A run of three hearts, then a longer run of four spades: the longer run counts.
            List<IRegionObject> hand = s.Region("deck").GetRegionObjectList().FindAll(c =>
            {
                ClassicCard d = (ClassicCard)c.GetData();
                return d.Suit == SUIT.HEARTS ? d.Rank >= 2 && d.Rank <= 4
                    : d.Suit == SUIT.SPADES && d.Rank >= 5 && d.Rank <= 8;
            });
            Assert.Equal(7, hand.Count);
            Assert.Equal(4, CombinationUtil.CountFollowingCardsOfSameSuit(hand, new List<int> { 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 }));
        }
    }
}
