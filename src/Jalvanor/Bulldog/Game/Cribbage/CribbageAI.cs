/*
 * Chooses which card a computer player puts on the table in cribbage. GetCardToPlay reads the
 * player's hand and the table region on each call, then branches on the game state. In the play
 * phase it opens with the best-rated lead card, or else picks the card whose addition scores most,
 * with a heuristic fallback. Otherwise it rates every pair of hand cards to give up and hands them
 * out over two calls. The chosen pair stays in _firstCardToPlay and _secondCardToPlay between
 * those calls until ResetAI clears them. Table counts and hand scoring come from the CribbageUtil
 * instance.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Cribbage
{

    public class CribbageAI : IAIBehaviour
    {
        private CribbageGame game;

        private CribbageUtil _util;

        private bool _isDebugging = false;

        /// <summary>
        /// The pair picked by GetCribPhaseCards. The first is returned at once and the second on a
        /// later crib-phase call, so both must survive between calls until ResetAI clears them.
        /// </summary>
        private IRegionObject _firstCardToPlay;
        private IRegionObject _secondCardToPlay;

        public CribbageAI(CribbageGame game)
        {
            this.game = game;
            // This one CribbageUtil instance supplies the table count and all the scoring used by
            // the selection methods below.
            _util = new CribbageUtil(game.CCGManager, false);
        }

        public void ResetAI() { _firstCardToPlay = null; _secondCardToPlay = null; }

        /// <summary>
        /// The deck is ignored; each decision uses only the regions read in GetCardToPlay.
        /// </summary>
        public void SetDeck(List<IRegionObject> d) { }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region) { }

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            // Cards are only played to the table region; for any other region the AI offers no
            // card.
            if (region.GetData().Id != "table")
            {
                return null;
            }

            // Copies are taken because GetPlayPhaseCard removes unplayable cards from the hand
            // list and temporarily appends to the table list, so those edits stay local to this
            // decision.
            List<IRegionObject> handRegionObjects = new List<IRegionObject>(game.CGManager.GetRegion(player, "hand").GetRegionObjectList());
            List<IRegionObject> tableRegionObjects = new List<IRegionObject>(region.GetRegionObjectList());

            if (game.GameState.IsPlayPhase())
            {

                // Begin play phase:
                if (tableRegionObjects.Count == 0)
                {
                    //Select first card.
                    return GetFirstCardToPlay(handRegionObjects);



                }
                else
                {
                    // The table is non-empty here, and GetPlayPhaseCard relies on that when it
                    // reads the last table card.
                    return GetPlayPhaseCard(tableRegionObjects, handRegionObjects);
                }

            }
            else
            {
                // A stored second card means the pair was chosen on an earlier call. If that card
                // is already on the table, the first card is returned instead and is also stored
                // as the second. Neither field is cleared here, only in ResetAI.
                if (_secondCardToPlay != null)
                {
                    if (tableRegionObjects.Contains(_secondCardToPlay))
                    {
                        _secondCardToPlay = _firstCardToPlay;
                    }
                    return _secondCardToPlay;
                }
                else
                {
                    // No pair is stored yet, so all pairs are rated, both chosen cards are
                    // remembered, and the first is returned.
                    return GetCribPhaseCards(handRegionObjects, player);
                }
            }
        }

        private IRegionObject GetFirstCardToPlay(List<IRegionObject> cardsInHand)
        {
            int[] scores = new int[cardsInHand.Count];

            for (int i = 0; i < cardsInHand.Count; i++)
            {
                IRegionObject card = cardsInHand[i];
                // Each card starts from its own lead rating. It gains 6 for each other hand card
                // of the same rank and 4 for each card one rank away.
                scores[i] = GetScoreFirstCardSingle(card);

                for (int j = 0; j < cardsInHand.Count; j++)
                {
                    if (j != i)
                    {
                        IRegionObject otherCard = cardsInHand[j];
                        if (((ClassicCard)card.GetData()).Rank == ((ClassicCard)otherCard.GetData()).Rank)
                        {
                            scores[i] += 6;
                        }
						if ((((ClassicCard)card.GetData()).Rank - ((ClassicCard)otherCard.GetData()).Rank) * (((ClassicCard)card.GetData()).Rank - ((ClassicCard)otherCard.GetData()).Rank) == 1)
						{
							scores[i] += 4;
						}
						else if ((((ClassicCard)card.GetData()).Rank - ((ClassicCard)otherCard.GetData()).Rank) * (((ClassicCard)card.GetData()).Rank - ((ClassicCard)otherCard.GetData()).Rank) == 2)
						{
							scores[i] += 2;
						}
                    }
                }
            }
            // Starting from a random index and replacing it only on a strictly higher score breaks
            // ties. With scores [2, 2, 0], a start of 1 keeps card 1, while a start of 2 moves to
            // card 0 and stays there. The random card wins only if it already holds the top score.
            int maxIndex = Random.Range(0, cardsInHand.Count);


            for (int i = 0; i < cardsInHand.Count; i++)
            {
                if (scores[i] > scores[maxIndex])
                {
                    maxIndex = i;
                }
            }

            return cardsInHand[maxIndex];
        }


        /// <summary>
        /// Rates a card on its own as a lead. Rank 5 costs 5, a Value above 5 costs 1, and a Value
        /// of exactly 10 costs one more, so a Value-10 card rates -2 and a Value-7 card rates -1.
        /// </summary>
        private int GetScoreFirstCardSingle(IRegionObject card)
        {
            int score = 0;
            if (((ClassicCard)card.GetData()).Rank == 5)
            {
                score -= 5;
            }
            if (((ClassicCard)card.GetData()).Value > 5)
            {
                score--;
            }
            if (((ClassicCard)card.GetData()).Value == 10)
            {
                score--;
            }
            return score;
        }


        /// <summary>
        /// Picks a follow-up card in the play phase. It needs a non-empty table and at least one
        /// hand card that fits under 31, because the final index is read from the filtered hand.
        /// </summary>
        private IRegionObject GetPlayPhaseCard(List<IRegionObject> tableCards, List<IRegionObject> cardsInHand)
        {

            // Filter cards that would exceed 31
            cardsInHand.RemoveAll(card => { return ((ClassicCard)card.GetData()).Value + _util.GetTableValue() > 31; });

            int maxScore = 0;
            int maxIndex = 0;
            for (int i = 0; i < cardsInHand.Count; i++)
            {
                // Each candidate is appended to the table and scored by summing every item the
                // util reports for that sequence. It is then removed, so the next candidate sees
                // the original table.
                tableCards.Add(cardsInHand[i]);

                List<CribbageScoreData> possibleScores = _util.CalculatePlayPhaseScore(tableCards);
                int score = 0;
                foreach (CribbageScoreData scoreData in possibleScores)
                {
                    score += scoreData.Score;
                }

                // maxScore starts at 0 and only a strictly greater score replaces it, so the
                // earliest card with the highest positive score wins. If no card scores, maxIndex
                // stays 0 and the heuristic below decides.
                if (score > maxScore)
                {
                    maxScore = score;
                    maxIndex = i;
                }

                tableCards.Remove(cardsInHand[i]);
            }

            if (maxScore == 0)
            {
                int[] scores = new int[cardsInHand.Count];


                // The caller only gets here with a non-empty table, so LastOrDefault yields a card
                // to compare against.
                ClassicCard card = (ClassicCard)tableCards.LastOrDefault().GetData();
                for (int i = 0; i < cardsInHand.Count; i++)
                {
                    ClassicCard c = (ClassicCard)cardsInHand[i].GetData();

                    // Below a count of 5, a card gets +2 if it keeps the count under 5. From 5 to
                    // 14, it gets +2 if it pushes the count past 15. Example: at count 10, a
                    // Value-6 card gives 16 and gets +2, while a Value-5 card gives exactly 15 and
                    // gets nothing.
                    if (_util.GetTableValue() < 5)
                    {
                        if (_util.GetTableValue() + c.Value < 5)
                        {
                            scores[i] += 2;
                        }
                    }
                    else if (_util.GetTableValue() < 15)
                    {
                        if (_util.GetTableValue() + c.Value > 15)
                        {
                            scores[i] += 2;
                        }
                    }

                    // A card one rank away from the last table card loses 2.
                    if ((c.Rank - card.Rank) * (c.Rank - card.Rank) == 1)
                    {
                        scores[i] -= 2;
                    }

                    // Each other hand card adds 3 for the same rank, or 3 - 1 = 2 when the ranks
                    // differ by one.
                    for (int j = 0; j < cardsInHand.Count; j++)
                    {
                        if (j != i)
                        {
                            ClassicCard c2 = (ClassicCard)cardsInHand[j].GetData();

                            if (c.Rank == c2.Rank)
                            {
                                scores[i] += 3;
                            }
                            else if ((c.Rank - c2.Rank) * (c.Rank - c2.Rank) <= 2)
                            {
                                scores[i] += 3 - (c.Rank - c2.Rank) * (c.Rank - c2.Rank);
                            }

                            // Above a count of 15, each other card adds 2 if the count plus both
                            // cards plus another 10 stays under 31. Example: count 17 with Values
                            // 2 and 1 gives 30, so +2.
                            if (_util.GetTableValue() > 15
                                && _util.GetTableValue() + c.Value + c2.Value + 10 < 31)
                            {
                                scores[i] += 2;
                            }
                        }
                    }

                }
                // maxScore is still 0 here, so only a positive heuristic rating replaces the pick,
                // and ties go to the earliest card.
                for (int i = 0; i < cardsInHand.Count; i++)
                {
                    if (scores[i] > maxScore)
                    {
                        maxIndex = i;
                        maxScore = scores[i];
                    }
                }

                // With no positive rating at all, any playable card is taken at random.
                if (maxScore == 0)
                {
                    maxIndex = Random.Range(0, cardsInHand.Count);
                }


            }

            return cardsInHand[maxIndex];
        }

        /// <summary>
        /// Rates every ordered pair (i, j) of distinct hand cards as the two to give up. A pair's
        /// score is the remaining hand's score weighted by 4, plus a bonus for the given-up pair
        /// that depends on whether this player is the dealer.
        /// </summary>
        private IRegionObject GetCribPhaseCards(List<IRegionObject> cardsInHand, CobraPlayer player)
        {

            double[,] scores = new double[cardsInHand.Count, cardsInHand.Count];
            Log("CardsInHand: " + CombinationUtil.CardsToString(cardsInHand));
            for (int i = 0; i < cardsInHand.Count; i++)
            {
                for (int j = 0; j < cardsInHand.Count; j++)
                {
                    // A fresh copy for each pair keeps removals from leaking into later pairs.
                    List<IRegionObject> tmpCardsInHand = new List<IRegionObject>(cardsInHand);
                    Log("CardsInHand: " + CombinationUtil.CardsToString(cardsInHand));
                    if (i != j)
                    {
                        IRegionObject firstSingleCribCard = tmpCardsInHand[i];
                        IRegionObject secondSingleCribCard = tmpCardsInHand[j];
                        tmpCardsInHand.Remove(firstSingleCribCard);
                        tmpCardsInHand.Remove(secondSingleCribCard);

                        Log("scoreCards for " + CombinationUtil.CardToString(firstSingleCribCard) + " and " + CombinationUtil.CardToString(secondSingleCribCard));
                        // Weighting by 4 lets the kept hand dominate: a remaining hand worth 4
                        // adds 16, more than the largest single dealer bonus of 8.
                        scores[i,j] += _util.CalculateShowScoreFromHand(tmpCardsInHand) * 4;
                        Log(" is " + scores[i, j]);

                        // Whether this player equals the dealer decides which pair bonus applies.
                        if (game.CGManager.Dealer.Equals(player))
                        {
                           scores[i, j] += GetCribPhaseScoreDealer(firstSingleCribCard, secondSingleCribCard);
                        }
                        else
                        {
                            scores[i, j] += GetCribPhaseScoreNoneDealer(firstSingleCribCard, secondSingleCribCard);
                        }

                        Log(" is " + scores[i, j]);
                        tmpCardsInHand.Add(firstSingleCribCard);
                        tmpCardsInHand.Add(secondSingleCribCard);

                    }

                }
            }

            // The pair bonuses do not depend on card order. Because the scan uses a strict
            // greater-than, the first pair reaching the top score is kept.
            double maxScore = 0;
            int maxIndex1 = 0;
            int maxIndex2 = 0;
            for (int i = 0; i < cardsInHand.Count; i++)
            {
                for (int j = 0; j < cardsInHand.Count; j++)
                {
                    if (i != j)
                    {
                        if (scores[i,j] > maxScore)
                        {
                            maxScore = scores[i,j];
                            maxIndex1 = i;
                            maxIndex2 = j;
                        }
                    }
                }
            }

            // If no pair scored above zero, two different random indexes are drawn. This loop can
            // only end if the hand holds at least two cards.
            if (maxScore == 0)
            {
                maxIndex1 = Random.Range(0, cardsInHand.Count);
                maxIndex2 = Random.Range(0, cardsInHand.Count);
                while (maxIndex2 == maxIndex1)
                {
                    maxIndex2 = Random.Range(0, cardsInHand.Count);
                    
                }
            }

            // Both cards are remembered so the next crib-phase call returns the second without
            // recomputing.
            _firstCardToPlay = cardsInHand[maxIndex1];
            _secondCardToPlay = cardsInHand[maxIndex2];

            return _firstCardToPlay;
        }

        /// <summary>
        /// Dealer bonus: sums a fixed weight for each pattern the two given-up cards match.
        /// Example: ranks 7 and 8 get 4 for lying within 6 to 9 and adjacent, plus 1 for adjacency,
        /// plus 1 more if they share a suit.
        /// </summary>
        private double GetCribPhaseScoreDealer(IRegionObject vFirstCard, IRegionObject vSecondCard)
        {
            double score = 0;

            ClassicCard firstCard = (ClassicCard)vFirstCard.GetData();
            ClassicCard secondCard = (ClassicCard)vSecondCard.GetData();

            //2, 3 cards
            score += Is2And3(firstCard, secondCard) ? 1 : 0;


            //5 and Jack cards
            score += IsJackAndFive(firstCard, secondCard) ? 8 : 0;
            

            //Forms5
            score += Forms5(firstCard, secondCard) ? 4 : 0;

            //Are pairs
            score += IsPair(firstCard, secondCard) ? 6 : 0;

            //2 fives
            score += Is2Fives(firstCard, secondCard) ? 4 : 0;

            //6,7,8,9
            score += Following6789(firstCard, secondCard) ? 4 : 0;

            //4,5,6
            score += Following456(firstCard, secondCard) ? 3 : 0;

            //7 and 1 or 4
            score += Is7And1Or4(firstCard, secondCard) ? 2 : 0;

            //3,6,9
            score += ComboOf369(firstCard, secondCard) ? 2 : 0;
            
            //AnyFollowingCards
            score += FollowingCards(firstCard, secondCard) ? 1 : 0;

            //Same Suit
            score += SameSuit(firstCard, secondCard) ? 1 : 0;

            return score;
        }


        private bool Is2Fives(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 5 && secondCard.Rank == 5;
        }

        private bool Is2And3(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 2 && secondCard.Rank == 3 || firstCard.Rank == 3 && secondCard.Rank == 2;
        }

        private bool IsJackAndFive(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 5 && secondCard.Rank == 11 || firstCard.Rank == 11 && secondCard.Rank == 5;
        }

        /// <summary>
        /// Uses Value rather than Rank, unlike the other pattern tests.
        /// </summary>
        private bool Forms5(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Value + secondCard.Value == 5;
        }

        private bool IsPair(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == secondCard.Rank;
        }

        /// <summary>
        /// Both ranks must lie in 6 to 9 and be one apart, so 9 and 10 fails.
        /// </summary>
        private bool Following6789(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank >= 6 && firstCard.Rank <= 9 && secondCard.Rank >= 6 && secondCard.Rank <= 9 && FollowingCards(firstCard, secondCard);
        }

        private bool Following456(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank >= 4 && firstCard.Rank <= 6 && secondCard.Rank >= 4 && secondCard.Rank <= 6 && FollowingCards(firstCard, secondCard);
        }

        /// <summary>
        /// Works in either order: a 7 with a rank 4 or rank 1 card on either side.
        /// </summary>
        private bool Is7And1Or4(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 7 && (secondCard.Rank == 4 || secondCard.Rank == 1)
                         || secondCard.Rank == 7 && (firstCard.Rank == 4 || firstCard.Rank == 1);
        }

        /// <summary>
        /// True for two different ranks among 3, 6 and 9; equal ranks fail.
        /// </summary>
        private bool ComboOf369(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 3 && (secondCard.Rank == 6 || secondCard.Rank == 9)
                         || firstCard.Rank == 6 && (secondCard.Rank == 3 || secondCard.Rank == 9)
                         || firstCard.Rank == 9 && (secondCard.Rank == 3 || secondCard.Rank == 6);
        }

        /// <summary>
        /// Squaring the rank difference accepts neighbours in either order: 4 and 5 or 5 and 4 both
        /// give 1.
        /// </summary>
        private bool FollowingCards(ClassicCard firstCard, ClassicCard secondCard)
        {
            return (firstCard.Rank - secondCard.Rank) * (firstCard.Rank - secondCard.Rank) == 1;
        }

        private bool SameSuit(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Suit == secondCard.Suit;
        }
		
        private bool ContainsKing(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 13 || secondCard.Rank == 13;
        }

        private bool ContainsTen(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 10 || secondCard.Rank == 10;
        }

        private bool ContainsAce(ClassicCard firstCard, ClassicCard secondCard)
        {
            return firstCard.Rank == 1 || secondCard.Rank == 1;
        }


        /// <summary>
        /// Non-dealer bonus: +1 each for holding a king, a ten and an ace, counted by presence. Two
        /// kings still give 1, and two cards reach at most 2.
        /// </summary>
        private double GetCribPhaseScoreNoneDealer(IRegionObject vFirstCard, IRegionObject vSecondCard)
        {
            double score = 0;

            ClassicCard firstCard = (ClassicCard)vFirstCard.GetData();
            ClassicCard secondCard = (ClassicCard)vSecondCard.GetData();

            // King cards
            score += ContainsKing(firstCard, secondCard) ? 1 : 0;

            // Ten cards
            score += ContainsTen(firstCard, secondCard) ? 1 : 0;

            // Ace
            score += ContainsAce(firstCard, secondCard) ? 1 : 0;
          
            return score;
        }




        /// <summary>
        /// Messages reach DebugConsole only when _isDebugging is true, but the message strings are
        /// still built at every call site.
        /// </summary>
        private void Log(string message)
        {
            if (_isDebugging)
                DebugConsole.Log(message);
        }

        /// <summary>
        /// Logs only when debugging is on and the condition holds.
        /// </summary>
        private void LogIfTrue(string message, bool condition)
        {
            if (_isDebugging)
            {
                if (condition)
                    DebugConsole.Log(message);
            }
        }
    }
}
