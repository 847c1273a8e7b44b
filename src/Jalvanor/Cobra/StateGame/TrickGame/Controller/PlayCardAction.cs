/*
 * Plays cards into a region through the CardAction base, then decides whether the trick is
 * complete. Once the target region holds at least as many cards as there are players, everyone is
 * deactivated and a TableFullState takes over with the preset players. Otherwise the next player
 * is activated and another PlayCardState follows.
 */
using JalvaNor.Cobra.Game.Model;

using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.StateGame.TrickGame.Controller
{
	public class PlayCardAction : CardAction
	{
		/// <summary>
		/// Passed on to TableFullState, left null by the two-argument constructor, and serialized
		/// only when set.
		/// </summary>
		private IList<GamePlayer> playersToActivateOnTableFull;

		public PlayCardAction () {}

		public PlayCardAction (Card card, CardRegion region) : base(card, region) {}

		public PlayCardAction (Card card, CardRegion region, GamePlayer playerToActivateOnTableFull) 
			: this(card, region, new List<GamePlayer>() { playerToActivateOnTableFull }) {}

		public PlayCardAction (Card card, CardRegion region, IList<GamePlayer> playersToActivateOnTableFull) 
			: base(card, region) {
			this.playersToActivateOnTableFull = playersToActivateOnTableFull;
		}
		
		public override void Execute (JalvaNor.Cobra.Game.Controller.GameState currentState, GamePlayer player, bool sim)
		{
			base.Execute(currentState, player, sim);		
			CardGame game = currentState.GameData;
			
			// Counts cards in the target region after the base Execute has run. With four players,
			// a region holding four cards leads to TableFullState and one holding three passes the
			// turn on.
			if (ToRegion.Cards.Count >= game.Players.Count) 
			{
				game.DeactivateAllPlayers();
				ReturnState(new TableFullState(game, playersToActivateOnTableFull));
			}
			else
			{
				// GetNextPlayer decides who plays next, and play stays in PlayCardState until the
				// table fills.
				game.ActivatePlayer(game.GetNextPlayer());
				ReturnState(new PlayCardState(game));
			}
		}

		public override CobraObject ToCobraObject ()
		{
			CobraObject result = base.ToCobraObject();
			if(playersToActivateOnTableFull != null) {
				int[] temp = new int[playersToActivateOnTableFull.Count];
				for(int i = 0; i < playersToActivateOnTableFull.Count; i ++)
					temp[i] = playersToActivateOnTableFull[i].Data.Id();
				result.Put("player-list", temp);
			}
			return result;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			if(data.ContainsKey("player-list")) {
				playersToActivateOnTableFull = new List<GamePlayer>();
				int[] temp = data.GetIntArray("player-list");
				for(int i = 0; i < temp.Length; i ++) {
					int playerId = temp[i];
					GamePlayer player = game.Players.Find(p => p.Data.Id() == playerId);
					playersToActivateOnTableFull.Add(player);
				}
			}
		}
		
		/// <summary>
		/// The log records each played card as text together with the target region's id.
		/// </summary>
		public override JSONObject ToJSONObject(CardGame game)
		{
			JSONObject result = base.ToJSONObject(game);
			JSONObject cards = new JSONObject();
			foreach(Card c in this.CardList)
				cards.Add(c.ToString());
			result.AddField("cards", cards);
			result.AddField("region", ToRegion.Id);
			return result;
		}
	}
}
