using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
	/// <summary>
	/// Schafkopf util functions.
	/// </summary>
	class SchafkopfUtil
	{
		/// <summary>
		/// Returns the possible cards to play a certain hand with a certain game type.
		/// </summary>
		/// <returns>The possible cards to play.</returns>
		/// <param name="cgManger">Cg manger.</param>
		/// <param name="gametype">Gametype.</param>
		/// <param name="player">Player.</param>
		/// <param name="cardsOnTable">Cards on table.</param>
		/// <param name="chosenSuit">Chosen suit.</param>
		public static List<IRegionObject> GetPossibleCardsToPlay (ClassicCardGameManager cgManger, SCHAFKOPFGAMETYPE gametype, CobraPlayer player, List<IRegionObject> cardsOnTable, SUIT chosenSuit)
		{

			// Only ACEGAME, the two WENZ types and the two SUITSOLO types are handled; any other
			// game type gets null, so callers must check for null before using the result.
			if (gametype == SCHAFKOPFGAMETYPE.ACEGAME) {
				return GetValidCardsForAceGame(cgManger,player,cardsOnTable,chosenSuit);
			}
			if (gametype == SCHAFKOPFGAMETYPE.WENZ || gametype == SCHAFKOPFGAMETYPE.WENZTOUT) {
				return GetValidCardsForWenzGame (cgManger,player,cardsOnTable);
			}
			if (gametype == SCHAFKOPFGAMETYPE.SUITSOLO || gametype == SCHAFKOPFGAMETYPE.SUITSOLOTOUT) {
				return GetValidCardsForSuitSoloGame (cgManger,player,cardsOnTable,chosenSuit);
			}
			return null;
		}

		/// <summary>
		/// Returns possible cards from hand to play in a suit solo game, given the leading cards.
		/// </summary>
		/// <returns>The valid cards for suit solo game.</returns>
		/// <param name="cgManager">Cg manager.</param>
		/// <param name="player">Player.</param>
		/// <param name="originalTableCards">Original table cards.</param>
		/// <param name="chosenSuit">Chosen suit.</param>
		private static List<IRegionObject> GetValidCardsForSuitSoloGame (ClassicCardGameManager cgManager, CobraPlayer player, List<IRegionObject> originalTableCards, SUIT chosenSuit)
		{
			List<IRegionObject> validCards = new List<IRegionObject> ();
			List<IRegionObject> handCards = new List<IRegionObject> ();
			// The table list is copied so the caller's list is never changed here.
			List<IRegionObject> tableCards = new List<IRegionObject> (originalTableCards);
			handCards.AddRange (cgManager.GetRegion (player, "hand").GetRegionObjectList ());

			// The leader of a trick may play any card in the hand.
			if (tableCards.Count == 0) {
				return handCards;
			}
			ClassicCard firstCard = (ClassicCard)tableCards [0].GetData ();


			// A gentlemen card or a card of the chosen suit leads trump. Players must answer with
			// trump, meaning a gentlemen card or a chosen-suit card, and may play anything only
			// when they hold none.
			if (IsGentleMenCard (firstCard) || firstCard.Suit == chosenSuit) {
				validCards = new List<IRegionObject> (handCards);
				validCards.RemoveAll ((IRegionObject c) => {
					return ((ClassicCard)c.GetData ()).Suit != chosenSuit && !IsGentleMenCard ((ClassicCard)c.GetData ());
				});
				if (validCards.Count > 0) {
					return validCards;
				}
			} else {
				// A plain suit was led. Gentlemen cards are taken out even when they carry the led
				// suit, because they count as trump and not as that suit.
				validCards = new List<IRegionObject> (handCards);
				validCards.RemoveAll ((IRegionObject c) => {
					return ((ClassicCard)c.GetData ()).Suit != firstCard.Suit || 
						IsGentleMenCard ((ClassicCard)c.GetData ());
				});
				if (validCards.Count > 0) {
					return validCards;
				}
			}
			// The hand cannot follow the lead, so every card in it is allowed.
			return handCards;
		}

		/// <summary>
		/// Gets the number of gentle men cards.
		/// </summary>
		/// <returns>The number of gentle men cards.</returns>
		/// <param name="cards">Cards.</param>
		public static int GetNumberOfGentleMenCards(List<IRegionObject> cards) {
			return cards.Count (c => IsGentleMenCard ((ClassicCard)c.GetData ()));
		}

		/// <summary>
		/// Number the of the highest obers in cards.
		/// </summary>
		/// <returns><c>true</c> if i have the number of the highest obers in cards otherwise, <c>false</c>.</returns>
		/// <param name="numberOfHighestObers">Number of highest obers.</param>
		/// <param name="mycards">Mycards.</param>
		/// <param name="deck">Deck.</param>
		public static bool NumberOfHighestObersInCards(int numberOfHighestObers, List<IRegionObject> mycards, List<IRegionObject> deck ) {
			// The whole deck is sorted by InternalValue from high to low, and only the first
			// numberOfHighestObers entries are kept. For example, with N = 2 the method is true
			// only if mycards holds both of the deck's two highest cards. RemoveRange throws if N
			// is negative or larger than the deck.
			List<IRegionObject> allObers = new List<IRegionObject> (deck);
			//Sort with highest to lowest internal values
			allObers.Sort ((x, y) =>  ((ClassicCard)y.GetData ()).InternalValue.CompareTo(((ClassicCard)x.GetData ()).InternalValue));
			//Remove all except numbersOfHighestObers. Now only the highest obers remain
			allObers.RemoveRange (numberOfHighestObers, allObers.Count - numberOfHighestObers);

			foreach (IRegionObject card in allObers) {
				// Cards are matched by reference, so mycards must hold the same objects as deck
				// and not equal copies.
				if (!mycards.Exists (c => c == card)) {
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Number of the highest unters in cards.
		/// </summary>
		/// <returns><c>true</c> if i have the number of the highest unters in cards otherwise, <c>false</c>.</returns>
		/// <param name="numberOfHighestUnters">Number of highest unters.</param>
		/// <param name="mycards">Mycards.</param>
		/// <param name="deck">Deck.</param>
		public static bool NumberOfHighestUntersInCards(int numberOfHighestUnters, List<IRegionObject> mycards, List<IRegionObject> deck ) {
			// After the same descending sort, the first four cards are dropped and the next
			// numberOfHighestUnters are checked. The deck must hold at least 4 + N cards or
			// RemoveRange throws.
			List<IRegionObject> allObers = new List<IRegionObject> (deck);
			//Sort with highest to lowest internal values
			allObers.Sort ((x, y) =>  ((ClassicCard)y.GetData ()).InternalValue.CompareTo(((ClassicCard)x.GetData ()).InternalValue));
			//Remove obers
			allObers.RemoveRange (0, 4);
			//Remove all except numberOfHighestUnters. Now only the highest unters remain
			allObers.RemoveRange (numberOfHighestUnters, allObers.Count - numberOfHighestUnters);

			foreach (IRegionObject card in allObers) {
				if (!mycards.Exists (c => c == card)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true if all cards are of the same suit, excluding the gentlemen.
		/// </summary>
		/// <returns><c>true</c>, if all cards are possible tumps, <c>false</c> otherwise.</returns>
		/// <param name="mycards">Mycards.</param>
		public static bool AllCardsArePossibleTrump(List<IRegionObject> mycards) {
			// Gentlemen cards are ignored. A hand of only gentlemen returns true. The hand
			// "gentleman, heart 7, heart 9" returns true, while "heart 7, clubs 9" returns false.
			List<IRegionObject> nonObers = new List<IRegionObject> (mycards);
			nonObers.RemoveAll (c => IsGentleMenCard ((ClassicCard)c.GetData ()));
			if (nonObers.Count == 0) {
				return true;
			}

			SUIT suit = ((ClassicCard)nonObers [0].GetData ()).Suit;
			nonObers.RemoveAll (c => ((ClassicCard)c.GetData ()).Suit == suit);
			return nonObers.Count == 0;

		}

		/// <summary>
		/// Returns max number possible trumps in our hand.
		/// </summary>
		/// <returns>The number of possible trumps.</returns>
		/// <param name="mycards">Mycards.</param>
		public static int MaxNumberOfPossibleTrumps(List<IRegionObject> mycards, bool excludeGentlemen = false) {
			// Gentlemen cards always leave the suit count. They add to the total only when
			// excludeGentlemen is false. For example, two gentlemen, three hearts and two clubs
			// give 5, or 3 when excludeGentlemen is true.
			List<IRegionObject> cards = new List<IRegionObject> (mycards);
			int numberOfPossibleTrumps = 0;
			//Remove gentle men cards
			cards.RemoveAll (c => {
				if(IsGentleMenCard ((ClassicCard)c.GetData ())){
					if(!excludeGentlemen) {
						numberOfPossibleTrumps++;
					} 
					return true;
				}
				return false;
			});

			Dictionary<SUIT, int> numberCardsBySuit = GetNumberOfCardsBySuit (cards);
			// The dictionary always has four entries, so Max never runs on an empty sequence. An
			// empty hand gives 0.
			numberOfPossibleTrumps += numberCardsBySuit.Values.Max ();

			return numberOfPossibleTrumps;
		}

		/// <summary>
		/// Gets the possible trump with the highest number of cards excluding gentlemen.
		/// </summary>
		/// <returns>The possible trump with max number of trumps.</returns>
		/// <param name="mycards">Mycards.</param>
		public static SUIT GetPossibleTrumpWithMaxNumberOfTrumps(List<IRegionObject> mycards) {
			List<IRegionObject> cards = new List<IRegionObject> (mycards);
			//Remove gentle men cards
			cards.RemoveAll (c => IsGentleMenCard ((ClassicCard)c.GetData ()));

			Dictionary<SUIT, int> numberCardsBySuit = new Dictionary<SUIT, int> ();
			numberCardsBySuit.Add (SUIT.DIAMONDS, 0);
			numberCardsBySuit.Add (SUIT.SPADES, 0);
			numberCardsBySuit.Add (SUIT.HEARTS, 0);
			numberCardsBySuit.Add (SUIT.CLUBS, 0);
			// The indexer throws for a suit outside the four added keys.
			cards.ForEach (c => numberCardsBySuit[((ClassicCard)c.GetData ()).Suit] ++);
			// With `<=`, a tie goes to the pair met later in the dictionary's enumeration. An
			// empty hand therefore yields the last of the four entries, with count 0.
			KeyValuePair<SUIT, int> maxSuitPairKvp = numberCardsBySuit.Aggregate((suit1, suit2) => suit1.Value <= suit2.Value ? suit2 : suit1);
			return maxSuitPairKvp.Key;
		}

		/// <summary>
		/// Returns possible cards from hand to play in a wenz game, given the leading cards.
		/// </summary>
		/// <returns>The valid cards for wenz game.</returns>
		/// <param name="cgManager">Cg manager.</param>
		/// <param name="player">Player.</param>
		/// <param name="originalTableCards">Original table cards.</param>
		private static List<IRegionObject> GetValidCardsForWenzGame (ClassicCardGameManager cgManager, CobraPlayer player, List<IRegionObject> originalTableCards)
		{
			List<IRegionObject> validCards = new List<IRegionObject> ();
			List<IRegionObject> handCards = new List<IRegionObject> ();
			List<IRegionObject> tableCards = new List<IRegionObject> (originalTableCards);
			 
			handCards.AddRange (cgManager.GetRegion (player, "hand").GetRegionObjectList ());

			if (tableCards.Count == 0) {
				return handCards;
			}
			ClassicCard firstCard = (ClassicCard)tableCards [0].GetData ();


			// In wenz, a gentlemen lead must be answered with a gentlemen card when the hand has
			// one.
			if (IsGentleMenCard (firstCard)) {
				validCards = new List<IRegionObject> (handCards);
				validCards.RemoveAll (c => {
					return !IsGentleMenCard ((ClassicCard)c.GetData ());
				});
				if (validCards.Count > 0) {
					return validCards;
				}

			} else {
				// A plain-suit lead must be followed in that suit, and gentlemen cards do not
				// count toward the suit.
				validCards = new List<IRegionObject> (handCards);

				validCards.RemoveAll (c => {
					return ((ClassicCard)c.GetData ()).Suit != firstCard.Suit ||
						IsGentleMenCard ((ClassicCard)c.GetData ());
				});
				if (validCards.Count > 0) {
					return validCards;
				}
			}
			return handCards;
		}

		/// <summary>
		/// Returns possible cards from hand to play in a ace game, given the leading cards.
		/// </summary>
		/// <returns>The valid cards for ace game.</returns>
		/// <param name="cgManager">Cg manager.</param>
		/// <param name="player">Player.</param>
		/// <param name="originalTableCards">Original table cards.</param>
		/// <param name="chosenSuit">Chosen suit.</param>
		private static List<IRegionObject> GetValidCardsForAceGame (ClassicCardGameManager cgManager, CobraPlayer player, List<IRegionObject> originalTableCards, SUIT chosenSuit)
		{
			List<IRegionObject> validCards = new List<IRegionObject> ();
			List<IRegionObject> handCards = new List<IRegionObject> ();
			List<IRegionObject> tableCards = new List<IRegionObject> (originalTableCards);
			handCards.AddRange (cgManager.GetRegion (player, "hand").GetRegionObjectList ());

			// As leader in an ace game, a hand with four or more chosen-suit cards may lead
			// anything. Otherwise, a hand that holds the chosen suit's ace may lead that suit only
			// with the ace, so its other non-gentlemen chosen-suit cards are removed. This count
			// leaves out gentlemen cards, like the counts below.
			if (tableCards.Count == 0) {
				//I am the leader->return valid cards
				//Keep only the ace of chosenSuit if we have fewer than four cards in chosen suit
				if (handCards.FindAll(c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && !IsGentleMenCard ((ClassicCard)c.GetData ())).Count>=4) {
					return handCards;
				}
				if (handCards.Exists(c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank == 1)) {
					handCards.RemoveAll (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank != 1 && !IsGentleMenCard ((ClassicCard)c.GetData ()));

				}
				return handCards;
			}

			//I am not the leader-> check for valid card
			ClassicCard firstCard = (ClassicCard)tableCards [0].GetData ();
			// The chosen suit was led and this hand holds its ace. The branch always returns here,
			// whichever of its two cases applies.
			if (firstCard.Suit == chosenSuit && !IsGentleMenCard (firstCard) && handCards.Exists(c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank == 1)) {

				//If I have at least 4 other cards in the chosen suit, I am only allowed to play those
				if (handCards.FindAll(c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && !IsGentleMenCard ((ClassicCard)c.GetData ())).Count>=4) {
					validCards = handCards.FindAll (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit
						&& !IsGentleMenCard ((ClassicCard)c.GetData ()));
				}
				//Else play ace of chosen suit
				else {
					validCards.Add (handCards.Find (c => ((ClassicCard)c.GetData ()).Rank == 1 && 
						((ClassicCard)c.GetData ()).Suit == chosenSuit));
				}
				return validCards;
			}
			// Hearts is trump in an ace game, so a gentlemen lead or a hearts lead must be
			// answered with a heart or a gentlemen card when possible.
			if (IsGentleMenCard (firstCard) || firstCard.Suit == SUIT.HEARTS) {
				validCards = new List<IRegionObject> (handCards);
				validCards.RemoveAll (c => {
					return ((ClassicCard)c.GetData ()).Suit != SUIT.HEARTS &&
						!IsGentleMenCard ((ClassicCard)c.GetData ());
				});
				if (validCards.Count > 0) {
					return validCards;
				}
				return handCards;
			}

			//According to leading suit
			validCards = new List<IRegionObject> (handCards);

			// While the hand holds the chosen suit's ace with fewer than four non-gentlemen cards
			// of that suit, the ace is taken out of the candidates for following another led suit.
			if (validCards.Exists (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank == 1)
				&& validCards.FindAll (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit &&
					!IsGentleMenCard ((ClassicCard)c.GetData ())).Count < 4) {
				validCards.Remove (validCards.Find (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank == 1));
				//also remove the ace of the chosenSuit from the hand cards if more than one other card is left
				if (validCards.Count > 1) {
					handCards.Remove (handCards.Find (c => ((ClassicCard)c.GetData ()).Suit == chosenSuit && ((ClassicCard)c.GetData ()).Rank == 1));
				}
			}

			// The led suit must be followed, and gentlemen cards do not count as that suit.
			validCards.RemoveAll (c => {
				return ((ClassicCard)c.GetData ()).Suit != firstCard.Suit ||
					IsGentleMenCard ((ClassicCard)c.GetData ());
			});
			if (validCards.Count > 0) {
				return validCards;
			}
			return handCards;
		}
			
		/// <summary>
		/// Calulcates the card that is winning the actual hand with a certain gametype.
		/// </summary>
		/// <returns>The winning card.</returns>
		/// <param name="cards">Cards.</param>
		/// <param name="gametype">Gametype.</param>
		/// <param name="chosenSuit">Chosen suit.</param>
		public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SCHAFKOPFGAMETYPE gametype, SUIT chosenSuit) {
			IRegionObject winningCard = null;
			ClassicCard highestCard = null;
			// Ace games use hearts as trump, suit solos use the chosen suit, and every other type
			// uses NONE. Under NONE only gentlemen cards outrank the led suit.
			SUIT trump;
			if(gametype == SCHAFKOPFGAMETYPE.ACEGAME) {
				trump = SUIT.HEARTS;
			}

			else if(gametype == SCHAFKOPFGAMETYPE.SUITSOLO || gametype == SCHAFKOPFGAMETYPE.SUITSOLOTOUT) {
				trump = chosenSuit;
			}

			else {
				trump = SUIT.NONE;
			}

			// The led suit always comes from cards[0]. The first card beats the null start value,
			// and a later card replaces the leader only when it is strictly higher. An empty list
			// returns null.
			foreach (IRegionObject card in cards) {
				if (IsCardHigher ((ClassicCard)card.GetData (), highestCard, trump, gametype, ((ClassicCard)cards [0].GetData ()).Suit)) {
					highestCard = (ClassicCard)card.GetData ();
					winningCard = card;
				}
			}
			return winningCard;
		}

		/// <summary>
		/// Returns true if a card of a certain suit and rank is in a list of cards.
		/// </summary>
		/// <returns><c>true</c>, if card in cards was ised, <c>false</c> otherwise.</returns>
		/// <param name="cards">Cards.</param>
		/// <param name="rank">Rank.</param>
		/// <param name="suit">Suit.</param>
		public static bool CardInCards(List<IRegionObject> cards, int rank, SUIT suit) {
			return cards.Exists (c => ((ClassicCard)c.GetData ()).Rank == rank && ((ClassicCard)c.GetData ()).Suit == suit);
		}
			
		/// <summary>
		/// Returns true if the first card is higher than the second card according to suit and game type.
		/// </summary>
		/// <returns><c>true</c>, if card1 is higher than card2.</returns>
		/// <param name="card1">Card1.</param>
		/// <param name="card2">Card2.</param>
		/// <param name="trumpSuit">Trump suit.</param>
		/// <param name="gametype">Gametype.</param>
		/// <param name="leadingSuit">Leading suit.</param>
		public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit, SCHAFKOPFGAMETYPE gametype, SUIT leadingSuit = SUIT.NONE) {
			//First card is null
			if (card1 == null) {
				// A null card1 never wins, and any non-null card1 beats a null card2. This lets
				// the trick loop start from null.
				return false;
			}
			//Second card is null
			if(card2 == null) {
				return true;
			}
			//First card is gentlemen
			if (IsGentleMenCard (card1)) {
				if (!IsGentleMenCard (card2)) {
					return true;
				} else {
					// Two gentlemen cards compare by InternalValue alone. Any gentlemen card beats
					// any other card.
					return card1.InternalValue > card2.InternalValue;
				}
			}
			//First card not gentlemen, second one is
			if (IsGentleMenCard (card2)) {
				return false;
			}
			//Non-gentlemen cards are of different suits
			if (card1.Suit != card2.Suit) {
				//First card is in trumpSuit, choose this card
				if (card1.Suit == trumpSuit) {
					return true;
				}
				//First card is not trump suit, but second card is
				if (card2.Suit == trumpSuit) {
					return false;
				} else {
					if (leadingSuit != SUIT.NONE) {
						if (card1.Suit == leadingSuit) {
							
							return true;
						}
						if (card2.Suit == leadingSuit) {
							
							return false;
						} 
					}
					// Neither card is trump or of the leading suit, or leadingSuit is NONE, so
					// card1 is treated as higher.
					return true;
				}
			}
			//If both cards are of suit trump, check who has a higher internal value
			else if (card1.Suit == trumpSuit) {
				// Same-suit cards compare by InternalValue whether or not the suit is trump.
				return card1.InternalValue > card2.InternalValue;
			}
			//Both cards are of the same suit but no trump
			else {
				return card1.InternalValue > card2.InternalValue;
			}
		}

		/// <summary>
		/// Returns the possible games to play if a player has a certain hand.
		/// If minimalGameToPlay is not UNDEFINED, returns only possible games that are
		/// higher the defined game type.
		/// </summary>
		/// <returns>The possible games to play with hand.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		/// <param name="minimalGameToPlay">Minimal game to play.</param>
		public static List<SCHAFKOPFGAMETYPE> GetPossibleGamesToPlayWithHand(List<IRegionObject> cardsInHand, SCHAFKOPFGAMETYPE minimalGameToPlay = SCHAFKOPFGAMETYPE.UNDEFINED) {
			List<SCHAFKOPFGAMETYPE> possibleGames = GetGameTypesPossibleToPlayInHand (cardsInHand, false);
			// Game types are filtered by the enum's numeric order, so that order must rank the
			// games from low to high.
			possibleGames.RemoveAll (gameType => gameType < minimalGameToPlay);

			return possibleGames;
		}


		/// <summary>
		/// Returns the game types possible to play if the hand is the first round.
		/// </summary>
		/// <returns>The game types possible to play in hand.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		/// <param name="firtRound">If set to <c>true</c> fir round.</param>
		private static List<SCHAFKOPFGAMETYPE> GetGameTypesPossibleToPlayInHand(List<IRegionObject> cardsInHand, bool firtRound) {
		
			List<SCHAFKOPFGAMETYPE> ownedGameTypes = new List<SCHAFKOPFGAMETYPE> ();
			// A SIE hand gets SIE as its only option. The check applies only when firtRound is
			// false.
			if (CanPlaySieWithHand (cardsInHand) && !firtRound) {
				ownedGameTypes.Add (SCHAFKOPFGAMETYPE.SIE);
				return ownedGameTypes;
			}
			// An ace game is offered only if at least one suit qualifies. Wenz and both solo types
			// are always offered.
			if(CanPlayAceGameWithHand(cardsInHand))
				ownedGameTypes.Add(SCHAFKOPFGAMETYPE.ACEGAME);
			ownedGameTypes.Add(SCHAFKOPFGAMETYPE.WENZ);
			ownedGameTypes.Add (SCHAFKOPFGAMETYPE.SUITSOLO);
			ownedGameTypes.Add (SCHAFKOPFGAMETYPE.WENZTOUT);
			ownedGameTypes.Add (SCHAFKOPFGAMETYPE.SUITSOLOTOUT);
			return ownedGameTypes;
		}

		/// <summary>
		/// Returns true if a player can play sie with a certain hand.
		/// </summary>
		/// <returns><c>true</c>, if play sie with hand was caned, <c>false</c> otherwise.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		public static bool CanPlaySieWithHand(List<IRegionObject> cardsInHand) {
			List<ClassicCard> obers = new List<ClassicCard> ();
			foreach (IRegionObject obj in cardsInHand) {
				ClassicCard card = (ClassicCard)obj.GetData ();
				// Only cards of rank 11 or 12 are collected. The hand qualifies only when exactly
				// eight of them are present.
				if (card.Rank == 11 || card.Rank == 12) {
					obers.Add (card);
				} 
			}

			return obers.Count == 8;
		}

		/// <summary>
		/// Returns true if a player can play an ace game with a certain hand
		/// </summary>
		/// <returns><c>true</c>, if play ace game with hand was caned, <c>false</c> otherwise.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		public static bool CanPlayAceGameWithHand(List<IRegionObject> cardsInHand) {
			return GetPossibleSuitsToPlayAceGame (cardsInHand).Count > 0;
		}
			
		/// <summary>
		/// Returns the possible suits to play an ace game with the given cards.
		/// </summary>
		/// <returns>The possible suits to play ace game.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		public static List<SUIT> GetPossibleSuitsToPlayAceGame(List<IRegionObject> cardsInHand) {
			//Hearts never count; remove a suit if the player has its ace or holds no other card of it
			Dictionary<SUIT, int> hand = new Dictionary<SUIT, int> ();
			hand.Add (SUIT.CLUBS, 0);
			hand.Add (SUIT.SPADES, 0);
			hand.Add (SUIT.DIAMONDS, 0);
			foreach (IRegionObject obj in cardsInHand) {
				ClassicCard card = (ClassicCard)obj.GetData ();
				if (card.Suit == SUIT.HEARTS) {
					continue;
				}
				// Holding a suit's ace removes that suit for good. Later cards of that suit are
				// skipped through ContainsKey, and ranks 11 and 12 are not counted.
				if (card.Rank == 1) {
					hand.Remove (card.Suit);
				} else if (hand.ContainsKey (card.Suit) && card.Rank != 11 && card.Rank != 12) {
					hand [card.Suit]++;
				}
			}
			// Only suits with at least one counted card remain. For example, clubs 7 and 9 plus
			// the spades ace and spades 10 yield only CLUBS.
			return hand.Where (kvp => kvp.Value > 0).ToDictionary (kvp => kvp.Key, kvp => kvp.Value).Keys.ToList ();
		}



		/// <summary>
		/// Returns the possible suits that the player can to suit solo.
		/// </summary>
		/// <returns>The possible suits to play suit solo.</returns>
		/// <param name="cardsInHand">Cards in hand.</param>
		public static List<SUIT> GetPossibleSuitsToPlaySuitSolo(List<IRegionObject> cardsInHand) {
			List<SUIT> ownerSuits = new List<SUIT> ();

			foreach (IRegionObject obj in cardsInHand) {
				ClassicCard card = (ClassicCard)obj.GetData ();

				// Each suit appears once, in the order it is first met among non-gentlemen cards.
				if (!IsGentleMenCard (card) && !ownerSuits.Contains (card.Suit)) {
					ownerSuits.Add (card.Suit);
				}
			}

			return ownerSuits;
		}

		/// <summary>
		/// Returns true if a card is a gentlemen card.
		/// </summary>
		/// <returns><c>true</c>, if gentlemen card, <c>false</c> otherwise.</returns>
		/// <param name="card">Card.</param>
		public static bool IsGentleMenCard(ClassicCard card) {
			// A card is a gentlemen card purely by its InternalValue exceeding 7, whatever its
			// rank or suit.
			return card.InternalValue > 7;
		}

		/// <summary>
		/// Returns true if a card is of a certain suit
		/// </summary>
		/// <returns><c>true</c> if this card is trump.</returns>
		/// <param name="card">Card.</param>
		/// <param name="gametype">Gametype.</param>
		/// <param name="trumpSuit">Trump suit.</param>
		public static bool CardIsTrump(IRegionObject card, SCHAFKOPFGAMETYPE gametype,SUIT trumpSuit) {
			ClassicCard parsedCard = ((ClassicCard)card.GetData ());
			// In wenz, only rank 11 counts as trump, and trumpSuit is ignored.
			if (gametype == SCHAFKOPFGAMETYPE.WENZ || gametype == SCHAFKOPFGAMETYPE.WENZTOUT) {
				return parsedCard.Rank == 11;
			}
			// Otherwise, gentlemen cards and every card of trumpSuit count as trump.
			return IsGentleMenCard (parsedCard) || parsedCard.Suit == trumpSuit;
		}

		/// <summary>
		/// Returns true if the given team is winning the actual hand given the cards on table.
		/// </summary>
		/// <returns><c>true</c>, if winning was teamed, <c>false</c> otherwise.</returns>
		/// <param name="cgManager">Cg manager.</param>
		/// <param name="cardsOnTable">Cards on table.</param>
		/// <param name="myTeam">My team.</param>
		/// <param name="gametype">Gametype.</param>
		/// <param name="trump">Trump.</param>
		public static bool TeamIsWinning(CardGameManager cgManager, List<IRegionObject> cardsOnTable, Team myTeam, SCHAFKOPFGAMETYPE gametype, SUIT trump) {
			// cardsOnTable must not be empty. With no cards the winner is null and GetOwner
			// throws.
			IRegionObject kingCard = CalculateWinningCard (cardsOnTable, gametype, trump);
			return cgManager.PlayerIsPartOfTeam (kingCard.GetOwner (), myTeam);
		}
			
		/// <summary>
		/// Returns true, if in cards there is a card of certain rank that is not of the given trump suit.
		/// </summary>
		/// <returns><c>true</c> if this instance non trump ober in cards the specified mycards; otherwise, <c>false</c>.</returns>
		/// <param name="possibleTrump">Possible trump.</param>
		/// <param name="mycards">Mycards.</param>
		public static bool NonTrumpCardOfRankInCards(SUIT possibleTrump, int rank, List<IRegionObject> mycards) {
			return mycards.Exists (c => ((ClassicCard)c.GetData ()).Suit != possibleTrump && ((ClassicCard)c.GetData ()).Rank == rank);
		}

		/// <summary>
		/// Returns the number of cards of certain rank in the list of cards, 
		/// by not counting the card of this rank with a given suit.
		/// </summary>
		/// <returns>The number of cards of rank in cards.</returns>
		/// <param name="excludedSuit">Excluded suit.</param>
		/// <param name="rank">Rank.</param>
		/// <param name="cards">Cards.</param>
		public static int NumberOfCardsOfRankInCards(SUIT excludedSuit, int rank, List<IRegionObject> cards) {
			int numberOfCards = 0;
			// Every SUIT value except excludedSuit and NONE is checked, and each suit adds at most
			// 1 however many matching cards exist.
			List<SUIT> suits = Enum.GetValues (typeof(SUIT)).Cast<SUIT> ().ToList ();
			suits.Remove (excludedSuit);
			suits.Remove (SUIT.NONE);
			suits.ForEach (suit => {
				if (cards.Exists (c => ((ClassicCard)c.GetData ()).Rank == rank && ((ClassicCard)c.GetData ()).Suit == suit)) {
					numberOfCards ++;
				}
			});

			return numberOfCards;
		}
			
		/// <summary>
		/// Returns true if the cards with a certain rank list is contained in cards
		/// </summary>
		/// <returns><c>true</c> if this instance's cards have the same rank in either suit as in given list mycards otherwise, <c>false</c>.</returns>
		/// <param name="cardRanks">Card ranks.</param>
		/// <param name="mycards">Mycards.</param>
		public static bool CardsInHandOfSameRank(List<int> cardRanks, List<IRegionObject> mycards) {
			List<SUIT> suits = Enum.GetValues (typeof(SUIT)).Cast<SUIT> ().ToList ();
			suits.Remove (SUIT.NONE);
			// The method is true only if one single suit holds a card of every listed rank. An
			// empty cardRanks list makes it true at once.
			foreach (SUIT suit in suits) {
				int numberOfCards = 0;
				foreach (int rank in cardRanks) {
					if (mycards.Exists (c => ((ClassicCard)c.GetData ()).Rank == rank && ((ClassicCard)c.GetData ()).Suit == suit)) {
						numberOfCards++;
					}
				}
				if (numberOfCards == cardRanks.Count) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Returns the number of cards of a certain suit in the list of cards.
		/// excludeGentlemen indicates whether gentlemen cards are left out of the count.
		/// </summary>
		/// <returns>The number of cards of suit in player's hand.</returns>
		/// <param name="suit">Suit.</param>
		/// <param name="mycards">Mycards.</param>
		/// <param name="excludeGentlemen">If set to <c>true</c> exclude gentlemen.</param>
		public static int GetNumberOfCardsOfSuit(SUIT suit, List<IRegionObject> mycards, bool excludeGentlemen = true) {
			List<IRegionObject> cards = new List<IRegionObject> (mycards);
			if (excludeGentlemen) {
				cards.RemoveAll (c => IsGentleMenCard ((ClassicCard)c.GetData ()));
			}
			// With the default excludeGentlemen = true, gentlemen cards are not counted in their
			// printed suit.
			return cards.Count (c => ((ClassicCard)c.GetData ()).Suit == suit);

		}


		/// <summary>
		/// Returns true if in the list of cards there is at least one NON-TRUMP card, by given trump suit.
		/// </summary>
		/// <returns><c>true</c>, if card in cards was non trumped, <c>false</c> otherwise.</returns>
		/// <param name="cards">Cards.</param>
		/// <param name="trump">Trump.</param>
		/// <param name="gametype">Gametype.</param>
		public static bool NonTrumpInCards(List<IRegionObject> cards, SUIT trump, SCHAFKOPFGAMETYPE gametype) {
			return cards.Exists (c => !SchafkopfUtil.CardIsTrump(c,gametype, trump));
		}

		/// <summary>
		/// Returns true if in the list of cards there is at least one TRUMP card, by given trump suit.
		/// </summary>
		/// <returns><c>true</c>, if card in cards was trumped, <c>false</c> otherwise.</returns>
		/// <param name="cards">Cards.</param>
		/// <param name="trump">Trump.</param>
		/// <param name="gametype">Gametype.</param>
		public static bool TrumpInCards(List<IRegionObject> cards, SUIT trump, SCHAFKOPFGAMETYPE gametype) {
			return cards.Exists (c => SchafkopfUtil.CardIsTrump(c,gametype, trump));
		}


		/// <summary>
		/// Returns the number of cards of all given suits.
		/// </summary>
		/// <returns>The number of cards by suit.</returns>
		/// <param name="cards">Cards.</param>
		public static Dictionary<SUIT,int> GetNumberOfCardsBySuit(List<IRegionObject> cards) {
			// All four suits are present even at count 0. A card of any other suit makes the
			// indexer throw.
			Dictionary<SUIT, int> numberCardsBySuit = new Dictionary<SUIT, int> ();
			numberCardsBySuit.Add (SUIT.DIAMONDS, 0);
			numberCardsBySuit.Add (SUIT.SPADES, 0);
			numberCardsBySuit.Add (SUIT.HEARTS, 0);
			numberCardsBySuit.Add (SUIT.CLUBS, 0);
			cards.ForEach (c => numberCardsBySuit[((ClassicCard)c.GetData ()).Suit] ++);
			return numberCardsBySuit;
		}
	}
}
