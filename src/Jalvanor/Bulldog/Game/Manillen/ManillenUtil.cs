/*
 * Works out which hand cards a player may play into the current trick. GetValidCards copies the
 * hand and the table, then runs up to four fallback steps. Each step runs only when no earlier
 * step added a card. CalculateWinningCard and IsCardHigher find the table card to beat.
 * CanPlayCard checks one card against the list, and GetPossibleCardsToPlay returns the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Manillen
{
	public class ManillenUtil
	{
		public ManillenUtil() : base()
		{
		}
		public static bool CanPlayCard(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck)
		{
			// True only if the card is valid exactly once and its owner has no other card on the
			// table.
			return GetValidCards(ccgManager, trumpSuit, player, tableCards, cardToCheck).Count((IRegionObject value) => value.GetData().Id == cardToCheck.GetData().Id) == 1
				&& tableCards.Count(value => value.GetOwner().Id() == cardToCheck.GetOwner().Id() && value.GetData().Id != cardToCheck.GetData().Id) == 0;
		}
		public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards)
		{
			return GetValidCards(ccgManager, trumpSuit, player, tableCards, null);
		}
		private static List<IRegionObject> GetValidCards(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> originalTableCards, IRegionObject cardToCheck)
		{
			List<IRegionObject> validCards = new List<IRegionObject>();
			List<IRegionObject> handCards = new List<IRegionObject>();
			List<IRegionObject> tableCards = new List<IRegionObject>();
			foreach (IRegionObject c in ccgManager.GetRegion(player, "hand").GetRegionObjectList())
			{
				handCards.Add(c);
			}
			// Keeps the checked card in the hand and out of the table, so it is judged as if not
			// yet played.
			if (cardToCheck != null && !handCards.Contains(cardToCheck))
			{
				handCards.Add(cardToCheck);
			}
			foreach (IRegionObject c in originalTableCards)
			{
				if (cardToCheck == null || c.GetData().Id != cardToCheck.GetData().Id)
				{
					tableCards.Add(c);
				}
			}
			// On an empty table (leading) the whole hand is valid.
			if (tableCards.Count == 0)
			{
				return handCards;
			}
			else
			{
				IRegionObject winningCard = CalculateWinningCard(tableCards, trumpSuit);
				ClassicCard winningCardData = (ClassicCard)winningCard.GetData();
				ClassicCard firstCardOnTable = (ClassicCard)tableCards[0].GetData();
				bool sameColorInHand = false;
				bool hasTrump = false;
				foreach (IRegionObject c in handCards)
				{
					ClassicCard cc = (ClassicCard)c.GetData();
					if (cc.Suit == firstCardOnTable.Suit)
					{
						sameColorInHand = true;
					}
					if (trumpSuit != SUIT.NONE && trumpSuit == cc.Suit)
					{
						hasTrump = true;
					}
				}
				Team winningTeam = ccgManager.GetTeamByPlayer(winningCard.GetOwner());
				Team playerTeam = ccgManager.GetTeamByPlayer(player);
				// d counts hand cards not yet added. While d equals handCards.Count, no step has
				// found a card, so the next step runs.
				int d = handCards.Count;
				// Stap 1:
				foreach (IRegionObject c in handCards)
				{
					ClassicCard cc = (ClassicCard)c.GetData();
					// Step 1 applies when following suit: a card must beat the winner unless a
					// teammate is winning. Without the led suit, any card goes in a no-trump game.
					// Otherwise a trump must beat the winner, or any non-trump goes if a teammate
					// is winning.
					if ((sameColorInHand && cc.Suit == firstCardOnTable.Suit
						&& ((winningTeam != playerTeam && IsCardHigher(cc, winningCardData, trumpSuit)) || winningTeam == playerTeam))
						|| (!sameColorInHand && trumpSuit == SUIT.NONE) || (!sameColorInHand && trumpSuit != SUIT.NONE && cc.Suit == trumpSuit && IsCardHigher(cc, winningCardData, trumpSuit)) || (!sameColorInHand && trumpSuit != SUIT.NONE && winningTeam == playerTeam && cc.Suit != trumpSuit))
					{
						validCards.Add(c);
						d--;
					}
				}
				// Stap 2:
				if (sameColorInHand && d == handCards.Count)
				{
					// Step 2: the led suit is held but cannot beat an opposing winner, so any
					// led-suit card goes.
					foreach (IRegionObject c in handCards)
					{
						ClassicCard cc = (ClassicCard)c.GetData();
						if (cc.Suit == firstCardOnTable.Suit)
						{
							validCards.Add(c);
							d--;
						}
					}
				}
				// Stap 3:
				if (trumpSuit != SUIT.NONE && d == handCards.Count)
				{
					foreach (IRegionObject c in handCards)
					{
						ClassicCard cc = (ClassicCard)c.GetData();
						// Step 3: non-trumps are allowed if a trump is held, else any card. A hand
						// of only trumps adds nothing here and falls through to step 4.
						if ((hasTrump && cc.Suit != trumpSuit)
							|| (!hasTrump))
						{
							validCards.Add(c);
							d--;
						}
					}
				}
				// Stap 4:
				if (d == handCards.Count)
				{
					foreach (IRegionObject c in handCards)
					{
						validCards.Add(c);
						d--;
					}
				}
				return validCards;
			}
		}
		/// <summary>
		/// The first card wins at the start, and a later card takes over only if it is higher.
		/// Example with hearts as trump and a table of [clubs 5, spades 9, hearts 2]: clubs 5 holds
		/// against spades 9, then hearts 2 wins as trump.
		/// </summary>
		public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT trumpSuit)
		{
			IRegionObject maxCard = null;
			ClassicCard mdata = null;
			foreach (IRegionObject co in cards)
			{
				if (IsCardHigher((ClassicCard)co.GetData(), mdata, trumpSuit))
				{
					mdata = (ClassicCard)co.GetData();
					maxCard = co;
				}
			}
			return maxCard;
		}
		public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit)
		{
			if (card1 == null)
			{
				return false;
			}
			if (card2 == null)
			{
				return true;
			}
			// An off-suit card never wins without trump. Otherwise only a trump beats a non-trump.
			if (card1.Suit != card2.Suit)
			{
				if (trumpSuit == SUIT.NONE)
				{
					return false;
				}
				return card1.Suit == trumpSuit;
			}
			// Ties return false, so the earlier card stays the winner.
			return card1.InternalValue > card2.InternalValue;
		}
	}
}
