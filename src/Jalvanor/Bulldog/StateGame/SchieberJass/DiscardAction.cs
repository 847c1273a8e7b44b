/*
 * A timed action that clears a full trick from the table. It finds the winning card, waits one
 * second, and moves every table card onto the winner's discard pile. It then either finishes the
 * game or lets the trick winner lead. The work runs as a coroutine started with the sim flag, so
 * ReturnState is reached only after the waits.
 */
using System.Collections;
using System.Collections.Generic;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Model;
using JalvaNor.Cobra.StateGame.General.Controller;


namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
    public class DiscardAction : TimedAction
    {
        public DiscardAction()
        {
        }

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            StartCoroutine(DiscardCards(currentState.GameData as SchieberJassGame), sim);
        }

        IEnumerator DiscardCards(SchieberJassGame game) {
            ITrickGame trickGame = game;
            // The winner is computed before any card leaves the table, because the calculation
            // needs the whole trick.
            Card winningCard = trickGame.CalculateWinningCard(trickGame.Table.Cards);
            GamePlayer winningPlayer = winningCard.Owner;
            CardRegion discard = trickGame.GetPlayerDiscardPile(winningPlayer);
            yield return WaitForSeconds(1.0f);
            // Termination relies on each Region assignment taking the card out of Table.Cards, so
            // index 0 reaches the next card until the table is empty.
            while (trickGame.Table.Cards.Count > 0) {
                trickGame.Table.Cards[0].Region = discard;
            }
            if (trickGame.Finished) {
                // The last trick winner is recorded before the two-second pause and the switch to
                // FinishedState.
                game.LastTrickWinner = winningPlayer;
                game.DeactivateAllPlayers();
                yield return WaitForSeconds(2f);
                ReturnState(new FinishedState(game));
            } else {
                // The trick winner leads the next trick.
                game.ActivatePlayer(winningPlayer, true);
                ReturnState(new PlayState(game));
            }
        }

	}

}
