/*
 * Deals cards from a DealState's source region into its target regions as a timed coroutine,
 * raising an event before each group and after each card. When the pattern is done, any leftover
 * cards go to an optional rest region. Both the normal end and an early exit on an empty deck go
 * through FinishDeal, which sets the active players and returns the next state.
 */
using System;
using System.Collections;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public class DealAction : TimedAction
	{
		/// <summary>
		/// Raised before each group with the target region and the count the pattern asks for, even
		/// if the deck empties partway through that group.
		/// </summary>
		public event Action<GameAction,CardRegion, int> OnDealCardGroup;
		public event Action<GameAction,CardRegion> OnDealCard;
		
		public DealAction() {}
		
		public override void Execute (
			GameState currentState, GamePlayer player, bool sim)
		{
			CardGame game = currentState.GameData;
			DealState info = currentState as DealState;
			if(info == null) throw new ArgumentException("The given state could not be parsed, DealAllCardsAction is probably not called from the DealState", "currentState");
			StartCoroutine(DealCards(game, info), sim);
		}
		
		private IEnumerator DealCards(CardGame game, DealState info)
		{
			if(game.Dealer != null) game.ActivatePlayer(game.Dealer);
			
			CardRegion deck = info.FromRegion;
			// Loops run in the order repeat, pattern entry, region. With DealTimes 1, pattern [3,
			// 2] and regions A and B, A gets 3, then B 3, A 2 and B 2, each card taken from the
			// end of the deck's list.
			for (int i = 0; i < info.DealTimes; i ++) {
				foreach (int deal in info.DealPattern) {
					foreach (CardRegion region in info.ToRegions) {
						if(OnDealCardGroup != null) OnDealCardGroup(this, region, deal);
						for (int j = 0; j < deal; j++) {
							if (deck.Cards.Count > 0) {
								deck.Cards.Last().Region = region;	
								if(OnDealCard != null) OnDealCard(this, region);
								yield return WaitForSeconds(info.DelayBetweenEachCard);
							}
							else {
								// An empty deck ends the deal at once, so the remaining groups,
								// the region delay and the rest region are all skipped.
								FinishDeal(game, info);
								yield break;
							}
						}
						yield return WaitForSeconds(info.DelayBetweenEachRegion);
					}
				}
			}

			if(info.RestRegion != null) {
				while (deck.Cards.Count > 0) {
					deck.Cards.Last().Region = info.RestRegion;
				}	
			}	
			
			FinishDeal(game, info);
		}
		
		private void FinishDeal(CardGame game, DealState info)
		{
			// A null or empty NextPlayers deactivates everyone; otherwise exactly those players
			// become active before the next state is returned.
			if(info.NextPlayers == null || info.NextPlayers.Count == 0) 
				game.DeactivateAllPlayers();
			else 
				game.ActivatePlayers(info.NextPlayers);
			ReturnState(info.NextState);
		}
	}
}
