/*
 * A game action that carries one Schieber Jass weis announced by a player. Executing it records
 * the weis on the game through AnnounceWeis and then moves to an AnnouncedWeisState. For
 * serialization the weis is reduced to its kind name and the id of its first card. On load, the
 * game's GetWeis finds the matching weis again from those two values. Equality and hashing follow
 * the carried weis, and two actions without a weis count as equal.
 */
using System;

using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Core.Model;


namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class AnnounceWeisAction : GameAction
	{

		/// <summary>
		/// May be null: both the parameterless constructor and a load without a "weis" key leave it
		/// unset.
		/// </summary>
		private SchieberJassWeis _weis;

		/********************************************/

		/*!
     * \brief default constructor
     */
		public AnnounceWeisAction()
		{
			_weis = null;
		}

		public AnnounceWeisAction(SchieberJassWeis weis)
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
            // The state's game data must be a SchieberJassGame; otherwise the as-cast gives null
            // and the call below throws a NullReferenceException.
            SchieberJassGame game = currentState.GameData as SchieberJassGame;
            game.AnnounceWeis(player, _weis);
            // The next state is an AnnouncedWeisState whatever weis was carried, including null.
            ReturnState(new AnnouncedWeisState(game));
        }

        public override bool Equals(GameAction other) {
            AnnounceWeisAction castOther = other as AnnounceWeisAction;
            if (castOther == null)
                return false;

            // Two actions without a weis are equal. If only this one lacks a weis, the next check
            // makes them unequal.
            if (Weis == null && castOther.Weis == null)
                return true;

            if (Weis == null)
                return false;

            return Weis.Equals(castOther.Weis);
        }

        public override int GetHashCode() {
            if (_weis != null) {
                // Since * binds tighter than ^, this computes (base * 397) ^ weis hash.
                return base.GetHashCode() * 397 ^ _weis.GetHashCode();
            }
            return base.GetHashCode();
        }

        public override CobraObject ToCobraObject()
        {
            CobraObject obj = base.ToCobraObject();
            // Only a weis with at least one card is written. Otherwise the object has no "weis"
            // key, and loading leaves the field null.
            if (Weis != null && Weis.Cards != null && Weis.Cards.Count > 0) {
                obj.Put("weis", SchieberJassWeis.ToName(Weis.Weis));
                // Only the first card's id is stored, so GetWeis must identify the weis from its
                // kind plus that one id.
                obj.Put("card-id", Weis.Cards[0].Data.Id);
            }
            return obj;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            // This key check pairs with ToCobraObject. The game must be a SchieberJassGame here,
            // or the as-cast gives null.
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
                // For example, player P with kind K and cards a and b gives "P - K - a - b".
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
