using System.Linq;
using UnityEngine;
using Xunit;

public class GamesCribbageTests
{
    /// <summary>The next button, shown between the shows.</summary>
    static bool NextShown()
    {
        GameObject next = Commands.Find("_nextButton/Button");
        return next != null && next.activeInHierarchy;
    }

    [Fact]
    public void PracticeRoundThrowsToTheCribPegsShowsAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("9cd996d0-bd05-11e4-825f-123139026e46", "Cribbage"))
        {
            int steps = 0;
            while (steps++ < 40 && s.WaitFor(() => Application.loadedLevelName != "Cribbage" || s.MyAction != null || NextShown(), 120))
            {
                if (Application.loadedLevelName != "Cribbage") break;
                string action = s.MyAction;
                if (action == "RequestThrowPlayCard")
                {
                    // The deck's top card and the opponent's cards can be touched once the crib is
                    // laid, but only the person's own cards go to the table.
                    foreach (string region in new[] { "deck", "hand-player-2" })
                    {
                        string other = s.EnabledCards(region).FirstOrDefault();
                        if (other == null) continue;
                        s.Drag(other, "table");
                        Assert.Contains(other, s.Cards(region));
                    }
                }
                // Crib cards and played cards are both laid on the table; the game moves the crib's.
                if (action == "RequestThrowCribCard" || action == "RequestThrowPlayCard")
                {
                    if (steps == 1) s.HandsSeen();
                    string card = s.PlayCard("hand-player-1", "table");
                    Assert.NotNull(card);
                    // A card for the crib is laid face down.
                    if (action == "RequestThrowCribCard") Assert.StartsWith("back,", ClassicGameSession.Seen(s.Run("show"))[card]);
                }
                else
                {
                    s.Run("click _nextButton/Button");
                    s.WaitFor(() => false, 1);
                }
            }
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120));
        }
    }
}
