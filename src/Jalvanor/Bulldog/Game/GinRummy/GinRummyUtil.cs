/*
 * Finds the lowest-deadwood way to split a Gin Rummy hand into runs and sets, and groups cards for
 * display by that split. GetMostOptimalHand builds candidate hands by leaving out one, two or
 * three of the given runs. CreatePossibleHands fills each candidate with sets and extra runs drawn
 * from the leftover cards, and the candidate whose unmatched cards sum lowest wins. GinRummySort
 * calls it on a card list and turns the winning hand into numbered groups, each sorted by suit and
 * rank. GinRummyHand holds the lists, and its deadwood is recomputed from them on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Bulldog.Game.GinRummy.View;
using JalvaNor.Cobra.Game.Manager.Classic;
using Random = UnityEngine.Random;

namespace JalvaNor.Bulldog.Game.GinRummy
{

    /// <summary>
    /// Static helpers with no shared state, so the methods can be called in any order.
    /// </summary>
    public class GinRummyUtil
    {
        //Checks if your collection contains one or more items of another collection.
        public static bool ContainsOneOfTheseCards(List<IRegionObject> cardsToCheck, List<IRegionObject> otherCards)
        {
            // Stops at the first card of otherCards found in cardsToCheck; an empty otherCards
            // gives false.
            foreach (var card in otherCards)
            {
                if (cardsToCheck.Contains(card))
                    return true;
            }
        
            return false;
        }
        
        /// <summary>
        /// Same test over each inner list of otherCards; true as soon as a card from any inner list
        /// is found.
        /// </summary>
        public static bool ContainsOneOfTheseCards(List<IRegionObject> cardsToCheck, List<List<IRegionObject>> otherCards)
        {
            foreach (var cards in otherCards)
            {
                foreach (var card in cards)
                {
                    if (cardsToCheck.Contains(card))
                        return true;
                }
            }
        
            return false;
        }

        public static List<IRegionObject> GetDeadwoodCards(List<IRegionObject> hand, List<List<IRegionObject>> runs, List<List<IRegionObject>> sets)
        {
            // A card is deadwood when no run and no set contains it; the result keeps the cards in
            // their order in hand.
            return hand.FindAll(card => !runs.Any(p => p.Contains(card)) && !sets.Any(p => p.Contains(card)));
        }

        public static int GetDeadwoodValue(List<IRegionObject> cards)
        {
            int totalValue = 0;
            foreach (var card in cards)
            {
                // Sums GetData().Value over the cards; an empty list gives 0.
                totalValue += card.GetData().Value;
            }
            return totalValue;
        }
        
        public static GinRummyHand GetMostOptimalHand(List<IRegionObject> hand, List<List<IRegionObject>> possibleRuns, List<List<IRegionObject>> possibleSets)
        {
            List<GinRummyHand> possibleHands = new List<GinRummyHand>();

            // Baseline candidate: keeps every given run and builds sets only from cards outside
            // those runs, so a card claimed by a run is never offered to a set here.
            var noMelds = new GinRummyHand()
            {
                Hand = hand,
                Runs = possibleRuns,
                Sets = CombinationUtil.CreateSameRankCombinations(hand.FindAll(cardVar => !possibleRuns.Any(pRun => pRun.Contains(cardVar))))
            };
            
            possibleHands.Add(noMelds);

            // One candidate per single left-out run, so that a run taking cards from a better set
            // can be dropped.
            for (int i = 0; i < possibleRuns.Count; i++) 
                possibleHands.AddRange(CreatePossibleHands(hand, possibleRuns, new List<int>() {i}));

            if (possibleRuns.Count > 1)
            {
                for (int i = 0; i < possibleRuns.Count; i++)
                {
                    int current;
                    int next;
                    // With two runs this yields only the pair (0,1). With three it yields (0,1),
                    // (1,2), then (0,2) at i = 2. With more than three it yields the adjacent
                    // pairs, then logs an error at the last index and stops.
                    if (i < possibleRuns.Count - 1) // if index is smaller than the amount of runs, just do i and i+1
                    {
                        current = i;
                        next = i + 1;
                    }
                    else if (possibleRuns.Count == 3 && i == 2) // if there are three runs and the index is 2, do 0 and 2
                    {
                        current = 0;
                        next = 2;
                    }
                    else if (possibleRuns.Count > 3) // if the amount of runs are large then 3 its weird
                    {
                        LogError("Run amount larger than 4, max should be 3");
                        break;
                    }
                    else
                        break;

                    possibleHands.AddRange(CreatePossibleHands(hand, possibleRuns, new List<int>() {current, next}));
                }
            }
            
            // Leaving out all three runs lets sets and new runs be rebuilt from the whole hand.
            if (possibleRuns.Count == 3)
                possibleHands.AddRange(CreatePossibleHands(hand, possibleRuns, new List<int>() {0, 1, 2}));

            Log("Generated " + possibleHands.Count + " possible hands");
            
            // Keeps the lower deadwood sum, and on a tie (>=) the later candidate wins.
            // possibleHands always holds noMelds, so Aggregate never sees an empty list.
            var handWithLeastDeadwood = possibleHands.Aggregate((x, y) => GetDeadwoodValue(x.DeadwoodCards) >= GetDeadwoodValue(y.DeadwoodCards) ? y : x);

            return handWithLeastDeadwood;
        }

        private static List<GinRummyHand> CreatePossibleHands(List<IRegionObject> hand, List<List<IRegionObject>> possibleRuns, List<int> runsToLeaveOutIndices)
        {
            List<GinRummyHand> result = new List<GinRummyHand>();
            List<List<IRegionObject>> chosenRuns = new List<List<IRegionObject>>();

            foreach (var run in possibleRuns)
            {
                // A run is left out when it is the same object as the run at any listed index;
                // List Equals compares references, so an equal-content copy elsewhere in
                // possibleRuns stays chosen.
                int pIndex = runsToLeaveOutIndices.FindIndex(e => possibleRuns[e].Equals(run));

                if (pIndex < 0)
                    chosenRuns.Add(run);
            }

            // Same-rank combinations come only from cards that no chosen run holds.
            var sameRankCombos = CombinationUtil.CreateSameRankCombinations(
                hand.FindAll(cardVar => !chosenRuns
                    .Any(pRun => pRun.Contains(cardVar))));
            
            List<List<List<IRegionObject>>> foundFrames = new List<List<List<IRegionObject>>>();
            
            List<List<IRegionObject>> setCombosWithoutFours = new List<List<IRegionObject>>();
            
            //check for sets of fours to optimize combinations...
            foreach (var combo in sameRankCombos)
            {
                // Each four-card set becomes a frame of alternatives: the full four, plus one
                // three-card set for every card that could instead join a run.
                if (combo.Count == 4) //this is a set rank
                {
                    //turn this combination into a list
                    List<List<IRegionObject>> wrapper = new List<List<IRegionObject>>();
                    wrapper.Add(combo);
                    
                    //now go through the given cards
                    foreach (IRegionObject card in combo)
                    {
                        //combine this card with other cards to check if it results in a run
                        List<IRegionObject> possibleRun = CombinationUtil.CreateSameSuitSequenceCombinationWithCard(card, hand);                    
                        
                        //if this works out fine!
                        if(possibleRun.Count >= 3)
                        {
                            // Example: four 7s where the 7 of hearts yields a same-suit sequence
                            // of three or more with the hand. The wrapper then holds all four 7s
                            // and also the three 7s without hearts, leaving the heart free for a
                            // run.
                            wrapper.Add(combo.FindAll(c => !c.Equals(card)));
                        }
                    }
                    
                    //we will add a frame, the items have to check soon
                   foundFrames.Add(wrapper);
                }
                else
                    setCombosWithoutFours.Add(combo);        
            }

            // More than two four-card sets logs an error, and this call returns an empty list.
            if (foundFrames.Count > 2)
                LogError("3 sets of four found in hand, hand should not exceed 11 cards!");
            else if (foundFrames.Count > 0)
            {
                for (int i = 0; i < foundFrames[0].Count; i++)
                {
                    // Two four-card sets give one candidate for every pairing of their
                    // alternatives, e.g. 2 x 2 = 4 hands.
                    if (foundFrames.Count == 2)
                    {
                        for (int j = 0; j < foundFrames[1].Count; j++)
                        {
                            // Fresh copies of the lists are needed because chosenRuns and
                            // setCombosWithoutFours are reused for every candidate in these loops.
                            // Without the copies, the AddRange calls below would pile up across
                            // candidates.
                            GinRummyHand gHandA = new GinRummyHand()
                            {
                                Hand = new List<IRegionObject>(hand),
                                Runs = new List<List<IRegionObject>>(chosenRuns),
                                Sets = new List<List<IRegionObject>>(setCombosWithoutFours)
                            };
                                   
                            gHandA.Sets.Add(foundFrames[0][i]);
                            gHandA.Sets.Add(foundFrames[1][j]);
                            
                            // DeadwoodCards is recomputed on each read, so the sets added next
                            // come only from cards still unmatched after these new runs.
                            gHandA.Runs.AddRange(CombinationUtil.CreateSameSuitSequenceCombinations(gHandA.DeadwoodCards));
                            gHandA.Sets.AddRange(CombinationUtil.CreateSameRankCombinations(gHandA.DeadwoodCards));
                            
                            result.Add(gHandA);
                        }
                    }
                    else
                    {
                        GinRummyHand gHandA = new GinRummyHand()
                        {
                            Hand = new List<IRegionObject>(hand),
                            Runs = new List<List<IRegionObject>>(chosenRuns),
                            Sets = new List<List<IRegionObject>>(setCombosWithoutFours)
                        };
                               
                        gHandA.Sets.Add(foundFrames[0][i]);
                        
                        gHandA.Runs.AddRange(CombinationUtil.CreateSameSuitSequenceCombinations(gHandA.DeadwoodCards));
                        gHandA.Sets.AddRange(CombinationUtil.CreateSameRankCombinations(gHandA.DeadwoodCards));
                        
                        result.Add(gHandA);
                    }
                }
            }
            else
            {
                // With no four-card set there is a single candidate, so the lists are used without
                // copying.
                var gHand = new GinRummyHand()
                {
                    Hand = hand,
                    Runs = chosenRuns,
                    Sets = sameRankCombos
                };
                
                gHand.Runs.AddRange(CombinationUtil.CreateSameSuitSequenceCombinations(gHand.DeadwoodCards));
                gHand.Sets.AddRange(CombinationUtil.CreateSameRankCombinations(gHand.DeadwoodCards));
                
                result.Add(gHand);
            }

            return result;
        }

        public static bool DoesCardIncreaseCombinationCards(IRegionObject card, List<IRegionObject> otherCards, int minAmountOfCards)
        {
            // Counts cards in combinations before and after adding the card to a copy, so
            // otherCards itself is not changed. Returns true if either the same-rank count or the
            // suit-sequence count grows.
            int amountOfSameRankWithout = CombinationUtil.AmountOfCardsInSameRankCombinations(otherCards, minAmountOfCards);
            int amountOfSuitSequenceWithout = CombinationUtil.AmountOfCardsInSuitSequenceCombinations(otherCards, minAmountOfCards);

            List<IRegionObject> otherPileCardsWith = new List<IRegionObject>();
            otherPileCardsWith.AddRange(otherCards);
            otherPileCardsWith.Add(card);

            int amountOfSameRankWith = CombinationUtil.AmountOfCardsInSameRankCombinations(otherPileCardsWith, minAmountOfCards);
            int amountOfSuitSequenceWith = CombinationUtil.AmountOfCardsInSuitSequenceCombinations(otherPileCardsWith, minAmountOfCards);

            if (amountOfSameRankWith > amountOfSameRankWithout || amountOfSuitSequenceWith > amountOfSuitSequenceWithout)
                return true;
            
            return false;
        }

        public static float ToPercentages(float number)
        {
            // Example: 4 gives 0.25, and 0 gives positive infinity under float division.
            return 1f / number;
        }

        public static bool RandomBoolWithPercentage(float chance)
        {
            // Unity's float Random.Range includes both ends, so a chance of 1 is always true. A
            // chance of 0 is true only on an exact 0 draw, and 0.3 is true about 30% of the time.
            var randomNumber = Random.Range(0f, 1f); //always between 0 and 1
        
            return randomNumber <= chance;
        }
        
        public static List<IRegionObject> GetAllCardsInTheGame(ClassicCardGameManager ccgManager)
        {
            List<IRegionObject> result = new List<IRegionObject>();

            // Concatenates the cards region by region, in the order GetRegions returns them.
            foreach (var region in ccgManager.GetRegions())
                result.AddRange(region.GetRegionObjectList());

            return result;
        }

        /// <summary>
        /// These three methods forward straight to DebugConsole.
        /// </summary>
        public static void LogError(string msg, object context = null)
        {
            DebugConsole.LogError(msg, context);
        }

        public static void Log(string msg)
        {
            DebugConsole.Log(msg);
        }

        public static void LogException(Exception e, object o)
        {
            DebugConsole.LogException(e, o);
        }
    
    }

    namespace View {
        /// <summary>
        /// As a struct, copies of a hand share the same list objects, so changes made through one
        /// copy's lists show in the other.
        /// </summary>
        public struct GinRummyHand
        {
            public List<List<IRegionObject>> Runs;
            public List<List<IRegionObject>> Sets;
            public List<IRegionObject> Hand;
            public List<IRegionObject> DeadwoodCards
            {
                // Null when any of the three lists is null; otherwise computed anew from the
                // current lists on each read.
                get { return Runs == null || Sets == null || Hand == null ? null : GinRummyUtil.GetDeadwoodCards(Hand, Runs, Sets); }
            }
        }

        public class GinRummySort: IGroupedSortBehaviour
        {
            public Dictionary<int, List<IRegionObject>> GetGroupedObjList(CardGameManager cgManager, List<IRegionObject> objList)
            {
                // Both run and set combinations come from the whole list, and GetMostOptimalHand
                // picks the best split among them.
                List<List<IRegionObject>> runCombos = CombinationUtil.CreateSameSuitSequenceCombinations(objList);
                List<List<IRegionObject>> setCombos = CombinationUtil.CreateSameRankCombinations(objList);
            
                GinRummyHand
                    cHand =
                        GinRummyUtil.GetMostOptimalHand(objList, runCombos,
                            setCombos);
            
                // SortedDictionary keeps the group keys in ascending order while the groups are
                // filled.
                SortedDictionary<int, List<IRegionObject>> orderedGroups = new SortedDictionary<int, List<IRegionObject>>();
            
                foreach (var obj in cHand.Hand)
                {
                    int groupIndex = GetGroupIndexOfObj(obj, cHand);
            
                    if (!orderedGroups.ContainsKey(groupIndex))
                        orderedGroups.Add(groupIndex, new List<IRegionObject>());
                
                    orderedGroups[groupIndex].Add(obj);
                }

                // A direct cast, so a manager of any other type throws InvalidCastException here.
                ClassicCardGameManager cardGameManager = (ClassicCardGameManager) cgManager;
                foreach (var group in orderedGroups.Values)
                {
                    // Each group is sorted in place with the manager's suit_rank sort.
                    cardGameManager.GetSort("suit_rank").Sort(cgManager, group);
                }

                return orderedGroups.ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            private int GetGroupIndexOfObj(IRegionObject obj, GinRummyHand hand)
            {
                // Returns -1 when the hand has no card list.
                if (hand.Hand == null)
                    return -1;
            
                // Runs are checked before sets and the first match wins, so a card in both a run
                // and a set is grouped with the run. Example: 2 runs and 1 set put run cards in
                // group 0 or 1, set cards in 2 and deadwood in 3.
                for (int i = 0; i < hand.Runs.Count; i++)
                {
                    if (hand.Runs[i].Contains(obj))
                        return i;
                }

                for (int i = 0; i < hand.Sets.Count; i++)
                {
                    if(hand.Sets[i].Contains(obj))
                        return hand.Runs.Count + i;
                }

                return hand.Runs.Count + hand.Sets.Count; //return last index if not covered
            }

            private void LogError(string msg, object context = null)
            {
                DebugConsole.LogError(msg, context);
            }

            private void Log(string msg)
            {
                DebugConsole.Log(msg);
            }

            private void LogException(Exception e, object o)
            {
                DebugConsole.LogException(e, o);
            }

            /// <summary>
            /// The overload over model cards throws NotSupportedException on every call.
            /// </summary>
            public Dictionary<int, IList<JalvaNor.Cobra.Game.Model.Card>> GetGroupedObjList(JalvaNor.Cobra.Game.Model.CardGame game, IList<JalvaNor.Cobra.Game.Model.Card> cardList)
            {
                throw new NotSupportedException();
            }
        }
    }
}
