/*
 * Models a Skat round: the three seats, the auction, the declarer's contract and announcements,
 * and from these the bid options, trick winners, legal cards, matadors and reward. During the
 * auction, ResetBids clears state, PlaceBid records the standing bid and GetPossibleBids reads
 * both. Once Contract is set, DispatchContractSet derives Matadors from the declarer's hand plus
 * skat and raises OnContractSet. CurrentReward then reads Contract, Matadors and the discard
 * piles. The copy constructor deep-copies the contract but shares the player references.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatGame : BaseGame, ITrickGame
	{
		/// <summary>
		/// Every entry of possibleBids is above this, so while no bid stands, every value
		/// qualifies.
		/// </summary>
		public const int BID_PASS = -1;

		public GamePlayer Declarer;
		
		public GamePlayer Forehand;
		public GamePlayer Middlehand;
		public GamePlayer Rearhand;
		
		public bool Schneider;
		public bool Schwarz;
		public bool Open;
		public bool IsSkatGame;
		
		/// <summary>
		/// Ascending bid values; GetPossibleBids walks them in order, and the first entry is the
		/// only opening offer.
		/// </summary>
		private int[] possibleBids = new int[] { 18, 20, 22, 23, 24, 27, 30, 33, 35, 36, 40, 44, 45, 46, 48, 50, 54, 55, 59, 60, 63, 66, 70, 72, 77, 81, 84, 88, 90, 96, 99, 100, 108, 110, 120, 121, 132, 144, 160, 168, 192 };
		
		private SkatContract contract;
		
		/// <summary>
		/// Raised by DispatchContractSet with the contract and the schneider, schwarz and open
		/// flags.
		/// </summary>
		public event Action<SkatContract, bool, bool, bool> OnContractSet;
		
		public SkatGame()
		{
			BidValue = BID_PASS;
		}
		
		public SkatGame(SkatGame game) : base(game)
		{
			Schneider = game.Schneider;
			Schwarz = game.Schwarz;
			Open = game.Open;
			IsSkatGame = game.IsSkatGame;
			Matadors = game.Matadors;
			
			if (game.Contract != null) {
				contract = game.Contract.Copy();
			}
			
			Declarer = game.Declarer;
			
			Forehand = game.Forehand;
			Middlehand = game.Middlehand;
			Rearhand = game.Rearhand;
			
			WinnerFirstAuction = game.WinnerFirstAuction;
			StandingBidPlayer = game.StandingBidPlayer;
			BidValue = game.BidValue;
		}
		
		public override Type CardDataType {
			get {
				return typeof(ClassicCard);
			}
		}
		
		public int Matadors {
			get;
			private set;
		}
		
		public bool HasAnnouncedSomething {
			get {
				return Schneider || Schwarz || Open;
			}
		}
		
		public bool IsHandGame {
			get {
				return !IsSkatGame;
			}
		}
		
		public SkatContract Contract {
			get {
				return this.contract;
			}
			set {
				this.contract = value;
			}
		}
		
		/// <summary>
		/// Reads Contract, so a contract must already be set unless something has been announced.
		/// </summary>
		public bool CanAnnounce {
			get {
				if (HasAnnouncedSomething) { return false; }
				return IsHandGame && (Contract.IsSuitGame || Contract.Grand);
			}
		}
		
		public GamePlayer WinnerFirstAuction {
			get;
			set;
		}
		
		public GamePlayer StandingBidPlayer {
			get;
			private set;
		}
		
		public int BidValue {
			get;
			private set;
		}
		
		public void ResetBids()
		{
			WinnerFirstAuction = null;
			StandingBidPlayer = null;
			BidValue = BID_PASS;
		}
		
		public void PlaceBid(GamePlayer player, int bid)
		{
			BidValue = bid;
			StandingBidPlayer = player;
		}
		
		/// <summary>
		/// If the player won the first auction and no bid stands yet, only the lowest value is
		/// offered. Otherwise a player senior to the current holder, or anyone when there is no
		/// holder, may hold the current value, and everyone else must exceed it. For example, with
		/// 20 held by middlehand, forehand gets 20, 22, 23… and rearhand gets 22, 23….
		/// </summary>
		public List<int> GetPossibleBids(GamePlayer player)
		{
			List<int> bids = new List<int>();
			
			bool isPlayerRearhand = false;
			
			if (WinnerFirstAuction == player && StandingBidPlayer == null) {
				bids.Add(possibleBids[0]);
				return bids;
			}
			
			if (StandingBidPlayer == null || IsSenior(player, StandingBidPlayer)) {
				isPlayerRearhand = true;
			}
			
			foreach (int bid in possibleBids) {
				if (bid > BidValue || (bid == BidValue && isPlayerRearhand == true)) {
					bids.Add(bid);
				}
			}
			
			return bids;
		}
		
		/// <summary>
		/// Forehand counts as senior to everyone, itself included. Middlehand is senior only to
		/// rearhand, and rearhand to no one.
		/// </summary>
		public bool IsSenior(GamePlayer senior, GamePlayer junior)
		{
			if (senior == Forehand) {
				return true;
			}
			
			if (senior == Middlehand && junior == Rearhand) {
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// True when the first player's hand is empty. The round also ends early in null games as
		/// soon as the declarer's discard pile holds a card, and in schwarz or open games as soon
		/// as any defender's pile does.
		/// </summary>
		public bool Finished {
			get {
				CardRegion playerHand = GetRegion("hand", Players[0]);
				bool isDemand = false;
				if (contract != null) {
					if (contract.Null || contract.NullOuvert) {
						if (GetRegion("discard-pile", Declarer).CardCount > 0) {
							isDemand = true;
						}
					} else {
						if (Schwarz || Open) {
							foreach (GamePlayer player in Players) {
								if (player != Declarer && GetRegion("discard-pile", player).CardCount > 0) {
									isDemand = true;
									break;
								}
							}
						}
					}
				}
				
				return playerHand.Cards.Count <= 0 ? true : isDemand;
			}
		}

		public CardRegion Table {
			get {
				return GetRegion("table");
			}
		}
		
		public CardRegion SkatRegion {
			get {
				return GetRegion("skat");
			}
		}

		public class ScoreInfo
		{
			public ScoreInfo(int matadors, bool schneider, bool schwarz)
			{
				Matadors = matadors;
				Schneider = schneider;
				Schwarz = schwarz;
			}
			
			public int Matadors {
				get;
				private set;
			}
			
			public bool Schneider {
				get;
				private set;
			}
			
			public bool Schwarz {
				get;
				private set;
			}
		}
		
		public override CardGame Copy()
		{
			return new SkatGame(this);
		}
		
		/// <summary>
		/// Counts the declarer's discard pile plus the skat; 90 or more points sets schneider, and
		/// exactly 120 sets schwarz.
		/// </summary>
		public SkatGame.ScoreInfo GetScoreInfo() {
			int points = CalculateCardPoints(Declarer, true, "discard-pile", true);
			return new SkatGame.ScoreInfo(Matadors, points >= 90, points == 120);
		}
		
		public override int CurrentReward (GamePlayer player)
		{
			int reward = 0;
			int baseValue = 0;
			bool isDeclarer = player == Declarer;
			bool isDeclarerWon = true;
			int playerPoints = 0;

			// Base values are 9 for diamonds, 10 for hearts, 11 for spades, 12 for clubs and 24
			// for grand; the suit is checked before grand.
			if (Contract.Grand || Contract.IsSuitGame) {
				baseValue = 9;

				if (Contract.Suit == SUIT.HEARTS)
					baseValue = 10;
				else if (Contract.Suit == SUIT.SPADES)
					baseValue = 11;
				else if (Contract.Suit == SUIT.CLUBS)
					baseValue = 12;
				else if (Contract.Grand)
					baseValue = 24;
				
				
				
				// The declarer is scored on their own pile plus the skat, and any other player on
				// the combined piles of all defenders.
				playerPoints = CalculateCardPoints(player, isDeclarer, "discard-pile", true);

				
				
				if (isDeclarer) {
					if (Schneider && playerPoints < 90) {
						isDeclarerWon = false;
					}
					if ((Schwarz || Open)) {
						if (playerPoints < 120) {
							isDeclarerWon = false;
						}
					}
					isDeclarerWon = isDeclarerWon && playerPoints >= 61;
				}
				else {
					if (Schneider && playerPoints > 30) {
						isDeclarerWon = false;
					}
					if ((Schwarz || Open)) {
						if (playerPoints > 0) {
							isDeclarerWon = false;
						}
					}
					isDeclarerWon = isDeclarerWon && playerPoints < 60;
				}

				// The factor is 1 + |Matadors|, plus one for a hand game and one per announcement
				// (only in hand games), plus one for reaching schneider and one for schwarz on
				// either side. For example, clubs with 2 matadors, a skat game and 95 declarer
				// points gives 1+2+1 = 4, so 12*4 = 48.
				int matadorsOrGrandFactor = 1;
				matadorsOrGrandFactor += Math.Abs(Matadors);
				if (IsHandGame) {
					matadorsOrGrandFactor++;
					if (Schneider) {
						matadorsOrGrandFactor++;
					}
					if (Schwarz) {
						matadorsOrGrandFactor++;
					}
					if (Open) {
						matadorsOrGrandFactor++;
					}
				}
				if (playerPoints >= 90 || playerPoints <= 30) {
					matadorsOrGrandFactor++;
				}
				if (playerPoints == 120 || playerPoints == 0) {
					matadorsOrGrandFactor++;
				}
				baseValue *= matadorsOrGrandFactor;
			}
			else {
				// In null games the value depends only on hand versus skat game, and the declarer
				// wins only by taking no tricks at all.
				if (Contract.Null) {
					baseValue = 23; 
					if (IsHandGame) {
						baseValue = 35; 
					}
				} else {
					baseValue = 46; 
					if (IsHandGame) {
						baseValue = 59; 
					}
				}
				isDeclarerWon = GetRegion("discard-pile", Declarer).CardCount == 0;
			}
			
			// The declarer gets +value on a win and -2×value on a loss; a defender gets -value/2
			// when the declarer wins and +value when the declarer loses. For 48 that is 48, -96,
			// -24 and 48; for 23, -11.5 rounds to -12 because Math.Round rounds halves to even.
			if (isDeclarerWon && isDeclarer != false) {
				reward = baseValue;
			} else if (!isDeclarerWon && isDeclarer != false) {
				reward = baseValue * -2; // on loss, the declarer pays twice the game value
			} else if (isDeclarerWon) {
				reward = (int)Math.Round((baseValue / -2.0f));
			} else {
				reward = baseValue;
			}
			return reward;
		}

		public override int MaxReward (GamePlayer player)
		{
			return 408;
		}

		/// <summary>
		/// Returns the deck and every other player's hand as the regions to randomize for player,
		/// leaving out the declarer's hand under null ouvert or an open announcement.
		/// </summary>
		protected override List<CardRegion> GetRandomizeRegions (GamePlayer player)
		{
			List<CardRegion> regions = new List<CardRegion>();
			regions.Add(GetRegion("deck"));
			foreach (GamePlayer p in this.Players) {
				if (p != player && !(p == Declarer && ((Contract != null && Contract.NullOuvert) || Open) ) ) {
					regions.Add(GetRegion("hand", p));
				} 
			}
			return regions;
		}
		
		/// <summary>
		/// For the declarer, sums the card values in that player's named region, plus the skat when
		/// asked. For anyone else the player argument is ignored and the named regions of all
		/// non-declarers are summed, so both defenders get the same total.
		/// </summary>
		private int CalculateCardPoints(GamePlayer player, bool playerIsDeclarer, string region, bool takeSkatIntoAccount)
		{
			IList<Card> cards = null;
			int points = 0;
			
			if (playerIsDeclarer) {
				//declarer counts his cards and the skat cards
				cards = GetRegion(region, player).Cards;
				foreach (Card c in cards) {
					points += c.Data.Value;
				}
				
				if (takeSkatIntoAccount) {
					cards = SkatRegion.Cards;
					foreach (Card c in cards) {
						points += c.Data.Value;
					}
				}
			} else {
				foreach (GamePlayer p in Players) {
					if (p != Declarer) {
						cards = GetRegion(region, p).Cards;
						
						foreach (Card c in cards) {
							points += c.Data.Value;
						}
					}
				}
			}
			
			return points;
		}
		
		/// <summary>
		/// Uses the first card's suit as the led suit and keeps whichever card beats the current
		/// best. Returns null for an empty list.
		/// </summary>
		public Card CalculateWinningCard (IList<Card> cards)
		{
			Card winningCard = null;
			
			if (cards.Count > 0) {
				winningCard = cards[0];
				foreach (Card card in cards) {
					if (IsCardHigher(card, winningCard, cards[0])) {
						winningCard = card;
					}
				}
			}
			return winningCard;
		}
		
		public int CalculateCardPointsInHand (GamePlayer player)
		{
			return CalculateCardPoints(player, true, "hand", false);
		}
		
		/// <summary>
		/// Returns true only when one beats two, given the led suit of firstCard; a null firstCard
		/// means no suit was led.
		/// </summary>
		private bool IsCardHigher(Card one, Card two, Card firstCard) {
			ClassicCard oneCard = one.Data as ClassicCard;
			ClassicCard twoCard = two.Data as ClassicCard;
			
			int valueOne = oneCard.Rank;
			int valueTwo = twoCard.Rank;
			
			SUIT suitOne = oneCard.Suit;
			SUIT suitTwo = twoCard.Suit;
			
			ClassicCard firstCardC = null;
			SUIT demandedSuit = SUIT.NONE;
			if (firstCard != null) {
				firstCardC = firstCard.Data as ClassicCard;
				demandedSuit = firstCardC.Suit;
			}
			
			// Null games have no trumps, and the ace is raised above the king.
			if (Contract.Null || Contract.NullOuvert) {
				// value is ace
				if (valueOne == 1) {
					valueOne = 14;
				}
				if (valueTwo == 1) {
					valueTwo = 14;
				}
				
				// suit is demanded or first card and 2 cards are same suite
				if (demandedSuit == SUIT.NONE || demandedSuit == suitOne) {
					if (suitOne == suitTwo) {
						return valueOne > valueTwo;
					}
				}
				
				return false;
			}
			
			// handles jack handling
			if (valueOne == 11 && valueTwo == 11) {
				if (suitOne == SUIT.CLUBS) {
					return true;
				}
				
				if (suitOne == SUIT.SPADES && suitTwo != SUIT.CLUBS) {
					return true;
				}
				
				if (suitOne == SUIT.HEARTS && suitTwo == SUIT.DIAMONDS) {
					return true;
				}
				
				return false;
			}
			
			if (valueOne == 11 && valueTwo != 11) {
				return true;
			}
			
			if (valueOne != 11 && valueTwo == 11) {
				return false;
			}
			
			// handles suit
			if (Contract.IsSuitGame) {
				if (suitOne == Contract.Suit && suitTwo != Contract.Suit) {
					return true;
				}
				if (suitOne != Contract.Suit && suitTwo == Contract.Suit) {
					return false;
				}
			}
			
			// Outside null games the ace ranks 15 and the ten 14, putting the ten above the king
			// (13) and below the ace.
			if (valueOne == 1) {
				valueOne = 15;
			}
			
			if (valueTwo == 1) {
				valueTwo = 15;
			}
			
			if (valueOne == 10) {
				valueOne = 14;
			}
			
			if (valueTwo == 10) {
				valueTwo = 14;
			}
			
			
			// A card off the led suit can win only when it is trump, and a card of a different
			// suit than the other one never wins here.
			if (demandedSuit == SUIT.NONE || demandedSuit == suitOne || (Contract.IsSuitGame && suitOne == Contract.Suit)) {
				if (suitOne == suitTwo) {
					return valueOne > valueTwo;
				}
			}
			return false;
		}
		
		public CardRegion GetPlayerDiscardPile(GamePlayer player) {
			return GetRegion("discard-pile", player);
		}
		
		public IList<Card> GetValidCards (GamePlayer player)
		{
			IList<Card> tableCards = GetRegion("table").Cards;
			IList<Card> handCards = GetRegion("hand", player).Cards;
			return GetValidCards(player, tableCards, handCards);
		}
		
		/// <summary>
		/// With an empty table any hand card may be played. A led jack demands trump in a suit game
		/// and another jack in grand. Otherwise the led suit is demanded, with hand jacks counting
		/// as the trump suit in suit games and following only led jacks in grand. If nothing in
		/// hand follows, the whole hand is returned.
		/// </summary>
		private IList<Card> GetValidCards(GamePlayer player, IList<Card> tableCards, IList<Card> handCards) 
		{
			if (tableCards.Count == 0) {
				return handCards;
			}
				
			List<Card> validCards = new List<Card>();
				
			Card tableCard = tableCards[0];
			ClassicCard firstCard = tableCard.Data as ClassicCard;
			
			SUIT requiredSuit = firstCard.Suit;
			int extraSuit = -1;
			if (firstCard.Rank == 11) {
				if (contract.IsSuitGame) {
					requiredSuit = contract.Suit;
				} else if (contract.Grand) {
					extraSuit = 11;
					requiredSuit = SUIT.NONE;
				}
			}
			
			foreach (Card handCard in handCards) {
				ClassicCard handClassicCard = handCard.Data as ClassicCard;
				SUIT currentSuit = handClassicCard.Suit;
				int currentRank = handClassicCard.Rank;
					
				if (currentRank == 11 && contract.IsSuitGame) {
					currentSuit = contract.Suit;
				}

				if (currentRank == 11 && contract.Grand) {
					if (firstCard.Rank == 11) {
						validCards.Add(handCard);
					}
					continue;
				}
					
				if (currentSuit == requiredSuit || (extraSuit != -1 && handClassicCard.Rank == extraSuit)) {
					validCards.Add(handCard);
				}
			}
				
			if (validCards.Count > 0) {
				return validCards;
			}
			
			return handCards;
		}

		/// <summary>
		/// For suit and grand games, sorts the declarer's hand plus skat, and the trumps of the
		/// full card list (jacks plus the contract suit), highest first. Holding the club jack,
		/// Matadors counts the unbroken run of top trumps held. Otherwise it is minus the position
		/// of the declarer's highest card among the trumps, or minus the number of trumps if that
		/// card isn't one. For example, if the highest trump held is third, Matadors is -2.
		/// </summary>
		public void DispatchContractSet() {
			if (contract.IsSuitGame || contract.Grand) {
				Matadors = 0;
				List<Card> cards = new List<Card>(GetRegion("hand", Declarer).Cards);
				cards.AddRange(new List<Card>(SkatRegion.Cards));
				// The comparer's arguments are swapped so the list ends up highest first.
				cards.Sort(
					delegate(Card x, Card y) {
						return IsCardHigherForSort(y, x);
					}
				);
				ClassicCard highestCard = cards[0].Data as ClassicCard;
				bool highestIsClub = highestCard.Rank == 11 && highestCard.Suit == SUIT.CLUBS;
				
				var valids = new List<Card>();
				var fullDeck = GetCardList();
				foreach (Card c in fullDeck) {
					ClassicCard asClassic = c.Data as ClassicCard;
					if (asClassic.Rank == 11 || asClassic.Suit == contract.Suit) {
						valids.Add(c);
					}
				}
				valids.Sort(
					delegate(Card x, Card y) {
						return IsCardHigherForSort(y, x);
					}
				);
				
				int max = Math.Min(cards.Count, valids.Count);
				if (valids.Count == 4) {
					max = 4;
				}
				if (highestIsClub) {
					for (int i = 0; i < max; i++) {
						// Cards are matched by data id because the two lists come from different
						// regions.
						if (valids[i].Data.Id == cards[i].Data.Id) {
							Matadors += 1;
						} else {
							break;
						}
					}
				} else {
					int idx = valids.IndexOf(cards[0]);
					if (idx == -1) {
						Matadors = -valids.Count;
					} else {
						Matadors = -idx;
					}
				}
			}
			// The event fires for every contract, including null games, where Matadors is left
			// unchanged.
			if (OnContractSet != null) {
				OnContractSet(contract, Schneider, Schwarz, Open);
			}
		}
		
		/// <summary>
		/// Replaces Teams with team 0 holding only the declarer and team 1 holding every other
		/// player.
		/// </summary>
		public void RegisterTeams() {
			List<GameTeam> teams = new List<GameTeam>();
			
			GameTeam declarerTeam = new GameTeam(0);
			GameTeam defenderTeam = new GameTeam(1);
			
			declarerTeam.AddPlayer(Declarer);
			
			foreach (GamePlayer player in Players) {
				if (!player.Equals(Declarer)) {
					defenderTeam.AddPlayer(player);
				}
			}
			
			teams.Add(declarerTeam);
			teams.Add(defenderTeam);
			Teams = teams;
		}
		
		/// <summary>
		/// Comparer for List.Sort: 0 for the same card id, 1 when the first card beats the second
		/// with no led suit, and -1 otherwise.
		/// </summary>
		public int IsCardHigherForSort(Card firstCard, Card secondCard)
		{
			if (firstCard.Data.Id == secondCard.Data.Id)
			{
				return 0;
			}
			
			if (IsCardHigher(firstCard, secondCard, null))
			{
				return 1;
			}
			
			return -1;
		}
	}
}
