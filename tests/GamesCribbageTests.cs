using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Cribbage;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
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

    /// <summary>The show and the count as the round scores them: a hand flush of the start
    /// card's suit makes five; a count of 3, 5, 4, 5 ends on 5, 4, 5, which the pair keeps from
    /// being a run.</summary>
    [Fact]
    public void FlushWithTheStartCardMakesFiveAndAPairBreaksARun()
    {
        using (ClassicGameSession s = new ClassicGameSession("9cd996d0-bd05-11e4-825f-123139026e46", "Cribbage"))
        {
            for (int i = 0; i < 2; i++)
            {
                Assert.True(s.WaitFor(() => s.MyAction == "RequestThrowCribCard", 120));
                Assert.NotNull(s.PlayCard("hand-player-1", "table"));
            }
            Assert.True(s.WaitFor(() => s.Cards("StartCard").Count == 1, 120));
            ClassicCardGameManager m = (ClassicCardGameManager)s.Game.CGManager;
            List<IRegionObject> all = m.GetRegions().SelectMany(r => r.GetRegionObjectList()).ToList();
            IRegionObject start = m.GetRegion("StartCard").GetRegionObjectList()[0];
            IRegion hand = m.GetRegion("hand-player-1");
            // The person's hand becomes four other cards of the start card's suit.
            foreach (IRegionObject c in hand.GetRegionObjectList().ToList()) c.SetCurrentRegion(m.GetRegion("deck"));
            foreach (IRegionObject c in all.Where(c => c != start && ((ClassicCard)c.GetData()).Suit == ((ClassicCard)start.GetData()).Suit).Take(4).ToList()) c.SetCurrentRegion(hand);
            CribbageUtil util = new CribbageUtil(m, false);
            Assert.Equal(5, util.CalculateShowScore("hand-player-1", "StartCard").Single(d => d.Message == CribbageScoreData.FLUSH).Score);

            List<IRegionObject> count = new[] { "clubs_3", "diamonds_5", "spades_4", "hearts_5" }.Select(id => all.First(c => c.GetData().Id == id)).ToList();
            Assert.DoesNotContain(util.CalculatePlayPhaseScore(count), d => d.Message == CribbageScoreData.RUN);
        }
    }
}
