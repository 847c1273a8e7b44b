/*
 * An action that chooses a trump suit or, with SUIT.NONE, passes on the choice. Execute sets TRUMP
 * mode and the suit, calls CheckStock, then branches. NONE activates the first other member of the
 * acting player's team and returns to BiddingState; any real suit moves to PlayState. The suit is
 * serialized under "trump" by its SuitHelper name and is the only value compared by Equals.
 */
using System;

using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Bulldog.Game.Jass.Model;


namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class TrumpAction : GameAction
	{
		/// <summary>
		/// Defaults to SUIT.NONE, which Execute treats as a pass.
		/// </summary>
		private SUIT trumpSuit;

		/********************************************/

		/*!
     * \brief default constructor
     */
		public TrumpAction()
		{
			trumpSuit = SUIT.NONE;
		}

		public TrumpAction(SUIT trump)
		{
			trumpSuit = trump;
		}
		/********************************************/


		public SUIT TrumpSuit
		{
			get { return trumpSuit; }
		}

        //-----------------------------------------

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            game.TrumpMode = TRUMPMODE.TRUMP;
            game.Trump = trumpSuit;
            game.CheckStock();

            // This reads game.Trump after CheckStock, so the branch uses the value stored on the
            // game after that call.
            if (game.Trump == SUIT.NONE) {
                GameTeam team = game.GetTeam(player);
                // For example, with team [A, B] and A passing, A is skipped and B is activated for
                // bidding. A one-member team activates nobody.
                for (int i = 0; i < team.PlayerList.Count; i++) {
                    if (!team.PlayerList[i].Equals(player)) {
                        game.ActivatePlayer(team.PlayerList[i], true);
                        break;
                    }
                }
                ReturnState(new BiddingState(game));
            }
            else {
                ReturnState(new PlayState(game));
            }
        }

        public override bool Equals(GameAction other) {
            TrumpAction castOther = other as TrumpAction;
            if (castOther == null)
                return false;

            // Only the suit is compared, not any base data.
            return this.trumpSuit == castOther.trumpSuit;
        }

        public override int GetHashCode() {
            int result = base.GetHashCode();
            // Computes (base * 397) ^ suit hash.
            result = result * 397 ^ trumpSuit.GetHashCode();
            return result;
        }

        public override CobraObject ToCobraObject() {
            CobraObject obj = base.ToCobraObject();
            obj.Put("trump", SuitHelper.NameFromSuit(trumpSuit));
            return obj;
        }

        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);
            // Needs a "trump" key, which ToCobraObject always writes.
            trumpSuit = SuitHelper.SuitFromName(data.GetString("trump"));
        }

        public override string ToString() {
            return SuitHelper.NameFromSuit(trumpSuit);
        }
	}
}
