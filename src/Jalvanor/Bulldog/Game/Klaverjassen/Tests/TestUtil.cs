/*
 * Checks KlaverjassenUtil's legal-move and meld scoring against fixed scenarios, driven by
 * TestBase.RunTests so the deck is reset before and after. Test indexes the deck's cards by suit
 * and rank and keeps one fixed five-card hand. For each move case it rebuilds the three cards
 * already on the table, reassigns their owners starting with the player after Me, and compares the
 * allowed moves with an expected subset of the hand. The meld cases pass card lists and a trump
 * suit, and compare the returned score by value.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Tests
{
    public class TestUtil : TestBase
    {
		public TestUtil( KlaverjassenGameManager testGameManager )
			:base( testGameManager, "Test Util" )
		{}

		protected override void Test()
		{
			// Cards are read from the deck region, which PrepareTests has just filled, so every
			// card can be found by GetCard.
			List<IRegionObject>	cards		= _testGameManager.GetRegion( REGION_ID_DECK ).GetRegionObjectList();

			PrepareCards( cards );

			// Slot order matters, since PrepareCardsOnTable gives the first card to the player
			// after Me and each later card to the following player.
			List<IRegionObject>	cardsInTuple	= new List<IRegionObject>();
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.DIAMONDS, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 9 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );

			// Hand indexes used below: 0 diamonds 7, 1 spades 8, 2 hearts 11, 3 spades 13, 4
			// diamonds 1.
			List<IRegionObject>	cardsInHand	= new List<IRegionObject>();
			cardsInHand.Add( GetCard( SUIT.DIAMONDS, 7 ) );
			cardsInHand.Add( GetCard( SUIT.SPADES, 8 ) );
			cardsInHand.Add( GetCard( SUIT.HEARTS, 11 ) );
			cardsInHand.Add( GetCard( SUIT.SPADES, 13 ) );
			cardsInHand.Add( GetCard( SUIT.DIAMONDS, 1 ) );


			// Spades lead the table and hearts are trump, so the expected moves are the two spades
			// in the hand, indexes 1 and 3.
			List<IRegionObject>	testCorrect	= new List<IRegionObject>();
			testCorrect.Add( cardsInHand[1] );
			testCorrect.Add( cardsInHand[3] );

			Display("Get Possible Moves");
			// Passing true, false makes the order-sensitive comparison apply, so the expected
			// cards must appear in hand order.
			Assert( "Follows normal suit", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.HEARTS ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.DIAMONDS, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 8 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			testCorrect.Add( cardsInHand[0] );
			testCorrect.Add( cardsInHand[4] );
			// Diamonds lead and spades are trump. The expected moves are the two diamonds, 0 and
			// 4, not the spades.
			Assert( "Follows normal suit even when a trump is thrown", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.SPADES ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 8 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			testCorrect.Add( cardsInHand[2] );
			// Hearts lead and hearts are trump. Only hearts 11, index 2, is expected.
			Assert( "Follows trump", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.HEARTS ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.DIAMONDS, 8 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 9 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			testCorrect.Add( cardsInHand[4] );
			// Diamonds lead as trump with diamonds 8 on the table. Of the two diamonds in hand,
			// only rank 1 (index 4) is expected, and rank 7 is left out.
			Assert( "Overtrumps if trump is first card", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.DIAMONDS ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.CLUBS, 8 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 7 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 12 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			testCorrect.Add( cardsInHand[3] );
			// Clubs lead, and the hand has no clubs, while spades trump with spades 12 on the
			// table. Only spades 13 (index 3) is expected, not spades 8.
			Assert( "Overtrumps if trump is not first card and can't follow suit", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.SPADES ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.DIAMONDS, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 9 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			testCorrect.Add( cardsInHand[0] );
			testCorrect.Add( cardsInHand[4] );
			// Diamonds 11 leads as trump. Both diamonds in the hand are expected, 0 and 4.
			Assert( "Undertrumps if nessesary", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.DIAMONDS ).ToArray(), testCorrect.ToArray(), true, false );

			cardsInTuple.Clear();
			cardsInTuple.Add( GetCard( SUIT.CLUBS, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTuple.Add( GetCard( SUIT.SPADES, 9 ) );
			PrepareCardsOnTable( cardsInTuple, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me) );
			testCorrect.Clear();
			// Clubs lead and clubs are trump, and the hand has none, so the expected moves are the
			// whole hand in its own order.
			Assert( "Can't follow and no trumps", KlaverjassenUtil.GetPossibleMoves( cardsInHand, cardsInTuple, SUIT.CLUBS ).ToArray(), cardsInHand.ToArray(), true, false );

			Display("Calculate Meld");

			// Each meld case refills this list and passes the trump suit as the second argument.
			List<IRegionObject>	cardsInTricks	= new List<IRegionObject>();
			cardsInTricks.Add( GetCard( SUIT.SPADES, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 9 ) );
			// Four nines are no meld (only four jacks, 200, and four aces, tens, kings or queens, 100).
			Assert( "4 of a kind", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.CLUBS ), 0 );


			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 11 ) );
			// Four rank-11 cards with clubs as trump are expected to score 200.
			Assert( "4 of a kind (jacks)", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.CLUBS ), 200 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 12 ) );
			// Hearts 1, 13, 11 and 12 with diamonds as trump are expected to score 50.
			Assert( "4 following cards", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.DIAMONDS ), 50 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.SPADES, 7 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 8 ) );
			// Spades 7, 9 and 8 plus an unrelated hearts 9 are expected to score 20.
			Assert( "3 following cards", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.CLUBS ), 20 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 9 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 8 ) );
			// Clubs 13 and 12 with clubs as trump are expected to score 20, and the other two
			// cards add nothing.
			Assert( "King and Queen of trump", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.CLUBS ), 20 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 12 ) );
			// All four clubs with clubs as trump are expected to score 70, which is the 50 of the
			// four-card case plus the 20 of the king-and-queen case.
			Assert( "4 following cards + K&Q of trump", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.CLUBS ), 70 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 12 ) );
			// Hearts 13, 11 and 12 with hearts as trump are expected to score 40, which is 20 plus
			// 20, and clubs 1 adds nothing.
			Assert( "3 following cards + K&Q of trump", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.HEARTS ), 40 );

			// GetCard returns the same object for the same suit and rank, so this list holds the
			// same four references seven times, 28 entries in all.
			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			// With the third argument true, the 28-entry list is expected to score 110.
			Assert( "All cards", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.HEARTS, true ), 110 );

			cardsInTricks.Clear();
			cardsInTricks.Add( GetCard( SUIT.CLUBS, 1 ) );
			cardsInTricks.Add( GetCard( SUIT.HEARTS, 13 ) );
			cardsInTricks.Add( GetCard( SUIT.SPADES, 11 ) );
			cardsInTricks.Add( GetCard( SUIT.DIAMONDS, 12 ) );
			// The same four cards once, again with true, are expected to score 10.
			Assert( "Won last card", KlaverjassenUtil.CalculateMeld( cardsInTricks, SUIT.HEARTS, true ), 10 );
		}
    }
}
