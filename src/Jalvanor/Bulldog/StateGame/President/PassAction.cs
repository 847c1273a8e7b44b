/*
 * President pass: records the pass, then either ends the trick or moves play to the next player
 * with cards.
 */
using System.Linq;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President {
    public class PassAction : GameAction {
        public PassAction() : base() { }

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            PresidentGame presidentGame = currentState.GameData as PresidentGame;
            presidentGame.PlayerPass(player);

            GamePlayer nextPlayer = presidentGame.GetNextPlayerWithCards();

            GamePlayer lastPlayedPlayer = null;
            CardRegion table = presidentGame.GetRegion("table");
            if (table.Cards.Count > 0) {
                lastPlayedPlayer = table.Cards.Last().Owner;
            }

            // The trick ends when the next player with cards laid the top table card or has
            // already passed; all players are deactivated and DiscardState clears the table. With
            // an empty table, lastPlayedPlayer stays null.
            if (nextPlayer == lastPlayedPlayer || presidentGame.PlayerPasses.Contains(nextPlayer)) {
                presidentGame.DeactivateAllPlayers();
                ReturnState(new DiscardState(presidentGame));
            } else {
                presidentGame.ActivatePlayer(nextPlayer, true);
                ReturnState(new PlayCardsState(presidentGame));
            }
        }
    }
}
