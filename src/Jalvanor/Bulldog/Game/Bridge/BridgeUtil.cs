using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Bridge.View;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.Game.Bridge {
	/// <summary>
	/// Static rules helpers for card legality, trick winners and vulnerability.
	/// </summary>
	public class BridgeUtil {

		public static string NORTH = "game.bridge.playfield.north";
		public static string WEST = "game.bridge.playfield.west";
		public static string SOUTH = "game.bridge.playfield.south";
		public static string EAST = "game.bridge.playfield.east";

		/// <summary>
		/// Legal only if the card passes follow-suit rules and its owner has not already put a card
		/// on the table this trick.
		/// </summary>
		public static bool CanPlayCard(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck){

			// Check if this specific card can be played 

			bool isCorrectCard = GetValidCards(ccgManager, trumpSuit, player, tableCards, cardToCheck).Count((value) => {
				// Matching is by data Id, so the result is true only when exactly one valid card
				// carries that Id.
				return value.GetData().Id == cardToCheck.GetData().Id;
			}) == 1;

			bool isFirstCardForPlayer = tableCards.Count((value) => {
				return value.GetOwner().Id() == cardToCheck.GetOwner().Id();
			}) == 0;

			return isCorrectCard && isFirstCardForPlayer;					

		}

		public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> tableCards){

			// This is to know wich cards the player can play

			return GetValidCards(ccgManager, trumpSuit, player, tableCards, null);
		}

		/// <summary>
		/// Returns the player's playable cards: all of them when leading or void in the led suit,
		/// otherwise only the led suit.
		/// </summary>
		private static List<IRegionObject> GetValidCards(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> originalTableCards, IRegionObject cardToCheck ){


			/*
				IN can play method we have to check if the suit in the table is the same as the card the player have in the hand.
				The player MUST play a card with the same suit if he has.

			 	This method returns a list with all the possibles Cards that the player can play. 
				If the length is MORE than 0, the player can play any of that cards. 

				Useful to highlight this pool of cards and to know if the specfic card the player wants to play is valid.
			*/

			List<IRegionObject> listOfCardsToPlay = new List<IRegionObject>();
			List<IRegionObject> hand = new List<IRegionObject>();
			List<IRegionObject> tableCards = new List<IRegionObject>();

			// Get the hand of the specific player
			foreach( IRegionObject card in ccgManager.GetRegion( player, "hand" ).GetRegionObjectList() ){
				hand.Add( card );
			}

			// The checked card may already have left the hand region, so it is added back to be
			// judged with the rest.
			if( cardToCheck != null && !hand.Contains( cardToCheck ) ){
				hand.Add( cardToCheck );
			}

			// Get the cards in the table 
			foreach( IRegionObject card in originalTableCards ){
				
				// The checked card is dropped from the table copy so it cannot count as the lead
				// it must follow.
				if( cardToCheck == null || card.GetData().Id != cardToCheck.GetData().Id ){
					
					tableCards.Add(card);

				}
			}


			// Do not check anything if the table is empty
			if( tableCards.Count == 0 ){
				return hand;
			}
			
			// The first remaining table card sets the led suit.
			ClassicCard tableCardsSuit = (ClassicCard)tableCards [0].GetData ();


			bool haveSameSuit = false;


			// Recorremos cartas en la mano buscando una con la misma pinta que la carta en mesa
			foreach( IRegionObject card in hand ){
				
				ClassicCard cas = (ClassicCard)card.GetData();
				
				if( cas.Suit == tableCardsSuit.Suit ){
					haveSameSuit = true;
				}
				
			}


			// Ahora recorremos y filtramos cartas válidas
			foreach( IRegionObject card in hand ){
				
				ClassicCard cas = (ClassicCard)card.GetData();
				
				// Hay cartas con la misma pinta, así que chequeamos si la carta actual tiene esa pinta
				if( haveSameSuit  && cas.Suit == tableCardsSuit.Suit ){
					listOfCardsToPlay.Add( card );
				}

				// No hay cartas con la misma pinta, entonces todas son válidas
				if( !haveSameSuit ){
					listOfCardsToPlay.Add( card );
				}				
				
			}

			return listOfCardsToPlay;

		}

		/// <summary>
		/// Returns the first card of the highest rank among ties; null for an empty list.
		/// </summary>
		public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT trumpSuit ){

			IRegionObject winningCard = null;
			ClassicCard winningCardData = null;
			
			for (int i=0; i<cards.Count; i++) {
				ClassicCard cardData = (ClassicCard)cards [i].GetData ();
				if( IsCardHigher( cardData , winningCardData, trumpSuit ) ){
					winningCardData = (ClassicCard)cards[i].GetData();
					winningCard = cards [i];
				}
				
			}
			
			return winningCard;
			
		}

		/// <summary>
		/// A card of another suit than the current best only wins when it is trump; with no trump
		/// it never wins. Same suit compares InternalValue.
		/// </summary>
		public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit ) {

			if( card1 == null ) return false;
			if( card2 == null ) return true;

			if( card1.Suit != card2.Suit) {
				
				if( trumpSuit == SUIT.NONE) return false;
				
				return (card1.Suit == trumpSuit);
				
			} 

			return card1.InternalValue > card2.InternalValue;
		}


		/// <summary>
		/// Maps a status 0 to 3 to the vulnerable teams: none, team 0, team 1, both. Any other id
		/// throws KeyNotFoundException.
		/// </summary>
		public static Team[] VulnerabilityStatus(ClassicCardGameManager ccgManager, int statusId){

		
			Team team0 = ccgManager.GetTeamById(0);
			Team team1 = ccgManager.GetTeamById(1);

			
			Dictionary<int, Team[]> vulnerabilityStatusOptions = new Dictionary<int, Team[]>();
			
			// The table is rebuilt on every call.
			vulnerabilityStatusOptions.Add(0, new Team[0] );
			vulnerabilityStatusOptions.Add(1, new Team[1]{ team0 } );
			vulnerabilityStatusOptions.Add(2, new Team[1]{ team1 } );		
			vulnerabilityStatusOptions.Add(3, new Team[2]{ team0, team1 } );

			
			return vulnerabilityStatusOptions[statusId];
			
		}

		public static bool IsTeamVulnerable (ClassicCardGameManager ccgManager, int statusId, Team team){
			Team[] var = VulnerabilityStatus(ccgManager, statusId);
			
			if (var.Contains(team))
				return true;
			else
				return false;
		}
		
	}
}
