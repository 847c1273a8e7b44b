/*
 * An action for a player scoring one of their weis. Execute hands the weis to ScoreWeis, then
 * checks CanScoreWeis for entries still belonging to that player. If any remain, the flow returns
 * to SelectedScoreWeisPlayerState; otherwise all players are deactivated and the flow moves to
 * TableFullState. Serialization, equality and hashing work as in AnnounceWeisAction: the kind name
 * plus the first card id, restored through the game's GetWeis.
 */
using System;

using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;

using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class ScoreWeisAction : GameAction
	{

		/// <summary>
		/// Null after the parameterless constructor, and after a load whose data has no "weis" key.
		/// </summary>
		private SchieberJassWeis _weis;

		/********************************************/

		/*!
     * \brief default constructor
     */
		public ScoreWeisAction()
		{
			_weis = null;
		}

		public ScoreWeisAction(SchieberJassWeis weis)
		{
			_weis = weis;
		}
		/********************************************/


		public SchieberJassWeis Weis
		{
			get { return _weis; }
		}

        //-----------------------------------------

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            // ScoreWeis runs first, so the check below sees the game as it is after scoring.
            game.ScoreWeis(player, Weis);
            // For example, if the player had two entries and scoring removed one, the count is 1 >
            // 0 and the same player stays active for another score.
            if (game.CanScoreWeis.FindAll(value => value.Player.Equals(player)).Count > 0) {
                ReturnState(new SelectedScoreWeisPlayerState(game));
            }
            else {
                // This player has nothing left to score, so every player is deactivated before
                // TableFullState.
                game.DeactivateAllPlayers();
                ReturnState(new TableFullState(game));
            }
        }

        public override bool Equals(GameAction other) {
            ScoreWeisAction castOther = other as ScoreWeisAction;
            if (castOther == null)
                return false;

            // Both actions without a weis are equal; if only this side has none, they differ.
            if (Weis == null && castOther.Weis == null)
                return true;

            if (Weis == null)
                return false;

            return Weis.Equals(castOther.Weis);
        }

        public override int GetHashCode() {
            if (_weis != null) {
                // Computes (base * 397) ^ weis hash, the same scheme as AnnounceWeisAction.
                return base.GetHashCode() * 397 ^ _weis.GetHashCode();
            }
            return base.GetHashCode();
        }

        public override CobraObject ToCobraObject()
        {
            CobraObject obj = base.ToCobraObject();
            // A weis with no cards is not written, because the first card's id is needed to find
            // it again.
            if (Weis != null && Weis.Cards != null && Weis.Cards.Count > 0) {
                obj.Put("weis", SchieberJassWeis.ToName(Weis.Weis));
                obj.Put("card-id", Weis.Cards[0].Data.Id);
            }
            return obj;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            // The cast assumes the game is a SchieberJassGame; without the "weis" key, _weis keeps
            // its current value.
            if (data.ContainsKey("weis")) {
                _weis = (game as SchieberJassGame).GetWeis(
                    SchieberJassWeis.FromName(data.GetString("weis")),
                    data.GetString("card-id"));
            }
        }

        public override string ToString()
        {
            if (Weis != null)
            {
                string result = Weis.Player + " - " + Weis.Weis;
                foreach (Card card in Weis.Cards)
                {
                    result += " - " + card.Data.Id;
                }
                return result;
            }
            return "null";
        }

	}
}
