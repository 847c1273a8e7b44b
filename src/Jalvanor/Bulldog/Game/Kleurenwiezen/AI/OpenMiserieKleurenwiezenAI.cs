/*
 * Chooses cards for the opponents of an open misery bid, overriding the misery AI it extends.
 * Players outside the pass team are handed to the base class, while pass-team players get a lead
 * or follow card here. Both paths first check whether the acting hand has dropped below 13 cards
 * and defer to the base logic until then; after that they read the misery player's hand directly.
 * Leading makes one pass over every suit to fill lookup lists, then tries rules in a fixed order
 * until one returns a card. Following branches on the led suit and the trick state into three
 * chained helpers, part1 falling to part2 and part2 to part3, all keyed on the current winning
 * card.
 */
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
	/// <method name='AI logic' type='open_miserie'>
	/// a rework (based on miserie) to play with less randomness and more logic
	/// </method>
	public class OpenMiserieKleurenwiezenAI : MiserieKleurenwiezenAI
	{
		/// <summary>
		/// Only logs; the hands and seats are read afresh from the base fields (bids, ccgManager,
		/// miserePlayer, ai) on each call.
		/// </summary>
		public OpenMiserieKleurenwiezenAI(KleurenwiezenAI ai, BidWrapper bids, ClassicCardGameManager ccgManager) : base(ai, bids, ccgManager) {
			Log ("open miserie (gebaseeerd op miserie)");
		}

		/// <summary>
		/// bids.InPassTeam decides whether p plays against the misery player; for such a player an
		/// empty table means p leads, otherwise p follows.
		/// </summary>
		public override IRegionObject GetCardToPlayForPlayer (CobraPlayer p, List<IRegionObject> tableCards)
		{
			Log ("OPEN MISERIE");

			if (!bids.InPassTeam (p)) {
				return base.GetCardToPlayForPlayer (p, tableCards);
			} else {
				Log ("tegenstanders");

				if (tableCards.Count == 0) {
					Log ("uitkomen");
					return GetComeOutCardForOpponent (p, tableCards);
				}
				else {
					Log ("volgen");
					return GetFollowCardForOpponent (p, tableCards);
				}
			}
		}

		/// <summary>
		/// Builds per-suit lookups in one pass, then tries the rules in order; the first rule that
		/// yields a card wins, and the lowest card in hand is the last resort.
		/// </summary>
		protected override IRegionObject GetComeOutCardForOpponent (CobraPlayer p, List<IRegionObject> tableCards) {
			List<IRegionObject> playerCards = ccgManager.GetRegion (p, "hand").GetRegionObjectList ();
			List<IRegionObject> miserePlayerCards = ccgManager.GetRegion (miserePlayer, "hand").GetRegionObjectList ();
			// 13 is a full starting hand, so this is true only once at least one card has left p's
			// hand; until then the base misery logic is used.
			bool playerCardsAreVisible = playerCards.Count < 13;
			List<SUIT> allSuits = Utils.GetAllSuits ();

			// suits_4 maps a suit to how many cards the misery player holds there, but only for
			// suits whose lowest misery card ranks above 3; suits_player_count holds p's own
			// nonzero count for those same suits.
			Dictionary<SUIT, int> suits_4 = new Dictionary<SUIT, int> ();
			Dictionary<SUIT, int> suits_player_count = new Dictionary<SUIT, int> ();

			List<SUIT> suits_miserie_singletons_equal_speler = new List<SUIT> ();
			List<SUIT> suits_miserie_smaller4 = new List<SUIT> ();
			List<SUIT> suits_miserie_smaller10 = new List<SUIT> ();
			List<SUIT> suits_player_singletons = new List<SUIT> ();
			List<SUIT> suits_player = new List<SUIT> ();

			// Tracks, among suits where p holds two or more cards and the misery player holds
			// some, the one where the misery player is longest; ties keep the earlier suit because
			// the test is strictly greater.
			SUIT suit_with_highest_kaarten_count_of_miserie = SUIT.NONE;
			int suit_with_highest_kaarten_count_of_miserie_count = 0;

			IRegionObject lowest_singleton_player = null;

			foreach (SUIT s in allSuits) {
				IRegionObject lowValueMiserieCard = Utils.GetLowestCardOfSuit (miserePlayerCards, s);
				// A lone misery card above 3 also qualifies, so a count of 1 can land in suits_4.
				if (lowValueMiserieCard != null && Utils.IsRankHigher (lowValueMiserieCard, 3)) { // must be at least the 4th
					suits_4.Add (s, Utils.CountCardsOfSuit (miserePlayerCards, s)); // single count is also added

					IRegionObject lowValueCard = Utils.GetLowestCardOfSuit (playerCards, s);
					// p must have a card ranked below 4, so it can lead under every misery card in
					// that suit.
					if (lowValueCard != null && Utils.GetRank (lowValueCard) < 4) { // player must have card < 4
						suits_miserie_smaller4.Add (s);
					}


					int num_own_cards = Utils.CountCardsOfSuit (playerCards, s);
					if (num_own_cards > 0) {
						suits_player_count.Add (s, num_own_cards);
					}
				}

				IRegionObject highValueMiserieCard = Utils.GetHighestCardOfSuit (miserePlayerCards, s);
				if (highValueMiserieCard != null && Utils.IsRankHigher (highValueMiserieCard, 9)) { // must be at least the 10th
					suits_miserie_smaller10.Add (s);


					// CanVastzetten scans all suits each time it runs; only the result for s is
					// used here.
					VastzetWrapper able = CanVastzetten (playerCards, miserePlayerCards);
					if (able.IsAbleInSuit (s)) {
						suits_miserie_singletons_equal_speler.Add (s);
					}
				}


				// Singletons and longer holdings are split only for suits the misery player still
				// holds; the lowest singleton is picked by internal value across suits.
				int numMisereCards = Utils.CountCardsOfSuit (miserePlayerCards, s);
				if (numMisereCards > 0) {
					int own_cards_of_suit_count = Utils.CountCardsOfSuit (playerCards, s);
					if (own_cards_of_suit_count == 1) {
						IRegionObject lowValueCard = Utils.GetLowestCardOfSuit (playerCards, s);
						if (lowValueCard != null) {
							if (lowest_singleton_player == null || Utils.GetInternalValue (lowest_singleton_player) > Utils.GetInternalValue (lowValueCard)) {
								lowest_singleton_player = lowValueCard; // on each suit take lowest card
							}
						}
						suits_player_singletons.Add (s);
					}
					else if (own_cards_of_suit_count > 0) {
						if (suit_with_highest_kaarten_count_of_miserie_count == 0 || numMisereCards > suit_with_highest_kaarten_count_of_miserie_count) {
							suit_with_highest_kaarten_count_of_miserie_count = numMisereCards;
							suit_with_highest_kaarten_count_of_miserie = s;
						}

						suits_player.Add (s);
					}
				}
			}






			Log("Zijn de kaarten van de tegenstander al zichtbaar?" + playerCardsAreVisible);
			if (!playerCardsAreVisible) {
				Log ("Zie flowchart kleine_miserie > tegenstander > uitkomen.");
				return base.GetComeOutCardForOpponent (p, tableCards);
			}

			Log("Heeft de speler een soort met enkel kaarten >= 4? " + (suits_4.Count > 0));
			if (suits_4.Count > 0) {

				Log("Heb je kaarten in dat soort? " + (suits_player_count.Count > 0));
				if (suits_player_count.Count > 0) {
					Log("Heb je een kaart <4 in dat soort? " + (suits_miserie_smaller4.Count > 0));
					// s is the first matching suit; since p holds a card below 4 there, s is also
					// a key of suits_player_count, so the lookup below finds it.
					if (suits_miserie_smaller4.Count > 0) {
						// in de hoop dat jullie niet het hoogste wint
						SUIT s = suits_miserie_smaller4 [0];
						int own_count = suits_player_count [s];
						int miserie_count = suits_4 [s];

						Log("Heb je evenveel kaarten als de speler in dat soort? " + (own_count == miserie_count));
						IRegionObject highestOfSuit = Utils.GetHighestCardOfSuit (Utils.GetCardsOfSuit (playerCards, s), s);
						IRegionObject lowestOfSuit = Utils.GetLowestCardOfSuit (Utils.GetCardsOfSuit (playerCards, s), s);
						// Example: misery holds 5 and 9, you hold 2 and J; the counts are equal,
						// so the J is led. With misery holding only a 7 against your 2 and J, the
						// count is 1 and the 2 is led.
						if (own_count == miserie_count) {
							Log("Speel jouw hoogste kaart in dat soort " + highestOfSuit);
							return highestOfSuit;
						}

						Log("Heeft de speler meer dan één kaart in dat soort? " + (miserie_count > 1));
						if (miserie_count > 1) {
							Log("Speel jouw hoogste kaart in dat soort " + highestOfSuit);
							return highestOfSuit;
						}

						Log("Speel jouw laagste kaart in dat soort " + lowestOfSuit);
						return lowestOfSuit;

					}

					// Reached only when no suit had an own card below 4; leads the single card of
					// the first suit where p holds exactly one. If none matches, flow continues to
					// the 10-and-up rules.
					foreach (KeyValuePair<SUIT, int> item in suits_player_count) {
						if (item.Value == 1) {
							Log("Heb je een singleton in dat soort? " + item.Key + " count: " + item.Value);
							return Utils.GetHighestCardOfSuit (playerCards, item.Key);
						}
					}
				}
			}




			
			// suits_miserie_smaller10 lists suits whose highest misery card ranks above 9.
			Log("Heeft de speler een soort met een kaart >= 10? " + (suits_miserie_smaller10.Count > 0));
			if (suits_miserie_smaller10.Count > 0) {
				Log("kan je hem vastzetten in dat soort? " + (suits_miserie_singletons_equal_speler.Count > 0));
				if (suits_miserie_singletons_equal_speler.Count > 0) {
					// Takes the first suit where p can lock the misery player and asks Utils for
					// p's card just under the misery player's top card there; the result is
					// returned as is.
					IRegionObject cardJustBelowCard = Utils.GetCardJustBelowCard (playerCards, Utils.GetHighestCardOfSuit (miserePlayerCards, suits_miserie_singletons_equal_speler [0]));
					Log ("Speel jouw hoogste kaart dat net onder de hoogste kaart is van de speler. " + cardJustBelowCard);
					return cardJustBelowCard;
				}

				// Compares the player at offset +1 from p with the misery player. Only then is a
				// random suit's lowest card played; if p holds nothing in the drawn suit the card
				// is null and the next rule runs.
				bool playerIsNextToRight = ccgManager.GetPlayerNextTo (p, 1).Id () == miserePlayer.Id (); // direct left of card receiver
				Log ("Zit de speler links van jou? " + playerIsNextToRight);
				if (playerIsNextToRight) { // only in this case there is a chance to win
					IRegionObject card = Utils.GetLowestCardOfSuit (playerCards, suits_miserie_smaller10 [UnityEngine.Random.Range (0, suits_miserie_smaller10.Count)]);
					Log ("Speel jouw laagste kaart van dat soort. " + card);
					if (card != null) {
						return card;
					}
				}
			}




			Log("Heb je een singleton in een soort dat de spler nog heeft?" + (suits_player_singletons.Count > 0));
			// With several singletons none is weighed against the others; the lowest one by
			// internal value found in the scan is led.
			if (suits_player_singletons.Count > 0) {
				Log("meerdere? " + (suits_player_singletons.Count > 1) + " (NOTE: this check is skipped, always throw lowest)");
				Log ("Speel jouw kleinste singleton: " + lowest_singleton_player);
				return lowest_singleton_player;
			}




			Log("Heb je nog een soort dat de speler nog heeft? " + (suits_player.Count > 0));
			// Leads low in the suit where the misery player is longest, among suits where p holds
			// two or more cards.
			if (suits_player.Count > 0) {
				IRegionObject card = Utils.GetLowestCardOfSuit (playerCards, suit_with_highest_kaarten_count_of_miserie);
				Log("Meerdere? " + (suits_player.Count > 1) + " (NOTE: this check is skipped, always throw lowest of highest numMisereCards)");
				Log ("Speel jouw laagste kaart in de soort dat de splere het meeste kaarten heeft. " + card);
				return card;
			}



			// Reached when p shares no suit with the misery player in any rule above.
			return Utils.GetLowestCard (playerCards);
		}

		/// <summary>
		/// Until p's hand drops below 13 cards, defers to the base class. Otherwise a player
		/// holding the led suit picks a helper from the trick state, and one without it discards
		/// from suits the misery player still holds.
		/// </summary>
		protected override IRegionObject GetFollowCardForOpponent (CobraPlayer p, List<IRegionObject> tableCards) {
			List<IRegionObject> playerCards = ccgManager.GetRegion (p, "hand").GetRegionObjectList ();
			bool playerCardsAreVisible = playerCards.Count < 13;

			Log ("Zie je de kaarten van de speler? " + playerCardsAreVisible);
			if (playerCardsAreVisible) {

				List<IRegionObject> miserePlayerCards = ccgManager.GetRegion (miserePlayer, "hand").GetRegionObjectList ();

				// The led suit comes from the first table card; when reached through
				// GetCardToPlayForPlayer the table is non-empty, since an empty table goes to the
				// lead logic.
				ClassicCard firstCard = (ClassicCard)tableCards [0].GetData ();
				int hasCardsOfTypeCount = Utils.CountCardsOfSuit (playerCards, firstCard.Suit);

				Log ("Heb je een kaart in het soort dat gespeeld is? " + (hasCardsOfTypeCount > 0));
				if (hasCardsOfTypeCount > 0) {
					// 2de fase
					bool lastPlayer = tableCards.Count == 3;
					Log ("Ben je de laatste speler? " + lastPlayer);
					if (lastPlayer) {
						return GetFollowCardForOpponent_part1 (p, tableCards, playerCards);
					}

					bool miseriePlayerHasPlayed = MiseriePlayerHasPlayed (tableCards);
					Log ("Heeft de tegenstander al gespeeld? " + miseriePlayerHasPlayed);
					if (miseriePlayerHasPlayed) {
						return GetFollowCardForOpponent_part1 (p, tableCards, playerCards);
					}

					// see if highest card on the table is <=6
					int highestInternalValue = Utils.GetInternalValue (tableCards [0]);
					foreach (IRegionObject c in tableCards) {
						int value = Utils.GetInternalValue (c);
						if (value > highestInternalValue) {
							highestInternalValue = value;
						}
					}

					Log ("Is de hoogste kaart op tafel <=6 " + (highestInternalValue <= 6));
					if (highestInternalValue <= 6) {
						bool pNotSuitHasKey = false;
						// ai.pNotSuit is keyed by player id; a missing entry counts as false. A
						// listed led suit sends play to part2, otherwise part3.
						if (ai.pNotSuit.ContainsKey (miserePlayer.Id ())) {
							pNotSuitHasKey = ai.pNotSuit [miserePlayer.Id ()].Contains (firstCard.Suit);
						}

						Log ("Zit het gespeelde soort in pNotSuit? " + pNotSuitHasKey);
						if (pNotSuitHasKey) {   // check suit played is in list of haskey(p3.Id()) (pNotSuit)
							return GetFollowCardForOpponent_part2 (p, tableCards, playerCards);
						}

						return GetFollowCardForOpponent_part3 (p, tableCards, playerCards);

					}



					// 3de fase
					return GetFollowCardForOpponent_part2 (p, tableCards, playerCards);
				}




				// suits_player gets one entry per suit shared with the misery player.
				List<SUIT> suits_miserie = Utils.GetSuitsInCards (miserePlayerCards, ai, true);
				List<SUIT> suits_player = new List<SUIT> ();

				// Suits are added in hand order, so suits_player[0] is the first shared suit met
				// in p's hand.
				foreach (IRegionObject playerCard in playerCards) {
					SUIT playerCardSuit = Utils.GetSuit (playerCard);
					if (suits_miserie.Contains (playerCardSuit) && !suits_player.Contains (playerCardSuit)) {
						suits_player.Add(playerCardSuit);
					}
				}



				Log("Heb je nog een soort die ook de speler nog heeft? " + (suits_player.Count > 0));
				if (suits_player.Count > 0) {
					Log("meerdere? " + (suits_player.Count > 1));
					// vastzet lists the suits where p can lock the misery player and, separately,
					// the suits where p holds cards but cannot.
					VastzetWrapper vastzet = CanVastzetten (playerCards, miserePlayerCards);
					if (suits_player.Count > 1) {
						Log("Kan je hem vastzetten in één van deze soorten? " + vastzet.IsAbleInMultipleSuits());
						if (vastzet.IsAbleInMultipleSuits()) {
							Log ("Speel jouw hoogste kaart in het soort waar je hem niet kunt vastzetten");
							if (vastzet.suitsNotAbleToVastzetten.Count > 0) {
								// UnityEngine.Random.Range with ints excludes its upper bound, so
								// any index of the list can be drawn; the highest card of that
								// suit is discarded.
								SUIT s = vastzet.suitsNotAbleToVastzetten [UnityEngine.Random.Range (0, vastzet.suitsNotAbleToVastzetten.Count)];
								return Utils.GetHighestCardOfSuit (playerCards, s);
							}
							Log ("-- FAILSAFE -- enkel mogelijk als er suits zijn waarin je kaarten hebt waarin je hem niet kan vastzetten");
							// Reached when p holds no cards outside the lockable suits; the log
							// describes GetHighestCardOfSuitsMin as the highest card of the suit
							// where p holds fewest cards.
							return Utils.GetHighestCardOfSuitsMin (playerCards, suits_player);
						}
						else {
							Log ("Speel jouw hoogste kaart in het soort dat de speler nog heeft en waarvan je het minst aantal kaarten hebt");
							return Utils.GetHighestCardOfSuitsMin (playerCards, suits_player);
						}
					}

					// With one shared suit, if p can lock the misery player there it keeps that
					// suit and discards from another suit when one exists.
					bool willBeAble = vastzet.IsAbleInSuit (suits_player [0]);
					Log ("Kan je hem vastzetten in dat soort? "+willBeAble);
					if (willBeAble) {
						List<SUIT> suits_counted = vastzet.suitsNotAbleToVastzetten;
						Log ("Heb je nog kaarten in een andere soort als deze? " + (suits_counted.Count > 0));
						if (suits_counted.Count > 0) {
							Log ("Speel jouw hoogste kaart van het soort met het minste kaarten, waar je de speler niet kan vastzetten");
							return Utils.GetHighestCardOfSuitsMin (playerCards, suits_counted);
						}
					}

					Log ("Speel jouw hoogste kaart van dat soort");
					return Utils.GetHighestCardOfSuit (playerCards, suits_player [0]);
				}




				Log ("Speel jouw hoogste kaart van het soort met het minst aantal kaarten");
				// No shared suit remains, so the choice spans every suit from Utils.GetAllSuits.
				return Utils.GetHighestCardOfSuitsMin (playerCards, Utils.GetAllSuits ());
			}

			return base.GetFollowCardForOpponent (p, tableCards);
		}





		/// <summary>
		/// Result of CanVastzetten: suits where p can lock the misery player, and suits where p
		/// holds cards but cannot. Suits where p holds nothing appear in neither list.
		/// </summary>
		private class VastzetWrapper {

			public List<SUIT> suitsAbleToVastzetten;
			public List<SUIT> suitsNotAbleToVastzetten;

			public VastzetWrapper(List<SUIT> suitsAbleToVastzetten, List<SUIT> suitsNotAbleToVastzetten) {
				this.suitsAbleToVastzetten = suitsAbleToVastzetten;
				this.suitsNotAbleToVastzetten = suitsNotAbleToVastzetten;
			}

			public bool IsAbleInSuit (SUIT s) {
				return suitsAbleToVastzetten.Contains (s);
			}

			/// <summary>
			/// True only for two or more lockable suits; one is not enough.
			/// </summary>
			public bool IsAbleInMultipleSuits () {
				return suitsAbleToVastzetten.Count > 1;
			}

		}
		/// <summary>
		/// Runs CanVastzettenInSuit for every suit. A suit without own cards fails that test, and
		/// the count check then keeps it out of the not-able list as well.
		/// </summary>
		private VastzetWrapper CanVastzetten (List<IRegionObject> playerCards, List<IRegionObject> miserePlayerCards) {
			List<SUIT> allSuits = Utils.GetAllSuits ();
			List<SUIT> suitsAbleToVastzetten = new List<SUIT> ();
			List<SUIT> suitsNotAbleToVastzetten = new List<SUIT> ();
			foreach (SUIT s in allSuits) {
				if (CanVastzettenInSuit (playerCards, miserePlayerCards, s)) {
					suitsAbleToVastzetten.Add (s);
				} else {
					if (Utils.CountCardsOfSuit (playerCards, s) > 0) {
						suitsNotAbleToVastzetten.Add (s);
					}
				}
			}


			return new VastzetWrapper(suitsAbleToVastzetten, suitsNotAbleToVastzetten);
		}
		/// <summary>
		/// Counts the number of cards in the provided suit in playerCards that are lower then the highest card in miserePlayerCards
		/// </summary>
		/// <returns><c>true</c>, if playerCards holds more of those lower cards than miserePlayerCards, <c>false</c> otherwise.</returns>
		private bool CanVastzettenInSuit(List<IRegionObject> playerCards, List<IRegionObject> miserePlayerCards, SUIT s) {
			List<IRegionObject> filteredPlayerCards = Utils.GetCardsOfSuit(playerCards, s);
			// An empty suit on either side returns false.
			if (filteredPlayerCards.Count > 0) {
				List<IRegionObject> filteredMiserPlayerCards = Utils.GetCardsOfSuit (miserePlayerCards, s);
				if (filteredMiserPlayerCards.Count > 0) {
					IRegionObject highestMiserPlayerCard = Utils.GetHighestCardOfSuit (miserePlayerCards, s);
					if (highestMiserPlayerCard != null) {
						// Both counts use the misery player's top card in the suit as the bar, so
						// the misery count never includes that card. Example with internal values:
						// misery holds 3, 9 and 12, you hold 2, 5 and 7; the bar is 12, misery has
						// 2 below it, you have 3, so the result is true.
						int internalValueOfHighestMiseriePlayerCard = Utils.GetInternalValue (highestMiserPlayerCard);
						int ownLowerCardCount = 0;
						int miserieLowerCardCount = 0;
						foreach (IRegionObject c in filteredPlayerCards) {
							if (Utils.GetInternalValue (c) < internalValueOfHighestMiseriePlayerCard) {
								ownLowerCardCount++;
							}
						}
						foreach (IRegionObject c in filteredMiserPlayerCards) {
							if (Utils.GetInternalValue (c) < internalValueOfHighestMiseriePlayerCard) {
								miserieLowerCardCount++;
							}
						}
						return ownLowerCardCount > miserieLowerCardCount;
					}
				}

			}

			return false;
		}














		/// <summary>
		/// Used when p plays last or the misery player has already played. If the misery player is
		/// winning, p tries to stay under the winner; any other winner goes to part2.
		/// </summary>
		private IRegionObject GetFollowCardForOpponent_part1 (CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards) {
			// SUIT.NONE is passed as the trump argument of GetWinningCard.
			IRegionObject winning_card = Utils.GetWinningCard (tableCards, SUIT.NONE);
			Log ("Is slag voor miserie speler? " + (winning_card.GetOwner ().Id () == miserePlayer.Id ()));
			if (winning_card.GetOwner ().Id () == miserePlayer.Id ()) {
				IRegionObject c = Utils.GetCardJustBelowCard (playerCards, winning_card);
				Log ("Kan je onder? " + (c != null));
				if (c != null) {
					Log ("Speel laagste kaart van dat soort");
					// Once some card c can stay under, p plays the lowest card of c's suit, which
					// is no higher than c within that suit.
					return Utils.GetLowestCardOfSuit (playerCards, Utils.GetSuit (c));
				}

				bool playerIsNextToRight = ccgManager.GetPlayerNextTo (p, 1).Id () == miserePlayer.Id (); // direct left of card receiver
				Log ("Zit de miserie speler links van jou (speelt hij net na jou)? "+playerIsNextToRight);
				// The log reads this as the misery player playing right after p; p then drops its
				// highest card of the winning suit.
				if (playerIsNextToRight) {
					Log ("Speel jouw hoogste kaart van dat soort");
					return Utils.GetHighestCardOfSuit (playerCards, Utils.GetSuit (winning_card));
				}

			
				IRegionObject card = Utils.GetCardJustBelowCard (playerCards, winning_card);
				Log ("Speel jouw hoogste kaart, dat kleiner is dan de hoogste kaart op tafel " + card);
				// A null card falls through to part2.
				if (card != null) {
					return card;
				}

			
			}

			return GetFollowCardForOpponent_part2 (p, tableCards, playerCards);
		}

		/// <summary>
		/// A winner held by the player at offset -1 from the misery player, or the misery player
		/// sitting at offset -1 from p, sends play to part3; otherwise p plays its highest card in
		/// the winning card's suit.
		/// </summary>
		private IRegionObject GetFollowCardForOpponent_part2 (CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards) {
			IRegionObject winning_card = Utils.GetWinningCard (tableCards, SUIT.NONE);
			// The log calls this seat the one right of the misery player.
			CobraPlayer playerJustLeftOfMiseriePlayer = ccgManager.GetPlayerNextTo (miserePlayer, -1);
			Log ("Is de slag voor speler rechts van de miserie speler? " + (winning_card.GetOwner ().Id () == playerJustLeftOfMiseriePlayer.Id ()));
			if (winning_card.GetOwner ().Id () == playerJustLeftOfMiseriePlayer.Id ()) {
				return GetFollowCardForOpponent_part3 (p, tableCards, playerCards);
			}

			bool isPlayerNextToLeft = ccgManager.GetPlayerNextTo (p, -1).Id () == miserePlayer.Id (); // direct right of card combination
			Log ("Is de miserie speler rechts van jou? "+isPlayerNextToLeft);
			if (isPlayerNextToLeft) {
				return GetFollowCardForOpponent_part3 (p, tableCards, playerCards);
			}

			Log ("Speel jouw hoogste kaart van dat soort");
			return Utils.GetHighestCardOfSuit (playerCards, Utils.GetSuit (winning_card));
		}

		/// <summary>
		/// Last step of the chain: stays under the current winner if Utils finds a card just below
		/// it, else plays high in the winner's suit.
		/// </summary>
		private IRegionObject GetFollowCardForOpponent_part3 (CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards) {
			IRegionObject winning_card = Utils.GetWinningCard (tableCards, SUIT.NONE);
			IRegionObject card = Utils.GetCardJustBelowCard (playerCards, winning_card);
			Log ("Heb je een kaart lager dan de hoogste kaart op tafel? " + (card != null));
			if (card != null) {
				Log ("Speel jouw hoogste kaart die lager is dan de hoogste op tafel");
				return card;
			}

			Log ("Speel jouw hoogste kaart van dat soort");
			return Utils.GetHighestCardOfSuit (playerCards, Utils.GetSuit (winning_card));
		}


	}
}
