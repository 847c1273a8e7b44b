/*
 * Checks LowSpecificRankCountContract built with ranks 11 and 13, reusing the seating and pile
 * helpers of LowTrickCountContractTest. Legal cards, trick winners, best moves and scores are
 * asserted in order against one five-card hand. The hand is edited in place for some cases and
 * restored afterwards, so later cases depend on that order. For scoring, only cards whose rank is
 * in the list count.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;

namespace JalvaNor.Bulldog.Game.KingenGame.Tests
{
    public class LowSpecificRankCountContractTest : LowTrickCountContractTest
    {
        public LowSpecificRankCountContractTest(ClassicCardGameManager testGameManager): base(testGameManager, "Test Low Specific Rank Count Contract")
        {

        }

        protected override void Test()
        {
            List<IRegionObject> cards = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(cards);

            var specificRanks = new List<int>();
            specificRanks.Add(11);
            specificRanks.Add(13);
            // Ranks 11 and 13 are the ones this contract tracks, and the assertions below show
            // them shaping the off-suit choices, the best move and the score.
            var contract = new LowSpecificRankCountContract(_testGameManager, specificRanks, 1);
            var cardsOnTable = new List<IRegionObject>();
            var testCardsInHand = new List<IRegionObject>();
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 7));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 8));
            testCardsInHand.Add(GetCard(SUIT.HEARTS, 11));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 13));
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 1));

            var validCardList = new List<IRegionObject>(testCardsInHand);

            Display("Get Possible Moves");
            // Unlike the hearts contract, leading allows the whole hand, including the jack and
            // the king.
            Assert("Empty table", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), validCardList.ToArray());

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
            PrepareCardsOnTable(cardsOnTable, GetNextPlayer(_testGameManager.Me));

            validCardList.Clear();
            validCardList.Add(testCardsInHand[1]);
            validCardList.Add(testCardsInHand[3]);
            Assert("Follows suit", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), validCardList.ToArray());

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            PrepareCardsOnTable(cardsOnTable, GetNextPlayer(_testGameManager.Me));

            validCardList.Clear();
            validCardList.Add(testCardsInHand[2]);
            validCardList.Add(testCardsInHand[3]);
            // With clubs led and none held, only the cards of listed ranks are expected: the jack
            // of hearts and the king of spades.
            Assert("Can't follow suit", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), validCardList.ToArray());

            Display("Get Winning Card");

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 1));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
            Assert("Follow suits", contract.GetWinningCard(cardsOnTable), cardsOnTable[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 13));
            Assert("Not all same suits", contract.GetWinningCard(cardsOnTable), cardsOnTable[2]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            Assert("Random suits", contract.GetWinningCard(cardsOnTable), cardsOnTable[0]);

            Display("Get Best Move");
            cardsOnTable.Clear();
            Assert("Get best starting move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[4]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            Assert("King and Jack: Can do a lower move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[1]);

            // The eight of spades is swapped for a queen, so no spade in hand can go under a led
            // jack; this edit stays in effect until it is reset further down.
            testCardsInHand[1] = GetCard(SUIT.SPADES, 12);
            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            // When the hand does not play last, the expected pick is the queen (index 1), the
            // lower of the two spades, rather than the tracked king.
            Assert("Jack: Can't do a lower move, not last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            // Pads the table with kings of diamonds until the test hand plays last; with two or
            // three players no card is added.
            while (cardsOnTable.Count < GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            }
            // When the hand plays last, the expected pick switches to the king of spades (index
            // 3).
            Assert("Jack: Can't do a lower move, last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[3]);

            // Restores the eight of spades for the remaining cases.
            testCardsInHand[1] = GetCard(SUIT.SPADES, 8);
            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 1));
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 12));
            // With hearts led, the jack of hearts (index 2) is the only heart held and so the only
            // way to follow suit.
            Assert("No kings or jacks: can follow suit", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[2]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 12));
            // With clubs led and none held, the expected discard is the king of spades (index 3)
            // rather than the jack of hearts.
            Assert("No kings or jacks: can't follow suit", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[3]);

            cardsOnTable.Clear();
            Display("Get points");
            for (int j = 3; j < 8; j++)
            {
                MoveCardToRegion(GetCard(SUIT.CLUBS, j), _testGameManager.Me, "discard-pile");                
            }
            Assert("Get points (no kings or jacks won)", contract.GetPoints(_testGameManager.Me), 0);

            for (int j = 10; j < 14; j++)
            {
                MoveCardToRegion(GetCard(SUIT.HEARTS, j), _testGameManager.Me, "discard-pile");
            }
            // Hearts 10 to 13 join the five clubs already in the pile; only the jack and the king
            // match the listed ranks, so the score is -2.
            Assert("Get points (2 kings or jacks won)", contract.GetPoints(_testGameManager.Me), -2);
        }
    }
}
