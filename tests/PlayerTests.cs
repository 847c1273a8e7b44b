using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void StartsAtInitShowsTheSceneAndQuits()
    {
        using (PlayerHost host = TestHost.Start())
        {
            Assert.Equal("Init", Application.loadedLevelName);
            Assert.StartsWith("scene ", host.Commands.Execute("show"));
            Assert.Equal("nothing at no/such/object", host.Commands.Execute("click no/such/object"));
            host.Commands.Execute("quit");
            Assert.True(Host.QuitRequested);
        }
    }

    /// <summary>In a Hearts practice round, `show` tells what a person sees of each card: the
    /// person's 13 cards by their faces in their hand, the others' cards by their backs, and, once a
    /// suit is led that the person holds, the person's cards of the other suits greyed.</summary>
    [Fact]
    public void ShowTellsWhatAPersonSeesOfEachCard()
    {
        using (ClassicGameSession s = new ClassicGameSession("02d2e075-b124-11e4-960b-123139026e46", "Hearts"))
        {
            Assert.True(s.WaitFor(() => s.Cards("player-1").Count == 13 && s.Region("card-passing-region-player-1").GetData().CanDropCards, 60));
            Dictionary<string, string> seen = ClassicGameSession.Seen(s.Run("show"));
            List<string> hand = s.Cards("player-1");
            Assert.Equal(52, seen.Count);
            foreach (string card in hand) Assert.Equal(card + ", in player-1", seen[card]);
            Assert.All(seen.Where(c => !hand.Contains(c.Key)), c => Assert.Matches("^back, in player-[234]$", c.Value));

            foreach (string card in hand.Take(3).ToArray()) s.Drag(card, "card-passing-region-player-1");
            s.Run("call HeartsGame.OnDone");
            for (int trick = 0; ; trick++)
            {
                Assert.True(trick < 13, "no suit led that the person holds");
                Assert.True(s.WaitFor(() => s.MyTurn && s.Region("table").GetData().CanDropCards, 120));
                hand = s.Cards("player-1");
                string led = s.Cards("table").Select(c => c.Split('_')[0] + "_").FirstOrDefault();
                if (led != null && hand.Any(c => c.StartsWith(led)))
                {
                    seen = ClassicGameSession.Seen(s.Run("show"));
                    foreach (string card in hand) Assert.Equal(card + (card.StartsWith(led) ? "" : ", greyed") + ", in player-1", seen[card]);
                    break;
                }
                s.Drag(s.EnabledCards("player-1")[0], "table");
            }
        }
    }
}
