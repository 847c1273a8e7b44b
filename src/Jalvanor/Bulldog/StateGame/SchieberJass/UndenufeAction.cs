/*
 * A trump choice action that sets the trump mode to UNDENUFE and goes straight to PlayState
 * without touching the trump suit. It carries no data, so it serializes only base fields. It
 * equals any other UndenufeAction and prints a fixed name.
 */
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Controller;


using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class UndenufeAction : GameAction
	{

		/********************************************/

		/*!
     * \brief default constructor
     */
		public UndenufeAction()
		{
		}


		/********************************************/

        //-----------------------------------------

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            // Only the mode changes; game.Trump keeps whatever value it already held.
            game.TrumpMode = TRUMPMODE.UNDENUFE;
            ReturnState(new PlayState(game));
        }

        public override bool Equals(GameAction other) {
            // This is a type test only, since no fields need comparing.
            UndenufeAction castOther = other as UndenufeAction;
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
            return "Undenufe";

        }

	}

}
