/*
 * Chooses the card a computer-controlled Belote player plays, and decides whether it takes or
 * chooses trump during bidding. It keeps a memory of the deal: the full deck from SetDeck, every
 * card reported through CardThrownByPlayer, the trump suit, who set trump, the face-up trump card,
 * and per-suit signals from the teammate and opponents. GetCardToPlay gets the legal cards from
 * BeloteUtil and routes to a strategy by how many cards are already on the table. Most strategy
 * steps ask whether a card could still be beaten by cards not yet seen, computed as the deck minus
 * thrown, own, table and known-teammate cards. ResetAI clears the per-deal memory; SetDeck, the
 * trump setters and the observer must run before GetCardToPlay for that memory to be meaningful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Belote.Manager;
using JalvaNor.Bulldog.Game.Belote.Model;

namespace JalvaNor.Bulldog.Game.Belote
{
	/// <summary>
	/// The partner is always taken as the first entry of CGManager.GetTeamMatesByPlayer(_me), so
	/// the game must give each player at least one teammate.
	/// </summary>
	public class BeloteAI : IAIBehaviour
	{
		private BaseGame _game;
		private SUIT _trumpSuit;
		private List<IRegionObject> _deck;
		/// <summary>
		/// Every card reported through CardThrownByPlayer during the deal; it is subtracted from
		/// _deck to get the cards not yet seen.
		/// </summary>
		private List<IRegionObject> _cardsThrownByPlayers;
		/// <summary>
		/// Must be set before the first lead, since GetFirstCardToPlay and the unseen-card checks
		/// read its Id without a null check.
		/// </summary>
		private CobraPlayer _playerWhoDecidedTrump;
		/// <summary>
		/// Only set by SetPlayerWithTrumpCard; when the teammate set trump, this card is treated as
		/// in the teammate's hand and left out of the opponents' possible cards.
		/// </summary>
		private IRegionObject _trumpcard;
		/// <summary>
		/// Lead suits that an opponent failed to follow with a non-trump card; each suit appears at
		/// most once.
		/// </summary>
		private List<SUIT> _suitsOpponentsCantFollow;
		/// <summary>
		/// A non-trump suit the teammate discarded when not following, read as a request; SUIT.NONE
		/// when there is none.
		/// </summary>
		private SUIT _suitTeammateAsks;
		private CobraPlayer _me;

		public BeloteAI (BaseGame game, CobraPlayer player)
		{
			_game = game;
			_me = player;

			_cardsThrownByPlayers = new List<IRegionObject> ();
			_suitsOpponentsCantFollow = new List<SUIT> ();
		}

		//Observer
		public void CardThrownByPlayer (IRegionObject card, CobraPlayer player, IRegion region)
		{
			// Recorded before anything else, so the card counts as seen even when neither branch
			// below applies.
			_cardsThrownByPlayers.Add (card);
			var thrownCard = (ClassicCard)card.GetData ();

			// The first card in the region is the lead, so the region must already contain at
			// least one card, including the one just thrown.
			var suitCardOnTable = ((ClassicCard)region.GetRegionObjectList () [0].GetData ()).Suit;

			// When the teammate leads a trick, any earlier request from them is dropped.
			if (region.GetRegionObjectList ().Count == 1 && card.GetOwner ().Id () == _game.CGManager.GetTeamMatesByPlayer (_me) [0].Player.Id ()) {
				_suitTeammateAsks = SUIT.NONE;
			} else if (suitCardOnTable != thrownCard.Suit && thrownCard.Suit != _trumpSuit) {
				var playerIsTeammate = _game.CGManager.GetTeamMatesByPlayer (_me) [0].Player.Id () == player.Id ();

				if (playerIsTeammate) {
					if (thrownCard.Suit != _trumpSuit) {
						_suitTeammateAsks = thrownCard.Suit;
					}
				} else if (!_suitsOpponentsCantFollow.Contains (suitCardOnTable)) {
					_suitsOpponentsCantFollow.Add (suitCardOnTable);
				}
			}
		}

		public IRegionObject GetCardToPlay (CobraPlayer player, IRegion region)
		{
			// Legal cards are computed by BeloteUtil from the trump suit and the cards already on
			// the table, so every strategy below only chooses among legal cards.
			var possibleCardsToPlay = BeloteUtil.GetPossibleCardsToPlay ((BeloteGameManager)_game.CGManager, _trumpSuit, player, region.GetRegionObjectList ());
			return ChooseCardToThrow (possibleCardsToPlay, region.GetRegionObjectList ());
		}

		private IRegionObject ChooseCardToThrow(List<IRegionObject> possibleCardsToPlay, List<IRegionObject> cardsOnTable)
		{
			if (cardsOnTable.Count == 0)
			{
				return GetFirstCardToPlay (possibleCardsToPlay);
			}

			if (cardsOnTable.Count == 1 || cardsOnTable.Count == 2)
			{
				return GetSecondOrThirdCardToPlay (possibleCardsToPlay, cardsOnTable);
			}

			if (cardsOnTable.Count == 3) {
				return GetLastCardToPlay (possibleCardsToPlay, cardsOnTable);
			}

			// More than three table cards falls back to a random legal card via the GetRandom
			// extension.
			return possibleCardsToPlay.GetRandom ();
		}

		private IRegionObject GetFirstCardToPlay(List<IRegionObject> possibleCardsToPlay)
		{

			// Strategy splits on whether trump was set by this player or the teammate; only then
			// does leading trump to draw opponents' trumps make sense.
			IRegionObject card;

			//Trump or not
			if (_playerWhoDecidedTrump.Id () == _game.CGManager.GetTeamMatesByPlayer (_me) [0].Player.Id () || _playerWhoDecidedTrump.Id () == _me.Id ()) 
			{ 
				if(SuitInValidCards(possibleCardsToPlay, _trumpSuit))
				{
					if (OpponentsMightHaveTrump (_game.CGManager.GetRegion (_me, "hand").GetRegionObjectList ())) {

						// Highest held trump decides between drawing trumps and holding back: if
						// an unseen trump could still beat it, it leads low instead.
						var highestTrumpCard = (BeloteCard)GetHighestCardOfSuit (possibleCardsToPlay, _trumpSuit).GetData ();

						if (HigherCardsPossibleRemainingInOtherTeam (highestTrumpCard, possibleCardsToPlay, true)) {

							var lowestTrumpCard = (BeloteCard)GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit).GetData ();

							// A zero TrumpValue card, or a hand of only trumps, leads the lowest
							// trump; otherwise it tries to keep trumps.
							if (lowestTrumpCard.TrumpValue == 0 || OnlyCardsOfSuitInValidCards (possibleCardsToPlay, _trumpSuit)) {
								return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
							}

							var suitOpponentCantFollow = GetSuitInValidCardsOpponentCantFollow (possibleCardsToPlay);

							if (suitOpponentCantFollow != SUIT.NONE && suitOpponentCantFollow != _trumpSuit) {
								card = GetLowestCardOfSuit (possibleCardsToPlay, suitOpponentCantFollow);

								// A lowest card with Value below 5 in a suit opponents can't
								// follow is led; a higher one is only led when that suit is all
								// that is held.
								if (((ClassicCard)card.GetData ()).Value < 5) {
									return card;
								}

								if (OnlyCardsOfSuitInValidCards (possibleCardsToPlay, suitOpponentCantFollow)) {
									return card;
								}
							}

							if (SuitTeammateAskedInCards (possibleCardsToPlay)) {
								return GetLowestCardOfSuit (possibleCardsToPlay, _suitTeammateAsks);
							}

							return GetLowestNonTrumpCard (possibleCardsToPlay);

						} else {
							// No unseen trump can beat this card, so leading it should win the
							// trick.
							return GetHighestCardOfSuit (possibleCardsToPlay, _trumpSuit);
						}

					} else {
						// No trump remains outside this hand and the known teammate card, so with
						// only trumps left any card is treated as equally good.
						if (OnlyCardsOfSuitInValidCards (possibleCardsToPlay, _trumpSuit)) {
							return possibleCardsToPlay.GetRandom ();
						}

						card = GetCardThatCantBeTakenByOtherTeamBySameSuit (possibleCardsToPlay);

						if (card != null) {
							return card;
						}

						if (SuitTeammateAskedInCards (possibleCardsToPlay)) {
							return GetLowestCardOfSuit (possibleCardsToPlay, _suitTeammateAsks);
						} else {
							return possibleCardsToPlay.GetRandom ();
						}
					}

				}
				else
				{
					card = GetCardThatCantBeTakenByOtherTeamBySameSuit (possibleCardsToPlay);

					if (card != null) {
						return card;
					}

					if (SuitTeammateAskedInCards (possibleCardsToPlay)) {
						return GetLowestCardOfSuit (possibleCardsToPlay, _suitTeammateAsks);
					} 

					return GetLowestNonTrumpCard (possibleCardsToPlay);
				}

			} else {
				// Opponents set trump: it prefers a non-trump card no unseen card of its suit can
				// beat, then the teammate's requested suit, and only then trumps.
				card = GetCardThatCantBeTakenByOtherTeamBySameSuit (possibleCardsToPlay);

				if (card != null) {
					return card;
				}

				if (SuitTeammateAskedInCards (possibleCardsToPlay)) {

					return GetLowestCardOfSuit (possibleCardsToPlay, _suitTeammateAsks);
				}

				if (OnlyCardsOfSuitInValidCards (possibleCardsToPlay, _trumpSuit)) {
					card = GetCardThatCantBeTakenByOtherTeamBySameSuit (possibleCardsToPlay);

					if (card != null) {
						return GetHighestCardOfSuit (possibleCardsToPlay, _trumpSuit);
					} else {
						return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
					}
				}

				return GetLowestNonTrumpCard (possibleCardsToPlay);
			}
		}

		private IRegionObject GetSecondOrThirdCardToPlay(List<IRegionObject> possibleCardsToPlay, List<IRegionObject> cardsOnTable)
		{
			IRegionObject card;
			// BeloteUtil decides which table card currently wins; its owner's team and suit drive
			// every branch below.
			var winningCard = BeloteUtil.CalculateWinningCard (cardsOnTable, _trumpSuit);
			var winningSuit = ((ClassicCard)winningCard.GetData()).Suit;

			if (_game.CGManager.PlayerIsPartOfTeam (winningCard.GetOwner (), _game.CGManager.GetTeamByPlayer (_me)))
			{//Your team is winning so you try to give the lowest valuable card if possible

				// Team is winning and the player can follow the winning suit.
				if (SuitInValidCards (possibleCardsToPlay, winningSuit)) {
					//Opponents can't follow: toss lowest card
					if (_suitsOpponentsCantFollow.Contains (winningSuit)) {
						return GetLowestCardOfSuit (possibleCardsToPlay, winningSuit);
					} else {
						// A card counts as beatable here if an unseen card of the same suit
						// outranks it; trumps and table cards are not counted against it.
						card = GetHighestCardOfSuit (possibleCardsToPlay, winningSuit);

						if (HigherCardsPossibleRemainingInOtherTeam ((ClassicCard)card.GetData (), possibleCardsToPlay, false, cardsOnTable)) {
							if (NumberOfCardsOfSuitInCards (possibleCardsToPlay, winningSuit) > 1) {
								return GetHighestCardOfSuitsPossibleToBeatByOpponent (possibleCardsToPlay, new List<SUIT> { winningSuit }, cardsOnTable);
								} 
							return card; //else throw last card you have of this suit
							} //else its safe to throw the card
						return card;
					}

				} else {
					//not in valid. You have to deside what if best to throw
					//check if opponents cant follow
					if (_suitsOpponentsCantFollow.Contains (winningSuit))
					{
						//can we trump
						if (SuitInValidCards (possibleCardsToPlay, _trumpSuit))
						{
							//Can opponents trump
							if (OpponentsMightHaveTrump (_game.CGManager.GetRegion (_me, "hand").GetRegionObjectList ())) {

								//get highest trump
								card = GetHighestCardOfSuit (possibleCardsToPlay, _trumpSuit);

								if (HigherCardsPossibleRemainingInOtherTeam ((ClassicCard)card.GetData (), possibleCardsToPlay, true, cardsOnTable)) {
									if (OnlyCardsOfSuitInValidCards(possibleCardsToPlay, _trumpSuit))
									{
										return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
									}

									return GetLowestNonTrumpCardOfSuitPlayerHasMost(possibleCardsToPlay);
								}

								return card;
							} 
							else
							{
								if (OnlyCardsOfSuitInValidCards(possibleCardsToPlay, _trumpSuit)) {
									return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
								}

								//Get card you will not accidentally beat you owns cards with
								var suits = Enum.GetValues (typeof (SUIT)).Cast<SUIT> ().ToList ();
								suits.Remove (_trumpSuit);
								suits.Remove (SUIT.NONE);

								card = GetHighestCardOfSuitsPossibleToBeatByOpponent(possibleCardsToPlay, suits, cardsOnTable);

								if (card != null) {
									return card;
								}


								//highest non trump card
								return GetHighestNonTrumpCard (possibleCardsToPlay);

							}

						}
						else
						{
							//cant trump, but opponent also cant
							return GetLowestNonTrumpCardOfSuitPlayerHasMost (possibleCardsToPlay);
						}

					}
					else
					{
						//lowest valuable card you have in a suit
						if (OnlyCardsOfSuitInValidCards(possibleCardsToPlay, _trumpSuit)) {
							return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
						}
						return GetLowestNonTrumpCardOfSuitPlayerHasMost (possibleCardsToPlay);
					}
				}
			} else {
				//Your team is not the winner, you try to beat it, if possible
				card = GetLowestCardOfSuit (possibleCardsToPlay, ((ClassicCard)winningCard.GetData ()).Suit);

				// A null card means the winning suit is not held, so it falls back to the lowest
				// trump, then to the lowest card of its longest non-trump suit.
				if (card == null)
				{
					if (SuitInValidCards (possibleCardsToPlay, _trumpSuit)) {
						return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
					} else {
						return GetLowestNonTrumpCardOfSuitPlayerHasMost (possibleCardsToPlay);
					}
				}
				else
				{
					return card;
				}	
			}
		}

		private IRegionObject GetLastCardToPlay(List<IRegionObject> possibleCardsToPlay, List<IRegionObject> cardsOnTable)
		{
			IRegionObject card;
			// As the fourth card nothing follows, so the choice only has to beat the current
			// winner or shed a card.
			var winningCard = BeloteUtil.CalculateWinningCard (cardsOnTable, _trumpSuit);
			var winningSuit = ((ClassicCard)winningCard.GetData()).Suit;

			if (_game.CGManager.PlayerIsPartOfTeam (winningCard.GetOwner (), _game.CGManager.GetTeamByPlayer (_me)))
			{
				// Partner or own team already wins, so following with a high card of that suit
				// adds points without risking the trick.
				if (GetHighestCardOfSuit (possibleCardsToPlay, winningSuit) != null) {
					card = GetHighestCardOfSuitsPossibleToBeatByOpponent(possibleCardsToPlay, new List<SUIT> { winningSuit }, cardsOnTable);

					if (card != null)
					{
						return card; 
					}
					return GetHighestCardOfSuit(possibleCardsToPlay, winningSuit);
				} 

				if (OnlyCardsOfSuitInValidCards(possibleCardsToPlay, _trumpSuit))
				{
					return GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);
				}

				//Get card you will not accidentally beat you owns cards with
				var suits = Enum.GetValues (typeof (SUIT)).Cast<SUIT> ().ToList ();
				suits.Remove (_trumpSuit);
				suits.Remove (SUIT.NONE);

				card = GetHighestCardOfSuitsPossibleToBeatByOpponent(possibleCardsToPlay, suits, cardsOnTable);

				if (card != null)
				{
					return card;
				}


				//highest non trump card you cant beat yours with
				return GetHighestNonTrumpCard (possibleCardsToPlay);

			}


			// Opponents winning: the highest card of the winning suit is tried first; for example
			// a trump 9 over a trump jack passes through Card1BeatsCard2 with trump ranking.
			card = GetHighestCardOfSuit (possibleCardsToPlay, winningSuit);

			if (card != null)
			{
				// Trump is taken into account, so a trump played on a non-trump winner counts as
				// beating it.
				if (Card1BeatsCard2((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), _trumpSuit, true))
				{
					return card;
				}
				else
				{
					//You can't beat it, so throw the lowest card of the suit
					return GetLowestCardOfSuit (possibleCardsToPlay, winningSuit);
				}
			}


			card = null;
			// No card of the winning suit: the lowest trump is used if any, otherwise the lowest
			// non-trump card.
			card = GetLowestCardOfSuit (possibleCardsToPlay, _trumpSuit);

			if (card != null) {
				return card;
			}

			return GetLowestNonTrumpCard (possibleCardsToPlay);
		}

		public void ResetAI ()
		{
			// Clears per-deal memory; _deck, _game and _me are kept, so SetDeck and the trump
			// setters must be called again for the next deal.
			_trumpSuit = SUIT.NONE;
			_cardsThrownByPlayers = new List<IRegionObject> ();
			_playerWhoDecidedTrump = null;
			_trumpcard = null;
			_suitsOpponentsCantFollow = new List<SUIT> ();
			_suitTeammateAsks = SUIT.NONE;
		}

		public void ReplacePlayer (CobraPlayer player)
		{
			// Only the seat's player changes; the memory of the current deal stays.
			_me = player;
		}

		public void SetDeck (List<IRegionObject> deck)
		{
			// Copies the list so later changes to the caller's deck list do not change what this
			// AI counts as unplayed.
			_deck = new List<IRegionObject> ();

			foreach (IRegionObject c in deck)
			{
				_deck.Add (c);
			}
		}

		public void SetTrumpSuit (SUIT s)
		{
			_trumpSuit = s;
		}

		public void SetPlayerWithTrumpCard (CobraPlayer player, IRegionObject trumpcard)
		{
			// Also stores the face-up trump card so the unseen-card checks can place it with the
			// teammate.
			_playerWhoDecidedTrump = player;
			_trumpcard = trumpcard;
		}

		public void SetPLayerWhoSetTrump (CobraPlayer player)
		{
			// Leaves _trumpcard untouched, so a card stored earlier in the deal still applies.
			_playerWhoDecidedTrump = player;
		}

		public bool TakeTrump (ClassicCard cardOnTable, List<IRegionObject> cardsInPlayerHand)
		{

			// Decides whether to take the face-up card's suit as trump, from how many cards of
			// that suit BeloteUtil counts for the hand.
			var trumpCards = BeloteUtil.GetNumberOfTrumpCards (cardsInPlayerHand, cardOnTable.Suit);

			// With three or more, holding or seeing rank 9 or 11 of that suit is enough, as is a
			// belote reported by BeloteUtil.BeloteInCards.
			if (trumpCards >= 3)
			{
				if (cardOnTable.Rank == 9 || cardOnTable.Rank == 11) {
					return true;
				}

				if (BeloteUtil.CardOfRankAndSuitInCards(cardsInPlayerHand, 9, cardOnTable.Suit) || 
				    BeloteUtil.CardOfRankAndSuitInCards(cardsInPlayerHand, 11, cardOnTable.Suit))
				{
					return true;
				}


				if (BeloteUtil.BeloteInCards (cardsInPlayerHand, cardOnTable.Suit, cardOnTable))
				{
					return true;
				}
				return false;
			}

			// With exactly two, it also needs rank 11 or 9 of the suit and an ace of another suit;
			// for example two trumps including rank 9 plus a non-trump ace returns true.
			if (trumpCards == 2)
			{
				if (BeloteUtil.CardOfRankAndSuitInCards(cardsInPlayerHand, 11, cardOnTable.Suit) || 
				    BeloteUtil.CardOfRankAndSuitInCards(cardsInPlayerHand, 9, cardOnTable.Suit))
				{
					return BeloteUtil.AceOfNonTrumpsuitInCards (cardOnTable.Suit, cardsInPlayerHand, null);
				}
			}

			return false;
		}

		public bool ChooseTrump(SUIT trumpsuit, List<IRegionObject> cardsInPlayerHand, ClassicCard cardOnTable)
		{
			var trumpAmount = BeloteUtil.GetNumberOfTrumpCards (cardsInPlayerHand, trumpsuit);
			var trumpcardscount = 0;
			// Counts how many of ranks 11, 9 and 1 of the proposed suit the hand holds, from 0 to
			// 3.
			var trumpRanks = new int[] { 11, 9, 1 };

			foreach (int rank in trumpRanks)
			{
				if (BeloteUtil.CardOfRankAndSuitInCards (cardsInPlayerHand, rank, trumpsuit))
				{
					trumpcardscount++;
				}
			}

			// Three or more trumps with at least two of those ranks is accepted; with fewer it
			// needs rank 11 or 9 plus a non-trump ace.
			if (trumpAmount >= 3)
			{
				if (trumpcardscount >= 2)
				{
					return true;
				}
				else
				{
					return (BeloteUtil.CardOfRankAndSuitInCards (cardsInPlayerHand, 11, trumpsuit) || BeloteUtil.CardOfRankAndSuitInCards (cardsInPlayerHand, 9, trumpsuit)) && BeloteUtil.AceOfNonTrumpsuitInCards(trumpsuit, cardsInPlayerHand, cardOnTable);

				}
			} 
			else if (trumpAmount == 2)
			{
				// Two trumps are only accepted when both counted ranks are present together with a
				// non-trump ace.
				if (trumpcardscount == 2 && BeloteUtil.AceOfNonTrumpsuitInCards (trumpsuit, cardsInPlayerHand, cardOnTable))
				{
					return true;
				}
				return false;
			}

			return false;
		}

		private IRegionObject GetCardThatCantBeTakenByOtherTeamBySameSuit(List<IRegionObject> possibleCardsToPlay)
		{
			// Returns the first non-trump card in list order that no unseen card of its suit
			// outranks, or null; other-suit cards never count as beating it here.
			foreach (IRegionObject c in possibleCardsToPlay)
			{
				var ccard = (ClassicCard)c.GetData ();

				if (ccard.Suit != _trumpSuit && !HigherCardsPossibleRemainingInOtherTeam (ccard, possibleCardsToPlay, false)) {
					return c;	
				}
			}
			return null;
		}

		private List<IRegionObject> GetUnplayedCards ()
		{
			// Requires SetDeck to have run; each thrown card removes one matching entry from the
			// copy.
			List<IRegionObject> unplayedCards = new List<IRegionObject> (_deck);

			foreach (IRegionObject card in _cardsThrownByPlayers) {
				unplayedCards.Remove (card);
			}

			return unplayedCards;
		}

		private IRegionObject GetLowestCardOfSuit (List<IRegionObject> validCards, SUIT suit)
		{
			// Returns null when the suit is not held; callers check for null or know the suit is
			// present.
			var suitCards = validCards.FindAll (x => ((ClassicCard)x.GetData()).Suit == suit);

			if (suitCards.Count == 0)
			{
				DebugConsole.Log("Returning null in GetLowestCardOfSuit");
				return null;
			}

			// Trump cards are ordered by TrumpInternalValue, which needs the data to be a
			// BeloteCard; other suits use InternalValue.
			if (suit != _trumpSuit) {
				suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
					{
						return ((ClassicCard)x.GetData ()).InternalValue.CompareTo(((ClassicCard)y.GetData ()).InternalValue);
					});
			} else {

				suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
					{
						return ((BeloteCard)x.GetData ()).TrumpInternalValue.CompareTo(((BeloteCard)y.GetData ()).TrumpInternalValue);
					});
			}



			return suitCards[0];

		}

		private IRegionObject GetHighestCardOfSuit (List<IRegionObject> validCards, SUIT suit)
		{

			var suitCards = validCards.FindAll ( x => ((ClassicCard)x.GetData()).Suit == suit);

			if (suitCards.Count == 0)
			{
				DebugConsole.Log("Returning null in GetHighestCardOfSuit");
				return null;
			}


			if (suit != _trumpSuit) {
				suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
					{
						return ((ClassicCard)x.GetData ()).InternalValue.CompareTo(((ClassicCard)y.GetData ()).InternalValue);
					});
			} else {

				suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
					{
						return ((BeloteCard)x.GetData ()).TrumpInternalValue.CompareTo(((BeloteCard)y.GetData ()).TrumpInternalValue);
					});
			}

			// Sorted ascending then reversed, so index 0 is the highest.
			suitCards.Reverse ();

			return suitCards[0];

		}

		private IRegionObject GetLowestNonTrumpCard(List<IRegionObject> validCards)
		{
			// Compares InternalValue across all non-trump suits, so the result can come from any
			// of them.
			var suitCards = validCards.FindAll ( x => ((ClassicCard)x.GetData ()).Suit != _trumpSuit);

			if (suitCards.Count == 0)
			{
				DebugConsole.Log("Returning null in GetLowestNonTrumpCard");
				return null;
			}

			suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
				{
					return ((ClassicCard)x.GetData ()).InternalValue.CompareTo(((ClassicCard)y.GetData ()).InternalValue);
				});

			return suitCards[0];
		}

		private IRegionObject GetLowestNonTrumpCardOfSuitPlayerHasMost(List<IRegionObject> validCards)
		{
			// Picks the non-trump suit with the most legal cards, then plays its lowest card.
			var nonTrumpCards = validCards.FindAll ( x => ((ClassicCard)x.GetData ()).Suit != _trumpSuit);

			if (nonTrumpCards.Count == 0)
			{
				DebugConsole.Log("GetLowestNonTrumpCardOfSuitPlayerHasMost");
				return null;
			}

			Dictionary<SUIT, int> cardsInValidCardsBySuit = new Dictionary<SUIT, int> ();

			foreach (IRegionObject card in nonTrumpCards)
			{
				var ccard = (ClassicCard)card.GetData ();

				if (cardsInValidCardsBySuit.ContainsKey (ccard.Suit))
					cardsInValidCardsBySuit [ccard.Suit] = cardsInValidCardsBySuit [ccard.Suit] + 1;
				else
					cardsInValidCardsBySuit.Add (ccard.Suit, 1);
			
			}

			// On equal counts the later pair in the dictionary's enumeration wins, because <=
			// keeps y; for hearts 2, clubs 2, spades 1 the later of hearts and clubs is used.
			SUIT suitWithMostCards = cardsInValidCardsBySuit.Aggregate ((x, y) => x.Value <= y.Value ? y: x).Key;

			return GetLowestCardOfSuit (validCards, suitWithMostCards);
		}

		private IRegionObject GetHighestNonTrumpCard(List<IRegionObject> validCards)
		{
			var suitCards = validCards.FindAll ( x => ((ClassicCard)x.GetData ()).Suit != _trumpSuit);

			if (suitCards.Count == 0)
			{
				DebugConsole.Log("Returning null in GetLowestNonTrumpCard");
				return null;
			}

			suitCards.Sort( delegate(IRegionObject x, IRegionObject y)
				{
					return ((ClassicCard)x.GetData ()).InternalValue.CompareTo(((ClassicCard)y.GetData ()).InternalValue);
				});

			suitCards.Reverse ();

			return suitCards[0];
		}

		private IRegionObject GetHighestCardOfSuitsPossibleToBeatByOpponent(List<IRegionObject> validCards, List<SUIT> suits, List<IRegionObject> tableCards)
		{

			// Cards are removed only from the copy; the full validCards is still passed as own
			// cards, so removed cards are not counted as unseen.
			var validCardsCopy = new List<IRegionObject> (validCards);
			IRegionObject card = null;

			foreach (SUIT suit in suits)
			{
				var testCard = GetHighestCardOfSuit(validCardsCopy, suit);

				if (testCard == null)
				{
					continue;
				}


				// Walks down from the highest card of the suit until it finds one some unseen
				// same-suit card could beat; for holding ace, 10 and 9 where only a king is
				// unseen, the ace is dropped and the 10 is chosen.
				while (!HigherCardsPossibleRemainingInOtherTeam ((ClassicCard)testCard.GetData (), validCards, false, tableCards))
				{
					validCardsCopy.Remove (testCard);
					testCard = GetHighestCardOfSuit (validCardsCopy, suit);

					if (testCard == null)
					{
						break;
					}
				}

				// Across suits the candidate with the larger InternalValue is kept.
				if (card != null && testCard != null)
				{
					if (((ClassicCard)testCard.GetData ()).InternalValue > ((ClassicCard)card.GetData ()).InternalValue)
					{
						card = testCard;
					}
				}
				else if(card == null)
				{
					card = testCard;
				}
			}

			if (card == null) 
			{
				// When no held card is beatable, it takes the highest card of each listed suit and
				// returns the lowest of those.
				List<IRegionObject> highestCardOfSuit = new List<IRegionObject>();

				//Pick the lowest non trump card
				foreach (SUIT suit in suits)
				{
					var hcard = GetHighestCardOfSuit (validCards, suit);
					if (hcard != null) {
						highestCardOfSuit.Add (hcard);
					}
				}

				if (highestCardOfSuit.Count > 1)
				{
					highestCardOfSuit.Sort( delegate(IRegionObject x, IRegionObject y)
						{
							return ((ClassicCard)x.GetData ()).InternalValue.CompareTo(((ClassicCard)y.GetData ()).InternalValue);
						});
				}

				card = highestCardOfSuit [0];
			}


			return card;
		}

		private bool HigherCardsPossibleRemainingInOtherTeam(ClassicCard cardToCheck, List<IRegionObject> ownCards, bool takeTrumpIntoAccount, List<IRegionObject> tableCards = null)
		{
			// Unseen cards are the deck minus thrown cards, minus ownCards, minus the known
			// teammate trump card and minus tableCards if given.
			List<IRegionObject> unplayedCards = GetUnplayedCards ();
			unplayedCards.RemoveAll ((IRegionObject card) => {
				return ownCards.Contains (card);
			});

			// Both trump-card checks assume the teammate holds the face-up card when the teammate
			// set trump with it.
			if (_trumpcard != null && _playerWhoDecidedTrump.Id () == _game.CGManager.GetTeamMatesByPlayer (_me) [0].Player.Id ())
			{
				unplayedCards.Remove (_trumpcard);
			}

			if (tableCards != null)
			{
				unplayedCards.RemoveAll ((IRegionObject card) => {
					return tableCards.Contains (card);
				});
			}


			// Remaining cards that cardToCheck beats are dropped; anything left could beat it.
			unplayedCards.RemoveAll ((IRegionObject card) => {
				return Card1BeatsCard2(cardToCheck, (ClassicCard)card.GetData(), _trumpSuit, takeTrumpIntoAccount);
			});

			return unplayedCards.Count > 0;
		}

		private bool Card1BeatsCard2(ClassicCard card1, ClassicCard card2, SUIT trumpSuit, bool takeTrumpIntoAccount)
		{
			if (card1 == null)
			{
				return false;
			}

			if (card2 == null)
			{
				return true;
			}

			// Cards of different suits count as beaten unless trump is considered and card2 is
			// trump, so without trump only same-suit higher cards remain.
			if (card1.Suit != card2.Suit)
			{
				if (takeTrumpIntoAccount) {
					if (card1.Suit == trumpSuit) {
						return true;
					} else if (card2.Suit == trumpSuit) {
						return false;
					}
				}

				return true;
			}

			// Same suit: trump cards compare by TrumpInternalValue, others by InternalValue; equal
			// values do not count as beating.
			if (card1.Suit != trumpSuit) {
				return card1.InternalValue > card2.InternalValue;
			} else {
				return ((BeloteCard)card1).TrumpInternalValue > ((BeloteCard)card2).TrumpInternalValue;
			}
		}

		private bool SuitInValidCards(List<IRegionObject> validCards, SUIT suit)
		{
			var card = validCards.Find ((IRegionObject x) => {
				return ((ClassicCard)x.GetData()).Suit == suit;
			});

			return card != null ? true : false;
		}

		private bool SuitTeammateAskedInCards (List<IRegionObject> validCards)
		{
			// With no request recorded this is false before any search.
			if (_suitTeammateAsks == SUIT.NONE)
			{
				return false; 
			}

			var card = validCards.Find ((IRegionObject x) => {
				return ((ClassicCard)x.GetData()).Suit == _suitTeammateAsks;
			});

			return card != null ? true : false;
		}

		private bool OnlyCardsOfSuitInValidCards (List<IRegionObject> validCards, SUIT suit)
		{
			// An empty list returns true, since no card of another suit remains.
			var correctedValidCards = new List<IRegionObject>(validCards);

			correctedValidCards.RemoveAll ((IRegionObject x) => {
				return ((ClassicCard)x.GetData ()).Suit == suit;
			});

			return correctedValidCards.Count == 0;
		}

		private bool OpponentsMightHaveTrump (List<IRegionObject> ownCards)
		{
			// Unlike the beat checks, table cards are not removed here; any unseen trump outside
			// own cards and the known teammate card makes it true.
			List<IRegionObject> unplayedCards = GetUnplayedCards ();
			unplayedCards.RemoveAll ((IRegionObject card) => {
				return ownCards.Contains (card);
			});

			if (_trumpcard != null && _playerWhoDecidedTrump.Id () == _game.CGManager.GetTeamMatesByPlayer (_me) [0].Player.Id ())
			{
				unplayedCards.Remove (_trumpcard);
			}

			unplayedCards.RemoveAll ((IRegionObject card) => {
				return ((ClassicCard)card.GetData()).Suit != _trumpSuit;
			});

			return unplayedCards.Count > 0;
		}

		private SUIT GetSuitInValidCardsOpponentCantFollow(List<IRegionObject> validCards)
		{
			// Returns the suit of the first legal card, in list order, whose suit opponents are
			// known not to follow, or SUIT.NONE.
			var card = validCards.Find ((IRegionObject c) => {
				return _suitsOpponentsCantFollow.Contains(((ClassicCard)c.GetData()).Suit);
			});

			if (card != null)
			{
				return ((ClassicCard)card.GetData ()).Suit;
			}

			return SUIT.NONE;
		}

		private int NumberOfCardsOfSuitInCards(List<IRegionObject> cards, SUIT suit)
		{
			return cards.FindAll ((IRegionObject card) => {
				return ((ClassicCard)card.GetData()).Suit == suit;
			}).Count;
		}
	}
}
