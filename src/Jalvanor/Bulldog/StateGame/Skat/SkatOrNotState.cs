/*
 * Offers two TakeSkatAction choices, built with false and with true, to whichever player asks.
 * FromCobraObject restores the base state and rebinds to the given game, which the cast requires
 * to be a SkatGame.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatOrNotState : GameState
	{
		private SkatGame game;
		
		public SkatOrNotState ()
		{
			game = null;
		}
		
		public SkatOrNotState (SkatGame game)
		{
			this.game = game;
		}

		public override CardGame GameData {
			get {
				return game;
			}
		}

		public override List<GameAction> GetPossibleActions (GamePlayer p)
		{
			List<GameAction> ret = new List<GameAction>();
			ret.Add(new TakeSkatAction(false));
			ret.Add(new TakeSkatAction(true));
			
			return ret;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (SkatGame)game;
		}

	}
}
