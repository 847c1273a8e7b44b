/*
 * The terminal state: IsFinal is true and no actions are offered. Restoring it only adds setting
 * the game reference to the base behaviour.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public class FinishedState : GameState
	{
		private CardGame game;
		
		public FinishedState() {}

		public FinishedState(CardGame game)
		{
			this.game = game;
		}

		public override CardGame GameData {
			get {
				return game;
			}
		}

		public override bool IsFinal {
			get {
				return true;
			}
		}

		/** {@inheritDoc} */
		public override List<GameAction> GetPossibleActions (GamePlayer p)
		{
			// Null rather than an empty list, so callers asking a final state for actions get
			// null.
			return null;
		}
		
		/** {@inheritDoc} */
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			this.game = game;
		}
	}
}
