using System.Collections.Generic;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.Manager.Classic;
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
            List<string> lines = new List<string>();
            UnityEngine.Host.LogSink = (type, text) => { if (text.StartsWith("Test ")) lines.Add(text); };
            CombinationUtilTest.Test((ClassicCardGameManager)s.Game.CGManager);
            UnityEngine.Host.LogSink = null;
            Assert.Equal(30, lines.Count);
            Assert.All(lines, line => Assert.Contains("<color=green>yes</color>", line));
        }
    }
}
