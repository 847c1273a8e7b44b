/*
 * Plays one practice Belote round through a ClassicGameSession, answering each trump question by
 * naming a suit and otherwise dragging a hand card to the table, until eight cards are played and
 * the score scene follows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GamesBeloteTests
{
    /// <summary>
    /// Turns a card id into a capitalised suit: "clubs_12" gives "Clubs"; a null card counts as
    /// hearts.
    /// </summary>
    static string Suit(string card) { string s = card == null ? "hearts" : card.Split('_')[0]; return char.ToUpper(s[0]) + s.Substring(1); }

    [Fact]
    public void PracticeRoundTakesTrumpPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("360e98ac-1a96-4e47-823d-49898257d08a", "Belote"))
        {
            int played = 0;
            // Waits for the scene to change, a non-throw action, or a throw the table accepts; a
            // timeout ends the loop and fails the count below.
            while (played < 8 && s.WaitFor(() => Application.loadedLevelName != "Belote" || s.MyAction != null && (s.MyAction != "PLAYER_ACTION_THROW_CARD" || s.Region("table").GetData().CanDropCards), 120))
            {
                if (Application.loadedLevelName != "Belote") break;
                string action = s.MyAction;
                string turned = s.Cards("table").FirstOrDefault();
                // The trump screen: take the turned card's suit, or name another one.
                if (action == "take_trump") s.Run("call BeloteGame.ChooseTrump" + Suit(turned));
                else if (action == "choose_trump") s.Run("call BeloteGame.ChooseTrump" + (Suit(turned) == "Hearts" ? "Clubs" : "Hearts"));
                else
                {
                    // The hands are checked once, before the person's first card.
                    if (played == 0) s.HandsSeen();
                    Assert.NotNull(s.PlayCard("hand-player-1", "table"));
                    played++;
                }
            }
            Assert.Equal(8, played);
            // After the eighth card the round must move on to the score scene.
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120));
        }
    }
}
