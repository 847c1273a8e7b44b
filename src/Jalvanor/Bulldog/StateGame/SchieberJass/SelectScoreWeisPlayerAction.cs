/*
 * Chooses which player scores weis next, then moves to SelectedScoreWeisPlayerState. If the game
 * has a winning weis, its owner is activated. Otherwise, the first player in Players order with
 * any entry in CanScoreWeis is activated.
 */
using System;

using JalvaNor.Bulldog.Game.Jass.Model;

using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Model;
using JalvaNor.Cobra.Game.Controller;


namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SelectScoreWeisPlayerAction : GameAction
	{

		/********************************************/

		/*!
     * \brief default constructor
     */
		public SelectScoreWeisPlayerAction()
		{
		}


		/********************************************/

        //-----------------------------------------

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            if (game.WinningWeis != null) {
                game.ActivatePlayer(game.WinningWeis.Player, true);
            }
            else {
                foreach (GamePlayer weisPlayer in game.Players) {
                    // Since C# 5 each foreach iteration has its own variable, so the lambda tests
                    // the current weisPlayer.
                    if (game.CanScoreWeis.FindAll(value => value.Player.Equals(weisPlayer)).Count > 0) {
                        game.ActivatePlayer(weisPlayer, true);
                        // The break keeps the activation to one player, the first in list order.
                        break;
                    }
                }
            }
            // If no player has a scorable weis, nobody is activated here, but the state still
            // changes.
            ReturnState(new SelectedScoreWeisPlayerState(game));
        }

        public override bool Equals(GameAction other) {
            SelectScoreWeisPlayerAction castOther = other as SelectScoreWeisPlayerAction;
            if (castOther == null)
                return false;

            return true;
        }

	}

}
