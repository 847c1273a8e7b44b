/*
 * Chooses cards, bids and trump suits for a computer player in the Rage trick-taking game, reading
 * hand, table, trump, bid and trick counts from the shared RageGame. GetCardToPlay first asks
 * SafeToWinTrick whether taking this trick is wanted, then either tries to win through TryToWin,
 * falling back to TryToWinFallback when no winning card is found, or tries to lose through
 * TryToLoose. Those strategies are built from rank helpers that pick the highest, lowest or
 * highest-below-a-reference card. GetBid and GetSuit reuse the same data for the bidding phase,
 * and all decisions are written to the debug console.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.Game.Rage
{
	public class RageAI : IAIBehaviour
	{
		public RageAI(RageGame game)
		{
			this.game = game;
		}

		public void ResetAI() {}
		public void SetDeck(List<IRegionObject> deck) {}
		public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region) {}

		/// <summary>
		/// With a single legal card no strategy is run, so the helpers below only see lists of two
		/// or more cards.
		/// </summary>
		public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
		{
			List<IRegionObject> tableCards = region.GetRegionObjectList();
			List<IRegionObject> playerCards = game.GetPossibleCardsToPlay(player, region);

			IRegionObject selectedCard = null;
			LogEntry("-- AI start --");
			// play only existing valid card
			if (playerCards.Count == 1)
			{
				LogEntry("play only valid");
				selectedCard = playerCards[0];
			}
			// SafeToWinTrick: I win, I want to win
			// NOT SafeToWinTrick: I lost, I want to loose
			// CanWin: Does the selected card actually wins?
			else if (SafeToWinTrick(player, tableCards))
			{
				selectedCard = TryToWin(playerCards, tableCards);
				// TryToWin returns null when the hand has no lead-suit card, no trump and no wild
				// card, and its pick may still be beaten; either way the fallback gives up on the
				// trick and plays low.
				if (selectedCard == null || !CanWin(selectedCard, tableCards))
					selectedCard = TryToWinFallback(playerCards, tableCards);
			}
			else
			{
				selectedCard = TryToLoose(playerCards, tableCards);
			}
			LogEntry("-- AI end --");
			return selectedCard;
		}

		public bool CanWin(IRegionObject card, List<IRegionObject> tableCards)
		{
			// Wild cards win always!
			if (RageUtil.Suit(card.GetData()) == "wild")
				return true;

			// The table list is copied so the candidate can be appended for the check without
			// changing the real table contents.
			List<IRegionObject> newCards = new List<IRegionObject>(tableCards);
			newCards.Add(card);
			string lastTrump = game.Trump;

			IRegionObject winningCard = RageUtil.GetWinningCard(newCards, lastTrump);
			return winningCard == card;
		}

		public bool SafeToWinTrick(CobraPlayer player, List<IRegionObject> tableCards)
		{
			// Adds the point value of every card already on the table; an empty table sums to 0
			// and counts as not bad.
			int numOfPoints = 0;
			foreach (IRegionObject regionCard in tableCards)
				numOfPoints += RageUtil.Points(regionCard.GetData());


			if (numOfPoints < 0) // bad for team
			{
				return false;
			}

			int playerTricks = game.GetPlayerTricks(player);
			int playerBid = game.GetPlayerBid(player);

			// Winning is wanted only while the player's trick count differs from its bid; for
			// example bid 2 with 1 trick gives true, bid 2 with 2 tricks gives false.
			if (playerBid != playerTricks)
			{
				return true;
			}

			return false;
		}

		void LogEntry(string text)
		{
			DebugConsole.Log("<color=white>" + text + "</color>");
		}

		IRegionObject TryToWin(List<IRegionObject> playerCards, List<IRegionObject> tableCards)
		{
			LogEntry("try to win");

			// table empty, play highest card
			IRegionObject tableCard = RageUtil.GetFirstSuitCard(tableCards);
			if (tableCard == null)
			{
				LogEntry("highest of all cards");
				return GetHighestCard(playerCards);
			}
			
			// highest card of current suit
			IRegionObject highestSameSuit = GetHighestCardOfSuit(playerCards, RageUtil.Suit(tableCard.GetData()));
			if (highestSameSuit != null)
			{
				LogEntry("highest of suit");
				return highestSameSuit;
			}

			// highest trump
			highestSameSuit = GetHighestCardOfSuit(playerCards, game.Trump);
			if (highestSameSuit != null)
			{
				LogEntry("highest trump");
				return highestSameSuit;
			}

			// wild cards
			LogEntry("wild card or null");
			List<IRegionObject> wildCards = RageUtil.GetCardsOfSuit(playerCards, "wild");
			// Null when the hand has no wild card either, which sends GetCardToPlay to the
			// fallback.
			return wildCards.FirstOrDefault();
		}

		IRegionObject TryToWinFallback(List<IRegionObject> playerCards, List<IRegionObject> tableCards)
		{
			LogEntry("try to win, fallback (i can't win ):");

			// try to play lowest card of table card suit if possible
			IRegionObject tableCard = RageUtil.GetFirstSuitCard(tableCards);
			if (tableCard != null)
			{
				// Stays in the lead suit where the hand has it, spending its lowest card there.
				var playerCardsOfSuit = RageUtil.GetCardsOfSuit(playerCards, RageUtil.Suit(tableCard.GetData()));
				if (playerCardsOfSuit.Count > 0)
				{
					LogEntry("lowest card in suit");
					return GetLowestCard(playerCardsOfSuit);
				}
			}

			// lowest card
			LogEntry("lowest card");
			return GetLowestCard(playerCards);
		}

		IRegionObject TryToLoose(List<IRegionObject> playerCards, List<IRegionObject> tableCards)
		{
			LogEntry("try to loose");
			string trump = game.Trump;

			IRegionObject winningCard = RageUtil.GetWinningCard(tableCards, trump);
			IRegionObject firstTableCard = RageUtil.GetFirstSuitCard(tableCards);
			// With nothing on the table to stay under, the lowest card of the hand is played
			// below.
			if (winningCard != null && firstTableCard != null)
			{
				List<IRegionObject> cards = RageUtil.GetCardsOfSuit(playerCards, RageUtil.Suit(firstTableCard.GetData()));

				// if same suit cards
				if (cards.Count > 0)
				{
					// Looks for the highest card ranked strictly below the winning card, so the
					// hand keeps its lowest cards while still aiming to lose the trick.
					IRegionObject card = GetHighestLowCard(playerCards, winningCard);
					if (card != null)
					{
						LogEntry("highest low suit");
						return card;
					}

					LogEntry("lowest card in suit");
					return GetLowestCard(cards);
				}

				// is it trumped?
				if (RageUtil.EqualSuits(RageUtil.Suit(winningCard.GetData()), trump))
				{
					IRegionObject card = GetHighestLowCardOfSuit(playerCards, winningCard, trump);
					if (card != null)
					{
						LogEntry("highest low trump");
						return card;
					}
				}

				// get highest card not trump
				LogEntry("highest card in other suit");
				// Discards the highest card whose suit differs from trump, getting rid of a strong
				// card while the trick is not wanted.
				var possibleCards = playerCards.Where(c => !RageUtil.EqualSuits(RageUtil.Suit(c.GetData()), trump));
				// When every card in the hand is trump the filter leaves nothing, so the lowest
				// card is played instead.
				return GetHighestCard(possibleCards) ?? GetLowestCard(playerCards);
			}

			// only valid options
			LogEntry("lowest card");
			return GetLowestCard(playerCards);
		}

		public int GetBid(CobraPlayer player)
		{
			int bid = 0;

			// How to calculate a good guess:
			int firstReducedCardValue = 13;
			int lastReducedCardValue = 11;
			// == The lower, the more tricks
			int minMaxCardValue = (int)Mathf.Lerp(firstReducedCardValue, lastReducedCardValue, game.NumOfTricks / 10.0f);

			List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
			foreach (IRegionObject card in cards)
			{
				string suit = RageUtil.Suit(card.GetData());
				// Every wild card and every card of the trump suit adds one expected trick
				// whatever its rank.
				if (RageUtil.Rank(card.GetData()) > minMaxCardValue || suit == "wild" || suit == game.Trump)
				{
					bid++;
				}
			}

			return bid;
		}

		public string GetSuit(CobraPlayer player)
		{
			List<IRegionObject> tableCards = game.CGManager.GetRegion("table").GetRegionObjectList();
			string trump = game.Trump;

			IRegionObject firstCard = RageUtil.GetFirstSuitCard(tableCards);
			// When the trick is wanted, an already set trump is kept, otherwise the lead suit is
			// named.
			if (SafeToWinTrick(player, tableCards))
			{
				if (!string.IsNullOrEmpty(trump))
				{
					return trump;
				}
				else if (firstCard != null)
				{
					return RageUtil.Suit(firstCard.GetData());
				}
			}
				
			List<string> colorSuits = RageUtil.ColorSuits;
			// Otherwise a random colour suit is picked, leaving out the suit that was led.
			if (firstCard != null)
				colorSuits.Remove(RageUtil.Suit(firstCard.GetData()));
			return colorSuits.GetRandom();
		}

		IRegionObject GetHighestCardOfSuit(IEnumerable<IRegionObject> cards, string suit)
		{
			List<IRegionObject> cardsOfSuit = RageUtil.GetCardsOfSuit(cards, suit);
			return GetHighestCard(cardsOfSuit);
		}

		IRegionObject GetHighestCard(IEnumerable<IRegionObject> cards)
		{
			IRegionObject selectedCard = null;
			foreach (IRegionObject regionObject in cards)
			{
				// The comparison is strict, so among equal ranks the first card in the list is
				// kept; an empty list gives null.
				if (selectedCard == null ||
					RageUtil.Rank(selectedCard.GetData()) < RageUtil.Rank(regionObject.GetData()))
				{
					selectedCard = regionObject;
				}
			}
			return selectedCard;
		}

		IRegionObject GetLowestCard(IEnumerable<IRegionObject> cards)
		{
			IRegionObject selectedCard = null;
			foreach (IRegionObject regionObject in cards)
			{
				// A wild card never replaces the current pick, so it is chosen only when it comes
				// first in the list.
				if (selectedCard == null ||
					(RageUtil.Rank(selectedCard.GetData()) > RageUtil.Rank(regionObject.GetData()) &&
					 !RageUtil.EqualSuits(RageUtil.Suit(regionObject.GetData()), "wild")))
				{
					selectedCard = regionObject;
				}
			}
			return selectedCard;
		}

		IRegionObject GetHighestLowCardOfSuit(IEnumerable<IRegionObject> cards, IRegionObject refCard, string suit)
		{
			List<IRegionObject> cardsOfSuit = RageUtil.GetCardsOfSuit(cards, suit);
			return GetHighestLowCard(cardsOfSuit, refCard);
		}


		IRegionObject GetHighestLowCard(IEnumerable<IRegionObject> cards, IRegionObject refCard)
		{
			int refValue = RageUtil.Rank(refCard.GetData());
			IRegionObject selectedCard = null;
			foreach (IRegionObject testCard in cards)
			{
				int testValue = RageUtil.Rank(testCard.GetData());
				// Only cards ranked strictly below the reference are candidates, and the highest
				// of them wins; with reference rank 10 and ranks 3, 8, 12 the result is 8, and
				// null when none is lower.
				if (testValue < refValue)
				{
					if (selectedCard == null ||
						RageUtil.Rank(selectedCard.GetData()) < testValue)
					{
						selectedCard = testCard;
					}
				}
			}
			return selectedCard;
		}

		/// <summary>
		/// Shared game state read by every decision above; it is set once in the constructor.
		/// </summary>
		RageGame game;
	}
}
