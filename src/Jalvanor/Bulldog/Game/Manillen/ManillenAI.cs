/*
 * A trump-based trick-taking AI for four players in two teams. For each player it keeps a record
 * of cards known to be held and cards known not to be held, and it uses those records to choose
 * trumps and to pick cards. The deck given to SetDeck, minus the cards seen on the table, is the
 * pool of unplayed cards that every query works from. CheckOwnHands seeds a player's record from
 * its own hand. CardThrownByPlayer adds inferences from each card laid on the "table" region and
 * then spreads them through ProcessUnplayedCards. GetCardToPlay reads the records through helpers
 * such as WillWinTrick and DoOpponentsHaveHigherCard, and ResetAI clears all of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Manillen
{
    public class ManillenAI : IAIBehaviour
	{
		/// <summary>
		/// Source of regions, team checks, the dealer and the list of playable cards.
		/// </summary>
		private BaseGame game;
		private SUIT trumpSuit;
		/// <summary>
		/// One belief record per player ID, created on first lookup by GetManilleCobraPlayerByID.
		/// ProcessUnplayedCards does nothing until exactly four records exist.
		/// </summary>
		private List<PlayerAIData> players = new List<PlayerAIData>();
		/// <summary>
		/// Subtracting playedCards from this gives the unplayed cards. That set still contains the
		/// cards in every hand, this player's own included.
		/// </summary>
		protected List<IRegionObject> deck = new List<IRegionObject>();
		/// <summary>
		/// Cards seen on the table. CardThrownByPlayer adds each one only once.
		/// </summary>
		private List<IRegionObject> playedCards = new List<IRegionObject>();
		
	    public ManillenAI(BaseGame game) {
	        this.game = game;
	    }
	    
	    public void ResetAI() {
		    // Trump goes back to SUIT.NONE, so trump comparisons use NONE until SetTrumpSuit is
		    // called again.
		    trumpSuit = SUIT.NONE;
		    players.Clear();
		    deck.Clear();
		    playedCards.Clear();
	    }
	    
	    public virtual void SetTrumpSuit(SUIT s) {
		    trumpSuit = s;
	    }
	    
	    public void SetDeck(List<IRegionObject> d) {
		    // Entries are copied into a new list, so later changes to the caller's list do not
		    // reach the AI's deck.
		    deck = new List<IRegionObject>();
		    foreach (IRegionObject card in d) {
				deck.Add(card);
		    }
	    }

		/// <summary>
		/// Hand cards are marked as held first, so the second loop, which marks every deck card not
		/// yet classified as not held, only touches cards outside the hand. A hand card already in
		/// CertainNotCards is not moved to CertainCards.
		/// </summary>
		public virtual void CheckOwnHands(CobraPlayer p) {
			foreach (IRegionObject c in game.CGManager.GetRegion(p, "hand").GetRegionObjectList()) {
				var player = GetManilleCobraPlayerByID(p.Id());
				if (!player.CertainCards.Contains((ClassicCard)c.GetData()) && !player.CertainNotCards.Contains((ClassicCard)c.GetData())) {
					player.CertainCards.Add((ClassicCard)c.GetData());
				}
			}

			foreach (IRegionObject card in deck) {
				var player = GetManilleCobraPlayerByID(p.Id());
				if (!player.CertainNotCards.Contains((ClassicCard)card.GetData()) && !player.CertainCards.Contains((ClassicCard)card.GetData())) {
					player.CertainNotCards.Add((ClassicCard)card.GetData());
				}
			}
		}

		public void CardThrownByPlayer(IRegionObject card, CobraPlayer p, IRegion region) {
			// Only plays to the region with Id "table" are tracked. Index 0 is read without a
			// check, so the table list must hold at least one card when this runs.
			if (region.GetData().Id != "table") return;
			List<IRegionObject> tableCards = region.GetRegionObjectList();
			// Recording the card before the inferences means GetUnplayedCards already leaves it
			// out, so it is never marked below.
			if (!playedCards.Contains(card)) playedCards.Add(card);
			ClassicCard cc = (ClassicCard)card.GetData();
			IRegionObject firstCardItem = tableCards[0];
			ClassicCard firstCard = (ClassicCard)firstCardItem.GetData();
			IRegionObject winningCardItem = ManillenUtil.CalculateWinningCard(tableCards, trumpSuit);
			ClassicCard winningCard = (ClassicCard)winningCardItem.GetData();
			var player = GetManilleCobraPlayerByID(p.Id());
			// A lone card is the lead and reveals nothing, so inferences start with the second
			// card of a trick.
			if (tableCards.Count > 1) {
				if (cc.Suit == firstCard.Suit) {
					if (ManillenUtil.IsCardHigher(cc, winningCard, trumpSuit)) {
						//definitely
					} else if(!game.CGManager.AreTeamMates(p, winningCardItem.GetOwner())) {
						if (winningCard.Suit == trumpSuit) {
							//no trump's used, don't know if he has them or not... But we know he has lower cards. Maybe give a certain to make the player definitely have lower cards of that suit
						} else {
							//he played a card lower then the winningCard, that means it alse is lower then all the other cards within the suit. He does not have these cards
							GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit && ((ClassicCard)value.GetData()).InternalValue > winningCard.InternalValue).ForEach(value => { if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
						}
					}
				} else {
					//he played a different suit than was played, he does not have any cards left of the starting suit
					GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit).ForEach(value => { if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
					// The void in the lead suit is recorded by this point, and a non-trump discard
					// tells more. Against an opponent's non-trump winner it means no trumps at
					// all. Against an opponent's trump winner it means no trump above that winner.
					// When the thrower's team holds the trick, nothing more is concluded.
					if (cc.Suit != trumpSuit) {
						if (game.CGManager.AreTeamMates(card.GetOwner(), winningCardItem.GetOwner())) {
							//means he is in control, he does not have the rest of the suit used
						} else if (winningCard.Suit == trumpSuit) {
							//means he played a different suit than the startingsuit. If he also has a higher trump he'd play that anyway. So he doesn't have easier one's within the trumpsuit
							GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == trumpSuit && ((ClassicCard)value.GetData()).InternalValue > winningCard.InternalValue).ForEach(value => { if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
						} else {
							//means that player does not have any cards of the trump suit
							GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == trumpSuit).ForEach(value => { if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
						}
					} else if (game.CGManager.AreTeamMates(card.GetOwner(), winningCardItem.GetOwner()) && ManillenUtil.IsCardHigher(winningCard, cc, trumpSuit)) {
						//means the partner used a trump that was not the highest trump. He does not have any trumps left, otherwise he would of played this
						GetUnplayedCards().FindAll(value => (((ClassicCard)value.GetData()).Suit != trumpSuit)).ForEach(value => { if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
					}
				}
			}

			// The card is now public, so it is dropped from every record, which keeps the belief
			// lists limited to unplayed cards.
			foreach (PlayerAIData data in players) {
				data.CertainCards.Remove(card.GetData());
				data.CertainNotCards.Remove(card.GetData());
			}
			// Runs after every tracked card, so fresh negatives can turn into positives for the
			// one remaining player.
			ProcessUnplayedCards();
		}
		
		/// <summary>
		/// The returned function evaluates cond when called and then calls only the chosen branch.
		/// Any null argument yields a function that always returns null.
		/// </summary>
		private Func<IRegionObject> Selector(Func<bool> cond, Func<IRegionObject> ifTrue, Func<IRegionObject> ifFalse) {
			if (cond == null || ifTrue == null || ifFalse == null) return () => null;
			return () => !cond() ? ifFalse() : ifTrue();
		}
		
		public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region) {
			// The choice always comes from game.GetPossibleCardsToPlay. Leading and following are
			// handled in the two branches below.
			if (region.GetData().Id != "table") return null;
		    List<IRegionObject> tableCards = region.GetRegionObjectList();
			List<IRegionObject> possibleCards = game.GetPossibleCardsToPlay(p, region);
			// Playable cards of the trump suit. They serve as a fallback when leading and as the
			// first option when the player cannot follow suit.
			List<IRegionObject> possibleOppositeTrumpCards = possibleCards.FindAll((value) => ((ClassicCard)value.GetData()).Suit == trumpSuit);
		    // Null when the table is empty, which is the lead case.
		    ClassicCard firstCard = tableCards.FirstOrDefault() == null ? null : (ClassicCard)tableCards.FirstOrDefault().GetData();
			IRegionObject winningCardItem = ManillenUtil.CalculateWinningCard(tableCards, trumpSuit);
			var player = GetManilleCobraPlayerByID(p.Id());
			// Null unless some record holds more than half of the unplayed trumps.
			var trumpsBoss = TrumpsBoss();
			// When leading, two flags route the decision. doSomethingBad first tries a suit the
			// partner is known to hold and then sets stillNeedToPlay. stillNeedToPlay runs the
			// sure-winner search and then the longest-suit fallback. Every path either returns or
			// sets one of the flags.
			if (tableCards.Count == 0) {
				bool doSomethingBad = false;
				bool stillNeedToPlay = false;
				// CountSuit counts unplayed trumps in any hand, own included, so this is false
				// only once every trump has been seen on the table.
				if (CountSuit(trumpSuit) > 0) {
					if (player.CertainCards.Count((value) => ((ClassicCard)value).Suit == trumpSuit) > 0) {
						// A teammate (possibly this player) controlling most trumps leads to
						// drawing trumps, while an opponent controlling them leads to the fallback
						// path.
						if (trumpsBoss != null) {
							if (game.CGManager.AreTeamMates(trumpsBoss.ID, player.ID)) {
								// As long as any unplayed trump may sit with the other team, the
								// highest trump is led.
								if (DoOpponentsHaveAnyCard(p, trumpSuit)) {
									// Sorting by InternalValue in descending order and taking the
									// first trump gives the highest trump held.
									return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == trumpSuit));
								} else {
									stillNeedToPlay = true;
								}
							} else {
								doSomethingBad = true;
							}
						} else {
							// No one is known to control trumps. If the dealer is on this player's
							// team, the dealer included, the highest trump is led.
							if (game.CGManager.AreTeamMates(game.CGManager.Dealer.Id(), player.ID)) {
								//Play the highest opposite trump we have
								return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == trumpSuit));
							} else {
								//pick a trump to pick up the cards, maybe we get lucky...
								IRegionObject nonWinningButRenong = GetRenongCard(possibleCards);
								// GetRenongCard returns the only card of some non-trump suit, with
								// the suit order shuffled.
								if (nonWinningButRenong != null) {
									// A rank-1 singleton is held back when DoOpponentsHaveCard
									// places the rank-10 card of that suit on the other team.
									if (((ClassicCard)nonWinningButRenong.GetData()).Rank == 1 && DoOpponentsHaveCard(p, ((ClassicCard)nonWinningButRenong.GetData()).Suit, 10)) {
										doSomethingBad = true;
									} else {
										return nonWinningButRenong;
									}
								} else {
									stillNeedToPlay = true;	
								}
							}
						}
					} else {
						doSomethingBad = true;
					}
				} else {
					stillNeedToPlay = true;
				}
				if (doSomethingBad) {
					//play a non-trump card that cannot be played by _anyone_ else to them
					if (game.CGManager.AreTeamMates(game.CGManager.Dealer.Id(), player.ID) && game.CGManager.Dealer.Id() != player.ID) {
						foreach (IRegionObject card in possibleCards) {
							ClassicCard cc = (ClassicCard)card.GetData();
							foreach (PlayerAIData data in players) {
								if (!game.CGManager.AreTeamMates(player.ID, data.ID) && data.CertainCards.Count((value) => (((ClassicCard)value).Suit == cc.Suit)) == 0) {
									var mateData = GetMate(p);
									//partner's certaincards of the cc suit are not empty
									if (mateData != null && mateData.CertainCards.Count((value) => (((ClassicCard)value).Suit == cc.Suit)) > 0) {
										// Ordering in descending order and taking Last gives the
										// lowest playable card of that suit.
										return possibleCards.FindAll(value => ((ClassicCard)value.GetData()).Suit == cc.Suit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
									}
								}
							}
						}
					}
					// Falls through to the general lead search when no such suit is found.
					stillNeedToPlay = true;
				}
				if (stillNeedToPlay) {
					// A non-trump card qualifies when DoOpponentsHaveHigherCard finds no higher
					// unplayed card that might be with the opponents. The highest card held in
					// that suit is then led, which can differ from the card tested.
					foreach (IRegionObject card in possibleCards.FindAll(value => ((ClassicCard)value.GetData()).Suit != trumpSuit)) {
						ClassicCard cc = (ClassicCard)card.GetData();
						if (!DoOpponentsHaveHigherCard(p, cc)) {
							return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
						}
					}
					// The same test is applied to trumps, but only after every non-trump card has
					// failed.
					foreach (IRegionObject card in possibleOppositeTrumpCards) {
						ClassicCard cc = (ClassicCard)card.GetData();
						if (!DoOpponentsHaveHigherCard(p, cc)) {
							return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
						}
					}
					//maybe all the opponents only have lower cards than 1 certain card of our own. Play a card that the partner is also sure has (if they are certain player has it, then player is certain of the opponents don't have it
					var mate = GetMate(p);
					// The partner's known cards are tested next. For a suit where nothing higher
					// might be on the other side, the player leads its own highest card of that
					// suit. Find returns null when the player holds none, and the loop moves on.
					if (mate != null) {
						foreach (ClassicCard cc in mate.CertainCards.FindAll((value) => ((ClassicCard)value).Suit != trumpSuit)) {
							if (!DoOpponentsHaveHigherCard(p, cc)) {
								IRegionObject card = possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
								if (card != null) return card;
							}
						}
						foreach (ClassicCard cc in mate.CertainCards.FindAll((value) => ((ClassicCard)value).Suit == trumpSuit)) {
							if (!DoOpponentsHaveHigherCard(p, cc)) {
								IRegionObject card = possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
								if (card != null) return card;
							}
						}
					}
					//still doesn't have one, play the lowest card of the suit we hold most of
					SUIT maxSuit = SUIT.NONE;
					List<SUIT> suits = new List<SUIT>() {SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES};
					// Shuffling makes ties random, because only a strictly larger count replaces
					// the choice. With 3 hearts, 3 spades and 1 club, whichever of hearts and
					// spades comes first in the shuffled order is chosen.
					suits.Shuffle();
					int maxCount = 0;
					foreach (var s in suits) {
						var count = possibleCards.Count(value => (((ClassicCard)value.GetData()).Suit == s));
						if (count > maxCount) {
							maxCount = count;
							maxSuit = s;
						}
					}
					// The lowest card of the longest suit.
					return possibleCards.FindAll((value) => ((ClassicCard)value.GetData()).Suit == maxSuit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
				}
				return possibleCards.OrderByDescending((v) => ((ClassicCard)v.GetData()).InternalValue).ToList().Last();
			} else {
			    // The player can follow the lead suit.
			    if (possibleCards.Count((value) => (((ClassicCard)value.GetData()).Suit == firstCard.Suit)) > 0) {
					// Trumps were led and a teammate holds the trick.
					if (firstCard.Suit == trumpSuit && game.CGManager.AreTeamMates(winningCardItem.GetOwner(), p)) {
						//team mate is already winning, play the strongest trump that's not winning besides the current card so he'll win
						foreach (var card in possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue)) {
							// Going from the highest card down, the first card that
							// OpponentsHaveHigherCard flags is played, which is the highest card
							// an opponent might still beat.
							if (OpponentsHaveHigherCard(p, card)) {
								return card;
							}
						}
						//let's stay save...
						return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
					}
					//try to win the trick, else, play high as we can without winning
					possibleCards = possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList();
					// The list is scanned highest first. When WillWinTrick accepts every card, as
					// when a teammate holds a trick with three cards down, the highest card is
					// added. Otherwise the highest winning card is played, or else the lowest
					// card.
					foreach (var card in possibleCards) {
						if (WillWinTrick(p, card, tableCards)) {
							return card;
						}
					}
					// After the descending sort, Last is the lowest card.
					return possibleCards.Last();
			    } else {
				    bool hasTrump = possibleOppositeTrumpCards.Count > 0;
				    bool opponentsAreWinning = !game.CGManager.AreTeamMates(winningCardItem.GetOwner(), p);
				    //test if we have a trump
				    if (hasTrump) {
						//try to win the trick, only if enemy is winning. otherwise, play highest card we can without winning
						//order: trumps in order of lowest to highest, then the rest of the cards in order of highest to lowest
						if (opponentsAreWinning) {
							// Ascending order makes the cheapest winning trump the one played. If
							// no trump is expected to win, the lowest trump is still played.
							possibleOppositeTrumpCards = possibleOppositeTrumpCards.OrderBy(v => ((ClassicCard)v.GetData()).InternalValue).ToList();
							foreach (var card in possibleOppositeTrumpCards) {
								if (WillWinTrick(p, card, tableCards)) {
									return card;
								}
							}
							//first one is lowest
							return possibleOppositeTrumpCards.First();
						}
				    }
				    
					// Reached when the player has no trump or its team already holds the trick.
					if (!hasTrump || !opponentsAreWinning) {
						try {
							// First pass: non-trump cards, highest first, that WillWinTrick
							// accepts, excluding cards of rank 10.
							var orderedPossibleCards = possibleCards.FindAll((value) => !((ClassicCard)value.GetData()).Suit.Equals(trumpSuit) && ((ClassicCard)value.GetData()).Suit != ((ClassicCard)tableCards[0].GetData()).Suit);
							orderedPossibleCards = orderedPossibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList();
							foreach (var card in orderedPossibleCards) {
							    if (WillWinTrick(p, card, tableCards) && ((ClassicCard)card.GetData()).Rank != 10) {
								    return card;
							    }
						    }
						} catch (Exception e) {
							// Any exception from the first pass is logged and the next pass still
							// runs.
							DebugConsole.Log("ignore but should solve: \"geen 10 gooien om te vetten\" ---> testen en try catch wegdoen :): " + e);
						}
						// The second pass drops the rank-10 exclusion.
						var orderedPossibleOppositeTrumpCards = possibleCards.FindAll((value) => !((ClassicCard)value.GetData()).Suit.Equals(trumpSuit));
						orderedPossibleOppositeTrumpCards = orderedPossibleOppositeTrumpCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList();
						foreach (var card in orderedPossibleOppositeTrumpCards) {
						    if (WillWinTrick(p, card, tableCards)) {
							    return card;
						    }
					    }
						var orderedPossibleCards2 = possibleCards;
						// The third pass also admits trumps.
						orderedPossibleCards2 = orderedPossibleCards2.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList();
						foreach (var card in orderedPossibleCards2) {
						    if (WillWinTrick(p, card, tableCards)) {
							    return card;
						    }
					    }
					    // With a trump in hand and no winning card found, a non-trump singleton is
					    // discarded. A rank-1 singleton is kept unless DoWeHaveCard places the
					    // rank-10 card of that suit on this team.
					    if (possibleCards.Count((value) => (((ClassicCard)value.GetData()).Suit == trumpSuit)) > 0) {
							IRegionObject nonWinningButRenong = GetRenongCard(possibleCards);
							if (nonWinningButRenong != null) {
								ClassicCard nonWinningButRenongCard = (ClassicCard)nonWinningButRenong.GetData();
								if (nonWinningButRenongCard.Rank != 1 || DoWeHaveCard(p, nonWinningButRenongCard.Suit, 10)) {
									return nonWinningButRenong;
								}
							}
					    }
				    }
					// Final fallback: the lowest playable card.
					return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
				}
			}
		}

		/// <summary>
		/// Follows the same longest-suit rule as the end of the lead search, with ties broken by
		/// the shuffled suit order. With no cards, maxSuit stays NONE and Last throws on the empty
		/// list.
		/// </summary>
		private IRegionObject GetLowestCardInMostOfSuit(List<IRegionObject> possibleCards) {
			List<SUIT> suits = new List<SUIT>() {SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES};
			suits.Shuffle();
			int maxCount = 0;
			SUIT maxSuit = SUIT.NONE;
			foreach (SUIT s in suits) {
				int count = possibleCards.Count(value => (((ClassicCard)value.GetData()).Suit == s));
				if (count > maxCount) {
					maxCount = count;
					maxSuit = s;
				}
			}
			return possibleCards.FindAll(value => ((ClassicCard)value.GetData()).Suit == maxSuit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
		}
		
		/// <summary>
		/// Uses the same search order as the stillNeedToPlay block in GetCardToPlay, but returns
		/// null instead of falling back.
		/// </summary>
		private IRegionObject GetSureWinCardMeOrPartner(List<IRegionObject> possibleCards, CobraPlayer p) {
			//find a opposite trump card we are sure of no one else has
			foreach (IRegionObject card in possibleCards.FindAll(value => ((ClassicCard)value.GetData()).Suit != trumpSuit)) {
				ClassicCard cc = (ClassicCard)card.GetData();
				if (!DoOpponentsHaveHigherCard(p, cc)) {
					return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
				}
			}
			//find our own trump card we can play and are surely of we have the biggest
			foreach (IRegionObject card in possibleCards.FindAll(value => ((ClassicCard)value.GetData()).Suit == trumpSuit)) {
				ClassicCard cc = (ClassicCard)card.GetData();
				if (!DoOpponentsHaveHigherCard(p, cc)) {
					return possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
				}
			}
			//test if partner can play a card we know so no higher card is wasted
			var mate = GetMate(p);
			if (mate != null) {
				foreach (ClassicCard cc in mate.CertainCards.FindAll((v) => ((ClassicCard)v).Suit != trumpSuit)) {
					if (!DoOpponentsHaveHigherCard(p, cc)) {
						IRegionObject card = possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
						if (card != null) return card;
					}
				}
				foreach (ClassicCard cc in mate.CertainCards.FindAll((v) => ((ClassicCard)v).Suit == trumpSuit)) {
					if (!DoOpponentsHaveHigherCard(p, cc)) {
						IRegionObject card = possibleCards.OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).ToList().Find(value => (((ClassicCard)value.GetData()).Suit == cc.Suit));
						if (card != null) return card;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Applies the same rule as the doSomethingBad loop in GetCardToPlay, without the dealer
		/// check. Returns null when no suit qualifies.
		/// </summary>
		private IRegionObject GetPilferCard(List<IRegionObject> cards, CobraPlayer player) {
			foreach (IRegionObject card in cards) {
				ClassicCard cc = (ClassicCard)card.GetData();
				//can partner play what opponents can not, if so, play that card
				foreach (PlayerAIData data in players) {
					if (!game.CGManager.AreTeamMates(player.Id(), data.ID) && data.CertainCards.Count((value) => (((ClassicCard)value).Suit == cc.Suit)) == 0) {
						var mateData = GetMate(player);
						//partner's certaincards of the cc suit are not empty
						if (mateData != null && mateData.CertainCards.Count((value) => (((ClassicCard)value).Suit == cc.Suit)) > 0) {
							return cards.FindAll(value => ((ClassicCard)value.GetData()).Suit == cc.Suit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue).Last();
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Judges, from the beliefs, whether this player's team would hold the trick after ccv is
		/// played.
		/// </summary>
		private bool WillWinTrick(CobraPlayer player, IRegionObject ccv, List<IRegionObject> tableCards) {
			ClassicCard cc = (ClassicCard)ccv.GetData();
			IRegionObject firstCardItem = tableCards.Count > 0 ? tableCards[0] : null;
			ClassicCard firstCard = firstCardItem == null ? null : (ClassicCard)firstCardItem.GetData();
		    IRegionObject winningCardItem = ManillenUtil.CalculateWinningCard(tableCards, trumpSuit);
			ClassicCard winningCard = (ClassicCard)winningCardItem.GetData();

			// Last to play: the trick is won if a teammate already holds it or the card beats the
			// current winner.
			if (tableCards.Count == 3) {
				if (game.CGManager.AreTeamMates(winningCardItem.GetOwner(), player) || ManillenUtil.IsCardHigher(cc, winningCard, trumpSuit)) {
				    return true;
			    }
				return false;
			} else if (tableCards.Count == 2 || tableCards.Count == 1) {
				if (game.CGManager.AreTeamMates(winningCardItem.GetOwner(), player) || ManillenUtil.IsCardHigher(cc, winningCard, trumpSuit)) {
					// trickBy is the card that would hold the trick. It is this card if it beats
					// the winner, otherwise the teammate's winning card.
					IRegionObject trickByItem = !ManillenUtil.IsCardHigher(cc, winningCard, trumpSuit) ? winningCardItem : ccv;
					ClassicCard trickBy = (ClassicCard)trickByItem.GetData();
					PlayerAIData nextPlayerData = players.Find(value => value.ID == game.CGManager.GetNextPlayerByTeams().Id());
					if (nextPlayerData != null) {
						// The list is sorted in descending order and the loop breaks after one
						// item, so only the next player's highest known lead-suit card is
						// compared. The trump loop below works the same way.
						var orderedCertain = nextPlayerData.CertainCards.FindAll(value => ((ClassicCard)value).Suit == firstCard.Suit).OrderByDescending(v => ((ClassicCard)v).InternalValue);
						foreach (ClassicCard item in orderedCertain) {
							if (ManillenUtil.IsCardHigher(item, trickBy, trumpSuit)) {
								return false;
							} else break;
						}
						var orderedCertainTrump = nextPlayerData.CertainCards.FindAll((v) => ((ClassicCard)v).Suit == trumpSuit).OrderByDescending(v => ((ClassicCard)v).InternalValue);
						foreach (ClassicCard item in orderedCertainTrump) {
							if (ManillenUtil.IsCardHigher(item, trickBy, trumpSuit)) {
								return false;
							} else break;
						}
						// Every unplayed lead-suit card that beats trickBy must be known absent
						// from the next player. The scan stops at the first card that does not
						// beat it. If the two highest unplayed lead-suit cards beat trickBy and
						// the third does not, both of the first two must be in CertainNotCards.
						IOrderedEnumerable<IRegionObject> orderedTotalUnplayedCards = GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == firstCard.Suit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue);
						foreach (IRegionObject item in orderedTotalUnplayedCards) {
							if (ManillenUtil.IsCardHigher((ClassicCard)item.GetData(), trickBy, trumpSuit)) {
								if (!nextPlayerData.CertainNotCards.Contains(item.GetData())) {
									return false;
								}
							} else break;
						}
						IOrderedEnumerable<IRegionObject> orderedTotalTrumpUnplayedCards = GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == trumpSuit).OrderByDescending(v => ((ClassicCard)v.GetData()).InternalValue);
						foreach (IRegionObject item in orderedTotalTrumpUnplayedCards) {
							if (ManillenUtil.IsCardHigher((ClassicCard)item.GetData(), trickBy, trumpSuit)) {
								if (!nextPlayerData.CertainNotCards.Contains(item.GetData())) {
									return false;
								}
							} else break;
						}
						// True only when no check found a possible overtaker in the next player's
						// hand.
						return true;
					}
					// With no record for the next player yet, the trick is not counted as won.
					return false;
			    }
			    return false;
			}
			
			// Any other table size returns false.
			return false;
		}
		
		private bool OpponentsHaveHigherCard(CobraPlayer p, IRegionObject ccv) {
			ClassicCard cc = (ClassicCard)ccv.GetData();
			// Returns false for a card that has already been played. Otherwise, the first record
			// from the other team makes the result DoOpponentsHaveHigherCard, and the result is
			// false when no such record exists yet.
			if (!GetUnplayedCards().Contains(ccv)) return false;
			foreach (PlayerAIData data in players) {
				if (!game.CGManager.AreTeamMates(ccv.GetOwner(), game.CGManager.GetPlayerById(data.ID))) {
					return DoOpponentsHaveHigherCard(p, cc);
				}
			}
			return false;
		}
		
		private IRegionObject GetRenongCard(List<IRegionObject> cards) {
			// Suits are tried in shuffled order and trump is skipped. The result is the card of
			// the first suit in which the list holds exactly one card, or null.
			List<SUIT> suits = new List<SUIT>() {SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES};
			suits.Shuffle();
			foreach (SUIT suit in suits) {
				if (suit == trumpSuit) continue;
				if (cards.Count((v) => ((ClassicCard)v.GetData()).Suit == suit) == 1) {
					return cards.Find((v) => ((ClassicCard)v.GetData()).Suit == suit);
				}
			}
			return null;
		}
		
		private int CountSuit(SUIT s) {
			// Counts unplayed cards of the suit, including those in the player's own hand.
			return GetUnplayedCards().Count((value) => ((ClassicCard)value.GetData()).Suit == s);
		}
		
		/// <summary>
		/// Returns the first record whose known trumps exceed half of the unplayed trumps. With 5
		/// left, 3 known gives 3 &gt; 2.5 and qualifies. With 4 left, 2 known does not.
		/// </summary>
		private PlayerAIData TrumpsBoss() {
			int trumpsLeft = CountSuit(trumpSuit);
			foreach (PlayerAIData data in players) {
				if (data.CertainCards.Count((value) => ((ClassicCard)value).Suit == trumpSuit) > trumpsLeft / 2f) {
					return data;
				}
			}
			return null;
		}
		
		//really important for the AI :D
		private void ProcessUnplayedCards() {
			// Waits until all four players have records, because the deduction needs every other
			// player's negatives.
			if (players.Count != 4) return;
			//loop every unplayedcard. check if there are 3 other players certain they don't have the card. If so, the card has to be at the 4th player
			foreach (PlayerAIData p in players) {
				foreach(IRegionObject ro in GetUnplayedCards()) {
					bool hasToBeCard = true;
					foreach (PlayerAIData op in players) {
						if (p.ID == op.ID) continue;
						// A single other player who is not certain to lack the card, or who is
						// certain to hold it, blocks the deduction.
						if (!op.CertainNotCards.Contains(ro.GetData()) || op.CertainCards.Contains(ro.GetData())) {
							hasToBeCard = false;
						}
					}
					if (hasToBeCard && !p.CertainCards.Contains(ro.GetData())) p.CertainCards.Add(ro.GetData());
				}
			}
			//loop every player. If a player is certain it has a card, remove it from other player's Notcertains
			foreach (PlayerAIData p in players) {
				foreach (ClassicCard card in p.CertainCards) {
					foreach (PlayerAIData op in players) {
						op.CertainNotCards.Remove(card);
					}
				}
			}
		}
		
		/// <summary>
		/// A teammate known to hold the card gives false. Any other record known to hold it gives
		/// true, so list order decides if both are present. Without such a record, the answer is
		/// true only if both teammates are known to lack the card.
		/// </summary>
		private bool DoOpponentsHaveCard(CobraPlayer p, SUIT suit, int rank) {
			foreach (PlayerAIData data in players) {
				if (game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(data.ID)) && data.CertainCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					return false;
				}
				if (data.CertainCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					return true;
				}
			}
			//if both team mates are certain they don't have the card, an opponent has to have it
			int certainWhoHasNothing = 0;
			foreach (PlayerAIData data in players) {
				if (!game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(data.ID))) continue;
				if (data.CertainNotCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					certainWhoHasNothing++;
				}
			}
			if (certainWhoHasNothing == 2) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// True when DoOpponentsHaveCard places any unplayed card of the suit on the other team.
		/// The scan does not stop early.
		/// </summary>
		private bool DoOpponentsHaveAnyCard(CobraPlayer p, SUIT suit) {
			bool returnValue = false;
			GetUnplayedCards().FindAll(value => ((ClassicCard)value.GetData()).Suit == suit).ForEach(value => { if (DoOpponentsHaveCard(p, suit, ((ClassicCard)value.GetData()).Rank)) returnValue = true;});
			return returnValue;
		}
		
		/// <summary>
		/// The mirror of DoOpponentsHaveCard. A known opponent holder gives false, a known teammate
		/// holder gives true, and otherwise both opponents must be known to lack the card.
		/// </summary>
		private bool DoWeHaveCard(CobraPlayer p, SUIT suit, int rank) {
			foreach (PlayerAIData data in players) {
				if (!game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(data.ID)) && data.CertainCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					return false;
				}
				if (data.CertainCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					return true;
				}
			}
			//if all the opponents are certain they don't have the card, but the last person isn't, then it has to be him
			int certainWhoHasNothing = 0;
			foreach (PlayerAIData data in players) {
				if (game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(data.ID))) continue;
				if (data.CertainNotCards.Count((value) => ((ClassicCard)value).Suit == suit && ((ClassicCard)value).Rank == rank) > 0) {
					certainWhoHasNothing++;
				}
			}
			if (certainWhoHasNothing == 2) {
				return true;
			}
			return false;
		}
		
		//finds out if the opponents have a certain card higher than this card
		private bool DoOpponentsHaveHigherCard(CobraPlayer p, ClassicCard cc) {
			// Unknown cards count against this team. The result is false only when DoWeHaveCard
			// places every higher unplayed card of the suit on this team. If the two higher
			// unplayed cards are one that the team is known to hold and one that is unknown, the
			// result is true.
			foreach (IRegionObject ro in GetUnplayedCards().FindAll((v) => ((ClassicCard)v.GetData()).Suit == cc.Suit && ((ClassicCard)v.GetData()).InternalValue > cc.InternalValue)) {
				if (!DoWeHaveCard(p, ((ClassicCard)ro.GetData()).Suit, ((ClassicCard)ro.GetData()).Rank)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The first record that is a teammate but not p. Null until the partner has a record.
		/// </summary>
		private PlayerAIData GetMate(CobraPlayer p) {
			foreach (PlayerAIData data in players) {
				if (game.CGManager.AreTeamMates(p.Id(), data.ID) && data.ID != p.Id()) {
					return data;
				}
			}
			return null;
		}
		
		private List<IRegionObject> GetUnplayedCards() {
			// A fresh list on every call, so callers can filter it freely. List.Remove drops the
			// first matching entry.
			List<IRegionObject> cards = new List<IRegionObject>(deck);
			foreach (IRegionObject card in playedCards) {
				cards.Remove(card);
			}
			return cards;
		}
	    
	    protected PlayerAIData GetManilleCobraPlayerByID(int id) {
		    PlayerAIData data = players.Find((value) => value.ID == id);
		    // Records are created on first lookup, so any ID passed in joins players and counts
		    // toward the four-record check.
		    if (data == null) {
				data = new PlayerAIData(id);
			    players.Add(data);
		    }
		    return data;
	    }
		
		public virtual SUIT ChooseTrumps(List<IRegionObject> pCards) {
			List<IRegionObject> cards = new List<IRegionObject>(pCards);
			SUIT chosenSuit = SUIT.NONE;

			// Counts the distinct suits in the hand.
			int differentSuits = cards.GroupBy((value) => ((ClassicCard)value.GetData()).Suit).ToList().Count;
			Dictionary<SUIT, int> winningTricks = new Dictionary<SUIT, int>() {
				{SUIT.CLUBS, CountWinningTricksForSuit(SUIT.CLUBS, cards)},
				{SUIT.DIAMONDS, CountWinningTricksForSuit(SUIT.DIAMONDS, cards)},
				{SUIT.HEARTS, CountWinningTricksForSuit(SUIT.HEARTS, cards)},
				{SUIT.SPADES, CountWinningTricksForSuit(SUIT.SPADES, cards)}
			};

			//dont pass if all suits are represented and there's a trump that wins 4 tricks
			if (differentSuits >= 3 && winningTricks.Values.Sum() >= 4) {
				// When at least three suits are present, the winning-trick counts sum to 4 or
				// more, and at least three suits would win a trick, SUIT.NONE is returned.
				if (winningTricks.Values.ToList().FindAll((value) => value > 0).Count >= 3) {
					return SUIT.NONE;
				}
			}

			//count suits, of wich type am I the master?
			if (winningTricks.Values.ToList().FindAll((value) => value > 0).Count > 0) {
				// Picks the suit with the most counted winning tricks. On ties, the first key
				// reached keeps the choice because only a strictly larger count replaces it.
				SUIT butwhichone = SUIT.NONE;
				int highestValue = -1;
				foreach (SUIT key in winningTricks.Keys) {
					if (winningTricks[key] > highestValue) {
						highestValue = winningTricks[key];
						butwhichone = key;
					}
				}
				return butwhichone;
			} else {
				//just look which type has most cards
				int maxCount = 0;
				// No suit wins any trick, so the suit with the most cards is chosen, the first
				// group reached winning ties. An empty hand returns SUIT.NONE.
				int count;
				cards.GroupBy((value) => ((ClassicCard)value.GetData()).Suit).ToList().ForEach((value) => {
					count = value.ToList().Count;
					if (count > maxCount) {
						maxCount = count;
						chosenSuit = ((ClassicCard)(value.First().GetData())).Suit;
					}
				});
				return chosenSuit;
		    }
		}

		/// <summary>
		/// Counts how many of the held cards in the suit no outside card can overtake. Each lower
		/// held card is paired with the cheapest outside card above it and discarded. Holding 7, 6
		/// and 2 leaves outside values 3, 4 and 5 above 2. Card 2 pairs with 3, and 6 has nothing
		/// above it, so the result is 2.
		/// </summary>
		private int CountWinningTricksForSuit(SUIT suit, List<IRegionObject> pCards) {
			var cards = new List<IRegionObject>(pCards);
			cards = cards.FindAll((value) => ((ClassicCard)value.GetData()).Suit == suit);
			int count = cards.Count;
			if (count == 0) return 0;
			cards = cards.OrderBy((value) => ((ClassicCard)value.GetData()).InternalValue).ToList();
			// The values 0 through 7 are the possible InternalValue entries. After the held values
			// are removed, what remains is held by others.
			List<int> ints = new List<int>() {0, 1, 2, 3, 4, 5, 6, 7};
			foreach (IRegionObject card in cards) {
				ints.Remove(((ClassicCard)card.GetData()).InternalValue);
			}
			// Outside values below the lowest held card can never overtake any held card, so they
			// are dropped.
			ints = ints.FindAll((value) => value > ((ClassicCard)cards[0].GetData()).InternalValue);
			var pcards = new List<IRegionObject>(cards);
			foreach (IRegionObject card in pcards) {
				// Held cards come in ascending order. Once one has no outside card above it, no
				// higher card can have one either, so the loop ends.
				if (ints.Count(value => value > ((ClassicCard)card.GetData()).InternalValue) == 0) break;
				var cardInts = ints.FindAll(value => value > ((ClassicCard)card.GetData()).InternalValue);
				cardInts.Sort();
				if (cardInts.Count > 0) {
					int intValue = cardInts[0];
					ints.Remove(intValue);
					cards.Remove(card);
				}
			}
			// The held cards left unpaired are the expected winning tricks.
			return cards.Count;
		}
	}
}
