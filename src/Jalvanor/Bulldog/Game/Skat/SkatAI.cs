/*
 * Plays Skat for computer players. It decides bids, trump, the skat discard and each card to play.
 * It keeps one SkatPlayerAIData per player, holding the cards that player surely holds
 * (CertainCards) and surely lacks (CertainNotCards). The game feeds that knowledge through
 * RemoveSkat, CheckOwnHands and CardThrownByPlayer, and ProcessUnplayedCards then draws further
 * conclusions from it. GetCardToPlay reads the knowledge through a decision tree of helpers. Many
 * helpers run a few random deals of the unknown cards, and each player's PessimismFactor sets how
 * many deals run and how many bad outcomes are tolerated. SetDeck has to be called first, because
 * every "unplayed" list is built as _deck minus _playedCards.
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
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatAI : IAIBehaviour
	{
		/// <summary>
		/// Creates one knowledge entry per player in the current room. GetPlayerAIByID adds further
		/// entries on demand for IDs it has not seen.
		/// </summary>
		public SkatAI(SkatGame game)
		{
			this.game = game;
			foreach (CobraPlayer cobraPlayer in GameManager.Singleton.CurrentRoom.Players)
			{
				this._players.Add(new SkatPlayerAIData(cobraPlayer.Id()));
			}
		}

		/// <summary>
		/// Empties the deck, the played pile and all player entries. SetDeck must be called again
		/// before any unplayed-card reasoning, and each player entry comes back empty the first
		/// time GetPlayerAIByID looks it up.
		/// </summary>
		public void ResetAI()
		{
			this._deck.Clear();
			this._players.Clear();
			this._playedCards.Clear();
		}

		/// <summary>
		/// Keeps a new list, so later changes to the caller's list do not change what counts as the
		/// deck.
		/// </summary>
		public void SetDeck(List<IRegionObject> deck)
		{
			this._deck = new List<IRegionObject>(deck);
		}

		/// <summary>
		/// Builds a new entry under the new player's ID and copies both knowledge lists into it
		/// from the old entry. The new entry goes to the end of _players, so loops that treat the
		/// first other player in list order as "player 1" may pair the players differently
		/// afterwards.
		/// </summary>
		public void ReplacePlayer(CobraPlayer oldPlayer, CobraPlayer newPlayer)
		{
			this.Log("<color=\"red\">replacing a player in AI</color>");
			SkatPlayerAIData data = this._players.Find((SkatPlayerAIData value) => value.ID == oldPlayer.Id());
			SkatPlayerAIData newData = new SkatPlayerAIData(newPlayer.Id());
			if (data.CertainCards.Count > 0)
			{
				newData.CertainCards.AddRange(data.CertainCards);
			}
			if (data.CertainNotCards.Count > 0)
			{
				newData.CertainNotCards.AddRange(data.CertainNotCards);
			}
			this._players.Remove(data);
			this._players.Add(newData);
		}

		/// <summary>
		/// Every card now in the "skat" region leaves this player's known hand and is marked as
		/// surely not held by every player. It is also added to _playedCards, so GetUnplayedCards
		/// and all the simulations stop treating it as a live card.
		/// </summary>
		public void RemoveSkat(CobraPlayer p)
		{
			SkatPlayerAIData player = this.GetPlayerAIByID(p.Id());
			foreach (IRegionObject card in this.game.CGManager.GetRegion("skat").GetRegionObjectList())
			{
				if (player.CertainCards.Contains(card))
				{
					player.CertainCards.Remove(card);
				}
				foreach (SkatPlayerAIData searchPlayer in this._players)
				{
					if (!searchPlayer.CertainNotCards.Contains(card))
					{
						searchPlayer.CertainNotCards.Add(card);
					}
				}
				this._playedCards.Add(card);
			}
		}

		/// <summary>
		/// Records each card in the player's own hand region as surely held by that player.
		/// </summary>
		public void CheckOwnHands(CobraPlayer p)
		{
			SkatPlayerAIData player = this.GetPlayerAIByID(p.Id());
			foreach (IRegionObject card in this.game.CGManager.GetRegion(p, "hand").GetRegionObjectList())
			{
				if (!player.CertainCards.Contains(card))
				{
					player.CertainCards.Add(card);
				}
				if (!player.CertainNotCards.Contains(card))
				{
					player.CertainNotCards.Remove(card);
				}
			}
			foreach (IRegionObject card2 in this._deck)
			{
				if (!player.CertainNotCards.Contains(card2) || !player.CertainCards.Contains(card2))
				{
					player.CertainNotCards.Add(card2);
				}
			}
		}

		/// <summary>
		/// Updates everyone's knowledge after a card lands in the trick region. The card joins
		/// _playedCards once only, and the led card is read as objects[0], so the region must not
		/// be empty.
		/// </summary>
		public void CardThrownByPlayer(IRegionObject card, CobraPlayer p, IRegion region)
		{
			if (!this._playedCards.Contains(card))
			{
				this._playedCards.Add(card);
			}
			List<IRegionObject> objects = region.GetRegionObjectList();
			IRegionObject firstCard = objects[0];
			SkatPlayerAIData player = this.GetPlayerAIByID(p.Id());
			// When the trick already holds more than one card and this card does not match the led
			// card's suit under Util.IsSameSuit, the player is taken to be out of the led suit.
			// Every unplayed card of that suit goes to their CertainNotCards and leaves their
			// CertainCards.
			if (objects.Count > 1 && !this.game.Util.IsSameSuit(firstCard, card))
			{
				this.GetUnplayedCards().FindAll(delegate(IRegionObject value)
				{
					return this.game.Util.IsSameSuit(value, firstCard);
				}).ForEach(delegate(IRegionObject value)
				{
					if (!player.CertainNotCards.Contains(value))
					{
						player.CertainNotCards.Add(value);
					}
					if (player.CertainCards.Contains(value))
					{
						player.CertainCards.Remove(value);
					}
				});
			}
			// The played card leaves every player's CertainCards and is added to every player's
			// CertainNotCards, so no later deduction can place it in a hand.
			foreach (SkatPlayerAIData searchPlayer in this._players)
			{
				searchPlayer.CertainCards.Remove(card);
				searchPlayer.CertainNotCards.Add(card);
			}
			// Runs last so it works from the lists as just updated.
			this.ProcessUnplayedCards();
		}

		/// <summary>
		/// Picks the card for player p. The outer split is a game with a trump suit against one
		/// whose Util.Suit equals "NONE". Inside each, the split is the number of cards already on
		/// the table (0 = leading, 1, 2) and whether p is the declarer. Each branch tries its
		/// helpers in order and returns the first non-null result, ending on a plain lowest-card or
		/// random fallback. The helpers return cards from playbleCards, which GetPlayableCards
		/// builds from the table and the hand.
		/// </summary>
		public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region)
		{
			List<IRegionObject> tableCards = region.GetRegionObjectList();
			List<IRegionObject> cardsInHand = this.game.CGManager.GetRegion(p, "hand").GetRegionObjectList();
			List<IRegionObject> playbleCards = this.game.Util.GetPlayableCards(tableCards, cardsInHand);
			SkatPlayerAIData player = this.GetPlayerAIByID(p.Id());
			if (this.game.Util.Suit != SUIT.NONE.ToString())
			{
				// Leading the trick. Both roles first try to draw trump when they hold the highest
				// trump left and the simulation says they can clear. Next they try a sure
				// non-trump winner, then a card the simulation rates as winning.
				if (tableCards.Count == 0)
				{
					if (this.game.Util.IsDeclarer(p))
					{
						if (this.IsTrumpBoss(player) && this.CanClearTrumpWithFeelingDeclarer(playbleCards, player))
						{
							this.Log("player is TrumpBoss and feels like he can clear so throwing bosstrump");
							return this.GetTrumpBossCard();
						}
						IRegionObject card = this.GetHighestTrickWinningNotTrumpCard(playbleCards, cardsInHand, tableCards);
						if (card != null)
						{
							this.Log("player has a card that will win for sure, throw that one");
							return card;
						}
						card = this.GetHighestTrickWinningNotTrumpCardWithFeelingDeclarer(tableCards, playbleCards, cardsInHand, player);
						if (card != null)
						{
							this.Log("player has a card with wich he thinks he can win");
							return card;
						}
					}
					else
					{
						// CanClearTrumpWithFeeling counts the mate (the other non-declarer) as a
						// helper while clearing, whereas the declarer branch treats both others as
						// opponents.
						if (this.IsTrumpBoss(player) && this.CanClearTrumpWithFeeling(playbleCards, player))
						{
							this.Log("player is TrumpBoss and feels like he can clear so throwing bosstrump");
							return this.GetTrumpBossCard();
						}
						IRegionObject card = this.GetHighestTrickWinningNotTrumpCard(playbleCards, cardsInHand, tableCards);
						if (card != null)
						{
							this.Log("player has a card that will win for sure, throw that one");
							return card;
						}
						card = this.GetHighestTrickWinningNotTrumpCardWithFeelingNotDeclarer(tableCards, playbleCards, cardsInHand, player);
						if (card != null)
						{
							this.Log("player has a card with wich he thinks he can win");
							return card;
						}
						// When the mate holds the highest trump left, the lowest of our trumps is
						// led so that the mate can take over the lead. SortDescending followed by
						// LastOrDefault gives the end of the order held to be lowest.
						if (this.IsTrumpBoss(this.GetMate(player)) && this.HasTrumpCards(playbleCards))
						{
							this.Log("Our friend is trumpBoss so we try to hand over the lead to him by throwing our lowest trumpcard");
							List<IRegionObject> ourTrumpCards = this.GetTrumpCards(playbleCards);
							this.game.Util.SortDescending(ourTrumpCards);
							return ourTrumpCards.LastOrDefault<IRegionObject>();
						}
						// A setup card shares a suit with a card the mate is known to hold that
						// would surely win the trick.
						card = this.GetHighestSetupCard(playbleCards, player, tableCards);
						if (card != null)
						{
							this.Log("We have a setupCard, throwing the highest setup card we have");
							return card;
						}
					}
					// Both roles reach this point when nothing above applied. It leads a renong
					// card only when its Value is below 3.
					if (this.CanMakeRenongLowerThan(3, playbleCards, cardsInHand))
					{
						this.Log("We can make renong, throwing the renong card with the lowest value");
						return this.GetLowestRenongCard(playbleCards, cardsInHand);
					}
					if (this.game.Util.IsDeclarer(p))
					{
						// The declarer leads a low card in a suit that at least one simulated
						// opponent hand lacks. Failing that, it leads a trump of Value 0 or below.
						IRegionObject card = this.GetLowestCardThatLetsTheOthersThrowTrumpDeclarer(playbleCards, cardsInHand, player);
						if (card != null)
						{
							this.Log("We are declarer and can let the others throw trump with a low card of ours");
							return card;
						}
						card = this.GetRandomLowestTrumpCard(playbleCards);
						if (card != null)
						{
							this.Log("We are declarer and want the others to throw trump so we throw a worthless trumpCard");
							return card;
						}
					}
					else
					{
						this.Log("HIIIIIIIIIIIIIIEEEEEEEEERRRRRRRRRRR:  1/2? > 5: " + (Random.Range(1, 11) * player.PessimismFactor / 100));
						// Integer arithmetic: with PessimismFactor 100 the draw of 1..10 stays
						// 1..10, so about half of the draws exceed 5. With PessimismFactor 50 it
						// gives 0..5, which never exceeds 5. The log line draws its own separate
						// number.
						if (this.NoTrumpLeft() && this.HasQOrK(playbleCards) && Random.Range(1, 11) * player.PessimismFactor / 100 > 5)
						{
							this.Log("There is no trumpleft so we throw a card with some value and hope for the best (hoping for the best is 1/2 change)");
							return this.GetQOrK(playbleCards);
						}
					}
					if (this.HasNotTrumpCard(playbleCards))
					{
						this.Log("We don't know what to throw so just throw our lowest not trumpCard");
						return this.GetRandomLowestNotTrumpCard(playbleCards);
					}
					this.Log("We didn't know what to throw so just throw our lowest card");
					return this.GetRandomLowestCard(playbleCards);
				}
				else
				{
					// Second to play, with one card on the table.
					if (tableCards.Count == 1)
					{
						IRegionObject tableCard = tableCards[0];
						if (!this.game.Util.IsDeclarer(p))
						{
							// When the declarer led, a defender first tries a non-trump card the
							// simulation rates as beating the declarer, then any such card
							// including trumps, then a cheap renong card.
							if (this.game.Util.IsDeclarer(tableCard.GetOwner()))
							{
								IRegionObject card = this.GetHighestTrickWinningNotTrumpCardWithFeelingNotDeclarer(tableCards, playbleCards, cardsInHand, this.GetPlayerAIByID(p.Id()));
								if (card != null)
								{
									this.Log("We feel like we have a card that will win this trick so throwing that one");
									return card;
								}
								card = this.GetHighestTrickWinningCardWithFeelingNotDeclarer(tableCards, playbleCards, cardsInHand, this.GetPlayerAIByID(p.Id()));
								if (card != null)
								{
									this.Log("We don't have a trick winning card no trump card but we have a winning trump card");
									return card;
								}
								if (this.CanMakeRenongLowerThan(3, playbleCards, cardsInHand))
								{
									this.Log("We can make renong with a low value card");
									return this.GetLowestRenongCard(playbleCards, cardsInHand);
								}
								this.Log("We didn't know what to throw so just throw our lowest card");
								return this.GetRandomLowestCard(playbleCards);
							}
							else
							{
								// When the mate led, our hand and the mate's known cards are both
								// removed from the unknown set in the sure-winner tests below. The
								// mate's card is then tested as the likely trick winner.
								List<IRegionObject> cards = new List<IRegionObject>(this.GetPlayerAIByID(tableCard.GetOwner().Id()).CertainCards);
								cards.AddRange(cardsInHand);
								if (this.IsTrickWinningCardWithFeelingNotDeclarer(tableCards, cardsInHand, this.GetPlayerAIByID(p.Id()), tableCard))
								{
									// When the mate's card is rated as winning, this adds value to
									// the trick: first a high card that is not a sure winner, then
									// the highest renong card, then the highest non-trump card
									// that is not a sure winner.
									if (this.HasUnsafeHighCard(playbleCards, cards))
									{
										this.Log("We will win this trick for sure and we have an unsafe high card -> we throw that one");
										return this.GetUnsafeHighCard(playbleCards, cards);
									}
									if (this.CanMakeRenong(playbleCards, cardsInHand))
									{
										this.Log("We will win this trick for sure and we can make renong");
										return this.GetHighestRenongCard(playbleCards);
									}
									if (this.HasHighRandomNotWinningCard(playbleCards, cards))
									{
										this.Log("We will win this trick for sure so we throw the hihgest not guaranteed winning card");
										return this.GetRandomHighestNotWinningNotTrumpCard(playbleCards, cards);
									}
								}
								else
								{
									IRegionObject card = this.GetHighestTrickWinningCardWithFeelingNotDeclarer(tableCards, playbleCards, cardsInHand, this.GetPlayerAIByID(p.Id()));
									if (card != null)
									{
										this.Log("We feel like we have a card that will win this trick, so throwing that one");
										return card;
									}
								}
								this.Log("We didn't know what to throw so just throw our lowest card");
								return this.GetRandomLowestCard(playbleCards);
							}
						}
						else
						{
							// A declarer playing second tries the highest-Value card the
							// simulation rates as winning, then a renong card with Value below 3,
							// then the lowest card.
							IRegionObject card = this.GetHighestTrickWinningCardWithFeelingDeclarer(tableCards, playbleCards, cardsInHand, this.GetPlayerAIByID(p.Id()));
							if (card != null)
							{
								this.Log("We feel like we have a card that will win this trick, so throwing that one");
								return card;
							}
							if (this.CanMakeRenongLowerThan(3, playbleCards, cardsInHand))
							{
								this.Log("We can make renong with a low value card");
								return this.GetLowestRenongCard(playbleCards, cardsInHand);
							}
							this.Log("We didn't know what to throw so just throw our lowest card");
							return this.GetRandomLowestCard(playbleCards);
						}
					}
					// Third to play, so no opponent plays after this card and winning needs no
					// guessing about later hands.
					if (tableCards.Count == 2)
					{
						if (this.game.Util.IsDeclarer(p))
						{
							// The declarer prefers the highest-Value winning card that is not a
							// sure winner against the unknown cards. Next it tries the cheapest
							// non-trump winner, then the cheapest winner of any kind.
							IRegionObject card = this.GetHighestUnsafeTrickWinningCard(playbleCards, cardsInHand, tableCards, this.GetPlayerAIByID(p.Id()));
							if (card != null)
							{
								this.Log("We have a trick winning unsafe high card => throwing that one");
								return card;
							}
							card = this.GetLowestTrickWinningNotTrumpCard(playbleCards, cardsInHand, tableCards);
							if (card != null)
							{
								this.Log("We have a trick winning not trump card");
								return card;
							}
							card = this.GetLowestTrickWinningCard(playbleCards, cardsInHand, tableCards);
							if (card != null)
							{
								this.Log("We have a trick winning trump card 2: " + CombinationUtil.CardToString(card));
								return card;
							}
							if (this.CanMakeRenongLowerThan(3, playbleCards, cardsInHand))
							{
								this.Log("We can make a low renong");
								return this.GetLowestRenongCard(playbleCards, cardsInHand);
							}
							this.Log("We don't know what to throw");
							return this.GetRandomLowestCard(playbleCards);
						}
						else
						{
							// A defender checks who currently wins the trick. Against the declarer
							// it tries to overtake with non-trumps first, then with any card, and
							// otherwise lays a renong card.
							IRegionObject trickWinner = this.game.Util.GetTrickWinningCard(tableCards);
							if (this.game.Util.IsDeclarer(trickWinner.GetOwner()))
							{
								IRegionObject card = this.GetHighestTrickWinningNotTrumpCard(playbleCards, cardsInHand, tableCards);
								if (card != null)
								{
									this.Log("We have a card that will win this trick");
									return card;
								}
								card = this.GetHighestTrickWinningCard(playbleCards, cardsInHand, tableCards);
								if (card != null)
								{
									this.Log("We have a card that will win this trick");
									return card;
								}
								card = this.GetLowestRenongCard(playbleCards, cardsInHand);
								if (card != null)
								{
									this.Log("We can make renong");
									return card;
								}
							}
							else
							{
								// When the mate is winning, the defender adds the highest-Value
								// non-trump card that is not a sure winner. Random draws among
								// ties make equal cards interchangeable.
								IRegionObject card = this.GetRandomHighestNotWinningNotTrumpCard(playbleCards, cardsInHand);
								if (card != null)
								{
									return card;
								}
							}
							this.Log("we need to throw our lowest card");
							return this.GetRandomLowestCard(playbleCards);
						}
					}
					else
					{
						// Unity's integer Random.Range excludes its upper bound, so every index of
						// playbleCards can be drawn and none beyond it.
						this.Log("Throwing random card");
						return playbleCards[Random.Range(0, playbleCards.Count)];
					}
				}
			}
			else if (tableCards.Count == 0)
			{
				// Game without trump, leading. The declarer leads its lowest-Value card, while a
				// defender leads a renong card when it has one.
				if (this.game.Util.IsDeclarer(p))
				{
					return this.GetRandomLowestCard(playbleCards);
				}
				if (this.CanMakeRenong(playbleCards, cardsInHand))
				{
					this.Log("We can make renong, throwing the renong card with the lowest value");
					return this.GetLowestRenongCard(playbleCards, cardsInHand);
				}
				this.Log("Can't decide so throwing random lowest card");
				return this.GetRandomLowestCard(playbleCards);
			}
			else
			{
				// Game without trump, following one card. GetHighestCardUnder sorts playbleCards
				// in place, so every later step in this branch sees the sorted order.
				if (tableCards.Count == 1)
				{
					IRegionObject tableCard = tableCards[0];
					IRegionObject highestCard = this.GetHighestCardUnder(tableCard, playbleCards);
					if (highestCard != null)
					{
						return highestCard;
					}
					if (this.CanMakeRenong(playbleCards, cardsInHand))
					{
						return this.GetLowestRenongCard(playbleCards, cardsInHand);
					}
					return this.GetRandomLowestCard(playbleCards);
				}
				else if (tableCards.Count == 2)
				{
					// With two cards down, card2 is the one that loses under IsHigherCard and
					// trickWinner2 is the one Util reports as winning the trick.
					IRegionObject card2 = this.GetLowestCardOf2(tableCards);
					IRegionObject trickWinner2 = this.game.Util.GetTrickWinningCard(tableCards);
					if (this.game.Util.IsDeclarer(p))
					{
						IRegionObject highestCard2 = this.GetHighestCardUnder(trickWinner2, playbleCards);
						if (highestCard2 != null)
						{
							return highestCard2;
						}
						if (this.CanMakeRenong(playbleCards, cardsInHand))
						{
							return this.GetLowestRenongCard(playbleCards, cardsInHand);
						}
						return this.GetRandomLowestCard(playbleCards);
					}
					else
					{
						// When the declarer played the losing card of the two, the defender plays
						// the card GetHighestCard ranks top.
						if (this.game.Util.IsDeclarer(card2.GetOwner()))
						{
							return this.GetHighestCard(playbleCards);
						}
						IRegionObject highestCard2 = this.GetHighestCardUnder(trickWinner2, playbleCards);
						if (highestCard2 != null)
						{
							return highestCard2;
						}
						return this.GetHighestCard(playbleCards);
					}
				}
				else
				{
					this.Log("Throwing random card");
					return playbleCards[Random.Range(0, playbleCards.Count)];
				}
			}
		}

		/// <summary>
		/// Sorts the caller's list in place with SortDescending. It then returns the first card for
		/// which IsHigherCard(highestCard, card) is negative. That is the same test
		/// IsTrickWinningCard uses to find a card beaten by another, read here with the card under
		/// test second. Returns null if no card passes.
		/// </summary>
		private IRegionObject GetHighestCardUnder(IRegionObject highestCard, List<IRegionObject> playableCards)
		{
			this.game.Util.SortDescending(playableCards);
			using (List<IRegionObject>.Enumerator enumerator = playableCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (this.game.Util.IsHigherCard(highestCard, card) < 0)
					{
						return card;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first table card when IsHigherCard(first, second) is negative, and the
		/// second card otherwise. Ties therefore give the second card.
		/// </summary>
		private IRegionObject GetLowestCardOf2(List<IRegionObject> tableCards)
		{
			if (this.game.Util.IsHigherCard(tableCards[0], tableCards[1]) < 0)
			{
				return tableCards[0];
			}
			return tableCards[1];
		}

		private bool HasHighRandomNotWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			return this.GetRandomHighestNotWinningNotTrumpCard(playableCards, unplayableCards) != null;
		}

		/// <summary>
		/// Returns the first card that no other playable card beats under IsHigherCard. It returns
		/// null only for an empty list.
		/// </summary>
		private IRegionObject GetHighestCard(List<IRegionObject> playableCards)
		{
			foreach (IRegionObject card in playableCards)
			{
				bool highest = true;
				foreach (IRegionObject checkCard in playableCards)
				{
					if (checkCard != card && this.game.Util.IsHigherCard(card, checkCard) < 0)
					{
						highest = false;
					}
				}
				if (highest)
				{
					return card;
				}
			}
			return null;
		}

		/// <summary>
		/// Sure-winner tests here treat the playable cards and the given cards as accounted for.
		/// The search keeps non-trump cards that are not sure winners and returns one of those with
		/// the highest Value, chosen at random among ties, or null if there are none.
		/// </summary>
		private IRegionObject GetRandomHighestNotWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> _unplayableCards)
		{
			// Works on a new list, so the caller's lists are never extended.
			List<IRegionObject> unplayableCards = new List<IRegionObject>(playableCards);
			if (_unplayableCards.Count > 0)
			{
				unplayableCards.AddRange(_unplayableCards);
			}
			// Starts at -1 so that a card with Value 0 still qualifies.
			int value = -1;
			List<IRegionObject> notTrumpCards = new List<IRegionObject>();
			foreach (IRegionObject card in playableCards)
			{
				if (!this.IsTrickWinningCard(card, unplayableCards, null) && !this.game.Util.IsTrumpCard(card))
				{
					notTrumpCards.Add(card);
				}
			}
			List<IRegionObject> bestCards = new List<IRegionObject>();
			foreach (IRegionObject card2 in notTrumpCards)
			{
				if (((ClassicCard)card2.GetData()).Value > value)
				{
					bestCards.Clear();
					value = ((ClassicCard)card2.GetData()).Value;
				}
				if (((ClassicCard)card2.GetData()).Value == value)
				{
					bestCards.Add(card2);
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		private bool HasUnsafeHighCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			return this.GetUnsafeHighCard(playableCards, unplayableCards) != null;
		}

		private bool HasUnsafeTrickWinningCardDeclarer(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards, SkatPlayerAIData player)
		{
			return this.GetHighestUnsafeTrickWinningCard(playableCards, unplayableCards, tableCards, player) != null;
		}

		/// <summary>
		/// Cards that are not sure winners are tested again with the declarer's simulation. The
		/// highest-Value card the simulation rates as winning is returned, with ties broken at
		/// random.
		/// </summary>
		private IRegionObject GetHighestUnsafeTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards, SkatPlayerAIData player)
		{
			List<IRegionObject> unsafeCards = this.GetUnsafeCards(playableCards, unplayableCards);
			List<IRegionObject> unsafeWinningCards = new List<IRegionObject>();
			List<IRegionObject> bestCards = new List<IRegionObject>();
			// GetUnsafeCards reports "no unsafe cards" as null rather than an empty list, so the
			// null check must come before the loop.
			if (unsafeCards == null)
			{
				return null;
			}
			foreach (IRegionObject card in unsafeCards)
			{
				if (this.IsTrickWinningCardWithFeelingDeclarer(tableCards, unplayableCards, player, card))
				{
					unsafeWinningCards.Add(card);
				}
			}
			// Starting at 0 means a card of Value 0 is still kept while no positive-Value card has
			// been seen. For example, Values {0, 4, 4} give one of the two 4s.
			int value = 0;
			foreach (IRegionObject card2 in unsafeWinningCards)
			{
				if (((ClassicCard)card2.GetData()).Value > value)
				{
					bestCards.Clear();
					value = ((ClassicCard)card2.GetData()).Value;
				}
				if (((ClassicCard)card2.GetData()).Value == value)
				{
					bestCards.Add(card2);
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		/// <summary>
		/// Like GetRandomHighestNotWinningNotTrumpCard, but trump cards stay eligible. The
		/// highest-Value card that is not a sure winner is returned, with ties broken at random.
		/// </summary>
		private IRegionObject GetUnsafeHighCard(List<IRegionObject> playableCards, List<IRegionObject> _unplayableCards)
		{
			List<IRegionObject> unsafeCards = new List<IRegionObject>();
			List<IRegionObject> unplayableCards = new List<IRegionObject>(playableCards);
			List<IRegionObject> bestCards = new List<IRegionObject>();
			if (_unplayableCards.Count > 0)
			{
				unplayableCards.AddRange(_unplayableCards);
			}
			foreach (IRegionObject card in playableCards)
			{
				if (!this.IsTrickWinningCard(card, unplayableCards, null))
				{
					unsafeCards.Add(card);
				}
			}
			int value = 0;
			using (List<IRegionObject>.Enumerator enumerator = unsafeCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject getCard = enumerator.Current;
					if (((ClassicCard)getCard.GetData()).Value > value)
					{
						value = ((ClassicCard)getCard.GetData()).Value;
						bestCards.Clear();
					}
					if (((ClassicCard)getCard.GetData()).Value == value)
					{
						bestCards.Add(getCard);
					}
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		/// <summary>
		/// Lists the playable cards that IsTrickWinningCard does not rate as sure winners. The
		/// playable cards and the given cards both count as already placed. The result is null
		/// instead of an empty list.
		/// </summary>
		private List<IRegionObject> GetUnsafeCards(List<IRegionObject> playableCards, List<IRegionObject> _unplayableCards)
		{
			List<IRegionObject> unsafeCards = new List<IRegionObject>();
			List<IRegionObject> unplayableCards = new List<IRegionObject>(playableCards);
			if (_unplayableCards.Count > 0)
			{
				unplayableCards.AddRange(_unplayableCards);
			}
			foreach (IRegionObject card in playableCards)
			{
				if (!this.IsTrickWinningCard(card, unplayableCards, null))
				{
					unsafeCards.Add(card);
				}
			}
			if (unsafeCards.Count == 0)
			{
				return null;
			}
			return unsafeCards;
		}

		/// <summary>
		/// Rebuilds the two opponents' possible hands from everything unplayed that is not in our
		/// own hand. Across the simulations it collects each playable card whose suit one opponent
		/// lacks entirely, then returns a random card of the lowest Value among those collected.
		/// </summary>
		private IRegionObject GetLowestCardThatLetsTheOthersThrowTrumpDeclarer(List<IRegionObject> playableCards, List<IRegionObject> ownCards, SkatPlayerAIData player)
		{
			List<IRegionObject> allCards = this.GetUnplayedCards();
			allCards.RemoveAll((IRegionObject value) => ownCards.Contains(value));
			List<IRegionObject> player1Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> player2Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> sharedCards = new List<IRegionObject>();
			bool first = true;
			// The first other entry in _players becomes player 1 and any later one player 2. Each
			// list loses the cards its owner surely lacks.
			foreach (SkatPlayerAIData searchPlayer in this._players)
			{
				if (searchPlayer.ID != player.ID)
				{
					if (first)
					{
						first = false;
						foreach (IRegionObject card in searchPlayer.CertainNotCards)
						{
							player1Cards.Remove(card);
						}
					}
					else
					{
						foreach (IRegionObject card2 in searchPlayer.CertainNotCards)
						{
							player2Cards.Remove(card2);
						}
					}
				}
			}
			// Cards still possible for both opponents become shared. They are removed from both
			// lists and dealt back out in each simulation.
			foreach (IRegionObject card3 in allCards)
			{
				if (player1Cards.Contains(card3) && player2Cards.Contains(card3))
				{
					sharedCards.Add(card3);
				}
			}
			foreach (IRegionObject card4 in sharedCards)
			{
				player1Cards.Remove(card4);
				player2Cards.Remove(card4);
			}
			// This count has no added random term, so it is 0 when the draw of 1..4 times
			// PessimismFactor is below 10. In that case no simulation runs and the method returns
			// null. PessimismFactor 50 gives 5..20 runs.
			int simulations = Random.Range(1, 5) * player.PessimismFactor / 10;
			List<IRegionObject> unsafeCards = new List<IRegionObject>();
			for (int i = 0; i < simulations; i++)
			{
				// Player 1 is topped up to our hand size from the front of sharedCards, and player
				// 2 from the cards after those. sharedCards is not reordered, so every pass deals
				// the same split.
				int count = ownCards.Count - player1Cards.Count;
				for (int j = 0; j < count && j < sharedCards.Count; j++)
				{
					player1Cards.Add(sharedCards.ElementAt(j));
				}
				int count2 = ownCards.Count - player2Cards.Count;
				for (int k = 0; k < count2 && k + count < sharedCards.Count; k++)
				{
					player2Cards.Add(sharedCards.ElementAt(k + count));
				}
				// A playable card is collected when either simulated opponent has no card of its
				// suit under Util.IsSameSuit.
				using (List<IRegionObject>.Enumerator enumerator5 = playableCards.GetEnumerator())
				{
					while (enumerator5.MoveNext())
					{
						IRegionObject card5 = enumerator5.Current;
						List<IRegionObject> player1Cards2 = new List<IRegionObject>();
						foreach (IRegionObject card6 in player1Cards)
						{
							if (this.game.Util.IsSameSuit(card5, card6))
							{
								player1Cards2.Add(card6);
							}
						}
						List<IRegionObject> player2Cards2 = new List<IRegionObject>();
						foreach (IRegionObject card7 in player2Cards)
						{
							if (this.game.Util.IsSameSuit(card5, card7))
							{
								player2Cards2.Add(card7);
							}
						}
						if (player1Cards2.Count == 0 || player2Cards2.Count == 0)
						{
							unsafeCards.Add(card5);
						}
					}
				}
				// Takes the shared cards back out so the next pass starts from the base lists.
				player1Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
				player2Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
			}
			if (unsafeCards.Count == 0)
			{
				return null;
			}
			// Starts at 12, so any card Value below 12 replaces it.
			int minValue = 12;
			List<IRegionObject> bestCards = new List<IRegionObject>();
			foreach (IRegionObject card8 in unsafeCards)
			{
				if (((ClassicCard)card8.GetData()).Value < minValue)
				{
					minValue = ((ClassicCard)card8.GetData()).Value;
					bestCards.Clear();
				}
				if (((ClassicCard)card8.GetData()).Value == minValue)
				{
					bestCards.Add(card8);
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		/// <summary>
		/// Defender's test for drawing trump. Our trumps are played from the top while the mate
		/// (player 1) and the declarer (player 2) follow. It returns false as soon as a simulated
		/// deal leaves the declarer able to win a trump round or holding trumps after ours are
		/// gone.
		/// </summary>
		private bool CanClearTrumpWithFeeling(List<IRegionObject> playableCards, SkatPlayerAIData player)
		{
			// The unknown trumps are those left unplayed minus our own.
			List<IRegionObject> ownCards = this.GetTrumpCards(playableCards);
			List<IRegionObject> allCards = this.TrumpCardsLeft();
			allCards.RemoveAll((IRegionObject value) => ownCards.Contains(value));
			List<IRegionObject> player1Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> player2Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> sharedCards = new List<IRegionObject>();
			foreach (SkatPlayerAIData searchPlayer in this._players)
			{
				if (searchPlayer.ID != player.ID)
				{
					// The mate's impossible cards shape player 1's list. Every other opponent's
					// impossible cards shape player 2's list.
					if (searchPlayer.ID == this.GetMate(player).ID)
					{
						foreach (IRegionObject card in searchPlayer.CertainNotCards)
						{
							player1Cards.Remove(card);
						}
					}
					else
					{
						foreach (IRegionObject card2 in searchPlayer.CertainNotCards)
						{
							player2Cards.Remove(card2);
						}
					}
				}
			}
			foreach (IRegionObject card3 in allCards)
			{
				if (player1Cards.Contains(card3) && player2Cards.Contains(card3))
				{
					sharedCards.Add(card3);
				}
			}
			foreach (IRegionObject card4 in sharedCards)
			{
				player1Cards.Remove(card4);
				player2Cards.Remove(card4);
			}
			// PessimismFactor 50 with draws of 2 and 3 gives 2*50/10+3 = 13 simulated deals. The
			// added term of 1..4 means at least one deal always runs.
			int simulations = Random.Range(1, 5) * player.PessimismFactor / 10 + Random.Range(1, 5);
			for (int i = 0; i < simulations; i++)
			{
				// Draws a split point from 0 to sharedCards.Count. Shared cards before that index
				// go to player 1 and the rest to player 2.
				int sharedAmount = Random.Range(0, sharedCards.Count() + 1);
				for (int j = 0; j < sharedCards.Count(); j++)
				{
					if (j < sharedAmount)
					{
						player1Cards.Add(sharedCards.ElementAt(j));
					}
					else
					{
						player2Cards.Add(sharedCards.ElementAt(j));
					}
				}
				// Player 1 stays in SortDescending order, while player 2 is reversed. The loop
				// reads both ends of each list: player 2's last card and player 1's first card are
				// the ones compared against ours.
				this.game.Util.SortDescending(ownCards);
				this.game.Util.SortDescending(player1Cards);
				this.game.Util.SortDescending(player2Cards);
				player2Cards.Reverse();
				foreach (IRegionObject card5 in ownCards)
				{
					IRegionObject lastPlayer2Card = player2Cards.LastOrDefault<IRegionObject>();
					IRegionObject firstPlayer2Card = player2Cards.FirstOrDefault<IRegionObject>();
					IRegionObject firstPlayer1Card = player1Cards.FirstOrDefault<IRegionObject>();
					IRegionObject lastPlayer1Card = player1Cards.LastOrDefault<IRegionObject>();
					// Fails when player 2's card at the end of its list beats our trump and also
					// beats player 1's first card, meaning the mate could not take the round
					// either.
					if (lastPlayer2Card != null && this.game.Util.IsHigherCard(card5, lastPlayer2Card) < 0 && this.game.Util.IsHigherCard(firstPlayer1Card, lastPlayer2Card) < 0)
					{
						return false;
					}
					// Each round then removes player 2's first card and player 1's last card, as
					// if each had played one trump.
					player2Cards.Remove(firstPlayer2Card);
					player1Cards.Remove(lastPlayer1Card);
				}
				// After all our trumps have been played, any card left in player 2's list counts
				// as a trump we could not clear.
				if (player2Cards.Count > 0)
				{
					return false;
				}
				player2Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
				player1Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
			}
			return true;
		}

		/// <summary>
		/// Declarer's version of the clearing test. Both other players are treated as opponents,
		/// and both lists are reversed after sorting.
		/// </summary>
		private bool CanClearTrumpWithFeelingDeclarer(List<IRegionObject> playableCards, SkatPlayerAIData player)
		{
			List<IRegionObject> ownCards = this.GetTrumpCards(playableCards);
			List<IRegionObject> allCards = this.TrumpCardsLeft();
			allCards.RemoveAll((IRegionObject value) => ownCards.Contains(value));
			bool first = true;
			List<IRegionObject> player1Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> player2Cards = new List<IRegionObject>(allCards);
			List<IRegionObject> sharedCards = new List<IRegionObject>();
			foreach (SkatPlayerAIData searchPlayer in this._players)
			{
				if (searchPlayer.ID != player.ID)
				{
					if (first)
					{
						first = false;
						foreach (IRegionObject card in searchPlayer.CertainNotCards)
						{
							player1Cards.Remove(card);
						}
					}
					else
					{
						foreach (IRegionObject card2 in searchPlayer.CertainNotCards)
						{
							player2Cards.Remove(card2);
						}
					}
				}
			}
			foreach (IRegionObject card3 in allCards)
			{
				if (player1Cards.Contains(card3) && player2Cards.Contains(card3))
				{
					sharedCards.Add(card3);
				}
			}
			foreach (IRegionObject card4 in sharedCards)
			{
				player1Cards.Remove(card4);
				player2Cards.Remove(card4);
			}
			int simulations = Random.Range(1, 5) * player.PessimismFactor / 10 + Random.Range(1, 5);
			for (int i = 0; i < simulations; i++)
			{
				int sharedAmount = Random.Range(0, sharedCards.Count() + 1);
				for (int j = 0; j < sharedCards.Count(); j++)
				{
					if (j < sharedAmount)
					{
						player1Cards.Add(sharedCards.ElementAt(j));
					}
					else
					{
						player2Cards.Add(sharedCards.ElementAt(j));
					}
				}
				this.game.Util.SortDescending(ownCards);
				this.game.Util.SortDescending(player1Cards);
				player1Cards.Reverse();
				this.game.Util.SortDescending(player2Cards);
				player2Cards.Reverse();
				// For each of our trumps, the test fails if the last card of either opponent's
				// list beats it. Otherwise the first card of each list is removed as that
				// opponent's answer. The deal passes when every one of our trumps survives.
				foreach (IRegionObject card5 in ownCards)
				{
					IRegionObject bestPlayer1Card = player1Cards.FirstOrDefault<IRegionObject>();
					IRegionObject worstPlayer1Card = player1Cards.LastOrDefault<IRegionObject>();
					if (worstPlayer1Card != null && this.game.Util.IsHigherCard(card5, worstPlayer1Card) < 0)
					{
						return false;
					}
					player1Cards.Remove(bestPlayer1Card);
					IRegionObject bestPlayer2Card = player2Cards.FirstOrDefault<IRegionObject>();
					IRegionObject worstPlayer2Card = player2Cards.LastOrDefault<IRegionObject>();
					if (bestPlayer2Card != null && this.game.Util.IsHigherCard(card5, worstPlayer2Card) < 0)
					{
						return false;
					}
					player2Cards.Remove(bestPlayer2Card);
				}
				player1Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
				player2Cards.RemoveAll((IRegionObject value) => sharedCards.Contains(value));
			}
			return true;
		}

		/// <summary>
		/// The next four methods each return the playable card with the highest Value that the
		/// given simulation rates as winning. The first such card wins ties, and -1 lets a card of
		/// Value 0 qualify. The NotTrump variants skip trump cards.
		/// </summary>
		private IRegionObject GetHighestTrickWinningNotTrumpCardWithFeelingDeclarer(List<IRegionObject> tableCards, List<IRegionObject> playableCards, List<IRegionObject> ownCards, SkatPlayerAIData player)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCardWithFeelingDeclarer(tableCards, ownCards, player, card) && card.GetData().Value > maxValue && !this.game.Util.IsTrumpCard(card))
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetHighestTrickWinningCardWithFeelingDeclarer(List<IRegionObject> tableCards, List<IRegionObject> playableCards, List<IRegionObject> ownCards, SkatPlayerAIData player)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCardWithFeelingDeclarer(tableCards, ownCards, player, card) && card.GetData().Value > maxValue)
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetHighestTrickWinningNotTrumpCardWithFeelingNotDeclarer(List<IRegionObject> tableCards, List<IRegionObject> playableCards, List<IRegionObject> ownCards, SkatPlayerAIData player)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCardWithFeelingNotDeclarer(tableCards, ownCards, player, card) && card.GetData().Value > maxValue && !this.game.Util.IsTrumpCard(card))
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetHighestTrickWinningCardWithFeelingNotDeclarer(List<IRegionObject> tableCards, List<IRegionObject> playableCards, List<IRegionObject> ownCards, SkatPlayerAIData player)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCardWithFeelingNotDeclarer(tableCards, ownCards, player, card) && card.GetData().Value > maxValue)
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		/// <summary>
		/// Defender's estimate of whether a card wins. Only the declarer is simulated as able to
		/// beat it, with the declarer's hand dealt from cards not known to be held by anyone.
		/// </summary>
		private bool IsTrickWinningCardWithFeelingNotDeclarer(List<IRegionObject> tableCards, List<IRegionObject> ownCards, SkatPlayerAIData player, IRegionObject card)
		{
			// The unknown set is all unplayed cards minus the declarer's known cards, the mate's
			// known cards and our own hand.
			List<IRegionObject> declarerCards = new List<IRegionObject>(this.GetDeclarer().CertainCards);
			List<IRegionObject> mateCards = new List<IRegionObject>(this.GetMate(player).CertainCards);
			List<IRegionObject> otherCards = new List<IRegionObject>(this.GetUnplayedCards());
			otherCards.RemoveAll((IRegionObject value) => declarerCards.Contains(value));
			otherCards.RemoveAll((IRegionObject value) => mateCards.Contains(value));
			otherCards.RemoveAll((IRegionObject value) => ownCards.Contains(value));
			IRegionObject highestCard = this.game.Util.GetTrickWinningCard(tableCards);
			// With cards on the table, a trick the declarer is winning is decided directly by
			// IsHigherCard. A trick held by the mate requires the card to match the current
			// winner's suit.
			if (tableCards.Count >= 1)
			{
				if (this.game.Util.IsDeclarer(highestCard.GetOwner()))
				{
					return this.game.Util.IsHigherCard(highestCard, card) < 0;
				}
				if (!this.game.Util.IsSameSuit(highestCard, card))
				{
					return false;
				}
			}
			// PessimismFactor 30 with draws of 1 and 2 gives 1*30/10+2 = 5 simulations.
			int simulations = Random.Range(1, 5) * player.PessimismFactor / 10 + Random.Range(1, 5);
			int yeySimulations = 0;
			for (int i = 0; i < simulations; i++)
			{
				// This takes a copy of the declarer's CertainCards list, so dealt cards and the
				// filters below never change the known list.
				declarerCards = new List<IRegionObject>(this.GetDeclarer().CertainCards);
				// The declarer's known cards are topped up with shuffled unknown cards until the
				// hand is as large as our own. For example, 3 known cards against our 8 adds 5
				// unknown cards.
				int count = ownCards.Count - declarerCards.Count;
				otherCards.Shuffle<IRegionObject>();
				for (int j = 0; j < count && j < otherCards.Count; j++)
				{
					declarerCards.Add(otherCards.ElementAt(j));
				}
				bool sameColor = false;
				using (List<IRegionObject>.Enumerator enumerator = declarerCards.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IRegionObject declarerCard = enumerator.Current;
						if (this.game.Util.IsSameSuit(declarerCard, card))
						{
							sameColor = true;
						}
					}
				}
				// A declarer who holds the card's suit must follow it, so only those cards can
				// beat it. Otherwise only trumps can.
				if (sameColor)
				{
					declarerCards.RemoveAll((IRegionObject value) => !this.game.Util.IsSameSuit(card, value));
				}
				else
				{
					declarerCards.RemoveAll((IRegionObject value) => !this.game.Util.IsTrumpCard(value));
				}
				using (List<IRegionObject>.Enumerator enumerator2 = declarerCards.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						IRegionObject value2 = enumerator2.Current;
						if (this.game.Util.IsHigherCard(card, value2) < 0)
						{
							yeySimulations++;
							break;
						}
					}
				}
				declarerCards.RemoveAll((IRegionObject value) => otherCards.Contains(value));
			}
			// The card counts as winning when fewer simulations than simulations*(1 -
			// PessimismFactor/100) found a beating card. With 10 simulations and PessimismFactor
			// 30, it passes when 6 or fewer of the 10 simulations beat it, since 7 or more fail.
			return yeySimulations * 1d < simulations * (1d - player.PessimismFactor / 100d);
		}

		/// <summary>
		/// Declarer's estimate of whether a card wins, with both defenders simulated. Player 1 is
		/// the opponent whose card currently wins the trick, and player 2 holds the remaining
		/// opponents' known cards. When the table is empty, highestCard becomes the card itself.
		/// </summary>
		private bool IsTrickWinningCardWithFeelingDeclarer(List<IRegionObject> tableCards, List<IRegionObject> ownCards, SkatPlayerAIData player, IRegionObject card)
		{
			List<IRegionObject> player1Cards = new List<IRegionObject>();
			List<IRegionObject> player1OriginalCards = new List<IRegionObject>();
			List<IRegionObject> player2Cards = new List<IRegionObject>();
			List<IRegionObject> player2OriginalCards = new List<IRegionObject>();
			List<IRegionObject> unplayedCards = new List<IRegionObject>(this.GetUnplayedCards());
			bool first = true;
			IRegionObject highestCard = this.game.Util.GetTrickWinningCard(tableCards);
			if (highestCard == null)
			{
				highestCard = card;
			}
			foreach (SkatPlayerAIData searchPlayer in this._players)
			{
				if (searchPlayer.ID != player.ID)
				{
					if ((highestCard == null && first) || (highestCard != null && highestCard.GetOwner() == this.game.CGManager.GetPlayerById(searchPlayer.ID)))
					{
						first = false;
						foreach (IRegionObject card2 in searchPlayer.CertainCards)
						{
							player1OriginalCards.Add(card2);
						}
					}
					else
					{
						foreach (IRegionObject card4 in searchPlayer.CertainCards)
						{
							player2OriginalCards.Add(card4);
						}
					}
				}
			}
			// The unknown pool excludes both opponents' known cards and our own hand.
			unplayedCards.RemoveAll((IRegionObject value) => player1OriginalCards.Contains(value));
			unplayedCards.RemoveAll((IRegionObject value) => player2OriginalCards.Contains(value));
			unplayedCards.RemoveAll((IRegionObject value) => ownCards.Contains(value));
			// A card the current trick winner already beats cannot win, so no simulation is
			// needed.
			if (tableCards.Count >= 1 && this.game.Util.IsHigherCard(highestCard, card) > 0)
			{
				return false;
			}
			// Uses the same simulation count and pass threshold as the defender's version.
			int simulations = Random.Range(1, 5) * player.PessimismFactor / 10 + Random.Range(1, 5);
			int yeySimulations = 0;
			for (int i = 0; i < simulations; i++)
			{
				bool correct = false;
				player1Cards = new List<IRegionObject>(player1OriginalCards);
				player2Cards = new List<IRegionObject>(player2OriginalCards);
				unplayedCards.Shuffle<IRegionObject>();
				// Shuffled unknown cards fill player 1 up to our hand size, and everything left
				// goes to player 2.
				for (int j = 0; j < unplayedCards.Count; j++)
				{
					if (player1Cards.Count < ownCards.Count)
					{
						player1Cards.Add(unplayedCards.ElementAt(j));
					}
					else
					{
						player2Cards.Add(unplayedCards.ElementAt(j));
					}
				}
				bool sameColor = false;
				using (List<IRegionObject>.Enumerator enumerator4 = player1Cards.GetEnumerator())
				{
					while (enumerator4.MoveNext())
					{
						IRegionObject value2 = enumerator4.Current;
						if (this.game.Util.IsSameSuit(value2, card))
						{
							sameColor = true;
						}
					}
				}
				// When a simulated hand holds the card's suit, only cards of the current winner's
				// suit are kept. Without it, only trumps are kept as possible beaters.
				if (sameColor)
				{
					player1Cards.RemoveAll((IRegionObject value) => !this.game.Util.IsSameSuit(highestCard, value));
				}
				else
				{
					player1Cards.RemoveAll((IRegionObject value) => !this.game.Util.IsTrumpCard(value));
				}
				sameColor = false;
				using (List<IRegionObject>.Enumerator enumerator5 = player2Cards.GetEnumerator())
				{
					while (enumerator5.MoveNext())
					{
						IRegionObject value3 = enumerator5.Current;
						if (this.game.Util.IsSameSuit(value3, card))
						{
							sameColor = true;
						}
					}
				}
				if (sameColor)
				{
					player2Cards.RemoveAll((IRegionObject value) => !this.game.Util.IsSameSuit(highestCard, value));
				}
				else
				{
					player2Cards.RemoveAll((IRegionObject value) => !this.game.Util.IsTrumpCard(value));
				}
				// Player 1 is checked only when we lead. Otherwise player 1 already owns the card
				// on the table, and only player 2 still has to play.
				if (tableCards.Count == 0)
				{
					using (List<IRegionObject>.Enumerator enumerator6 = player1Cards.GetEnumerator())
					{
						while (enumerator6.MoveNext())
						{
							IRegionObject value4 = enumerator6.Current;
							if (this.game.Util.IsHigherCard(card, value4) < 0)
							{
								correct = true;
								break;
							}
						}
					}
				}
				if (!correct)
				{
					using (List<IRegionObject>.Enumerator enumerator7 = player2Cards.GetEnumerator())
					{
						while (enumerator7.MoveNext())
						{
							IRegionObject value5 = enumerator7.Current;
							if (this.game.Util.IsHigherCard(card, value5) < 0)
							{
								correct = true;
								break;
							}
						}
					}
				}
				if (correct)
				{
					yeySimulations++;
				}
			}
			return yeySimulations * 1d < simulations * (1d - player.PessimismFactor / 100d);
		}

		/// <summary>
		/// Returns a random card among those with the lowest Value, starting above any Value below
		/// 12. The list must not be empty: Random.Range(0, 0) gives 0, and indexing an empty list
		/// throws.
		/// </summary>
		private IRegionObject GetRandomLowestCard(List<IRegionObject> playableCards)
		{
			List<IRegionObject> bestCards = new List<IRegionObject>();
			int minValue = 12;
			using (List<IRegionObject>.Enumerator enumerator = playableCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Value < minValue)
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Clear();
					}
					if (((ClassicCard)card.GetData()).Value == minValue)
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Add(card);
					}
				}
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		private bool HasNotTrumpCard(List<IRegionObject> playableCards)
		{
			return this.GetRandomLowestNotTrumpCard(playableCards) != null;
		}

		/// <summary>
		/// Like GetRandomLowestCard but restricted to non-trump cards, and it returns null when
		/// there are none.
		/// </summary>
		private IRegionObject GetRandomLowestNotTrumpCard(List<IRegionObject> playableCards)
		{
			List<IRegionObject> bestCards = new List<IRegionObject>();
			int minValue = 12;
			using (List<IRegionObject>.Enumerator enumerator = playableCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Value < minValue && !this.game.Util.IsTrumpCard(card))
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Clear();
					}
					if (((ClassicCard)card.GetData()).Value == minValue && !this.game.Util.IsTrumpCard(card))
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Add(card);
					}
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		/// <summary>
		/// minValue starts at 0, so only trump cards with Value 0 or less are gathered. For
		/// example, trumps of Value 0, 0 and 2 give one of the two 0s. The result is null if no
		/// trump has such a Value.
		/// </summary>
		private IRegionObject GetRandomLowestTrumpCard(List<IRegionObject> playableCards)
		{
			List<IRegionObject> bestCards = new List<IRegionObject>();
			int minValue = 0;
			using (List<IRegionObject>.Enumerator enumerator = playableCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Value < minValue && this.game.Util.IsTrumpCard(card))
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Clear();
					}
					if (((ClassicCard)card.GetData()).Value == minValue && this.game.Util.IsTrumpCard(card))
					{
						minValue = ((ClassicCard)card.GetData()).Value;
						bestCards.Add(card);
					}
				}
			}
			if (bestCards.Count == 0)
			{
				return null;
			}
			return bestCards[Random.Range(0, bestCards.Count)];
		}

		private bool HasQOrK(List<IRegionObject> playableCards)
		{
			return this.GetQOrK(playableCards) != null;
		}

		/// <summary>
		/// Returns the first card with Rank 12 or 13 in list order, or null if there is none.
		/// </summary>
		private IRegionObject GetQOrK(List<IRegionObject> playbleCards)
		{
			using (List<IRegionObject>.Enumerator enumerator = playbleCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 12 || ((ClassicCard)card.GetData()).Rank == 13)
					{
						return card;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Calls GetLowestRenongCard twice. The Value limit is strict, so with maxValue 3 a Value-3
		/// renong card fails the test.
		/// </summary>
		private bool CanMakeRenongLowerThan(int maxValue, List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			return this.GetLowestRenongCard(playableCards, unplayableCards) != null && ((ClassicCard)this.GetLowestRenongCard(playableCards, unplayableCards).GetData()).Value < maxValue;
		}

		/// <summary>
		/// Works on a copy of otherCards with the playable cards appended, so the caller's list is
		/// never changed. Each playable card is taken out once for its test and put back
		/// afterwards. The lowest Value is kept, and the first card wins ties.
		/// </summary>
		private IRegionObject GetLowestRenongCard(List<IRegionObject> playableCards, List<IRegionObject> otherCards)
		{
			int minValue = 12;
			IRegionObject bestCards = null;
			otherCards = new List<IRegionObject>(otherCards);
			otherCards.AddRange(playableCards);
			foreach (IRegionObject card in playableCards)
			{
				otherCards.Remove(card);
				if (this.IsRenongCard(card, otherCards) && ((ClassicCard)card.GetData()).Value < minValue)
				{
					minValue = ((ClassicCard)card.GetData()).Value;
					bestCards = card;
				}
				otherCards.Add(card);
			}
			return bestCards;
		}

		private bool CanMakeRenong(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards)
		{
			return this.GetLowestRenongCard(playableCards, unplayableCards) != null;
		}

		/// <summary>
		/// Here each card is tested only against the other playable cards. The highest Value wins,
		/// and -1 lets Value 0 qualify.
		/// </summary>
		private IRegionObject GetHighestRenongCard(List<IRegionObject> playableCards)
		{
			int value = -1;
			IRegionObject getCard = null;
			foreach (IRegionObject card in playableCards)
			{
				List<IRegionObject> otherCards = new List<IRegionObject>(playableCards);
				otherCards.Remove(card);
				if (this.IsRenongCard(card, otherCards) && ((ClassicCard)card.GetData()).Value > value)
				{
					value = ((ClassicCard)card.GetData()).Value;
					getCard = card;
				}
			}
			return getCard;
		}

		/// <summary>
		/// A renong card is a non-trump card that IsRenongCard compares against otherCards. It
		/// passes only when no card in otherCards shares its suit under Util.IsSameSuit, and only
		/// when it is not a sure trick winner.
		/// </summary>
		private bool IsRenongCard(IRegionObject card, List<IRegionObject> otherCards)
		{
			if (this.game.Util.IsTrumpCard(card))
			{
				return false;
			}
			using (List<IRegionObject>.Enumerator enumerator = otherCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject otherCard = enumerator.Current;
					if (this.game.Util.IsSameSuit(otherCard, card))
					{
						return false;
					}
				}
			}
			return !this.IsTrickWinningCard(card, otherCards, null);
		}

		/// <summary>
		/// Looks for the mate's known cards that would surely win the trick. It then returns our
		/// highest-Value playable card sharing a suit with one of them, or null.
		/// </summary>
		private IRegionObject GetHighestSetupCard(List<IRegionObject> playableCards, SkatPlayerAIData player, List<IRegionObject> tableCards)
		{
			SkatPlayerAIData mate = this.GetMate(player);
			List<IRegionObject> setupCards = new List<IRegionObject>();
			// Our playable cards and the mate's known cards are counted as placed, so only the
			// remaining unknown cards can stop the mate's card from winning.
			List<IRegionObject> unplayableCards = new List<IRegionObject>(playableCards);
			if (mate.CertainCards.Count > 0)
			{
				unplayableCards.AddRange(mate.CertainCards);
			}
			foreach (IRegionObject card in mate.CertainCards)
			{
				if (this.IsTrickWinningCard(card, unplayableCards, tableCards))
				{
					setupCards.Add(card);
				}
			}
			int maxValue = -1;
			IRegionObject bestCard = null;
			using (List<IRegionObject>.Enumerator enumerator2 = playableCards.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					IRegionObject card2 = enumerator2.Current;
					if (((ClassicCard)card2.GetData()).Value > maxValue && setupCards.Find((IRegionObject value) => this.game.Util.IsSameSuit(value, card2)) != null)
					{
						maxValue = ((ClassicCard)card2.GetData()).Value;
						bestCard = card2;
					}
				}
			}
			return bestCard;
		}

		/// <summary>
		/// Returns the first entry in _players that is neither the given player nor the declarer.
		/// It is null when no such entry exists.
		/// </summary>
		private SkatPlayerAIData GetMate(SkatPlayerAIData player)
		{
			using (List<SkatPlayerAIData>.Enumerator enumerator = this._players.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SkatPlayerAIData data = enumerator.Current;
					if (data.ID != player.ID && !this.IsDeclarer(data))
					{
						return data;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first entry the game reports as declarer, or null, for example before a
		/// declarer is set.
		/// </summary>
		private SkatPlayerAIData GetDeclarer()
		{
			using (List<SkatPlayerAIData>.Enumerator enumerator = this._players.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SkatPlayerAIData data = enumerator.Current;
					if (this.IsDeclarer(data))
					{
						return data;
					}
				}
			}
			return null;
		}

		private bool HasTrumpCards(List<IRegionObject> playableCards)
		{
			return this.GetTrumpCards(playableCards).Count > 0;
		}

		private List<IRegionObject> GetTrumpCards(List<IRegionObject> cards)
		{
			List<IRegionObject> trumpCards = new List<IRegionObject>();
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (this.game.Util.IsTrumpCard(card))
					{
						trumpCards.Add(card);
					}
				}
			}
			return trumpCards;
		}

		/// <summary>
		/// The next four methods pick among sure winners by card Value. The Highest variants start
		/// at -1 and the Lowest variants start above any Value below their limit, with the first
		/// card winning ties.
		/// </summary>
		private IRegionObject GetHighestTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCard(card, unplayableCards, tableCards) && card.GetData().Value > maxValue)
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetLowestTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int minValue = 12;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (this.IsTrickWinningCard(card, unplayableCards, tableCards) && card.GetData().Value < minValue)
				{
					minValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetHighestTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int maxValue = -1;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (!this.game.Util.IsTrumpCard(card) && this.IsTrickWinningCard(card, unplayableCards, tableCards) && card.GetData().Value > maxValue)
				{
					maxValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private IRegionObject GetLowestTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			int minValue = 13;
			IRegionObject bestCards = null;
			foreach (IRegionObject card in playableCards)
			{
				if (!this.game.Util.IsTrumpCard(card) && this.IsTrickWinningCard(card, unplayableCards, tableCards) && card.GetData().Value < minValue)
				{
					minValue = card.GetData().Value;
					bestCards = card;
				}
			}
			return bestCards;
		}

		private bool HasTrickWinningNotTrumpCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			return this.GetHighestTrickWinningNotTrumpCard(playableCards, unplayableCards, tableCards) != null;
		}

		private bool HasTrickWinningCard(List<IRegionObject> playableCards, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			return this.GetHighestTrickWinningCard(playableCards, unplayableCards, tableCards) != null;
		}

		/// <summary>
		/// A card surely wins when no unplayed card outside unplayableCards beats it under
		/// IsHigherCard. When the trick already holds cards, it must also meet the current winner's
		/// conditions.
		/// </summary>
		private bool IsTrickWinningCard(IRegionObject card, List<IRegionObject> unplayableCards, List<IRegionObject> tableCards)
		{
			List<IRegionObject> unplayedCards = this.GetUnplayedCards();
			unplayedCards.RemoveAll((IRegionObject value) => unplayableCards.Contains(value));
			IRegionObject highestCard = this.game.Util.GetTrickWinningCard(tableCards);
			// Against a declarer who is currently winning, only beating that card matters. Against
			// a defender's card, the card must match the winner's suit, and the unknown cards are
			// then checked.
			if (tableCards != null && tableCards.Count >= 1)
			{
				if (this.game.Util.IsDeclarer(highestCard.GetOwner()))
				{
					return this.game.Util.IsHigherCard(highestCard, card) < 0;
				}
				if (!this.game.Util.IsSameSuit(highestCard, card))
				{
					return false;
				}
			}
			using (List<IRegionObject>.Enumerator enumerator = unplayedCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject value2 = enumerator.Current;
					if (this.game.Util.IsHigherCard(card, value2) < 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		private bool NoTrumpLeft()
		{
			return this.CountOfTrumpCardsLeft() == 0;
		}

		private int CountOfTrumpCardsLeft()
		{
			return this.TrumpCardsLeft().Count<IRegionObject>();
		}

		/// <summary>
		/// Unplayed cards that Util counts as trump. NoTrumpLeft and CountOfTrumpCardsLeft both
		/// build on this list.
		/// </summary>
		private List<IRegionObject> TrumpCardsLeft()
		{
			return this.GetUnplayedCards().FindAll((IRegionObject value) => this.game.Util.IsTrumpCard(value));
		}

		/// <summary>
		/// Calls GetTrumpBoss twice. It is false when nobody is known to hold the top trump.
		/// </summary>
		private bool IsTrumpBoss(SkatPlayerAIData player)
		{
			return this.GetTrumpBoss() != null && player.ID == this.GetTrumpBoss().ID;
		}

		private SkatPlayerAIData GetTrumpBoss()
		{
			IRegionObject card = this.GetTrumpBossCard();
			foreach (SkatPlayerAIData data in this._players)
			{
				if (data.CertainCards.Contains(card))
				{
					return data;
				}
			}
			return null;
		}

		/// <summary>
		/// Sorts the unplayed trumps and takes the first one in SortDescending order. The result is
		/// null when no trump remains unplayed.
		/// </summary>
		private IRegionObject GetTrumpBossCard()
		{
			List<IRegionObject> trumpCards = this.GetUnplayedCards().FindAll((IRegionObject card) => this.game.Util.IsTrumpCard(card));
			this.game.Util.SortDescending(trumpCards);
			return trumpCards.FirstOrDefault<IRegionObject>();
		}

		/// <summary>
		/// Finds the entry for the ID, creating and storing an empty one if it is missing. Callers
		/// therefore never get null, even after ResetAI.
		/// </summary>
		private SkatPlayerAIData GetPlayerAIByID(int id)
		{
			SkatPlayerAIData playerAI = this._players.Find((SkatPlayerAIData value) => value.ID == id);
			if (playerAI == null)
			{
				playerAI = new SkatPlayerAIData(id);
				this._players.Add(playerAI);
			}
			return playerAI;
		}

		/// <summary>
		/// First pass: an unplayed card is given to a player when every other player surely lacks
		/// it and none of them is recorded as holding it. Second pass: every card in any player's
		/// CertainCards is dropped from all players' CertainNotCards, the holder's included.
		/// </summary>
		private void ProcessUnplayedCards()
		{
			using (List<SkatPlayerAIData>.Enumerator enumerator = this._players.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SkatPlayerAIData player = enumerator.Current;
					using (List<IRegionObject>.Enumerator enumerator2 = this.GetUnplayedCards().GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							IRegionObject card = enumerator2.Current;
							// For example, with three players where A and B both surely lack a
							// card, C is recorded as holding it.
							bool found = true;
							using (List<SkatPlayerAIData>.Enumerator enumerator3 = this._players.GetEnumerator())
							{
								while (enumerator3.MoveNext())
								{
									SkatPlayerAIData playerToCheck = enumerator3.Current;
									if (player.ID != playerToCheck.ID && (!playerToCheck.CertainNotCards.Contains(card) || playerToCheck.CertainCards.Contains(card)))
									{
										found = false;
									}
								}
							}
							if (found && !player.CertainCards.Contains(card))
							{
								player.CertainCards.Add(card);
							}
						}
					}
				}
			}
			using (List<SkatPlayerAIData>.Enumerator enumerator4 = this._players.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					SkatPlayerAIData player2 = enumerator4.Current;
					using (List<IRegionObject>.Enumerator enumerator5 = player2.CertainCards.GetEnumerator())
					{
						while (enumerator5.MoveNext())
						{
							IRegionObject card2 = enumerator5.Current;
							foreach (SkatPlayerAIData player3 in this._players)
							{
								player3.CertainNotCards.Remove(card2);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a new list each call, so callers may filter or shuffle it freely. Remove drops
		/// one matching entry per played card.
		/// </summary>
		private List<IRegionObject> GetUnplayedCards()
		{
			List<IRegionObject> unplayedCards = new List<IRegionObject>(this._deck);
			using (List<IRegionObject>.Enumerator enumerator = this._playedCards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject playedCard = enumerator.Current;
					unplayedCards.Remove(playedCard);
				}
			}
			return unplayedCards;
		}

		/// <summary>
		/// Null-safe, so GetMate's check also works on entries whose player cannot be found.
		/// </summary>
		private bool IsDeclarer(SkatPlayerAIData player)
		{
			return player != null && this.game.Util.IsDeclarer(this.game.CGManager.GetPlayerById(player.ID));
		}

		/// <summary>
		/// Chooses the discard from hand plus table cards. Trumps for the chosen suit all stay in
		/// the hand. Up to two renong cards go to the skat, then the highest unsafe cards, then
		/// random lowest cards, until the skat holds two.
		/// </summary>
		public Dictionary<string, List<IRegionObject>> TakeSkat(CobraPlayer player)
		{
			List<IRegionObject> handCards = this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
			List<IRegionObject> tableCards = this.game.CGManager.GetRegion("table").GetRegionObjectList();
			List<IRegionObject> cardsToCalculate = new List<IRegionObject>();
			cardsToCalculate.AddRange(handCards);
			cardsToCalculate.AddRange(tableCards);
			// Only the suit is used from ChooseTrump's result. Trump is judged on all the cards,
			// the table cards included.
			string bestSuit = (string)this.ChooseTrump(cardsToCalculate)["suit"];
			Dictionary<string, List<IRegionObject>> data = new Dictionary<string, List<IRegionObject>>();
			data.Add("hand", new List<IRegionObject>());
			data.Add("skat", new List<IRegionObject>());
			foreach (IRegionObject card in cardsToCalculate)
			{
				if (this.IsTrump(card, bestSuit))
				{
					data["hand"].Add(card);
				}
			}
			foreach (IRegionObject card2 in data["hand"])
			{
				cardsToCalculate.Remove(card2);
			}
			List<IRegionObject> renongCards = this.GetRenongCards(cardsToCalculate);
			foreach (IRegionObject card3 in renongCards)
			{
				data["skat"].Add(card3);
				cardsToCalculate.Remove(card3);
			}
			if (data["skat"].Count == 2)
			{
				foreach (IRegionObject card4 in cardsToCalculate)
				{
					data["hand"].Add(card4);
				}
				return data;
			}
			// Asks only for the number of cards still needed. For example, one renong card leaves
			// 2 - 1 = 1.
			List<IRegionObject> unsafeCards = this.GetHighestUnsafeCards(cardsToCalculate, 2 - data["skat"].Count);
			foreach (IRegionObject card5 in unsafeCards)
			{
				data["skat"].Add(card5);
				cardsToCalculate.Remove(card5);
			}
			if (data["skat"].Count == 2)
			{
				foreach (IRegionObject card6 in cardsToCalculate)
				{
					data["hand"].Add(card6);
				}
				return data;
			}
			// Relies on at least two cards remaining, because GetRandomLowestCard indexes into its
			// list.
			while (data["skat"].Count < 2)
			{
				IRegionObject card7 = this.GetRandomLowestCard(cardsToCalculate);
				data["skat"].Add(card7);
				cardsToCalculate.Remove(card7);
			}
			foreach (IRegionObject card8 in cardsToCalculate)
			{
				data["hand"].Add(card8);
			}
			return data;
		}

		/// <summary>
		/// Returns up to maxAmount cards from suits that hold no Rank-1 card. At each score from 10
		/// down to 1, it takes from each such suit the first card whose Value equals that score.
		/// </summary>
		private List<IRegionObject> GetHighestUnsafeCards(List<IRegionObject> cards, int maxAmount)
		{
			List<IRegionObject> bestCards = new List<IRegionObject>();
			Dictionary<string, List<IRegionObject>> dictionary = new Dictionary<string, List<IRegionObject>>();
			dictionary.Add(SUIT.CLUBS.ToString(), new List<IRegionObject>());
			dictionary.Add(SUIT.DIAMONDS.ToString(), new List<IRegionObject>());
			dictionary.Add(SUIT.SPADES.ToString(), new List<IRegionObject>());
			dictionary.Add(SUIT.HEARTS.ToString(), new List<IRegionObject>());
			foreach (IRegionObject card in cards)
			{
				dictionary[((ClassicCard)card.GetData()).Suit.ToString()].Add(card);
			}
			// All suits are scanned at each score before decreasing it, so two suits can add at
			// the same score and overshoot maxAmount. The block after the loop trims the surplus
			// cards of that last score.
			int score = 10;
			while (bestCards.Count < maxAmount && score > 0)
			{
				using (Dictionary<string, List<IRegionObject>>.KeyCollection.Enumerator enumerator2 = dictionary.Keys.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						string suit = enumerator2.Current;
						List<IRegionObject> objs = dictionary[suit];
						if (Enumerable.Count<IRegionObject>(objs, (IRegionObject value) => ((ClassicCard)value.GetData()).Rank == 1) == 0 && Enumerable.Count<IRegionObject>(dictionary[suit], (IRegionObject value) => ((ClassicCard)value.GetData()).Value == score) > 0)
						{
							bestCards.Add(dictionary[suit].Find((IRegionObject value) => ((ClassicCard)value.GetData()).Value == score));
						}
					}
				}
				score--;
			}
			// The scan loop ends after a final score--, so score++ returns to the last score
			// scanned. One card of that score is removed. If others of that score remain, score is
			// lowered again so that the next pass returns to the same score.
			while (bestCards.Count > maxAmount)
			{
				score++;
				bestCards.Remove(bestCards.FindAll((IRegionObject value) => ((ClassicCard)value.GetData()).Value == score).First<IRegionObject>());
				if (Enumerable.Count<IRegionObject>(bestCards, (IRegionObject value) => ((ClassicCard)value.GetData()).Value == score) > 0)
				{
					score--;
				}
			}
			return bestCards;
		}

		/// <summary>
		/// Chooses up to two cards to discard. Up to three cards per suit are collected. Suits
		/// holding exactly two are dropped, and if more than two cards remain, suits holding one
		/// are dropped. Then the suit of the lowest-Value card is dropped until at most two remain.
		/// </summary>
		private List<IRegionObject> GetRenongCards(List<IRegionObject> cards)
		{
			List<IRegionObject> bestCards = new List<IRegionObject>();
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					// Passing "NONE" makes IsTrump false for every card, so IsSameSuit compares
					// only the printed suits.
					if (Enumerable.Count<IRegionObject>(bestCards, (IRegionObject value) => this.IsSameSuit(value, card, "NONE")) <= 2)
					{
						bestCards.Add(card);
					}
				}
			}
			// Loops over a copy because RemoveAll changes bestCards during the scan.
			List<IRegionObject> bad2Cards = new List<IRegionObject>(bestCards);
			using (List<IRegionObject>.Enumerator enumerator2 = bad2Cards.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					IRegionObject card2 = enumerator2.Current;
					if (Enumerable.Count<IRegionObject>(bestCards, (IRegionObject value) => this.IsSameSuit(value, card2, "NONE")) == 2)
					{
						bestCards.RemoveAll((IRegionObject value) => this.IsSameSuit(value, card2, "NONE"));
					}
				}
			}
			if (bestCards.Count > 2)
			{
				bad2Cards = new List<IRegionObject>(bestCards);
				using (List<IRegionObject>.Enumerator enumerator3 = bad2Cards.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						IRegionObject card3 = enumerator3.Current;
						if (Enumerable.Count<IRegionObject>(bestCards, (IRegionObject value) => this.IsSameSuit(value, card3, "NONE")) == 1)
						{
							bestCards.RemoveAll((IRegionObject value) => this.IsSameSuit(value, card3, "NONE"));
						}
					}
				}
			}
			// Drops a whole suit at a time. A three-card suit can empty the result entirely
			// instead of trimming it to two.
			while (bestCards.Count > 2)
			{
				int minValue = 13;
				IRegionObject minCard = null;
				foreach (IRegionObject card4 in bestCards)
				{
					if (((ClassicCard)card4.GetData()).Value < minValue)
					{
						minValue = ((ClassicCard)card4.GetData()).Value;
						minCard = card4;
					}
				}
				bestCards.RemoveAll((IRegionObject value) => this.IsSameSuit(minCard, value, "NONE"));
			}
			return bestCards;
		}

		/// <summary>
		/// Returns true when the hand has 3 or fewer trumps of the suit, more than 4 aces and tens
		/// together, or at least two Rank-11 cards. For example, 5 trumps, 2 aces and 1 Rank-11
		/// card gives false.
		/// </summary>
		public bool LookAtSkat(CobraPlayer player, string suit)
		{
			List<IRegionObject> handCards = this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
			int trumps = this.AmountOfTrumps(handCards, suit);
			return trumps <= 3 || (this.CountOfAces(handCards) + this.CountOfTens(handCards) > 4 || this.CountOfJacks(handCards) >= 2);
		}

		/// <summary>
		/// Returns 0 to pass. It returns the current bid when the hand is worth at least that much
		/// but fewer than four steps more. It raises by 1 to 3 steps of PossibleBidValues when
		/// there is more room.
		/// </summary>
		public int GetBidValue(CobraPlayer player, int _bidValue)
		{
			Dictionary<string, object> trump = this.ChooseTrump(player);
			List<IRegionObject> handCards = this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
			int gameValue = this.game.Util.CalculateGameValue(handCards, (string)trump["suit"], (bool)trump["open"], (bool)trump["schneider"], (bool)trump["schwarz"], (bool)trump["hand"]);
			if (this.IsBidable(handCards, (string)trump["suit"]) && gameValue >= _bidValue && this.AmountAgainstLowerThan5(handCards, (string)trump["suit"]))
			{
				// For example, if the current bid is at index 2 and the game value is at index 7,
				// there are 5 levels. That is at least 4, so the new bid is drawn from index 3 to
				// 5.
				int possibleLevels = this.game.Util.PossibleBidValues.IndexOf(gameValue) - this.game.Util.PossibleBidValues.IndexOf(_bidValue);
				if (possibleLevels >= 4)
				{
					return this.game.Util.PossibleBidValues[this.game.Util.PossibleBidValues.IndexOf(_bidValue) + Random.Range(1, 4)];
				}
				return _bidValue;
			}
			return 0;
		}

		/// <summary>
		/// True when the hand holds any Rank-11 card or the Rank-1 card of the chosen suit.
		/// </summary>
		private bool AmountAgainstLowerThan5(List<IRegionObject> cards, string suit)
		{
			if (this.CountOfJacks(cards) > 0)
			{
				return true;
			}
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 1 && ((ClassicCard)card.GetData()).Suit.ToString() == suit)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the same three tests as GetBidValue. It reads the hand region afresh for each
		/// test.
		/// </summary>
		public bool Follow(CobraPlayer player, int _bidValue)
		{
			Dictionary<string, object> trump = this.ChooseTrump(player);
			return this.IsBidable(this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList(), (string)trump["suit"]) && this.game.Util.CalculateGameValue(this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList(), (string)trump["suit"], (bool)trump["open"], (bool)trump["schneider"], (bool)trump["schwarz"], (bool)trump["hand"]) >= _bidValue && this.AmountAgainstLowerThan5(this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList(), (string)trump["suit"]);
		}

		/// <summary>
		/// The checks run in order and the first rule met returns true. AmountOfTrumps leaves
		/// Rank-11 cards out of the trump count.
		/// </summary>
		private bool IsBidable(List<IRegionObject> cards, string suit)
		{
			if (this.CountOfJacks(cards) == 4 || this.CountOfAces(cards) == 4 || this.ContainsTop3Jacks(cards))
			{
				this.Log("Bidable because, 4 aces or top 3 jacks");
				return true;
			}
			if (this.AmountOfTrumps(cards, suit) >= 4 && (this.CountOfAces(cards) >= 2 || this.CountOfTens(cards) >= 3))
			{
				this.Log("Bidable because +4 trumps and +2 aces or +3 tens");
				return true;
			}
			if (this.AmountOfTrumps(cards, suit) >= 5 && (this.CountOfAces(cards) >= 1 || this.CountOfTens(cards) >= 2))
			{
				this.Log("Bidable because +5 trumps and +1 aces or +2 tens");
				return true;
			}
			if (this.AmountOfTrumps(cards, suit) >= 6)
			{
				this.Log("Bidable because +6 trumps");
				return true;
			}
			if (this.CountOfJacks(cards) >= 2 && this.CountOfFullOnes(cards) >= 3)
			{
				this.Log("Bidable because +2 jacks and +3 full ones");
				return true;
			}
			if (this.CountOfJacks(cards) >= 1 && this.CountOfFullOnes(cards) >= 4)
			{
				this.Log("Bidable because 1+ jack and 4+ full ones");
				return true;
			}
			if (this.CountOfFullOnes(cards) >= 5)
			{
				this.Log("Bidable because 5+ full ones");
				return true;
			}
			if (this.CountOfJacks(cards) >= 1 && this.CountOfAces(cards) >= 3)
			{
				this.Log("Bidable because +1 jack and +3 aces");
				return true;
			}
			if (this.AmountOfTrumps(cards, suit) >= 3 && this.CountOfAces(cards) >= 3)
			{
				this.Log("Bidable because +3 trumps and +3 aces");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts cards of the suit but skips Rank 11. Under IsTrump, Rank-11 cards are trump in
		/// any suit game, yet they are not counted here.
		/// </summary>
		private int AmountOfTrumps(List<IRegionObject> cards, string suit)
		{
			int amount = 0;
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank != 11 && ((ClassicCard)card.GetData()).Suit.ToString() == suit)
					{
						amount++;
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// Counts the Rank-11 cards that are not diamonds. Exactly three means all three are
		/// present.
		/// </summary>
		private bool ContainsTop3Jacks(List<IRegionObject> cards)
		{
			int i = 0;
			foreach (IRegionObject card in cards)
			{
				if (((ClassicCard)card.GetData()).Rank == 11 && ((ClassicCard)card.GetData()).Suit != SUIT.DIAMONDS)
				{
					i++;
				}
			}
			return i == 3;
		}

		private int CountOfAces(List<IRegionObject> cards)
		{
			int amount = 0;
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 1)
					{
						amount++;
					}
				}
			}
			return amount;
		}

		private int CountOfTens(List<IRegionObject> cards)
		{
			int amount = 0;
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 10)
					{
						amount++;
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// The list overload reads the owner of cardsInHand[0], so it needs a non-empty list.
		/// </summary>
		public Dictionary<string, object> ChooseTrump(List<IRegionObject> cardsInHand)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			string bestSuit;
			// Grand is chosen when Rank-11 cards plus the CountOfFullOnes total exceed 7, or
			// Rank-11 cards plus aces exceed 6. For example, 4 Rank-11 cards plus 2 aces with
			// their tens gives 4 + 4 = 8.
			if (this.CountOfJacks(cardsInHand) + this.CountOfFullOnes(cardsInHand) > 7 || this.CountOfJacks(cardsInHand) + this.CountOfAces(cardsInHand) > 6)
			{
				bestSuit = "GRAND";
			}
			else
			{
				bestSuit = this.GetSuitWithHighestValue(cardsInHand);
			}
			data.Add("schneider", false);
			data.Add("schwarz", false);
			data.Add("open", false);
			data.Add("suit", bestSuit);
			data.Add("hand", this.LookAtSkat(cardsInHand[0].GetOwner(), bestSuit));
			this.Log("Choosing trump: " + bestSuit);
			return data;
		}

		/// <summary>
		/// Uses the same trump rule as the list overload, but reads the player's hand region. Its
		/// "hand" entry is the negation of LookAtSkat.
		/// </summary>
		public Dictionary<string, object> ChooseTrump(CobraPlayer player)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			List<IRegionObject> cardsInHand = this.game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
			string bestSuit;
			if (this.CountOfJacks(cardsInHand) + this.CountOfFullOnes(cardsInHand) > 7 || this.CountOfJacks(cardsInHand) + this.CountOfAces(cardsInHand) > 6)
			{
				bestSuit = "GRAND";
			}
			else
			{
				bestSuit = this.GetSuitWithHighestValue(cardsInHand);
			}
			data.Add("schneider", false);
			data.Add("schwarz", false);
			data.Add("open", false);
			data.Add("suit", bestSuit);
			bool lookAtSkat = this.LookAtSkat(player, bestSuit);
			data.Add("hand", !lookAtSkat);
			this.Log("Choosing trump: " + bestSuit);
			return data;
		}

		private int CountOfJacks(List<IRegionObject> cards)
		{
			int amount = 0;
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 11)
					{
						amount++;
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// Each Rank-1 card adds 1, plus 1 for each Rank-10 card of the same suit. For example, the
		/// ace and ten of one suit plus a lone ten of another suit gives 2.
		/// </summary>
		private int CountOfFullOnes(List<IRegionObject> cards)
		{
			int amount = 0;
			using (List<IRegionObject>.Enumerator enumerator = cards.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IRegionObject card = enumerator.Current;
					if (((ClassicCard)card.GetData()).Rank == 1)
					{
						amount++;
						using (List<IRegionObject>.Enumerator enumerator2 = cards.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRegionObject checkCard = enumerator2.Current;
								if (((ClassicCard)checkCard.GetData()).Rank == 10 && ((ClassicCard)checkCard.GetData()).Suit == ((ClassicCard)card.GetData()).Suit)
								{
									amount++;
								}
							}
						}
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// Each card other than Rank 11 adds 1 plus its Rank to its suit. For example, Rank 1 and
		/// Rank 10 of hearts give 2 + 11 = 13.
		/// </summary>
		private string GetSuitWithHighestValue(List<IRegionObject> cardsInHand)
		{
			SUIT bestSuit = SUIT.NONE;
			Dictionary<SUIT, int> suitCount = new Dictionary<SUIT, int>();
			suitCount.Add(SUIT.CLUBS, 0);
			suitCount.Add(SUIT.SPADES, 0);
			suitCount.Add(SUIT.HEARTS, 0);
			suitCount.Add(SUIT.DIAMONDS, 0);
			foreach (IRegionObject card in cardsInHand)
			{
				if (((ClassicCard)card.GetData()).Rank != 11)
				{
					SUIT suit = ((ClassicCard)card.GetData()).Suit;
					suitCount[suit] += 1;
					suitCount[suit] += ((ClassicCard)card.GetData()).Rank;
				}
			}
			int value = 0;
			// A strictly greater total is needed to replace the current best, so an earlier key in
			// the enumeration wins a tie. An empty hand returns "NONE".
			foreach (SUIT suit3 in suitCount.Keys)
			{
				if (suitCount[suit3] > value)
				{
					value = suitCount[suit3];
					bestSuit = suit3;
				}
			}
			return bestSuit.ToString();
		}

		/// <summary>
		/// "NONE" makes nothing trump. "GRAND" makes only Rank-11 cards trump. Any other suit makes
		/// its own cards trump as well.
		/// </summary>
		private bool IsTrump(IRegionObject card, string suit)
		{
			return suit != "NONE" && (((ClassicCard)card.GetData()).Rank == 11 || (suit != "GRAND" && ((ClassicCard)card.GetData()).Suit.ToString() == suit));
		}

		/// <summary>
		/// Two trumps always count as the same suit, while a trump and a non-trump never do. Only
		/// then are the printed suits compared.
		/// </summary>
		private bool IsSameSuit(IRegionObject firstCard, IRegionObject secondCard, string trumpSuit)
		{
			if (this.IsTrump(firstCard, trumpSuit) && this.IsTrump(secondCard, trumpSuit))
			{
				return true;
			}
			if (this.IsTrump(firstCard, trumpSuit) || this.IsTrump(secondCard, trumpSuit))
			{
				return false;
			}
			SUIT suit = ((ClassicCard)firstCard.GetData()).Suit;
			return suit.ToString() == ((ClassicCard)secondCard.GetData()).Suit.ToString();
		}

		/// <summary>
		/// Adds the current local time to every debug line.
		/// </summary>
		private void Log(string message)
		{
			DebugConsole.Log(message + " : " + DateTime.Now);
		}

		/// <summary>
		/// Set once by the constructor. Every trump, suit and trick rule is read through its Util
		/// and every region through its CGManager.
		/// </summary>
		private SkatGame game;

		/// <summary>
		/// Filled by SetDeck. GetUnplayedCards takes this list minus _playedCards as the set of
		/// live cards.
		/// </summary>
		private List<IRegionObject> _deck = new List<IRegionObject>();

		/// <summary>
		/// One knowledge entry per player ID, in the order the players were added.
		/// </summary>
		private List<SkatPlayerAIData> _players = new List<SkatPlayerAIData>();

		/// <summary>
		/// Cards out of play: tricks already thrown and the skat after RemoveSkat.
		/// </summary>
		private List<IRegionObject> _playedCards = new List<IRegionObject>();
	}
}
