/*
 * Runs the no-king-of-hearts contract through scripted hands and tables and checks four of its
 * answers: which cards may be played, which table card wins, which card is the best move, and the
 * points for Me's discard pile. One hand list is edited between checks, so each expected index
 * depends on the edits above it. Cards come from GetCard after PrepareCards has been given the
 * deck, and every check goes through the base class's Assert.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.KingenGame.Tests
{
    public class NoKingOfHeartsContractTest : LowTrickCountContractTest
    {
        public NoKingOfHeartsContractTest(ClassicCardGameManager testGameManager)  : base(testGameManager, "Test No King Of Hearts Contract") {}
        
        protected override void Test()
        {
            List<IRegionObject> deck = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(deck);
            
            // The contract is built once and reused for every check below.
            NoKingOfHeartsContract testContract = new NoKingOfHeartsContract(_testGameManager, 1);
       
            List<IRegionObject> table = new List<IRegionObject>();
            List<IRegionObject> handCards = new List<IRegionObject>();
            handCards.Add(GetCard(SUIT.DIAMONDS, 7));
            handCards.Add(GetCard(SUIT.HEARTS, 13));
            handCards.Add(GetCard(SUIT.SPADES, 8));
            handCards.Add(GetCard(SUIT.HEARTS, 11));
            handCards.Add(GetCard(SUIT.SPADES, 12));
            handCards.Add(GetCard(SUIT.DIAMONDS, 1));
            handCards.Add(GetCard(SUIT.HEARTS, 7));
            
            // Removing indices 6, 3 and 1 from highest to lowest keeps the lower indices in place,
            // and strips H7, H11 and H13. On an empty table the expected valid cards are therefore
            // D7, S8, S12 and D1, with no hearts.
            List<IRegionObject> possibleMoves = new List<IRegionObject>(handCards);
            possibleMoves.RemoveAt(6);
            possibleMoves.RemoveAt(3);
            possibleMoves.RemoveAt(1);
            
            Display("Get Possible Moves");
            Assert("Empty table", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            table.Clear();   
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.DIAMONDS, 11));
            table.Add(GetCard(SUIT.SPADES, 9));
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            possibleMoves.Clear();
            // The lead card is a spade (S11), so only the hand's spades are valid: index 2 is S8
            // and index 4 is S12.
            possibleMoves.Add(handCards[2]);
            possibleMoves.Add(handCards[4]);
            Assert("Follows suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.SPADES, 11));
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            possibleMoves.Clear();
            // Clubs lead and the hand holds no clubs, so the only expected valid card is the king
            // of hearts at index 1.
            possibleMoves.Add(handCards[1]);
            Assert("King of hearts: Can't follow suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // Once the king is removed the hand is D7, S8, H11, S12, D1, H7, and the expected
            // valid cards are the two hearts at indices 2 and 5.
            handCards.RemoveAt(1);
            possibleMoves.Clear();
            possibleMoves.Add(handCards[2]);
            possibleMoves.Add(handCards[5]);
            Assert("Hearts: Can't follow suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // Removing index 5 before index 2 drops both hearts and leaves D7, S8, S12, D1, so
            // every remaining card is valid.
            handCards.RemoveAt(5);
            handCards.RemoveAt(2);
            possibleMoves.Clear();
            possibleMoves.AddRange(handCards);
            Assert("Can't follow suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // Get winning card
            Display("Get Winning Card");
            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.SPADES, 9));
            // The ace ranks above the jack and nine of the lead suit, so table[1] wins.
            Assert("Follow suits", testContract.GetWinningCard(table), table[1]);
            
            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.SPADES, 13));
            // The club ace is off-suit and does not count, so the spade king at table[2] beats the
            // leading spade jack.
            Assert("Not all same suits", testContract.GetWinningCard(table), table[2]);

            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // No later card matches the lead suit, so the lead card at table[0] wins.
            Assert("Random suits", testContract.GetWinningCard(table), table[0]);

            Display("Get Best Move");
            // Only King Of Hearts: move with as low value as possible
            handCards.AddRange(handCards);
            handCards.AddRange(handCards);
            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.HEARTS, 13));
            table.Add(GetCard(SUIT.DIAMONDS, 12));
            // The ace of spades leads and is winning, and the expected move is S12. That is the
            // highest spade held that still stays below the ace.
            Assert("King Of Hearts: Can do a lower move", testContract.GetBestMove(handCards, table), handCards[2]);
            
            // Indices 1, 3 and 6 become aces of hearts. Following a hearts lead then means playing
            // a card that beats the king.
            handCards[1] = GetCard(SUIT.HEARTS, 1);
            handCards[3] = GetCard(SUIT.HEARTS, 1);
            handCards[6] = GetCard(SUIT.HEARTS, 1);

            table.Clear();
            table.Add(GetCard(SUIT.HEARTS, 13));
            Assert("King Of Hearts: Can't do a lower move, not last move", testContract.GetBestMove(handCards, table), handCards[1]);

            table.Clear();
            table.Add(GetCard(SUIT.HEARTS, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            // Filling with D13 until the table holds one card fewer than the player count leaves
            // Me as the last to play in this trick.
            while (table.Count < GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                table.Add(GetCard(SUIT.DIAMONDS, 13));
            }
            Assert("King Of Hearts: Can't do a lower move, last move", testContract.GetBestMove(handCards, table), handCards[1]);
            
            handCards[1] = GetCard(SUIT.HEARTS, 13);
            handCards[3] = GetCard(SUIT.HEARTS, 11);
            handCards[6] = GetCard(SUIT.HEARTS, 7);

            table.Clear();
            Display("Get points");
            // Clubs 3 through 7 go to Me's discard pile, with no hearts among them, and the
            // expected points are 0.
            for (int i = 3; i < 8; i++)
            {
                MoveCardToRegion(GetCard(SUIT.CLUBS, i), _testGameManager.Me, "discard-pile");
            }
            Assert("Get points (king of hearts not won)", testContract.GetPoints(_testGameManager.Me), 0);

            // Hearts 10 through 13 add the king of hearts to the discard pile, and the expected
            // points become -1.
            for (int i = 10; i < 14; i++)
            {
                MoveCardToRegion(GetCard(SUIT.HEARTS, i), _testGameManager.Me, "discard-pile");
            }
            Assert("Get points (king of hearts won)", testContract.GetPoints(_testGameManager.Me), -1);
        }   
    }
}
