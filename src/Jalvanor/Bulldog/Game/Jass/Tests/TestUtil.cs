/*
 * Checks the Jass rule helpers in JassUtil against hand-built card sets: GetPossibleMoves for
 * legal plays, CalculateBestMeld for the best meld, and CalculatePoints for trick points. Test
 * runs as one long sequence. It prepares the deck's cards, then builds card lists through GetCard
 * and sets trump and trumpMode on the shared JassGameManager. It then compares each helper's
 * result with an expected value through Assert, with Display marking each group. The manager's
 * trump settings, the hand list and the expected MeldInfo are reused and only partly changed
 * between checks, so each assertion depends on the assignments before it and the order of steps
 * matters.
 */
using UnityEngine;
using System.Collections.Generic;


using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Model;

using JalvaNor.Bulldog.Game.Klaverjassen;
using JalvaNor.Bulldog.Game.Klaverjassen.Tests;
using JalvaNor.Bulldog.Game.Jass.Tests;


namespace JalvaNor.Bulldog.Game.Jass.Tests {
	/// <summary>
	/// A TestBase subclass whose whole work is the Test override; it keeps no state of its own
	/// beyond what the base holds.
	/// </summary>
	public class TestUtil : TestBase {
		/// <summary>
		/// Passes the game manager and the display name "Test Util" to the base constructor; the
		/// manager must be a JassGameManager because Test casts it back to that type.
		/// </summary>
		public TestUtil(JassGameManager testGameManager) : base(testGameManager, "Test Util") { }
		
		/// <summary>
		/// Runs every check in order against one manager instance; later sections rely on the trump
		/// settings and lists left by earlier ones.
		/// </summary>
		protected override void Test() {
			// ==================================================
			//  PREPARE CARDS FOR TESTING
			// ==================================================
			List<IRegionObject> cards = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
			// The deck list prepared here is kept and scored again in the all-cards section at the
			// end, so the totals expected there depend on this list holding the deck's cards.
			PrepareCards(cards);
			
			// ==================================================
			//  PREPARE SOME GAME INFO
			// ==================================================
			JassGameManager jassTestGameManager = (JassGameManager) _testGameManager;
			
			// In each move check the table is led by its first card, and the tests treat rank 11
			// as the jack, judging by their labels.
			List<IRegionObject> cardsOnTable = new List<IRegionObject>();
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
			cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 11));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			// Every table setup is handed to PrepareCardsOnTable together with the player
			// GetNextPlayerByTeams returns for Me, and this is repeated after each rebuild so the
			// helper sees the new table.
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
				
			// This hand is reused by every move check down to the meld section: index 0 is D7, 1
			// is S8, 2 is H11, 3 is S13 and 4 is D1.
			List<IRegionObject> cardsInHand = new List<IRegionObject>();
			cardsInHand.Add(GetCard(SUIT.DIAMONDS, 7));
			cardsInHand.Add(GetCard(SUIT.SPADES, 8));
			cardsInHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsInHand.Add(GetCard(SUIT.SPADES, 13));
			cardsInHand.Add(GetCard(SUIT.DIAMONDS, 1));
			
			// Expected results are built from references to the same hand entries, so they name
			// exactly which of the five cards should be legal.
			List<IRegionObject> expectedResult = new List<IRegionObject>();
			expectedResult.Add(cardsInHand[1]);
			expectedResult.Add(cardsInHand[3]);
			
			// Clubs is trump but nobody holds or played a club, so the first check isolates plain
			// suit following.
			jassTestGameManager.trump = SUIT.CLUBS;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;

			// ==================================================
			//  TRUMP MODE
			// ==================================================
			Display("Get Possible Moves");
			
			// Spades led by S11 with clubs as trump: only the two spades in hand, S8 and S13, are
			// expected.
			Assert("TRUMP: Follows normal suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			expectedResult.Clear();
			expectedResult.Add(cardsInHand[1]);
			expectedResult.Add(cardsInHand[3]);
			expectedResult.Add(cardsInHand[2]);
			// Making hearts trump adds H11 to the legal set next to the two spades, so a trump may
			// be played instead of following the led suit.
			jassTestGameManager.trump = SUIT.HEARTS;
			
			Assert("TRUMP: Follows normal suit or uses trump", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.SPADES, 7));
			cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 11));
			cardsOnTable.Add(GetCard(SUIT.HEARTS, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[1]);
			expectedResult.Add(cardsInHand[3]);
			jassTestGameManager.trump = SUIT.SPADES;
			
			// Spades led and spades trump: again only S8 and S13 are expected, so following the
			// led suit and following trump coincide here.
			Assert("TRUMP: Follows trump", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.SPADES, 10));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 7));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 6));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[3]);
			jassTestGameManager.trump = SUIT.SPADES;
			
			// All three table cards are trump, the highest being S10; S8 is dropped and only S13
			// is expected, so a lower trump is refused when a higher one is held.
			Assert("TRUMP: Overtrumps if possible", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 7));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 12));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[2]);
			expectedResult.Add(cardsInHand[3]);
			
			// Hearts led, then S7 and S12 as trumps, with trump still spades from the previous
			// check: H11 follows suit and S13 beats S12, while S8, a trump below S12, is excluded.
			Assert("TRUMP: Overtrumps if trump is not first card", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.DIAMONDS, 11));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));	
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[0]);
			expectedResult.Add(cardsInHand[4]);
			jassTestGameManager.trump = SUIT.DIAMONDS;
			
			// The diamond jack leads with diamonds as trump; only D7 and D1 are expected, both
			// lower than the led trump, so trump must be followed even when it cannot win.
			Assert("TRUMP: Undertrumps if nessesary", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));	
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			// Clubs led and no club in hand, so the expected value is the whole hand rather than
			// expectedResult.
			Assert("TRUMP: Can't follow suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), cardsInHand.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));	
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			jassTestGameManager.trump = SUIT.HEARTS;
			
			// Hearts led with hearts trump, and the only heart held is H11; the whole hand is
			// expected, so holding just that card as trump does not force following.
			Assert("TRUMP: Can use any card instead of Jack", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), cardsInHand.ToArray(), true, false);

			// ==================================================
			//  OBENABE MODE
			// ==================================================
			 
			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[1]);
			expectedResult.Add(cardsInHand[3]);
			jassTestGameManager.trump = SUIT.NONE;
			// With no trump and OBENABE mode, the first move check expects plain suit following:
			// spades led, so S8 and S13.
			jassTestGameManager.trumpMode = TRUMPMODE.OBENABE;
			
			Assert("OBENABE: Can follow suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));
			cardsOnTable.Add(GetCard(SUIT.SPADES, 11));	
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			// Mode stays OBENABE from the previous check; with clubs led and no club held, every
			// card is allowed.
			Assert("OBENABE: Can't follow suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), cardsInHand.ToArray(), true, false);

			// ==================================================
			//  UNDENUFE MODE
			// ==================================================

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 11));	
			cardsOnTable.Add(GetCard(SUIT.SPADES, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			expectedResult.Add(cardsInHand[2]);
			jassTestGameManager.trump = SUIT.NONE;
			// UNDENUFE with hearts led expects only H11, the single heart held.
			jassTestGameManager.trumpMode = TRUMPMODE.UNDENUFE;
			
			Assert("UNDENUFE: Can follow suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), expectedResult.ToArray(), true, false);

			cardsOnTable.Clear();
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 7));
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 8));			
			cardsOnTable.Add(GetCard(SUIT.CLUBS, 9));
			PrepareCardsOnTable(cardsOnTable, _testGameManager.GetNextPlayerByTeams(_testGameManager.Me));
			
			expectedResult.Clear();
			// Three clubs on the table and no club in hand, so all five cards are expected in
			// UNDENUFE as well.
			Assert("UNDENUFE: Can't follow suit", JassUtil.GetPossibleMoves(cardsInHand, cardsOnTable, jassTestGameManager).ToArray(), cardsInHand.ToArray(), true, false);

			// ==================================================
			//  CALCULATE MELD
			// ==================================================
			
			Display("Calculate Best Meld");

			// ==================================================
			//  FOUR OF A KIND
			// ==================================================
			
			List<IRegionObject> cardsOnHand = new List<IRegionObject>();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 8));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 8));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			
			// This MeldInfo object is reused by every meld check below; fields not reassigned keep
			// their last values, for example 226 changes only rank and meld while suit CLUBS,
			// followingCards 4 and hasMarriage false carry over.
			MeldInfo expectedMeld = new MeldInfo();
			expectedMeld.bestCardRank = 8;
			// The expected suit is CLUBS, the trump, although the spade eight is listed first, and
			// followingCards holds 4 for a four-of-a-kind as well as for a run.
			expectedMeld.bestCardSuit = SUIT.CLUBS;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			jassTestGameManager.trump = SUIT.CLUBS;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;
			
			// Four eights with clubs trump are expected to score 100.
			Assert("TRUMP: 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 9));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 9));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			
			expectedMeld.bestCardRank = 9;
			expectedMeld.meld = 150;
			
			// Four nines are expected to score 150, above the 100 for eights.
			Assert("TRUMP: 4 of a kind (9)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 11));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 11));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			
			expectedMeld.bestCardRank = 11;
			expectedMeld.meld = 200;
			
			// Four of rank 11 are expected to score 200, the highest four-of-a-kind value in these
			// checks.
			Assert("TRUMP: 4 of a kind (11)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			// ==================================================
			//  FOLLOWING CARDS
			// ==================================================

			cardsOnHand.Clear();
			// The run is added out of order (6, 8, 7), so CalculateBestMeld has to order the cards
			// itself; a three-card run from 6 to 8 is expected to give 20.
			cardsOnHand.Add(GetCard(SUIT.SPADES, 6));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 8));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 7));
			
			expectedMeld.bestCardRank = 8;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 3;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 20;
			
			Assert("TRUMP: Following cards (3)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			// The following checks grow the same spade run one card at a time; the expected values
			// go 50, 100, 150, 200, 250 and 300 for runs of 4 through 9.
			cardsOnHand.Add(GetCard(SUIT.SPADES, 9));
			
			expectedMeld.bestCardRank = 9;
			expectedMeld.followingCards = 4;
			expectedMeld.meld = 50;
			
			Assert("TRUMP: Following cards (4)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			// Insert puts cards at arbitrary positions (here S10 at index 1) to confirm that list
			// order does not affect run detection.
			cardsOnHand.Insert(1, GetCard(SUIT.SPADES, 10));
			
			expectedMeld.bestCardRank = 10;
			expectedMeld.followingCards = 5;
			expectedMeld.meld = 100;
			
			Assert("TRUMP: Following cards (5)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Insert(0, GetCard(SUIT.SPADES, 11));
			
			expectedMeld.bestCardRank = 11;
			expectedMeld.followingCards = 6;
			expectedMeld.meld = 150;
			
			Assert("TRUMP: Following cards (6)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Insert(3, GetCard(SUIT.SPADES, 12));
			
			expectedMeld.bestCardRank = 12;
			expectedMeld.followingCards = 7;
			expectedMeld.meld = 200;
			
			Assert("TRUMP: Following cards (7)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Add(GetCard(SUIT.SPADES, 13));
			
			expectedMeld.bestCardRank = 13;
			expectedMeld.followingCards = 8;
			expectedMeld.meld = 250;
			
			Assert("TRUMP: Following cards (8)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			// Adding the spade ace (rank 1) to 6 through 13 gives a nine-card run whose best card
			// is expected to be rank 1, so the ace counts above the king in a run.
			cardsOnHand.Add(GetCard(SUIT.SPADES, 1));
			
			expectedMeld.bestCardRank = 1;
			expectedMeld.followingCards = 9;
			expectedMeld.meld = 300;
			
			Assert("TRUMP: Following cards (9)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			jassTestGameManager.trump = SUIT.SPADES;
			
			expectedMeld.hasMarriage = true;
			expectedMeld.meld = 300;
			
			// With spades now trump the same nine cards are expected to set hasMarriage, while
			// meld stays 300; the flag does not change the meld total.
			Assert("TRUMP: Following cards (9) of trump", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 7));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			
			expectedMeld.bestCardRank = 13;
			expectedMeld.bestCardSuit = SUIT.HEARTS;
			expectedMeld.followingCards = 3;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 20;
			
			// Two hearts runs, 6-7-8 and 11-12-13, each worth 20; the higher one is expected,
			// giving bestCardRank 13. Spades is still trump, yet H12 and H13 give no marriage.
			Assert("TRUMP: 2 times following cards (3) picks highest", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 7));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 8));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 7));
			
			expectedMeld.bestCardRank = 8;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 3;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 20;
			
			// Equal runs 6-8 in spades and hearts with spades trump; the spade run is expected, so
			// the trump suit breaks a tie.
			Assert("TRUMP: 2 times following cards (3) picks trump", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 7));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 13));
			
			expectedMeld.bestCardRank = 9;
			expectedMeld.bestCardSuit = SUIT.HEARTS;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = true;
			expectedMeld.meld = 50;
			
			// The hearts run 6-9 scores 50, and S12 with S13 of the trump suit is expected to set
			// hasMarriage without adding to the 50.
			Assert("TRUMP: Following cards (4) + marriage", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 7));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 12));
			
			expectedMeld.bestCardRank = 12;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// Four queens (100) beat the hearts run 6-9 (50); the expected suit is SPADES, the
			// trump, and hasMarriage is false since no trump king is held.
			Assert("TRUMP: Following cards (4) + 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 8));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 7));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 10));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 12));
			
			expectedMeld.bestCardRank = 10;
			expectedMeld.bestCardSuit = SUIT.HEARTS;
			expectedMeld.followingCards = 5;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// Adding H10 makes a five-card run worth 100, tying the four queens; the run is
			// expected, with bestCardRank 10, hearts and five following cards.
			Assert("TRUMP: Following cards (5) + 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 1));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 1));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 1));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 13));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 13));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 9));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 1));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			
			expectedMeld.bestCardRank = 1;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// Four aces and four kings both score 100; the aces are expected, with the trump suit
			// SPADES as bestCardSuit.
			Assert("TRUMP: 2 times 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			// ==================================================
			//  OBENABE MODE
			// ==================================================

			jassTestGameManager.trump = SUIT.NONE;
			// Meld checks from here use OBENABE with no trump.
			jassTestGameManager.trumpMode = TRUMPMODE.OBENABE;

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 11));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 11));
			
			expectedMeld.bestCardRank = 11;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 200;
			
			// Four jacks score 200 in OBENABE as in TRUMP; bestCardSuit is expected to be SPADES,
			// the first card listed.
			Assert("OBENABE: 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 1));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 10));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 12));
			
			expectedMeld.bestCardRank = 1;
			expectedMeld.bestCardSuit = SUIT.HEARTS;
			expectedMeld.followingCards = 5;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// The hearts run 10 to ace gives 100 with best rank 1, and hasMarriage stays false
			// because there is no trump suit.
			Assert("OBENABE: following cards (5), no marriage", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 9));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 10));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 9));
			
			expectedMeld.bestCardRank = 9;
			expectedMeld.bestCardSuit = SUIT.CLUBS;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 150;
			
			// Four nines (150) beat the hearts run 9 to 13 (100); the expected suit is CLUBS, the
			// first nine listed.
			Assert("OBENABE: following cards (5) + 4 of a kind (9)", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			// ==================================================
			//  UNDENUFE MODE
			// ==================================================

			jassTestGameManager.trump = SUIT.NONE;
			// Meld checks from here use UNDENUFE with no trump.
			jassTestGameManager.trumpMode = TRUMPMODE.UNDENUFE;

			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 9));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 9));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 9));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 9));
			
			expectedMeld.bestCardRank = 9;
			expectedMeld.bestCardSuit = SUIT.DIAMONDS;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 150;
			
			// Four nines again score 150; the expected suit is DIAMONDS, the first card listed in
			// this hand.
			Assert("UNDENUFE: 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 12));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 11));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 1));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 10));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 12));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 12));
			
			expectedMeld.bestCardRank = 10;
			expectedMeld.bestCardSuit = SUIT.HEARTS;
			expectedMeld.followingCards = 5;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// Same hand as the OBENABE run check, but the expected bestCardRank is 10 instead of
			// 1, so in UNDENUFE a run's best card is its low end.
			Assert("UNDENUFE: following cards (5), no marriage", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);
			
			cardsOnHand.Clear();
			cardsOnHand.Add(GetCard(SUIT.SPADES, 13));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 6));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 6));
			cardsOnHand.Add(GetCard(SUIT.CLUBS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 13));
			cardsOnHand.Add(GetCard(SUIT.HEARTS, 6));
			cardsOnHand.Add(GetCard(SUIT.DIAMONDS, 13));
			cardsOnHand.Add(GetCard(SUIT.SPADES, 6));
			
			expectedMeld.bestCardRank = 6;
			expectedMeld.bestCardSuit = SUIT.SPADES;
			expectedMeld.followingCards = 4;
			expectedMeld.hasMarriage = false;
			expectedMeld.meld = 100;
			
			// Four kings and four sixes both score 100; the sixes are expected, the reverse of the
			// aces-over-kings result in TRUMP mode.
			Assert("UNDENUFE: 2 times 4 of a kind", JassUtil.CalculateBestMeld(cardsOnHand, jassTestGameManager), expectedMeld, true);

			// ==================================================
			//  CALCULATE POINTS
			// ==================================================
			
			jassTestGameManager.trump = SUIT.NONE;
			jassTestGameManager.trumpMode = TRUMPMODE.NONE;

			// In the point checks the third argument of CalculatePoints is the last-move flag; the
			// expected values show it adds a bonus.
			Display("Calculate Points");

			List<IRegionObject> wonCards = new List<IRegionObject>();

			jassTestGameManager.trump = SUIT.DIAMONDS;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;
			
			// An empty won list is expected to score 0.
			Assert("TRUMP: Nothing won", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);
			
			jassTestGameManager.trump = SUIT.NONE;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;
			
			Assert("OBENABE: Nothing won", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);
			
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;
			
			Assert("UNDENUFE: Nothing won", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);

			// ==================================================
			//  CALCULATE POINTS TRUMP MODE
			// ==================================================

			wonCards.Add(GetCard(SUIT.SPADES, 8));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 8));
			wonCards.Add(GetCard(SUIT.CLUBS, 8));
			wonCards.Add(GetCard(SUIT.HEARTS, 8));
			
			jassTestGameManager.trump = SUIT.DIAMONDS;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;
			
			Assert("TRUMP: No points", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);
			// Four eights score 0 with diamonds trump; setting the last-move flag adds 5.
			Assert("TRUMP: Last move", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 5, true);

			wonCards.Add(GetCard(SUIT.SPADES, 9));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 11));
			wonCards.Add(GetCard(SUIT.CLUBS, 11));
			wonCards.Add(GetCard(SUIT.HEARTS, 10));
			
			// Adding S9, D11, C11 and H10, with the trump jack among them, is expected to give 32,
			// and 37 with the last-move bonus.
			Assert("TRUMP: Some points (Jack of trump)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 32, true);
			Assert("TRUMP: Some points (Jack of trump + Last move)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 37, true);
	
			jassTestGameManager.trump = SUIT.CLUBS;
			
			// Switching trump to clubs doubles the expected totals: 32 becomes 64, and 37 becomes
			// 74, so the last-move bonus is doubled too (5 to 10).
			Assert("TRUMP: Some points (Jack of trump + multiplier)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 64, true);
			Assert("TRUMP: Some points (Jack of trump + Last move + multiplier)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 74, true);

			jassTestGameManager.trump = SUIT.DIAMONDS;
			
			wonCards.Clear();
			wonCards.Add(GetCard(SUIT.SPADES, 9));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 10));
			wonCards.Add(GetCard(SUIT.CLUBS, 8));
			wonCards.Add(GetCard(SUIT.HEARTS, 11));
			
			// Here the only jack is H11, not trump, and the hand is expected to score 12, or 17
			// with the last move.
			Assert("TRUMP: Some points (Other Jack)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 12, true);
			Assert("TRUMP: Some points (Other Jack + Last move)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 17, true);
	
			jassTestGameManager.trump = SUIT.CLUBS;
			
			Assert("TRUMP: Some points (Other Jack + multiplier)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 24, true);
			// Clubs trump again doubles both: 12 to 24 and 17 to 34.
			Assert("TRUMP: Some points (Other Jack + Last move + multiplier)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 34, true);

			// ==================================================
			//  CALCULATE POINTS OBENABE MODE
			// ==================================================

			jassTestGameManager.trump = SUIT.NONE;
			jassTestGameManager.trumpMode = TRUMPMODE.OBENABE;

			wonCards.Clear();
			wonCards.Add(GetCard(SUIT.SPADES, 6));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 7));
			wonCards.Add(GetCard(SUIT.CLUBS, 9));
			wonCards.Add(GetCard(SUIT.HEARTS, 7));
						
			Assert("OBENABE: No points", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);
			// Four low cards score 0 in OBENABE, but the last-move bonus is expected to be 15,
			// three times the 5 of diamonds trump.
			Assert("OBENABE: Last move", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 15, true);

			wonCards.Add(GetCard(SUIT.SPADES, 9));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 10));
			wonCards.Add(GetCard(SUIT.CLUBS, 8));
			wonCards.Add(GetCard(SUIT.HEARTS, 11));
				
			// The added cards give 60, and 75 with the 15 bonus; the 60 is three times 20.
			Assert("OBENABE: Some points", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 60, true);
			Assert("OBENABE: Some points ( + Last move)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 75, true);
			
			// ==================================================
			//  CALCULATE POINTS UNDENUFE MODE
			// ==================================================
			
			jassTestGameManager.trumpMode = TRUMPMODE.UNDENUFE;

			wonCards.Clear();
			wonCards.Add(GetCard(SUIT.SPADES, 1));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 7));
			wonCards.Add(GetCard(SUIT.CLUBS, 9));
			wonCards.Add(GetCard(SUIT.HEARTS, 7));
			
			Assert("UNDENUFE: No points", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 0, true);
			// In UNDENUFE the spade ace scores 0 among these cards, and the last-move bonus is
			// expected to be 20, four times the base 5.
			Assert("UNDENUFE: Last move", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 20, true);

			wonCards.Add(GetCard(SUIT.SPADES, 6));
			wonCards.Add(GetCard(SUIT.DIAMONDS, 10));
			wonCards.Add(GetCard(SUIT.CLUBS, 8));
			wonCards.Add(GetCard(SUIT.HEARTS, 11));
				
			// The added cards give 124 (4 x 31), and 144 with the 20 bonus.
			Assert("UNDENUFE: Some points", JassUtil.CalculatePoints(wonCards, jassTestGameManager, false), 124, true);
			Assert("UNDENUFE: Some points ( + Last move)", JassUtil.CalculatePoints(wonCards, jassTestGameManager, true), 144, true);

			// ==================================================
			//  ALL CARDS TEST
			// ==================================================
			
			wonCards.Clear();
				
			jassTestGameManager.trump = SUIT.DIAMONDS;
			jassTestGameManager.trumpMode = TRUMPMODE.TRUMP;

			Assert("TRUMP: all cards", JassUtil.CalculatePoints(cards, jassTestGameManager, true), 257, true);
			
			jassTestGameManager.trump = SUIT.CLUBS;
			
			// Clubs trump doubles the total: 257 x 2 = 514.
			Assert("TRUMP: all cards (multiplier)", JassUtil.CalculatePoints(cards, jassTestGameManager, true), 514, true);
			
			jassTestGameManager.trump = SUIT.NONE;
			
			jassTestGameManager.trumpMode = TRUMPMODE.OBENABE;
			// OBENABE expects 257 x 3 = 771.
			Assert("OBENABE: all cards", JassUtil.CalculatePoints(cards, jassTestGameManager, true), 771, true);
			
			jassTestGameManager.trumpMode = TRUMPMODE.UNDENUFE;
			// UNDENUFE expects 257 x 4 = 1028, matching the x1, x2, x3 and x4 pattern of the
			// last-move bonuses above.
			Assert("UNDENUFE: all cards", JassUtil.CalculatePoints(cards, jassTestGameManager, true), 1028, true);
			
			// Clears trump and mode so the shared manager is not left in a test-only state after
			// the run.
			jassTestGameManager.trump = SUIT.NONE;
			jassTestGameManager.trumpMode = TRUMPMODE.NONE;
		}
	}
}
