using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;

namespace JalvaNor.Bulldog.Game.Klaverjassen
{
    public class KlaverjassenUtil
    {

        /// <summary>
        /// A move is legal only onto the "table" region, only for the active player, and only with
        /// a card from GetPossibleMoves for the current trick.
        /// </summary>
        public static bool isValidMove(KlaverjassenGameManager ccgManager, CobraPlayer player, IRegionObject card, IRegion region)
        {

            if (region.GetData().Id == "table")
            {
                List<IRegionObject> cardsInHand = ccgManager.GetRegion(player, "hand").GetRegionObjectList();
                List<IRegionObject> cardsOnTable = region.GetRegionObjectList();

                // The legal set is computed before the turn check, so this still needs the
                // player's hand region to exist even when the answer is false.
                List<IRegionObject> possibleMoves = KlaverjassenUtil.GetPossibleMoves(cardsInHand, cardsOnTable, ccgManager.trump);

                if (player != ccgManager.ActivePlayer)
                {
                    return false;
                }
                else
                {
                    return possibleMoves.Contains(card);
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a list of the cards from the player's hand he can play.
        /// (the player is the one whose turn it is)
        /// </summary>
        /// <returns>The possible moves.</returns>
        /// <param name="cardsInHand">Cards in hand.</param>
        /// <param name="cardsOnTable">Cards on table.</param>
        /// <param name="trump">Trump.</param>
        public static List<IRegionObject> GetPossibleMoves(List<IRegionObject> cardsInHand, List<IRegionObject> cardsOnTable, SUIT trump)
        {
            // With an empty table the leader may play any card, so the whole hand is returned at
            // the bottom.
            if (cardsOnTable.Count > 0)
            {
                List<IRegionObject> possibleCards = new List<IRegionObject>();
                // The first card on the table fixes the suit every later player has to follow.
                SUIT neededSuit = ((KlaverjassenCard)(cardsOnTable[0].GetData())).Suit;

                //PART 1: THERE ARE CARDS OF NEEDED SUIT IN PLAYER'S HAND (but maybe not all 8 cards)

                if (neededSuit == trump)
                {//player should try to play a trump(if he has any) and can also play a non-trump;
                    //player should try to beat the highest value card on the table;

                    //find card with highest value up till now (only some trump cards on table, this is not always the top card on table) 
                    IRegionObject bestCardUpTillNow = GetWinningCard(cardsOnTable, trump); 

                    //get trump cards
                    List<IRegionObject> playerTrumps = KlaverjassenUtil.GetTrumps(cardsInHand, trump);

                    if (playerTrumps.Count > 0)
                    { //player has at least one trump card

                        //loop trough player trumps and trough current trumps on table, compare their internal values	
                        //and add card from hand with higher internal value to possible moves	
                        foreach (IRegionObject tmpHandCard in playerTrumps)
                        {
                            // Only trumps strictly higher than the current winner count as
                            // overtrumping; an equal TrumpInternalValue does not.
                            if (((KlaverjassenCard)(tmpHandCard.GetData())).TrumpInternalValue > ((KlaverjassenCard)(bestCardUpTillNow.GetData())).TrumpInternalValue)
                            {
                                possibleCards.Add(tmpHandCard);
                            }
                        }

                        // A player who holds trumps but cannot beat the table must still follow
                        // with any trump.
                        if (possibleCards.Count == 0)
                        {//player doesn't have higher trumps than the ones on the table

                            //player can play an arbitrary trump card
                            return playerTrumps;
                        }
                        else
                        {
                            return possibleCards;
                        }

                    }
                    else //player doesn't have any trumps
                    {
                        // No trumps in hand means any card may be played.
                        return cardsInHand;
                    }
                }
                else
                {//neededSuit != trump; player needs to see if he has cards of needed suit in his hand;

                    // Following the led suit is required whenever possible, and then it does not
                    // matter whether the card wins.
                    foreach (IRegionObject tmpHandCard in cardsInHand)
                    {
                        if (((KlaverjassenCard)(tmpHandCard.GetData())).Suit == neededSuit)
                        {//player has card of needed suit;
                            possibleCards.Add(tmpHandCard);
                        }
                    }

                    //PART 2: THERE ARE NO CARDS OF NEEDED SUIT IN PLAYER'S HAND

                    if (possibleCards.Count == 0)
                    {
                        //find card with highest value up till now
                        IRegionObject bestCardUpTillNow = GetWinningCard(cardsOnTable, trump);
                        KlaverjassenCard bestCardUpTillNowData = (KlaverjassenCard)(bestCardUpTillNow.GetData());
                        //get trump cards
                        List<IRegionObject> playerTrumps = KlaverjassenUtil.GetTrumps(cardsInHand, trump);

                        // Set only when the current winner is the card played just before this
                        // player, which is taken as the previous player's card.
                        bool wasOvertrumped = false;

                        //DETERMINE IF PLAYER MADE AN OVERTRUMP
                        if (cardsOnTable.Count > 1)
                        {
                            // Reference comparison: the winning card must be the very object
                            // second from the end of the table list.
                            if (bestCardUpTillNow == cardsOnTable[cardsOnTable.Count - 2])
                            {//check that table has more than one card and that the current best card is on place 2 (it played one move before me)
                                wasOvertrumped = true;
                            }
                        }

                        //IF A PLAYER PERFORMED AN OVERTRUMP
                        if (wasOvertrumped)
                        {
                            // When the card that leads the trick is not a trump, the player is
                            // free to play anything.
                            if (bestCardUpTillNowData.Suit != trump)
                            {//overtrump was made by arbitrary card
                                return cardsInHand;
                            }
                            else
                            {//overtrump was made by biggest trump card on the table
                                // A trump may be played here only if it beats the winning trump;
                                // every non-trump card stays allowed.
                                foreach (IRegionObject tmpHandCard in cardsInHand)
                                {
                                    if (((KlaverjassenCard)(tmpHandCard.GetData())).Suit == trump)
                                    {
                                        if (((KlaverjassenCard)(tmpHandCard.GetData())).TrumpInternalValue > bestCardUpTillNowData.TrumpInternalValue)//player has bigger trump;
                                        {
                                            possibleCards.Add(tmpHandCard);
                                        }
                                    }
                                    else
                                    {
                                        possibleCards.Add(tmpHandCard);
                                    }
                                }
                            }
                        }
                        else
                        {//no one has overtrumped yet;

                            // Someone has already trumped, so the player must overtrump if
                            // possible, otherwise play any trump, otherwise any card.
                            if (bestCardUpTillNowData.Suit == trump)
                            {

                                foreach (IRegionObject tmpHandCard in playerTrumps)
                                {
                                    if (((KlaverjassenCard)(tmpHandCard.GetData())).TrumpInternalValue > bestCardUpTillNowData.TrumpInternalValue)
                                    {
                                        possibleCards.Add(tmpHandCard);
                                    }
                                }

                                if (possibleCards.Count == 0)
                                {//player doesn't have higher trump

                                    if(playerTrumps.Count > 0)
                                    {
                                        //player has but is not in need to over trump
                                        return playerTrumps;
                                    }
                                    else
                                    {
                                        return cardsInHand;
                                    }
                                }
                            }
                            else
                            {
                                //somebody played non-trump; no one has overtrumed yet;
                                //player can seek to over trump
                                if (playerTrumps.Count > 0)
                                {
                                    // Nobody has trumped yet, so a player who cannot follow suit
                                    // must trump.
                                    return playerTrumps;
                                }
                            }
                        }
                    }
                }
                // An empty possibleCards at this point means no restriction applied, so the whole
                // hand is legal.
                if (possibleCards.Count == 0)
                {
                    return cardsInHand;
                }
                else
                {
                    return possibleCards;
                }
            }

            return cardsInHand;
        }

        /// <summary>
        /// Returns the current winning card from table.
        /// </summary>
        /// <returns>The winning card.</returns>
        /// <param name="cardsOnTable">Cards on table.</param>
        /// <param name="trump">Trump.</param>
        public static IRegionObject GetWinningCard(List<IRegionObject> cardsOnTable, SUIT trump)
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

            List<IRegionObject> trumps = GetTrumps(cardsOnTable, trump);
            if (trumps.Count == 0)
            {
                return FindBestNonTrumpCard(cardsOnTable);
            }
            else if (trumps.Count == 1)
            {
                return trumps[0];
            }
            else
            {
                return FindBestTrumpCard(trumps);
            }
        }

        /// <summary>
        /// Gets the trump cards from a collection of cards.
        /// </summary>
        /// <returns>The trumps.</returns>
        /// <param name="cards">Cards.</param>
        /// <param name="trump">Trump.</param>
        public static List<IRegionObject> GetTrumps(List<IRegionObject> cards, SUIT trump)
        {
            List<IRegionObject> returnValue = new List<IRegionObject>();

            foreach (IRegionObject tmpCard in cards)
            {
                if (((KlaverjassenCard)(tmpCard.GetData())).Suit == trump)
                {
                    returnValue.Add(tmpCard);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Finds the card with the highest value, ranked according to the second ordering system.
        /// </summary>
        /// <returns>The best non trump card.</returns>
        /// <param name="cards">Table cards.</param>
        public static IRegionObject FindBestNonTrumpCard(List<IRegionObject> cards)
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

            // firstCard is the first card played
            // the suit in which firstCard is played is the suit the players have to perform if they can
            SUIT neededSuit = ((KlaverjassenCard)(cards[0].GetData())).Suit;
            List<IRegionObject> neededSuitCards = new List<IRegionObject>();

            foreach (IRegionObject tmpCard in cards)
            {
                if (((KlaverjassenCard)(tmpCard.GetData())).Suit == neededSuit)
                {
                    neededSuitCards.Add(tmpCard);
                }
            }
            if (neededSuitCards.Count == 1)
            {
                return neededSuitCards[0];
            }

            // Starting at 0 means a card whose InternalValue is 0 or less is never picked.
            int bestValue = 0;
            IRegionObject bestCard = null;

            foreach (IRegionObject tmpNeededSuitCard in neededSuitCards)
            {
                int value = ((KlaverjassenCard)(tmpNeededSuitCard.GetData())).InternalValue;
                if (value > bestValue)
                {
                    bestValue = value;
                    bestCard = tmpNeededSuitCard;
                }
            }

            return bestCard;
        }


        /// <summary>
        /// Finds the card with the highest value, ranked according to the trump ordering system.
        /// </summary>
        /// <returns>The best trump card.</returns>
        /// <param name="cards">Table cards.</param>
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

            // As in FindBestNonTrumpCard, cards whose TrumpInternalValue is 0 or less cannot
            // become the best card.
            int bestValue = 0;
            IRegionObject bestCard = null;

            foreach (IRegionObject tmpCard in cards)
            {
                int value = ((KlaverjassenCard)(tmpCard.GetData())).TrumpInternalValue;
                if (value > bestValue)
                {
                    bestValue = value;
                    bestCard = tmpCard;
                }
            }

            return bestCard;
        }

        /// <summary>
        /// Merges the points and meld of a hand.
        /// Note that the number limits are quite high, because we want to make sure 
        /// we can merge the values for 3 hands and still expect the same values.
        /// </summary>
        /// <returns>The points and meld.</returns>
        /// <param name="points">Points.</param>
        /// <param name="meld">Meld.</param>
        public static int MergePointsAndMeld(int points, int meld)
        {
            // 21463 * 100000 + 99999 = 2146399999, which stays below int.MaxValue (2147483647);
            // one more point would overflow.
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

            int mergedPoints = points * 100000;
            mergedPoints += meld;
            return mergedPoints;
        }

        /// <summary>
        /// Splits the points and meld for a hand.
        /// </summary>
        /// <param name="merged">Merged.</param>
        /// <param name="points">Points.</param>
        /// <param name="meld">Meld.</param>
        public static void SplitPointsAndMeld(int merged, ref int points, ref int meld)
        {
            points = merged / 100000;
            meld = merged % 100000;
        }

        /// <summary>
        /// Convert the merged points to a string format of Points + Meld.
        /// </summary>
        /// <returns></returns>
        /// <param name="mergedPoints">Merged points.</param>
        public static string MergedPointsToString(int mergedPoints)
        {
            int pointswithoutmeld = 0;
            int meld = 0;

            KlaverjassenUtil.SplitPointsAndMeld(mergedPoints, ref pointswithoutmeld, ref meld);
            return "" + pointswithoutmeld + " + " + meld;
        }

        /// <summary>
        /// Taking all 32 cards gives a fixed 152 points instead of summing card values.
        /// </summary>
        public static int CalculatePoints(List<IRegionObject> cards, SUIT trump)
        {
            if (cards.Count == 32)
            {
                return 152;
            }

            int totalPoints = 0;
            foreach (IRegionObject tmpCard in cards)
            {
                KlaverjassenCard castedCard = (KlaverjassenCard)(tmpCard.GetData());
                if (castedCard.Suit == trump)
                {
                    totalPoints += castedCard.TrumpValue;
                }
                else
                {
                    totalPoints += castedCard.Value;
                }
            }

            return totalPoints;
        }

        /// <summary>
        /// Cards are scored in consecutive groups of four, so the list must be in trick order and
        /// its length a multiple of four.
        /// </summary>
        public static int CalculateMeld(List<IRegionObject> cards, SUIT trump, bool wonLastMove = false)
        {
            int totalMeld = 0;

            bool isCheckingKingAndQueenOfTrumps = true;
            List<List<IRegionObject>> cardsByFour = KlaverjassenUtil.GetCardsByFour(cards);

            // Holding all 32 cards means every trick was won, which scores a 100 bonus on top.
            if (cards.Count == 32)
            {
                Debug.Log("Meld -- Won all tricks -- Meld +100");
                totalMeld += 100;
            }

            if (wonLastMove)
            {
                Debug.Log("Meld -- Won last round -- Meld +10");
                totalMeld += 10;
            }

            foreach (List<IRegionObject> tmpCards in cardsByFour)
            {
                // This flag is never cleared, so king and queen of trumps are checked in every
                // group of four.
                if (isCheckingKingAndQueenOfTrumps)
                {
                    if (CheckKingAndQueenOfTrumps(tmpCards, trump))
                    {
                        Debug.Log("Meld -- King and queen of trumps -- Meld +20");
                        totalMeld += 20;
                    }
                }

                // A four of a kind gets no run check (continue). Only jacks (200) and ranks 1, 10,
                // 12 and 13 (100) score; other ranks score nothing.
                if (CombinationUtil.IsFourOfAKind(tmpCards))
                {
                    int currRank = ((KlaverjassenCard)tmpCards[0].GetData()).Rank;
                    //--Four of a kind (aanzegging 200)
                    if (currRank == 11)
                    { 
                        Debug.Log("Meld -- Four jacks -- Meld +200");
                        totalMeld += 200;
                    }
                    else
                    {
                        //--Four of a kind (aanzegging 100)
                        if (currRank == 1 || currRank == 13 || currRank == 12 || currRank == 10)
                        { 
                            Debug.Log("Meld -- Four aces, kings, queens or tens -- Meld +100");
                            totalMeld += 100;
                        }
                    }

                    continue;
                }

                // The order uses normal rank sequence, not trump order, so runs are judged by face
                // order.
                int countFollowingSorted = CombinationUtil.CountFollowingCardsOfSameSuit(tmpCards, new List<int> { 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });

                //--Run of four cards of the same suit
                if (countFollowingSorted == 4)
                { 
                    Debug.Log("Meld -- Run of four cards of the same suit -- Meld +50");
                    totalMeld += 50;
                }
                else
                {//--Run of three cards of the same suit
                    if (countFollowingSorted == 3)
                    { 
                        Debug.Log("Meld -- Run of three cards of the same suit -- Meld +20");
                        totalMeld += 20;
                    }
                }
            }

            return totalMeld;
        }

        private static bool CheckKingAndQueenOfTrumps(List<IRegionObject> cards, SUIT trump)
        {
            bool hasKing = false;
            bool hasQueen = false;

            foreach (IRegionObject tmpCard in cards)
            {
                KlaverjassenCard castedCard = (KlaverjassenCard)(tmpCard.GetData());
                if (castedCard.Suit == trump)
                {
                    // InternalValue 5 and 4 are taken here as the king and the queen of trumps;
                    // this must match the card data.
                    switch (castedCard.InternalValue)
                    {
                        case 5:
                            {
                                hasKing = true;
                                break;
                            }
                        case 4:
                            {
                                hasQueen = true;
                                break;
                            }
                    }
                }
            }

            return (hasKing && hasQueen);
        }

        /// <summary>
        /// Checks whether this card completes the pair: the queen when a king is already held, or
        /// the king when a queen is held. hasKing is checked first.
        /// </summary>
        public static bool IsKingAndQueenOfTrumps(IRegionObject card, SUIT trump, bool hasKing = false, bool hasQueen = false)
        {

            if (hasKing)
            {
                KlaverjassenCard castedCard = (KlaverjassenCard)card.GetData();

                if (castedCard.Rank == 12 && castedCard.Suit == trump)
                {
                    return true;
                }
            }
            else
            {
                if (hasQueen)
                {
                    KlaverjassenCard castedCard = (KlaverjassenCard)card.GetData();

                    if (castedCard.Rank == 13 && castedCard.Suit == trump)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Groups cards four at a time; a count that is not a multiple of four throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<List<IRegionObject>> GetCardsByFour(List<IRegionObject> cards)
        {
            List<List<IRegionObject>> cardsByFour = new List<List<IRegionObject>>();

            int nextCardsFourIndex = 0;
            while (nextCardsFourIndex < cards.Count)
            {
                List<IRegionObject> listOfFour = new List<IRegionObject>();

                for (int i = 0; i < 4; i++)
                {
                    listOfFour.Add(cards[nextCardsFourIndex]);
                    nextCardsFourIndex++;
                }

                cardsByFour.Add(listOfFour);
            }

            return cardsByFour;
        }

        /// <summary>
        /// Sorts the cards by suit and rank indexes.
        /// </summary>
        /// <param name="cards">Cards.</param>
        /// <param name="rankSortIndex">Rank sort index.</param>
        /// <param name="suitSortIndex">Suit sort index.</param>
        public static void SortBySuitAndRank(ref List<IRegionObject> cards, List<int> rankSortIndex, List<SUIT> suitSortIndex)
        {
            // Sorts in place by position in suitSortIndex, then by position in rankSortIndex.
            // Values not in the lists get index -1 and sort first.
            cards.Sort(delegate (IRegionObject x, IRegionObject y)
                    {
                        SUIT xSuit = ((KlaverjassenCard)(x.GetData())).Suit;
                        SUIT ySuit = ((KlaverjassenCard)(y.GetData())).Suit;

                        if (suitSortIndex.IndexOf(xSuit) > suitSortIndex.IndexOf(ySuit))
                        {
                            return 1;
                        }
                        else if (suitSortIndex.IndexOf(xSuit) < suitSortIndex.IndexOf(ySuit))
                        {
                            return -1;
                        }
                        else
                        {
                            int xValue = ((KlaverjassenCard)(x.GetData())).Rank;
                            int yValue = ((KlaverjassenCard)(y.GetData())).Rank;

                            if (rankSortIndex.IndexOf(xValue) > rankSortIndex.IndexOf(yValue))
                            {
                                return 1;
                            }
                            else if (rankSortIndex.IndexOf(xValue) < rankSortIndex.IndexOf(yValue))
                            {
                                return -1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    });
        }
    }
}
