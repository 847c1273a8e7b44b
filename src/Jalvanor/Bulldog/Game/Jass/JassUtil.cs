/*
 * Static rules helpers for a Jass card game. Cards are region objects whose data is a JassCard,
 * and every calculation reads the game manager's trumpMode and trump. isValidMove asks
 * GetPossibleMoves for the legal cards, which picks a trump or no-trump filter; both filters use
 * GetWinningCard and its FindBest helpers to judge the trick. Scoring uses CalculatePoints times
 * GetPointsMultiplier, and CalculateBestMeld, which values sequences and four-of-a-kinds. The
 * merge helpers pack points and meld into one int.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Bulldog.Game.Jass.Manager;

namespace JalvaNor.Bulldog.Game.Jass
{
    public class JassUtil
    {
        public JassUtil()
        {
        }

        /// <summary>
        /// A move is legal only onto the region whose id is "table", only for the manager's
        /// ActivePlayer, and only if the card is in the legal set computed from the player's "hand"
        /// region against the cards already on the table. The legal set is built before the
        /// active-player check, so GetRegion must succeed even when it is not that player's turn.
        /// </summary>
        public static bool isValidMove(JassGameManager ccgManager, CobraPlayer player, IRegionObject card, IRegion region)
        {
            if (region.GetData().Id == "table")
            {
                List<IRegionObject> cardsInHand = ccgManager.GetRegion(player, "hand").GetRegionObjectList();
                List<IRegionObject> cardsOnTable = region.GetRegionObjectList();
                List<IRegionObject> moves = GetPossibleMoves(cardsInHand, cardsOnTable, ccgManager);

                if(player != ccgManager.ActivePlayer)
                return false;

                return moves.Contains(card);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Dispatches on trumpMode. Any mode other than TRUMP, OBENABE or UNDENUFE puts no
        /// restriction on play, so the whole hand is returned.
        /// </summary>
        public static List<IRegionObject> GetPossibleMoves(List<IRegionObject> cardsInHand, List<IRegionObject> cardsOnTable, JassGameManager ccgManager)
        {
            switch (ccgManager.trumpMode)
            {
                case TRUMPMODE.TRUMP:
                    return GetPossibleTrumpMoves(cardsInHand, cardsOnTable, ccgManager);
                case TRUMPMODE.OBENABE:
                case TRUMPMODE.UNDENUFE:
                    return GetPossibleMovesNoTrump(cardsInHand, cardsOnTable);
                default:
                    return cardsInHand;
            }
        }

        /// <summary>
        /// Legal cards when a trump suit is set. An empty table allows the whole hand. The first
        /// table card sets the suit to follow, and GetWinningCard supplies the card currently
        /// taking the trick.
        /// </summary>
        public static List<IRegionObject> GetPossibleTrumpMoves(List<IRegionObject> cardsInHand, List<IRegionObject> cardsOnTable, JassGameManager ccgManager)
        {
            if (cardsOnTable.Count > 0)
            {
                List<IRegionObject> moves = new List<IRegionObject>();

                SUIT onTableSuit = ((JassCard)cardsOnTable[0].GetData()).Suit;
                IRegionObject tableWinner = GetWinningCard(cardsOnTable, ccgManager);
                JassCard tableWinningCard = (JassCard)tableWinner.GetData();
                List<IRegionObject> trumpsInHand = GetTrumps(cardsInHand, ccgManager.trump);

                // Trump was led. With no trumps in hand, any card may be played. A lone trump of
                // rank 11 does not force the player, so the whole hand is returned. Otherwise the
                // player must beat the winning trump if possible. If no trump beats it, any trump
                // may be played, but non-trumps are still excluded.
                if (onTableSuit == ccgManager.trump)
                {
                    if (trumpsInHand.Count > 0)
                    {
                        if (trumpsInHand.Count == 1 && ((JassCard)trumpsInHand[0].GetData()).Rank == 11)
                        {
                            return cardsInHand;
                        }

                        foreach (IRegionObject card in trumpsInHand)
                        {
                            if (((JassCard)card.GetData()).TrumpInternalValue > tableWinningCard.TrumpInternalValue)
                            {
                                moves.Add(card);
                            }
                        }

                        if (moves.Count == 0) return trumpsInHand;

                        return moves;
                    }
                    return cardsInHand;
                }

                // Another suit was led. The player must follow suit, and trumps are always allowed
                // alongside. Because the led suit is not trump here, appending trumpsInHand cannot
                // add a card twice.
                foreach (IRegionObject card in cardsInHand)
                {
                    if (((JassCard)card.GetData()).Suit == onTableSuit)
                    {
                        moves.Add(card);
                    }
                }

                if (moves.Count == 0)
                {
                    // With no card of the led suit, every card is allowed. A copy is taken so that
                    // the removals below never alter the caller's hand list.
                    moves = new List<IRegionObject>(cardsInHand);
                }
                else
                {
                    moves.AddRange(trumpsInHand);
                }

                // If the trick is already being won by a trump, trumps below it are removed. For
                // example, with a void in the led suit and only low trumps plus one side card,
                // just the side card remains. If every card would be removed, the whole hand is
                // returned instead.
                if (tableWinningCard.Suit == ccgManager.trump)
                {
                    foreach (IRegionObject card in trumpsInHand)
                    {
                        if (((JassCard)card.GetData()).TrumpInternalValue < tableWinningCard.TrumpInternalValue)
                        {
                            moves.Remove(card);
                        }
                    }
                }

                if (moves.Count == 0)
                {
                    return cardsInHand;
                }

                return moves;
            }
            else
            {
                return cardsInHand;
            }
        }

        /// <summary>
        /// Used for OBENABE and UNDENUFE, which have no trumps. The player must follow the first
        /// table card's suit if able, otherwise may play anything. An empty table allows the whole
        /// hand.
        /// </summary>
        public static List<IRegionObject> GetPossibleMovesNoTrump(List<IRegionObject> cardsInHand, List<IRegionObject> cardsOnTable)
        {
            if (cardsOnTable.Count > 0)
            {
                List<IRegionObject> moves = new List<IRegionObject>();

                SUIT onTableSuit = ((JassCard)cardsOnTable[0].GetData()).Suit;

                foreach (IRegionObject card in cardsInHand)
                {
                    if (((JassCard)card.GetData()).Suit == onTableSuit)
                    {
                        moves.Add(card);
                    }
                }

                if (moves.Count == 0)
                {
                    return cardsInHand;
                }

                return moves;
            }
            else
            {
                return cardsInHand;
            }
        }

        /// <summary>
        /// Returns null for a null or empty trick and the only card for a one-card trick. In TRUMP
        /// mode, any trump on the table wins, the highest by TrumpInternalValue. Otherwise the best
        /// card of the led suit wins, compared by the mode's own value.
        /// </summary>
        public static IRegionObject GetWinningCard(List<IRegionObject> cardsOnTable, JassGameManager ccgManager)
        {
            if (cardsOnTable == null)
            {
                return null;
            }

            if (cardsOnTable.Count == 0)
            {
                return null;
            }

            if (cardsOnTable.Count == 1)
            {
                return cardsOnTable[0];
            }

            if (ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                List<IRegionObject> trumps = GetTrumps(cardsOnTable, ccgManager.trump);

                if (trumps.Count == 0)
                {
                    return FindBestNonTrumpCard(cardsOnTable, ccgManager.trumpMode);
                }

                if (trumps.Count == 1)
                {
                    return trumps[0];
                }

                return FindBestTrumpCard(trumps);
            }

            return FindBestNonTrumpCard(cardsOnTable, ccgManager.trumpMode);

        }

        /// <summary>
        /// Filters cards by suit into a new list, in input order. It is also used for non-trump
        /// suits wherever a suit filter is needed.
        /// </summary>
        public static List<IRegionObject> GetTrumps(List<IRegionObject> cards, SUIT trump)
        {
            List<IRegionObject> tmp = new List<IRegionObject>();

            foreach (IRegionObject card in cards)
            {
                if (((JassCard)card.GetData()).Suit == trump)
                {
                    tmp.Add(card);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Only cards of the first card's suit can win; off-suit cards are ignored however high
        /// they are. The value field depends on mode: ObenabeInternalValue, UndenufeInternalValue,
        /// or InternalValue for anything else. The comparison is strict, so on equal values the
        /// earlier card stays the winner.
        /// </summary>
        public static IRegionObject FindBestNonTrumpCard(List<IRegionObject> cards, TRUMPMODE mode)
        {
            if (cards == null) return null;

            if (cards.Count == 0) return null;

            if (cards.Count == 1) return cards[0];

            SUIT firstCardSuit = ((JassCard)cards[0].GetData()).Suit;
            List<IRegionObject> sameSuitCardsOnTable = new List<IRegionObject>();

            foreach (IRegionObject card in cards)
            {
                if (((JassCard)card.GetData()).Suit == firstCardSuit)
                {
                    sameSuitCardsOnTable.Add(card);
                }
            }

            if (sameSuitCardsOnTable.Count == 1)
            {
                return sameSuitCardsOnTable[0];
            }

            // Starting at -1 lets a card whose internal value is 0 still be picked, so a led-suit
            // card is always returned.
            int highestValue = -1;
            IRegionObject tableWinner = null;

            if (mode == TRUMPMODE.OBENABE)
            {
                foreach (IRegionObject card in sameSuitCardsOnTable)
                {
                    int cardValue = ((JassCard)card.GetData()).ObenabeInternalValue;
                    if (cardValue > highestValue)
                    {
                        highestValue = cardValue;
                        tableWinner = card;
                    }
                }
            }
            else if (mode == TRUMPMODE.UNDENUFE)
            {
                foreach (IRegionObject card in sameSuitCardsOnTable)
                {
                    int cardValue = ((JassCard)card.GetData()).UndenufeInternalValue;
                    if (cardValue > highestValue)
                    {
                        highestValue = cardValue;
                        tableWinner = card;
                    }
                }
            }
            else
            {
                foreach (IRegionObject card in sameSuitCardsOnTable)
                {
                    int cardValue = ((JassCard)card.GetData()).InternalValue;
                    if (cardValue > highestValue)
                    {
                        highestValue = cardValue;
                        tableWinner = card;
                    }
                }
            }

            return tableWinner;
        }

        /// <summary>
        /// Picks the card with the greatest TrumpInternalValue. The comparison is strict, so the
        /// first of equal cards wins.
        /// </summary>
        public static IRegionObject FindBestTrumpCard(List<IRegionObject> cards)
        {
            if (cards == null)
            {
                return null;
            }

            if (cards.Count == 0)
            {
                return null;
            }

            if (cards.Count == 1)
            {
                return cards[0];
            }

            // The search starts at 0, so only cards with a positive TrumpInternalValue can be
            // selected.
            int highestValue = 0;
            IRegionObject tableWinner = null;

            foreach (IRegionObject card in cards)
            {
                int cardValue = ((JassCard)card.GetData()).TrumpInternalValue;
                if (cardValue > highestValue)
                {
                    highestValue = cardValue;
                    tableWinner = card;
                }
            }

            return tableWinner;
        }

        /// <summary>
        /// Loads the sprite for a meld's best card. It looks up the deck card by bestCardSuit and
        /// bestCardRank and passes its Front path to the resource manager, which reports through
        /// finished. When meld is 0 the method returns at once and finished is not called, so
        /// callers must not wait on it in that case.
        /// </summary>
        public static void GetCardGameObjectForMeldInfo(JassGameManager ccgManager, MeldInfo info, CobraResourceManager.ResourceLoadedHandler finished)
        {
            if (info.meld == 0) return;

            string path = ccgManager.getCardFromDeck(info.bestCardSuit, info.bestCardRank).Front;

            CobraResourceManager.GetTk2SpriteFromPath(path, finished);
        }

        /// <summary>
        /// Packs points into the digits above the lowest five and meld into the lowest five: 157
        /// points and 50 meld become 15700050. Negative or oversized inputs are logged and give -1.
        /// The points cap keeps points * 100000 + meld inside the int range.
        /// </summary>
        public static int MergePointsAndMeld(int points, int meld)
        {
            if (points > 21463 || meld > 99999)
            {
                Debug.LogError("Can't merge points and meld: values out of range;");
                return -1;
            }

            if (points < 0 || meld < 0)
            {
                Debug.LogError("Can't merge points and meld: values can't be negative;");
                return -1;
            }

            int merged = points * 100000;
            merged += meld;

            return merged;
        }

        /// <summary>
        /// Displays the sum of the two packed parts, not the packed number: 15700050 splits into
        /// 157 and 50 and shows "207".
        /// </summary>
        public static string MergedPointsToString(int mergedPoints)
        {
            int p = 0;
            int m = 0;

            SplitPointsAndMeld(mergedPoints, ref p, ref m);

            return string.Empty + (p + m);
        }

        /// <summary>
        /// Reverses MergePointsAndMeld by integer division and remainder. A -1 error value from the
        /// merge splits into 0 and -1.
        /// </summary>
        public static void SplitPointsAndMeld(int merged, ref int points, ref int meld)
        {
            points = merged / 100000;
            meld = merged % 100000;
        }

        /// <summary>
        /// Scores a pile of won cards. A pile of all 36 cards scores a flat 257 times the
        /// multiplier, for example 514 with spades as trump, and the last-trick bonus is not added
        /// on top. Otherwise, winning the last trick adds 5 before multiplying. In TRUMP mode,
        /// trump-suit cards count their TrumpValue and the rest their Value. OBENABE and UNDENUFE
        /// use their own value fields. Any other mode scores only the bonus.
        /// </summary>
        public static int CalculatePoints(List<IRegionObject> cards, JassGameManager ccgManager, bool wonLastMove)
        {
            if (cards.Count == 36)
            {
                return 257 * GetPointsMultiplier(ccgManager);
            }

            int points = 0;

            if (wonLastMove)
            {
                points += 5;
            }

            if (ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                foreach (IRegionObject cardGameObject in cards)
                {
                    JassCard card = (JassCard)cardGameObject.GetData();
                    if (card.Suit == ccgManager.trump)
                    {
                        points += card.TrumpValue;
                    }
                    else
                    {
                        points += card.Value;
                    }
                }
            }
            else if (ccgManager.trumpMode == TRUMPMODE.OBENABE)
            {
                foreach (IRegionObject cardGameObject in cards)
                {
                    JassCard card = (JassCard)cardGameObject.GetData();
                    points += card.ObenabeValue;
                }
            }
            else if (ccgManager.trumpMode == TRUMPMODE.UNDENUFE)
            {
                foreach (IRegionObject cardGameObject in cards)
                {
                    JassCard card = (JassCard)cardGameObject.GetData();
                    points += card.UndenufeValue;
                }
            }

            points *= GetPointsMultiplier(ccgManager);
            return points;
        }

        /// <summary>
        /// Trump mode doubles scores when clubs or spades is trump and leaves them unchanged for
        /// hearts or diamonds. OBENABE triples and UNDENUFE quadruples. Every other case returns 1.
        /// </summary>
        public static int GetPointsMultiplier(JassGameManager ccgManager)
        {
            if (ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                if (ccgManager.trump == SUIT.CLUBS ||
                    ccgManager.trump == SUIT.SPADES)
                {
                    return 2;
                }
            }
            else
            {
                if (ccgManager.trumpMode == TRUMPMODE.OBENABE)
                {
                    return 3;
                }
                if (ccgManager.trumpMode == TRUMPMODE.UNDENUFE)
                {
                    return 4;
                }
            }

            return 1;
        }

        /// <summary>
        /// Finds the single best meld in cards, which must not be empty when trump is NONE because
        /// the first card then supplies bestSuit. Sequences are counted first, then a better
        /// four-of-a-kind may replace them. The trump marriage is flagged separately in TRUMP mode.
        /// </summary>
        public static MeldInfo CalculateBestMeld(List<IRegionObject> cards, JassGameManager ccgManager)
        {
            MeldInfo info = new MeldInfo();
            SUIT bestSuit = ccgManager.trump;

            if (bestSuit == SUIT.NONE)
            {
                bestSuit = ((JassCard)cards[0].GetData()).Suit;
            }

            ClassicCard bestCard = null;
            int followingCards = 0;
            List<int> relevantRankSortIndex;
            List<SUIT> suitSortIndex = new List<SUIT>() {
				SUIT.HEARTS, 
				SUIT.CLUBS, 
				SUIT.DIAMONDS, 
				SUIT.SPADES ,
				SUIT.NONE
			};
            // Moves the trump suit to the front of the suit order, so equal sequences break ties
            // in favour of trump. When trump is NONE, NONE is what moves to the front.
            suitSortIndex.Remove(ccgManager.trump);
            suitSortIndex.Insert(0, ccgManager.trump);

            // UNDENUFE reverses the rank order, so sequences and the four-of-a-kind search use the
            // manager's UndenufeRankSortIndex instead of RankSortIndex.
            if (ccgManager.trumpMode == TRUMPMODE.UNDENUFE)
            {
                relevantRankSortIndex = ccgManager.UndenufeRankSortIndex;
            }
            else
            {
                relevantRankSortIndex = ccgManager.RankSortIndex;
            }

            followingCards = CombinationUtil.CountFollowingCardsOfSameSuit(
                cards,
                relevantRankSortIndex,
                suitSortIndex,
                ref bestCard);

            // Sequence length sets the meld value: 3 gives 20, 4 gives 50, and each further card
            // adds 50, up to 300 for 9. Shorter runs leave meld at 0.
            switch (followingCards)
            {
                case 9:
                    info.meld = 300;
                    break;

                case 8:
                    info.meld = 250;
                    break;

                case 7:
                    info.meld = 200;
                    break;

                case 6:
                    info.meld = 150;
                    break;

                case 5:
                    info.meld = 100;
                    break;

                case 4:
                    info.meld = 50;
                    break;

                case 3:
                    info.meld = 20;
                    break;

                default:
                    break;
            }

            // Card details are recorded only for runs of three or more, so bestCard is read only
            // when the counter found a real sequence.
            if (followingCards > 2)
            {
                info.followingCards = followingCards;
                info.bestCardRank = bestCard.Rank;
                info.bestCardSuit = bestCard.Suit;
            }

            // A four-of-a-kind is checked only if the sequence meld is below 200, since 200 is the
            // most a four-of-a-kind can give. Rank 11 gives 200, rank 9 gives 150 if that is
            // better, and any other complete rank gives 100 if that is better. Ranks are tried in
            // rank-sort order and the first wins. All of these report bestSuit as the card suit.
            if (info.meld < 200 && CombinationUtil.ContainsFourOfAKind(cards))
            {
                // Counts are indexed directly by rank, so the array needs 14 slots to hold ranks
                // up to 13.
                int[] cardCount = new int[14];

                foreach (IRegionObject cardObject in cards)
                {
                    cardCount[((JassCard)cardObject.GetData()).Rank] += 1;
                }

                if (cardCount[11] == 4)
                {
                    info.meld = 200;
                    info.followingCards = 4;
                    info.bestCardRank = 11;
                    info.bestCardSuit = bestSuit;
                }
                else if (cardCount[9] == 4 &&
                         info.meld < 150)
                {
                    info.meld = 150;
                    info.followingCards = 4;
                    info.bestCardRank = 9;
                    info.bestCardSuit = bestSuit;
                }
                else if (info.meld < 100)
                {
                    foreach (int rank in relevantRankSortIndex)
                    {
                        if (cardCount[rank] == 4)
                        {
                            info.meld = 100;
                            info.followingCards = 4;
                            info.bestCardRank = rank;
                            info.bestCardSuit = bestSuit;
                            break;
                        }
                    }
                }
            }

            if (ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                info.hasMarriage = CheckKingAndQueenOfTrumps(cards, ccgManager.trump);
            }

            return info;
        }

        /// <summary>
        /// Scans Room.Players in order and returns the first player whose "hand" region holds the
        /// given suit and rank, or null if no hand holds it.
        /// </summary>
        public static CobraPlayer getPlayerWithCard(JassGameManager ccgManager, SUIT suit, int rank)
        {
            foreach (CobraPlayer player in ccgManager.Room.Players)
            {
                List<IRegionObject> hand = ccgManager.GetRegion(player, "hand").GetRegionObjectList();

                foreach (IRegionObject card in hand)
                {
                    JassCard jCard = (JassCard)card.GetData();
                    if (jCard.Rank == rank && jCard.Suit == suit)
                    {
                        return player;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decides whether newCardObject may join the cards already chosen for a meld. An empty
        /// selection accepts any card. A selection that is all one rank accepts another card of
        /// that rank. A single card of a different rank falls through, because the pair may still
        /// start a sequence.
        /// </summary>
        public static bool isValidMeldMove(List<IRegionObject> cards, IRegionObject newCardObject, SUIT trump)
        {
            JassCard card = (JassCard)newCardObject.GetData();

            if (cards.Count == 0)
            {
                return true;
            }

            if (CombinationUtil.ContainsXOfAKind(cards, cards.Count))
            {
                if (card.Rank == ((JassCard)cards[0].GetData()).Rank)
                {
                    return true;
                }
                else
                {
                    if (cards.Count > 1)
                        return false;
                }
            }

            List<IRegionObject> cardsNew = new List<IRegionObject>(cards);
            cardsNew.Add(newCardObject);

            // Appends the candidate to a copy and counts the longest same-suit run using this
            // fixed rank order. The move stands if every chosen card is part of that one run.
            int maxnumOfFollowing = CombinationUtil.CountFollowingCardsOfSameSuit(cardsNew, new List<int>() {
				1,
				13,
				12,
				11,
				10,
				9,
				8,
				7,
				6
				});

            if (maxnumOfFollowing == cardsNew.Count)
            {
                return true;
            }

            // Otherwise only the trump cards of rank 12 and 13 are accepted, on their own terms,
            // whatever the rest of the selection holds.
            if (card.Suit == trump)
            {
                switch (card.Rank)
                {
                    case 12:
                        return true;
                    case 13:
                        return true;

                    default:
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// True when cards include both rank 13 and rank 12 of the trump suit, in any order.
        /// CalculateBestMeld uses it to set hasMarriage.
        /// </summary>
        private static bool CheckKingAndQueenOfTrumps(List<IRegionObject> cards, SUIT trump)
        {
            bool king = false,
                 queen = false;

            foreach (IRegionObject trumpCard in cards)
            {
                JassCard jCard = (JassCard)trumpCard.GetData();
                if (jCard.Suit == trump)
                {
                    switch (jCard.Rank)
                    {
                        case 13:
                            king = true;
                            break;
                        case 12:
                            queen = true;
                            continue;
                    }
                }
            }

            return king && queen;
        }

        /// <summary>
        /// Checks the partner card for a pair already partly held. With hasKing set, it matches
        /// rank 12 of trump; otherwise, with hasQueen set, it matches rank 13. It returns false
        /// when neither flag is set.
        /// </summary>
        public static bool IsKingAndQueenOfTrumps(IRegionObject card, SUIT trump, bool hasKing = false, bool hasQueen = false)
        {
            if (hasKing)
            {
                JassCard jKing = (JassCard)card.GetData();
                if (jKing.Rank == 12 && jKing.Suit == trump)
                {
                    return true;
                }
            }
            else if (hasQueen)
            {
                JassCard jQueen = (JassCard)card.GetData();
                if (jQueen.Rank == 13 && jQueen.Suit == trump)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits cards into consecutive groups of four in input order, for example a 36-card pile
        /// into 9 groups. The count must be a multiple of four, or the inner loop indexes past the
        /// end of the list.
        /// </summary>
        public static List<List<IRegionObject>> GetCardsByFour(List<IRegionObject> cards)
        {
            List<List<IRegionObject>> cardsList = new List<List<IRegionObject>>();

            for (int i = 0; i < cards.Count; )
            {
                List<IRegionObject> tmp = new List<IRegionObject>();

                for (int x = 0; x < 4; x++)
                {
                    tmp.Add(cards[i]);
                    i += 1;
                }

                cardsList.Add(tmp);
            }

            return cardsList;
        }

        /// <summary>
        /// Sorts in place, by position in suitSortIndex first and then by position in
        /// rankSortIndex. A suit or rank missing from its index list gets IndexOf -1 and so sorts
        /// before all listed ones. List.Sort is not stable, so cards that compare equal may change
        /// order.
        /// </summary>
        public static void SortBySuitAndRank(ref List<IRegionObject> cards, List<int> rankSortIndex, List<SUIT> suitSortIndex)
        {
            cards.Sort(delegate (IRegionObject x, IRegionObject y)
            {
                SUIT xSuit = ((JassCard)x.GetData()).Suit;
                SUIT ySuit = ((JassCard)y.GetData()).Suit;

                if (suitSortIndex.IndexOf(xSuit) > suitSortIndex.IndexOf(ySuit))
                    return 1;
                if (suitSortIndex.IndexOf(xSuit) < suitSortIndex.IndexOf(ySuit))
                    return -1;

                int xRank = ((JassCard)x.GetData()).Rank;
                int yRank = ((JassCard)y.GetData()).Rank;

                if (rankSortIndex.IndexOf(xRank) > rankSortIndex.IndexOf(yRank))
                    return 1;
                if (rankSortIndex.IndexOf(xRank) < rankSortIndex.IndexOf(yRank))
                    return -1;

                return 0;
            });
        }
		
		/// <summary>
		/// Same ordering as the overload above, applied to JassCard values directly rather than
		/// region objects.
		/// </summary>
		public static void SortBySuitAndRank(ref List<JassCard> cards, List<int> rankSortIndex, List<SUIT> suitSortIndex)
        {
            cards.Sort(delegate (JassCard x, JassCard y)
            {
                SUIT xSuit = x.Suit;
                SUIT ySuit = y.Suit;

                if (suitSortIndex.IndexOf(xSuit) > suitSortIndex.IndexOf(ySuit))
                    return 1;
                if (suitSortIndex.IndexOf(xSuit) < suitSortIndex.IndexOf(ySuit))
                    return -1;

                int xRank = x.Rank;
                int yRank = y.Rank;

                if (rankSortIndex.IndexOf(xRank) > rankSortIndex.IndexOf(yRank))
                    return 1;
                if (rankSortIndex.IndexOf(xRank) < rankSortIndex.IndexOf(yRank))
                    return -1;

                return 0;
            });
        }
    }
}
