/*
 * Starts a round. It checks weis, activates the opening player and moves to BiddingState. In round
 * 0, the owner of the card with id "1_hearts_seven" opens, and Dealer is then set from
 * GetPreviousPlayerCCW. In later rounds, the player after the current Dealer opens.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
    public class FirstPlayerAction : GameAction
    {
        public FirstPlayerAction() { }

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            // Runs before the opener is chosen, on every round start.
            game.CheckWeis();

            Debug.Log("Current round : " + game.CurrentRound);

            if (game.CurrentRound == 0) {
                game.ActivatePlayer(game.GetCard("1_hearts_seven").Owner, true);
                game.Dealer = game.GetPreviousPlayerCCW();
            }
            else game.ActivatePlayer(game.GetNextPlayerCCW(game.Dealer), true);

            ReturnState(new BiddingState(game));
        }

        public override bool Equals(GameAction other)
        {
            FirstPlayerAction action = other as FirstPlayerAction;
            if (action == null)
                return false;

            // Any two FirstPlayerAction instances are equal, since the action carries no data.
            return true;
        }
    }
}
