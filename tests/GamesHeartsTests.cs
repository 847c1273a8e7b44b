/*
 * Plays one Hearts practice round. Three cards from the person's hand are passed, and they must be
 * gone from the hand afterward. Then on each of thirteen turns a disallowed card, if any, is tried
 * and refused, and the first allowed one is played. The round must end on Game_Score.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GamesHeartsTests
{
    [Fact]
    public void PracticeRoundPassesPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("02d2e075-b124-11e4-960b-123139026e46", "Hearts"))
        {
            // The passing pile taking cards marks the passing step, after a full deal of thirteen.
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 13 && s.Region("card-passing-region-player-1").GetData().CanDropCards, 60));
            s.HandsSeen();
            string[] passed = s.Cards("player-1").Take(3).ToArray();
            // Done shows (is found active) only once three cards lie on the passing pile.
            foreach (string card in passed)
            {
                Assert.Null(Commands.Find("DoneButton"));
                s.Drag(card, "card-passing-region-player-1");
            }
            Assert.NotNull(Commands.Find("DoneButton"));
            Assert.Equal(passed.OrderBy(c => c), s.Cards("card-passing-region-player-1").OrderBy(c => c));
            s.Run("call HeartsGame.OnDone");
            // Thirteen cards again, with none of the passed three, means three other cards came
            // back in return.
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 13 && !passed.Any(c => s.Cards("player-1").Contains(c)), 30));
            for (int trick = 0; trick < 13; trick++)
            {
                Assert.True(s.WaitFor(() => Application.loadedLevelName != "Hearts" || s.MyTurn && s.Region("table").GetData().CanDropCards, 120));
                if (Application.loadedLevelName != "Hearts") break;
                string refused = s.Cards("player-1").Except(s.EnabledCards("player-1")).FirstOrDefault();
                if (refused != null)
                {
                    // A card the rules don't allow stays in the hand.
                    s.Drag(refused, "table");
                    Assert.Contains(refused, s.Cards("player-1"));
                }
                // Playing the first allowed card must take it out of the hand.
                string card = s.EnabledCards("player-1")[0];
                s.Drag(card, "table");
                Assert.DoesNotContain(card, s.Cards("player-1"));
            }
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120), "scene " + Application.loadedLevelName);
        }
    }
}
