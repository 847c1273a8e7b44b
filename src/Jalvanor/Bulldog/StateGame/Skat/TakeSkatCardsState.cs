/*
 * Offers one TakeSkatCardsAction built from the current skat cards and the asking player's hand
 * region. The skat list is copied when the actions are requested, so later changes to the skat
 * region leave it unchanged. The game must be set, either by the constructor or by FromCobraObject
 * (which casts to SkatGame), before actions are requested.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class TakeSkatCardsState : GameState
	{
		private SkatGame game;
		
		public TakeSkatCardsState ()
		{
			game = null;
		}
		
		public TakeSkatCardsState (SkatGame game)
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
			
			List<Card> skat = new List<Card>(game.SkatRegion.Cards);
			ret.Add(new TakeSkatCardsAction(skat, game.GetRegion("hand", p)));
			
			return ret;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (SkatGame)game;
		}
	}
}
