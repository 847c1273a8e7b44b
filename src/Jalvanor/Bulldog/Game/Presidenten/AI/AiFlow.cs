/*
 * Chooses which hand cards a computer player throws in a trick-based card game. GetCardsToPlay
 * copies the hand and counts how many opponents hold small hands. It then either opens a trick or
 * follows the table cards through ContinueTrick and CheckAndCorrectThrow. These steps narrow one
 * list passed by ref through filters that keep a single value, a value band or a group size;
 * whatever is left is the throw, possibly empty. Thresholds and risk factors come from Initialize,
 * filled by the explicit constructor or a behaviour preset, and the dice rolls use
 * UnityEngine.Random.
 */
using JalvaNor.Bulldog.Game.Presidenten.Utils;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Presidenten.AI
{
    public class AiFlow
    {
        /// <summary>
        /// Preset choice for the second constructor; Random is replaced by one of the other three
        /// values before the switch.
        /// </summary>
        public enum AiBehaviour
        {
            Default,
            Aggressive,
            Defensive,
            Random
        }

        #region Construct

        /// <summary>
        /// Takes every threshold and risk factor directly; the value bands are fixed by Initialize
        /// in either constructor.
        /// </summary>
        public AiFlow(int c_WinAmount, int cc_WinAmount, int op_c_WinAmount, int op_cc_WinAmount, int oc_c_WinAmount, int oc_cc_WinAmount,
            float riskTakeTrick, float riskPass, float riskSplitValueAmount, float risk_C_Modifier, float risk_CC_Modifier)
        {
            Initialize(c_WinAmount, cc_WinAmount, op_c_WinAmount, op_cc_WinAmount, oc_c_WinAmount, oc_cc_WinAmount,
                riskTakeTrick, riskPass, riskSplitValueAmount, risk_C_Modifier, risk_CC_Modifier);
        }

        public AiFlow(AiBehaviour behaviour, int players, int cards)
        {
            if (behaviour == AiBehaviour.Random)
            {
                var values = System.Enum.GetValues(typeof(AiBehaviour));
                // The int overload of Range excludes its upper bound, so with four members
                // Range(0, 3) yields 0 to 2 and never picks Random itself; this relies on Random
                // being declared last.
                behaviour = (AiBehaviour)values.GetValue(UnityEngine.Random.Range(0, values.Length - 1));
            }

            switch (behaviour)
            {
                case AiBehaviour.Default:
                    // players / 2 and players / 4 are integer divisions: with 4 players Default
                    // gets OP_C_WinAmount 2 and OP_CC_WinAmount 1; with 3 players it gets 1 and 0.
                    Initialize(4, 2, players / 2, players / 4, 4, 2, 0.25f, 0.05f, 0.75f, 2.0f, 3.0f);
                    break;

                case AiBehaviour.Aggressive:
                    Initialize(8, 4, players / 2, players / 2, 4, 2, 0.4f, 0.02f, 0.95f, 2.0f, 3.0f);
                    break;

                case AiBehaviour.Defensive:
                    Initialize(4, 2, players / 4, players / 4, 3, 2, 0.1f, 0.1f, 0.5f, 1.5f, 2.5f);
                    break;
            }
        }

        #endregion Construct

        #region Properties

        // Playing aggressive
        public int C_WinAmount { get; set; }

        /// <summary>
        /// Hand-size threshold paired with C_WinAmount; every preset sets it to half of
        /// C_WinAmount.
        /// </summary>
        public int CC_WinAmount { get; set; }

        // Reading the opponents
        public int OP_C_WinAmount { get; set; }

        /// <summary>
        /// CheckOthers compares this with the number of opponents whose hand is under
        /// OC_CC_WinAmount; OP_C_WinAmount is compared with those under OC_C_WinAmount but not
        /// under OC_CC_WinAmount.
        /// </summary>
        public int OP_CC_WinAmount { get; set; }

        // Staying close to old classic or cc player
        public int OC_C_WinAmount { get; set; }

        /// <summary>
        /// Opponent hand-size limits used by FindCCorCplayers: a hand below OC_CC_WinAmount counts
        /// toward op_cc_amount, otherwise a hand below OC_C_WinAmount counts toward op_c_amount.
        /// </summary>
        public int OC_CC_WinAmount { get; set; }

        // Value between 0.01 and 1.0
        public float RiskTakeTrick { get; set; }

        // Value between 0.01 and 1.0
        public float RiskPass { get; set; }

        // Value between 0.01 and 1.0
        public float RiskSplitValueAmount { get; set; }

        // Multiplyer of modifier - range between 1.1 to 3.0
        public float Risk_C_Modifier { get; set; }

        // Multiplyer of modifier - range between 1.1 to 3.0
        public float Risk_CC_Modifier { get; set; }

        /// <summary>
        /// Card-value bands set once in Initialize to 1 to 5, 6 to 9 and 10 to 13, stored as
        /// Vector2 with x as min and y as max; callers cast the floats back to int.
        /// </summary>
        private Vector2 MinMaxLowValues { get; set; }

        private Vector2 MinMaxMidValues { get; set; }

        private Vector2 MinMaxHighValues { get; set; }

        #endregion Properties

        #region Set flow data

        private void Initialize(int c_WinAmount, int cc_WinAmount, int op_c_WinAmount, int op_cc_WinAmount, int oc_c_WinAmount, int oc_cc_WinAmount,
            float riskTakeTrick, float riskPass, float riskSplitValueAmount, float risk_C_Modifier, float risk_CC_Modifier)
        {
            this.MinMaxLowValues = new Vector2(1, 5);
            this.MinMaxMidValues = new Vector2(6, 9);
            this.MinMaxHighValues = new Vector2(10, 13);

            this.C_WinAmount = c_WinAmount;
            this.CC_WinAmount = cc_WinAmount;

            this.OP_C_WinAmount = op_c_WinAmount;
            this.OP_CC_WinAmount = op_cc_WinAmount;

            this.OC_C_WinAmount = oc_c_WinAmount;
            this.OC_CC_WinAmount = oc_cc_WinAmount;

            this.RiskTakeTrick = riskTakeTrick;
            this.RiskPass = riskPass;
            this.RiskSplitValueAmount = riskSplitValueAmount;
            this.Risk_C_Modifier = risk_C_Modifier;
            this.Risk_CC_Modifier = risk_CC_Modifier;
        }

        #endregion Set flow data

        /// <summary>
        /// Returns the cards to throw. An empty table leads through OpenTrick; otherwise the
        /// candidates are filtered against the table, shaped by ContinueTrick and trimmed to the
        /// table amount.
        /// </summary>
        public List<IRegionObject> GetCardsToPlay(ClassicCardGameManager manager, List<IRegionObject> handCards, List<IRegionObject> tableCards, RoomData roomData)
        {
            // Works on a copy, so the caller's hand list is never changed by the RemoveAll and
            // Clear calls below.
            List<IRegionObject> cardsToReturn = new List<IRegionObject>(handCards);

            int cardsInHandsAmount = handCards.Count;

            DebugConsole.Log("Cards in hand: " + cardsInHandsAmount);

            int op_c_amount = 0;
            int op_cc_amount = 0;

            // op_cc_amount fills the first ref parameter, ccp, and op_c_amount the second.
            FindCCorCplayers(ref op_cc_amount, ref op_c_amount, manager, roomData);

            DebugConsole.Log("op_c_amount: " + op_c_amount + " | op_cc_amount: " + op_cc_amount);

            if (tableCards.Count == 0)
            {
                OpenTrick(ref cardsToReturn, cardsInHandsAmount, op_c_amount, op_cc_amount);
            }
            else
            {
                int tableValue = Util.GetHighestValue(tableCards);

                int tableAmount = 0;

                // Under AddIfSameValue, the count of table cards with the top value is taken with
                // a null owner; otherwise the owner of the last card in tableCards is passed to
                // the count.
                if (roomData.ContainsRule(Rules.AddIfSameValue))
                {
                    tableAmount = Util.GetAmountWithValue(tableCards, tableValue, null);
                }
                else
                {
                    tableAmount = Util.GetAmountWithValue(tableCards, tableValue, tableCards[tableCards.Count - 1].GetOwner());
                }

                // Candidates are reduced to the cards Util.GetValidCards allows against the table
                // before any risk logic runs.
                cardsToReturn = Util.GetValidCards(manager.ActivePlayer, tableCards, cardsToReturn, roomData);

                ContinueTrick(ref cardsToReturn, cardsInHandsAmount, op_c_amount, op_cc_amount, tableAmount, tableValue);

                // Must always adhere to the table amount
                CheckAndCorrectThrow(ref cardsToReturn, tableAmount, roomData);
            }

            return cardsToReturn;
        }

        /// <summary>
        /// Narrows the list by the player's own hand size; when the hand is large, the choice is
        /// left to CheckOthers.
        /// </summary>
        private void OpenTrick(ref List<IRegionObject> cardsToReturn, int cardsInHands, int op_c_amount, int op_cc_amount)
        {
            // A hand count of zero or less leaves the list untouched.
            if (cardsInHands <= 0)
            {
                // card finished
                return;
            }

            // A hand within C_WinAmount throws the highest value held, with all its copies; with
            // Default (4), a hand of 3, 5, 5, 12 keeps the single 12.
            if (cardsInHands <= C_WinAmount)
            {
                DebugConsole.Log("Almost finished (" + cardsInHands + "/" + C_WinAmount + ")");
                GetHighestValueAmount(ref cardsToReturn);
            }
            else
            {
                // This is reached only when the hand is larger than C_WinAmount yet within
                // CC_WinAmount, so the branch needs CC_WinAmount above C_WinAmount.
                if (cardsInHands <= CC_WinAmount)
                {
                    DebugConsole.Log("getting close to finishing.");
                    GetHighestAmountValue(ref cardsToReturn);
                }
                else
                {
                    CheckOthers(ref cardsToReturn, cardsInHands, op_c_amount, op_cc_amount);
                }
            }
        }

        private void ContinueTrick(ref List<IRegionObject> cardsToReturn, int cardsInHands, int op_c_amount, int op_cc_amount, int tableAmount, int tableValue)
        {
            // Defaults
            float localRiskSplitValueAmount = RiskSplitValueAmount;
            float localRiskTakeTrick = RiskTakeTrick;
            float localRiskPass = RiskPass;

            // Roll the dice for modifier
            if (cardsInHands < CC_WinAmount)
            {
                // The smaller CC_WinAmount threshold is tested first, so a nearly empty hand gets
                // only Risk_CC_Modifier: the split and take-trick risks grow and the pass chance
                // shrinks.
                localRiskSplitValueAmount *= Risk_CC_Modifier;
                localRiskTakeTrick *= Risk_CC_Modifier;
                localRiskPass /= Risk_CC_Modifier;
            }
            else if (cardsInHands < C_WinAmount)
            {
                // Default with 3 cards (CC 2, C 4) lands here: split risk 0.75 × 2 = 1.5,
                // take-trick risk 0.25 × 2 = 0.5, pass risk 0.05 / 2 = 0.025.
                localRiskSplitValueAmount *= Risk_C_Modifier;
                localRiskTakeTrick *= Risk_C_Modifier;
                localRiskPass /= Risk_C_Modifier;
            }

            // The strict comparisons mean the pass roll applies only to table values 11 and 12
            // within the 10 to 13 band.
            if (MinMaxHighValues.x < tableValue && tableValue < MinMaxHighValues.y)
            {
                // Random.value lies in 0 to 1 inclusive, so a pass risk of 1 or more always
                // passes; the cleared list is the pass and ends the decision.
                if (UnityEngine.Random.value <= localRiskPass)
                {
                    DebugConsole.Log("Risking to pass");
                    cardsToReturn.Clear();
                    return;
                }
            }

            // Rolling above the split risk keeps only the value groups exactly as large as the
            // table amount; with a split risk of 1.5 as above, this never happens.
            if (UnityEngine.Random.value > localRiskSplitValueAmount)
            {
                if (tableAmount > 0)
                {
                    KeepAmountRange(ref cardsToReturn, tableAmount);
                }
            }

            // Holding any value from 1 to 5 multiplies the take-trick risk again, on top of any
            // hand-size modifier.
            if (HasCardsWithinRange(cardsToReturn, (int)MinMaxLowValues.x, (int)MinMaxLowValues.y))
            {
                // if has low values, be more risky
                localRiskTakeTrick *= Risk_C_Modifier;
            }

            if (UnityEngine.Random.value <= localRiskTakeTrick)
            {
                // When taking the trick, a high card is preferred: keep the 10 to 13 band, then
                // its lowest value with all copies; without high cards, throw the highest value
                // held.
                if (HasCardsWithinRange(cardsToReturn, (int)MinMaxHighValues.x, (int)MinMaxHighValues.y))
                {
                    KeepValueRange(ref cardsToReturn, (int)MinMaxHighValues.x, (int)MinMaxHighValues.y);
                    GetLowestValueAmount(ref cardsToReturn);
                }
                else
                {
                    DebugConsole.Log("Risk take trick (cards: " + cardsToReturn.Count + ")");
                    GetHighestValueAmount(ref cardsToReturn);
                }
            }

            // OpenTrick always runs last and narrows the already filtered list further with the
            // same hand-size and opponent rules used when leading.
            OpenTrick(ref cardsToReturn, cardsInHands, op_c_amount, op_cc_amount);
        }

        private void CheckOthers(ref List<IRegionObject> cardsToReturn, int cardsInHands, int op_c_amount, int op_cc_amount)
        {
            // When enough opponents are near the end, throw the largest group, with ties going to
            // the higher value. With Default and 3 players, OP_CC_WinAmount is 3 / 4 = 0, so this
            // branch is taken on every call.
            if (op_cc_amount >= OP_CC_WinAmount)
            {
                DebugConsole.Log("Critically close detected.");
                GetHighestAmountValue(ref cardsToReturn);
            }
            else
            {
                if (op_c_amount >= OP_C_WinAmount)
                {
                    DebugConsole.Log("Close detected.");

                    // The chosen card value selects the cards kept below.
                    int chosenValue = 0;

                    // The preference order is the 6 to 9 band taking its highest value, then 10 to
                    // 13 taking its lowest, then 1 to 5 taking its highest.
                    if (HasCardsWithinRange(cardsToReturn, (int)MinMaxMidValues.x, (int)MinMaxMidValues.y))
                    {
                        KeepValueRange(ref cardsToReturn, (int)MinMaxMidValues.x, (int)MinMaxMidValues.y);
                        chosenValue = Util.GetHighestValue(cardsToReturn);
                    }
                    else if (HasCardsWithinRange(cardsToReturn, (int)MinMaxHighValues.x, (int)MinMaxHighValues.y))
                    {
                        KeepValueRange(ref cardsToReturn, (int)MinMaxHighValues.x, (int)MinMaxHighValues.y);
                        chosenValue = Util.GetLowestValue(cardsToReturn);
                    }
                    else
                    {
                        KeepValueRange(ref cardsToReturn, (int)MinMaxLowValues.x, (int)MinMaxLowValues.y);
                        chosenValue = Util.GetHighestValue(cardsToReturn);
                    }

                    cardsToReturn = Util.GetSameValueCards(chosenValue, cardsToReturn);
                }
                else
                {
                    // With no pressure from opponents, throw every card of the lowest value held;
                    // for example, 3, 3, 7 keeps 3, 3.
                    int minValue = Util.GetLowestValue(cardsToReturn);

                    cardsToReturn.RemoveAll((card) => { return card.GetData().Value != minValue; });
                }
            }
        }

        private void FindCCorCplayers(ref int ccp, ref int cp, ClassicCardGameManager manager, RoomData roomData)
        {
            // Every id in the play order except the active player's is checked by the size of its
            // "hand" region; each opponent adds to at most one of the two counts.
            foreach (int id in roomData.PlayOrderByID)
            {
                if (manager.ActivePlayer.Id() != id)
                {
                    int handsCount = manager.GetRegion(manager.GetPlayerById(id), "hand").GetRegionObjectList().Count;

                    // With Default thresholds (OC_CC 2, OC_C 4), a hand of 1 adds to ccp, a hand
                    // of 3 adds to cp, and 4 or more adds to neither.
                    if (handsCount < OC_CC_WinAmount)
                    {
                        ccp++;
                    }
                    else if (handsCount < OC_C_WinAmount)
                    {
                        cp++;
                    }
                }
            }
        }

        private bool HasCardsWithinRange(List<IRegionObject> cards, int min, int max)
        {
            foreach (IRegionObject card in cards)
            {
                int cardValue = card.GetData().Value;

                // Both bounds are inclusive; an empty list gives false.
                if (min <= cardValue && cardValue <= max)
                {
                    return true;
                }
            }

            return false;
        }

        private Dictionary<int, int> OrderValueAmount(List<IRegionObject> cards)
        {
            // Maps each card value to how many cards have it; for example, 5, 5, 9 gives {5: 2, 9:
            // 1}.
            Dictionary<int, int> cardsPerValue = new Dictionary<int, int>();

            foreach (IRegionObject card in cards)
            {
                int value = card.GetData().Value;

                if (!cardsPerValue.ContainsKey(value))
                {
                    cardsPerValue.Add(value, 0);
                }

                cardsPerValue[value]++;
            }

            return cardsPerValue;
        }

        private void GetHighestAmountValue(ref List<IRegionObject> cards)
        {
            Dictionary<int, int> cardsPerValue = OrderValueAmount(cards);

            int highestValue = 0;
            int highestAmount = 0;

            foreach (KeyValuePair<int, int> keyValuePair in cardsPerValue)
            {
                // The largest group wins and equal groups go to the higher value: for {3: 2, 7: 2,
                // 9: 1}, the 7s are kept.
                if (highestAmount < keyValuePair.Value)
                {
                    highestAmount = keyValuePair.Value;
                    highestValue = keyValuePair.Key;
                }
                else if (highestAmount == keyValuePair.Value)
                {
                    if (highestValue < keyValuePair.Key)
                    {
                        highestValue = keyValuePair.Key;
                    }
                }
            }

            // Only cards of the chosen value remain; on an empty list highestValue stays 0 and the
            // list stays empty.
            cards.RemoveAll((card) => { return card.GetData().Value != highestValue; });

            if (cards.Count != highestAmount)
            {
                DebugConsole.LogWarning("The amount of cards does no longer match.");
            }
        }

        private void GetHighestValueAmount(ref List<IRegionObject> cards)
        {
            Dictionary<int, int> cardsPerValue = OrderValueAmount(cards);

            int highestValue = 0;
            int highestAmount = 0;

            foreach (KeyValuePair<int, int> keyValuePair in cardsPerValue)
            {
                // Picks the highest key; its count is recorded only for the check below.
                if (highestValue < keyValuePair.Key)
                {
                    highestAmount = keyValuePair.Value;
                    highestValue = keyValuePair.Key;
                }
                else if (highestValue == keyValuePair.Key)
                {
                    if (highestAmount < keyValuePair.Value)
                    {
                        highestAmount = keyValuePair.Value;
                    }
                }
            }

            cards.RemoveAll((card) => { return card.GetData().Value != highestValue; });

            if (cards.Count != highestAmount)
            {
                DebugConsole.LogWarning("The amount of cards does no longer match: " + cards.Count + "/" + highestAmount + " (for value: " + highestValue + ")");
            }
        }

        private void GetLowestValueAmount(ref List<IRegionObject> cards)
        {
            Dictionary<int, int> cardsPerValue = OrderValueAmount(cards);

            // Starting at int.MaxValue lets the first key always win the comparison.
            int lowestValue = int.MaxValue;
            int lowestAmount = 0;

            foreach (KeyValuePair<int, int> keyValuePair in cardsPerValue)
            {
                if (lowestValue > keyValuePair.Key)
                {
                    lowestAmount = keyValuePair.Value;
                    lowestValue = keyValuePair.Key;
                }
                else if (lowestValue == keyValuePair.Key)
                {
                    if (lowestAmount > keyValuePair.Value)
                    {
                        lowestAmount = keyValuePair.Value;
                    }
                }
            }

            cards.RemoveAll((card) => { return card.GetData().Value != lowestValue; });

            if (cards.Count != lowestAmount)
            {
                DebugConsole.LogWarning("The amount of cards does no longer match: " + cards.Count + "/" + lowestAmount + " (for value: " + lowestValue + ")");
            }
        }

        private void KeepValueRange(ref List<IRegionObject> cards, int min, int max)
        {
            // Removes cards outside min to max; both ends are kept.
            cards.RemoveAll((card) =>
            {
                int value = card.GetData().Value;

                return (value < min || max < value);
            });
        }

        private void KeepAmountRange(ref List<IRegionObject> cards, int amount)
        {
            Dictionary<int, int> cardsPerValue = OrderValueAmount(cards);

            // Keeps a card only when its value occurs exactly amount times in the list: amount 2
            // with 4, 4, 6, 6, 6 keeps 4, 4, and with no such group the list ends empty.
            cards.RemoveAll((card) =>
            {
                int value = card.GetData().Value;

                if (!cardsPerValue.ContainsKey(value))
                {
                    DebugConsole.LogWarning("Value not in cardsPerValue list.");
                    return true;
                }

                int length = cardsPerValue[value];

                return length != amount;
            });
        }

        private void CheckAndCorrectThrow(ref List<IRegionObject> cards, int maxAmount, RoomData roomData)
        {
            // Under AllowMoreAmount the list is left as it is; otherwise trailing cards are
            // dropped until at most maxAmount remain, so 3 cards against a table amount of 2 lose
            // the last one.
            if (roomData.ContainsRule(Rules.AllowMoreAmount) == false)
            {
                // Total amount of cards correction
                if (cards.Count > 0)
                {
                    while (cards.Count > maxAmount)
                    {
                        cards.RemoveAt(cards.Count - 1);
                    }
                }
            }
        }
    }
}
