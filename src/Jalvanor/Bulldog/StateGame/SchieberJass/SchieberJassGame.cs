using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;
using JalvaNor.Cobra.StateGame.TrickGame.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SchieberJassGame : BaseGame, ITrickGame
	{
		public event Action<SUIT> OnTrumpChanged;
		public event Action<TRUMPMODE> OnTrumpModeChanged;
		public event Action<GamePlayer, SchieberJassWeis> OnAnnounceWeis;
		public event Action<GamePlayer, SchieberJassWeis> OnScoreWeis;

		SUIT trump;
		TRUMPMODE trumpMode;
		GamePlayer lastTrickWinner;
		List<SchieberJassWeis> availableWeis = new List<SchieberJassWeis>();
		List<SchieberJassWeis> announcedWeis = new List<SchieberJassWeis>();
		SchieberJassWeis winningWeis;
		List<SchieberJassWeis> canScoreWeis = new List<SchieberJassWeis>();
		List<SchieberJassWeis> scoredWeis = new List<SchieberJassWeis>();
		GamePlayer stockPlayer;

		public SchieberJassGame() 
		{
			// Setting through the properties raises the change events during construction, but no
			// handler can be attached yet.
			Trump = SUIT.NONE;
			TrumpMode = TRUMPMODE.NONE;
		}

		public SchieberJassGame(SchieberJassGame game) : base(game)
		{
			Trump = game.Trump;
			TrumpMode = game.TrumpMode;
			// Lists are copied so the clone can add and remove without touching the source. The
			// Weis objects themselves are shared between both games.
			availableWeis = new List<SchieberJassWeis>(game.AvailableWeis);
			announcedWeis = new List<SchieberJassWeis>(game.AnnouncedWeis);
			winningWeis = game.WinningWeis;
			canScoreWeis = new List<SchieberJassWeis>(game.CanScoreWeis);
			scoredWeis = new List<SchieberJassWeis>(game.ScoredWeis);
			LastTrickWinner = game.LastTrickWinner;
			stockPlayer = game.StockPlayer;
		}

		public override Type CardDataType
		{
			get
			{
				return typeof(JassCard);
			}
		}

		// Which suit is trump at the moment
		public SUIT Trump {
			get{ return trump; }
			set{ 
				trump = value;
				if (OnTrumpChanged != null)
				{
					OnTrumpChanged(trump);
				}
			}
		}

		// What mode should be used
		public TRUMPMODE TrumpMode {
			get{ return trumpMode; }
			set{
				trumpMode = value;
				if (OnTrumpModeChanged != null)
				{
					OnTrumpModeChanged(trumpMode);
				}
			}
		}

		public bool Finished
		{
			get
			{
				CardRegion hand = GetRegion("hand", Players[0]);
				// Reads only the first player's hand. This assumes all hands empty together.
				return (hand.Cards.Count <= 0);
			}
		}

		public CardRegion Table
		{
			get{ return GetRegion("table"); }
		}


		public GamePlayer LastTrickWinner
		{
			get{ return lastTrickWinner; }
			set{ lastTrickWinner = value; }
		}


		public List<SchieberJassWeis> AvailableWeis
		{
			get{ return availableWeis; }
		}

		public List<SchieberJassWeis> AnnouncedWeis
		{
			get{ return announcedWeis; }
		}

		public SchieberJassWeis WinningWeis
		{
			get{ return winningWeis; }
		}

		public List<SchieberJassWeis> CanScoreWeis
		{
			get{ return canScoreWeis; }
		}

		public List<SchieberJassWeis> ScoredWeis
		{
			get{ return scoredWeis; }
		}

		public GamePlayer StockPlayer
		{
			get{ return stockPlayer; }
		}
	

		public override CardGame Copy()
		{
			return new SchieberJassGame(this);
		}

		public override int CurrentReward(GamePlayer p)
		{
			GameTeam team = GetTeam(p);
			return CurrentReward(team);
		}

		public virtual int CurrentReward(GameTeam team)
		{
			// Assumes exactly two teams. Any team that is not Teams[0] is compared against
			// Teams[0].
			GameTeam otherTeam = (team.Id == Teams[0].Id ? Teams[1] : Teams[0]);

			// Generate guessed points of both teams
			int teamPoints 		 = GetCardPoints(team.PlayerList[0]);
			int teamTrickPoints 	 = GetAllTrickPoints(team.PlayerList[0]);
			int teamLastTrickPoints  = GetLastTrickPoints(team.PlayerList[0]);
			int teamWeisPoints       = GetWeisPoints(team.PlayerList[0]);
			int teamStockPoints      = GetStockPoints(team.PlayerList[0]);
			int otherPoints 		 = GetCardPoints(otherTeam.PlayerList[0]);
			int otherTrickPoints 	 = GetAllTrickPoints(otherTeam.PlayerList[0]);
			int otherLastTrickPoints = GetLastTrickPoints(otherTeam.PlayerList[0]);
			int otherWeisPoints      = GetWeisPoints(otherTeam.PlayerList[0]);
			int otherStockPoints     = GetStockPoints(otherTeam.PlayerList[0]);

			// Both totals use the same multiplier, so the reward is the difference scaled by the
			// trump mode. For example, spades trump with 100 against 57 gives (100 - 57) * 2 = 86.
			int teamGuessedPoints = (teamPoints + 
				teamTrickPoints + 
				teamLastTrickPoints + 
				teamWeisPoints +
				teamStockPoints
			) * GetScoreMultiplier();
			int otherGuessedPoints = (otherPoints + 
				otherTrickPoints + 
				otherLastTrickPoints + 
				otherWeisPoints +
				otherStockPoints
			) * GetScoreMultiplier();

			// Calculate reward which includes also team mate points
			return teamGuessedPoints - otherGuessedPoints;
		}

		public override int MaxReward(GamePlayer p)
		{
			// A fixed upper bound that does not depend on the player.
			return 2308;
		}

		public int GetBasePoints(GameTeam team)
		{
			return GetCardPoints(team.PlayerList[0]);
		}


		public int GetCardPoints(GamePlayer player)
		{
			int points = 0;
			foreach (Card c in GetPlayerDiscardPile(player).Cards)
			{
				JassCard jCard = (JassCard)c.Data;
				// In a trump game, trump cards count their trump value and other suits their plain
				// value. Any other mode counts nothing, so the total is 0.
				if (trumpMode == TRUMPMODE.TRUMP)
				{
					if (jCard.Suit == trump)
					{
						points += jCard.TrumpValue;
						continue;
					}
					points += jCard.Value;
				}
				else if (trumpMode == TRUMPMODE.OBENABE)
				{
					points += jCard.ObenabeValue;
				}	
				else if (trumpMode == TRUMPMODE.UNDENUFE)
				{
					points += jCard.UndenufeValue;
				}	
			}
			return points;
		}

		public int GetAllTrickPoints(GamePlayer player)
		{
			// 36 cards on one team's pile means that team took every trick.
			if (GetPlayerDiscardPile(player).Cards.Count == 36) {
				return 100;
			}
			return 0;
		}

		public int GetLastTrickPoints(GamePlayer player)
		{
			foreach (GameTeam team in Teams)
			{
				// Both the player and the last trick winner must be in the same team. With no
				// trick won yet, LastTrickWinner is null and Contains decides the result.
				if (team.Contains (player) && team.Contains (LastTrickWinner)) {
					return 5;
				}
			}
			return 0;
		}

		public int GetWeisPoints(GamePlayer player)
		{
			int points = 0;
			foreach (GameTeam team in Teams)
			{
				if (team.Contains (player)) {
					foreach (GamePlayer p in team.PlayerList)
					{
						// Only scored Weis count, summed over every member of the player's team.
						foreach (SchieberJassWeis weis in scoredWeis.FindAll(value => value.Player.Equals (p)))
						{
							points += SchieberJassWeis.WeisPoints (weis.Weis);
						}
					}
				}
			}
			return points;
		}

		public int GetStockPoints(GamePlayer player)
		{
			foreach (GameTeam team in Teams)
			{
				if (team.Contains (player) && team.Contains (stockPlayer)) {
					return 20;
				}
			}
			return 0;
		}


		public int GetScoreMultiplier() 
		{
			if (trumpMode == TRUMPMODE.TRUMP) 
			{
				// Clubs and spades sum up to double the points
				if (trump == SUIT.CLUBS || trump == SUIT.SPADES) 
				{
					return 2;
				}
			}

			// In any case Obenabe is tripple
			if (trumpMode == TRUMPMODE.OBENABE) 
			{
				return 3;
			}

			// In any case Undenufe is x 4
			if (trumpMode == TRUMPMODE.UNDENUFE) 
			{
				return 4;
			}

			return 1;
		}


		public Card CalculateWinningCard(IList<Card> cards)
		{
			// For 0 or 1 card in the row simply return the card (maybe null)
			if (cards == null || cards.Count == 0) 
			{
				return null;
			}
			if (cards.Count == 1) 
			{
				return cards[0];
			}

			// With no trumps played the led suit decides. A single trump wins outright; several
			// trumps are ranked by trump order.
			if (TrumpMode == TRUMPMODE.TRUMP)
			{
				// Get the cards in trump
				List<Card> trumps = new List<Card>();
				foreach (Card c in cards) 
				{
					JassCard vCard = (JassCard)c.Data;
					if (vCard.Suit == trump) 
					{
						trumps.Add(c);
					}
				}

				// No trumps in the cards, only need to throw
				if (trumps.Count == 0)
				{
					return FindBestNonTrumpCard(cards);
				} 

				// Exactly one trump in the cards, just return
				else if (trumps.Count == 1)
				{
					return trumps[0];
				}

				// There are multiple trump cards, we need to select
				else {
					return FindBestTrumpCard(trumps);
				}
			}

			// Not in trump mode, but in Undenufe/Obenabe or other modes
			else
			{
				return FindBestNonTrumpCard(cards);
			}
		}

		public CardRegion GetPlayerDiscardPile (GamePlayer player)
		{
			GameTeam team = GetTeam(player);
			return GetRegion("discard-pile", team);
		}

		public IList<Card> GetValidCards(GamePlayer player)
		{
			IList<Card> tableCards = GetRegion("table").Cards;
			IList<Card> handCards = GetRegion("hand", player).Cards;
			return GetValidCards(player, tableCards, handCards);
		}

		private IList<Card> GetValidCards(
			GamePlayer player,
			IList<Card> tableCards,
			IList<Card> handCards)
		{
			// No used card, then all hand cards are valid
			if (tableCards.Count == 0)
			{
				return handCards;
			}
			List<Card> validCards = new List<Card>();

			if (trumpMode == TRUMPMODE.TRUMP)
			{
				// First try to follow suit
				SUIT suit = ((JassCard)tableCards[0].Data).Suit;

				// Get state of the action
				JassCard winningCard = (JassCard)CalculateWinningCard(tableCards).Data;

				// Get all the players cards that are in trump
				List<Card> trumpCards = new List<Card>();
				foreach (Card c in handCards)
				{
					if (((JassCard)c.Data).Suit == trump)
					{
						trumpCards.Add(c);
					}
				}

				// Trump card is played, check special cases first
				if (suit == trump)
				{
					// But only if player has trump cards too
					if (trumpCards.Count > 0)
					{
						// SPECIAL CASE: Remaining Jack, then no choice
						if (trumpCards.Count == 1 && ((JassCard)trumpCards[0].Data).Rank == 11)
						{
							return handCards;
						}

						// General rule is to overtake, but only if it makes sense
						foreach (Card c in trumpCards)
						{
							JassCard alpha = (JassCard)c.Data;
							if (alpha.TrumpInternalValue > winningCard.TrumpInternalValue)
							{
								validCards.Add(c);
							}
						}
						// Player trumps but has a lower trump card & Throw away lower card
						if (validCards.Count == 0)
						{
							return trumpCards;
						}
						else
						{
							return validCards;
						}
					}
					else
					{
						// Player has no trumps
						return handCards;
					}
				}

				// A non-trump card is played
				else
				{
					// Create list of suit cards
					foreach (Card c in handCards)
					{
						if (((JassCard)c.Data).Suit == suit)
						{
							validCards.Add(c);
						}
					}

					// Player does not have a suit card, he could play any
					// exception: he could still play a trump card
					if (validCards.Count == 0)
					{
						validCards = new List<Card>(handCards);
					}
					else
					{
						validCards.AddRange(trumpCards);
					}

					// Add case that player is playing trump on a non-trump suit (currently winning in trump)
					if ( winningCard.Suit == trump )
					{
						foreach (Card c in trumpCards)
						{
							JassCard alpha = (JassCard)c.Data;
							if (alpha.TrumpInternalValue < winningCard.TrumpInternalValue)
							{
								validCards.Remove(c);
							}
						}
					}

					// Throw away lower card
					if (validCards.Count == 0)
					{
						return handCards;
					}
					return validCards;
				}

			}

			/* Other modes are handled the same cases*/
			if (trumpMode == TRUMPMODE.OBENABE || trumpMode == TRUMPMODE.UNDENUFE)
			{
				SUIT suit = ((JassCard)tableCards[0].Data).Suit;

				foreach (Card c in handCards)
				{
					if (((JassCard)c.Data).Suit == suit)
					{
						validCards.Add(c);
					}
				}

				if (validCards.Count == 0)
				{
					return handCards;
				}
				else
				{
					return validCards;
				}
			}

			// If there is no rule handled, than return an empty list
			return validCards;
		}

		/**
		 * Calculates the best card in a suit (non-trump) column
		 * @params cards of the column
		 * @returns JassCard
		 */
		private Card FindBestNonTrumpCard(IList<Card> cards)
		{
			if (cards==null || cards.Count == 0) 
			{
				return null;
			}
			if (cards.Count == 1) 
			{
				return cards[0];
			}

			// First step: Create a list of all cards in the required suit
			SUIT suit = ((JassCard)cards[0].Data).Suit;
			List<Card> suitCards = new List<Card>();
			foreach (Card c in cards)
			{
				if (((JassCard)c.Data).Suit == suit)
				{
					suitCards.Add(c);
				}
			}

			// Simple case: only one card is actually in suit
			if (suitCards.Count == 1)
			{
				return suitCards[0];
			}

			// Now calculate card with highest value
			int bestValue = -1;
			Card bestCard = null;

			if (trumpMode == TRUMPMODE.OBENABE)
			{
				foreach (Card c in suitCards) 
				{
					int cardValue = ((JassCard)c.Data).ObenabeInternalValue;
					if (cardValue > bestValue) 
					{
						bestValue = cardValue;
						bestCard = c;
					}
				}
			}
			else if (trumpMode == TRUMPMODE.UNDENUFE)
			{
				foreach (Card c in suitCards) 
				{
					int cardValue = ((JassCard)c.Data).UndenufeInternalValue;
					if (cardValue > bestValue) 
					{
						bestValue = cardValue;
						bestCard = c;
					}
				}
			}
			// Calculate the best card using normal values
			else 
			{
				foreach (Card c in suitCards) 
				{
					int cardValue = ((JassCard)c.Data).InternalValue;
					if (cardValue > bestValue) 
					{
						bestValue = cardValue;
						bestCard = c;
					}
				}
			}
			return bestCard;
		}

		private Card FindBestTrumpCard(IList<Card> cards)
		{
			if (cards==null || cards.Count == 0) 
			{
				return null;
			}
			if (cards.Count == 1) 
			{
				return cards[0];
			}

			// Find highest trump
			int alphaHighestTrump = 0;
			Card alphaHighCard = null;
			foreach (Card c in cards) 
			{
				int value = ((JassCard)c.Data).TrumpInternalValue;
				if (value > alphaHighestTrump) 
				{
					alphaHighestTrump = value;
					alphaHighCard = c;
				}
			}

			return alphaHighCard;
		}


		public SchieberJassWeis GetWeis(WEIS weis, string cardId)
		{
			return availableWeis.Find (value => value.Weis == weis && value.Cards != null && value.Cards.Count > 0 && value.Cards [0].Data.Id.Equals (cardId));
		}

		public List<SchieberJassWeis> GetWeis(GamePlayer player)
		{
			return availableWeis.FindAll (value => value.Player.Equals (player));
		}

		public void CheckWeis()
		{
			foreach (GamePlayer player in Players)
			{
				// Get all cards in the hand of the player, but copy and sort them
				List<Card> cardsInHand = new List<Card>(GetRegion ("hand", player).Cards);
				List<Card> sortedCardsInHand = new List<Card>(GetRegion ("hand", player).Cards);

				// A quartet needs all four cards of one rank. Only ranks 1 and 9 to 13 are
				// checked, and one hand can yield several quartets.
				List<Card> quaternary = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 1);
				List<Card> quaternary_9 = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 9);
				List<Card> quaternary_10 = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 10);
				List<Card> quaternary_11 = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 11);
				List<Card> quaternary_12 = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 12);
				List<Card> quaternary_13 = cardsInHand.FindAll (value => ((JassCard)value.Data).Rank == 13);

				// Weis 4er
				if (quaternary.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_ACE, quaternary));
				}
				if (quaternary_9.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_NINE, quaternary_9));
				}
				if (quaternary_10.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_TEN, quaternary_10));
				}
				if (quaternary_11.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_JACK, quaternary_11));
				}
				if (quaternary_12.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_QUEEN, quaternary_12));
				}
				if (quaternary_13.Count == 4)
				{
					availableWeis.Add (new SchieberJassWeis (player, WEIS.QUARTET_KING, quaternary_13));
				}

				// NOTE: Find weis sequence, sadly this has some more search operations involved

				// Sort cards in the same suit on top of each other, so sequences can be analyzed
				sortedCardsInHand.Sort(delegate(Card x, Card y) {
					JassCard jCardX = (JassCard)x.Data;
					JassCard jCardY = (JassCard)y.Data;
					if (SchieberJassWeis.weisSuitOrder.IndexOf (jCardX.Suit) > SchieberJassWeis.weisSuitOrder.IndexOf (jCardY.Suit)) {
						return 1;
					} else if (SchieberJassWeis.weisSuitOrder.IndexOf (jCardX.Suit) < SchieberJassWeis.weisSuitOrder.IndexOf (jCardY.Suit)) {
						return -1;
					} else if (SchieberJassWeis.weisRankOrder.IndexOf (jCardX.Rank) > SchieberJassWeis.weisRankOrder.IndexOf (jCardY.Rank)) {
						return 1;
					} else if (SchieberJassWeis.weisRankOrder.IndexOf (jCardX.Rank) < SchieberJassWeis.weisRankOrder.IndexOf (jCardY.Rank)) {
						return -1;
					} 
					return 0;
				});

				List<List<Card>> weisSequenceCards = new List<List<Card>> ();

				// Throws when the hand is empty, so this must run while every player still holds
				// cards.
				JassCard current = (JassCard)sortedCardsInHand [0].Data;
				List<Card> currentCardList = new List<Card> () { sortedCardsInHand [0] };
				weisSequenceCards.Add (currentCardList);

				for (int i = 1; i < sortedCardsInHand.Count; i++) {

					JassCard next = (JassCard)sortedCardsInHand [i].Data;
					// A run continues only in the same suit and at the next index in
					// weisRankOrder; any gap or suit change starts a new group. Groups of one or
					// two cards are collected but never matched below.
					if ((current.Suit == next.Suit) && 
						(SchieberJassWeis.weisRankOrder.IndexOf (current.Rank) + 1 == SchieberJassWeis.weisRankOrder.IndexOf (next.Rank))) {
						currentCardList.Add (sortedCardsInHand [i]);
					} else {

						currentCardList = new List<Card> () { sortedCardsInHand [i] };
						weisSequenceCards.Add (currentCardList);
					}
					current = next;
				}

				// Check lists
				foreach (List<Card> nextCardList in weisSequenceCards) {
					// Check for the weis type depending on the count
					switch (nextCardList.Count) {
					case 3:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_THREE, nextCardList));
						break;
					case 4:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_FOUR, nextCardList));
						break;
					case 5:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_FIVE, nextCardList));
						break;
					case 6:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_SIX, nextCardList));
						break;
					case 7:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_SEVEN, nextCardList));
						break;
					case 8:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_EIGHT, nextCardList));
						break;
					case 9:
						availableWeis.Add (new SchieberJassWeis (player, WEIS.SEQUENCE_NINE, nextCardList));
						break;
					}
				}
			}
		}

		public void AnnounceWeis(GamePlayer p, SchieberJassWeis weis)
		{
			// Add the weis to the announceWeis list and sort it
			if (weis != null) {
				announcedWeis.Add (weis);
				// SortWeis puts the strongest Weis first under the current trump, so index 0 is
				// the leader after each announcement.
				SchieberJassWeis.SortWeis(ref announcedWeis, Trump);

				// First element of the announced weis is currently the winning one
				winningWeis = announcedWeis[0];

				// Only the team holding the leading Weis may score. The list is rebuilt from every
				// Weis that team has available, not just the announced ones.
				canScoreWeis.Clear ();
				foreach (GameTeam team in Teams)
				{
					if (team.Contains (announcedWeis [0].Player)) {
						foreach (GamePlayer player in team.PlayerList) {
							canScoreWeis.AddRange (availableWeis.FindAll (value => value.Player.Equals (player)));
						}
					}
				}
			}

			// Publish change event
			if (OnAnnounceWeis != null)
			{
				OnAnnounceWeis(p, weis);
			}
		}

		public bool HasAnnouncedWeis(GamePlayer player)
		{
			return (announcedWeis.Find(value => value.Player.Equals (player)) != null); 
		}

		public void ScoreWeis(GamePlayer player, SchieberJassWeis weis)
		{
			// If weis == null remove all weis of this player from scorable weis
			if (weis == null) {
				canScoreWeis.RemoveAll (value => value.Player.Equals (player));
			} else {
				// This might happen when looking at other players cards, Weis cards are transmitted unhidden
				SetCardsAsKnown (weis.Cards, true);

				scoredWeis.Add (weis);
				canScoreWeis.Remove (weis);
				// Clearing the leader after any score means WinningWeis is null from then on, even
				// if other scorable Weis remain.
				winningWeis = null;
			}
			if (OnScoreWeis != null)
			{
				OnScoreWeis(player, weis);
			}
		}
	

		public void CheckStock()
		{
			foreach (GamePlayer player in Players)
			{
				List<Card> cardList = new List<Card> (GetRegion ("hand", player).Cards);
				bool hasQueen = (cardList.Find (value => ((JassCard)value.Data).Suit == Trump && 
					((JassCard)value.Data).Rank == 12) != null);
				bool hasKing = (cardList.Find (value => ((JassCard)value.Data).Suit == Trump && 
					((JassCard)value.Data).Rank == 13) != null);

				// Only the first player holding both the trump queen (12) and king (13) is
				// recorded. If no one has both, stockPlayer keeps its old value.
				if (hasQueen && hasKing)
				{
					stockPlayer = player;
					break;
				}
			}
		}

		public static int MergePointsAndMeld(int points, int meld)
		{
			// Check allowed values first
			if (points > 21463 || meld > 99999) {
				Debug.LogError ("Can't merge points and meld: values out of range");
				return -1;
			}
			if (points < 0 || meld < 0) {
				Debug.LogError ("Can't merge points and meld: values can't be negative");
				return -1;
			}

			// Returns the merged value of points and meld. Five digits are reserved for the meld
			// 
			// Example:
			// 	points = 23, meld = 10
			// 	returns: 2300010
			//  
			return (points * 100000) + meld;
		}

		public static void SplitPointsAndMeld(int merged, out int points, out int meld)
		{
			// Inverse of MergePointsAndMeld: 2300010 splits into points 23 and meld 10. A merged
			// value of -1 splits into 0 and -1, so check for -1 before splitting.
			points = merged / 100000;
			meld = merged % 100000;
		}

		public override void Randomize(GamePlayer player)
		{
			// Get all the randomized regions of the specified player
			List<CardRegion> regions = GetRandomizeRegions(player);

			// Get all cards that are candidates to be randomized..
			// .. and store the count of cards for each region
			List<Card> cards = new List<Card>();
			Dictionary<CardRegion, int> counts = new Dictionary<CardRegion, int>();
			foreach (CardRegion region in regions)
			{
				counts.Add(region, 0);

				// Add the card to the list
				foreach (Card card in region.Cards)
				{
					// NOTE: For a schnieber jass game cards that are known already should not be randomized
					if (!knownCards.Contains(card))
					{
						cards.Add(card);
						counts[region]++;
					}
				}
			}

			// Shuffle card order
			cards.Shuffle();

			// Set the target region to each card given the counts
			foreach (KeyValuePair<CardRegion, int> entry in counts)
			{ 								
				for (int j = 0; j < entry.Value; j++) 
				{
					// Pops from the back of the shuffled list, so each region gets back exactly as
					// many unknown cards as it gave up; the total popped equals the number added,
					// so the list ends empty.
					cards.PopBack().Region = entry.Key;
				}
			}
		}
	}
}
