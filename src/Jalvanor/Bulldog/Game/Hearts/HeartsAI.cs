/*
 * Chooses cards for a computer-controlled Hearts seat: which cards to pass before play and which
 * card to play into the current trick. GetCardsToPassForPlayer reads the player's hand region.
 * GetCardToPlay reads the table region and the legal cards from HeartsUtil, then walks a decision
 * tree keyed on how many cards are on the table, whether this seat should chase a burst, and
 * whether another player seems to be chasing one. Most helpers are small queries over card lists
 * comparing ClassicCard.Suit and InternalValue, or sums of ClassicCard.Value over every region
 * named discard-pile, which act as the memory of played cards. Choices are recomputed from the
 * game's regions on each call, and GetReasoningForPlayingCard rebuilds a rich-text explanation
 * along the same branches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.Game.Hearts
{
    /// <summary>
    /// Implements IAIBehaviour for Hearts; the only fields are the game reference used for every
    /// region lookup and a deck list kept by SetDeck and ResetAI.
    /// </summary>
    public class HeartsAI : IAIBehaviour

{
        /// <summary>
        /// Source of hands, table, discard piles, the active player and the card-rule helpers
        /// passed to HeartsUtil; set once by the constructor.
        /// </summary>
        private HeartsGame game;
        private List<IRegionObject> deck = new List<IRegionObject>();

        // Don't really have to use these constants but it's fun to have a more verbose script 
        public const string REGION_ID_TABLE = "table";
        /// <summary>
        /// Hand regions are fetched per player by this name through CGManager.GetRegion, so a
        /// missing hand region makes every hand-based helper fail.
        /// </summary>
        public const string REGION_NAME_HAND = "hand";
        /// <summary>
        /// Discard piles are found by scanning all regions for this name, so sums and searches
        /// cover every player's pile; each pile's owner comes from GetPlayer() in the burst checks.
        /// </summary>
        public const string REGION_NAME_DISCARD_PILE = "discard-pile";

        public HeartsAI(HeartsGame game)
        {
            this.game = game;
        }

        public void ResetAI()
        {
            deck.Clear();
        }

        /// <summary>
        /// Keeps a copy, so later changes to the caller's list do not alter this one.
        /// </summary>
        public void SetDeck(List<IRegionObject> d)
        {
            deck = new List<IRegionObject>(d);
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        /// <summary>
        /// Builds the pass list in priority order, then trims or pads it to exactly cardCountToPass
        /// entries: high spades first, then one singleton card, then queens and higher of hearts,
        /// diamonds and clubs. Because trimming drops entries from the end, earlier groups win when
        /// too many qualify; when too few qualify, the highest remaining cards by rank fill the
        /// gap.
        /// </summary>
        public List<IRegionObject> GetCardsToPassForPlayer(CobraPlayer player, int cardCountToPass)
        {
            List<IRegionObject> cardsToPass = new List<IRegionObject>();

            // Works on a copy of the hand, so the RemoveAll calls here and the in-place sort in
            // GetHighestCards leave the hand region's own list untouched.
            List<IRegionObject> hand = new List<IRegionObject>(game.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());

            // GetQueenAndHigherFromSuit walks ranks 14, 13, 12, so the ace, king and queen of
            // spades enter in that order and are the last to be trimmed.
            cardsToPass.AddRange(GetQueenAndHigherFromSuit(hand, SUIT.SPADES));
            hand.RemoveAll(x => cardsToPass.Contains(x));

            // A card alone in its suit among what is left; passing it leaves this seat holding
            // none of that suit. When several suits hold a single card, the suit is picked in
            // shuffled order.
            IRegionObject renongCard = GetRenongCard(hand);
            if (renongCard != null)
            {
                cardsToPass.Add(renongCard);
            }
            // Removing chosen cards before the next step keeps a singleton that is itself a high
            // heart, diamond or club from being added a second time.
            hand.RemoveAll(x => cardsToPass.Contains(x));

            // Hearts before diamonds before clubs fixes their priority when the list is trimmed.
            cardsToPass.AddRange(GetQueenAndHigherFromSuit(hand, SUIT.HEARTS));
            cardsToPass.AddRange(GetQueenAndHigherFromSuit(hand, SUIT.DIAMONDS));
            cardsToPass.AddRange(GetQueenAndHigherFromSuit(hand, SUIT.CLUBS));
            hand.RemoveAll(x => cardsToPass.Contains(x));

            // Example: A♠, Q♠, a lone 4♦ (other suits held two or more deep) and K♥, with three to
            // pass, gives [A♠, Q♠, 4♦, K♥], trimmed from the end to [A♠, Q♠, 4♦]. If only A♠
            // qualified, the two highest remaining cards of any suit would be appended.
            if (cardsToPass.Count > cardCountToPass)
            {
                while (cardsToPass.Count > cardCountToPass)
                {
                    cardsToPass.RemoveAt(cardsToPass.Count - 1);
                }
            }
            else if (cardsToPass.Count < cardCountToPass)
            {
                // GetHighestCards ranks by InternalValue alone, so equal ranks of different suits
                // come out in whatever order the sort leaves them.
                cardsToPass.AddRange(GetHighestCards(hand, cardCountToPass - cardsToPass.Count));
            }

            return cardsToPass;

        }

        /// <summary>
        /// Returns null for any region other than the table. Otherwise the first matching case
        /// decides: a single legal card, a random card once the discard piles hold the full penalty
        /// total, a lead, the fourth card, or the second or third card. Any branch that ends with
        /// null falls back to a random legal card at the end.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            if (region.GetData().Id != REGION_ID_TABLE)
            {
                return null;
            }

            List<IRegionObject> tableCards = region.GetRegionObjectList();
            IRegionObject cardToPlay = null;
            /*
             * A player must play a card of the first suit played if one is held; if not, a card of another suit may be played
             */
            List<IRegionObject> validCards = HeartsUtil.GetPossibleCardsToPlay(game.CCGManager, game.CGManager.ActivePlayer, tableCards);

            // SUIT.NONE when leading; otherwise the first card on the table sets the suit.
            SUIT leadingSuit = GetLeadingSuit(tableCards);

            bool canFollowLeadingSuit = HeartsUtil.CanFollowLeadingSuit(validCards, leadingSuit);
            // Computed once and reused by every branch below, including the lead logic in
            // DetermineStartingCardToPlay.
            bool shouldGoForBurst = ShouldGoForBurst(player, leadingSuit, canFollowLeadingSuit);

            if (OneValidCardLeftToPlay(validCards))
            {
                cardToPlay = validCards[0];
            }
            else if (AllPenaltyCardsHaveBeenPlayed())
            {
                // With the discard piles already at the penalty total checked by
                // AllPenaltyCardsHaveBeenPlayed, any legal card is chosen through GetRandom.
                cardToPlay = validCards.GetRandom();
            }
            else if (tableCards.Count == 0)
            {
                // DetermineStartingCardToPlay may remove the king and ace of spades from
                // validCards itself, which also narrows the random fallback at the end of this
                // method.
                cardToPlay = DetermineStartingCardToPlay(validCards, tableCards, shouldGoForBurst, player);
            }
            else if (tableCards.Count == 3)
            {
                // Fourth and last card: all other cards of the trick are known, so the outcome can
                // be chosen exactly.
                if (shouldGoForBurst)
                {
                    if (canFollowLeadingSuit)
                    {
                        cardToPlay = GetNextHighestRankFromCard(validCards, HeartsUtil.CalculateWinningCard(validCards, leadingSuit));
                        if (cardToPlay == null)
                        {
                            cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);
                        }
                    }else
                    {
                        // Void in the lead suit while chasing a burst: discard the lowest card of
                        // the shortest suit, leaving hearts out while any other suit is held.
                        cardToPlay = GetCardCannotFollowSuitGoingBurst(validCards);
                    }
                    // Play high cards but just enough to win the round
                }
                else
                {
                    // Last out of 4 players, higher chance of winning the trick. 
                    if (HasQueenOfSpades(validCards) && SafeToPlayQueenOfSpades(tableCards))
                    {
                        // Rank 12 is the queen; SafeToPlayQueenOfSpades has shown it cannot win
                        // here, either because spades were not led or because the king or ace of
                        // spades is already on the table.
                        cardToPlay = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
                    }
                    else
                    {
                        // SafeToWinTrick means no queen of spades and no heart are on the table,
                        // so taking this trick adds no penalty.
                        if (SafeToWinTrick(tableCards) && canFollowLeadingSuit)
                        {
                            // With nobody past the burst threshold, the highest card of the lead
                            // suit goes into a trick that carries no penalty.
                            if (GetPlayerGoingForBurst(player) == null)
                            {
                                cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);

                                // A spade lead with the queen as our highest spade means
                                // SafeToPlayQueenOfSpades was false, so no king or ace is on the
                                // table and the queen, played last, would win the trick and take
                                // itself; a lower spade is chosen when one is held.
                                if (leadingSuit == SUIT.SPADES && ((ClassicCard)cardToPlay.GetData()).InternalValue == 12)
                                {
                                    // Didn't want to play the queen of spades so look for the next lowest card instead
                                    if (HasLowerRankOfSuit(validCards, cardToPlay))
                                    {
                                        cardToPlay = GetNextLowestRankFromCard(validCards, cardToPlay);
                                        if (cardToPlay == null) // Just had a queen of spades, have to play it now, unfortunately
                                        {
                                            cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);
                                        }
                                    }
                                }


                            }
                            else
                            {
                                // Another player is past the burst threshold, so only the lowest
                                // card of the lead suit is spent.
                                cardToPlay = GetLowestCardOfSuit(validCards, leadingSuit);
                            }
                        }
                        else if (!SafeToWinTrick(tableCards) && canFollowLeadingSuit)
                        {
                            if (GetPlayerGoingForBurst(player) == null)
                            {
                                // If noone is going for burst, we want to lose this trick so we don't get those point cards.
                                // So we try to play a card with a lower rank and if this fails we play the highest card we have.
                                IRegionObject highestCardCurrentTrick = HeartsUtil.CalculateWinningCard(tableCards, leadingSuit);
                                // Ducks just under the current winner. Example: 10♦ winning with
                                // 4♦, 9♦ and J♦ held gives 9♦; with only J♦ and Q♦ nothing is
                                // lower, so Q♦, the highest, is played.
                                cardToPlay = GetNextLowestRankFromCard(validCards, highestCardCurrentTrick);
                                if (cardToPlay == null)
                                {
                                    cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);
                                }
                            }
                            else
                            {
                                // Against a player chasing a burst, the highest lead-suit card
                                // gives this seat its best chance of winning the penalty cards in
                                // this trick itself.
                                cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);
                            }
                        }
                        else if (!canFollowLeadingSuit)
                        {
                            IRegionObject highestCardCurrentTrick = HeartsUtil.CalculateWinningCard(tableCards, leadingSuit);
                            // When the player past the burst threshold is currently winning the
                            // trick, the discard avoids hearts while any other suit is held.
                            // GetLowestCardOfSuitWithHighestCount removes the hearts from
                            // validCards in place.
                            if (GetPlayerGoingForBurst(player) == highestCardCurrentTrick.GetOwner())
                            {
                                cardToPlay = GetLowestCardOfSuitWithHighestCount(validCards, true);
                            }
                            else
                            {
                                // Otherwise discard penalty: the queen of spades first, then the
                                // highest heart, then the highest card of a shortest suit.
                                cardToPlay = GetCardCannotFollowSuit(validCards);
                            }
                        }
                    }
                }

            }
            else if (tableCards.Count == 2 || tableCards.Count == 1)
            {
                // Second or third card: later players can still change the winner, so only the
                // cards already on the table are compared.
                if (shouldGoForBurst)
                {
                    if (canFollowLeadingSuit)
                    {
                        // Beats the current table winner by the smallest margin available: the
                        // lowest lead-suit card ranked above it, else the highest card of the lead
                        // suit.
                        cardToPlay = GetNextHighestRankFromCard(validCards, HeartsUtil.CalculateWinningCard(tableCards, leadingSuit));
                        if (cardToPlay == null)
                        {
                            cardToPlay = GetHighestCardOfSuit(validCards, leadingSuit);
                        }
                    }else
                    {
                        cardToPlay = GetCardCannotFollowSuitGoingBurst(validCards);
                    }
                }
                else
                {
                    if (HasQueenOfSpades(validCards) && SafeToPlayQueenOfSpades(tableCards))
                    {
                        // Same queen-of-spades discard rule as for the fourth card;
                        // SafeToPlayQueenOfSpades only uses cards already on the table.
                        cardToPlay = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
                    }
                    else if (canFollowLeadingSuit)
                    {
                        // GetPlayerGoingForBurst returns a player only when exactly one other
                        // player holds penalty cards and their total has reached the threshold.
                        if (GetPlayerGoingForBurst(player) != null)
                        {
                            if (!SafeToWinTrick(tableCards))
                            {
                                // The trick already holds a heart or the queen of spades, so the
                                // card played is the one HeartsUtil.CalculateWinningCard ranks
                                // highest among our own valid cards for the lead suit.
                                cardToPlay = HeartsUtil.CalculateWinningCard(validCards, leadingSuit);
                            }else
                            {
                                // No penalty is on the table yet: spend the lowest card of the
                                // suit held most often, leaving hearts out while other suits
                                // remain.
                                cardToPlay = GetLowestCardOfSuitWithHighestCount(validCards, true); // Without hearts
                            }
                        }else
                        {
                            // Ducks just under the current winner, or plays the lowest card above
                            // it when nothing is lower.
                            cardToPlay = GetCardLowestChanceOfWinning(validCards, tableCards, player, leadingSuit);
                        }
                    }
                    else if (!canFollowLeadingSuit)
                    {
                        IRegionObject winningCardTrick = HeartsUtil.CalculateWinningCard(tableCards, leadingSuit);
                        // Same check as for the fourth card: if the burst chaser is winning,
                        // discard from the longest non-heart suit instead of dumping penalty cards
                        // onto them.
                        if (GetPlayerGoingForBurst(player) == winningCardTrick.GetOwner())
                        {
                            cardToPlay = GetLowestCardOfSuitWithHighestCount(validCards);
                        }
                        else
                        {
                            cardToPlay = GetCardCannotFollowSuit(validCards);
                        }
                    }
                }
            }

            // Reached when a helper found nothing, for example GetHighestCardOfSuit asked for a
            // suit not in validCards, or when the table holds a count no branch handles, such as
            // four or more cards.
            if(cardToPlay == null)
            {
                DebugConsole.Log("<color=red>Somewhere something went wrong, returning a random card</color>");
                cardToPlay = validCards.GetRandom();
            }
            return cardToPlay;
        }

        /// <summary>
        /// Leading is never treated as safe. When spades were not led, the queen cannot win the
        /// trick. On a spade lead it counts as safe only once the king (13) or ace (14) of spades
        /// is on the table. Example: 5♠ then K♠ gives true; 5♠ then 9♠ gives false.
        /// </summary>
        private bool SafeToPlayQueenOfSpades(List<IRegionObject> tableCards)
        {
            if(tableCards.Count == 0)
            {
                return false;
            }
            if(GetLeadingSuit(tableCards) != SUIT.SPADES)
            {
                return true;
            }
            if(GetCardWithRankAndSuit(tableCards,SUIT.SPADES, 14) != null || GetCardWithRankAndSuit(tableCards,SUIT.SPADES, 13) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first card on the table sets the suit; an empty table gives SUIT.NONE, which callers
        /// treat as leading.
        /// </summary>
        private SUIT GetLeadingSuit(List<IRegionObject> tableCards)
        {
            if(tableCards.Count == 0)
            {
                return SUIT.NONE;
            }
            return ((ClassicCard)tableCards[0].GetData()).Suit;
        }

        #region Nummer 1
        /// <summary>
        /// Treats a trick as free of penalty when it holds no queen of spades and no heart.
        /// Example: 9♣, K♣ gives true; 9♣, 2♥ gives false. Only the cards already on the table are
        /// checked, not those still to be played.
        /// </summary>
        private bool SafeToWinTrick(List<IRegionObject> tableCards)
        {

            if (GetCardWithRankAndSuit(tableCards, SUIT.SPADES, 12) != null)
            {
                return false;
            }
            if(tableCards.FindAll(x=>((ClassicCard)x.GetData()).Suit == SUIT.HEARTS).Count > 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Nummer 3

        /// <summary>
        /// Picks a lead card. After possibly holding back the king and ace of spades, it narrows
        /// the candidate suits to those held in the fewest cards, skipping suits some opponent
        /// cannot follow when this seat is not chasing a burst, and treats spades around the queen
        /// specially. Ties are then broken by how many cards of each suit sit in the discard piles.
        /// It may call itself with one suit removed; each level drops at least one suit, so the
        /// depth stays small.
        /// </summary>
        private IRegionObject DetermineStartingCardToPlay(List<IRegionObject> validCards, List<IRegionObject> tableCards, bool shouldGoForBurst, CobraPlayer player)
        {
            // The king of spades (rank 13), together with the ace, is held back from leading
            // unless the queen is out or in this hand.
            IRegionObject kingOfSpades = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 13);
            // In this method InternalValue 12, 13 and 14 stand for queen, king and ace.
            IRegionObject aceOfSpades = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 14);

            // On an empty table, SafeToPlayKingOrAceOfSpades needs every player able to follow
            // spades and the queen already played or in this hand. Otherwise both cards are
            // removed from validCards itself, the caller's list, and put back only when nothing
            // else is left, so a hand of only K♠ and A♠ can still lead.
            if (!SafeToPlayKingOrAceOfSpades(tableCards, validCards))
            {
                if (kingOfSpades != null)
                {
                    validCards.Remove(kingOfSpades);
                }
                if (aceOfSpades != null)
                {
                    validCards.Remove(aceOfSpades);
                }
                if (validCards.Count == 0)
                {
                    if (kingOfSpades != null)
                    {
                        validCards.Add(kingOfSpades);
                    }
                    if (aceOfSpades != null)
                    {
                        validCards.Add(aceOfSpades);
                    }
                }
            }

            // Always four pairs: hearts, diamonds, clubs, spades.
            List<KeyValuePair<SUIT, int>> cardCountForSuits = GetCardCountForSuits(validCards);

            // Dropping zero counts keeps suits not held from being chosen as the shortest.
            cardCountForSuits.RemoveAll(x => x.Value == 0);


            if (!shouldGoForBurst)
            {
                // The loop walks a copy because RemoveAll changes cardCountForSuits, and changing
                // a List while a foreach enumerates it throws.
                foreach (KeyValuePair<SUIT, int> suit in new List<KeyValuePair<SUIT, int>>(cardCountForSuits))
                {
                    if (!HeartsUtil.GetAllPlayersCanFollowSuit(suit.Key))
                    {
                        cardCountForSuits.RemoveAll(x => x.Key == suit.Key);
                        
                        // All cards of 'suit' are removed, because its suit can't be followed, so it would be 'safer' to start of a trick
                        // with another suit that might be able to followed by all opponents so we could 'duck' or 'dodge' the trick.
                    }
                }
            }

            // If every held suit was dropped, fall back to all four counts, zeros included;
            // GetLowestSuitCount removes the zeros next.
            if(cardCountForSuits.Count == 0)
            {
                cardCountForSuits = GetCardCountForSuits(validCards);
            }

            // Keeps every suit tied at the fewest cards. Example: H 3, D 1, C 1, S 5 leaves [D 1,
            // C 1].
            cardCountForSuits = GetLowestSuitCount(cardCountForSuits);

            // Spades is among the shortest suits, so the queen, king and ace need special handling
            // before the general rule below.
            if(cardCountForSuits.FindAll(x => x.Key == SUIT.SPADES).Count > 0)
            {
                if (!OnlyCardsOfSuitInValidCards(validCards, SUIT.SPADES))
                {
                    if (shouldGoForBurst)
                    {
                        // Chasing a burst with other suits held: lead the queen if held, or the
                        // highest spade once the queen has been discarded.
                        if (HasQueenOfSpades(validCards))
                        {
                            return GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
                        }
                        else if (QueenOfSpadesPlayed())
                        {
                            return GetHighestCardOfSuit(validCards, SUIT.SPADES);
                        }
                        else
                        {
                            // The queen is still out: step down one spade from a king or ace.
                            // Example: K♠, 10♠, 4♠ leads 10♠; A♠, K♠, 4♠ leads K♠; a lone K♠ stays
                            // K♠.
                            IRegionObject t = GetHighestCardOfSuit(validCards, SUIT.SPADES);
                            if (((ClassicCard)t.GetData()).InternalValue > 12)
                            {
                                t = GetNextLowestRankFromCard(validCards, t);
                                if (t == null)
                                {
                                    t = GetHighestCardOfSuit(validCards, SUIT.SPADES);
                                }
                            }
                            return t;
                        }
                    }
                    else
                    {
                        IRegionObject lowestSpadeCard = GetLowestCardOfSuit(validCards, SUIT.SPADES);
                        // Not chasing a burst and the lowest spade is the queen: when other suits
                        // tie as shortest, recount all of validCards with spades ignored so
                        // another suit is led. Otherwise spades stays the choice.
                        if (((ClassicCard)lowestSpadeCard.GetData()).InternalValue == 12)
                        {
                            if (cardCountForSuits.Count > 1)
                            {
                                cardCountForSuits = GetCardCountForSuits(validCards);
                                cardCountForSuits = GetLowestSuitCount(cardCountForSuits, SUIT.SPADES); // Queen of Spades, no point in returning
                            }
                        }
                    }
                }
                else
                {
                    // Only spades held: if the lowest is the queen, lead the next spade above it,
                    // or the queen when it is the only spade. Example: Q♠, K♠ leads K♠. Any other
                    // lowest spade falls through to the general rule.
                    IRegionObject t = GetLowestCardOfSuit(validCards, SUIT.SPADES);
                    if (((ClassicCard)t.GetData()).InternalValue == 12)
                    {
                        IRegionObject t2 = GetNextHighestRankFromCard(validCards, t);
                        if (t2 == null)
                        {
                            t2 = t;
                        }
                        return t2;
                    }
                    
                }
            }
            // Several suits tie for fewest cards; they are ranked by how many of their cards
            // already sit in the discard piles.
            if(cardCountForSuits.Count > 1)
            {
                List<KeyValuePair<SUIT, int>> discardedCardCountForSuits = new List<KeyValuePair<SUIT, int>>(); // Used for ordering by amount of cards in discard piles.
                foreach (KeyValuePair<SUIT, int> cardCount in cardCountForSuits)
                {

                    discardedCardCountForSuits.Add(new KeyValuePair<SUIT, int>(cardCount.Key, GetCardsInDiscardPilesFromSuit(cardCount.Key)));
                }
                discardedCardCountForSuits.Sort((x, y) => x.Value.CompareTo(y.Value));
                if(GetPlayerGoingForBurst(player) == null)
                {
                    // No burst chaser: keep the suits with the fewest discarded cards, and among
                    // further ties lead the lowest of each suit's lowest card. lowestRank starts
                    // at 15, above any rank, so the first card always sets it. Example: D and C
                    // both with 2 discarded and lowest cards 6♦ and 3♣ gives 3♣.
                    int lowestCount = discardedCardCountForSuits[0].Value;
                    discardedCardCountForSuits.RemoveAll(x => x.Value > lowestCount);
                    // Got the suit(s) with the lowest amount of cards in discard piles. Now check if more than 1, pick the lowest 
                    // card from this suits hand and play it.
                    if (discardedCardCountForSuits.Count > 1)
                    {
                        int lowestRank = 15;
                        IRegionObject lowestRankCard = null;
                        foreach (KeyValuePair<SUIT, int> card in discardedCardCountForSuits)
                        {
                            IRegionObject t = GetLowestCardOfSuit(validCards, card.Key);
                            if(((ClassicCard)t.GetData()).InternalValue < lowestRank)
                            {
                                lowestRank = ((ClassicCard)t.GetData()).InternalValue;
                                lowestRankCard = t;
                            }
                        }
                        return lowestRankCard;
                    }
                    // shouldGoForBurst can be true here because this branch only depends on
                    // whether some other player is chasing.
                    if (shouldGoForBurst)
                    {
                        return GetHighestCardOfSuit(validCards, discardedCardCountForSuits[0].Key);
                    }
                    return GetLowestCardOfSuit(validCards, discardedCardCountForSuits[0].Key);
                }else
                {
                    // Another player is chasing a burst: reverse to put the most-discarded suits
                    // first, keep those tied at the top, and lead high, preferring the largest of
                    // each suit's highest card.
                    discardedCardCountForSuits.Reverse();
                    int highestCount = discardedCardCountForSuits[0].Value;
                    discardedCardCountForSuits.RemoveAll(x => x.Value < highestCount);
                    if(discardedCardCountForSuits.Count > 1)
                    {
                        int highestRank = 2;
                        IRegionObject highestRankCard = null;
                        foreach (KeyValuePair<SUIT, int> card in discardedCardCountForSuits)
                        {
                            IRegionObject t = GetHighestCardOfSuit(validCards, card.Key);
                            if (((ClassicCard)t.GetData()).InternalValue > highestRank)
                            {
                                highestRank = ((ClassicCard)t.GetData()).InternalValue;
                                highestRankCard = t;
                            }
                        }
                        return highestRankCard;
                    }
                    return GetHighestCardOfSuit(validCards, discardedCardCountForSuits[0].Key);
                }
            }
            else
            {
                // Exactly one shortest suit remains.
                if (shouldGoForBurst)
                {
                    return GetHighestCardOfSuit(validCards, cardCountForSuits[0].Key);
                }else
                {
                    if (GetPlayerGoingForBurst(player) == null)
                    {
                        IRegionObject cardToPlay = GetLowestCardOfSuit(validCards, cardCountForSuits[0].Key);
                        // Lead its lowest card, unless GetCountHigherCardsStillInPlay is 0 (no
                        // higher card of the suit is unaccounted for, so this one would win) or it
                        // is the queen of spades. Then, if other suits are held, retry with this
                        // suit removed. Example: lowest club 10♣ with J♣, Q♣, K♣ and A♣ all
                        // discarded or in hand leads from another suit.
                        if (GetCountHigherCardsStillInPlay(cardToPlay, game.CGManager.ActivePlayer) == 0 || cardToPlay == GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12))
                        {
                            if (!OnlyCardsOfSuitInValidCards(validCards, ((ClassicCard)cardToPlay.GetData()).Suit))
                            {
                                List<IRegionObject> tV = new List<IRegionObject>(validCards);
                                tV.RemoveAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)cardToPlay.GetData()).Suit);
                                if (tV.Count == 0)
                                {
                                    return cardToPlay; // Has to play it this way, no other choice.
                                }
                                else
                                {
                                    return DetermineStartingCardToPlay(tV, tableCards, shouldGoForBurst, player);
                                }
                            }
                        }
                        return cardToPlay;
                    }
                    else
                    {
                        IRegionObject cardToPlay = GetHighestCardOfSuit(validCards, cardCountForSuits[0].Key);
                        // With a burst chaser, lead the highest card of the suit when no higher
                        // card is still out or the suit is all that is held; otherwise use the
                        // same lowest-card rule as above.
                        if (!(GetCountHigherCardsStillInPlay(cardToPlay, game.CGManager.ActivePlayer) != 0 && !OnlyCardsOfSuitInValidCards(validCards, ((ClassicCard)cardToPlay.GetData()).Suit)))
                        {

                            return cardToPlay;
                        }
                        else
                        {
                            cardToPlay = GetLowestCardOfSuit(validCards, cardCountForSuits[0].Key);
                            if (GetCountHigherCardsStillInPlay(cardToPlay, game.CGManager.ActivePlayer) == 0 || cardToPlay == GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12))
                            {
                                if (!OnlyCardsOfSuitInValidCards(validCards, ((ClassicCard)cardToPlay.GetData()).Suit))
                                {
                                    List<IRegionObject> tV = new List<IRegionObject>(validCards);
                                    tV.RemoveAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)cardToPlay.GetData()).Suit);
                                    if (tV.Count == 0)
                                    {
                                        return cardToPlay; // Has to play it this way, no other choice.
                                    }
                                    else
                                    {
                                        return DetermineStartingCardToPlay(tV, tableCards, shouldGoForBurst, player);
                                    }
                                }
                            }
                            return cardToPlay;
                        }
                    }
                }
            }
        }
        #endregion
        #region Numm. 2
        /// <summary>
        /// Works on a copy, so the caller's list is unchanged. Drops zero counts and ignoreSuit
        /// (SUIT.NONE by default matches no held suit), then keeps every suit tied at the minimum.
        /// Input with no positive count gives an empty list.
        /// </summary>
        private List<KeyValuePair<SUIT, int>> GetLowestSuitCount(List<KeyValuePair<SUIT, int>> list, SUIT ignoreSuit = SUIT.NONE)
        {
            List<KeyValuePair<SUIT, int>> toSort = new List<KeyValuePair<SUIT, int>>(list);

            toSort.Sort((x, y) => x.Value.CompareTo(y.Value));
            toSort.RemoveAll(x => x.Value == 0 || x.Key == ignoreSuit);
            if (toSort.Count == 0)
            {
                return toSort;
            }
            int lowestCount = toSort[0].Value;
            toSort.RemoveAll(x => x.Value > lowestCount); // Gets the suits with the lowest amount of cards

            return toSort;
        }
        /// <summary>
        /// Mirror of GetLowestSuitCount: sorts ascending and reverses, drops zeros and ignoreSuit,
        /// then keeps every suit tied at the maximum. Example: H 3, D 3, C 1 gives [H 3, D 3] in
        /// some order.
        /// </summary>
        private List<KeyValuePair<SUIT, int>> GetHighestSuitCount(List<KeyValuePair<SUIT, int>> list, SUIT ignoreSuit = SUIT.NONE)
        {
            List<KeyValuePair<SUIT, int>> toSort = new List<KeyValuePair<SUIT, int>>(list);

            toSort.Sort((x, y) => x.Value.CompareTo(y.Value));
            toSort.Reverse();
            toSort.RemoveAll(x => x.Value == 0 || x.Key == ignoreSuit);
            if (toSort.Count == 0)
            {
                return toSort;
            }
            int highestCount = toSort[0].Value;
            toSort.RemoveAll(x => x.Value < highestCount); // Gets the suits with the highest amount of cards

            return toSort;
        }

        /// <summary>
        /// Sums cards of the suit across every discard pile, whoever owns it.
        /// </summary>
        private int GetCardsInDiscardPilesFromSuit(SUIT suit){
            int t = 0;
            foreach (IRegion r in game.CGManager.GetRegions())
            {
                if(r.GetData().Name == REGION_NAME_DISCARD_PILE)
                {
                    t += r.GetRegionObjectList().FindAll(x => ((ClassicCard)x.GetData()).Suit == suit).Count;
                }
            }
            return t;
        }

        private bool OneValidCardLeftToPlay(List<IRegionObject> validCards)
        {
            return validCards.Count == 1;
        }
        /// <summary>
        /// Adds ClassicCard.Value of every card in every discard pile and reports whether the total
        /// is exactly 26.
        /// </summary>
        private bool AllPenaltyCardsHaveBeenPlayed()
        {
            int value = 0;
            foreach (IRegion r in game.CGManager.GetRegions())
            {
                if (r.GetData().Name == REGION_NAME_DISCARD_PILE)
                {
                    foreach (IRegionObject cardObject in r.GetRegionObjectList())
                    {
                        value += ((ClassicCard)cardObject.GetData()).Value;
                    }
                }
            }

            return value == 26;
        }
        /// <summary>
        /// Always returns four pairs in the fixed order hearts, diamonds, clubs, spades, zero
        /// counts included; GetReasoningForPlayingCard reads them by index 0 to 3.
        /// </summary>
        private List<KeyValuePair<SUIT, int>> GetCardCountForSuits(List<IRegionObject> validCards)
        {
            KeyValuePair<SUIT, int> hearts = new KeyValuePair<SUIT, int>(SUIT.HEARTS, validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.HEARTS).Count);
            KeyValuePair<SUIT, int> diamonds = new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.DIAMONDS).Count);
            KeyValuePair<SUIT, int> clubs = new KeyValuePair<SUIT, int>(SUIT.CLUBS, validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.CLUBS).Count);
            KeyValuePair<SUIT, int> spades = new KeyValuePair<SUIT, int>(SUIT.SPADES, validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.SPADES).Count);


            List<KeyValuePair<SUIT, int>> temp = new List<KeyValuePair<SUIT, int>>
            {
                hearts,
                diamonds,
                clubs,
                spades
            };
            return temp;
        }
        /// <summary>
        /// True when validCards holds a card of the reference card's suit with a strictly lower
        /// InternalValue.
        /// </summary>
        private bool HasLowerRankOfSuit(List<IRegionObject> validCards, IRegionObject currentWinningCard)
        {
            return validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)currentWinningCard.GetData()).Suit && 
            ((ClassicCard)x.GetData()).InternalValue < ((ClassicCard)currentWinningCard.GetData()).InternalValue).Count > 0;
        }
        /// <summary>
        /// Returns the highest card of the reference card's suit that ranks strictly below it, or
        /// null with a log line. Example: reference 10♦ and held 4♦, 9♦, J♦ gives 9♦. The reference
        /// card need not be in validCards.
        /// </summary>
        private IRegionObject GetNextLowestRankFromCard(List<IRegionObject> validCards, IRegionObject currentWinningCard)
        {
            SUIT currentWinningCardSuit = ((ClassicCard)currentWinningCard.GetData()).Suit;
            int currentWinningCardRank = ((ClassicCard)currentWinningCard.GetData()).InternalValue;
            List<IRegionObject> lowerRankSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == currentWinningCardSuit && ((ClassicCard)x.GetData()).InternalValue < currentWinningCardRank);
            if (lowerRankSuit.Count == 0)
            {
                DebugConsole.Log("Returning null in GetNextLowestCardOfSuit");
                return null;
            }
            lowerRankSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            lowerRankSuit.Reverse();
            return lowerRankSuit[0];

        }
        /// <summary>
        /// Lowest InternalValue of the suit, or null with a log line when the suit is absent.
        /// </summary>
        private IRegionObject GetLowestCardOfSuit(List<IRegionObject> validCards, SUIT suit)
        {
            List<IRegionObject> suitRankedCards = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit);

            if (suitRankedCards.Count == 0)
            {
                DebugConsole.Log("Returning null in GetLowestCardOfSuit");
                return null;
            }
            suitRankedCards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            return suitRankedCards[0];
        }
        /// <summary>
        /// Returns the lowest card of the reference card's suit that ranks strictly above it, or
        /// null. Example: reference 10♦ and held 4♦, J♦, K♦ gives J♦.
        /// </summary>
        private IRegionObject GetNextHighestRankFromCard(List<IRegionObject> validCards, IRegionObject currentWinningCard)
        {
            SUIT currentWinningCardSuit = ((ClassicCard)currentWinningCard.GetData()).Suit;
            int currentWinningCardRank = ((ClassicCard)currentWinningCard.GetData()).InternalValue;
            List<IRegionObject> higherRankSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == currentWinningCardSuit && ((ClassicCard)x.GetData()).InternalValue > currentWinningCardRank);
            if (higherRankSuit.Count == 0)
            {
                DebugConsole.Log("Returning null in GetNextHighestRankFromCard");
                return null;
            }
            higherRankSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            return higherRankSuit[0];

        }
        /// <summary>
        /// Highest InternalValue of the suit, or null with a log line when the suit is absent.
        /// </summary>
        private IRegionObject GetHighestCardOfSuit(List<IRegionObject> validCards, SUIT suit)
        {
            List<IRegionObject> suitRankedCards = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit);

            if (suitRankedCards.Count == 0)
            {
                DebugConsole.Log("Returning null in GetHighestCardOfSuit");
                return null;
            }
            suitRankedCards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            suitRankedCards.Reverse(); // Get the highest card of this suit.
            return suitRankedCards[0];
        }
        private bool HasQueenOfSpades(List<IRegionObject> validCards)
        {
            return GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12) != null;
        }
        /// <summary>
        /// Discard rule when not chasing a burst: the queen of spades if held, else the highest
        /// heart, else the highest card of a suit picked through GetRandom among those held in the
        /// fewest cards.
        /// </summary>
        private IRegionObject GetCardCannotFollowSuit(List<IRegionObject> validCards)
        {
            if (HasQueenOfSpades(validCards))
            {
                return GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
            }
            List<KeyValuePair<SUIT, int>> suitAmountOfCards = GetCardCountForSuits(validCards);
            KeyValuePair<SUIT, int> hearts = suitAmountOfCards.Find(x => x.Key == SUIT.HEARTS);
            if (hearts.Value > 0)
            {
                return GetHighestCardOfSuit(validCards, SUIT.HEARTS);
            }
            suitAmountOfCards = GetLowestSuitCount(suitAmountOfCards);
            SUIT randomSuitLowestCount = suitAmountOfCards.GetRandom().Key;
            return GetHighestCardOfSuit(validCards, randomSuitLowestCount);

        }
        /// <summary>
        /// Counts higher cards of the same suit not yet seen in a discard pile or in the given
        /// player's hand. Example: 10♣ has 14 - 10 = 4 higher ranks; with K♣ discarded and A♣ in
        /// hand the result is 4 - 1 - 1 = 2. Cards on the table count as still in play.
        /// </summary>
        private int GetCountHigherCardsStillInPlay(IRegionObject card, CobraPlayer player)
        {

            int higher = GetCountCardsThatAreHigher(card);
            List<IRegionObject> discardList = GetDiscardedCards();
            int discarded = discardList.FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)card.GetData()).Suit && ((ClassicCard)x.GetData()).InternalValue > ((ClassicCard)card.GetData()).InternalValue).Count;
            int inHand = game.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)card.GetData()).Suit && ((ClassicCard)x.GetData()).InternalValue > ((ClassicCard)card.GetData()).InternalValue).Count;
            return higher - discarded - inHand;
        }
        /// <summary>
        /// Number of ranks above this one up to 14, the ace.
        /// </summary>
        private int GetCountCardsThatAreHigher(IRegionObject card)
        {
            int rank = ((ClassicCard)card.GetData()).InternalValue;
            return 14 - rank;
        }
        /// <summary>
        /// Concatenates the cards of every discard pile, in region order.
        /// </summary>
        private List<IRegionObject> GetDiscardedCards()
        {
            List<IRegionObject> cards = new List<IRegionObject>();
            foreach (IRegion r in game.CGManager.GetRegions())
            {
                if (r.GetData().Name == REGION_NAME_DISCARD_PILE)
                {
                    cards.AddRange(r.GetRegionObjectList());
                }
            }
            return cards;
        }
        /// <summary>
        /// Ducking helper: the card just below the current table winner, else the lowest card above
        /// it. Returns null when no card of the winner's suit is held, which sends GetCardToPlay to
        /// its random fallback.
        /// </summary>
        private IRegionObject GetCardLowestChanceOfWinning(List<IRegionObject> validCards, List<IRegionObject> tableCards, CobraPlayer player, SUIT suit)
        {

            IRegionObject winningCard = HeartsUtil.CalculateWinningCard(tableCards, suit);
            IRegionObject lowerRankCard = GetNextLowestRankFromCard(validCards, winningCard);

            if (lowerRankCard != null)
            {
                return lowerRankCard;
            }

            lowerRankCard = GetNextHighestRankFromCard(validCards, winningCard);
            return lowerRankCard;
        }
        /// <summary>
        /// True when every card is of the suit, and also for an empty list.
        /// </summary>
        private bool OnlyCardsOfSuitInValidCards(List<IRegionObject> validCards, SUIT suit)
        {
            List<IRegionObject> temp = new List<IRegionObject>(validCards);
            temp.RemoveAll(x => ((ClassicCard)x.GetData()).Suit == suit);

            return temp.Count == 0;
        }
        /// <summary>
        /// Ranks 14 down to 12 put the ace first and the queen last in the result.
        /// </summary>
        private List<IRegionObject> GetQueenAndHigherFromSuit(List<IRegionObject> hand, SUIT suit)
        {
            List<IRegionObject> toPass = new List<IRegionObject>();
            IRegionObject t = null;
            for (int i = 14; i > 11; i--)
            {
                t = GetCardWithRankAndSuit(hand, suit, i);
                if (t != null)
                {
                    toPass.Add(t);
                }
            }
            return toPass;
        }
        /// <summary>
        /// Sorts the passed list descending in place and removes each card it takes, so the
        /// caller's list loses them.
        /// </summary>
        private List<IRegionObject> GetHighestCards(List<IRegionObject> hand, int cardCountToPass)
        {
            List<IRegionObject> toPass = new List<IRegionObject>();
            hand.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            hand.Reverse();
            while (toPass.Count < cardCountToPass)
            {
                toPass.Add(hand[0]);
                hand.RemoveAt(0);
            }
            return toPass;
        }
        /// <summary>
        /// First card matching both suit and InternalValue, or null via List.Find when none
        /// matches.
        /// </summary>
        private IRegionObject GetCardWithRankAndSuit(List<IRegionObject> cards, SUIT suit, int internalValue)
        {
            return cards.Find(x => ((ClassicCard)x.GetData()).Suit == suit && ((ClassicCard)x.GetData()).InternalValue == internalValue);
        }
        /// <summary>
        /// True once the queen of spades sits in any discard pile.
        /// </summary>
        private bool QueenOfSpadesPlayed()
        {
            foreach (IRegion r in game.CGManager.GetRegions())
            {
                if (r.GetData().Name == REGION_NAME_DISCARD_PILE)
                {
                    if (GetCardWithRankAndSuit(r.GetRegionObjectList(), SUIT.SPADES, 12) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Discard rule while chasing a burst: the lowest card of a shortest suit, ignoring hearts
        /// whenever any non-heart card is held, so hearts are discarded only when nothing else is.
        /// Ties between suits are broken through GetRandom.
        /// </summary>
        private IRegionObject GetCardCannotFollowSuitGoingBurst(List<IRegionObject> validCards)
        {
            IRegionObject ret;
            List<KeyValuePair<SUIT, int>> suitAmountOfCards = GetCardCountForSuits(validCards);
            suitAmountOfCards.RemoveAll(x => x.Value == 0);

            if(!OnlyCardsOfSuitInValidCards(validCards, SUIT.HEARTS))
            {
                suitAmountOfCards = GetLowestSuitCount(suitAmountOfCards, SUIT.HEARTS);
            }else
            {
                suitAmountOfCards = GetLowestSuitCount(suitAmountOfCards);
            }
            

            if (suitAmountOfCards.Count == 0)
            {
                suitAmountOfCards = GetCardCountForSuits(validCards);
                suitAmountOfCards = GetLowestSuitCount(suitAmountOfCards);
            }

            if(suitAmountOfCards.Count > 1)
            {
                ret = GetLowestCardOfSuit(validCards, suitAmountOfCards.GetRandom().Key);
            }else
            {
                ret = GetLowestCardOfSuit(validCards, suitAmountOfCards[0].Key);
            }
            return ret;
        }
        /// <summary>
        /// True when no card of the suit is below rank, so rank itself passes, and also when the
        /// suit is absent. Example: 7♥ and Q♥ with rank 7 gives true; 5♥ gives false.
        /// </summary>
        private bool AllCardsOfSuitInListHigher(List<IRegionObject> hand, SUIT suit, int rank)
        {
            foreach (IRegionObject card in hand.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit))
            {
                if (((ClassicCard)card.GetData()).InternalValue < rank)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Picks a suit through GetRandom among those held most often and returns its lowest card.
        /// With withoutHearts, hearts are removed from the passed list itself; the ToList copy lets
        /// hearts be used again only when nothing else was left.
        /// </summary>
        private IRegionObject GetLowestCardOfSuitWithHighestCount(List<IRegionObject> cards, bool withoutHearts = true)
        {
            if (withoutHearts)
            {
                List<IRegionObject> temp = cards.ToList();
                cards.RemoveAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.HEARTS);
                if (cards.Count == 0)
                {
                    cards = temp;
                }
            }
            List<KeyValuePair<SUIT, int>> cardCountForSuits = GetCardCountForSuits(cards);
            List<KeyValuePair<SUIT, int>> suitsWithHighestCount = GetHighestSuitCount(cardCountForSuits);
            SUIT suitHighestCount = suitsWithHighestCount.GetRandom().Key;
            return GetLowestCardOfSuit(cards, suitHighestCount);
        }
        #endregion

        #region Nr. 0
        /// <summary>
        /// Starts with the regions of the given player, then appends regions for every seat index
        /// rotated relative to the local player.
        /// </summary>
        public List<IRegion> GetPlayerRegions(CobraPlayer player)
        {
            List<IRegion> regionsList = game.CGManager.GetRegionsByPlayerId(player.Id());

            int me = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);// Finds serverside index of this player

            // Example: four players with the local player at index 2 visits ids 2, 3, 0, 1.
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int retVal = (i + GameManager.Singleton.CurrentRoom.Players.Count - me) % GameManager.Singleton.CurrentRoom.Players.Count; //Shift nos so that mine is at the beginning
                foreach (IRegion region in game.CGManager.GetRegionsByPlayerId(retVal))
                {
                    regionsList.Add(region);
                }
            }

            return regionsList;
        }
        #endregion
        #region Nr.fuk
        /// <summary>
        /// Decides whether this seat should try to take every penalty card. It returns false as
        /// soon as any other player's discard pile holds a card with positive Value. Otherwise it
        /// sums this player's own pile and compares the total with a threshold, easing it when the
        /// hearts left in hand are all high.
        /// </summary>
        private bool ShouldGoForBurst(CobraPlayer player, SUIT leadingSuit, bool canFollow)
        {

            // If there are a lot of cards lower than a 7 in my hand, what's the point of going for hearts?
            List<IRegionObject> hand = game.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();

            //============Get penalty points of player going for burst
            int points = 0;
            foreach (IRegion r in game.CGManager.GetRegions())
            {
                if (r.GetData().Name == REGION_NAME_DISCARD_PILE && r.GetPlayer().Id() != player.Id())
                {
                    if (r.GetRegionObjectList().Find(x => ((ClassicCard)x.GetData()).Value > 0) != null)
                    {
                        
                        // Another player already holds penalty value, so this seat cannot collect
                        // all of it.
                        return false;
                    }
                }
                else if (r.GetData().Name == REGION_NAME_DISCARD_PILE && r.GetPlayer().Id() == player.Id())
                {
                    foreach (IRegionObject card in r.GetRegionObjectList())
                    {
                        points += ((ClassicCard)card.GetData()).Value;
                    }
                }
            }
            //================================
            if(leadingSuit == SUIT.HEARTS && !canFollow)
            {
                // Void in a hearts lead, so this trick's hearts go to someone else.
                return false;
            }
            // Integer division makes the half-way mark 8, so totals of 9 to 16 qualify only when
            // every heart still in hand is 7 or higher. Example: 10 points with 8♥ and K♥ gives
            // true, with 5♥ false; 17 or more is always true.
            int scoreNeededForBurst = 17;
            if (points >= scoreNeededForBurst)
            {
                return true;
            }else if(points > scoreNeededForBurst / 2)
            {
                if(AllCardsOfSuitInListHigher(hand, SUIT.HEARTS, 7))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the one other player who appears to be chasing a burst: the only player whose
        /// discard pile holds penalty value, provided that value reaches the same threshold as
        /// ShouldGoForBurst. Returns null when nobody or several players hold penalty value, or
        /// when that player is the one on turn.
        /// </summary>
        private CobraPlayer GetPlayerGoingForBurst(CobraPlayer playerOnTurn)
        {
            int scoreNeededForBurst = 17;
            int points = 0;
            List<CobraPlayer> playersThatCanGoForBurst = new List<CobraPlayer>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {

                foreach (IRegion r in game.CGManager.GetRegions())
                {
                    if (r.GetData().Name == REGION_NAME_DISCARD_PILE && r.GetPlayer().Id() == player.Id())
                    {
                        int temp = 0;
                        foreach (IRegionObject card in r.GetRegionObjectList())
                        {
                            temp += ((ClassicCard)card.GetData()).Value;
                        }
                        // Only piles with a nonzero Value total count; points keeps the last such
                        // total, which belongs to the single candidate whenever exactly one is
                        // found.
                        if (temp != 0)
                        {
                            playersThatCanGoForBurst.Add(player);
                            points = temp;
                        }
                    }
                }
            }
            // More than one player has gotten of hand
            if (playersThatCanGoForBurst.Count != 1)
            {
                return null;
            }
            // Received it yourself pretty odd
            if (playersThatCanGoForBurst[0].Id() == playerOnTurn.Id())
            {
                return null;
            }
            // Player scored enough points to go for burst.
            if (points >= scoreNeededForBurst)
            {
                return playersThatCanGoForBurst[0];
            }
            return null;
        }

        /// <summary>
        /// Returns the only card of the first suit, in shuffled order, that holds exactly one card,
        /// so the chosen singleton varies between calls; null when no suit has exactly one card.
        /// </summary>
        private IRegionObject GetRenongCard(List<IRegionObject> cards)
        {
            List<SUIT> suits = new List<SUIT>
            {
                SUIT.CLUBS,
                SUIT.DIAMONDS,
                SUIT.HEARTS,
                SUIT.SPADES,
            };

            suits.Shuffle();
            foreach (SUIT s in suits)
            {
                if (cards.Count(x => ((ClassicCard)x.GetData()).Suit == s) == 1)
                {
                    return cards.Find(x => ((ClassicCard)x.GetData()).Suit == s);
                }
            }
            return null;
        }
        /// <summary>
        /// Leading: every player must be able to follow spades, and the queen must be already
        /// discarded or in this hand. Following: the queen must be discarded or held and
        /// SafeToWinTrick must hold for the table. All other cases give false.
        /// </summary>
        private bool SafeToPlayKingOrAceOfSpades(List<IRegionObject> tableCards, List<IRegionObject> validCards)
        {
            if (tableCards.Count == 0)
            {
                if (HeartsUtil.GetAllPlayersCanFollowSuit(SUIT.SPADES))
                {
                    if (QueenOfSpadesPlayed() || HasQueenOfSpades(validCards))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (QueenOfSpadesPlayed() || HasQueenOfSpades(validCards))
                {
                    if (SafeToWinTrick(tableCards))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a Unity rich-text explanation that follows GetCardToPlay's branches and lists the
        /// valid cards. Several branches recompute a choice into the card parameter only to name it
        /// in the text. Like DetermineStartingCardToPlay, it may remove the king and ace of spades
        /// from validCards in place. Discard counts and follow checks are read again, so the text
        /// reflects the regions when it runs.
        /// </summary>
        private string GetReasoningForPlayingCard(IRegionObject card, List<IRegionObject> validCards, List<IRegionObject> tableCards, bool shouldGoForBurst)
        {
            // Same leading-suit rule as GetLeadingSuit, inlined.
            SUIT leadingSuit = tableCards.Count <= 0 ? SUIT.NONE : ((ClassicCard)tableCards[0].GetData()).Suit;
            bool canFollowLeadingSuit = HeartsUtil.CanFollowLeadingSuit(validCards, leadingSuit);


            string reason = "Click me to see the reasoning behind my play\n----------------------------------------\n<color=blue>I'm playing the card "+HeartsUtil.CardToString(card)+" and this is my reasoning: \n";
            reason += "The cards I could choose from (my valid cards):";
            foreach (IRegionObject c in validCards)
            {
                reason += "\n\t• " + HeartsUtil.CardToString(c);
            }
            reason += "\n-------------------\n";
            if (validCards.Count == 1)
            {
                reason += "\t•There is only one possible card to play.";
            }else if (AllPenaltyCardsHaveBeenPlayed())
            {
                reason += "\t•All the penalty cards have been played so the outcome of the game won't change.\n\t That's why I'm returning a random card.";
            }else if (tableCards.Count == 0)
            {
                reason += "\t•There are no cards on the table yet.\n\t This means that I can choose the leading suit of this trick";
                List<KeyValuePair<SUIT, int>> cardCountForSuits = GetCardCountForSuits(validCards);
                IRegionObject kingOfSpades = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 13);
                IRegionObject aceOfSpades = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 14);
                // Same king and ace of spades removal as in DetermineStartingCardToPlay; the note
                // about removing them is added only when other cards remain.
                if (!SafeToPlayKingOrAceOfSpades(tableCards, validCards))
                {
                    if (kingOfSpades != null)
                    {
                        validCards.Remove(kingOfSpades);
                        
                    }
                    if (aceOfSpades != null)
                    {
                        validCards.Remove(aceOfSpades);
                    }
                    if(validCards.Count == 0)
                    {
                        if (kingOfSpades != null)
                        {
                            validCards.Add(kingOfSpades);

                        }
                        if (aceOfSpades != null)
                        {
                            validCards.Add(aceOfSpades);
                        }
                    }
                    else
                    {
                        reason += string.Format("\n\t•It's not safe to play the king or ace of spades so I'm removing it from my valid cards.");
                    }

                }


                // Relies on GetCardCountForSuits always returning hearts, diamonds, clubs, spades
                // at indexes 0 to 3.
                reason += string.Format("\n\t•The amount of cards for each suit in my <color=red>valid</color> cards are:\n\t\t•<color=red>♥</color>: {0}\n\t\t•<color=red>♦</color>: {1}\n\t\t•<color=black>♣</color>: {2}\n\t\t•<color=black>♠</color>: {3}", cardCountForSuits[0].Value,
                    cardCountForSuits[1].Value,
                    cardCountForSuits[2].Value,
                    cardCountForSuits[3].Value);


                
                if (!shouldGoForBurst)
                {
                    // Enumerates a copy because RemoveAll changes cardCountForSuits inside the
                    // loop.
                    foreach (KeyValuePair<SUIT, int> suit in new List<KeyValuePair<SUIT, int>>(cardCountForSuits))
                    {
                        if (!HeartsUtil.GetAllPlayersCanFollowSuit(suit.Key))
                        {
                            cardCountForSuits.RemoveAll(x => x.Key == suit.Key);

                            reason += string.Format("\n\t•Not all the players can follow the {0} suit. (We'll try to not use this suit if possible)", suit.Key);

                            // All cards of 'suit' are removed, because it's suit can't be followed.
                        }
                    }
                }


                // GetLowestSuitCount drops zero counts here, so suits not held are never listed as
                // shortest.
                List<KeyValuePair<SUIT, int>> toSort = GetLowestSuitCount(cardCountForSuits);

                if(toSort.Count == 0)
                {
                    cardCountForSuits = GetCardCountForSuits(validCards);
                    toSort = GetLowestSuitCount(cardCountForSuits);
                    reason += string.Format("\n\t•No one can follow any of the suits we have in our valid cards.");
                }

                reason += string.Format("\n\t•The suit(s) with the lowest amount of cards is/are:");

                foreach(KeyValuePair<SUIT, int> suit in toSort)
                {
                    reason += string.Format("\n\t\t•{0} with {1} cards:", suit.Key, suit.Value);

                    foreach (IRegionObject cardq in validCards.FindAll(x=>((ClassicCard)x.GetData()).Suit == suit.Key))
                    {
                        reason += string.Format("\n\t\t\t•{0}", HeartsUtil.CardToString(cardq));
                    }
                }


                if (toSort.Count > 1)
                {
                    
                    reason += string.Format("\n\t•There is more than 1 suit with the lowest count.");
                    
                    // Discard counts per tied suit, sorted ascending, as in the lead logic.
                    List<KeyValuePair<SUIT, int>> discardedCardCountForSuits = new List<KeyValuePair<SUIT, int>>(); // Used for ordering by amount of cards in discard piles.

                    foreach (KeyValuePair<SUIT, int> cardCount in toSort)
                    {

                        discardedCardCountForSuits.Add(new KeyValuePair<SUIT, int>(cardCount.Key, GetCardsInDiscardPilesFromSuit(cardCount.Key)));
                    }
                    discardedCardCountForSuits.Sort((x, y) => x.Value.CompareTo(y.Value));


                    reason += string.Format("\n\t\t•I've checked (read: remembered) the count of each suit in the discard piles and this is the result:");
                    foreach(KeyValuePair<SUIT, int> temp in discardedCardCountForSuits)
                    {
                        reason += string.Format("\n\t\t\t•{0} cards for the {1} suit", temp.Value, temp.Key);
                    }

                    int lowestCount = discardedCardCountForSuits[0].Value;
                    discardedCardCountForSuits.RemoveAll(x => x.Value > lowestCount);
                    // Got the suit(s) with the lowest amount of cards in discard piles. Now check if more than 1, pick the lowest 
                    // card from this suits hand and play it.
                    if (discardedCardCountForSuits.Count > 1)
                    {
                        reason += string.Format("\n\t\t•There are still multiple possibilities so I'm picking the cards with the lowest rank out of these suits.");
                    }
                    else
                    {
                        if (shouldGoForBurst)
                        {
                            reason += string.Format("\n\t\t•I'm going for burst so I play the highest card out of my valid cards with the {0} suit.", discardedCardCountForSuits[0].Key);
                            
                        }
                        else
                        {
                            reason += string.Format("\n\t\t•The most advantageous suit to play after having checked the discard piles is {0} and I'm playing the lowest card of that suit.", discardedCardCountForSuits[0].Key);

                        }
                    }

                    
                }
                else
                {
                    reason += string.Format("\n\t•There is only 1 suit with the lowest count.");
                    if (shouldGoForBurst)
                    {
                        reason += string.Format("\n\t\t•I'm going for burst so I play the highest card out of my valid cards with the {0} suit.", toSort[0].Key);

                    }
                    else
                    {
                        
                        // Reports whether the lowest card of the chosen suit is swapped for
                        // another suit; here that happens when no higher card of it is still out
                        // and other suits are held.
                        IRegionObject cardToPlay = GetLowestCardOfSuit(validCards, toSort[0].Key);
                       
                        if (GetCountHigherCardsStillInPlay(cardToPlay, game.CGManager.ActivePlayer) == 0 && !OnlyCardsOfSuitInValidCards(validCards, ((ClassicCard)cardToPlay.GetData()).Suit))
                        {
                            List<IRegionObject> tV = new List<IRegionObject>(validCards);
                            tV.RemoveAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)cardToPlay.GetData()).Suit);
                            if (tV.Count == 0)
                            {
                                reason += string.Format("\n\t\t•This card ( {0} ) is going to win the trick no matter what but we don't have any better options.", HeartsUtil.CardToString(cardToPlay));
                            }
                            else
                            {
                                reason += string.Format("\n\t\t•The card I was originally going to play ( {0} ) was going to win so I picked another one from a different suit.", HeartsUtil.CardToString(cardToPlay));
                            }
                        }
                        else
                        {
                            reason += string.Format("\n\t\t•I'm playing the lowest card available of the chosen {0} suit:\n\t\t\t•{1}", toSort[0].Key, HeartsUtil.CardToString(cardToPlay));
                        }
                    }
                }
            }
            else if (tableCards.Count == 3)
            {
                // Fourth-card case: the text follows the same order of checks as GetCardToPlay for
                // three cards on the table.
                reason += string.Format("\t•There were 3 cards on the table.\n\t This means that I'm the last one to play a card in this trick. \n\t Being last allows me to easily manipulate the outcome of the trick.");
                reason += string.Format("\n\t•The leading suit of this trick is {0}", leadingSuit);
                if (shouldGoForBurst)
                {
                    reason += string.Format("\n\t•I'm going for a burst this round so I'm trying to take tricks instead of losing them.");
                    if (canFollowLeadingSuit)
                    {
                        reason += string.Format("\n\t\t•I can follow the suit.");
                        // Recomputed only to name the card in the text.
                        card = GetNextHighestRankFromCard(validCards, HeartsUtil.CalculateWinningCard(validCards, leadingSuit));
                        if (card == null)
                        {
                            card = GetHighestCardOfSuit(validCards, leadingSuit);
                            reason += string.Format("\n\t\t•I can't go over the rank of the current winning card so I'll just play the highest card I've of the suit:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                        }
                        else{
                            reason += string.Format("\n\t\t•I can go over the current winning card and I'll do that by playing the next highest card in my hand:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                        }
                    }
                    else
                    {
                        reason += string.Format("\n\t\t•I can't follow the suit so I try to play anything but hearts.\n\t\t I look at the suit with the least amount of cards and play the lowest card of that suit.\n\t\t If there is more than 1 suit with the least amount of cards than pick a random suit and then play the lowest card of that.\n\t\t Only play hearts if you only have hearts in your hand.");
                    }
                    // Play high cards but just enough to win the round
                }
                else
                {
                    // Last out of 4 players, higher chance of winning the trick. 
                    if (HasQueenOfSpades(validCards) && SafeToPlayQueenOfSpades(tableCards))
                    {
                        card = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
                        reason += string.Format("\n\t\t•I have the {0} in my hand and it's safe to play her (read: there is no way I will win the trick by playing her) so that's what I'll do.", HeartsUtil.CardToString(card));
                    }
                    else
                    {
                        if (SafeToWinTrick(tableCards) && canFollowLeadingSuit)
                        {
                            reason += string.Format("\n\t\t•I can follow the leading suit and it's safe to win the trick (read: I won't get any penalty cards by winning this trick).");
                            card = GetHighestCardOfSuit(validCards, leadingSuit);

                            if (leadingSuit == SUIT.SPADES)
                            {
                                if (((ClassicCard)card.GetData()).InternalValue == 12 && HasLowerRankOfSuit(validCards, card))
                                {
                                    card = GetNextLowestRankFromCard(validCards, card);
                                    if (card == null)
                                    {
                                        card = GetHighestCardOfSuit(validCards, leadingSuit);
                                        reason += string.Format("\n\t\t•Unfortunately I can only play the queen of spa");
                                    }
                                    else {
                                        reason += string.Format("\n\t\t•I don't want to play the queen of spades so I'll play the next lowest card:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                                    }
                                }
                                else
                                {
                                    reason += string.Format("\n\t\t•I'm playing the highest card in my hand of the leading suit:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                                }

                            }else
                            {
                                reason += string.Format("\n\t\t•I'm playing the highest card in my hand of the leading suit (I want to get rid of as many high cards as I can):\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                            }
                        }
                        else if (!SafeToWinTrick(tableCards) && canFollowLeadingSuit)
                        {
                            reason += string.Format("\n\t\t•I can follow the leading suit but it's not safe to win the trick (read: I will get penalty cards by winning this trick).");
                            IRegionObject highestCardCurrentTrick = HeartsUtil.CalculateWinningCard(tableCards, leadingSuit);
                            card = GetNextLowestRankFromCard(validCards, highestCardCurrentTrick);
                            if (card == null)
                            {
                                card = GetHighestCardOfSuit(validCards, leadingSuit);
                                reason += string.Format("\n\t\t•Unfortunately I don't have any cards lower than the current winning card ( {0} ) so I might as well play the highest card I have of this suit:\n\t\t\t•{1}", HeartsUtil.CardToString(highestCardCurrentTrick), HeartsUtil.CardToString(card));
                            }
                            else
                            {
                                reason += string.Format("\n\t\t•I'm going to 'duck' this trick by playing the next lowest card:\n\t\t\t•Current winning card: {0}\n\t\t\t•My 'ducking' card: {1}", HeartsUtil.CardToString(highestCardCurrentTrick), HeartsUtil.CardToString(card));
                            }
                        }
                        else if (!canFollowLeadingSuit)
                        {
                            // Same discard order as GetCardCannotFollowSuit: queen of spades, then
                            // highest heart, then highest card of a shortest suit.
                            card = GetCardCannotFollowSuit(validCards);
                            reason += string.Format("\n\t\t•I can't follow the suit for this trick so I'm playing the most disadvantageous card for my opponent (preferably with penalty points):\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                        }
                    }
                }

            }
            else if (tableCards.Count == 2 || tableCards.Count == 1)
            {
                // Second or third card: the text follows the same order of checks as GetCardToPlay
                // for one or two cards on the table.
                reason += string.Format("\t•There were 1 or 2 cards on the table.\n\t I'll always try to 'duck' the cards unless I'm going for burts.");
                if (shouldGoForBurst)
                {
                    reason += string.Format("\n\t•I'm going for a burst this round so I'm trying to take tricks instead of losing them.");
                    if (canFollowLeadingSuit)
                    {

                        card = GetNextHighestRankFromCard(validCards, HeartsUtil.CalculateWinningCard(tableCards, leadingSuit));
                        reason += string.Format("\n\t\t•I can follow the suit.");
                        if (card == null)
                        {
                            card = GetHighestCardOfSuit(validCards, leadingSuit);
                            reason += string.Format("\n\t\t•I can't go over the rank of the current winning card so I'll just play the highest card I've of the suit:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                        }
                        else{
                            reason += string.Format("\n\t\t•I can go over the current winning card and I'll do that by playing the next highest card in my hand:\n\t\t\t•{0}", HeartsUtil.CardToString(card));
                        }
                    }
                    else
                    {
                        reason += string.Format("\n\t\t•I can't follow the suit so I try to play anything but hearts.\n\t\t I look at the suit with the least amount of cards and play the lowest card of that suit.\n\t\t If there is more than 1 suit with the least amount of cards than pick a random suit and then play the lowest card of that.\n\t\t Only play hearts if you only have hearts in your hand.");
                    }
                }
                else
                {
                    if (HasQueenOfSpades(validCards) && SafeToPlayQueenOfSpades(tableCards))
                    {
                        card = GetCardWithRankAndSuit(validCards, SUIT.SPADES, 12);
                        reason += string.Format("\n\t\t•I have the {0} in my hand and it's safe to play her (read: there is no way I will win the trick by playing her) so that's what I'll do.", HeartsUtil.CardToString(card));
                    }
                    else if (canFollowLeadingSuit)
                    {
                        // This branch writes text only and leaves card as passed in.
                        reason += string.Format("\n\t\t•I can follow the suit so I try to duck the cards by playing a card just under the current winning card. (if not possible then I play the next highest card)");
                    }
                    else if (!canFollowLeadingSuit)
                    {
                        card = GetCardCannotFollowSuit(validCards);
                        reason += string.Format("\n\t\t•I can't follow the suit for this trick so I'm playing the most disadvantageous card for my opponent (preferably with penalty points):\n\t\t\t•{0}", HeartsUtil.CardToString(card));

                    }
                }
            }
            // The closing tag ends the blue colour opened at the start of the string.
            reason += string.Format("\nEnd of my reasoning for playing that card.\n-------------------</color>");
            return reason;
        }





    #endregion
}

}
