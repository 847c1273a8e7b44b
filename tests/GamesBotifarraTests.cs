/*
 * Plays one Botifarra practice round: trump is chosen as hearts when asked, and a raise is
 * declined by starting the game. Otherwise a card from the person's hand goes to the table, twelve
 * times in all, and the round must then end on Game_Score.
 */
using UnityEngine;
using Xunit;

public class GamesBotifarraTests
{
    [Fact]
    public void PracticeRoundChoosesTrumpPlaysAndScores()
    {
        using (ClassicGameSession s = new ClassicGameSession("30c0ae30-ecb9-11e4-adaf-123139026e46", "Botifarra"))
        {
            int played = 0;
            // A throw action only counts once the table takes cards; any other action is answered
            // at once.
            while (played < 12 && s.WaitFor(() => Application.loadedLevelName != "Botifarra" || s.MyAction != null && (s.MyAction != "PLAYER_ACTION_THROW_CARD" || s.Region("table").GetData().CanDropCards), 120))
            {
                if (Application.loadedLevelName != "Botifarra") break;
                string action = s.MyAction;
                // The trump screen's suit buttons, and its start-the-game button when asked to raise.
                if (action == "choose_trump") s.Run("call BotifarraGame.ChooseTrumpHearts");
                else if (action.StartsWith("raise")) s.Run("call BotifarraGame.DontRaiseButStartGame");
                else
                {
                    if (played == 0) s.HandsSeen();
                    Assert.NotNull(s.PlayCard("hand-player-1", "table"));
                    played++;
                }
            }
            Assert.Equal(12, played);
            Assert.True(s.WaitFor(() => Application.loadedLevelName == "Game_Score", 120));
        }
    }
}
