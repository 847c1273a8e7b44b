using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Manager;

using JalvaNor.Cobra.StateGame.General.Controller;



namespace JalvaNor.Bulldog.StateGame.Rummy {
	/*!
	 * \brief Rummy Deal Action
	 *
	 * This action will perform animated deal actions, assigning cards to a specified set of regions over a timing schedule defined by RummyDealState.
	 */
	public class RummyDealAction : DealAction {
		public event Action<GameAction, CardRegion, int> OnDealCardGroup;

		public event Action<GameAction, CardRegion> OnDealCard;

		public RummyDealAction() {
		}

		//This action actually deals out the cards
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			CardGame game = currentState.GameData;

			//Make sure that the given state is the one belonging to this action, otherwise we're not sure which regions to deal to
			RummyDealState info = currentState as RummyDealState;
			if (info == null) {
				// A deal needs the source region, target regions and timing from RummyDealState,
				// so any other state is rejected.
				throw new ArgumentException("The given state could not be parsed, RummyDealAction is probably not called from the RummyDealState", "currentState");
			}

			//Start the deal animation
			StartCoroutine(DealCards(game, info, sim), sim);
		}

		//This 'animation' will iterate through the deal cycle
		private IEnumerator DealCards(CardGame game, RummyDealState info, bool sim) {

			// make the dealer stand out
			if (game.Dealer != null) {
				game.ActivatePlayer(game.Dealer, true);
			}

			CardRegion deck = info.FromRegion;

			//Per iteration of the specified dealtimes
			for (int i = 0; i < info.DealTimes; i++) {

				//Iterate over the deal pattern (Example: [2,2,2,2,1] will give 2 cards to player 1, 2 cards to player 2 etc and lastly 1 card to player 5)
				foreach (int dealAmount in info.DealPattern) {
					//Iterate over the regions to deal to
					foreach (CardRegion region in info.ToRegions) {
						//First deal the groups of cards to the regions
						if (OnDealCardGroup != null)
							OnDealCardGroup(this, region, dealAmount);

						//Then deal the individual cards
						for (int j = 0; j < dealAmount; j++) {
							//Move N cards/Last n cards to region
							if (deck.Cards.Count > 0) {
								// Each card is taken from the end of the deck's list; assigning
								// Region moves it, so the deck shrinks by one per step.
								deck.Cards.Last().Region = region;
								if (OnDealCard != null)
									OnDealCard(this, region);
								yield return WaitForSeconds(info.DelayBetweenEachCard);
							} else {
								// An empty deck ends the deal early and still hands control on, so
								// a short deck never stalls the state machine.
								FinishDeal(game, info);
								yield break;
							}
						}

						//Wait before dealing to the next region
						yield return WaitForSeconds(info.DelayBetweenEachRegion);
					}
				}
			}

			//Deal the top card of the deck to the discard pile
			deck.Cards.Last().Region = game.GetRegion("discard-pile");
            // After the deal loop the deck must hold at least one card here, because Last() throws
            // on an empty sequence.
            yield return WaitForSeconds(info.DelayBetweenEachCard);
			// Setting Region removes the card from the deck, so this loop ends once every
			// remaining card is in the stock pile; First() keeps the deck order.
			while (deck.Cards.Count > 0) {
				deck.Cards.First().Region = game.GetRegion("stock-pile");
			}

			// Reached only when the deck did not run out mid-deal, because that path already
			// finished through the early exit.
			FinishDeal(game, info);
        }

		//Move to the next part of the state machine
		private void FinishDeal(CardGame game, RummyDealState info) {
			// return back the starting player to current
			if (info.NextPlayers == null || info.NextPlayers.Count == 0) {
				// With no next players, every player is deactivated rather than leaving the dealer
				// highlighted.
				game.DeactivateAllPlayers();
			} else {
				game.ActivatePlayers(info.NextPlayers, true);
			}

			ReturnState(info.NextState);
        }
	}
}
