/*
 * Plays one Blackjack practice round as the person: each time the game asks to stand or take, the
 * first answer takes one card and every later answer stands, until the scene changes. The round
 * must then have reached Game_Score.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GamesBlackjackTests
{
    [Fact]
    public void PracticeRoundTakesStandsAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("9b53f579-d840-11e4-a65d-123139026e46", "Blackjack"))
        {
            bool took = false;
            // The loop ends when the wait runs out or the scene is no longer Blackjack; leaving
            // the scene counts as success for the wait but stops the loop.
            while (s.WaitFor(() => Application.loadedLevelName != "Blackjack" || s.MyAction == "standOrTake", 120) && Application.loadedLevelName == "Blackjack")
            {
                // The take and stand buttons: one card taken, then stand.
                if (!took)
                {
                    string shown = s.Run("show");
                    ClassicGameSession.HandsSeen(s.Game.CGManager, shown);
                    // The dealer's first card stays face down until the person stands.
                    Assert.Equal(new[] { "back", s.Cards("dealerRegion")[1] }, s.Cards("dealerRegion").Select(c => ClassicGameSession.Seen(shown)[c].Split(',')[0]));
                    // Counted before the take so the wait below expects exactly one card more.
                    int cards = s.Cards("hand-player-1").Count;
                    s.Run("call BlackjackGame.Take");
                    Assert.True(s.WaitFor(() => s.Cards("hand-player-1").Count == cards + 1, 10));
                    took = true;
                }
                else s.Run("call BlackjackGame.Stand");
                s.WaitFor(() => false, 2);
            }
            Assert.True(took);
            Assert.Equal("Game_Score", Application.loadedLevelName);
        }
    }
}
