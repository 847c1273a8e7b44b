/*
 * Builds a player's bidding choices from the game's possible bids, with the pass always first. A
 * human player in a real game sees every bid. Others get a capped list, and in a simulation that
 * list can shrink to the pass alone.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class BidState : GameState
	{
		private SkatGame game;
		
		public BidState() : base() {
			this.game = null;
		}
		
		public BidState(SkatGame game) : base() {
			this.game = game;
		}
		
		public override CardGame GameData { 
			get { return game; }
		}
		
		#region implemented abstract members of GameState
		
		public override List<GameAction> GetPossibleActions(GamePlayer p) {
			List<GameAction> ret = new List<GameAction>();
			List<int> possibleBids = game.GetPossibleBids(p);
			// count caps the list including the pass. With 2, a non-human player gets the pass
			// plus the first possible bid; for example, bids 18, 20, 22 give pass and 18. With 1,
			// only the pass remains.
			int count = 2;
			bool human = !game.IsSim && !p.IsAI;
			ret.Add(new BidAction(SkatGame.BID_PASS, game.BidValue));
			if(game.IsSim && game.StandingBidPlayer != null && p != SimPlayer)
				count = 1;
			
			foreach(int bidValue in possibleBids) {
				if(human || ret.Count < count)
					ret.Add(new BidAction(bidValue, game.BidValue));				
			}
			return ret;
		}

		#endregion
		
		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (SkatGame)game;
		}
	}
}
