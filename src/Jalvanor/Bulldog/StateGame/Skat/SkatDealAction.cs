using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Skat {
	
	/// <summary>
	/// This action handles the dealing of the Game.
	/// </summary>
	public class SkatDealAction : DealAction {

		/// <summary>
		/// Occurs when a new group of dealt cards has reached its destination.
		/// </summary>
		public event Action<GameAction, CardRegion, int> OnDealCardGroup;

		/// <summary>
		/// Occurs when a new card has reached its destination.
		/// </summary>
		public event Action<GameAction, CardRegion> OnDealCard;

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public SkatDealAction() {}

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			CardGame game = currentState.GameData;
			SkatDealState info = currentState as SkatDealState;
			if (info == null) {
				throw new ArgumentException("The given state could not be parsed, SkatDealAction is probably not called from the SkatDealState", "currentState");
			}
			// The sim flag goes to StartCoroutine too, which decides how the dealing coroutine is
			// run in a simulation.
			StartCoroutine(DealCards(game, info, sim), sim);
		}

		// Handle the dealing
		private IEnumerator DealCards(CardGame game, SkatDealState info, bool sim) {
			// Activate dealer name
			if (game.Dealer != null) {
				game.ActivatePlayer(game.Dealer, true);
			}

			CardRegion deck = info.FromRegion;
			bool hasDealtSkat = false;

			// The skat is dealt only once, right after the first pattern group has gone to every
			// hand; with the 3, 4, 3 pattern that is after each hand holds 3 cards.
			for(int i = 0; i < info.DealTimes; i++) {
				foreach(int deal in info.DealPattern) {
					foreach(CardRegion region in info.ToRegions) {

						if(OnDealCardGroup != null) OnDealCardGroup(this, region, deal);

						yield return Deal(deal, deck, region, info, game);
						yield return WaitForSeconds(info.DelayBetweenEachRegion);
					}
					// Not the biggest fan of this, there should be a better way to deal this thing
					// The problem is that it deals the skat after 3 and 4 cards have been dealt
					// This adds some complexity to the process since we need to know if we've dealt the skat once
					if(! hasDealtSkat) {
						yield return Deal(info.SkatCardAmount, deck, info.SkatRegion, info, game);
						hasDealtSkat = true;
					}
				}
			}

			FinishDeal(game, info);
		}

		// Deal the specified amount of cards to the specified regions.
		private IEnumerator Deal(int amount, CardRegion fromRegion, CardRegion toRegion, SkatDealState info, CardGame game) {
			for(int card = 0; card < amount; card++) {
				// Cards come from the end of the deck list; when the deck runs out the remaining
				// steps skip without waiting, so a short deck deals fewer cards.
				if(fromRegion.Cards.Count > 0) {
					fromRegion.Cards.Last().Region = toRegion;
					if(OnDealCard != null) OnDealCard(this, fromRegion);
					yield return WaitForSeconds(info.DelayBetweenEachCard);
				}
			}
		}

		// When dealing is done
		private void FinishDeal(CardGame game, SkatDealState info) {
			
			// An empty or missing NextPlayers list leaves nobody active.
			if (info.NextPlayers == null || info.NextPlayers.Count == 0) {
				game.DeactivateAllPlayers();
			} else {
				game.ActivatePlayers(info.NextPlayers, true);
			}
			
			ReturnState(info.NextState);
		}
	}
}
