/*
 * Card-play logic for computer players of a four-player trick game with a trump suit, exposed
 * through IAIBehaviour. The game feeds it the deck (SetDeck), the trump (SetTrumpSuit), any
 * readable hand (CheckOwnHands) and every thrown card (CardThrownByPlayer). From these it keeps
 * two sets per player, cards known to be held and cards known not to be held, and
 * ProcessUnplayedCards spreads those facts across players after each throw. GetCardToPlay reads
 * that knowledge, the table and the legal moves from BotifarraUtil to choose a card by trick
 * position, while ChooseTrumps and CheckIfShouldRaise score a hand for bidding. The unplayed pool
 * is rebuilt on every call as the deck minus the cards seen on the table, so SetDeck must run
 * before any inference means anything.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.AI;
using System.Collections.Generic;
using System;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Botifarra
{
	/// <summary>
	/// Knowledge lives in this instance; ResetAI wipes it, and player records come back on demand
	/// through GetPlayerAIByID.
	/// </summary>
	public class BotifarraAI : IAIBehaviour
	{

		private BotifarraGame game;

		/// <summary>
		/// One knowledge record per player id. GetPlayerAIByID appends a record for any id it does
		/// not find, so this list can grow, and ProcessUnplayedCards only runs when it holds
		/// exactly four.
		/// </summary>
		private List<BotifarraPlayerAIData> players = new List<BotifarraPlayerAIData>();
		/// <summary>
		/// Every card of the current deal as given to SetDeck; the unplayed pool is this list minus
		/// playedCards.
		/// </summary>
		private List<IRegionObject> deck = new List<IRegionObject>();
		/// <summary>
		/// Cards seen landing on the table region, kept without duplicates.
		/// </summary>
		private List<IRegionObject> playedCards = new List<IRegionObject>();
		/// <summary>
		/// SUIT.NONE after ResetAI until SetTrumpSuit is called; passed to every BotifarraUtil
		/// comparison.
		/// </summary>
		private SUIT trumpSuit;

		public BotifarraAI(BotifarraGame game)
		{
			this.game = game;

			// Seeds one record per room player. After ResetAI the list is empty and records return
			// only through GetPlayerAIByID.
			foreach(CobraPlayer aiPlayer in GameManager.Singleton.CurrentRoom.Players)
			{
				players.Add(new BotifarraPlayerAIData(aiPlayer.Id()));
			}
		}

		/// <summary>
		/// Clears all knowledge for a new deal. SetDeck and SetTrumpSuit must be called again,
		/// since with an empty deck there are no unplayed cards to reason about.
		/// </summary>
		public void ResetAI()
		{
			trumpSuit = SUIT.NONE;
			players.Clear();
			deck.Clear();
			playedCards.Clear();
		}
		public void SetTrumpSuit(SUIT s)
		{
			trumpSuit = s;
		}
		public void SetDeck(List<IRegionObject> d)
		{
			// Copies the references into a new list so later changes to the caller's list do not
			// alter the deck.
			deck = new List<IRegionObject>();
			foreach(IRegionObject card in d)
			{
				deck.Add(card);
			}
		}
		/// <summary>
		/// For a player whose hand region can be read: each hand card becomes certain and leaves
		/// the not-held set, then every other deck card is marked not held, played ones included.
		/// If the deck holds 48 cards and the hand 12, the other 36 land in CertainNotCards.
		/// </summary>
		public void CheckOwnHands(CobraPlayer p)
		{
			BotifarraPlayerAIData player = GetPlayerAIByID(p.Id());

			foreach(IRegionObject card in game.CGManager.GetRegion(p, "hand").GetRegionObjectList() )
			{
				if( !player.CertainCards.Contains(card) )
				{
					player.CertainCards.Add(card);
				}

				if( player.CertainNotCards.Contains(card) )
				{
					player.CertainNotCards.Remove(card);
				}
			}
			// Runs after the hand loop, so hand cards are already certain and are skipped here.
			foreach(IRegionObject card in deck)
			{
				if( !player.CertainNotCards.Contains(card) && !player.CertainCards.Contains(card) )
				{
					player.CertainNotCards.Add(card);
				}
			}

		}
		/// <summary>
		/// Only throws onto the region with id "table" count. The card joins playedCards and leaves
		/// the thrower's certain set. The lead card and the current trick winner then decide which
		/// unplayed cards the thrower can be shown not to hold, and every such card goes into the
		/// thrower's CertainNotCards.
		/// </summary>
		public void CardThrownByPlayer(IRegionObject card, CobraPlayer p, IRegion region)
		{
			if(region.GetData().Id != "table")
			{
				return;
			}

			// Guards against counting the same card twice if a throw is reported again.
			if(!playedCards.Contains(card))
			{
				playedCards.Add(card);
			}
			// The card is out of the thrower's hand now, so it stops being certain for them.
			GetPlayerAIByID(p.Id()).CertainCards.Remove(card);

			ClassicCard placedCardData = (ClassicCard)card.GetData();
			List<IRegionObject> tableCards = region.GetRegionObjectList();
			// Position 0 is the lead card; this expects the table to already hold at least one
			// card.
			IRegionObject firstCardData = tableCards[0];

			ClassicCard firstCard = (ClassicCard) firstCardData.GetData();

			IRegionObject winningCardData = BotifarraUtil.CalculateWinningCard(tableCards, trumpSuit);
			ClassicCard winningCard = (ClassicCard) winningCardData.GetData();


			// The thrower's record; all inferences below are written to it.
			BotifarraPlayerAIData player = GetPlayerAIByID(p.Id());
			//NO SOY PAREJA DE QUIEN HA TIRADO LA CARTA
			if( !game.CGManager.AreTeamMates(p, winningCardData.GetOwner()))
			{
				// Opponent-winning case, tested in order: followed the lead suit; trumped a
				// non-trump lead; or discarded another suit with InternalValue 0. Here, following
				// suit without beating the winner rules out unplayed lead-suit cards below the
				// placed card or above the winner. Example: placed InternalValue 3, winner 7, so
				// lead-suit cards valued 0 to 2 and 8 or more are marked not held.
				if(firstCard.Suit == placedCardData.Suit )
				{
					if( !BotifarraUtil.IsCardHigher(placedCardData, winningCard, trumpSuit) )
					{
						//no tiene esas cartas
						GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit &&
							( ((ClassicCard)value.GetData()).InternalValue < placedCardData.InternalValue ||
								((ClassicCard)value.GetData()).InternalValue > winningCard.InternalValue))
							.ForEach(value =>
						{
							// Each inference adds a card only if it is not listed yet, which keeps
							// CertainNotCards free of duplicates.
							if( !player.CertainNotCards.Contains(value) )
							{
								player.CertainNotCards.Add(value);
							}
						});
					}
				}
				//ESTA TIRANDO TRIUNFO PARA MATAR, Y EL PRIMERO NO ERA TRIUNFO
				else if(placedCardData.Suit == trumpSuit && firstCard.Suit != trumpSuit)
				{
					//no tiene cartas del palo de la primera carta
					GetUnplayedCards()
						.FindAll( value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit )
							.ForEach(value =>
						{
							// Trumping a non-trump lead counts as having no lead-suit card left,
							// so every unplayed lead-suit card is marked not held.
							if( !player.CertainNotCards.Contains(value) )
							{
								player.CertainNotCards.Add(value);
							}
						});
				}
				//NO ESTAN TIRANDO NI TRIUNFOS NI EL PALO NI EL 3
				else if(firstCard.Suit != placedCardData.Suit &&
					placedCardData.Suit != trumpSuit &&
						placedCardData.InternalValue == 0)
				{
					// Discard case: if the winner is not a trump, the thrower is taken to hold no
					// trump at all. If it is a trump, only trumps with higher InternalValue than
					// the winner are ruled out.
					if(winningCard.Suit != trumpSuit )
					{
						//no tiene cartas de triunfo
						GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == trumpSuit )
							.ForEach(value=> {
							if( !player.CertainNotCards.Contains(value) )
							{
								player.CertainNotCards.Add(value);
							}
							});
					}
					else
					{
						//no tiene triunfos mas altos que la carta ganadora
						GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == trumpSuit &&
							((ClassicCard)value.GetData()).InternalValue > winningCard.InternalValue )
							.ForEach(value => {
							if( !player.CertainNotCards.Contains(value) )
							{
								player.CertainNotCards.Add(value);
							}
						});
					}

					// In either discard case, every unplayed lead-suit card and every unplayed
					// card of the discarded suit below the thrown one are ruled out as well.
					GetUnplayedCards().FindAll( value =>
						( ((ClassicCard)value.GetData()).Suit == placedCardData.Suit &&
							((ClassicCard)value.GetData()).InternalValue < placedCardData.InternalValue ) ||
								((ClassicCard)value.GetData()).Suit == firstCard.Suit )
						.ForEach(value => {
						if( !player.CertainNotCards.Contains(value) )
						{
							player.CertainNotCards.Add(value);
						}
					});
				}
			}
			//ES PAREJA
			else
			{
				// Teammate-winning case. Not following the lead suit rules out every unplayed
				// lead-suit card. If the discard has InternalValue 0, lower unplayed cards of the
				// discarded suit are ruled out too.
				if(firstCard.Suit != placedCardData.Suit)
				{
					//No tiene cartas del palo que ha cantado
					GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit )
						.ForEach(value => {
						if( !player.CertainNotCards.Contains(value) )
						{
							player.CertainNotCards.Add(value);
						}
					});

					if(placedCardData.InternalValue == 0)
					{
						//si no tiene mas cartas, no tiene ninguno de los 3 que son peores que el que ha tirado
						GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == placedCardData.Suit &&
							((ClassicCard)value.GetData()).InternalValue < placedCardData.InternalValue )
							.ForEach(value => {
							if( !player.CertainNotCards.Contains(value) )
							{
								player.CertainNotCards.Add(value);
							}
						});
					}
				}
				//TIENE MATANZA
				else if( !BotifarraUtil.IsCardHigher(placedCardData, winningCard, trumpSuit) && placedCardData.InternalValue == 0)
				{
					//no tiene matanzas ni un 10
					GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit &&
						((ClassicCard)value.GetData()).InternalValue < placedCardData.InternalValue )
						.ForEach(value => {
						// Followed suit with InternalValue 0 without beating the winner, so
						// lead-suit cards below it are ruled out.
						if( !player.CertainNotCards.Contains(value) )
						{
							player.CertainNotCards.Add(value);
						}
					});
				}
			}

			// Spreads the new facts across the four records before the next decision reads them.
			ProcessUnplayedCards();
		}

		/// <summary>
		/// Returns null for any region but the table and returns the only legal card at once.
		/// Otherwise the table count picks the branch: 0 means leading, 1 to 3 means following.
		/// Each branch tries a chain of strategies and ends on a random lowest-Value legal card.
		/// </summary>
		public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region)
		{

			if(region.GetData().Id != "table")
			{
				return null;
			}

			List<IRegionObject> tableCards = region.GetRegionObjectList();
			List<IRegionObject> playableCards = BotifarraUtil.GetPossibleCardsToPlay(game.CCGManager, trumpSuit, p, tableCards);

			BotifarraPlayerAIData player = GetPlayerAIByID(p.Id());

			IRegionObject selectedCard = null;

			// A copy, because the last-to-play branch appends table cards to it.
			List<IRegionObject> myHandCards = new List<IRegionObject>(game.CGManager.GetRegion(p, "hand").GetRegionObjectList());
			IRegionObject highestStakedCard = BotifarraUtil.CalculateWinningCard(tableCards, trumpSuit);
			// Hand plus table, the cards this player can see. It is passed as the excluded set
			// when asking whether unseen cards could still beat a candidate.
			List<IRegionObject> allCards = new List<IRegionObject>(myHandCards);
			allCards.AddRange(tableCards);

			if(playableCards.Count == 1)
			{
				selectedCard = playableCards[0];
				return selectedCard;
			}

			if(tableCards.Count == 0)
			{

				// Lead the top unplayed trump when this player is known to hold it and the
				// opponent check on the trump suit answers true.
				if(IsTrumpBoss(player) && DoOpponentsHaveAnyCardOfSuit(p, trumpSuit))
				{
					selectedCard = GetTrumpBossCard();
					return selectedCard;
				}
				//START OF THE TRICK

				IRegionObject cardToPlay = null;
				int highestValue = -1;

				//if I have the highest card of any suit
				foreach(SUIT suit in Enum.GetValues(typeof(SUIT)))
				{
					// For each suit, take the hand's highest card and keep it if no unplayed card
					// of that suit has a higher InternalValue. cardToPlay is overwritten per suit,
					// so the last qualifying suit in enum order decides.
					List<IRegionObject> sameSuitCards = myHandCards.FindAll( value => ((ClassicCard)value.GetData()).Suit == suit );

						if(sameSuitCards != null && sameSuitCards.Count > 0 )
					{
						IRegionObject highestCard = sameSuitCards.OrderByDescending(value => ((ClassicCard)value.GetData()).InternalValue).FirstOrDefault();

						if( IsCardOfHighestValueInHand(highestCard, suit) )
						{
							cardToPlay = highestCard;

							if(((ClassicCard)cardToPlay.GetData()).InternalValue > highestValue)
							{
								highestValue = ((ClassicCard)cardToPlay.GetData()).InternalValue;
							}
						}
					}
				}

				if(cardToPlay != null)
				{
					selectedCard = cardToPlay;
					return selectedCard;
				}

				// If the partner holds the top trump, lead a trump. The list is sorted by
				// descending Value, so LastOrDefault takes the lowest-Value trump.
				if(IsTrumpBoss(GetMate(player)))
				{
					//coger su palo si lo tengo
					if( playableCards.FindAll( cpValue => ((ClassicCard)cpValue.GetData()).Suit == trumpSuit).Count > 0 )
					{
						var value = playableCards.FindAll( cpvalue => ((ClassicCard)cpvalue.GetData()).Suit == trumpSuit);
						value = value.OrderByDescending( cpvalue => ((ClassicCard)cpvalue.GetData()).Value).ToList();
						selectedCard = value.LastOrDefault();
						return selectedCard;
					}
				}

				// Next, a card in a suit where the partner is known to hold a trick winner.
				selectedCard = GetHighestSetupCard(playableCards, player, tableCards);
				if(selectedCard != null)
				{
					return selectedCard;
				}

				// Next, a lone non-winning non-trump card whose Value is below 2.
				if(CanMakeRenongLowerThan(2, playableCards, myHandCards))
				{
					selectedCard = GetLowestRenongCard(playableCards, myHandCards);
					return selectedCard;
				}

				//POR ULTIMO MIRAR SI ME QUIERO INTENTAR SUBIR UN PALO PERDIDO
				foreach(SUIT sitStr in Enum.GetValues(typeof(SUIT)))
				{
					// Last lead attempt: for each non-trump suit with at most two cards in hand,
					// lead the first one with Value below 1.
					if(sitStr == trumpSuit || sitStr == SUIT.NONE)
					{
						continue;
					}

					List<IRegionObject> routajoCards = new List<IRegionObject>();
					foreach(IRegionObject card in myHandCards)
					{
						ClassicCard cardData = (ClassicCard) card.GetData();
						if(cardData.Suit == sitStr && !routajoCards.Contains(card))
						{
							routajoCards.Add(card);
						}

					}

					if(routajoCards.Count < 3)
					{
						foreach(IRegionObject card in routajoCards)
						{
							ClassicCard data = (ClassicCard) card.GetData();
							if(data.Value < 1)
							{
								selectedCard = card;
								return selectedCard;
							}
						}
					}
				}

				// With fewer than four unplayed Value-0 trumps, or when opponents cannot hold
				// trumps, any lowest-Value card is led. Otherwise a lowest non-trump is preferred,
				// falling back to any lowest card when none is found.
				if(GetLowRankedTrumpsLeft() < 4 || !OpponnentsMightHaveTrump(p) )
				{
					//DONT USE TRUMP
					selectedCard = GetRandomLowestCard(playableCards);
				}
				else
				{
					//MAYBE USE TRUMP
					selectedCard = GetRandomLowestNotTrumpCard(playableCards) ?? GetRandomLowestCard(playableCards);
				}

				return selectedCard;
			}
			else if(tableCards.Count == 1)
			{
				//SECOND CARD TO PLAY EN THE TRICK
				IRegionObject cardToPlay = GetHighestTrickWinningCard(playableCards, allCards, tableCards);

				// Second to play: the highest-Value card that no unseen card can beat is played
				// first.
				if(cardToPlay != null)
				{
					return cardToPlay;
				}

				selectedCard = GetHighestSetupCard(playableCards, player, tableCards);
				if(selectedCard != null)
				{
					return selectedCard;
				}

				selectedCard = GetRandomLowestCard(playableCards);
				return selectedCard;
			}
			else if(tableCards.Count == 2)
			{
				//THIRD CARD TO PLAY

				IRegionObject cardToPlay = GetHighestTrickWinningCard(playableCards, allCards, tableCards);

				// Third to play tries the same winning card first.
				if(cardToPlay != null)
				{
					return cardToPlay;
				}

				//MIRAR SI GANA MI PAREJA
				if( game.CGManager.AreTeamMates(p, highestStakedCard.GetOwner()) )
				{
					// Partner is winning. The trick is replayed as if the partner's card were
					// still to come: candidates are the unseen cards plus that card, judged
					// against the table without it. If the partner's card comes out as the
					// highest-Value winner, nothing unseen beats it, so the highest-InternalValue
					// legal card is added to the partner's trick.
					if( ((ClassicCard)highestStakedCard.GetData()).Suit == trumpSuit )
					{
						//try saving the highest trump >> the one winning >> basura
						List<IRegionObject> playedCardsExceptHighestOfAll = new List<IRegionObject>(allCards);
						playedCardsExceptHighestOfAll.Remove(highestStakedCard);

						List<IRegionObject> tableStakedCardsExceptWinningCard = new List<IRegionObject>(tableCards);
						tableStakedCardsExceptWinningCard.Remove(highestStakedCard);

						List<IRegionObject> fakeUnplayedCards = GetUnplayedCards();
						foreach(IRegionObject card in tableCards)
						{
							fakeUnplayedCards.Remove(card);
						}

						fakeUnplayedCards.Add(highestStakedCard); //highestCard


						//what would really happen
						if (GetHighestTrickWinningCard(fakeUnplayedCards, playedCardsExceptHighestOfAll, tableStakedCardsExceptWinningCard) == highestStakedCard)
						{
							selectedCard = playableCards.OrderByDescending(value => ((ClassicCard)value.GetData()).InternalValue).FirstOrDefault();

							return selectedCard;
						}
					}
					else
					{
						// The same replay when the partner's winning card is not a trump.
						List<IRegionObject> playedCardsExceptHighestOfAll = new List<IRegionObject>(allCards);
						playedCardsExceptHighestOfAll.Remove(highestStakedCard);

						List<IRegionObject> tableStakedCardsExceptWinningCard = new List<IRegionObject>(tableCards);
						tableStakedCardsExceptWinningCard.Remove(highestStakedCard);
					
						List<IRegionObject> fakeUnplayedCards = GetUnplayedCards();
						foreach(IRegionObject card in tableCards)
						{
							fakeUnplayedCards.Remove(card);
						}
					
						fakeUnplayedCards.Add(highestStakedCard); //highestCard
					
					
						//what would really happen
						if (GetHighestTrickWinningCard(fakeUnplayedCards, playedCardsExceptHighestOfAll, tableStakedCardsExceptWinningCard) == highestStakedCard)
						{
							selectedCard = playableCards.OrderByDescending(value => ((ClassicCard)value.GetData()).InternalValue).FirstOrDefault();
					
							return selectedCard;
						}
					}
				}

				// Otherwise fall back to a setup card, then to a random lowest card.
				selectedCard = GetHighestSetupCard(playableCards, player, tableCards);
				if(selectedCard != null)
				{
					return selectedCard;
				}

				selectedCard = GetRandomLowestCard(playableCards);
				return selectedCard;
			}
			else if(tableCards.Count == 3)
			{
				//LAST CARD TO PLAY

				if(AreStakesLow(tableCards))
				{
					// Last to play with no table card of Value above 0: win with the lowest-Value
					// winning card.
					if(HasTrickWinningCard(playableCards, myHandCards, tableCards))
					{
						selectedCard = GetLowestTrickWinningCard(playableCards, myHandCards, tableCards);
						return selectedCard;
					}
				}
				else
				{
					if(HasTrickWinningCard(playableCards, myHandCards, tableCards))
					{
						// With points on the table, the table cards join the excluded set before
						// picking the highest-Value winner. myHandCards is a copy, so the region's
						// own list is untouched.
						myHandCards.AddRange(tableCards);
						selectedCard = GetHighestTrickWinningCard(playableCards, myHandCards, tableCards);
						return selectedCard;
					}
				}

				//si gana su pareja, tira la carta mas baja
				if( game.CGManager.AreTeamMates(p, BotifarraUtil.CalculateWinningCard(tableCards, trumpSuit).GetOwner()) )
				{
					// Partner already wins, so the lowest-InternalValue legal card is thrown.
					selectedCard = playableCards.OrderBy(value => ((ClassicCard)value.GetData()).InternalValue).FirstOrDefault();
					return selectedCard;
				}

				selectedCard = GetRandomLowestCard(playableCards);
				return selectedCard;
			}

			// Reached only when more than three cards are on the table; picks any legal card at
			// random.
			selectedCard = playableCards[UnityEngine.Random.Range(0,playableCards.Count)];
			return selectedCard;
		}

		/// <summary>
		/// Returns the own legal card with the highest Value in a suit where the partner holds a
		/// known card that would win the trick, or null if there is none.
		/// </summary>
		private IRegionObject GetHighestSetupCard(List<IRegionObject> playableCards, BotifarraPlayerAIData player, List<IRegionObject> tableCards)
		{
			BotifarraPlayerAIData mate = GetMate(player);

			List<IRegionObject> mateHighCardsUnplayedList = new List<IRegionObject>();
			// Despite the name, this list is passed as the excluded set: own legal cards plus the
			// partner's known cards are not treated as threats to the partner's card.
			List<IRegionObject> fakeUnplayedCards = new List<IRegionObject>(playableCards);

			if(mate.CertainCards.Count > 0)
			{
				foreach(IRegionObject card in mate.CertainCards)
				{
					fakeUnplayedCards.Add(card);
				}
			}

			foreach(IRegionObject cardToCheck in mate.CertainCards)
			{
				//can he win?
				if(IsTrickWinningCard(cardToCheck, fakeUnplayedCards, tableCards))
				{
					mateHighCardsUnplayedList.Add(cardToCheck);
				}
			}

			int highestValue = -1;

			IRegionObject returnSelectedCard = null;
			foreach(IRegionObject card in playableCards)
			{
				// Strict greater-than keeps the first of equal values. A card qualifies only if
				// some partner winner shares its suit.
				if(((ClassicCard)card.GetData()).Value > highestValue )
				{
					if(mateHighCardsUnplayedList.Find( value => ((ClassicCard)value.GetData()).Suit == ((ClassicCard)(card.GetData())).Suit ) != null)
					{
						highestValue = ((ClassicCard)card.GetData()).Value;
						returnSelectedCard = card;
					}
				}
			}

			return returnSelectedCard;
		}


		/// <summary>
		/// Counts unplayed cards of the suit, own hand included.
		/// </summary>
		private int CountSuit(SUIT s)
		{
			int value = 0;

			value = GetUnplayedCards().Count(value_ => ((ClassicCard)value_.GetData()).Suit == s);

			return value;
		}

		/// <summary>
		/// False when nobody is known to hold the top unplayed trump.
		/// </summary>
		private bool IsTrumpBoss(BotifarraPlayerAIData player)
		{
			if(GetTrumpBoss() == null)
			{
				return false;
			}
			return player.ID == GetTrumpBoss().ID;
		}
		/// <summary>
		/// The first record, in players order, whose certain set holds the highest-InternalValue
		/// unplayed trump.
		/// </summary>
		private BotifarraPlayerAIData GetTrumpBoss()
		{
			IRegionObject card = GetTrumpBossCard();
			foreach(BotifarraPlayerAIData player in players)
			{
				if(player.CertainCards.Contains(card))
				{
					return player;
				}
			}
			return null;
		}

		/// <summary>
		/// Among the candidates, keeps the highest-Value card that IsTrickWinningCard accepts; ties
		/// keep the earliest. The second list holds the cards treated as seen, which are taken out
		/// of the unplayed pool before comparing.
		/// </summary>
		private IRegionObject GetHighestTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int value = -1;

			IRegionObject returnCard = null;

			foreach(IRegionObject card in playableCards)
			{
				if(IsTrickWinningCard(card, unplayableCards, tableCards))
				{
					if(((ClassicCard)card.GetData()).Value > value)
					{
						value = ((ClassicCard)card.GetData()).Value;
						returnCard = card;
					}
				}
			}

			return returnCard;
		}
		/// <summary>
		/// Lowest-Value counterpart. Starting at 12 means only cards with Value below 12 can be
		/// chosen.
		/// </summary>
		private IRegionObject GetLowestTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int value = 12;

			IRegionObject returnCard = null;

			foreach(IRegionObject card in playableCards)
			{
				if(IsTrickWinningCard(card, unplayableCards, tableCards))
				{
					if(card.GetData().Value < value)
				{
					value = ((ClassicCard)card.GetData()).Value;
					returnCard = card;
				}
			}
			}

			return returnCard;
		}
		private IRegionObject GetHighestTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int value = -1;

			IRegionObject returnCard = null;

			foreach(IRegionObject card in playableCards)
			{
				if(((ClassicCard)card.GetData()).Suit != trumpSuit)
				{
					continue;
				}

				if(IsTrickWinningCard(card, unplayableCards, tableCards))
				{
					if(((ClassicCard)card.GetData()).Value > value)
					{
						value = ((ClassicCard)card.GetData()).Value;
						returnCard = card;
					}
				}
			}

			return returnCard;
		}
		private IRegionObject GetLowestTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int value = 13;

			IRegionObject returnCard = null;

			foreach(IRegionObject card in playableCards)
			{
				if(((ClassicCard)card.GetData()).Suit != trumpSuit)
				{
					continue;
				}

				if(IsTrickWinningCard(card, unplayableCards, tableCards))
				{
					if(card.GetData().Value < value)
					{
						value = ((ClassicCard)card.GetData()).Value;
						returnCard = card;
					}
				}
			}

			return returnCard;
		}
		private bool HasTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			return GetHighestTrickWinningNotTrumpCard(playableCards, unplayableCards, tableCards) != null;
		}
		private bool HasTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			return GetHighestTrickWinningCard(playableCards, unplayableCards, tableCards) != null;
		}
		/// <summary>
		/// With a non-empty table, a card must share the suit of the current winning table card. No
		/// unplayed card outside unplayableCards may beat it by BotifarraUtil.IsCardHigher.
		/// Example: the table winner is a heart and the candidate a trump of another suit, so the
		/// answer is false at once.
		/// </summary>
		private bool IsTrickWinningCard(IRegionObject card, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			List<IRegionObject> unplayedCards = GetUnplayedCards();
			unplayedCards.RemoveAll( value => unplayableCards.Contains(value) );

			IRegionObject card2 = BotifarraUtil.CalculateWinningCard(tableCards, trumpSuit);

			if( tableCards != null && tableCards.Count >= 1 && ((ClassicCard)card2.GetData()).Suit != ((ClassicCard)card.GetData()).Suit)
			{
				return false;
			}

			foreach(IRegionObject unplayedCard in unplayedCards)
			{
				if( BotifarraUtil.IsCardHigher( (ClassicCard)unplayedCard.GetData(), (ClassicCard)card.GetData(), trumpSuit) )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Highest-InternalValue unplayed trump, or null when none remain.
		/// </summary>
		private IRegionObject GetTrumpBossCard()
		{
			List<IRegionObject> trumps = GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == trumpSuit );
			trumps = trumps.OrderByDescending( value => ((ClassicCard)value.GetData()).InternalValue ).ToList();

			return trumps.FirstOrDefault();
		}

		/// <summary>
		/// Runs only with exactly four records. First, a card that all three other players are
		/// known not to hold becomes certain for the fourth. Then every certain card is removed
		/// from every record's CertainNotCards, the holder's own included. Example: if B, C and D
		/// all list a card as not held and none holds it, A now holds it.
		/// </summary>
		private void ProcessUnplayedCards()
		{
			if(players.Count != 4)
			{
				return;
			}
			//SI LOS OTROS 3 DICEN QUE NO TIENEN LA CARTA, LA TIENE ESTE JUGADOR
			foreach(BotifarraPlayerAIData aiPlayer in players)
			{
				foreach(IRegionObject cpCard in GetUnplayedCards())
				{
					bool certainOtherPlayersDontHaveTheCard = true;

					foreach(BotifarraPlayerAIData otherPlayer in players)
					{
						if(aiPlayer.ID == otherPlayer.ID)
						{
							continue;
						}

						// One doubt about any other player, not ruled out or known to hold it,
						// stops the inference for this card.
						if(!otherPlayer.CertainNotCards.Contains(cpCard) || otherPlayer.CertainCards.Contains(cpCard) )
						{
							certainOtherPlayersDontHaveTheCard = false;
						}
					}

					if(certainOtherPlayersDontHaveTheCard && !aiPlayer.CertainCards.Contains(cpCard))
					{
						aiPlayer.CertainCards.Add(cpCard);
					}
				}
			}

			//SI SE SABE QUE UN JUGADOR TIENE LA CARTA, SE QUITA DE LAS CARTAS QUE NO TIENE
			foreach(BotifarraPlayerAIData aiPlayer in players)
			{
				foreach(IRegionObject card in aiPlayer.CertainCards)
				{
					foreach(BotifarraPlayerAIData otherPlayer in players)
					{
						otherPlayer.CertainNotCards.Remove(card);
					}
				}
			}
		}

		/// <summary>
		/// Matches the card by suit and Rank. The first record in players order known to hold it
		/// decides: true for an opponent of p, false for a teammate. Otherwise it counts records
		/// that AreTeamMates links to p and that list the card as not held, returning true only for
		/// a count of 2.
		/// </summary>
		private bool DoOpponentsHaveCard(CobraPlayer p, SUIT suit, int rank)
		{
			foreach(BotifarraPlayerAIData player in players)
			{
				if( !game.CGManager.AreTeamMates( p, game.CGManager.GetPlayerById( player.ID ) ) )
				{
					if(player.CertainCards.Count(value => ((ClassicCard)value.GetData()).Suit == suit &&
						((ClassicCard)value.GetData()).Rank == rank) > 0)
					{
						return true;
					}
				}
				else
				{
					if(player.CertainCards.Count(value => ((ClassicCard)value.GetData()).Suit == suit &&
						((ClassicCard)value.GetData()).Rank == rank) > 0)
					{
						return false;
					}
				}
			}

			int playersNotCertainOfCard = 0;

			foreach(BotifarraPlayerAIData player in players)
			{
				if( !game.CGManager.AreTeamMates( p, game.CGManager.GetPlayerById( player.ID ) ) )
				{
					continue;
				}

				if(player.CertainNotCards.Count(value => ((ClassicCard)value.GetData()).Suit == suit &&
						((ClassicCard)value.GetData()).Rank == rank) > 0)
				{
					playersNotCertainOfCard++;
				}
			}

			if(playersNotCertainOfCard == 2)
			{
				return true;
			}

			return false;

		}
		/// <summary>
		/// Returns false when p's side is known to hold every unplayed trump, either one record
		/// alone or their sum. It also returns false when the opponents' not-held trump counts add
		/// up to that total. An opponent known to hold any trump returns true at once. Example: 5
		/// unplayed trumps, p holds 3 and the partner 2, so 5 equals 5 and the answer is false.
		/// </summary>
		private bool OpponnentsMightHaveTrump(CobraPlayer p)
		{
			//TRIUNFOS QUE TIENE MI EQUIPO
			int trumpsInOpponentHand = 0;
			//TRIUNFOS QUE SE QUE NO TIENEN LOS RIVALES
			int trumpsTheyCanHave = 0;

			int totalNumberOfTrumps = CountSuit(trumpSuit);

			foreach(BotifarraPlayerAIData player in players)
			{
				if(p == game.CGManager.GetPlayerById( player.ID ) || game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.GetTeamByPlayer( game.CGManager.GetPlayerById(player.ID) ) ) )
				{
					int trumpsInMyHand = player.CertainCards.Count(value => ((ClassicCard)value.GetData()).Suit == trumpSuit);

					if( trumpsInMyHand == totalNumberOfTrumps )
					{
						return false;
					}

					trumpsInOpponentHand += trumpsInMyHand;
				}


				if( !game.CGManager.PlayerIsPartOfTeam(p, game.CGManager.GetTeamByPlayer( game.CGManager.GetPlayerById(player.ID) ) ) )
				{
					if(player.CertainCards.Count(value => ((ClassicCard)value.GetData()).Suit == trumpSuit) > 0)
					{
						return true;
					}

					int numberOfTrumpsHeThinksHeCanHave = player.CertainNotCards.Count(value => ((ClassicCard)value.GetData()).Suit == trumpSuit);

					trumpsTheyCanHave += numberOfTrumpsHeThinksHeCanHave;
				}
			}

			if(trumpsInOpponentHand == totalNumberOfTrumps)
			{
				return false;
			}

			if(trumpsTheyCanHave == totalNumberOfTrumps)
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Calls DoOpponentsHaveCard for each unplayed card of the suit, and each call overwrites
		/// returnValue. The answer is the one for the last such card in deck order, or false when
		/// none remain.
		/// </summary>
		private bool DoOpponentsHaveAnyCardOfSuit(CobraPlayer p, SUIT suit)
		{
			bool returnValue = false;

			GetUnplayedCards().FindAll( value => ((ClassicCard)value.GetData()).Suit == suit ).ForEach(value => {
				returnValue = DoOpponentsHaveCard(p, suit, ((ClassicCard)value.GetData()).Rank);
			});

			return returnValue;
		}

		private BotifarraPlayerAIData GetMate(CobraPlayer p)
		{
			foreach(BotifarraPlayerAIData player in players)
			{
				if(game.CGManager.AreTeamMates(p.Id(), player.ID) && player.ID != p.Id())
				{
					return player;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first other member's record of the first team containing the player;
		/// GetPlayerAIByID may create that record. Null when no team contains the player.
		/// </summary>
		private BotifarraPlayerAIData GetMate(BotifarraPlayerAIData player)
		{
			foreach( Team team in game.CGManager.TeamList)
			{
				if(game.CGManager.PlayerIsPartOfTeam(game.CGManager.GetPlayerById(player.ID), team ))
				{
					foreach(TeamMember mate in team.MemberList)
					{
						if(player != GetPlayerAIByID(mate.Player.Id()) )
						{
							return GetPlayerAIByID(mate.Player.Id());
						}
					}
				}

			}
			return null;
		}

		/// <summary>
		/// A fresh list each call, deck minus playedCards, so callers may change it freely. Cards
		/// still in any hand, the caller's own included, count as unplayed.
		/// </summary>
		private List<IRegionObject> GetUnplayedCards()
		{
			List<IRegionObject> value = new List<IRegionObject>(deck);

			foreach(IRegionObject card in playedCards)
			{
				value.Remove(card);
			}

			return value;
		}

		/// <summary>
		/// Creates and appends a record for an unseen id rather than returning null.
		/// </summary>
		private BotifarraPlayerAIData GetPlayerAIByID(int id)
		{
			BotifarraPlayerAIData result = players.Find( value => value.ID == id );

			if(result == null)
			{
				result = new BotifarraPlayerAIData(id);
				players.Add(result);
			}

			return result;
		}


		/// <summary>
		/// Makes two scans over the suits. The first finds the suit with the most cards, ties going
		/// to the higher Value sum; the second finds the highest Value sum, ties going to more
		/// cards. The strongest suit is used unless the longest has at least three more cards, and
		/// the choice becomes SUIT.NONE if its sum is under 4. Example: five cards summing 3
		/// against two summing 6, so 5 − 2 = 3 keeps the long suit, whose sum 3 gives SUIT.NONE.
		/// </summary>
		public SUIT ChooseTrumps(List<IRegionObject> pCards)
		{
			//CHECK QUE PALO TIENE MAS

			List<IRegionObject> fakeHand = new List<IRegionObject>(pCards);
			List<ClassicCard> cc = new List<ClassicCard>();
			
			foreach (IRegionObject card in fakeHand) {
				
				cc.Add((ClassicCard)card.GetData());
				
			}

			SUIT result = SUIT.NONE;
			int repet = 0;
			int max = 0;
			
			foreach(SUIT s in Enum.GetValues(typeof(SUIT))) {
				
				int total = 0;
				int fakevalue = 0;
				
				foreach(ClassicCard clcard in cc) {
					if (clcard.Suit == s) {
						
						total++;
						fakevalue += clcard.Value;
						
					}
				}
				// A suit with no cards is never picked here: a count of 0 matches only while repet
				// is 0, and its sum 0 never exceeds max.
				if (repet == total) {
					if (max < fakevalue) {
						
						result = s;
						repet = total;
						max = fakevalue;
					}
				} else {
					if (repet < total) {
						
						result = s;
						repet = total;
						max = fakevalue;
						
					}
				}
				
			}
			
			
			SUIT secondResult = SUIT.NONE;
			int secondrepet = 0;
			int secondmax = 0;
			
			foreach(SUIT s in Enum.GetValues(typeof(SUIT))) {
				
				int total = 0;
				int fakevalue = 0;
				
				foreach(ClassicCard clcard in cc) {
					if (clcard.Suit == s) {
						
						total++;
						fakevalue += clcard.Value;
						
					}
				}
				if (secondmax == fakevalue) {
					if (secondrepet < total) {
						
						secondResult = s;
						secondrepet = total;
						secondmax = fakevalue;
					}
				} else {
					if (secondmax < fakevalue) {
						
						secondResult = s;
						secondrepet = total;
						secondmax = fakevalue;
						
					}
				}
				
			}
			// Switches to the strongest suit, and its sum, when the longest suit is less than
			// three cards longer.
			if (repet - secondrepet < 3) {
				result = secondResult;
				max = secondmax;
			}
			
			if (max < 4) {
				
				result = SUIT.NONE;
				
			}
			
			return result;
		}
		/// <summary>
		/// True when the hand holds more than three trumps or trumps whose Value sum exceeds 3.
		/// Otherwise Random.Range(0, 10) draws an integer from 0 to 9, and only a 4 returns true.
		/// </summary>
		public bool CheckIfShouldRaise(List<IRegionObject> cards, SUIT trump)
		{
			//CHECK IF HE SHOULD RAISE OR NOT, NOW THERE'S A 10% CHANCE
			
			List<ClassicCard> cc = new List<ClassicCard>();
			
			foreach (IRegionObject card in cards) {
				
				cc.Add((ClassicCard)card.GetData());
				
			}
			
			int total = 0;
			int fakevalue = 0;
			
			foreach(ClassicCard clcard in cc) {
				if (clcard.Suit == trump) {
					
					total++;
					fakevalue += clcard.Value;
					
				}
			}
			
			if (total > 3 || fakevalue > 3) {
				return true;
			} else {
				int prob = UnityEngine.Random.Range(0, 10);
				
				if (prob == 4) {
					return true;
				} else {
					return false;
				}
				
			}
		}

		/// <summary>
		/// True when every table card has Value 0, and also for an empty table.
		/// </summary>
		private bool AreStakesLow(List<IRegionObject> tableCards)
		{
			foreach(IRegionObject tableCard in tableCards)
			{
				if( ((ClassicCard)tableCard.GetData()).Value > 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unplayed trumps with Value 0, own hand included.
		/// </summary>
		private int GetLowRankedTrumpsLeft()
		{
			int result = 0;
			
			List<IRegionObject> deckCards = GetUnplayedCards();
			
			foreach(IRegionObject card in deckCards)
			{
				
				ClassicCard cardDetail = (ClassicCard) card.GetData();
				
				if(cardDetail.Suit == trumpSuit && cardDetail.Value == 0)
				{
					result++;
				}
			}
			
			return result;
		}


		/// <summary>
		/// Collects the non-trump cards tied for the lowest Value and returns one at random, or
		/// null when none qualify. The tie list is cleared whenever a lower Value turns up.
		/// </summary>
		private IRegionObject GetRandomLowestNotTrumpCard(List<IRegionObject> playableCards)
		{
			List<IRegionObject> result = new List<IRegionObject>();
			int value = 12;
			foreach(IRegionObject card in playableCards)
			{
				if(((ClassicCard)card.GetData()).Value < value && ((ClassicCard)card.GetData()).Suit != trumpSuit)
				{
					value = ((ClassicCard)card.GetData()).Value;
					result.Clear();
				}
				if(((ClassicCard)card.GetData()).Value == value && ((ClassicCard)card.GetData()).Suit != trumpSuit)
				{
					value = ((ClassicCard)card.GetData()).Value;
					result.Add(card);
				}
			}

			if(result.Count == 0)
			{
				return null;
			}
			return result[UnityEngine.Random.Range(0, result.Count)];
		}
		/// <summary>
		/// True when a lowest qualifying card exists and its Value is below maxValue.
		/// </summary>
		private bool CanMakeRenongLowerThan(int maxValue, List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			if( GetLowestRenongCard(playableCards, unplayableCards) == null)
			{
				return false;
			}
			return ((ClassicCard)GetLowestRenongCard(playableCards, unplayableCards).GetData()).Value < maxValue;
		}
		/// <summary>
		/// The pool becomes the other cards plus any playable card not already in it. Each
		/// candidate is taken out, tested with IsRenongCard against the rest, then put back, so
		/// each test sees every card but the candidate. Keeps the lowest Value below 12.
		/// </summary>
		private IRegionObject GetLowestRenongCard(List<IRegionObject> playableCards, List<IRegionObject> otherCards)
		{
			int value = 12;
			IRegionObject returnCard = null;

			otherCards = new List<IRegionObject>(otherCards);
			otherCards.AddRange(playableCards.Where(c => !otherCards.Contains(c)).ToList());

			foreach(IRegionObject card in playableCards)
			{
				otherCards.Remove(card);

				if(IsRenongCard(card, otherCards))
				{
					if(((ClassicCard) card.GetData()).Value < value)
					{
						value = ((ClassicCard) card.GetData()).Value;
						returnCard = card;
					}
				}

				otherCards.Add(card);
			}

			return returnCard;
		}

		private bool CanMakeRenong(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			return GetLowestRenongCard(playableCards, unplayableCards) != null;
		}

		/// <summary>
		/// True when no unplayed card of the suit has a higher InternalValue than the given card.
		/// Cards still in hands count as unplayed here.
		/// </summary>
		private bool IsCardOfHighestValueInHand(IRegionObject highestCard, SUIT suit)
		{
			List<IRegionObject> unplayedCards = GetUnplayedCards();
			List<IRegionObject> unplayedDecapDecaCards = unplayedCards.FindAll( value => ((ClassicCard)value.GetData()).Suit == suit );
			List<IRegionObject> unplayedHigherCards = unplayedDecapDecaCards.FindAll( value => ((ClassicCard)value.GetData()).InternalValue > ((ClassicCard)highestCard.GetData()).InternalValue );

			return unplayedHigherCards == null || (unplayedHigherCards != null && unplayedHigherCards.Count == 0 );
		}
		private IRegionObject GetHighestRenongCard (List<IRegionObject> playableCards)
		{
			int value = -1;
			IRegionObject returnCard = null;

			foreach(IRegionObject card in playableCards)
			{
				List<IRegionObject> fakeOtherCards = new List<IRegionObject>(playableCards);
				fakeOtherCards.Remove(card);

				if(IsRenongCard(card, fakeOtherCards))
				{
					if(((ClassicCard) card.GetData()).Value > value)
					{
						value = ((ClassicCard) card.GetData()).Value;
						returnCard = card;
					}
				}
			}
			return returnCard;
		}

		/// <summary>
		/// A card qualifies when it is not a trump and no card in otherCards shares its suit.
		/// IsTrickWinningCard must also reject it against the unseen cards outside otherCards.
		/// </summary>
		private bool IsRenongCard(IRegionObject card, List<IRegionObject> otherCards)
		{
			if( ((ClassicCard) card.GetData()).Suit == trumpSuit )
			{
				return false;
			}

			foreach(IRegionObject testCard in otherCards)
			{
				if( ((ClassicCard) card.GetData()).Suit == ((ClassicCard) testCard.GetData()).Suit )
				{
					return false;
				}
			}

			if(IsTrickWinningCard(card, otherCards, null))
			{
				return false;
			}

			return true;
		}




		/// <summary>
		/// Same tie-and-random scheme over all legal cards, trumps included; expects at least one
		/// card.
		/// </summary>
		private IRegionObject GetRandomLowestCard(List<IRegionObject> playableCards)
		{
			List<IRegionObject> result = new List<IRegionObject>();
			int value = 1000;
			foreach(IRegionObject card in playableCards)
			{
				if(((ClassicCard)card.GetData()).Value < value)
				{
					value = ((ClassicCard)card.GetData()).Value;
					result.Clear();
				}
				if(((ClassicCard)card.GetData()).Value == value)
				{
					value = ((ClassicCard)card.GetData()).Value;
					result.Add(card);
				}
			}

			return result[UnityEngine.Random.Range(0, result.Count)];
		}
	}
}
