/*
 * Static rummy helpers that read each card's InternalValue and Suit from its ClassicCard data to
 * check, find and score melds. A group is 3 or 4 cards of one value, and a sequence is 3 or more
 * same-suit cards with consecutive values. GetGroups and GetSequences split a hand into candidate
 * melds, and the public queries build on them to list playable cards, lay-offs and the cards that
 * answer cards just thrown on the table. No state is shared between calls, but IsValidSequence,
 * GetMeldType and the multi-card sequence path sort the caller's list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Rummy
{
    public class RummyUtil
    {
        public static bool IsValidGroupOrSequence(List<IRegionObject> cards)
        {
            return (IsValidGroup(cards) || IsValidSequence(cards));
        }

        /// <summary>
        /// Cards already thrown on the table take over the whole answer, and that answer is
        /// returned without deduplication. Otherwise the result joins cards from groups, sequences
        /// and lay-offs, and CardComparer removes repeats of a card found by more than one of them.
        /// </summary>
        public static List<IRegionObject> GetPlayableCards(List<IRegionObject> hand, List<IRegionObject> cardsThrownOnTable, Dictionary<List<IRegionObject>, MeldType> cardsOnTable)
        {
            var validcards = new List<IRegionObject>();

            if (cardsThrownOnTable.Count > 0)
            {
                validcards.AddRange(GetPossibleCardsForPlayedCards(hand, cardsThrownOnTable));
                return validcards;
            }
            validcards.AddRange(GetGroups(hand).SelectMany(x => x).ToList());
            validcards.AddRange(GetSequences(hand).SelectMany(x => x).ToList());
            validcards.AddRange(GetLayOffCards(hand, cardsOnTable));

            return validcards.Distinct(new CardComparer()).ToList();
        }

        /// <summary>
        /// Each card runs the action of the first predicate that accepts its value, so the order of
        /// the entries decides which overlapping predicate applies. For example, values 7 and 12
        /// score 7 + 10 = 17 points.
        /// </summary>
        public static int CalculatePoints(List<IRegionObject> hand)
        {
            var points = 0;
            var cardinternalvalue = 0;
            var sw = new Dictionary<Func<int, bool>, Action>
            {
                {
                    (x => x <= 10),
                    () => { points += cardinternalvalue; }
                },
                {
                    (x => x > 10),
                    () => { points += 10; }
                },
                {
                    (x => (x == 1)),
                    () => { points++; }
                }
            };
            foreach (var item in hand)
            {
                // cardinternalvalue is captured by the actions in sw, so it must be set before the
                // lookup below runs.
                cardinternalvalue = ((ClassicCard)item.GetData()).InternalValue;
                //calls a shorthand anonymous method to find the kv pair corresponding to the card internal value 
                //then calls the func associated with the pair
                sw.First(x => x.Key(cardinternalvalue)).Value();
            }
            return points;
        }

        public static bool IsValidGroup(List<IRegionObject> cards)
        {
            // The count check runs before cards[0] is read, so an empty list returns false instead
            // of throwing.
            if (cards.Count > 4 || cards.Count < 3)
                return false;
            var commoninternalvalue = ((ClassicCard)cards[0].GetData()).InternalValue;
            return cards.All(card => commoninternalvalue == ((ClassicCard)card.GetData()).InternalValue);
        }

        /// <summary>
        /// This sorts the list passed in, so callers that must keep their order pass a copy, as the
        /// lay-off checks do.
        /// </summary>
        private static bool IsValidSequence(List<IRegionObject> cards)
        {
            if (cards.Count < 3)
                return false;
            cards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            //Sequences cannot have gaps of value hence indexwise there should not be gaps of value. To achieve this we need an implicit counter, 
            //which, if cards are adjacent, will be same as the internalvalue of the current card. This check is implemented in the foreach loop below
            var counter = ((ClassicCard)cards[0].GetData()).InternalValue - 1;
            //Sequences cannot have cards of different suits
            //we set the suit variable to the suit if the first card in the list
            var suit = ((ClassicCard)cards[0].GetData()).Suit;
            foreach (var item in cards)
            {
                // For 4, 5, 6 of one suit, the counter goes 3 → 4 → 5 and each card matches. For
                // 4, 6, 7, the card 6 fails because counter is 4 and 6 - 1 is 5. A repeated value
                // also fails.
                if (counter != ((ClassicCard)item.GetData()).InternalValue - 1 || ((ClassicCard)item.GetData()).Suit != suit)
                    return false;
                counter++;
            }
            return true;
        }

        public static bool IsValidGroupLayOff(List<IRegionObject> playedRegion, IRegionObject card)
        {
            var validcards = new List<IRegionObject>();
            validcards.AddRange(playedRegion);
            validcards.Add(card);
            return IsValidGroup(validcards);
        }

        public static bool IsValidSequenceLayOff(List<IRegionObject> playedRegion, IRegionObject card)
        {
            // The copy keeps IsValidSequence's in-place sort from reordering the meld on the
            // table.
            var validcards = new List<IRegionObject>(playedRegion);
            validcards.Add(card);
            return IsValidSequence(validcards);
        }

        /// <summary>
        /// Cards are bucketed by value, and buckets with at least three cards are returned as
        /// groups.
        /// </summary>
        private static List<List<IRegionObject>> GetGroups(List<IRegionObject> hand)
        {
            var validmelds = new Dictionary<int, List<IRegionObject>>();
            foreach (var item in hand)
            {
                var cardinternalvalue = ((ClassicCard)item.GetData()).InternalValue;
                if (validmelds.ContainsKey(cardinternalvalue))
                    validmelds[cardinternalvalue].Add(item);
                else
                    validmelds.Add(cardinternalvalue, new List<IRegionObject>() { item });
            }
            return validmelds.Values.Where(values => values.Count >= 3).ToList();
        }

        /// <summary>
        /// Cards are bucketed by suit, and each bucket is split into runs of consecutive values
        /// with at least three cards. The bucket lists are new lists, so sorting them leaves the
        /// hand's order alone.
        /// </summary>
        private static List<List<IRegionObject>> GetSequences(List<IRegionObject> hand)
        {
            var validmelds = new List<List<IRegionObject>>();
            var listOfCardsSuitWise = new Dictionary<SUIT, List<IRegionObject>>();
            //Segregate all cards suitwise and append to the respective list within the dictionary. For, sequences cannot have cards of different suits
            foreach (var item in hand)
            {
                var currcardsuit = ((ClassicCard)item.GetData()).Suit;
                if (listOfCardsSuitWise.ContainsKey(currcardsuit))
                    listOfCardsSuitWise[currcardsuit].Add(item);
                else
                    listOfCardsSuitWise.Add(currcardsuit, new List<IRegionObject>() { item });
            }
            //iterate through the suitwise lists in the dictionary and segregate the monotonously increasing cards in to valid sequences, that is , sequences with a minimum of 3 cards
            foreach (var item in listOfCardsSuitWise.Values)
            {
                item.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
                var currlist = new List<IRegionObject>();
                var lastcard = item.Last();
                // For one suit holding 2, 3, 4, 7, 8, 9, the break at 7 stores [2, 3, 4]. Reaching
                // the suit's last value, 9, with three cards stores [7, 8, 9]. A repeated value
                // breaks the run and starts a new one.
                foreach (var item2 in item)
                {
                    if (currlist.Count == 0)
                    {
                        currlist.Add(item2);
                        continue;
                    }
                    if (((ClassicCard)currlist[currlist.Count - 1].GetData()).InternalValue == (((ClassicCard)item2.GetData()).InternalValue - 1))
                    {
                        currlist.Add(item2);
                        // A run that reaches the suit's highest value has no later break to store
                        // it, so it is stored here once it has three cards.
                        if (((ClassicCard)lastcard.GetData()).InternalValue == ((ClassicCard)item2.GetData()).InternalValue && currlist.Count >= 3)
                            validmelds.Add(currlist);
                    }
                    else
                    {
                        if (currlist.Count >= 3)
                        {
                            validmelds.Add(currlist);
                        }
                        currlist = new List<IRegionObject> { item2 };
                    }
                }
            }
            return validmelds;
        }

        /// <summary>
        /// The hand is copied so the single-card path can add and remove the played card without
        /// changing the caller's hand. An empty playedCards throws at playedCards[0].
        /// </summary>
        public static List<IRegionObject> GetPossibleCardsForPlayedCards(List<IRegionObject> hand, List<IRegionObject> playedCards)
        {
            var validCards = new List<IRegionObject>();

            var handCopy = new List<IRegionObject>(hand);

            if (playedCards.Count > 1)
            {
                //determine if played type is a sequence or group
                var currMeldType = MeldType.SEQUENCE;
                // If any second card shares the first card's value, the cards are treated as a
                // group. Otherwise they are treated as a sequence.
                var sameValueCount = playedCards.Count(playedCard => ((ClassicCard)playedCard.GetData()).InternalValue == ((ClassicCard)playedCards[0].GetData()).InternalValue);
                if (sameValueCount > 1)
                    currMeldType = MeldType.GROUP;

                if (currMeldType == MeldType.GROUP)
                {
                    //get all similar cards in hand and append to list
                    validCards.AddRange(handCopy.Where(card => ((ClassicCard)card.GetData()).InternalValue == ((ClassicCard)playedCards[0].GetData()).InternalValue));
                }
                else //if sequence, look for a similar sequence differing by 1 (+,-) from the playedCards(sorted[0]) or from playedCards(sorted[len-1])
                {
                    // This sorts the caller's list in place.
                    playedCards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
                    foreach (var card in playedCards)
                    {
                        var intval = ((ClassicCard)card.GetData()).InternalValue;
                        // A hand card next in value to two played cards is added once for each
                        // match. For example, with 4 and 6 played, a hand 5 of the same suit
                        // appears twice. The suit compared is always that of the lowest played
                        // card.
                        validCards.AddRange(handCopy.Where(c => (((ClassicCard)c.GetData()).InternalValue - 1 == intval || (((ClassicCard)c.GetData()).InternalValue + 1 == intval)) && ((ClassicCard)c.GetData()).Suit == ((ClassicCard)playedCards[0].GetData()).Suit));
                    }
                }
            }
            else //this section checks out the possiblity of a card completing both a sequence and a group
            {
                handCopy.Add(playedCards[0]);

                var intval = ((ClassicCard)playedCards[0].GetData()).InternalValue;
                var suit = ((ClassicCard)playedCards[0].GetData()).Suit;

                var groups = GetGroups(handCopy);
                // Buckets are keyed by value, so this is true when the played card plus at least
                // two hand cards share its value.
                var isgroup = groups.Where(cards => cards.Count(card => ((ClassicCard)card.GetData()).InternalValue == intval) >= 3).Count() > 0;

                if(isgroup)
                {
                    // The played card is removed first so that only hand cards of its value are
                    // returned.
                    handCopy.Remove(playedCards[0]);
                    validCards.AddRange(handCopy.Where(card => ((ClassicCard)card.GetData()).InternalValue == ((ClassicCard)playedCards[0].GetData()).InternalValue));
                }

                // The played card is put back only if the group branch removed it, so it is never
                // in the copy twice before sequences are searched.
                if (!handCopy.Contains(playedCards[0]))
                    handCopy.Add(playedCards[0]);

                var sequences = GetSequences(handCopy);
                foreach(var sequence in sequences)
                {
                    foreach(var card in sequence)
                    {
                        if ((((ClassicCard)card.GetData()).InternalValue) + 1 == intval || (((ClassicCard)card.GetData()).InternalValue) - 1 == intval)
                        {
                            // The played card sits inside any run it completes, so it is skipped
                            // by reference. Only its same-suit neighbours within a found sequence
                            // are returned.
                            if (((ClassicCard)card.GetData()).Suit == suit && card != playedCards[0])
                                validCards.Add(card);
                        }
                    }
                }
            }
            return validCards;
        }

        /// <summary>
        /// The thrown card is found by value and suit, not by reference, so a hand card with the
        /// same value and suit that is already in a meld also gives true.
        /// </summary>
        public static bool IsCardPartOfGroupOrSequel(List<IRegionObject> hand, IRegionObject thrownCard)
        {
            var newHand = new List<IRegionObject>(hand);
            newHand.Add(thrownCard);
            var groups = GetGroups(newHand);
            var sequences = GetSequences(newHand);
            foreach (var group in groups)
            {
                foreach (var card in group)
                {
                    if (((ClassicCard)card.GetData()).InternalValue == ((ClassicCard)thrownCard.GetData()).InternalValue && ((ClassicCard)card.GetData()).Suit == ((ClassicCard)thrownCard.GetData()).Suit)
                        return true;
                }
            }
            foreach (var sequence in sequences)
            {
                foreach (var card in sequence)
                {
                    if (((ClassicCard)card.GetData()).InternalValue == ((ClassicCard)thrownCard.GetData()).InternalValue && ((ClassicCard)card.GetData()).Suit == ((ClassicCard)thrownCard.GetData()).Suit)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A hand card is added once for each table meld it extends, so it can appear more than
        /// once. Entries marked with any other meld type are never matched.
        /// </summary>
        public static List<IRegionObject> GetLayOffCards(List<IRegionObject> hand, Dictionary<List<IRegionObject>, MeldType> cardsOnTable)
        {
            var layOffCards = new List<IRegionObject>();

            foreach (var card in hand)
            {
                foreach (List<IRegionObject> cards in cardsOnTable.Keys)
                {
                    var meldType = cardsOnTable[cards];
                    if ((meldType.Equals(MeldType.GROUP) && IsValidGroupLayOff(cards, card)) || (cardsOnTable[cards].Equals(MeldType.SEQUENCE) && IsValidSequenceLayOff(cards, card)))
                    {
                        layOffCards.Add(card);
                    }
                }
            }
            return layOffCards;
        }

        /// <summary>
        /// The group test runs first, so three or four equal values always count as GROUP. The
        /// sequence test sorts the list passed in.
        /// </summary>
        public static MeldType GetMeldType(List<IRegionObject> cardsThrownOnTable)
        {
            if (IsValidGroup(cardsThrownOnTable))
                return MeldType.GROUP;
            if (IsValidSequence(cardsThrownOnTable))
                return MeldType.SEQUENCE;
            return MeldType.NO_MELD;
        }

        /// <summary>
        /// Keys are list references, so two melds with the same cards cannot collide. A card can
        /// appear in both a group key and a sequence key.
        /// </summary>
        public static Dictionary<List<IRegionObject>, MeldType> GetGroupsAndSequences(List<IRegionObject> hand)
        {
            var validmelds = new Dictionary<List<IRegionObject>, MeldType>();

            var valid = new List<List<IRegionObject>>(GetGroups(hand));
            foreach (var item in valid)
            {
                validmelds.Add(item, MeldType.GROUP);
            }

            valid = new List<List<IRegionObject>>();
            valid.AddRange(GetSequences(hand));
            foreach (var item in valid)
            {
                validmelds.Add(item, MeldType.SEQUENCE);
            }

            return validmelds;
        }
    }
}
