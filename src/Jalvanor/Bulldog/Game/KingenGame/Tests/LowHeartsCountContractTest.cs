/*
 * Checks LowHeartsCountContract against a fixed six-card hand, reusing the helpers of
 * LowTrickCountContractTest to seat cards on the table and to move cards into a player's discard
 * pile. It asserts, in this order, which cards are legal, which table card wins, which card the
 * contract picks as its best move, and what score the discard pile yields. All cases share the
 * deck prepared first and the same card objects, so cards moved for scoring stay in the pile for
 * the later assertion.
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
    public class LowHeartsCountContractTest : LowTrickCountContractTest
    {
        public LowHeartsCountContractTest(ClassicCardGameManager testGameManager): base(testGameManager, "Test Low Heart Count Contract")
        {

        }

        protected override void Test()
        {
            List<IRegionObject> cards = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(cards);

            var contract = new LowHeartsCountContract(_testGameManager, 1);
            var cardsOnTable = new List<IRegionObject>();
            var testCardsInHand = new List<IRegionObject>();
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 7));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 8));
            testCardsInHand.Add(GetCard(SUIT.HEARTS, 11));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 13));
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 1));
            testCardsInHand.Add(GetCard(SUIT.HEARTS, 7));

            var validCardList = new List<IRegionObject>(testCardsInHand);
            // Index 5 is removed before index 2 so that the second removal still hits the jack of
            // hearts; the reverse order would shift the seven of hearts and drop the wrong card.
            // The expected lead set is the hand without its two hearts.
            validCardList.RemoveAt(5);
            validCardList.RemoveAt(2);

            Display("Get Possible Moves");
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
            // With clubs led and no clubs in hand, the expected set is only the jack of hearts:
            // neither the whole hand nor the seven of hearts.
            Assert("Can't follow suit", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), validCardList.ToArray());

            Display("Get Winning Card");

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 1));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
            // Rank 1 counts high here: the ace of spades beats the jack and the nine of the led
            // suit.
            Assert("Follow suits", contract.GetWinningCard(cardsOnTable), cardsOnTable[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 13));
            // The off-suit ace of clubs does not count, and the king of spades wins as the highest
            // card of the led suit.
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
            // Spades were led with a jack, and the expected pick is the eight of spades (index 1),
            // which goes under it.
            Assert("Hearts: Can do a lower move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 6));
            // Both hearts in hand beat a lone six of hearts, and while more players are still to
            // play, the expected pick is the lower seven (index 5).
            Assert("Can't do a lower move, not last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[5]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 6));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            // Pads the table with kings of diamonds until only one player is left to play, which
            // makes the test hand last. With four players the table holds the six of hearts, the
            // ace of clubs and one king; with two or three players no card is added.
            while (cardsOnTable.Count < GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            }
            // When the hand plays last and cannot go under the six, the expected pick becomes the
            // jack of hearts (index 2) instead of the seven.
            Assert("Can't do a lower move, last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[2]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.HEARTS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            Assert("Hearts: Can't follow suit, do a high heart move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[2]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            // With the ace of spades leading, both spades in hand lose, and the expected pick is
            // the higher king (index 3).
            Assert("No hearts", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[3]);

            cardsOnTable.Clear();
            Display("Get points");
            for(int j = 3; j < 8; j++)
            {
                MoveCardToRegion(GetCard(SUIT.CLUBS, j), _testGameManager.Me, "discard-pile");                
            }
            Assert("Get points (no hearts won)", contract.GetPoints(_testGameManager.Me), 0);

            for (int j = 1; j < 6; j++)
            {
                MoveCardToRegion(GetCard(SUIT.HEARTS, j), _testGameManager.Me, "discard-pile");
            }
            // The pile now holds the five clubs plus the ace through five of hearts; only the
            // hearts score, one point each, giving -5.
            Assert("Get points (5 hearts won)", contract.GetPoints(_testGameManager.Me), -5);
        }
    }
}
