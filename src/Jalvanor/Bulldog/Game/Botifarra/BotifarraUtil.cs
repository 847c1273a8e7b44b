/*
 * Works out which cards a player may play to the current trick and which card on the table is
 * winning. GetValidCards copies the hand and the table and finds the winner with
 * CalculateWinningCard. It then filters the hand by rules that depend on whether the winner is a
 * team mate. The static helpers rank cards and test a hand for suit, trump and low cards, and no
 * state is kept between calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Util;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Botifarra
{
	public class BotifarraUtil
	{
		public BotifarraUtil ()
		{
		}
		
		/// <summary>
		/// Passing cardToCheck makes GetValidCards judge it as though it were still in hand, so a
		/// card that has already moved to the table can be checked.
		/// </summary>
		public static bool CanPlayCard(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck){
			
			// True only if the card is among the valid cards and its owner has no other card on the
			// table yet, so a player never plays twice to one trick.
			return GetValidCards(ccgManager, trumpSuit, player, tableCards, cardToCheck).Where((value) => value.GetData().Id == cardToCheck.GetData().Id).Count() == 1
						&& tableCards.Where((value) => value.GetOwner().Id() == cardToCheck.GetOwner().Id() && value.GetData().Id != cardToCheck.GetData().Id).Count() == 0;
		}
			
		public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards){			
			return GetValidCards(ccgManager, trumpSuit, player, tableCards, null);
		}

		/// <summary>
		/// Works on copies of the hand and the table, so adding or removing cardToCheck leaves the
		/// manager's regions unchanged.
		/// </summary>
		private static List<IRegionObject> GetValidCards(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> originalTableCards, IRegionObject cardToCheck)
		 {
			List<IRegionObject> validCards = new List<IRegionObject>();
			
			List<IRegionObject> myCards = new List<IRegionObject>();
			List<IRegionObject> tableCards = new List<IRegionObject>();
				
			foreach(IRegionObject card in ccgManager.GetRegion(player, "hand").GetRegionObjectList()){
				myCards.Add(card);
			}
			
			// A card already placed on the table is put back into the hand copy; Contains stops it
			// from being listed twice.
			if (cardToCheck != null && !myCards.Contains(cardToCheck)){
				myCards.Add(cardToCheck);	
			}
			
			foreach (IRegionObject card in originalTableCards){
				// Dropping the card from the table by Id rebuilds the trick as it stood before the
				// card was played; leading a trick then allows the whole hand.
				if (cardToCheck == null || card.GetData().Id != cardToCheck.GetData().Id ){	
					tableCards.Add (card);
				}
			}
			
			if (tableCards.Count == 0){
				return myCards;		
			}
					
			// Evaluate best card in table
			IRegionObject mainCard = CalculateWinningCard(tableCards, trumpSuit);
			
			// tableCards is not empty here, so mainCard is never null, because the first card
			// always beats the null start in CalculateWinningCard.
			ClassicCard mainCardData = (ClassicCard) mainCard.GetData();
			
			// queen holds the first card played, and its suit is the one to follow.
			ClassicCard queen = (ClassicCard) tableCards[0].GetData();

					
			bool canFollowSuitAndWin = false;
			bool canFollowSuit = false;
			bool canTrump      = false;
	
			ClassicCard lowestClub =  GetLowestOfSuit(myCards, SUIT.CLUBS);
			ClassicCard lowestDiamond =  GetLowestOfSuit(myCards, SUIT.DIAMONDS);
			ClassicCard lowestHeart =  GetLowestOfSuit(myCards, SUIT.HEARTS);
			ClassicCard lowestSpade =  GetLowestOfSuit(myCards, SUIT.SPADES);
			// Keeps one lowest card per suit held, so the list has at most four entries.
			List<ClassicCard> lowCards = new List<ClassicCard>();
			if (lowestClub != null) lowCards.Add (lowestClub);
			if (lowestDiamond != null) lowCards.Add (lowestDiamond);
			if (lowestHeart != null) lowCards.Add (lowestHeart);
			if (lowestSpade != null) lowCards.Add (lowestSpade);
			
			
			Team mainCardTeam = ccgManager.GetTeamByPlayer(mainCard.GetOwner());
			Team myTeam = ccgManager.GetTeamByPlayer(player);
			
			canFollowSuitAndWin = CanFollowSuitAndWin(myCards, queen.Suit, mainCard);
			canFollowSuit       = CanFollowSuit(myCards, queen.Suit);
			canTrump     = CanTrump(myCards, mainCardData, trumpSuit);

			foreach (IRegionObject card in myCards){
				ClassicCard cardData = (ClassicCard) card.GetData();
				// A team mate is winning, so the player must still follow suit if they can, but
				// they need not beat the winner.
				if (mainCardTeam == myTeam){
					// If someone on my team is winning, I can only play:
					
					// A counting card, my lowest card or a higher card, if it is of the same suit as the first played card
					if (canFollowSuit){
					   if (queen.Suit  == cardData.Suit 
					    && (IsCountingCard(cardData) || cardData == GetLowestOfSuit(myCards, queen.Suit) || IsCardHigher(cardData, mainCardData, trumpSuit))){
					  		validCards.Add (card);	
					   }	 
					} else if (cardData.Suit == trumpSuit && IsCardHigher(cardData, mainCardData, trumpSuit)){
						validCards.Add(card);
					} else if (IsCountingCard(cardData) || IsLowCard(lowCards, cardData, queen.Suit)){
						validCards.Add (card);
					}
				}else{
					
					// 1. A card that is higher if it is of the same suit as the first played card
					if (canFollowSuitAndWin){
					    // The opponent branches are tried in order, and each one that applies
					    // shuts out the rest: beat in the led suit, else the lowest of that suit,
					    // else overtrump, else discard.
					    if (cardData.Suit == queen.Suit && IsCardHigher(cardData, mainCardData, trumpSuit)) {
							validCards.Add (card);
						}
					} else if (canFollowSuit){
						// 2. Lowest card in suit, if He cannot follow suit and win
						if (cardData == GetLowestOfSuit(myCards, queen.Suit)){
							validCards.Add (card);
						}
					}else if (canTrump){
						// 3. A Trump higher than this one
						if (cardData.Suit == trumpSuit && IsCardHigher(cardData, mainCardData, trumpSuit)){
							validCards.Add (card);
						}
					}else{
						// Only the second card of a trick may discard a counting card; later in
						// the trick only a per-suit lowest card qualifies.
						if (tableCards.Count == 1){
							if (IsLowCard(lowCards, cardData, queen.Suit) || IsCountingCard(cardData)){
								validCards.Add (card);
							}	
						}else{
							if (IsLowCard(lowCards, cardData, SUIT.NONE)){
								validCards.Add (card);
							}
						}
					}
				}
			}
			return validCards;	 
		}
		
		/// <summary>
		/// Replaces the winner only when IsCardHigher is strictly true, so ties keep the earlier
		/// card. Example with spades as trump: 5 of hearts, then 9 of clubs, then 2 of spades gives
		/// the 2 of spades. An empty list returns null.
		/// </summary>
		public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT trumpSuit){
			IRegionObject  winningCard     = null;
			ClassicCard winningCardData = null;

			foreach(IRegionObject card in cards){
				if (IsCardHigher ((ClassicCard) card.GetData(), winningCardData, trumpSuit)){
					winningCardData = (ClassicCard) card.GetData();
					winningCard = card;
				}	
			}	
			return winningCard;
		}
		
		/// <summary>
		/// A card of another suit wins only when it is the trump, and never when trumpSuit is NONE;
		/// cards of the same suit compare InternalValue.
		/// </summary>
		public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit){
			if (card1 == null) return false;
			if (card2 == null) return true;
			
			if (card1.Suit != card2.Suit) {
				if (trumpSuit == SUIT.NONE) {
					return false;
				}else{
					return card1.Suit == trumpSuit;	
				}
			}else{
				return card1.InternalValue > card2.InternalValue;
			}
		}
		
		/// <summary>
		/// Returns null if the suit is absent, and the first card found wins a tie.
		/// </summary>
		public static ClassicCard GetLowestOfSuit(List<IRegionObject> myCards, SUIT suit){
			ClassicCard card = null;
			foreach (IRegionObject myCard in myCards) {
				if (card == null) {
					if (((ClassicCard)myCard.GetData()).Suit == suit) {
						card = (ClassicCard)myCard.GetData();
					}
				} else if (((ClassicCard)myCard.GetData()).Suit == suit &&  ((ClassicCard)myCard.GetData()).InternalValue < card.InternalValue) {
					card = (ClassicCard)myCard.GetData();
				}
			}	
			return card;
		}
		
		public static bool IsCountingCard(ClassicCard card){
			if (card.Value >= 1) {
				return true;
			}
			return false;
		}
		
		public static bool IsLowCard(List<ClassicCard> lowCards, ClassicCard card, SUIT suit) {
			if (suit == SUIT.NONE) {
				return lowCards.Contains (card);	
			}
			// Returns true when card is in lowCards and lowCards also holds a card of a suit other
			// than suit; the card's own suit is never compared. For example, with the 2 of clubs
			// and 3 of hearts and suit CLUBS, either card returns true, while the 2 of clubs alone
			// returns false.
			foreach (ClassicCard lowCard in lowCards) {
				if (lowCard.Suit != suit){
					if (lowCards.Contains (card)) {
						return true;
					}
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// This is true only when the winner is itself of the led suit; once that suit has been
		/// trumped, no card of the led suit can win.
		/// </summary>
		public static bool CanFollowSuitAndWin(List<IRegionObject> cards, SUIT suit, IRegionObject winningCard) {
			ClassicCard winningCardData = (ClassicCard) winningCard.GetData();
			foreach (IRegionObject card in cards) {
				ClassicCard cardData = (ClassicCard) card.GetData();
				if (cardData.Suit == suit && cardData.Suit == winningCardData.Suit){
					if (IsCardHigher(cardData, winningCardData, suit)){
						return true;
					}
				}
			}
			return false;
		}

		public static bool CanFollowSuit(List<IRegionObject> cards, SUIT suit) {
			foreach (IRegionObject card in cards) {
				ClassicCard cardData = (ClassicCard) card.GetData();
				if (cardData.Suit == suit ){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// If the winner is not a trump, any trump qualifies; otherwise a higher trump is needed.
		/// </summary>
		public static bool CanTrump(List<IRegionObject> cards, ClassicCard winningCard, SUIT trump) {
			foreach (IRegionObject card in cards) {
				ClassicCard cardData = (ClassicCard) card.GetData();
				if (cardData.Suit == trump && IsCardHigher(cardData, winningCard, trump)){
					return true;
				}
			}
			return false;
		}
	}
}
