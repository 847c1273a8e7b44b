/*
 * Runs the no-specific-trick contract through fixed hands and tables and checks its valid cards,
 * winning card, best move and points. The contract is built with a dictionary mapping 2 to -1.
 * Completed tricks owned by Me are then passed to UpdatePlayedCards, and the expected best moves
 * change after that. The hand list stays D7, S8, H11, S12, D1 for every best-move check.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Bulldog.Game.KingenGame.Contracts;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using System;

namespace JalvaNor.Bulldog.Game.KingenGame.Tests
{
    public class NoSpecificTrickContractTest : LowTrickCountContractTest
    {
        public NoSpecificTrickContractTest(ClassicCardGameManager testGameManager) : base(testGameManager, "Test No Specific Trick Contract") {}
        
        protected override void Test()
        {
            List<IRegionObject> deck = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            PrepareCards(deck);

            // The single entry maps key 2 to value -1. The only points check that expects a
            // non-zero result, -1, comes after a trick owned by Me has been recorded.
            Dictionary<int, int> no_trick = new Dictionary<int, int>();
            no_trick.Add(2, -1);
            NoSpecificTrickContract testContract = new NoSpecificTrickContract(_testGameManager, no_trick);
            
            List<IRegionObject> table = new List<IRegionObject>();
            List<IRegionObject> handCards = new List<IRegionObject>();
            handCards.Add(GetCard(SUIT.DIAMONDS, 7));
            handCards.Add(GetCard(SUIT.SPADES, 8));
            handCards.Add(GetCard(SUIT.HEARTS, 11));
            handCards.Add(GetCard(SUIT.SPADES, 12));
            handCards.Add(GetCard(SUIT.DIAMONDS, 1));
            List<IRegionObject> possibleMoves = new List<IRegionObject>(handCards);
             
            Display("Get Possible Moves");
            // Unlike the king-of-hearts contract, an empty table allows every card, including the
            // heart.
            Assert("Empty table", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());
            
            table.Clear();   
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.DIAMONDS, 11));
            table.Add(GetCard(SUIT.SPADES, 9));
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            possibleMoves.Clear();
            possibleMoves.Add(handCards[1]);
            possibleMoves.Add(handCards[3]);
            Assert("Follows suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());

            table.Clear();   
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.SPADES, 11));
            PrepareCardsOnTable(table, GetNextPlayer(_testGameManager.Me));
            possibleMoves.Clear();
            possibleMoves.AddRange(handCards);
            // Clubs lead and the hand has no clubs, so all five cards are expected to be valid.
            Assert("Can't follow suit", testContract.GetValidCards(handCards, table).ToArray(), possibleMoves.ToArray());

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
            table.Add(GetCard(SUIT.CLUBS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            Assert("Random suits", testContract.GetWinningCard(table), table[0]);

            Display("Get Best Move");
            table.Clear();
            // On an empty table, before any trick is recorded, the expected lead is the ace of
            // diamonds at index 4.
            Assert("Get best starting move", testContract.GetBestMove(handCards, table), handCards[4]);

            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 12));            
            // The spade jack leads, and the expected move is S12 at index 3, which beats it.
            Assert("Get best following move", testContract.GetBestMove(handCards, table), handCards[3]);

            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 12));      
            // The hand cannot follow clubs, and the expected discard is the ace of diamonds at
            // index 4.
            Assert("Get best move (can't follow)", testContract.GetBestMove(handCards, table), handCards[4]);

            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            // Filling until the count equals the player count makes a complete trick. Every card
            // is then owned by Me and handed to UpdatePlayedCards.
            while (table.Count < GameManager.Singleton.CurrentRoom.Players.Count)
            {
                table.Add(GetCard(SUIT.DIAMONDS, 1));
            }
            foreach (IRegionObject card in table)
            {
                card.SetOwner(_testGameManager.Me);
            }    
            testContract.UpdatePlayedCards(table);
            table.Clear();
            // After that first recorded trick, the expected lead changes from the ace of diamonds
            // to D7 at index 0.
            Assert("Not take trick: starting move", testContract.GetBestMove(handCards, table), handCards[0]);

            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 12));            
            // Against a leading spade jack, the expected move is now S8, which loses the trick,
            // rather than S12.
            Assert("Not take trick: Can do a lower move", testContract.GetBestMove(handCards, table), handCards[1]);

            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 7));
            // Both spades beat the seven. With other players still to come, the expected move is
            // the lower one, S8.
            Assert("Not take trick: Can't do a lower move, not last move", testContract.GetBestMove(handCards, table), handCards[1]);

            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 7));
            table.Add(GetCard(SUIT.CLUBS, 1));
            // Stopping one card short of the player count makes Me the last player. Here the
            // expected move is S12, the higher of two spades that will both win.
            while (table.Count < GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                table.Add(GetCard(SUIT.DIAMONDS, 13));
            }
            Assert("Not take trick: Can't do a lower move, last move", testContract.GetBestMove(handCards, table), handCards[3]);

            table.Clear();
            table.Add(GetCard(SUIT.SPADES, 1));
            table.Add(GetCard(SUIT.HEARTS, 1));
            table.Add(GetCard(SUIT.DIAMONDS, 13));
            // The ace of spades leads, so neither spade held can win, and the expected card is S12
            // at index 3.
            Assert("Not take trick: Can't follow suit, do a high move", testContract.GetBestMove(handCards, table), handCards[3]);

            testContract.IsRoundFinished(new List<IRegionObject>());

            // Get points
            table.Clear();            

            Display("Get points");      
            // An empty table goes to UpdatePlayedCards before the points checks.
            testContract.UpdatePlayedCards(table);
            // Clubs 3 through 7 go to Me's discard pile, and the expected points are 0.
            for (int i = 3; i < 8; i++)
            {
              MoveCardToRegion(GetCard(SUIT.CLUBS, i), _testGameManager.Me, "discard-pile");  
            } 
            Assert("Get points (not specific trick won)", testContract.GetPoints(_testGameManager.Me), 0);

            table.Clear();
            table.Add(GetCard(SUIT.CLUBS, 11));
            table.Add(GetCard(SUIT.HEARTS, 1));
            // This builds another complete trick owned by Me, as above. Once it is recorded, the
            // expected points become -1.
            while (table.Count < GameManager.Singleton.CurrentRoom.Players.Count)
            {
                table.Add(GetCard(SUIT.DIAMONDS, 1));
            }
            foreach (IRegionObject card in table)
            {
                card.SetOwner(_testGameManager.Me);
            }
            testContract.UpdatePlayedCards(table);
            table.Clear();
            
            Assert("Get points (specific trick won)", testContract.GetPoints(_testGameManager.Me), -1);      
        }
    }
}
