/*
 * Timed President action that clears a finished trick. As a coroutine, it waits one second, moves
 * every table card to the discard pile, resets passes, and gives the lead to the trick's winner
 * before returning to PlayCardsState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President {
    public class DiscardAction : TimedAction {
        public DiscardAction() : base() { }

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            StartCoroutine(DiscardCards(currentState.GameData), sim);
        }

        IEnumerator DiscardCards(CardGame game) {
            PresidentGame presGame = game as PresidentGame;

            CardRegion table = presGame.GetRegion("table");
            CardRegion discard = presGame.GetRegion("discard-pile");

            // The winner is the owner of the top table card, read before the table is emptied.
            GamePlayer winningPlayer = table.Cards.Last().Owner;

            yield return WaitForSeconds(1f);

            // Always moves index 0; the loop relies on each region change taking that card off the
            // table.
            while (table.Cards.Count > 0) {
                table.Cards[0].Region = discard;
            }

            presGame.ResetPasses();

            // Determine who's turn it is.
            if (presGame.GetRegion("hand", winningPlayer).Cards.Count > 0) {
                presGame.ActivatePlayer(winningPlayer, true);
            } else {
                presGame.ActivatePlayer(presGame.GetNextPlayerWithCards(winningPlayer), true);
            }
            ReturnState(new PlayCardsState(presGame));
        }
    }
}
