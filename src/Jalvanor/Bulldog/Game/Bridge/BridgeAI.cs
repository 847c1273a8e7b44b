/*
 * Plays and bids for computer-controlled bridge seats by keeping two lists per player: cards known
 * to be held and cards known not to be held. SetDeck, SetBridgeBid and SetLeader supply the card
 * pool, the contract and the leader. CheckOwnHands seeds a player's lists from their hand, and
 * CardThrownByPlayer records each table card, infers voids and shortness from how the player
 * followed, then runs a deduction pass. GetCardToPlay reads those lists, the unplayed pool (deck
 * minus played cards) and the trump suit from the stored bid, so SetBridgeBid must come before any
 * card play. GetBidSelection works apart from this: it derives per-suit length and points from a
 * hand and picks an opening or a response to the partner's highest bid.
 */
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Bulldog.Game.Bridge.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Bridge
{
    /// <summary>
    /// Player knowledge entries are created on first lookup by id, so the players list grows as
    /// seats are queried; the deduction in ProcessUnplayedCards waits until it holds four.
    /// </summary>
    public class BridgeAI : IAIBehaviour
    {
        /// <summary>
        /// One knowledge entry per player id, in order of first lookup; DoOpponentsHaveCard and
        /// DoWeHaveCard scan it in this order, so the first entry that lists a card decides their
        /// answer.
        /// </summary>
        private List<PlayerAIData> players = new List<PlayerAIData>();
        /// <summary>
        /// Copy of the full card pool from SetDeck; minus playedCards it gives the unplayed cards
        /// used by most play decisions, including cards still in every hand.
        /// </summary>
        private List<IRegionObject> deck = new List<IRegionObject>();
        /// <summary>
        /// Cards seen reaching the table, each added once.
        /// </summary>
        private List<IRegionObject> playedCards = new List<IRegionObject>();

        private BridgeGame game;
        /// <summary>
        /// Contract whose Suit is the trump suit, SUIT.NONE when it has no suit; null until
        /// SetBridgeBid, and card play dereferences it.
        /// </summary>
        private BridgeBid bid;
        /// <summary>
        /// Knowledge entry of the player given to SetLeader; GetCardToPlay compares its ID with the
        /// acting player's team, so it must be set before the lead decisions that read it.
        /// </summary>
        private PlayerAIData leader;
        /// <summary>
        /// Passed to BridgeUtil.IsTeamVulnerable when bids are scored.
        /// </summary>
        private int vulnerableStatus;

        public BridgeAI(BridgeGame game)
        {
            this.game = game;
        }

        public void ResetAI()
        {
            // Entries are rebuilt lazily by later lookups; the leader field is left as it is.
            players.Clear();
            deck.Clear();
            playedCards.Clear();
            bid = null;
            vulnerableStatus = 0;
        }

        public void SetBridgeBid(BridgeBid b)
        {
            this.bid = b;
        }

        public void SetLeader(CobraPlayer p)
        {
            leader = GetBridgeCobraPlayerByID(p.Id());
        }

        public void SetDeck(List<IRegionObject> d)
        {
            // Copies the given list so later changes to the caller's list do not alter the pool.
            deck = new List<IRegionObject>();
            foreach (var c in d)
            {
                deck.Add(c);
            }
        }

        public void SetVulnerableStatus(int status)
        {
             vulnerableStatus = status;
        }

        /// <summary>
        /// Marks every card in p's hand region as held and every other pool card as not held,
        /// skipping cards already in either list. The hand loop must run first: the pool loop skips
        /// cards already listed as held, so hand cards are not also marked not held; swapped, they
        /// would land in the not-held list and the hand loop would then skip them.
        /// </summary>
        public void CheckOwnHands(CobraPlayer p)
        {
        	foreach (var c in game.CGManager.GetRegion(p, "hand").GetRegionObjectList())
			{
                PlayerAIData aiPlayer = GetBridgeCobraPlayerByID(p.Id());

				if (!aiPlayer.CertainCards.Contains(c.GetData()) && !aiPlayer.CertainNotCards.Contains(c.GetData()))
                {
					aiPlayer.CertainCards.Add(c.GetData());
                }
			}

			foreach (var c in deck)
			{
                PlayerAIData aiPlayer = GetBridgeCobraPlayerByID(p.Id());

				if (!aiPlayer.CertainNotCards.Contains(c.GetData()) && !aiPlayer.CertainCards.Contains(c.GetData()))
                {
					aiPlayer.CertainNotCards.Add(c.GetData());
                }
			}
        }

        /// <summary>
        /// Updates knowledge after p's card reaches a region; only the table region is handled. The
        /// card is treated as already in the table list, so tableCards[0] is the led card and the
        /// winner includes it. A lead teaches nothing; a follower's choice marks groups of unplayed
        /// cards as not held by p. After that, the played card is dropped from every list and the
        /// deduction pass runs.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject card, CobraPlayer p, IRegion region)
        {
			if (region.GetData().Id != "table")
			{
				return;
			}

			// Guard keeps a repeated notification from adding the card twice.
			if (!playedCards.Contains(card))
            {
				playedCards.Add(card);
            }

			List<IRegionObject> tableCards = region.GetRegionObjectList();

			ClassicCard cc = (ClassicCard) card.GetData();
			IRegionObject firstCardObject = tableCards[0];
			ClassicCard firstCard = (ClassicCard) firstCardObject.GetData();

			// Winner so far under the contract's trumps; if p's card now leads, this is that card.
			IRegionObject winningCardObject = BridgeUtil.CalculateWinningCard(tableCards, bid.Suit);
			ClassicCard winningCard = (ClassicCard) winningCardObject.GetData();

			PlayerAIData player = GetBridgeCobraPlayerByID(p.Id());

			if (tableCards.Count > 1)
			{
				// p followed suit.
				if (cc.Suit == firstCard.Suit)
				{
                    // A card that takes the lead tells nothing about what else p holds.
                    if (BridgeUtil.IsCardHigher(cc, winningCard, bid.Suit))
					{
						// Doesn't matter
					}
                    else if (!game.CGManager.AreTeamMates(p, winningCardObject.GetOwner()))
					{
						// Following low under an opponent's trump winner reveals nothing.
						if (winningCard.Suit == bid.Suit)
						{
						}
						else
                        {
							// p followed below an opponent's plain-suit winner, so p is marked as
							// not holding any unplayed card of the led suit that outranks it.
							// Example: winner valued 10, p followed with 4; unplayed cards of that
							// suit valued 11 and up join p's not-held list.
							GetUnplayedCards().FindAll(new System.Predicate<IRegionObject>((value) => ((((ClassicCard) value.GetData()).Suit == firstCard.Suit && ((ClassicCard) value.GetData()).InternalValue > winningCard.InternalValue)))).ForEach(value => {if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
                        }
					}
				}
				else
				{
					// p did not follow, so every unplayed card of the led suit is marked not held:
					// p is void there.
					GetUnplayedCards().FindAll(new System.Predicate<IRegionObject>((value) => ((ClassicCard) value.GetData()).Suit == firstCard.Suit)).ForEach(value => {if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});

					// p discarded rather than trumped.
					if (cc.Suit != bid.Suit)
					{
                        // With a teammate winning the discard says nothing; with an opponent
                        // winning, p is taken to lack a trump that would beat it.
                        if (game.CGManager.AreTeamMates(card.GetOwner(), winningCardObject.GetOwner()))
						{
							// Doesn't matter
						}
						else
						{
							// Trump winner: only higher unplayed trumps are excluded; plain-suit
							// winner: every unplayed trump is excluded.
							if (winningCard.Suit == bid.Suit)
							{
								GetUnplayedCards().FindAll(new System.Predicate<IRegionObject>((value) => ((((ClassicCard) value.GetData()).Suit == bid.Suit && ((ClassicCard) value.GetData()).InternalValue > winningCard.InternalValue)))).ForEach(value => {if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
							}
							else
                            {
								GetUnplayedCards().FindAll(new System.Predicate<IRegionObject>((value) => ((ClassicCard) value.GetData()).Suit == bid.Suit)).ForEach(value => {if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
                            }
						}
					}
                    else if (game.CGManager.AreTeamMates(card.GetOwner(), winningCardObject.GetOwner()))
					{
				            // p trumped while a teammate's card still beats that trump, and is
				            // then marked as holding no unplayed card outside the trump suit.
				            if (BridgeUtil.IsCardHigher(winningCard, cc, bid.Suit))
				            {
				                GetUnplayedCards().FindAll(new System.Predicate<IRegionObject>((value) => (!(((ClassicCard) value.GetData()).Suit == bid.Suit)))).ForEach(value => {if (!player.CertainNotCards.Contains(value.GetData())) player.CertainNotCards.Add(value.GetData());});
				            }
					}
			    }
			}

			// The played card is out of play, so it leaves every player's held and not-held lists.
			foreach (PlayerAIData aiPlayer in players)
			{
				aiPlayer.CertainCards.Remove(card.GetData());
				aiPlayer.CertainNotCards.Remove(card.GetData());
			}

			// Runs after the lists change so new exclusions can place cards with their only
			// possible holder.
			ProcessUnplayedCards();
        }

        /// <summary>
        /// Chooses p's card for a trick in the table region, or null for any other region. Only
        /// legal cards from BridgeUtil.GetPossibleCardsToPlay are returned; an empty table means p
        /// is leading, otherwise following. Needs the contract set, and leading may also read the
        /// leader field.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region)
        {
			if (region.GetData().Id != "table")
				return null;

			SUIT trumpSuit = bid.Suit;
		    List<IRegionObject> tableCards = region.GetRegionObjectList();
		    List<IRegionObject> possibleCardsToPlay = BridgeUtil.GetPossibleCardsToPlay(game.CCGManager, trumpSuit, p, tableCards);

		    PlayerAIData aiPlayer = GetBridgeCobraPlayerByID(p.Id());

			if (tableCards.Count  == 0)
			{
                bool renouceRevealed = false;

			    // Trumps remain anywhere in the unplayed pool, hands included.
			    bool trumpsLeft = CountSuit(trumpSuit) > 0;
			    // Trump leads are only considered when p is known to hold a trump.
			    bool checkForRenounceRev = trumpsLeft && aiPlayer.CertainCards.Count(v => ((ClassicCard) v).Suit == trumpSuit) > 0;
			    if (checkForRenounceRev)
			    {
			        // Player known to hold more than half the unplayed trumps, or null.
			        PlayerAIData trumpLeader = Leader();

			        if (trumpLeader != null)
			        {
			            if (game.CGManager.AreTeamMates(trumpLeader.ID, aiPlayer.ID))
			            {
			                // With trump control on p's side and some unplayed trump proven with
			                // an opponent, lead the highest legal trump; Find on the descending
			                // list yields the top trump.
			                if (DoOpponentsHaveAnyCard(p, trumpSuit))
			                {
			                    IRegionObject cardToPlay =
			                        possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList()
			                            .Find(v => ((ClassicCard) v.GetData()).Suit == trumpSuit);
			                    return cardToPlay;
			                }
			            }
			            else
			            {
			                // Opponents control trumps.
			                renouceRevealed = true;
                        }
			        }
			        else
			        {
			            // No one controls trumps: if the leader field's player is on p's team,
			            // lead the highest trump.
			            if (game.CGManager.AreTeamMates(leader.ID, aiPlayer.ID))
			            {
			                IRegionObject cardToPlay =
			                    possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList()
			                        .Find(v => ((ClassicCard) v.GetData()).Suit == trumpSuit);
			                return cardToPlay;
			            }

			            // Otherwise try a singleton in a side suit.
			            IRegionObject renonceCard = GetRenongCard(possibleCardsToPlay);

			            if (renonceCard != null)
			            {
			                // A rank 13 singleton is held back when an opponent is proven to hold
			                // rank 1 of that suit; the side-suit plan below is then tried.
			                if (((ClassicCard) renonceCard.GetData()).Rank == 13 &&
			                    DoOpponentsHaveCard(p, ((ClassicCard) renonceCard.GetData()).Suit, 1))
			                {
			                    renouceRevealed = true;
			                }
			                else
			                {
			                    return renonceCard;
			                }
			            }
			        }
			    }
			    else if (trumpsLeft)
			    {
			        // Trumps remain but p holds no known trump: go to the side-suit plan.
			        renouceRevealed = true;
			    }

			    if (renouceRevealed)
			    {
			        // When p's partner is the leader field's player, lead p's lowest card in a
			        // suit where some player outside p's team has no known cards and the partner
			        // is known to hold one; Last on the descending order is the lowest.
			        if (game.CGManager.AreTeamMates(leader.ID, aiPlayer.ID) && leader.ID != aiPlayer.ID)
			        {
			            foreach (var card in possibleCardsToPlay)
			            {
			                ClassicCard cc = (ClassicCard) card.GetData();

			                foreach (PlayerAIData ai in players)
			                {
			                    if (!game.CGManager.AreTeamMates(aiPlayer.ID, ai.ID) && ai.CertainCards.Count(value => ((ClassicCard) value).Suit == cc.Suit) == 0)
			                    {
									PlayerAIData mate = GetMate(p);
									if (mate != null && mate.CertainCards.Count(value => ((ClassicCard) value).Suit == cc.Suit) != 0)
									{
										IRegionObject cardToReturn = possibleCardsToPlay
			                            .FindAll(v => ((ClassicCard) v.GetData()).Suit == cc.Suit).OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue).Last();

										return cardToReturn;
			                        }
			                    }

						    }
			        	}
					}
				}

			    {
			        // Lead the highest card of a side suit when every higher unplayed card of it
			        // is proven on p's side, or none remains.
			        foreach (var card in possibleCardsToPlay.FindAll(v => ((ClassicCard)v.GetData()).Suit != trumpSuit))
			        {
			            ClassicCard cc = (ClassicCard)card.GetData();

			            if (!DoOpponentsHaveHigherCard(p, cc))
			            {
			                IRegionObject cardToPlay = possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList().Find(v => ((ClassicCard)v.GetData()).Suit == cc.Suit);

			                return cardToPlay;
			            }
			        }

			        // Same test for trumps.
			        foreach (var card in possibleCardsToPlay.FindAll(v => ((ClassicCard)v.GetData()).Suit == trumpSuit))
			        {
			            ClassicCard cc = (ClassicCard)card.GetData();

			            if (!DoOpponentsHaveHigherCard(p, cc))
			            {
			                IRegionObject cardToPlay = possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList().Find(v => ((ClassicCard)v.GetData()).Suit == trumpSuit);

			                return cardToPlay;
			            }
			        }

			        // Then suits where the partner is known to hold such a top card, leading p's
			        // highest in that suit; the null check skips suits p cannot play.
			        PlayerAIData mate = GetMate(p);
			        if (mate != null)
			        {
			            foreach (var card in mate.CertainCards.FindAll(v => ((ClassicCard) v).Suit != trumpSuit))
			            {
			                ClassicCard cc = (ClassicCard) card;

			                if (!DoOpponentsHaveHigherCard(p, cc))
			                {
			                    IRegionObject cardToPlay = possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList().Find(v => ((ClassicCard)v.GetData()).Suit == cc.Suit);

			                    if (cardToPlay != null)
			                    {
			                        return cardToPlay;
			                    }
			                }
			            }

			            foreach (var card in mate.CertainCards.FindAll(v => ((ClassicCard) v).Suit == trumpSuit))
			            {
			                ClassicCard cc = (ClassicCard) card;

			                if (!DoOpponentsHaveHigherCard(p, cc))
			                {
			                    IRegionObject cardToPlay = possibleCardsToPlay.OrderByDescending(x => ((ClassicCard) x.GetData()).InternalValue).ToList().Find(v => ((ClassicCard)v.GetData()).Suit == cc.Suit);

			                    if (cardToPlay != null)
			                    {
			                        return cardToPlay;
			                    }
			                }
			            }
			        }

			        // Fallback: lowest card of p's longest legal suit. The shuffle randomises
			        // ties, since only a strictly greater count replaces the pick. Example: order
			        // spades, hearts, clubs, diamonds with four spades, four hearts, two clubs
			        // picks spades, as hearts' four is not greater.
			        List<SUIT> suitList = new List<SUIT>();

			        suitList.Add(SUIT.CLUBS);
			        suitList.Add(SUIT.DIAMONDS);
			        suitList.Add(SUIT.HEARTS);
			        suitList.Add(SUIT.SPADES);

			        suitList.Shuffle();

			        int maxCount = 0;
			        SUIT maxSuit = SUIT.NONE;

			        foreach (SUIT s in suitList)
			        {
			            int count = possibleCardsToPlay.Count(v => ((ClassicCard) v.GetData()).Suit == s);
			            if (count > maxCount)
			            {
			                maxCount = count;
			                maxSuit = s;
			            }
			        }

			        return possibleCardsToPlay.FindAll(v => ((ClassicCard) v.GetData()).Suit == maxSuit)
			            .OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue).Last();
			    }
			}
			else
            {
				// Following: the led card, current winner, whether p can follow, and whether p's
				// side is winning.
				ClassicCard firstCard = (ClassicCard) tableCards[0].GetData();
				IRegionObject winningCardObject = BridgeUtil.CalculateWinningCard(tableCards, bid.Suit);
				bool haveSameSuitCard = possibleCardsToPlay.Count(v => ((ClassicCard) v.GetData()).Suit == firstCard.Suit) > 0;
				bool teamWinning = game.CGManager.AreTeamMates(winningCardObject.GetOwner(), p);

				if (haveSameSuitCard)
				{
					// Trump lead with p's side ahead: walk legal cards from highest, returning the
					// first one OpponentsHaveHigherCard reports true for, else the lowest card.
					if (firstCard.Suit == bid.Suit && teamWinning)
				   	{
					    foreach (var card in possibleCardsToPlay.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue))
					    {
					        if (OpponentsHaveHigherCard(p,card))
					        {
					            return card;
					        }
                        }
					    return possibleCardsToPlay.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue).Last();
				    }

					// Otherwise play the cheapest card WillWinTrick accepts, or the lowest card if
					// none.
					possibleCardsToPlay = possibleCardsToPlay.OrderBy(v => ((ClassicCard) v.GetData()).InternalValue).ToList();

					foreach (IRegionObject im in possibleCardsToPlay)
					{
					    if (WillWinTrick(p, im, tableCards))
					    {
					        return im;
					    }
					}

					return possibleCardsToPlay.First();
				}

				// p cannot follow; these are the trumps p may play.
				List<IRegionObject> cardOfTrumpSuit = possibleCardsToPlay.FindAll(v => ((ClassicCard) v.GetData()).Suit == bid.Suit);
				bool haveTrumpCard = cardOfTrumpSuit.Count > 0;
				bool checkForRenounceRev = !teamWinning;


				// Opponents winning and p can ruff: lowest trump that surely wins; if the winner
				// is already a trump, the lowest legal card; else the lowest trump.
				if (haveTrumpCard && checkForRenounceRev)
				{
					cardOfTrumpSuit = cardOfTrumpSuit.OrderBy(v => ((ClassicCard)v.GetData()).InternalValue).ToList();

					foreach (IRegionObject im in cardOfTrumpSuit)
					{
					    if (WillWinTrick(p, im, tableCards))
					    {
					        DebugConsole.Log("BridgeAI ::GetCardToPlayForPlayer:: Will definitly win trick with card :: " + im);
					        return im;
					    }
					}

					if ((((ClassicCard) winningCardObject.GetData()).Suit == trumpSuit))
					{
					    IRegionObject winCard = possibleCardsToPlay.OrderBy(
					        v => ((ClassicCard) v.GetData()).InternalValue).ToList().First();
					    DebugConsole.Log("BridgeAI :: GetCardToPlayForPlayer::The winningcard is already a trump card :: " + winCard);
					    return winCard;
					}

					DebugConsole.Log(
					    "BridgeAI :: GetCardToPlayForPlayer::We're not sure we're winning this trick, buying with lowest card :: " +
					        (cardOfTrumpSuit.First()));
					return cardOfTrumpSuit.First();
				}

				// Reached when p has no trump or p's side is already winning.
				if (!haveTrumpCard || !checkForRenounceRev)
				{
					// Prefer the lowest plain card WillWinTrick accepts, then the lowest of any
					// suit; with p's side ahead, WillWinTrick can accept a card that just leaves
					// the partner's win safe.
					foreach (IRegionObject im in possibleCardsToPlay.FindAll(v => ((ClassicCard) v.GetData()).Suit != trumpSuit)
					    .OrderBy(v => ((ClassicCard) v.GetData()).InternalValue).ToList())
					{
					    if (WillWinTrick(p, im, tableCards))
					    {
					        return im;
					    }
					}

					foreach (IRegionObject im in possibleCardsToPlay.OrderBy(v => ((ClassicCard) v.GetData()).InternalValue).ToList())
					{
					    if (WillWinTrick(p, im, tableCards))
					    {
					        return im;
					    }
					}

					// Holding trumps, discard a side-suit singleton unless it is rank 13 and p's
					// side is not proven to hold rank 1 of that suit.
					if (possibleCardsToPlay.Count(v => ((ClassicCard) v.GetData()).Suit == trumpSuit) > 0)
					{
					    IRegionObject renounceCard = GetRenongCard(possibleCardsToPlay);

					    if (renounceCard != null)
					    {
					        ClassicCard cc = (ClassicCard) renounceCard.GetData();
					        if (cc.Rank != 13 || DoWeHaveCard(p, cc.Suit, 1))
					        {
					            return renounceCard;
					        }
					    }
					}
				}

				// Last resort: lowest plain card, or the lowest card when only trumps are legal.
				List<IRegionObject> notTrumpCards = possibleCardsToPlay.FindAll(v => ((ClassicCard) v.GetData()).Suit != trumpSuit);
				var highestNotTrumpCards = notTrumpCards.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue).ToList();
				if (highestNotTrumpCards.Count > 0)
				{
					return highestNotTrumpCards.Last();
				}

				return possibleCardsToPlay.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue).Last();
			}
        }

		/// <summary>
		/// Reports whether ccv leaves p's side surely winning. Playing fourth, it wins when a
		/// teammate leads or ccv beats the winner. Playing second or third, it finds the card then
		/// winning and checks only the next player: false if that player is unknown, has a higher
		/// known led-suit card or trump, or is not proven to lack some higher unplayed card of
		/// those suits. Other table sizes give false.
		/// </summary>
		bool WillWinTrick(CobraPlayer player, IRegionObject ccv, List<IRegionObject> tableCards)
		{
			SUIT trumpSuit = bid.Suit;
			ClassicCard cc = (ClassicCard) ccv.GetData();
			IRegionObject firstCardOitect = tableCards.Count > 0 ? tableCards[0] : null;
			ClassicCard firstCard = firstCardOitect == null ? null : (ClassicCard) firstCardOitect.GetData();
			IRegionObject winningCardObject = BridgeUtil.CalculateWinningCard(tableCards, trumpSuit);
			ClassicCard winningCard = (ClassicCard) winningCardObject.GetData();

			if (tableCards.Count == 3)
			{
                if (game.CGManager.AreTeamMates(winningCardObject.GetOwner(), player) || BridgeUtil.IsCardHigher(cc, winningCard, trumpSuit))
				{
					return true;
				}

				return false;
			}

			if (tableCards.Count == 2 || tableCards.Count == 1)
            {
                if (game.CGManager.AreTeamMates(winningCardObject.GetOwner(), player) || BridgeUtil.IsCardHigher(cc, winningCard, trumpSuit))
				{
                    // Card winning after ccv: the current winner if ccv does not beat it, else
                    // ccv.
                    IRegionObject cardToCheck = !BridgeUtil.IsCardHigher(cc, winningCard, trumpSuit)
                        ? winningCardObject
                        : ccv;
					ClassicCard cardToCheckClassicCard = (ClassicCard) cardToCheck.GetData();

					// Next player by team order, as a knowledge entry if one exists.
					PlayerAIData nextPlayer = players.Find(value => value.ID == game.CGManager.GetNextPlayerByTeams().Id());

					if (nextPlayer != null)
					{
						List<RegionObjectBase> sameSuitCards = nextPlayer.CertainCards.FindAll(v => ((ClassicCard) v).Suit == firstCard.Suit);
						// Only the highest known card matters, hence the break after one
						// comparison.
						foreach (ClassicCard v in sameSuitCards.OrderByDescending(v => ((ClassicCard) v).InternalValue))
						{
							if (BridgeUtil.IsCardHigher(v, cardToCheckClassicCard, trumpSuit))
							{
								return false;
							}
							break;
						}

						List<RegionObjectBase> trumpCards = nextPlayer.CertainCards.FindAll(v => ((ClassicCard) v).Suit == trumpSuit);
						foreach (ClassicCard v in trumpCards.OrderByDescending(v => ((ClassicCard) v).InternalValue))
						{
							if (BridgeUtil.IsCardHigher(v, cardToCheckClassicCard, trumpSuit))
							{
								return false;
							}
							break;
						}

						List<IRegionObject> unplayedSuitCards = GetUnplayedCards().FindAll(v => ((ClassicCard) v.GetData()).Suit == firstCard.Suit);
						// Sorted highest first, so the scan stops at the first card not higher;
						// any higher card not proven absent from the next player makes the trick
						// unsafe. Example: target valued 9, unplayed 12, 11 and 5; if 11 is
						// missing from the next player's not-held list, false.
						foreach (IRegionObject v in unplayedSuitCards.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue))
						{
							if (BridgeUtil.IsCardHigher((ClassicCard) v.GetData(), cardToCheckClassicCard, trumpSuit))
							{
								if (!nextPlayer.CertainNotCards.Contains((ClassicCard) v.GetData()))
								{
									return false;
								}
							}
							else
                            {
								break;
                            }
						}

						List<IRegionObject> unplayedTrumpCards = GetUnplayedCards().FindAll(v => ((ClassicCard) v.GetData()).Suit == trumpSuit);
						foreach (IRegionObject v in unplayedTrumpCards.OrderByDescending(v => ((ClassicCard) v.GetData()).InternalValue))
						{
							if (BridgeUtil.IsCardHigher((ClassicCard) v.GetData(), cardToCheckClassicCard, trumpSuit))
							{
								if (!nextPlayer.CertainNotCards.Contains((ClassicCard) v.GetData()))
								{
									return false;
								}
							}
							else
                            {
								break;
                            }
						}
					}
                    else
                    {
						return false;
                    }

					return true;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Returns false for a card no longer unplayed. Otherwise, at the first player not on the
		/// card owner's team, it answers whether p's opponents are proven to hold a card of this
		/// suit and rank; if every entry is on the owner's team, false.
		/// </summary>
		bool OpponentsHaveHigherCard(CobraPlayer p, IRegionObject ccv)
		{
			ClassicCard cc = (ClassicCard) ccv.GetData();
			if (!GetUnplayedCards().Contains(ccv))
			{
				return false;
			}

			foreach (var aiPlayer in players)
			{
				if (!game.CGManager.AreTeamMates(ccv.GetOwner(), game.CGManager.GetPlayerById(aiPlayer.ID)))
				{
					return DoOpponentsHaveCard(p, cc.Suit, cc.Rank);
				}
			}

			return false;
		}

		/// <summary>
		/// Tells whether the exact card is proven to sit with p's opponents. The first entry
		/// listing it as held decides: p's team gives false, an opponent true. Without one, it is
		/// true only when exactly two entries on p's team list it as not held.
		/// </summary>
		bool DoOpponentsHaveCard(CobraPlayer p, SUIT suit, int rank)
		{
			foreach (PlayerAIData aiPlayer in players)
			{
                if (game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(aiPlayer.ID)))
                {
					if (aiPlayer.CertainCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
					{
						return false;
	                    }
                }
                else
                {
					if (aiPlayer.CertainCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
					{
						return true;
					}
                }
			}

			int knownNoCardPlayers = 0;

			foreach (PlayerAIData aiPlayer in players)
			{
				if (!game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(aiPlayer.ID)))
				{
					continue;
				}

				if (aiPlayer.CertainNotCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
				{
					knownNoCardPlayers++;
				}
			}

			return knownNoCardPlayers == 2;
		}

		/// <summary>
		/// True when any unplayed card of the suit is proven with p's opponents by
		/// DoOpponentsHaveCard.
		/// </summary>
		bool DoOpponentsHaveAnyCard(CobraPlayer p, SUIT suit)
		{
			bool returnValue = false;
			GetUnplayedCards().FindAll(value => ((ClassicCard) value.GetData()).Suit == suit).ForEach(value => {if (DoOpponentsHaveCard(p, suit, ((ClassicCard) value.GetData()).Rank)) returnValue = true;});

            return returnValue;
		}

		/// <summary>
		/// Mirror of DoOpponentsHaveCard for p's own team: the first held listing decides, else
		/// true when exactly two opponent entries list the card as not held.
		/// </summary>
		bool DoWeHaveCard(CobraPlayer p, SUIT suit, int rank)
		{
			foreach (PlayerAIData aiPlayer in players)
			{
                if (!game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(aiPlayer.ID)))
                {
					if (aiPlayer.CertainCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
					{
						return false;
                    }
                }
                else
                {
					if (aiPlayer.CertainCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
					{
						return true;
					}
                }
			}

			int knownNoCardPlayers = 0;

			foreach (PlayerAIData aiPlayer in players)
			{
				if (game.CGManager.AreTeamMates(p, game.CGManager.GetPlayerById(aiPlayer.ID)))
				{
					continue;
				}

				if (aiPlayer.CertainNotCards.Count(value => ((ClassicCard) value).Suit == suit && ((ClassicCard) value).Rank == rank) > 0)
				{
					knownNoCardPlayers++;
				}
			}

			return knownNoCardPlayers == 2;
		}

        /// <summary>
        /// True when an unplayed card of cc's suit with higher InternalValue is not proven on p's
        /// team; the unplayed pool includes p's hand, which counts as ours once listed as held.
        /// </summary>
        bool DoOpponentsHaveHigherCard(CobraPlayer p, ClassicCard cc)
		{
			foreach (IRegionObject card in GetUnplayedCards().FindAll(value => ((ClassicCard) value.GetData()).Suit == cc.Suit && ((ClassicCard) value.GetData()).InternalValue > cc.InternalValue))
			{
				if (!DoWeHaveCard(p, ((ClassicCard) card.GetData()).Suit, ((ClassicCard) card.GetData()).Rank))
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Entry for the first teammate GetTeamMatesByPlayer returns, created if new.
        /// </summary>
        PlayerAIData GetMate(CobraPlayer p)
		{
			CobraPlayer mate = game.CGManager.GetTeamMatesByPlayer(p).First().Player;

			if (mate != null)
			{
				return GetBridgeCobraPlayerByID(mate.Id());
			}

			return null;
		}

		/// <summary>
		/// Returns the only legal card of a side suit holding exactly one, trying non-trump suits
		/// in random order; null when no side suit has exactly one.
		/// </summary>
		IRegionObject GetRenongCard(List<IRegionObject> cards)
		{
			SUIT trump = bid.Suit;
			List<SUIT> suitList = new List<SUIT>();

			suitList.Add(SUIT.CLUBS);
			suitList.Add(SUIT.DIAMONDS);
			suitList.Add(SUIT.HEARTS);
			suitList.Add(SUIT.SPADES);

			suitList.Shuffle();

			foreach (SUIT suit in suitList)
			{
				if (suit == trump)
				{
					continue;
				}

				if (cards.Count(v => ((ClassicCard) v.GetData()).Suit == suit) == 1)
				{
					return cards.Find(v => ((ClassicCard) v.GetData()).Suit == suit);
				}
			}

			return null;
		}

        /// <summary>
        /// Finds or creates the entry, so every lookup can add a player.
        /// </summary>
        PlayerAIData GetBridgeCobraPlayerByID(int id)
		{
			PlayerAIData player = players.Find(value => value.ID == id);

			if (player == null)
			{
				player = new PlayerAIData(id);
				players.Add(player);
			}

			return player;
		}

		/// <summary>
		/// Fresh list each call, so callers may filter or sort it; Remove drops one matching entry
		/// per played card.
		/// </summary>
		List<IRegionObject> GetUnplayedCards()
		{
			List<IRegionObject> array = new List<IRegionObject>(deck);

			foreach (IRegionObject card in playedCards)
			{
				array.Remove(card);
			}

			return array;
		}

		int CountSuit(SUIT s)
		{
			return GetUnplayedCards().Count(value => ((ClassicCard) value.GetData()).Suit == s);
		}

		PlayerAIData Leader()
		{
			// First player known to hold more than half the unplayed trumps. Example: seven
			// unplayed trumps need four known, since 4 > 3.5.
			int numberOfTrumps = CountSuit(bid.Suit);

			foreach (PlayerAIData aiPlayer in players)
			{
				if (aiPlayer.CertainCards.Count(value => ((ClassicCard) value).Suit == bid.Suit) > numberOfTrumps / 2.0f)
				{
					return aiPlayer;
				}
			}

			return null;
		}

		/// <summary>
		/// Only with all four players known: a card every other player is proven not to hold must
		/// belong to the remaining player. Afterwards each known card is removed from the
		/// holder's own not-held list.
		/// </summary>
		void ProcessUnplayedCards()
		{
			if (players.Count != 4)
				return;

			foreach (PlayerAIData aiPlayer in players)
			{
				foreach (IRegionObject card in GetUnplayedCards())
				{
					bool isGuaranteed = true;
					foreach (PlayerAIData ai2 in players)
					{
						if (aiPlayer.ID == ai2.ID)
							continue;

						// A card stays a candidate only if each other player lists it as not held
						// and not as held.
						if (!ai2.CertainNotCards.Contains(card.GetData()) || ai2.CertainCards.Contains(card.GetData()))
						{
							isGuaranteed = false;
						}
					}

			        if (isGuaranteed && !aiPlayer.CertainCards.Contains(card.GetData()))
			            aiPlayer.CertainCards.Add(card.GetData());
				}
			}

			foreach (PlayerAIData ai1 in players)
			{
				foreach (ClassicCard card in ai1.CertainCards)
				{
					foreach (PlayerAIData ai2 in players)
					{
						if (ai2.ID == ai1.ID)
							ai2.CertainNotCards.Remove(card);
					}
				}
			}
		}

		private int CountPointsOnHand(List<IRegionObject> hand)
		{
			return BridgeScoreUtil.CountPointsOnHand(hand);
		}

		public int CountCardsFromSuit(List<IRegionObject> pHandSuit)
		{
			return pHandSuit.Count();
		}

		/// <summary>
		/// Opening by point count. Under 12, each suit of six or more yields a one-level bid: none
		/// gives pass, one gives that bid, several give the suit latest in SuitSortIndex. From 12
		/// to 19, 15 or more with shape 4333, 5332 or 4432 bids one with SUIT.NONE, else two in the
		/// longest suit. 20 or more bids three in the longest suit.
		/// </summary>
		private IBridgeBid GetOpeningsBid(Dictionary<SUIT, BidSelection> bidSelection, List<IRegionObject> pHand, List<IBridgeBid> possibleBids, List<IBridgeBid> chosenBids, CobraPlayer player)
		{
			int iPoints = CountPointsOnHand(pHand);
			List<IBridgeBid> openingBid = new List<IBridgeBid>();

			if (iPoints < 12)
			{
				int countSuits = 0;
				foreach (var item in bidSelection)
				{
					if (item.Value.CountSuitCards > 5)
					{
						openingBid.Add(GetBidInSuitOrPass(1, item.Key, possibleBids, chosenBids, player));
						countSuits++;
					}
				}

				if (openingBid.Count == 0)
				{
					return GetPassObject(possibleBids);
				}

				if (openingBid.Count == 1)
				{
					return openingBid.First();
				}

				{
					int highestSuitIndex = -1;
					IBridgeBid highestSuitBid = null;

					foreach (BridgeBid bidOb in openingBid) {
						int suitIndex = game.CCGManager.SuitSortIndex.IndexOf(bidOb.Suit);
						if  (suitIndex > highestSuitIndex) {
							highestSuitIndex = suitIndex;
							highestSuitBid = bidOb;
						}
					}

					return highestSuitBid;
				}
			}
			else if (iPoints > 11 && iPoints < 20)
			{
				if (iPoints > 14 && CheckPattern(CreatePatternToCheck(bidSelection)))
				{
					return GetBidInSuitOrPass(1, SUIT.NONE, possibleBids, chosenBids, player);
				}

				SUIT possibleSuit = getPossibleSuit(bidSelection);
				return GetBidInSuitOrPass(2, possibleSuit, possibleBids, chosenBids, player);
			}
			else
			{
				SUIT possibleSuit = getPossibleSuit(bidSelection);
				return GetBidInSuitOrPass(3, possibleSuit, possibleBids, chosenBids, player);
			}
		}

		/// <summary>
		/// Creates a string which contains the counted suites in descending order.
		/// </summary>
		/// <param name="dict">A dictionary object to sort.</param>
		/// <returns>string with the counted suites in descending order, e.g. 6430</returns>
		private string CreatePatternToCheck(Dictionary<SUIT, BidSelection> dict)
		{
			string pattern = string.Empty;
			List<KeyValuePair<SUIT, BidSelection>> sortedBidSelections = dict.ToList();
			// Negated comparison sorts lengths descending; equal lengths give the same digits
			// either way. Example: lengths 2, 5, 3, 3 give 5332.
			sortedBidSelections.Sort(((firstPair, nextPair) =>
			{
			    return (-1 * firstPair.Value.CountSuitCards.CompareTo(nextPair.Value.CountSuitCards));
			}));

			sortedBidSelections.ForEach(pair =>
			{
				pattern = pattern + string.Empty + pair.Value.CountSuitCards;
			});

			return pattern;
		}

		private bool CheckPattern(string toCheck)
		{
		    // Accepts only these three shapes, digits being lengths longest first.
		    if (toCheck.Equals("4333") || toCheck.Equals("5332") || toCheck.Equals("4432"))
		    {
		        return true;
		    }

		    return false;
		}

		private List<IBridgeBid> GetMyPartnersBids(List<IBridgeBid> choosenBids, CobraPlayer player)
		{
			// Partner is the first teammate returned for player; bids are matched by player id.
			CobraPlayer partner = game.CGManager.GetTeamMatesByPlayer(player).FirstOrDefault().Player;
			List<IBridgeBid> partnersBids = new List<IBridgeBid>();
			foreach (IBridgeBid bid in choosenBids)
			{
				if (bid.Player.Id() == partner.Id())
				{
					partnersBids.Add(bid);
				}
			}

			return partnersBids;
		}

		/// <summary>
		/// Considers only bids of exact type BridgeBid, keeping the largest ButtonValue; null when
		/// the partner made none.
		/// </summary>
		private IBridgeBid GetMyPartnersHighestBid(List<IBridgeBid> partnersBids)
			{
				IBridgeBid partnersHighesBid = null;
				int iButtonValue = -1;
				foreach (IBridgeBid bid in partnersBids)
				{
					if (bid.GetType().Equals(typeof(BridgeBid)))
					{
						if (((BridgeBid) bid).ButtonValue > iButtonValue)
						{
							iButtonValue = ((BridgeBid) bid).ButtonValue;
							partnersHighesBid = bid;
						}
					}
				}
				return partnersHighesBid;
			}

		/// <summary>
		/// A fit is three or more cards in the partner's named suit; a SUIT.NONE bid never fits.
		/// </summary>
		private bool CheckForFit(BridgeBid partnersBid, Dictionary<SUIT, BidSelection> bidselection)
		{
			if (partnersBid.Suit.Equals(SUIT.NONE))
			{
				return false;
			}

			foreach (var item in bidselection)
			{
				if (item.Key.Equals(partnersBid.Suit) && item.Value.CountSuitCards > 2)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsLowColor(SUIT suit)
		{
			if (suit.Equals(SUIT.CLUBS) || suit.Equals(SUIT.DIAMONDS))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Any suit but clubs or diamonds, SUIT.NONE included.
		/// </summary>
		private bool IsHighColor(SUIT s)
		{
			return !IsLowColor(s);
		}

		/// <summary>
		/// Bidding entry point. Builds length and points per suit; opens when there are no bids,
		/// only passes, or no call by the partner; otherwise answers the partner's highest
		/// BridgeBid by its suit, and passes if the partner made no such bid.
		/// </summary>
		public IBridgeBid GetBidSelection(BridgeBid highestBid, CobraPlayer player, List<IRegionObject> pHand, List<IBridgeBid> availableBids, List<IBridgeBid> chosenBids)
		{
			Dictionary<SUIT, BidSelection> bidSelection = new Dictionary<SUIT, BidSelection>() {
				{SUIT.CLUBS, MakeBidSelectionObject(pHand, SUIT.CLUBS)},
				{SUIT.DIAMONDS, MakeBidSelectionObject(pHand, SUIT.DIAMONDS)},
				{SUIT.HEARTS, MakeBidSelectionObject(pHand, SUIT.HEARTS)},
				{SUIT.SPADES, MakeBidSelectionObject(pHand, SUIT.SPADES)}
			};

			int points = CountPointsOnHand(pHand);

			if (CheckChosenBidsEmptyOrPass(chosenBids, player)) {
				return GetOpeningsBid(bidSelection, pHand, availableBids, chosenBids, player);
			}

			BridgeBid myPartnersHighestBid = (BridgeBid) GetMyPartnersHighestBid(GetMyPartnersBids(chosenBids, player));

			if (myPartnersHighestBid != null)
			{
				if (myPartnersHighestBid.Suit.Equals(SUIT.NONE))
				{
					return PartnerHasMadeBidNone(bidSelection, myPartnersHighestBid, points, availableBids, chosenBids, player);
				}

				return PartnerHasMadeBidInColor(bidSelection, points, myPartnersHighestBid, availableBids, chosenBids, player);
			}
			else
            {
            	return GetPassObject(availableBids);
            }
		}

		/// <summary>
		/// Response to partner's SUIT.NONE bid using p's longest suit s. Five or more in s outside
		/// clubs and diamonds bids two in s. With 7+ points, four such cards bid partner's level
		/// plus two in s at 10+ points when partner falls short of expectation, else two clubs; a
		/// 4333, 5332 or 4432 shape raises SUIT.NONE by two at 10+ or one at 8+ while short; else
		/// pass.
		/// </summary>
		private IBridgeBid PartnerHasMadeBidNone(Dictionary<SUIT, BidSelection> selection, BridgeBid partnerBid, int points, List<IBridgeBid> possibleBids, List<IBridgeBid> chosenBids, CobraPlayer player)
		{
            SUIT s = getPossibleSuit(selection);

            if (HasNumberInSuit(5, s, selection) && IsHighColor(s))
            {
                return GetBidInSuitOrPass(2, s, possibleBids, chosenBids, player);
            }

            if (points > 6)
            {
                if (HasNumberInSuit(4, s, selection) && IsHighColor(s))
                {
                    if (points > 9 && !DoTeamBidsFitTheIMP(partnerBid, player))
                    {
                        return GetBidInSuitOrPass(partnerBid.Trick + 2, s, possibleBids, chosenBids, player);
                    }

                    return GetBidInSuitOrPass(2, SUIT.CLUBS, possibleBids, chosenBids, player);
			    }

			    if (CheckPattern(CreatePatternToCheck(selection)))
			    {
			        if (points > 9 && !DoTeamBidsFitTheIMP(partnerBid, player))
			        {
			            return GetBidInSuitOrPass(partnerBid.Trick + 2, SUIT.NONE, possibleBids, chosenBids, player);
			        }

			        if (points > 7 && !DoTeamBidsFitTheIMP(partnerBid, player))
			        {
			            return GetBidInSuitOrPass(partnerBid.Trick + 1, SUIT.NONE, possibleBids, chosenBids, player);
			        }

			        return GetPassObject(possibleBids);
			    }

			    return GetPassObject(possibleBids);
			}

			return GetPassObject(possibleBids);
		}

		/// <summary>
		/// True when the partner's bid already earns the score expected from the team's high-card
		/// points, less ten percent. Example: expected 420 becomes 420 - 42 = 378, so a bid scoring
		/// 378 or more gives true. Callers raise only while this is false.
		/// </summary>
		private bool DoTeamBidsFitTheIMP(BridgeBid partnerBid, CobraPlayer p)
		{
			Team t =  game.CGManager.GetTeamByPlayer(p);

			bool isVulnerable = BridgeUtil.IsTeamVulnerable(game.CCGManager, vulnerableStatus, t);
			int hcp = BridgeScoreUtil.CalculateHCPByTeam(game.CCGManager, t);
			int winningPoints = BridgeScoreUtil.CalculateWinningPoints(isVulnerable, 0, partnerBid);
			int expectedScore = BridgeScoreUtil.GetExpectedScore(hcp, isVulnerable);

			expectedScore -= expectedScore/10;

			if (winningPoints >= expectedScore)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when bidToTry scores more than a tenth below the reduced expectation. Example:
		/// expected 500 becomes 450, threshold 45; a bid worth 400 leaves 50 &gt; 45, true, while
		/// 410 leaves 40, false.
		/// </summary>
		private bool TryBidToFitTheIMP(BridgeBid bidToTry, CobraPlayer p)
		{
			Team t =  game.CGManager.GetTeamByPlayer(p);

			bool isVulnerable = BridgeUtil.IsTeamVulnerable(game.CCGManager, vulnerableStatus, t);
			int hcp = BridgeScoreUtil.CalculateHCPByTeam(game.CCGManager, t);
			int winningPoints = BridgeScoreUtil.CalculateWinningPoints(isVulnerable, 0, bidToTry);
			int expectedScore = BridgeScoreUtil.GetExpectedScore(hcp, isVulnerable);

			expectedScore -= expectedScore/10;

			int dif = expectedScore - winningPoints;

			if (dif > expectedScore/10)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Response to a suited partner bid; under 6 points it passes. With a fit in clubs or
		/// diamonds, a five-card heart, then spade, suit is bid at one if partner opened at one and
		/// it is on offer, else with 13+ points at partner's level plus two when TryBidToFitTheIMP
		/// accepts or plus one, else plus one while short of expectation. Another fit raises by
		/// points; no fit bids p's longest suit.
		/// </summary>
		private IBridgeBid PartnerHasMadeBidInColor(Dictionary<SUIT, BidSelection> selection, int points, BridgeBid partnerBid, List<IBridgeBid> possibleBids, List<IBridgeBid> chosenBids, CobraPlayer player)
		{
			if (points < 6)
			{
				return GetPassObject(possibleBids);
			}

			if (CheckForFit(partnerBid, selection))
			{
				if (IsLowColor(partnerBid.Suit))
				{
					if (HasNumberInSuit(5, SUIT.HEARTS, selection))
					{
						if (partnerBid.Trick == 1 && TrickPossibleInSuit(1, SUIT.HEARTS, possibleBids, chosenBids, player))
						{
							return GetBidInSuitOrPass(1, SUIT.HEARTS, possibleBids, chosenBids, player);
						}

						if (points > 12)
						{
							if (!DoTeamBidsFitTheIMP(partnerBid, player))
							{
								IBridgeBid bid5Hearts = GetBidInSuitOrPass(partnerBid.Trick + 2, SUIT.HEARTS, possibleBids, chosenBids, player);
								// A pass, double or redouble from the lookup is returned as is.
								if (IsBridgeBid(bid5Hearts))
								{
									if (TryBidToFitTheIMP((BridgeBid) bid5Hearts, player))
									{
										return bid5Hearts;
									}

									return GetBidInSuitOrPass(partnerBid.Trick + 1, SUIT.HEARTS, possibleBids, chosenBids, player);
								}

								return bid5Hearts;
							}

							return GetPassObject(possibleBids);
						}

					    if (!DoTeamBidsFitTheIMP(partnerBid, player))
					    {
					        return GetBidInSuitOrPass(partnerBid.Trick + 1, SUIT.HEARTS, possibleBids, chosenBids, player);
					    }

					    return GetPassObject(possibleBids);
					}

					if (HasNumberInSuit(5, SUIT.SPADES, selection))
					{
					    if (partnerBid.Trick == 1 && TrickPossibleInSuit(1, SUIT.SPADES, possibleBids, chosenBids, player))
					    {
					        return GetBidInSuitOrPass(1, SUIT.SPADES, possibleBids, chosenBids, player);
					    }

					    if (points > 12)
					    {
							if (!DoTeamBidsFitTheIMP(partnerBid, player))
							{
								IBridgeBid bid5Spades = GetBidInSuitOrPass(partnerBid.Trick + 2, SUIT.SPADES, possibleBids, chosenBids, player);
								if (IsBridgeBid(bid5Spades))
								{
									if (TryBidToFitTheIMP((BridgeBid) bid5Spades, player))
									{
										return bid5Spades;
									}

									return GetBidInSuitOrPass(partnerBid.Trick + 1, SUIT.SPADES, possibleBids, chosenBids, player);
								}

								return bid5Spades;
							}

					        return GetPassObject(possibleBids);
					    }

					    if (!DoTeamBidsFitTheIMP(partnerBid, player))
					    {
					        return GetBidInSuitOrPass(partnerBid.Trick + 1, SUIT.SPADES, possibleBids, chosenBids, player);
					    }

					    return GetPassObject(possibleBids);
					}

					return GetPassObject(possibleBids);
				}

				if (partnerBid.Trick > 3)
				{
					if (!DoTeamBidsFitTheIMP(partnerBid, player))
					{
						return GetBidInSuitOrPass(partnerBid.Trick + 1, partnerBid.Suit, possibleBids, chosenBids, player);
					}
				}

				if (points > 11)
				{
					if (!DoTeamBidsFitTheIMP(partnerBid, player))
					{
						IBridgeBid bidNext = GetBidInSuitOrPass(partnerBid.Trick + 2, partnerBid.Suit, possibleBids, chosenBids, player);
						if (IsBridgeBid(bidNext))
						{
							if (TryBidToFitTheIMP((BridgeBid) bidNext, player))
							{
								return bidNext;
							}

							return GetBidInSuitOrPass(partnerBid.Trick + 1, partnerBid.Suit, possibleBids, chosenBids, player);
						}

						return bidNext;
					}
				}

				if (points > 9)
				{
					if (!DoTeamBidsFitTheIMP(partnerBid, player))
					{
						return GetBidInSuitOrPass(partnerBid.Trick + 1, partnerBid.Suit, possibleBids, chosenBids, player);
					}
				}

				return GetBidInSuitOrPass(2, partnerBid.Suit, possibleBids, chosenBids, player);
			}

			SUIT mySuit = getPossibleSuit(selection);

			// No long suit: SUIT.NONE at one if partner bid at one and it is available, otherwise
			// at partner's level while the expectation is unmet.
			if (mySuit.Equals(SUIT.NONE))
			{
				if (partnerBid.Trick == 1 && TrickPossibleInSuit(1, mySuit, possibleBids, chosenBids, player))
				{
					return GetBidInSuitOrPass(1, mySuit, possibleBids, chosenBids, player);
				}

				if (!DoTeamBidsFitTheIMP(partnerBid, player))
				{
					return GetBidInSuitOrPass(partnerBid.Trick, mySuit, possibleBids, chosenBids, player);
				}

				return GetPassObject(possibleBids);
			}

			// One level above the partner in p's longest suit, kept only if TryBidToFitTheIMP
			// accepts; when the lookup yields no plain bid, the one-level bid is tried instead.
			IBridgeBid bid = GetBidInSuitOrPass(partnerBid.Trick +1, mySuit, possibleBids, chosenBids, player);
			if (IsBridgeBid(bid))
			{
				if (TryBidToFitTheIMP((BridgeBid) bid, player))
				{
					return bid;
				}
				return GetPassObject(possibleBids);
			}

			return GetBidInSuitOrPass(1, mySuit, possibleBids, chosenBids, player);
		}

		/// <summary>
		/// Returns the pass on offer, or a new BridgePass when none is listed.
		/// </summary>
		private BridgePass GetPassObject(List<IBridgeBid> possibleBids)
		{
			foreach (IBridgeBid bid in possibleBids)
			{
				if (bid.GetType().Equals(typeof(BridgePass)))
				{
					return (BridgePass) bid;
				}
			}

			return new BridgePass();
		}

		private bool HasNumberInSuit(int number, SUIT s, Dictionary<SUIT, BidSelection> selection)
		{
		    List<KeyValuePair<SUIT,BidSelection>> list= selection.ToList();
		    // The suit's card count must reach number.
		    if (list.Find(p => p.Key.Equals(s)).Value.CountSuitCards >= number)
		    {
		        return true;
		    }

		    return false;
		}

		/// <summary>
		/// Returns the matching bid if it is still available. If the same bid was already made, it
		/// returns redouble when our side made it and it was doubled, or double when the opponents
		/// made it and it is undoubled, or pass when that is not on offer. Otherwise it returns pass.
		/// </summary>
		private IBridgeBid GetBidInSuitOrPass(int trick, SUIT suit, List<IBridgeBid> possibleBids, List<IBridgeBid> chosenBids, CobraPlayer player)
		{
			// Exact type match: subclasses of BridgeBid are not taken as bids here.
			foreach (var item in possibleBids)
			{
				if (item.GetType().Equals(typeof(BridgeBid)))
				{
					if (((BridgeBid) item).Suit == suit && ((BridgeBid) item).Trick == trick)
					{
						return item;
					}
				}
			}

			foreach (var item in chosenBids)
			{
				if (item.GetType().Equals(typeof(BridgeBid)))
				{
					if (((BridgeBid) item).Suit == suit && ((BridgeBid) item).Trick == trick)
					{
						if (((BridgeBid) item).Player.Id() == player.Id() || game.CGManager.AreTeamMates(((BridgeBid) item).Player.Id(), player.Id()))
						{
							if ( ((BridgeBid) item).IsDoubled)
							{
								return possibleBids.Find(b => b.GetType().Equals(typeof(BridgeRedoubled))) ?? GetPassObject(possibleBids);
							}
						}

						if (((BridgeBid) item).Player.Id() != player.Id() && !game.CGManager.AreTeamMates(((BridgeBid) item).Player.Id(), player.Id()) && !((BridgeBid) item).IsDoubled)
						{
							return possibleBids.Find(b => b.GetType().Equals(typeof(BridgeDouble))) ?? GetPassObject(possibleBids);
						}
					}
				}
			}

			return GetPassObject(possibleBids);
		}

		private bool TrickPossibleInSuit(int trick, SUIT suit, List<IBridgeBid> possibleBids, List<IBridgeBid> chosenBids, CobraPlayer player)
		{
		    // A double or redouble from the lookup counts as possible; only pass means not.
		    if (GetBidInSuitOrPass(trick, suit, possibleBids, chosenBids, player).GetType().Equals(typeof(BridgePass)))
		    {
		        return false;
		    }

		    return true;
		}

		private bool IsBridgeBid(IBridgeBid bid)
		{
			if (bid.GetType().Equals(typeof(BridgeBid)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Bidding counts as an opening when nothing is bid, every call is a pass, or the partner
		/// has made no call.
		/// </summary>
		private bool CheckChosenBidsEmptyOrPass(List<IBridgeBid> chosenBids, CobraPlayer player)
		{
			if(chosenBids.Count == 0)
			{
				return true;
			}

			List<IBridgeBid> bids = chosenBids.FindAll(b => b.GetType().Equals(typeof(BridgePass)));

			if (chosenBids.Count == bids.Count)
			{
				return true;
			}

			List<IBridgeBid> mateBids = GetMyPartnersBids(chosenBids, player);

			if (mateBids.Count == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Longest suit; an equal count replaces the earlier pick, so ties go to the suit
		/// enumerated last. Example: clubs 4, diamonds 2, hearts 4, spades 3 in that order give
		/// hearts. A longest length of exactly 3 returns SUIT.NONE.
		/// </summary>
		private SUIT getPossibleSuit(Dictionary<SUIT, BidSelection> bidDict)
		{
			SUIT suit = SUIT.NONE;
			int countSuitCards = 0;

			foreach (KeyValuePair<SUIT, BidSelection> pair in bidDict)
			{
				if (pair.Value.CountSuitCards > countSuitCards)
				{
					countSuitCards = pair.Value.CountSuitCards;
					suit = pair.Key;
				}
				else if( pair.Value.CountSuitCards == countSuitCards)
				{
					suit = pair.Key;
				}
			}

			if (countSuitCards == 3)
			{
				return SUIT.NONE;
			}

			return suit;
		}

		/// <summary>
		/// Length and points of one suit's cards for the bidding rules.
		/// </summary>
		private BidSelection MakeBidSelectionObject(List<IRegionObject> pHand, SUIT suit)
		{
			List<IRegionObject> pHandSuit = pHand.FindAll(c => ((ClassicCard) c.GetData()).Suit.Equals(suit));

			int points = CountPointsOnHand(pHandSuit);

			int countSuitCards = CountCardsFromSuit(pHandSuit);

			return new BidSelection(points, countSuitCards);
		}
    }
}
