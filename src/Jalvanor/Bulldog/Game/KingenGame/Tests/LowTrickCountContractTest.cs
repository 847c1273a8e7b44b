/*
 * Tests LowTrickCountContract and supplies helpers that its subclasses reuse: seating table cards
 * in turn order, finding the next player in the room, and moving a card into a player's named
 * region. The public constructor fixes the test name, while the protected one lets subclasses pass
 * their own name and override Test. Test asserts legal cards, trick winners, best moves and scores
 * on one five-card hand, with turn order taken from the singleton room's player list.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;
using JalvaNor.Bulldog.Game.Klaverjassen.Tests;

namespace JalvaNor.Bulldog.Game.KingenGame.Tests
{
    public class LowTrickCountContractTest : TestBase
    {
        public LowTrickCountContractTest(ClassicCardGameManager testGameManager): base(testGameManager, "Test Low Trick Count Contract")
        {
        
        }

        protected LowTrickCountContractTest(ClassicCardGameManager testGameManager, string testName): base(testGameManager, testName)
        {
        
        }

        protected override void Test()
        {
            List<IRegionObject> cards = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(cards);

            var contract = new LowTrickCountContract(_testGameManager, 1);
            var cardsOnTable = new List<IRegionObject>();
            var testCardsInHand = new List<IRegionObject>();
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 7));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 8));
            testCardsInHand.Add(GetCard(SUIT.HEARTS, 11));
            testCardsInHand.Add(GetCard(SUIT.SPADES, 13));
            testCardsInHand.Add(GetCard(SUIT.DIAMONDS, 1));
            
            Display("Get Possible Moves");
            // When leading from an empty table, every card in hand is expected to be legal.
            Assert("Empty table", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), testCardsInHand.ToArray());

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
            // Seats the table cards starting with the player after Me, so ownership follows turn
            // order before legality is checked.
            PrepareCardsOnTable(cardsOnTable, GetNextPlayer(_testGameManager.Me));

            var validCardList = new List<IRegionObject>();
            validCardList.Add(testCardsInHand[1]);
            validCardList.Add(testCardsInHand[3]);
            Assert("Follows suit", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), validCardList.ToArray());

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            PrepareCardsOnTable(cardsOnTable, GetNextPlayer(_testGameManager.Me));
            // With clubs led and none held, the whole hand is expected, unlike in the hearts and
            // rank contracts.
            Assert("Can't follow suit", contract.GetValidCards(testCardsInHand, cardsOnTable).ToArray(), testCardsInHand.ToArray());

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
            // On an empty table the expected lead is the seven of diamonds (index 0), not the ace.
            Assert("Get best starting move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[0]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            Assert("Can do a lower move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 7));
            // Both spades in hand beat the seven, and while other players still have to play, the
            // expected pick is the lower eight (index 1).
            Assert("Can't do a lower move, not last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[1]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.SPADES, 7));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            // Pads the table with kings of diamonds until the test hand plays last; with two or
            // three players no card is added.
            while (cardsOnTable.Count < GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 13));
            }
           // When the hand plays last and cannot go under, the expected pick becomes the king of
           // spades (index 3).
           Assert("Can't do a lower move, last move", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[3]);

            cardsOnTable.Clear();
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
            cardsOnTable.Add(GetCard(SUIT.CLUBS, 1));
            // With clubs led and none held, the expected discard is the ace of diamonds (index 4).
            Assert("Can't follow suit", contract.GetBestMove(testCardsInHand, cardsOnTable), testCardsInHand[4]);

            cardsOnTable.Clear();
            Display("Get points");
            Assert("Get points (no cards won)", contract.GetPoints(_testGameManager.Me), 0);
            for (int j = 3; j < 11; j++)
            {
                MoveCardToRegion(GetCard(SUIT.CLUBS, j), _testGameManager.Me, "discard-pile");
            }
            // Eight clubs, ranks 3 to 10, placed in Me's discard pile score -2.
            Assert("Get points (8 cards won)", contract.GetPoints(_testGameManager.Me), -2);
        }

        /// <summary>
        /// Assigns owners in table order: with players A, B, C, D and C as the start, three cards
        /// go to C, D and A. Reassigning the parameter does not change the caller's variable.
        /// </summary>
        protected override void PrepareCardsOnTable(List<IRegionObject> testCardsOnTable, CobraPlayer startPlayer)
        {
            foreach(var card in testCardsOnTable)
            {
                card.SetOwner(startPlayer);
                startPlayer = GetNextPlayer(startPlayer);
            }            
        }

        protected CobraPlayer GetNextPlayer(CobraPlayer currentPlayer)
        {
            int index = GameManager.Singleton.CurrentRoom.Players.IndexOf(currentPlayer);
            // The modulo keeps the index within 0 to Count-1 and wraps from the last player to the
            // first. If IndexOf returns -1 for a player not in the room, the result is the first
            // player.
            index = (index + 1) % GameManager.Singleton.CurrentRoom.Players.Count;
            return GameManager.Singleton.CurrentRoom.Players[index];
        }

        /// <summary>
        /// Virtual so that subclasses can change how a card is moved; the scoring assertions rely
        /// on cards placed in the region named here, such as discard-pile.
        /// </summary>
        protected virtual void MoveCardToRegion(IRegionObject testCardInHand, CobraPlayer player, string name)
        {
            testCardInHand.SetCurrentRegion(_testGameManager.GetRegion(player, name));
        }
    }
}
