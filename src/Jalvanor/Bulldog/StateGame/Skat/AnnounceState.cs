/*
 * Offers four announce choices to any player through GetPossibleActions: one AnnounceAction with
 * no flag set, and one for each of its three flags on its own. The SkatGame comes from the
 * constructor or, after saved data is loaded, from FromCobraObject.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class AnnounceState : GameState
	{
		private SkatGame game;
		
		public AnnounceState() : base() {
			this.game = null;
		}
		
		public AnnounceState(SkatGame game) : base() {
			this.game = game;
		}
		
		public override CardGame GameData { 
			get { return game; }
		}
		
		#region implemented abstract members of GameState
		
		public override List<GameAction> GetPossibleActions(GamePlayer p) {
			List<GameAction> ret = new List<GameAction>();
			ret.Add(new AnnounceAction(false, false, false));
			ret.Add(new AnnounceAction(true, false, false));
			ret.Add(new AnnounceAction(false, true, false));
			ret.Add(new AnnounceAction(false, false, true));
			return ret;
		}

		#endregion
		
		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			// The cast assumes the loaded game is a SkatGame; any other CardGame throws an
			// InvalidCastException here.
			this.game = (SkatGame)game;
		}
	}
}
