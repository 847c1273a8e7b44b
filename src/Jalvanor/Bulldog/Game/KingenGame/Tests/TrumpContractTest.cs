/*
 * Runs a trump contract with hearts as trump through fixed hands and tables and checks its valid
 * cards, winning card, best move and points. One hand list is edited between checks, so each
 * expected index depends on the removals and inserts above it. Cards come from GetCard after
 * PrepareCards has been given the deck, and results go through the base class's Assert.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.KingenGame.Tests
{
    public class TrumpContractTest : LowTrickCountContractTest
    {
        public TrumpContractTest(ClassicCardGameManager testGameManager)  : base(testGameManager, "Test Trump Contract") {}
        
        protected override void Test()
        {
            List<IRegionObject> deck = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(deck);
            
            // Hearts is passed as the trump suit. The card checks below treat hearts as beating
            // the lead suit.
            TrumpContract testContract = new TrumpContract(_testGameManager, SUIT.HEARTS, 1);
       
            List<IRegionObject> table = new List<IRegionObject>();
            List<IRegionObject> handCards = new List<IRegionObject>();
            handCards.Add(GetCard(SUIT.DIAMONDS, 7));
            handCards.Add(GetCard(SUIT.SPADES, 8));
            handCards.Add(GetCard(SUIT.HEARTS, 11));
            handCards.Add(GetCard(SUIT.SPADES, 13));
            handCards.Add(GetCard(SUIT.DIAMONDS, 1));
            
            Display("Get Possible Moves");
            Assert("Empty table", testContract.GetValidCards(handCards, table).ToArray(), handCards.ToArray());
            
            // No trump: follow suit
            table.Clear();   
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.DIAMONDS, 11));
            table.Add(GetCard(SUIT.SPADES, 9));
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            
            List<IRegionObject> possibleMoves = new List<IRegionObject>();
            possibleMoves.Add(handCards[1]);
            possibleMoves.Add(handCards[3]);
            // The spade jack leads, so only the spades are valid: S8 at index 1 and S13 at index
            // 3.
            Assert("Follows suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // No trump: can't follow suit, has trump
            table.Clear();   
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.SPADES, 11));
            possibleMoves.Clear();
            // Clubs lead and the hand has no clubs, so the only expected valid card is the trump
            // H11 at index 2.
            possibleMoves.Add(handCards[2]);
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            Assert("Can't follow suit, has trump", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // No trump: can't follow suit, has no trump
            handCards.RemoveAt(2);
            table.Clear();   
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.SPADES, 11));
            possibleMoves.Clear();
            possibleMoves.AddRange(handCards);
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            Assert("Can't follow suit, has no trump", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            // Get winning card
            Display("Get Winning Card");
            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.SPADES, 9));
            Assert("Follow suits", testContract.GetWinningCard(table), table[1]);
            
            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.SPADES, 13));
            Assert("Not all same suits", testContract.GetWinningCard(table), table[2]);

            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // The ace of hearts is trump, so it beats both the leading spade jack and the diamond
            // king.
            Assert("Trump suit", testContract.GetWinningCard(table), table[1]);

            table.Clear(); 
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // Clubs and diamonds are neither trump nor the lead suit, so the leading spade jack
            // wins.
            Assert("Random suits", testContract.GetWinningCard(table), table[0]);

            // Get best move
            Display("Get Best Move");
            table.Clear();
            // Putting H11 back at index 2 restores the hand D7, S8, H11, S13, D1.
            handCards.Insert(2, GetCard(SUIT.HEARTS, 11));
            // On an empty table, the expected lead is the ace of diamonds at index 4.
            Assert("Get best starting move", testContract.GetBestMove(handCards, table), handCards[4]);
            
            // Can do a higher move
            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // S13 at index 3 beats the leading spade jack, so it is the expected move.
            Assert("Can do a higher move", testContract.GetBestMove(handCards, table), handCards[3]);
           
            // Can't do a higher move
            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // Nothing held beats the ace of spades, so the expected move is the low spade, S8, at
            // index 1.
            Assert("Can't do a higher move, do a low move", testContract.GetBestMove(handCards, table), handCards[1]);

            // Overtrump
            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // The hand cannot follow clubs, and the expected move is the trump H11 at index 2.
            Assert("Overtrump, if necessary", testContract.GetBestMove(handCards, table), handCards[2]);

            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // Without H11 the hand is D7, S8, S13, D1, with no clubs and no trump. The expected
            // discard is D7 at index 0, not the ace of diamonds.
            handCards.RemoveAt(2);
            Assert("Can't follow suit or overtrump", testContract.GetBestMove(handCards, table), handCards[0]);

            table.Clear();          
            Display("Get points");
            // No cards have been moved to Me's discard pile in this test yet, and the expected
            // points are 0.
            Assert("Get points (no cards won)", testContract.GetPoints(_testGameManager.Me), 0);
            
            // Clubs 3 through 10 put eight cards in Me's discard pile, and the expected points are
            // 2.
            for (int i = 3; i < 11; i++)
            {
                MoveCardToRegion(GetCard(SUIT.CLUBS, i), _testGameManager.Me, "discard-pile");
            }
            Assert("Get points (8 cards won)", testContract.GetPoints(_testGameManager.Me), 2);      
        }      
    }
}
