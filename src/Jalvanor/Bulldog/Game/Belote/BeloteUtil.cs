/*
 * Implements the Belote play rules: which cards in a player's hand may be played onto the current
 * trick, which card is winning a trick, the belote and rebelote checks on the trump king and
 * queen, and score offsets. GetPossibleCardsToPlay reads the player's "hand" region from the
 * manager and finds the current winner through CalculateWinningCard. It then narrows the hand by
 * lead suit, trump and team. IsCardHigher is the one comparison behind both the winner calculation
 * and trump overtaking. Cards are read as ClassicCard through GetData, and trump values are read
 * by casting to BeloteCard.
 */
using UnityEngine;
using System.Linq;

using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

using System.Collections.Generic;

using JalvaNor.Bulldog.Game.Belote.Manager;
using JalvaNor.Bulldog.Game.Belote.Model;

namespace JalvaNor.Bulldog.Game.Belote
{
	public class BeloteUtil
	{
		private static BeloteGameManager gm;
		
		public BeloteUtil() 
		{
		}
		
		public static List<IRegionObject> GetPossibleCardsToPlay(BeloteGameManager ccgManager, SUIT trump, CobraPlayer player, List<IRegionObject> tableCards )
		{
			return GetValidCards(ccgManager, trump, player, tableCards );
		}

		
		private static List<IRegionObject> GetValidCards(BeloteGameManager ccgManager, SUIT trump, CobraPlayer player, List<IRegionObject> originalTableCards )
		{
			
			List<IRegionObject> validCards = new List<IRegionObject>();
			
			List<IRegionObject> myCards = new List<IRegionObject>();

			List<IRegionObject> tableCards = new List<IRegionObject>(originalTableCards);
		
			
			foreach( IRegionObject card in ccgManager.GetRegion(player, "hand").GetRegionObjectList())
			{
				myCards.Add(card);
			}
			
			//if the player needs to play first
			if( tableCards.Count == 0 )
			{
				//any card is playable
				return myCards;	
			}
			
			else
			{	
								
				// The lead suit is taken from tableCards[0], both here and in the comparisons
				// below, so the table cards must be in play order.
				IRegionObject currentWinningCard = CalculateWinningCard(tableCards, trump);
				
				ClassicCard currentWinningBeloteCard = (ClassicCard)currentWinningCard.GetData();
				
				ClassicCard firstBeloteCardOnTable = (ClassicCard)tableCards[0].GetData();
				
				// Both flags scan the whole hand, not only the cards that could beat the current
				// winner.
				bool hasSuit = false;
				bool hasTrump = false;
				
				foreach( IRegionObject card in myCards )
				{
					ClassicCard cardToCheck = (ClassicCard)card.GetData();
					
					if( cardToCheck.Suit == firstBeloteCardOnTable.Suit )
					{
						hasSuit = true;
					}
					
					if( trump == cardToCheck.Suit )
					{
						hasTrump = true;
					}
				}
				
				

				
				// The team is taken from the winning card's owner, so a partner's winning card
				// frees the player from having to trump.
				Team winningTeam = ccgManager.GetTeamByPlayer(currentWinningCard.GetOwner());
				Team playerTeam = ccgManager.GetTeamByPlayer(player);
				
				// The rules apply in this order: follow the lead suit, and when trump was led also
				// overtake if able; without the lead suit, play freely if the own team is winning;
				// otherwise trump; otherwise discard anything.
				if( hasSuit )
				{					
					
					if( firstBeloteCardOnTable.Suit == trump && hasTrump != false )
					{
						validCards = GetHigherTrumpCardsIfPossible(myCards, currentWinningBeloteCard, trump);
					}
					
					else
					{
						validCards = GetCardsOfSuit(myCards, firstBeloteCardOnTable.Suit);
					}
				}
				
				else if( winningTeam == playerTeam  )
				{
					validCards = myCards;
				}
				
				else if( hasTrump )
				{
					validCards = GetHigherTrumpCardsIfPossible(myCards, currentWinningBeloteCard, trump);
				}
		
				else
				{
					validCards = myCards;
				}
				
				return validCards;
			}
		}
		
		private static List<IRegionObject> GetCardsOfSuit(List<IRegionObject> cards, SUIT suit)
		{
			List<IRegionObject> orderedList = new List<IRegionObject>();
			
			foreach( IRegionObject card in cards )
			{
				ClassicCard beloteCard = (ClassicCard)card.GetData();
				
				if( beloteCard.Suit == suit )
				{
					orderedList.Add(card);
				}				
			}
			
			return orderedList;
		}
		
		/// <summary>
		/// Lists the trumps that beat card, and falls back to all trumps if none do. Both callers
		/// reach this only when the hand holds trump, so the result is never empty there.
		/// </summary>
		private static List<IRegionObject> GetHigherTrumpCardsIfPossible(List<IRegionObject> myCards, ClassicCard card, SUIT trump)
		{
			List<IRegionObject> orderedList = new List<IRegionObject>();
			
			foreach( IRegionObject cardfromList in myCards)
			{				
				if(
					((ClassicCard)cardfromList.GetData()).Suit == trump 
					&& IsCardHigher(((ClassicCard)cardfromList.GetData()), card, trump, SUIT.NONE)
				)
				{
					orderedList.Add(cardfromList);
				}				
			}
			
			if(	orderedList.Count == 0 )
			{
				foreach( IRegionObject cardfromList in myCards)
				{				
					if(
						((ClassicCard)cardfromList.GetData()).Suit == trump 
					)
					{
						orderedList.Add(cardfromList);
					}	
				}				
			}
			
			return orderedList;
		}
		
		/// <summary>
		/// Starts with no winner, which IsCardHigher treats as beaten by anything, so the first
		/// card becomes the initial winner. A later card replaces it only when strictly higher, so
		/// ties keep the earlier card. An empty list returns null.
		/// </summary>
		public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT trumpSuit)
		{
			IRegionObject winningCard = null;
			
			ClassicCard currentWinningBeloteCard = null;
			
			foreach( IRegionObject card in cards)
			{
				if( IsCardHigher(
						(ClassicCard)card.GetData(), 
						currentWinningBeloteCard, 
						trumpSuit,
						((ClassicCard)cards[0].GetData()).Suit
						)
					)
				{
					currentWinningBeloteCard = ((ClassicCard)card.GetData());
					winningCard = card;
				}				
			}
			
			return winningCard;
		}
		
		/// <summary>
		/// A null card1 never wins and a null card2 always loses; CalculateWinningCard relies on
		/// this for its first comparison.
		/// </summary>
		public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit, SUIT leadingSuit = SUIT.NONE)
		{
			if( card1 == null )
			{
				return false;
			}
			
			if( card2 == null )
			{
				return true;
			}

						
			if( card1.Suit != card2.Suit )
			{
				if( card1.Suit == trumpSuit )
				{
					return true;
				}
				
				else if( card2.Suit == trumpSuit )
				{
					return false;
				}
				
				else if( leadingSuit != SUIT.NONE )
				{
					if( card1.Suit == leadingSuit )
					{
						return true;
					}
					
					else if( card2.Suit == leadingSuit )
					{
						return false;
					}
				}
				
				// Reached when the suits differ and neither is trump nor the lead suit, or when no
				// lead suit was given; card1 is then reported higher.
				return true;
			}
			
			else
			{	

				if( card1.Suit != trumpSuit )
				{
					return (card1.InternalValue > card2.InternalValue);
				}

				// Cards of the same trump suit are compared by TrumpInternalValue, so both must be
				// BeloteCard instances or the cast throws.
				return (((BeloteCard)card1).TrumpInternalValue > ((BeloteCard)card2).TrumpInternalValue);
			}
		}

		/// <summary>
		/// True only when the played card is the trump king (13) or queen (12) and the hand also
		/// holds the other one. Playing any other trump returns false even if the hand holds both.
		/// </summary>
		public static bool HasBelote(IRegionObject cardToThrow, List<IRegionObject> cardsInHand, SUIT trump)
		{			
			ClassicCard card = (ClassicCard)cardToThrow.GetData();
			
			if( card.Suit != trump )
			{
				return false;
			}
			
			bool player_has_king = false;
			bool player_has_queen = false;
			
			foreach( IRegionObject cardInHand in cardsInHand)
			{				
				ClassicCard cardFromPlayer = (ClassicCard)cardInHand.GetData();
				
				if(cardFromPlayer.Rank == 13 && cardFromPlayer.Suit == trump )
				{
					player_has_king = true;
				}
				
				else if(cardFromPlayer.Rank == 12 && cardFromPlayer.Suit == trump )
				{
					player_has_queen = true;
				}
			}
			
			if( card.Rank == 13 )
			{
				if( player_has_queen )
				{
					return true;
				}
			}
			
			if( card.Rank == 12 )
			{
				if( player_has_king )
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// The hand is not checked here: once belote is true, any trump king or queen counts.
		/// </summary>
		public static bool HasRebelote(IRegionObject cardToThrow, bool belote, SUIT trump)
		{
			ClassicCard card = (ClassicCard)cardToThrow.GetData();
			
			if( belote && card.Suit == trump )
			{			
				if( card.Rank == 12 || card.Rank == 13 )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Subtracts a threshold chosen by the two inputs, and a belote holder raises it by 10.
		/// Example: 100 points with no belote holder and the flag false gives 19; with a holder it
		/// gives 9.
		/// </summary>
		public static int GetRankingByPoints(int points, CobraPlayer playerWithBelote, bool dixDeDerIsHundredPoints)		
		{
			if(playerWithBelote != null)
			{
				if(dixDeDerIsHundredPoints)
				{
					return points-136;
				}
				
				return points-91;
			}
			
			if(dixDeDerIsHundredPoints)
			{
				return points - 126;
			}
			
			return points-81;
		}
		
		/// <summary>
		/// Counts the cards of whatever suit is passed, trump or not.
		/// </summary>
		public static int GetNumberOfTrumpCards(List<IRegionObject> cards, SUIT suit)
		{
			int nr = 0;
			
			foreach( IRegionObject card in cards)
			{				
				if(((ClassicCard)card.GetData()).Suit == suit )
				{
					nr++;
				}				
			}
			
			return nr;
		}
		
		public static bool CardOfRankAndSuitInCards(List<IRegionObject> cards, int rank, SUIT suit)
		{
			foreach( IRegionObject card in cards)
			{				
				ClassicCard cardToCheck = (ClassicCard)card.GetData();
				
				if(cardToCheck.Rank == rank && cardToCheck.Suit == suit )
				{
					return true;
				}				
			}
			
			return false;
		}
		
		/// <summary>
		/// Matches by rank and suit only, not by object. Duplicates in cards can match the same
		/// cardlist entry, and an empty cards list returns true.
		/// </summary>
		public static bool CardsInCardlist(List<IRegionObject> cards, List<IRegionObject> cardlist)
		{
			if( cards.Count > cardlist.Count )
			{
				return false;
			}
			
			bool found = true;
			foreach( IRegionObject card in cards)
			{				
				ClassicCard cardToCheck = (ClassicCard)card.GetData();
				
				found = CardOfRankAndSuitInCards(cardlist, cardToCheck.Rank, cardToCheck.Suit);
				
				if( !found )
				{
					return false;
				}
			}
			
			return found;
		}

		/// <summary>
		/// extraCard counts as if it were one of cards when looking for the trump king and queen.
		/// </summary>
		public static bool BeloteInCards(List<IRegionObject> cards, SUIT trumpsuit, ClassicCard extraCard = null)
		{
			bool king = CardOfRankAndSuitInCards(cards, 13, trumpsuit);
			bool queen = CardOfRankAndSuitInCards(cards, 12, trumpsuit);
			
			if( extraCard != null )
			{
				if(extraCard.Suit == trumpsuit && extraCard.Rank == 13)
				{
					king = true;
				}
				if(extraCard.Suit == trumpsuit && extraCard.Rank == 12)
				{
					queen = true;
				}
			}
			
			if( !queen )
			{
				return false;
			}
			
			return king;
		}

		/// <summary>
		/// Looks for rank 1 in every suit except trump and NONE, testing extraCard before the list.
		/// </summary>
		public static bool AceOfNonTrumpsuitInCards(SUIT trumpsuit, List<IRegionObject> cards, ClassicCard extraCard = null)
		{
			if( extraCard != null && extraCard.Suit != trumpsuit && extraCard.Rank == 1)
			{
				return true;
			}
			
			List<SUIT> allsuits = System.Enum.GetValues(typeof(SUIT)).Cast<SUIT>().ToList();
			allsuits.Remove(SUIT.NONE);
			allsuits.Remove(trumpsuit);

			foreach( SUIT suit in allsuits )
			{
				if( CardOfRankAndSuitInCards(cards, 1, suit) )
				{
					return true;
				}
			}
			
			return false;
		}
	}
}
