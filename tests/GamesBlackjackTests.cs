using UnityEngine;
using Xunit;

public class GamesBlackjackTests
{
    [Fact]
    public void PracticeRoundTakesStandsAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("9b53f579-d840-11e4-a65d-123139026e46", "Blackjack"))
        {
            Assert.True(s.WaitFor(() => s.MyAction == "standOrTake", 60));
            Assert.Equal(2, s.Cards("hand-player-1").Count);
            // The take and stand buttons.
            s.Run("call BlackjackGame.Take");
            s.WaitFor(() => false, 3);
            Assert.Equal(3, s.Cards("hand-player-1").Count);
            if (s.MyAction == "standOrTake") s.Run("call BlackjackGame.Stand");
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120));
        }
    }
}
