/*
 * Checks, lists and compares Big Two plays over hands held as lists of IRegionObject, whose
 * ClassicCard data supplies Rank, Value, InternalValue and Suit. CheckIfTrickIsValid judges one
 * chosen play against the last trick. GetPlayableCards and the GetHigherThan* helpers list every
 * play of the trick's size that beats it. The remaining public helpers enumerate a hand's
 * combinations, test which cards two combinations share, and pick the weakest or strongest
 * combination. All card ordering rests on IsCardHigher: Value decides between different ranks and
 * the suit order decides equal ranks. The class keeps no state, but GetPairs, GetThreeOfAKinds,
 * GetStraights and GetFlushes sort the caller's hand list in place, so the order of cardsOfPlayer
 * changes after most calls.
 */
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using System.Linq;

namespace JalvaNor.Bulldog.Game.BigTwo
{
    public class BigTwoUtil
    {
        /// <summary>
        /// Decides whether cardsOfPlayer may be played on lastPlayedTrick. An empty lastPlayedTrick
        /// means the player leads, so any well-formed single, pair, triple or five-card combination
        /// is accepted. Play sizes other than 1, 2, 3 and 5 always return false, and so does an
        /// empty play, whether through the size check or the default branch. Example: pair on pair
        /// passes only when the play's highest card beats the trick's highest card under
        /// IsCardHigher, so between two pairs of equal rank the one holding the higher suit wins.
        /// </summary>
        public static bool CheckIfTrickIsValid(List<IRegionObject> lastPlayedTrick, List<IRegionObject> cardsOfPlayer)
        {
            //Won't allow to finish on combination higher than combination needed
            if (cardsOfPlayer.Count != lastPlayedTrick.Count &&
                lastPlayedTrick.Count != 0)
            {
                return false;
            }

            // Past the size check, both lists have the same count whenever lastPlayedTrick is
            // non-empty, so every lastPlayedTrick[0] below is in range.
            switch (cardsOfPlayer.Count)
            {
                case 1:
                    if (lastPlayedTrick.Count == 0)
                    {
                        //Can always play a single card
                        return true;
                    }

                    // A single beats a single of another rank by Value; at equal rank the suit
                    // decides, so a heart (suit value 3) beats a club (2).
                    return IsCardHigher(cardsOfPlayer[0], lastPlayedTrick[0]);
                case 2:
                    if (IsPair(cardsOfPlayer))
                    {
                        if (lastPlayedTrick.Count == 0)
                        {
                            return true;
                        }

                        // The pair is represented by its higher card, so the suit of that top card
                        // breaks ties between pairs of the same rank.
                        return IsCardHigher(GetHighestCard(cardsOfPlayer), GetHighestCard(lastPlayedTrick));
                    }

                    return false;
                case 3:
                    if (IsThreeOfAKind(cardsOfPlayer))
                    {
                        if (lastPlayedTrick.Count == 0)
                        {
                            return true;
                        }

                        // All three cards of a triple share one rank, so the first card stands for
                        // the whole triple and IsCardHigher compares the two ranks by Value.
                        return IsCardHigher(cardsOfPlayer[0], lastPlayedTrick[0]);
                    }

                    return false;
                case 5:
                    // Is5CardCombination accepts a straight, flush, full house, four of a kind or
                    // straight flush; any other five cards are refused before any comparison.
                    if (Is5CardCombination(cardsOfPlayer))
                    {
                        if (lastPlayedTrick.Count == 0)
                        {
                            return true;
                        }
                        // Is5CardCombinationHigher ranks first by combination type and only then
                        // by the type's own tie-break.
                        return Is5CardCombinationHigher(cardsOfPlayer, lastPlayedTrick);
                    }

                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns candidate plays sized to the last trick. For a lead or a single trick, the
        /// result is one list whose entry [0] holds every candidate single card rather than one
        /// combination, so callers must read element 0 as a pool of singles. For pairs, triples and
        /// five-card tricks, each inner list is one whole play. Example: a 13-card hand facing a
        /// single gets one list holding just the cards that beat that single.
        /// </summary>
        public static List<List<IRegionObject>> GetPlayableCards(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> playableCards = new List<List<IRegionObject>>();
            // The empty first entry is filled only by the lead and single branches; the other
            // branches return their own lists and discard it.
            playableCards.Add(new List<IRegionObject>());
            // A trick longer than the hand cannot be answered, so the single empty list comes
            // back, the same shape as a single trick that nothing beats.
            if (lastPlayedTrick.Count > cardsOfPlayer.Count)
            {
                return playableCards;
            }
            switch (lastPlayedTrick.Count)
            {
                case 0:
                    // Leading allows any card, so the whole hand is offered as singles.
                    playableCards[0].AddRange(cardsOfPlayer);
                    return playableCards;
                case 1:
                    playableCards[0].AddRange(GetSingleHigherCards(lastPlayedTrick[0], cardsOfPlayer));
                    return playableCards;
                case 2:
                    return GetPairs(lastPlayedTrick, cardsOfPlayer);
                case 3:
                    return GetThreeOfAKinds(lastPlayedTrick, cardsOfPlayer);
                case 5:
                    return GetHigher5CardCombinations(lastPlayedTrick, cardsOfPlayer);
                default:
                    // Tricks of four cards or more than five have no matching play here, so an
                    // empty pool is returned.
                    return playableCards;
            }
        }

        /// <summary>
        /// Classifies the last five-card trick and delegates to the matching GetHigherThan* helper,
        /// copying each returned play into a new inner list. The straight-flush test must run
        /// first, because a straight flush also passes IsFlush further down and would otherwise be
        /// routed to the flush branch. A trick matching none of the five shapes yields an empty
        /// list.
        /// </summary>
        public static List<List<IRegionObject>> GetHigher5CardCombinations(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> playableCards = new List<List<IRegionObject>>();
            if (IsStraightFlush(lastPlayedTrick))
            {
                List<List<IRegionObject>> higherStraightFlushCards =
                    GetHigherThanStraightFlush(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in higherStraightFlushCards)
                {
                    playableCards.Add(new List<IRegionObject>());
                    playableCards[playableCards.Count - 1].AddRange(card);
                }
            }
            else if (CombinationUtil.IsStraight(lastPlayedTrick))
            {
                List<List<IRegionObject>> higherStraightCards =
                    GetHigherThanStraight(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in higherStraightCards)
                {
                    playableCards.Add(new List<IRegionObject>());
                    playableCards[playableCards.Count - 1].AddRange(card);
                }
            }
            else if (IsFlush(lastPlayedTrick))
            {
                List<List<IRegionObject>> higherFlushCards = GetHigherThanFlush(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in higherFlushCards)
                {
                    playableCards.Add(new List<IRegionObject>());
                    playableCards[playableCards.Count - 1].AddRange(card);
                }
            }
            else if (IsFullHouse(lastPlayedTrick))
            {
                List<List<IRegionObject>> higherFullHouseCards = GetHigherThanFullHouse(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in higherFullHouseCards)
                {
                    playableCards.Add(new List<IRegionObject>());
                    playableCards[playableCards.Count - 1].AddRange(card);
                }
            }
            else if (CombinationUtil.IsFourOfAKind(lastPlayedTrick))
            {
                List<List<IRegionObject>> higherFourOfAKindCards =
                    GetHigherThanFourOfAKind(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in higherFourOfAKindCards)
                {
                    playableCards.Add(new List<IRegionObject>());
                    playableCards[playableCards.Count - 1].AddRange(card);
                }
            }

            return playableCards;
        }

        /// <summary>
        /// Gets all available combinations the player has. These are the only combinations where the cards are part of
        /// another combination.
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <returns></returns>
        public static List<List<IRegionObject>> GetAllCombinations(List<IRegionObject> cardsOfPlayer)
        {
            // Gathers, in fixed order, straights, flushes, full houses, four-of-a-kinds, straight
            // flushes, pairs and three-of-a-kinds, each copied into its own inner list. One card
            // can appear in many entries, which is what the overlap helpers below examine. Passing
            // null as the trick to GetFullHouses, GetFourOfAKinds, GetPairs and GetThreeOfAKinds
            // disables every "higher than" filter, so all shapes in the hand are listed.
            List<List<IRegionObject>> result = new List<List<IRegionObject>>();
            // GetStraights sorts the caller's hand by InternalValue, and the later calls re-sort
            // it by suit and then by rank.
            List<List<IRegionObject>> straights = new List<List<IRegionObject>>(GetStraights(cardsOfPlayer));
            foreach (var card in straights)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> flushes = new List<List<IRegionObject>>(GetFlushes(cardsOfPlayer));
            foreach (var card in flushes)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> fullHouses = new List<List<IRegionObject>>(GetFullHouses(null, cardsOfPlayer));
            foreach (var card in fullHouses)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> fourOfAKinds =
                new List<List<IRegionObject>>(GetFourOfAKinds(null, cardsOfPlayer));
            foreach (var card in fourOfAKinds)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            // The straights computed above are reused, so straight flushes are filtered from them
            // instead of enumerating every straight a second time.
            List<List<IRegionObject>> straightFlushes = new List<List<IRegionObject>>(GetStraightFlushes(straights, cardsOfPlayer));
            foreach (var card in straightFlushes)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> pairs = new List<List<IRegionObject>>(GetPairs(null, cardsOfPlayer));
            foreach (var card in pairs)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> threeOfAKinds =
                new List<List<IRegionObject>>(GetThreeOfAKinds(null, cardsOfPlayer));
            foreach (var card in threeOfAKinds)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            // GetThreeOfAKinds runs last and sorts by Rank, so the caller's hand list comes back
            // ordered by Rank.
            return result;
        }

        /// <summary>
        /// Gets all available combinations the player has. These are the only combinations where the cards are part of
        /// another combination.
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <returns></returns>
        public static List<List<IRegionObject>> GetAll5CardCombinations(List<IRegionObject> cardsOfPlayer)
        {
            // Lists only the five-card shapes: straights, flushes, full houses and
            // four-of-a-kinds. Straight flushes are not gathered separately, but they still appear
            // among the straights, because GetStraights does not exclude one-suit runs.
            List<List<IRegionObject>> result = new List<List<IRegionObject>>();
            List<List<IRegionObject>> straights = new List<List<IRegionObject>>(GetStraights(cardsOfPlayer));
            foreach (var card in straights)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> flushes = new List<List<IRegionObject>>(GetFlushes(cardsOfPlayer));
            foreach (var card in flushes)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> fullHouses = new List<List<IRegionObject>>(GetFullHouses(null, cardsOfPlayer));
            foreach (var card in fullHouses)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }

            List<List<IRegionObject>> fourOfAKinds =
                new List<List<IRegionObject>>(GetFourOfAKinds(null, cardsOfPlayer));
            foreach (var card in fourOfAKinds)
            {
                result.Add(new List<IRegionObject>());
                result[result.Count - 1].AddRange(card);
            }
            return result;
        }

        /// <summary>
        /// Builds every answer to a straight. Straights are kept when their top InternalValue
        /// exceeds the trick's. Every flush, full house, four-of-a-kind and straight flush in the
        /// hand is added without comparison, because each outranks a straight in
        /// GetValueOfCombination. Example: against a straight topped by InternalValue 9, a held
        /// straight topped by 10 stays, and straights topped by 9 or 8 are dropped.
        /// </summary>
        private static List<List<IRegionObject>> GetHigherThanStraight(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> storedCards = new List<List<IRegionObject>>();
            List<List<IRegionObject>> higherStraights = new List<List<IRegionObject>>();
            if (ContainsStraight(cardsOfPlayer))
            {
                higherStraights = GetStraights(cardsOfPlayer);
                // The loop walks backwards, so removing entry i never shifts an entry that is
                // still to be visited.
                for (int i = higherStraights.Count - 1; i >= 0; i--)
                {
                    // The straight stays only if its top InternalValue is higher: equal straights
                    // never beat each other (Is5CardCombinationHigher), whatever their suits.
                    if (GetCardWithHighestInternalValue(higherStraights[i])
                            .GetData<ClassicCard>().InternalValue !=
                        GetCardWithHighestInternalValue(lastPlayedTrick)
                            .GetData<ClassicCard>().InternalValue)
                    {
                        // Inside this branch the two tops differ, so a lower top is removed and a
                        // higher top is kept by the continue below.
                        if (GetCardWithHighestInternalValue(higherStraights[i])
                                .GetData<ClassicCard>().InternalValue <
                            GetCardWithHighestInternalValue(lastPlayedTrick)
                                .GetData<ClassicCard>().InternalValue)
                        {
                            higherStraights.Remove(higherStraights[i]);
                        }
                        continue;
                    }

                    higherStraights.Remove(higherStraights[i]);
                }

                foreach (var card in higherStraights)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            // GetFlushes sorts the caller's hand by suit as a side effect.
            if (ContainsFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> flushes = GetFlushes(cardsOfPlayer);
                foreach (var card in flushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (CombinationUtil.ContainsFullHouse(cardsOfPlayer))
            {
                // The straight is handed to GetFullHouses as its trick, but GetThreeOfAKinds
                // filters only when that trick is itself a three-card triple, so every full house
                // here passes unfiltered.
                List<List<IRegionObject>> fullHouses = GetFullHouses(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in fullHouses)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (CombinationUtil.ContainsFourOfAKind(cardsOfPlayer))
            {
                List<List<IRegionObject>> fourOfAKinds =
                    GetFourOfAKinds(null, cardsOfPlayer);
                foreach (var card in fourOfAKinds)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (ContainsStraightFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> straightFlushes =
                    GetStraightFlushes(null, cardsOfPlayer);
                foreach (var card in straightFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            return storedCards;
        }

        /// <summary>
        /// Builds every answer to a flush. A flush is kept only when its highest card, compared by
        /// Value and then by suit through IsCardHigher, beats the trick's highest card. Every full
        /// house, four-of-a-kind and straight flush is then added unconditionally, since each
        /// outranks a flush. GetFlushes yields at most one flush per suit, so at most four flush
        /// candidates are checked.
        /// </summary>
        private static List<List<IRegionObject>> GetHigherThanFlush(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> storedCards = new List<List<IRegionObject>>();
            if (ContainsFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> higherFlushes = GetFlushes(cardsOfPlayer);
                for (int i = higherFlushes.Count - 1; i >= 0; i--)
                {
                    // Example: two flushes whose top cards share a rank are separated by suit, so
                    // a spade-topped flush beats a heart-topped one.
                    if (!IsCardHigher(GetHighestCard(higherFlushes[i]), GetHighestCard(lastPlayedTrick)))
                    {
                        higherFlushes.Remove(higherFlushes[i]);
                    }
                }

                foreach (var card in higherFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (CombinationUtil.ContainsFullHouse(cardsOfPlayer))
            {
                // As with straights, a five-card trick never triggers the triple filter inside
                // GetFullHouses, so every house comes back and is filtered just below.
                List<List<IRegionObject>> fullHouses = GetFullHouses(lastPlayedTrick, cardsOfPlayer);
                foreach (var card in fullHouses)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (CombinationUtil.ContainsFourOfAKind(cardsOfPlayer))
            {
                List<List<IRegionObject>> fourOfAKinds =
                    GetFourOfAKinds(null, cardsOfPlayer);
                foreach (var card in fourOfAKinds)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (ContainsStraightFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> straightFlushes =
                    GetStraightFlushes(null, cardsOfPlayer);
                foreach (var card in straightFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            return storedCards;
        }

        /// <summary>
        /// Builds every answer to a full house. A house is compared by the Value of its three
        /// matching cards, taken from GetValueFullHouseOrFourOfAKind. Every four-of-a-kind and
        /// straight flush is then appended. Example: a trick of 5,5,9,9,9 has group value 9, so a
        /// held house built on three 7s is removed.
        /// </summary>
        private static List<List<IRegionObject>> GetHigherThanFullHouse(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> storedCards = new List<List<IRegionObject>>();
            if (CombinationUtil.ContainsFullHouse(cardsOfPlayer))
            {
                List<List<IRegionObject>> fullHouses = GetFullHouses(lastPlayedTrick, cardsOfPlayer);
                for (int i = fullHouses.Count - 1; i >= 0; i--)
                {
                    // Only a strictly lower group value is removed, so a house whose group value
                    // equals the trick's is kept by this test.
                    if (GetValueFullHouseOrFourOfAKind(fullHouses[i]) <
                        GetValueFullHouseOrFourOfAKind(lastPlayedTrick))
                    {
                        fullHouses.Remove(fullHouses[i]);
                    }
                }

                foreach (var card in fullHouses)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (CombinationUtil.ContainsFourOfAKind(cardsOfPlayer))
            {
                List<List<IRegionObject>> fourOfAKinds =
                    GetFourOfAKinds(null, cardsOfPlayer);
                foreach (var card in fourOfAKinds)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (ContainsStraightFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> straightFlushes =
                    GetStraightFlushes(null, cardsOfPlayer);
                foreach (var card in straightFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            return storedCards;
        }

        /// <summary>
        /// Builds every answer to a four-of-a-kind. lastPlayedTrick must be non-empty, because its
        /// first element, whichever card sits there, is passed to GetFourOfAKinds as the bar the
        /// four matching cards must beat. The survivors are then filtered by group value, and every
        /// straight flush is appended.
        /// </summary>
        private static List<List<IRegionObject>> GetHigherThanFourOfAKind(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> storedCards = new List<List<IRegionObject>>();
            if (CombinationUtil.ContainsFourOfAKind(cardsOfPlayer))
            {
                List<List<IRegionObject>> fourOfAKinds =
                    GetFourOfAKinds(lastPlayedTrick[0], cardsOfPlayer);
                for (int i = fourOfAKinds.Count - 1; i >= 0; i--)
                {
                    // The second filter compares the four-card group's Value with the trick's, and
                    // removes only lower values.
                    if (GetValueFullHouseOrFourOfAKind(fourOfAKinds[i]) <
                        GetValueFullHouseOrFourOfAKind(lastPlayedTrick))
                    {
                        fourOfAKinds.Remove(fourOfAKinds[i]);
                    }
                }

                foreach (var card in fourOfAKinds)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            if (ContainsStraightFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> straightFlushes =
                    GetStraightFlushes(null, cardsOfPlayer);
                foreach (var card in straightFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            return storedCards;
        }

        /// <summary>
        /// Only straight flushes can beat a straight flush. Each side is represented by its card
        /// with the highest Rank, and the two are compared by IsCardHigher: Value when the ranks
        /// differ, suit when they are equal.
        /// </summary>
        private static List<List<IRegionObject>> GetHigherThanStraightFlush(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> storedCards = new List<List<IRegionObject>>();
            if (ContainsStraightFlush(cardsOfPlayer))
            {
                List<List<IRegionObject>> straightFlushes = GetStraightFlushes(null, cardsOfPlayer);
                for (int i = straightFlushes.Count - 1; i >= 0; i--)
                {
                    if (!IsCardHigher(GetHighestRankedCard(straightFlushes[i]),
                        GetHighestRankedCard(lastPlayedTrick)))
                    {
                        straightFlushes.Remove(straightFlushes[i]);
                    }
                }

                foreach (var card in straightFlushes)
                {
                    storedCards.Add(new List<IRegionObject>());
                    storedCards[storedCards.Count - 1].AddRange(card);
                }
            }

            return storedCards;
        }

        /// <summary>
        /// Counts distinct consecutive InternalValues and ignores suits, so five cards in a run of
        /// mixed suits count as a straight.
        /// </summary>
        private static bool ContainsStraight(List<IRegionObject> cardsOfPlayer)
        {
            return CountOfFollowingCards(cardsOfPlayer) >= 5;
        }

        /// <summary>
        /// Enumerates every straight and returns on the first one that is all one suit. The work
        /// grows with the product of the duplicate cards at each rank in a run.
        /// </summary>
        private static bool ContainsStraightFlush(List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> straights = GetStraights(cardsOfPlayer);
            foreach (var st in straights)
            {
                if (IsFlush(st))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool ContainsFlush(List<IRegionObject> cardsOfPlayer)
        {
            return CombinationUtil.ContainsFlushOfX(cardsOfPlayer, 5);
        }

        /// <summary>
        /// Checks if the passed list contains any of the valid combinations
        /// 
        /// Also makes sure there's at least 5 cards because no combination 
        /// applies to players with less than 5 cards
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <returns></returns>
        public static bool ContainsCombination(List<IRegionObject> cardsOfPlayer)
        {
            if (cardsOfPlayer.Count >= 5)
            {
                // No separate straight-flush test is needed, because any straight flush also
                // satisfies ContainsStraight.
                if (ContainsStraight(cardsOfPlayer) ||
                    ContainsFlush(cardsOfPlayer) ||
                    CombinationUtil.ContainsFullHouse(cardsOfPlayer) ||
                    CombinationUtil.ContainsFourOfAKind(cardsOfPlayer))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the combinations in which the card is used.
        /// 
        /// IE: Only gets the 3♠ combinations in which 3♠ is present
        /// </summary>
        /// <param name="combinations"></param>
        /// <param name="card"></param>
        /// <returns></returns>
        public static List<List<IRegionObject>> GetCombinationsWithCard(List<List<IRegionObject>> combinations,
            IRegionObject card)
        {
            // Only the outer list is copied; each kept combination is the same list object as in
            // combinations, so editing a returned combination edits the input's entry too.
            // Membership is tested with List.Contains, which uses the cards' equality.
            List<List<IRegionObject>> result = new List<List<IRegionObject>>(combinations);
            for (int i = result.Count - 1; i >= 0; i--)
            {
                if (!result[i].Contains(card))
                {
                    result.Remove(result[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first combination, in list order, that holds every card of cardsToBePlayed;
        /// Except leaves nothing exactly when the played cards form a subset. The while body runs
        /// once: the foreach either returns a match or finishes, after which searching becomes true
        /// and null is returned. An empty possibleCombinations gives null. An empty cardsToBePlayed
        /// matches the first combination. The result is the stored list itself, not a copy.
        /// </summary>
        public static List<IRegionObject> GetCombinationWithCards(List<IRegionObject> cardsToBePlayed,
            List<List<IRegionObject>> possibleCombinations)
        {
            bool searching = false;
            while (searching == false)
            {
                foreach (var possibleCombination in possibleCombinations)
                {
                    if (!cardsToBePlayed.Except(possibleCombination).Any())
                    {
                        return possibleCombination;
                    }
                }

                searching = true;
            }

            return null;
        }

        /// <summary>
        /// Returns true if all cards are part of another combination than the combination ignored
        /// 
        /// Used to check if advanced logic is possible, that is, the AI won't break up
        /// a combination yet understands it can play 2 2's together.
        /// </summary>
        /// <param name="combinations"></param>
        /// <param name="cards"></param>
        /// <param name="combinationNotIncluded"></param>
        /// <returns></returns>
        public static bool AreAllCardsPartOfOtherCombination(List<List<IRegionObject>> combinations,
            List<IRegionObject> cards, List<IRegionObject> combinationNotIncluded)
        {
            // A combination counts when it contains every card. Intersect yields the distinct
            // shared cards, so its count equals cards.Count only when all cards are present and
            // cards holds no duplicates. The excluded combination is recognised with
            // SequenceEqual, element by element in list order. Null combinationNotIncluded
            // excludes nothing. Example: two cards that both sit in a held full house make this
            // true, and an empty cards list is true for the first combination that is not
            // excluded.
            foreach (var combination in combinations)
            {
                combination.OrderBy(c => c);
                if (combinationNotIncluded != null)
                {
                    combinationNotIncluded.OrderBy(c => c);
                    if (!combination.SequenceEqual(combinationNotIncluded))
                    {
                        List<IRegionObject> results = combination.Intersect(cards).ToList();
                        if (results.Count == cards.Count)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    List<IRegionObject> results = combination.Intersect(cards).ToList();
                    if (results.Count == cards.Count)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if any of the cards is part of another combination than the combination ignored
        /// 
        /// Used to check if advanced logic is possible, that is, the AI won't break up
        /// a combination yet understands it can play 2 aces together.
        /// </summary>
        /// <param name="combinations"></param>
        /// <param name="cards"></param>
        /// <param name="combinationNotIncluded"></param>
        /// <returns></returns>
        public static bool IsAnyCardPartOfCombination(List<List<IRegionObject>> combinations, List<IRegionObject> cards,
            List<IRegionObject> combinationNotIncluded = null)
        {
            // Returns true as soon as one combination that is not excluded shares at least one
            // card with cards. An empty cards list, or an empty combinations list, returns false.
            // The excluded combination is matched by SequenceEqual in list order, as in
            // AreAllCardsPartOfOtherCombination.
            List<IRegionObject> results = new List<IRegionObject>();
            if (combinationNotIncluded != null)
            {
                foreach (var combination in combinations)
                {
                    combination.OrderBy(c => c);
                    combinationNotIncluded.OrderBy(c => c);
                    if (!combination.SequenceEqual(combinationNotIncluded))
                    {
                        results = combination.Intersect(cards).ToList();
                        if (results.Count != 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            foreach (var combination in combinations)
            {
                results = combination.Intersect(cards).ToList();
                if (results.Count != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Single-card form of the overlap test: true when any combination other than the excluded
        /// one holds the card according to List.Contains. With no combinations, the result is
        /// false.
        /// </summary>
        public static bool IsCardPartOfOtherCombination(List<List<IRegionObject>> combinations, IRegionObject card,
            List<IRegionObject> combinationNotIncluded = null)
        {
            foreach (var combination in combinations)
            {
                combination.OrderBy(c => c);
                if (combinationNotIncluded != null)
                {
                    combinationNotIncluded.OrderBy(c => c);
                    if (!combination.SequenceEqual(combinationNotIncluded))
                    {
                        if (combination.Contains(card))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (combination.Contains(card))
                    {
                        return true;
                    }

                }


            }

            return false;
        }

        /// <summary>
        /// Gets the combination with the lowest total value
        /// 
        /// This is based of low card, so the combo with the lowest card wins
        /// </summary>
        /// <param name="combinations"></param>
        /// <returns></returns>
        public static List<IRegionObject> GetCombinationWithLowestValue(List<List<IRegionObject>> combinations)
        {
            // Keeps a running choice and compares only highest cards, so combination type plays no
            // part. The first combination is copied. A later one replaces the choice unless its
            // highest card beats the current highest card, so among combinations sharing the same
            // top card the last one wins. Those later replacements keep the caller's list object
            // itself. An empty input returns an empty list.
            List<IRegionObject> result = new List<IRegionObject>();
            foreach (var combination in combinations)
            {
                if (result.Count == 0)
                {
                    result = new List<IRegionObject>(combination);
                    continue;
                }

                if (IsCardHigher(GetHighestCard(combination), GetHighestCard(result)))
                {
                    continue;
                }

                result = combination;
            }

            return result;
        }

        /// <summary>
        /// Gets the combination with the highest total value
        /// 
        /// This is based of high card and combination type, so the combo with the highest card or stronger type wins
        /// </summary>
        /// <param name="combinations"></param>
        /// <returns></returns>
        public static List<IRegionObject> GetCombinationWithHighestValue(List<List<IRegionObject>> combinations)
        {
            // A combination replaces the current choice when its highest card is higher, or when
            // GetValueOfCombination ranks its type higher, whichever test holds. For example, a
            // full house (2) topped by a lower card still replaces a flush (1), and a straight (0)
            // topped by a higher card than the flush's also replaces it. Pairs and triples score
            // -1, so among them only the top card decides. Every choice is copied.
            List<IRegionObject> result = new List<IRegionObject>();
            foreach (var combination in combinations)
            {
                if (result.Count == 0)
                {
                    result = new List<IRegionObject>(combination);
                    continue;
                }

                if (!(IsCardHigher(GetHighestCard(combination), GetHighestCard(result)) ||
                      GetValueOfCombination(combination) > GetValueOfCombination(result)))
                {
                    continue;
                }

                result = new List<IRegionObject>(combination);
            }

            return result;
        }

        /// <summary>
        /// Returns the hand's cards that beat lastPlayedCard under IsCardHigher, in the hand's
        /// current order.
        /// </summary>
        private static List<IRegionObject> GetSingleHigherCards(IRegionObject lastPlayedCard,
            List<IRegionObject> cardsOfPlayer)
        {
            List<IRegionObject> higherCards = new List<IRegionObject>();
            foreach (var card in cardsOfPlayer)
            {
                if (IsCardHigher(card, lastPlayedCard))
                {
                    higherCards.Add(card);
                }
            }

            return higherCards;
        }

        /// <summary>
        /// Sorts the caller's hand by Rank in place, so equal ranks sit side by side, then pairs
        /// each card with up to three following cards. This finds every pair within a group of up
        /// to four equal ranks. Example: four cards of one rank at positions 0..3 in a four-card
        /// hand give (0,3), (0,2), (0,1), then (1,2), (1,3), then (2,3): six pairs, every choice of
        /// two from four.
        /// </summary>
        public static List<List<IRegionObject>> GetPairs(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            cardsOfPlayer.Sort(
                delegate(IRegionObject x, IRegionObject y)
                {
                    return x.GetData<ClassicCard>().Rank.CompareTo(y.GetData<ClassicCard>().Rank);
                });
            List<List<IRegionObject>> possiblePairs = new List<List<IRegionObject>>();
            if (CombinationUtil.ContainsPair(cardsOfPlayer))
            {
                for (int i = 0; i < cardsOfPlayer.Count; i++)
                {
                    List<IRegionObject> pair;
                    // Near the end of the list fewer partners exist, so the later branches check
                    // only i+1 and i+2, and then only i+1, keeping every index within range.
                    if (i < cardsOfPlayer.Count - 3)
                    {
                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 3]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 3]);
                        }

                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 2]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 2]);
                        }

                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 1]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 1]);
                        }
                    }
                    else if (i < cardsOfPlayer.Count - 2)
                    {
                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 1]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 1]);
                        }

                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 2]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 2]);
                        }
                    }
                    else if (i < cardsOfPlayer.Count - 1)
                    {
                        pair = new List<IRegionObject>();
                        pair.Add(cardsOfPlayer[i]);
                        pair.Add(cardsOfPlayer[i + 1]);
                        if (CombinationUtil.IsPair(pair))
                        {
                            possiblePairs.Add(new List<IRegionObject>());
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i]);
                            possiblePairs[possiblePairs.Count - 1].Add(cardsOfPlayer[i + 1]);
                        }
                    }
                }
            }

            // The result is filtered only when a non-empty trick is itself a pair by
            // CombinationUtil.IsPair. Then a pair survives only if its top card beats the trick's
            // top card, so a pair of the same rank survives only with the higher top suit.
            if (lastPlayedTrick != null && lastPlayedTrick.Count != 0 &&
                possiblePairs.Count != 0)
            {
                if (CombinationUtil.IsPair(lastPlayedTrick))
                {
                    for (int i = possiblePairs.Count - 1; i >= 0; i--)
                    {
                        if (!IsCardHigher(GetHighestCard(possiblePairs[i]), GetHighestCard(lastPlayedTrick)))
                        {
                            possiblePairs.Remove(possiblePairs[i]);
                        }
                    }
                }
            }

            return possiblePairs;
        }

        /// <summary>
        /// Sorts the caller's hand by Rank in place. If cards i and i+3 share a rank, four cards of
        /// that rank fill i..i+3, and all four triples from those positions are emitted. Otherwise
        /// cards i..i+2 are checked directly. A non-null trick that is itself a triple then filters
        /// the result by Value.
        /// </summary>
        public static List<List<IRegionObject>> GetThreeOfAKinds(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> possibleThreeOfAKinds = new List<List<IRegionObject>>();
            cardsOfPlayer.Sort(
                delegate(IRegionObject x, IRegionObject y)
                {
                    return x.GetData<ClassicCard>().Rank.CompareTo(y.GetData<ClassicCard>().Rank);
                });
            for (int i = 0; i < cardsOfPlayer.Count; i++)
            {
                List<IRegionObject> threeOfAKind;
                if (i < cardsOfPlayer.Count - 3)
                {
                    threeOfAKind = new List<IRegionObject>();
                    threeOfAKind.Add(cardsOfPlayer[i]);
                    threeOfAKind.Add(cardsOfPlayer[i + 3]);
                    if (CombinationUtil.IsPair(threeOfAKind))
                    {
                        // MakeCombinations picks 3 of the 4 positions in lexicographic order:
                        // {i,i+1,i+2}, {i,i+1,i+3}, {i,i+2,i+3}, {i+1,i+2,i+3}.
                        List<List<int>> possibleCombinations =
                            MakeCombinations(new int[] {i, i + 1, i + 2, i + 3}, 3, 0, new int[3],
                                new List<List<int>>());
                        foreach (var possibleCombination in possibleCombinations)
                        {
                            possibleThreeOfAKinds.Add(new List<IRegionObject>());
                            foreach (var comboIndex in possibleCombination)
                            {
                                possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                                    .Add(cardsOfPlayer[comboIndex]);
                            }
                        }

                        // Skips the direct three-card check for this i, since the four triples
                        // above already include cards i..i+2.
                        continue;
                    }

                    threeOfAKind = new List<IRegionObject>();
                    threeOfAKind.Add(cardsOfPlayer[i]);
                    threeOfAKind.Add(cardsOfPlayer[i + 1]);
                    threeOfAKind.Add(cardsOfPlayer[i + 2]);
                    if (CombinationUtil.IsThreeOfAKind(threeOfAKind))
                    {
                        possibleThreeOfAKinds.Add(new List<IRegionObject>());
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i]);
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i + 1]);
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i + 2]);
                    }
                }
                else if (i < cardsOfPlayer.Count - 2)
                {
                    // In the last stretch no fourth card exists, so only the three consecutive
                    // cards are checked.
                    threeOfAKind = new List<IRegionObject>();
                    threeOfAKind.Add(cardsOfPlayer[i]);
                    threeOfAKind.Add(cardsOfPlayer[i + 1]);
                    threeOfAKind.Add(cardsOfPlayer[i + 2]);
                    if (CombinationUtil.IsThreeOfAKind(threeOfAKind))
                    {
                        possibleThreeOfAKinds.Add(new List<IRegionObject>());
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i]);
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i + 1]);
                        possibleThreeOfAKinds[possibleThreeOfAKinds.Count - 1]
                            .Add(cardsOfPlayer[i + 2]);
                    }
                }
            }

            if (lastPlayedTrick != null && lastPlayedTrick.Count != 0 &&
                possibleThreeOfAKinds.Count != 0)
            {
                if (IsThreeOfAKind(lastPlayedTrick))
                {
                    for (int i = possibleThreeOfAKinds.Count - 1; i >= 0; i--)
                    {
                        // The first card's Value stands for the triple's rank. The comparison is
                        // <=, so triples equal in Value to the trick are dropped too.
                        if (possibleThreeOfAKinds[i][0].GetData<ClassicCard>().Value <=
                            lastPlayedTrick[0].GetData<ClassicCard>().Value)
                        {
                            possibleThreeOfAKinds.Remove(possibleThreeOfAKinds[i]);
                        }
                    }
                }
            }

            return possibleThreeOfAKinds;
        }

        /// <summary>
        /// Every four-of-a-kind found at i..i+3 is emitted once for each card of another rank,
        /// added last as the fifth card, so four of a kind in a 13-card hand gives 9 five-card
        /// plays. With partOfThreeOfAKind set, only fours whose card at i beats that card are kept.
        /// The caller's list order is left untouched.
        /// </summary>
        public static List<List<IRegionObject>> GetFourOfAKinds(IRegionObject partOfThreeOfAKind,
            List<IRegionObject> cardsOfPlayer)
        {
            List<List<IRegionObject>> possibleFourOfAKinds = new List<List<IRegionObject>>();
            // The loop reads four adjacent cards, so it works on a copy sorted by rank; callers
            // may pass a hand that GetFlushes left sorted by suit.
            cardsOfPlayer = cardsOfPlayer.OrderBy(c => c.GetData<ClassicCard>().Rank).ToList();
            for (int i = 0; i < cardsOfPlayer.Count; i++)
            {
                if (i < cardsOfPlayer.Count - 3)
                {
                    List<IRegionObject> fourOfAKind;
                    if (partOfThreeOfAKind == null)
                    {
                        fourOfAKind = new List<IRegionObject>();
                        fourOfAKind.Add(cardsOfPlayer[i]);
                        fourOfAKind.Add(cardsOfPlayer[i + 1]);
                        fourOfAKind.Add(cardsOfPlayer[i + 2]);
                        fourOfAKind.Add(cardsOfPlayer[i + 3]);
                        if (CombinationUtil.IsFourOfAKind(fourOfAKind))
                        {
                            // Every card of another rank becomes a candidate fifth card, and each
                            // candidate gives a separate five-card list.
                            foreach (var card in cardsOfPlayer)
                            {
                                if (card.GetData<ClassicCard>().Rank !=
                                    cardsOfPlayer[i].GetData<ClassicCard>().Rank)
                                {
                                    possibleFourOfAKinds.Add(new List<IRegionObject>());
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 1]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 2]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 3]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(card);
                                }
                            }
                        }
                    }
                    else
                    {
                        fourOfAKind = new List<IRegionObject>();
                        fourOfAKind.Add(cardsOfPlayer[i]);
                        fourOfAKind.Add(cardsOfPlayer[i + 1]);
                        fourOfAKind.Add(cardsOfPlayer[i + 2]);
                        fourOfAKind.Add(cardsOfPlayer[i + 3]);
                        // Only the first card of the four is compared; all four share its rank, so
                        // Value decides unless partOfThreeOfAKind has that same rank, in which
                        // case suit decides.
                        if (CombinationUtil.IsFourOfAKind(fourOfAKind) &&
                            IsCardHigher(cardsOfPlayer[i], partOfThreeOfAKind))
                        {
                            foreach (var card in cardsOfPlayer)
                            {
                                if (card.GetData<ClassicCard>().Rank !=
                                    cardsOfPlayer[i].GetData<ClassicCard>().Rank)
                                {
                                    possibleFourOfAKinds.Add(new List<IRegionObject>());
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 1]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 2]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(cardsOfPlayer[i + 3]);
                                    possibleFourOfAKinds[possibleFourOfAKinds.Count - 1]
                                        .Add(card);
                                }
                            }
                        }
                    }
                }
            }

            return possibleFourOfAKinds;
        }

        /// <summary>
        /// Gets all possible straights of the players hand.
        /// 
        /// Does not validate if the current combination is higher or not.
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <returns></returns>
        public static List<List<IRegionObject>> GetStraights(List<IRegionObject> cardsOfPlayer)
        {
            // Sorts the caller's hand by InternalValue in place and marks each held InternalValue
            // in a 13-slot table, where InternalValue 1..13 maps to slot 0..12; any other value
            // would index outside the table. Runs of held slots are scanned, and every run of five
            // or more is split into per-value buckets of cards. Each five-wide window of a run
            // emits the full cross product of its buckets. Example: InternalValues 3..8 with two
            // cards of value 5 give two windows (3-7 and 4-8), each with two choices at 5, so four
            // straights.
            List<List<IRegionObject>> possibleStraights = new List<List<IRegionObject>>();
            cardsOfPlayer.Sort(
                delegate(IRegionObject x, IRegionObject y)
                {
                    return x.GetData<ClassicCard>().InternalValue.CompareTo(y.GetData<ClassicCard>().InternalValue);
                });
            if (ContainsStraight(cardsOfPlayer))
            {
                bool[] holding = new bool[13];
                for (int i = 0; i < 13; i++)
                {
                    holding[i] = false;
                }

                foreach (var card in cardsOfPlayer)
                {
                    int index = card.GetData<ClassicCard>().InternalValue - 1;
                    holding[index] = true;
                }

                // -1 means no run is open; otherwise it holds the slot where the current run
                // began.
                int minimumIndex = -1;
                for (int i = 0; i < holding.Length; i++)
                {
                    if (holding[i])
                    {
                        if (minimumIndex == -1)
                        {
                            minimumIndex = i;
                            continue;
                        }

                        // A run still open at the last slot closes here, with slot i included. i -
                        // minimumIndex < 4 means fewer than five slots, e.g. a run over slots
                        // 9..12 gives 3 and is dropped.
                        if (i == holding.Length - 1)
                        {
                            if (i - minimumIndex < 4)
                            {
                                minimumIndex = -1;
                                continue;
                            }

                            List<int> indexes = new List<int>();
                            List<List<IRegionObject>> subCombinations = new List<List<IRegionObject>>();
                            for (int j = minimumIndex; j <= i; j++)
                            {
                                // Adding 1 turns a slot index back into the InternalValue the
                                // cards carry.
                                indexes.Add(j + 1);
                            }

                            foreach (var rank in indexes)
                            {
                                subCombinations.Add(new List<IRegionObject>());
                                subCombinations[subCombinations.Count - 1]
                                .AddRange(cardsOfPlayer.FindAll(c => c.GetData<ClassicCard>().InternalValue == rank));
                            }
                            // A run of n values yields n - 4 windows, each starting at bucket j
                            // and covering buckets j..j+4.
                            for (int j = 0; j < subCombinations.Count - 4; j++)
                            {
                                foreach (IRegionObject card0 in subCombinations[j])
                                {
                                    foreach (IRegionObject card1 in subCombinations[j + 1])
                                    {
                                        foreach (IRegionObject card2 in subCombinations[j + 2])
                                        {
                                            foreach (IRegionObject card3 in subCombinations[j + 3])
                                            {
                                                foreach (IRegionObject card4 in subCombinations[j + 4])
                                                {
                                                    possibleStraights.Add(new List<IRegionObject>());
                                                    possibleStraights[possibleStraights.Count - 1].Add(card0);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card1);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card2);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card3);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card4);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An unheld slot ends the run at i - 1, so i - minimumIndex is the run's
                        // length. Example: held slots 2..6 closing at i = 7 give 5, which
                        // qualifies.
                        if (i - minimumIndex >= 5)
                        {
                            List<int> indexes = new List<int>();
                            List<List<IRegionObject>> subCombinations = new List<List<IRegionObject>>();
                            for (int j = minimumIndex; j < i; j++)
                            {
                                indexes.Add(j + 1);
                            }

                            foreach (var rank in indexes)
                            {
                                subCombinations.Add(new List<IRegionObject>());
                                subCombinations[subCombinations.Count - 1]
                                    .AddRange(cardsOfPlayer.FindAll(c => c.GetData<ClassicCard>().InternalValue == rank));
                            }

                            for (int j = 0; j < subCombinations.Count - 4; j++)
                            {
                                foreach (IRegionObject card0 in subCombinations[j])
                                {
                                    foreach (IRegionObject card1 in subCombinations[j + 1])
                                    {
                                        foreach (IRegionObject card2 in subCombinations[j + 2])
                                        {
                                            foreach (IRegionObject card3 in subCombinations[j + 3])
                                            {
                                                foreach (IRegionObject card4 in subCombinations[j + 4])
                                                {
                                                    possibleStraights.Add(new List<IRegionObject>());
                                                    possibleStraights[possibleStraights.Count - 1].Add(card0);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card1);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card2);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card3);
                                                    possibleStraights[possibleStraights.Count - 1].Add(card4);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The run is closed whether or not it yielded straights, so the next held
                        // slot opens a new one.
                        minimumIndex = -1;
                    }
                }
            }

            return possibleStraights;
        }

        /// <summary>
        /// Gets all the possible flushes of the players hand, one per suit,
        /// made of the five lowest ranked cards of that suit.
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <returns></returns>
        public static List<List<IRegionObject>> GetFlushes(List<IRegionObject> cardsOfPlayer)
        {
            // Sorts the caller's hand by Suit in place and walks the groups of equal suit. Each
            // group of five or more yields one flush made of its five lowest-ranked cards, so a
            // suit contributes at most one flush. Example: seven hearts give one flush of the five
            // lowest hearts, and the two highest are left out.
            List<List<IRegionObject>> possibleFlushes = new List<List<IRegionObject>>();

            if (CombinationUtil.ContainsFlushOfX(cardsOfPlayer, 5))
            {
                cardsOfPlayer.Sort(delegate(IRegionObject x, IRegionObject y)
                {
                    return x.GetData<ClassicCard>().Suit.CompareTo(y.GetData<ClassicCard>().Suit);
                });
                // SUIT.NONE marks that no group has been opened yet, so the first card starts the
                // first group.
                SUIT currentSuit = SUIT.NONE;
                int currentIndex = -1;
                for (int j = 0; j < cardsOfPlayer.Count; j++)
                {
                    if (currentSuit == SUIT.NONE)
                    {
                        currentIndex = j;
                        currentSuit = cardsOfPlayer[j].GetData<ClassicCard>().Suit;

                        continue;
                    }

                    if (cardsOfPlayer[j].GetData<ClassicCard>().Suit != currentSuit)
                    {
                        // On a change of suit, j - currentIndex is the size of the group that just
                        // closed.
                        if (j - currentIndex >= 5)
                        {
                            List<IRegionObject> cards = new List<IRegionObject>();
                            possibleFlushes.Add(new List<IRegionObject>());
                            for (int i = currentIndex; i < j; i++)
                            {
                                cards.Add(cardsOfPlayer[i]);
                            }

                            // The group's copy is sorted by Rank so that the first five entries
                            // are its lowest cards.
                            cards.Sort(delegate(IRegionObject x, IRegionObject y)
                            {
                                return x.GetData<ClassicCard>().Rank.CompareTo(y.GetData<ClassicCard>().Rank);
                            });
                            for (int i = 0; i < 5; i++)
                            {
                                possibleFlushes[possibleFlushes.Count - 1].Add(cards[i]);
                            }
                        }

                        currentIndex = j;
                        currentSuit = cardsOfPlayer[j].GetData<ClassicCard>().Suit;
                        continue;
                    }

                    // The last card closes the final group. j - currentIndex >= 4 means at least
                    // five cards, counting j itself.
                    if (j == cardsOfPlayer.Count - 1 && j - currentIndex >= 4)
                    {
                        List<IRegionObject> cards = new List<IRegionObject>();
                        possibleFlushes.Add(new List<IRegionObject>());
                        for (int i = currentIndex; i <= j; i++)
                        {
                            cards.Add(cardsOfPlayer[i]);
                        }

                        cards.Sort(delegate(IRegionObject x, IRegionObject y)
                        {
                            return x.GetData<ClassicCard>().Rank.CompareTo(y.GetData<ClassicCard>().Rank);
                        });
                        for (int i = 0; i < 5; i++)
                        {
                            possibleFlushes[possibleFlushes.Count - 1].Add(cards[i]);
                        }
                    }
                }
            }

            return possibleFlushes;
        }

        /// <summary>
        /// Writes successive picks into the shared result buffer and stores a copy of each finished
        /// pick, so later picks that overwrite the buffer do not alter stored ones. The loop bound
        /// indices.Length - length leaves room for the picks still to come. The updated list is
        /// passed down the recursion and returned.
        /// </summary>
        private static List<List<int>> MakeCombinations(int[] indices, int length, int startPosition, int[] result,
            List<List<int>> possibleCombinations)
        {
            for (int i = startPosition; i <= indices.Length - length; i++)
            {
                // The base case sits inside the loop. It still runs because startPosition never
                // exceeds indices.Length, so the loop is entered once, records the finished pick,
                // and returns.
                if (length == 0)
                {
                    possibleCombinations.Add(new List<int>());
                    possibleCombinations[possibleCombinations.Count - 1].AddRange(result);
                    return possibleCombinations;
                }

                // Slot result.Length - length is the next slot to fill: with length 3 and a 3-slot
                // buffer, slot 0 comes first.
                result[result.Length - length] = indices[i];
                possibleCombinations = MakeCombinations(indices, length - 1, i + 1, result, possibleCombinations);
            }

            return possibleCombinations;
        }

        ///<summary>
        /// Gets all the possible fullhouses of the players cards.
        ///
        /// Does not validate if they're higher or lower than the current top card.
        /// </summary>
        ///<param name="cardsOfPlayer"></param>
        ///<returns></returns>
        public static List<List<IRegionObject>> GetFullHouses(List<IRegionObject> lastPlayedTrick,
            List<IRegionObject> cardsOfPlayer)
        {
            // Joins every triple from GetThreeOfAKinds with every pair from GetPairs that shares
            // no card with it. The triples are filtered only when lastPlayedTrick is a triple.
            // Example: three 9s and three 5s give triples of 9s and of 5s and three pairs of each
            // rank. Each triple joins only the three disjoint pairs of the other rank, giving six
            // full houses. Both helpers re-sort the caller's hand by Rank.
            List<List<IRegionObject>> possibleFullHouses = new List<List<IRegionObject>>();
            if (CombinationUtil.ContainsFullHouse(cardsOfPlayer))
            {
                List<List<IRegionObject>> triples = GetThreeOfAKinds(lastPlayedTrick, cardsOfPlayer);
                if (triples.Count != 0)
                {
                    List<List<IRegionObject>> pairs = GetPairs(null, cardsOfPlayer);
                    foreach (var threeOfAKind in triples)
                    {
                        if (pairs.Count != 0)
                        {
                            foreach (var pair in pairs)
                            {
                                // The disjointness test stops a pair drawn from the same rank as
                                // the triple, such as two of four 9s, from completing a house with
                                // that triple.
                                if (!pair.Any(p => threeOfAKind.Contains(p)))
                                {
                                    possibleFullHouses.Add(new List<IRegionObject>());
                                    possibleFullHouses[possibleFullHouses.Count - 1].Add(threeOfAKind[0]);
                                    possibleFullHouses[possibleFullHouses.Count - 1].Add(threeOfAKind[1]);
                                    possibleFullHouses[possibleFullHouses.Count - 1].Add(threeOfAKind[2]);
                                    possibleFullHouses[possibleFullHouses.Count - 1].Add(pair[0]);
                                    possibleFullHouses[possibleFullHouses.Count - 1].Add(pair[1]);
                                }
                            }
                        }
                    }
                }
            }

            return possibleFullHouses;
        }

        ///<summary>
        /// Gets all the possible straight flushes, taken from the passed straights
        /// or, when none are passed, from the players cards.
        /// </summary>
        ///<param name="straights"></param>
        ///<param name="cardsOfPlayer"></param>
        ///<returns></returns>
        public static List<List<IRegionObject>> GetStraightFlushes(List<List<IRegionObject>> straights,
            List<IRegionObject> cardsOfPlayer)
        {
            // When straights are passed in, only the outer list is copied, so removals here leave
            // the caller's list intact while the inner straights stay shared. Null straights means
            // every straight is rebuilt from the hand.
            List<List<IRegionObject>> possibleFlushes = new List<List<IRegionObject>>();
            if (straights == null)
            {
                possibleFlushes = GetStraights(cardsOfPlayer);
            }
            else
            {
                possibleFlushes = new List<List<IRegionObject>>(straights);
            }

            for (int i = possibleFlushes.Count - 1; i >= 0; i--)
            {
                if (!IsFlush(possibleFlushes[i]))
                {
                    possibleFlushes.Remove(possibleFlushes[i]);
                }
            }

            return possibleFlushes;
        }

        /// <summary>
        /// Determines if the first passed card is higher than the second passed card.
        /// </summary>
        /// <param name="card1"></param>
        /// <param name="card2"></param>
        /// <returns></returns>
        public static bool IsCardHigher(IRegionObject card1, IRegionObject card2)
        {
            // Different ranks are decided by Value, which need not follow Rank's order. Equal
            // ranks are decided by GetSuitValue, where spades (4) beat hearts (3), clubs (2) and
            // diamonds (1). The test is strict, so a card is never higher than itself.
            if (card1.GetData<ClassicCard>().Rank != card2.GetData<ClassicCard>().Rank)
            {
                return card1.GetData<ClassicCard>().Value > card2.GetData<ClassicCard>().Value;
            }

            return GetSuitValue(card1) > GetSuitValue(card2);
        }

        /// <summary>
        /// Compares two 5 card combination, can only compare fullhouses and 5cardcombinations
        /// </summary>
        /// <param name="cardsOfPlayer"></param>
        /// <param name="lastPlayedTrick"></param>
        /// <returns></returns>
        private static bool Is5CardCombinationHigher(List<IRegionObject> cardsOfPlayer,
            List<IRegionObject> lastPlayedTrick)
        {
            // Returns true for a higher type. For an equal type it defers to the tie-break for
            // that type, and it returns false for a lower type or for a tie no branch resolves.
            // Example: a full house (2) against a flush (1) returns true at once.
            if (GetValueOfCombination(cardsOfPlayer) > GetValueOfCombination(lastPlayedTrick))
            {
                return true;
            }

            if (GetValueOfCombination(cardsOfPlayer) == GetValueOfCombination(lastPlayedTrick))
            {
                // Straight flushes tied on type also land here, because IsStraight checks only
                // consecutive InternalValues, so they are compared by top InternalValue and never
                // by suit.
                if (IsStraight(cardsOfPlayer))
                {
                    return GetCardWithHighestInternalValue(cardsOfPlayer)
                               .GetData<ClassicCard>().InternalValue >
                           GetCardWithHighestInternalValue(lastPlayedTrick)
                               .GetData<ClassicCard>().InternalValue;
                }

                if (IsFlush(cardsOfPlayer))
                {
                    // Flushes tied on type are settled by their top cards, so suit can decide
                    // between tops of equal rank.
                    return IsCardHigher(GetHighestCard(cardsOfPlayer), GetHighestCard(lastPlayedTrick));
                }

                if (IsFullHouse(cardsOfPlayer) || IsFourOfAKind(cardsOfPlayer))
                {
                    // Full houses and four-of-a-kinds are compared by the Value of their three- or
                    // four-card group, so the fifth card plays no part.
                    return GetValueFullHouseOrFourOfAKind(cardsOfPlayer) >
                           GetValueFullHouseOrFourOfAKind(lastPlayedTrick);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the passed list forms a pair.
        /// 
        /// Returns false if either less or more than 2 cards are found.
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        public static bool IsPair(List<IRegionObject> cards)
        {
            // Every card's ClassicCard is read before the count is checked.
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (cards.Count == 2 && classicCards[0].Rank == classicCards[1].Rank)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the passed list forms a three of a kind
        /// 
        /// Returns false if either less or more than 3 cards are found.
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        public static bool IsThreeOfAKind(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (classicCards.Count == 3 && classicCards[0].Rank == classicCards[1].Rank &&
                classicCards[0].Rank == classicCards[2].Rank)
            {
                return true;
            }

            return false;
        }

        public static bool Is5CardCombination(List<IRegionObject> cards)
        {
            if (IsStraight(cards) || IsFlush(cards) || IsFullHouse(cards) || IsFourOfAKind(cards) ||
                IsStraightFlush(cards))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts a separate list of ClassicCard values, so the caller's order is untouched, and
        /// requires exactly five cards, each one InternalValue above the one before. Example:
        /// 3,4,5,6,7 passes; 3,4,5,6,8 fails; a repeated value fails. tempNumber 0 marks that no
        /// card has been read yet. With five cards, increment is always set once the loop
        /// completes.
        /// </summary>
        public static bool IsStraight(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (cards.Count == 5)
            {
                classicCards.Sort(
                    delegate(ClassicCard x, ClassicCard y) { return x.InternalValue.CompareTo(y.InternalValue); });
                int tempNumber = 0;
                bool increment = false;
                foreach (var card in classicCards)
                {
                    if (tempNumber == 0)
                    {
                        tempNumber = card.InternalValue;
                    }
                    else
                    {
                        if (card.InternalValue == tempNumber + 1)
                        {
                            increment = true;
                            tempNumber = card.InternalValue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                return increment ? true : false;
            }

            return false;
        }

        /// <summary>
        /// Needs exactly five cards; the first card's suit is remembered, and any later card of a
        /// different suit returns false immediately.
        /// </summary>
        private static bool IsFlush(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (classicCards.Count == 5)
            {
                SUIT tempSuit = SUIT.NONE;
                bool equals = false;
                foreach (var card in classicCards)
                {
                    if (tempSuit == SUIT.NONE)
                    {
                        tempSuit = card.Suit;
                    }
                    else
                    {
                        if (tempSuit == card.Suit)
                        {
                            equals = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                return equals ? true : false;
            }

            return false;
        }

        /// <summary>
        /// After sorting by Rank, four equal ranks must fill positions 0..3 or 1..4. Example: ranks
        /// 5,5,5,5,9 match the first test, and 3,8,8,8,8 match the second.
        /// </summary>
        private static bool IsFourOfAKind(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (classicCards.Count == 5)
            {
                List<ClassicCard> sortedCards =
                    classicCards.OrderBy((ClassicCard c) => c.Rank).ToList();

                if (sortedCards[0].Rank == sortedCards[3].Rank)
                {
                    return true;
                }

                if (sortedCards[1].Rank == sortedCards[4].Rank)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// After sorting by Rank, the three matching cards must sit first with the pair last, or
        /// the pair first with the three last. Example: 5,5,9,9,9 passes the second test. Four of a
        /// kind such as 5,5,5,5,9 fails both tests.
        /// </summary>
        private static bool IsFullHouse(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            if (classicCards.Count == 5)
            {
                List<ClassicCard> sortedCards =
                    classicCards.OrderBy((ClassicCard c) => c.Rank).ToList();

                if (sortedCards[0].Rank == sortedCards[2].Rank && sortedCards[3].Rank == sortedCards[4].Rank)
                {
                    return true;
                }

                if (sortedCards[0].Rank == sortedCards[1].Rank && sortedCards[2].Rank == sortedCards[4].Rank)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        private static bool IsStraightFlush(List<IRegionObject> cards)
        {
            if (cards.Count == 5)
            {
                // Both shape tests require exactly five cards, so the count check here only
                // returns early.
                if (IsFlush(cards) && IsStraight(cards))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Suits other than the four listed, including SUIT.NONE, score 0 and lose every suit tie.
        /// </summary>
        private static int GetSuitValue(IRegionObject card)
        {
            ClassicCard classic = card.GetData<ClassicCard>();
            int suitValue = 0;
            switch (classic.Suit)
            {
                case SUIT.SPADES:
                    suitValue = 4;
                    break;
                case SUIT.HEARTS:
                    suitValue = 3;
                    break;
                case SUIT.CLUBS:
                    suitValue = 2;
                    break;
                case SUIT.DIAMONDS:
                    suitValue = 1;
                    break;
                default:
                    break;
            }

            return suitValue;
        }

        /// <summary>
        /// Sorts by Value and returns the Value shared by the first three or by the last three
        /// cards. Example: 5,5,9,9,9 gives 9, since positions 2 and 4 match. For four of a kind
        /// both positions hold the group's value, and whichever test matches returns it. If neither
        /// test matches, the result is 0.
        /// </summary>
        private static int GetValueFullHouseOrFourOfAKind(List<IRegionObject> cards)
        {
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            List<ClassicCard> sortedCards =
                classicCards.OrderBy((ClassicCard c) => c.Value).ToList();
            int result = 0;
            if (sortedCards[0].Value == sortedCards[2].Value)
            {
                result = sortedCards[0].Value;
            }
            else if (sortedCards[2].Value == sortedCards[4].Value)
            {
                result = sortedCards[2].Value;
            }

            return result;
        }

        /// <summary>
        /// Ranks the five-card types from 4 (straight flush) down to 0 (straight), and returns -1
        /// for anything else, including every list that is not five cards long. The straight flush
        /// must be tested first, because it would also pass IsFlush and IsStraight.
        /// </summary>
        public static int GetValueOfCombination(List<IRegionObject> cards)
        {
            if (IsStraightFlush(cards))
            {
                return 4;
            }
            else if (IsFourOfAKind(cards))
            {
                return 3;
            }
            else if (IsFullHouse(cards))
            {
                return 2;
            }
            else if (IsFlush(cards))
            {
                return 1;
            }
            else if (IsStraight(cards))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Gets the highest card in the passed list, used to compare with a high card play
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        public static IRegionObject GetHighestCard(List<IRegionObject> cards)
        {
            // Returns null for an empty list. When two cards share rank and suit, neither beats
            // the other, so the first one is kept.
            IRegionObject result = null;
            foreach (var card in cards)
            {
                if (result == null)
                {
                    result = card;
                }
                else
                {
                    if (IsCardHigher(card, result))
                    {
                        result = card;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the lowest card in the passed list
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        public static IRegionObject GetLowestCard(List<IRegionObject> cards)
        {
            // Replaces the current choice whenever a card is not higher, so among cards that do
            // not beat each other the later one wins. Returns null for an empty list.
            IRegionObject result = null;
            foreach (var card in cards)
            {
                if (result == null)
                {
                    result = card;
                }
                else
                {
                    if (!IsCardHigher(card, result))
                    {
                        result = card;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts by Value, while GetAmountOfReallyLowCards counts by Rank, so the two thresholds
        /// refer to different scales.
        /// </summary>
        public static int GetAmountOfLowCards(List<IRegionObject> cards)
        {
            int amount = 0;
            List<ClassicCard> classicCards = ClassicConvertList(cards);

            foreach (var card in classicCards)
            {
                if (card.Value < 10)
                {
                    amount++;
                }
            }

            return amount;
        }

        public static int GetAmountOfReallyLowCards(List<IRegionObject> cards)
        {
            int amount = 0;
            List<ClassicCard> classicCards = ClassicConvertList(cards);
            foreach (var card in classicCards)
            {
                if (card.Rank < 7)
                {
                    amount++;
                }
            }

            return amount;
        }

        /// <summary>
        /// Used to compare straights by their top InternalValue. Returns null for an empty list,
        /// and on ties the first card stays.
        /// </summary>
        private static IRegionObject GetCardWithHighestInternalValue(List<IRegionObject> cards)
        {
            IRegionObject result = null;
            foreach (var card in cards)
            {
                if (result == null)
                {
                    result = card;
                }
                else
                {
                    if (card.GetData<ClassicCard>().InternalValue > result.GetData<ClassicCard>().InternalValue)
                    {
                        result = card;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Picks by Rank alone, ignoring suit, keeping the first card on ties. Returns null for an
        /// empty list.
        /// </summary>
        private static IRegionObject GetHighestRankedCard(List<IRegionObject> cards)
        {
            IRegionObject result = null;
            foreach (var card in cards)
            {
                if (result == null)
                {
                    result = card;
                }
                else
                {
                    if (card.GetData<ClassicCard>().Rank > result.GetData<ClassicCard>().Rank)
                    {
                        result = card;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the maximum amount of cards in the hand that follow each other.
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        public static int CountOfFollowingCards(List<IRegionObject> cards)
        {
            // Marks held InternalValues 1..13 in slots 0..12, then measures runs of held slots.
            // Example: values 2,3,4,7 fill slots 1,2,3,6. The first scan finds slot 1 and counts
            // slots 2 and 3, giving a run of 3. The next scan finds slot 6 alone. The result is 3.
            int boolSize = 13;
            bool[] cardSizes = new bool[boolSize];
            for (int i = 0; i < boolSize; i++)
            {
                cardSizes[i] = false;
            }

            foreach (var card in cards)
            {
                int index = card.GetData<ClassicCard>().InternalValue - 1;
                cardSizes[index] = true;
            }

            // result doubles as the scan position, and totalResult holds the longest run seen so
            // far.
            int result = 0;           //Index
            int totalResult = 0;      //Max
            while (result < boolSize)
            {
                bool foundAValue = false;
                // The scan stops one slot past the first held slot it finds, leaving result there.
                for (; foundAValue == false && result < boolSize; result++)
                {
                    foundAValue = cardSizes[result];
                }

                // No held slot remains, so result is pushed to the end and the outer loop exits.
                if (foundAValue == false)
                {
                    result = boolSize;
                    continue;
                }
                // The held slot just found counts as 1, and each following held slot adds 1.
                int offset = 1;

                for (int i = result; i < boolSize; i++)
                {
                    if (cardSizes[i])
                    {
                        offset++;
                    }
                    else
                    {
                        // The run broke at slot i, so the next scan resumes there. A run that
                        // reaches the end of the table leaves result unchanged, and its tail is
                        // rescanned, but those shorter counts never exceed the first.
                        result = i;
                        i = boolSize;
                    }
                }

                if (offset > totalResult)
                {
                    totalResult = offset;
                }
            }

            return totalResult;
        }

        /// <summary>
        /// Returns the cards' ClassicCard data in the same order as the input list; an empty input
        /// gives an empty list.
        /// </summary>
        public static List<ClassicCard> ClassicConvertList(List<IRegionObject> cards)
        {
            List<ClassicCard> returnValue = new List<ClassicCard>();
            foreach (var card in cards)
            {
                returnValue.Add(card.GetData<ClassicCard>());
            }

            return returnValue;
        }

        /// <summary>
        /// True for any five cards with consecutive InternalValues, straight flushes included,
        /// since only IsStraight is consulted.
        /// </summary>
        public static bool IsDragon(List<IRegionObject> cards)
        {
            if (IsStraight(cards))
            {
                return true;
            }

            return false;
        }
    }
}
