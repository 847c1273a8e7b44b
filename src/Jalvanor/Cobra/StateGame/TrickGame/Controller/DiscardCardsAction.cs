/*
 * Closes a trick: finds the winning card on the table, waits a second and moves every table card
 * to a discard region. It then either finishes the game or starts another PlayCardState. The
 * discard target and the players to activate can be preset, and otherwise both follow the trick's
 * winner. The game passed in is cast to ITrickGame.
 */
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using System.Collections;
using JalvaNor.Cobra.Game.Manager;
using UnityEngine;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Model;

namespace JalvaNor.Cobra.StateGame.TrickGame.Controller
{
	public class DiscardCardsAction : TimedAction
	{
		private CardRegion toRegion;
		/// <summary>
		/// When null, only the trick winner is activated for the next trick.
		/// </summary>
		private IList<GamePlayer> playersToActivateOnTableFull;
		
		public DiscardCardsAction () {}

		public DiscardCardsAction (IList<GamePlayer> playersToActivateOnTableFull, CardRegion toRegion)
		{
			this.playersToActivateOnTableFull = playersToActivateOnTableFull;
			this.toRegion = toRegion;
		}
		
		public override void Execute (GameState currentState, GamePlayer player, bool sim)
		{
			StartCoroutine(DiscardCards(currentState.GameData), sim);
		}
		
		private IEnumerator DiscardCards(CardGame game)
		{
			ITrickGame trickGame = (ITrickGame) game;
			// The winner is computed before any card moves, since the table is emptied below.
			Card winningCard = trickGame.CalculateWinningCard(trickGame.Table.Cards);
			GamePlayer winningPlayer = winningCard.Owner;
			CardRegion discard = (toRegion != null) ? toRegion: trickGame.GetPlayerDiscardPile(winningPlayer);

            yield return WaitForSeconds(1);

			// Always takes index 0, and the loop ends only once the table's card list is empty.
			while (trickGame.Table.Cards.Count > 0) {
				trickGame.Table.Cards[0].Region = discard;
			}
			
			// A finished game deactivates everyone and pauses two seconds before the
			// FinishedState. Otherwise the next trick begins with no further delay.
			if(trickGame.Finished) {
				game.DeactivateAllPlayers();
                yield return WaitForSeconds(2);
				ReturnState(new General.Controller.FinishedState(game));
			}
			else {
				if (playersToActivateOnTableFull != null)
					game.ActivatePlayers(playersToActivateOnTableFull);
				else
					game.ActivatePlayer(winningPlayer);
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
			if(toRegion != null) {
				result.Put("to-region", toRegion.ToCobraObject());
			}
			return result;
		}
		
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			// Missing keys leave the fields null, which restores the defaults: the winner is
			// activated and discards go to the winner's pile.
			if(data.ContainsKey("player-list")) {
				playersToActivateOnTableFull = new List<GamePlayer>();
				int[] temp = data.GetIntArray("player-list");
				for(int i = 0; i < temp.Length; i ++) {
					int playerId = temp[i];
					GamePlayer player = game.Players.Find(p => p.Data.Id() == playerId);
					playersToActivateOnTableFull.Add(player);
				}
			}
			if(data.ContainsKey("to-region"))
				toRegion = CardRegion.FromCobraObject(data.GetObject("to-region"), game);
		}
		
		public override JSONObject ToJSONObject(CardGame game)
		{
			JSONObject result = base.ToJSONObject(game);
			// The winning card is recomputed from the table at call time, so the logged winner,
			// user key and AI id reflect the table as it is when this runs.
			ITrickGame trickGame = (ITrickGame) game;
			Card winningCard = trickGame.CalculateWinningCard(trickGame.Table.Cards);
			result.AddField("winning_card", winningCard.ToString());
			if(winningCard.Owner.Data.User != null)
				result.AddField("user-key", winningCard.Owner.Data.User.Key);
			if(winningCard.Owner.Data.IsAI())
				result.AddField("ai", winningCard.Owner.Data.Id());
			return result;
		}
	}
}
