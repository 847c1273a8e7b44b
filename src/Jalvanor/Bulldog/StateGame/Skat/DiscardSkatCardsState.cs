/*
 * Offers one discard action per card in the player's hand, each moving that single card toward the
 * skat region. Unlike the other Skat states, it carries extra state, discardOneMore. That flag is
 * handed to every action, and it is written to and read back from the saved CobraObject, so a
 * reloaded state behaves the same.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class DiscardSkatCardsState : GameState
	{
		private bool discardOneMore;
		private SkatGame game;
		
		/// <summary>
		/// discardOneMore stays false with this constructor until FromCobraObject reads it.
		/// </summary>
		public DiscardSkatCardsState() : base() {
			this.game = null;
		}
		
		public DiscardSkatCardsState(SkatGame game, bool discardOneMore) : base() {
			this.game = game;
			this.discardOneMore = discardOneMore;
		}
		
		public override CardGame GameData { 
			get { return game; }
		}
		
		#region implemented abstract members of GameState
		
		public override List<GameAction> GetPossibleActions(GamePlayer p) {
			List<GameAction> ret = new List<GameAction>();
			CardRegion skat = game.SkatRegion;
			foreach(Card c in game.GetRegion("hand", p).Cards) {
				ret.Add(new DiscardSkatCardAction(new List<Card>(){ c }, skat, discardOneMore));
			}
			return ret;
		}
		
		public override CobraObject ToCobraObject()
		{
			CobraObject data = base.ToCobraObject ();
			data.Put("discardOneMore", discardOneMore);
			return data;
		}
		
		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (SkatGame)game;
			discardOneMore = data.GetBool("discardOneMore");
		}

		#endregion
	}
}
