/*
 * A trump choice action that sets the game's trump mode to OBENABE and moves straight to play. It
 * has no fields of its own, so serialization is left entirely to the base class. Every instance
 * equals any other ObenabeAction, and ToString returns a fixed name.
 */
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Controller;

using JalvaNor.Bulldog.Game.Jass.Model;


namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class ObenabeAction : GameAction
	{

		/********************************************/

		/*!
     * \brief default constructor
     */
		public ObenabeAction()
		{
		}


		/********************************************/

        //-----------------------------------------

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            // Only the mode is set; game.Trump is left as it was, unlike in TrumpAction.
            game.TrumpMode = TRUMPMODE.OBENABE;
            // No further bidding follows this choice; play starts at once.
            ReturnState(new PlayState(game));
        }

        public override bool Equals(GameAction other) {
            ObenabeAction castOther = other as ObenabeAction;
            if (castOther == null)
                return false;

            return true;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override CobraObject ToCobraObject() {
            return base.ToCobraObject();
        }

        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
        }

        public override string ToString() {
            return "Obenabe";

        }

	}

}
