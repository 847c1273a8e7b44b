/*
 * Checks RummyUtil.GetPlayableCards against hand-built Rummy positions, using card objects taken
 * from the deck region of the test game manager. Each case fills four shared fields: the hand, the
 * cards thrown on the table, the melds already on the table, and the expected answer. It then
 * passes the first three to GetPlayableCards and compares the returned cards with the expected
 * ones. ClearLists empties all four fields before the next case is built, so every case starts
 * from an empty table. Ranks run from 1 to 13, and the expected answers treat 1 as the low end of
 * a run such as 1-2-3.
 */
using JalvaNor.Bulldog.Game.Klaverjassen.Tests;
using JalvaNor.Bulldog.Game.Rummy;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

using System.Collections.Generic;

using SUIT = JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT;

/// <summary>
/// Runs as one test on the TestBase harness. The fields below are reused by every case in Test, so
/// that method is stateful and order dependent.
/// </summary>
public class RummyUtilTest : TestBase
{
	/// <summary>
	/// Cards the player holds; this is the first argument to GetPlayableCards.
	/// </summary>
	private List<IRegionObject> handCards = new List<IRegionObject>();
	/// <summary>
	/// Cards thrown on the table this turn. When this list is not empty, the expected answers keep
	/// only hand cards that form a meld with these cards.
	/// </summary>
	private List<IRegionObject> cardsThrownOnTable = new List<IRegionObject>();
	/// <summary>
	/// Melds already on the table, each mapped to its MeldType. List does not override Equals, so
	/// each new list literal is a separate key even when two melds hold the same cards.
	/// </summary>
	private Dictionary<List<IRegionObject>, MeldType> cardsOnTable = new Dictionary<List<IRegionObject>, MeldType>();

	/// <summary>
	/// Cards the case expects GetPlayableCards to return; compared as a set through the Assert
	/// override below.
	/// </summary>
	private List<IRegionObject> correctAnswer = new List<IRegionObject>();
	
	/// <summary>
	/// Passes the manager and test name to TestBase; the manager is later read through
	/// _testGameManager in Test.
	/// </summary>
	public RummyUtilTest(ClassicCardGameManager testGameManager, string testName)
		: base(testGameManager, testName)
	{ }
	
	/// <summary>
	/// Builds each position in sequence, calls GetPlayableCards, asserts, then clears the shared
	/// lists. The first case relies on the field initializers for empty lists, and each later case
	/// relies on the ClearLists call before it.
	/// </summary>
	protected override void Test()
	{
		// The deck region supplies the real card objects that the cases pick from.
		List<IRegionObject> deckCards = _testGameManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
		// Called once, before any GetCard call, so that every card used below is picked from this
		// deck list.
		PrepareCards(deckCards);
		
		#region NO Meld with only group
		// Only the three 10s (diamonds, spades, clubs) make a group; clubs 3-4 is only two cards,
		// and hearts 11 and 13 are not adjacent.
		handCards.Add(GetCard(SUIT.DIAMONDS, 10));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.CLUBS, 4));
		handCards.Add(GetCard(SUIT.SPADES, 10));
		handCards.Add(GetCard(SUIT.CLUBS, 10));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 11));
		
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 10));
		correctAnswer.Add(GetCard(SUIT.SPADES, 10));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 10));
		
		// List.ToArray gives IRegionObject[], which array covariance lets the object[] parameters
		// accept.
		Assert("One group with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		// Empties the hand, thrown cards, table melds and expected answer, so no card or meld
		// carries over into the next case.
		ClearLists();
		
		// Two groups: the 5s of diamonds, spades and clubs, and the 3s of clubs, diamonds and
		// hearts; hearts 13 stays in hand.
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 3));
		
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 3));
		
		Assert("Two group with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Three groups of three (the 1s, 3s and 5s) out of ten cards; only hearts 13 is left out.
		handCards.Add(GetCard(SUIT.DIAMONDS, 1));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 1));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 13));

		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 1));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 1));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 1));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 3));
		
		Assert("Three group with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		#endregion
		
		#region NO MELD with sequence and group
		ClearLists();

		// Spades 3, 4 and 5 form the only run; clubs 1, clubs 5, diamonds 10 and hearts 13 have no
		// partner.
		handCards.Add(GetCard(SUIT.DIAMONDS, 10));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 4));
		
		// Reuses the exact objects at hand indexes 6, 2 and 3 (spades 4, 3, 5) rather than calling
		// GetCard again.
		correctAnswer.Add(handCards[6]);
		correctAnswer.Add(handCards[2]);
		correctAnswer.Add(handCards[3]);
		
		Assert("One sequence with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());

		ClearLists();
		
		// A three-card run (diamonds 2-4) and a four-card run (spades 10-13); clubs 1, clubs 5 and
		// diamonds 13 are left out.
		handCards.Add(GetCard(SUIT.DIAMONDS, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.DIAMONDS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 11));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		handCards.Add(GetCard(SUIT.SPADES, 13));
		handCards.Add(GetCard(SUIT.SPADES, 10));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 2));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.SPADES, 12));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 4));
		correctAnswer.Add(GetCard(SUIT.SPADES, 11));
		correctAnswer.Add(GetCard(SUIT.SPADES, 13));
		correctAnswer.Add(GetCard(SUIT.SPADES, 10));
		
		Assert("Two sequence of different suit with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// All ten cards are playable: clubs 1-3, diamonds 3-5 and spades 10-13.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.SPADES, 11));
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		handCards.Add(GetCard(SUIT.SPADES, 13));
		handCards.Add(GetCard(SUIT.SPADES, 10));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));

		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.SPADES, 12));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 4));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.SPADES, 11));
		correctAnswer.Add(GetCard(SUIT.SPADES, 13));
		correctAnswer.Add(GetCard(SUIT.SPADES, 10));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 1));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		
		Assert("Three sequence of different suit with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Two runs in one suit, clubs 1-3 and clubs 11-13, split by the gap from 4 to 10; the
		// other four cards are singles.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.CLUBS, 11));
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 10));
		handCards.Add(GetCard(SUIT.CLUBS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 1));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 11));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 13));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 12));
		
		Assert("Two sequences of same suit with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Three clubs runs (1-3, 5-7, 11-13). Clubs 4 is missing, so 1-3 and 5-7 stay separate
		// runs; spades 12 is left out.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 1));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.CLUBS, 11));
		handCards.Add(GetCard(SUIT.CLUBS, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.CLUBS, 7));
		handCards.Add(GetCard(SUIT.CLUBS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 1));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 11));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 6));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 13));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 7));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 12));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 5));
		
		Assert("Three sequences of same suit with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Clubs 2-4 run plus the 5s of diamonds, hearts and spades; clubs 13 is a single.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 4));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 4));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		
		Assert("One group with one sequence with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Spades 13 goes into the spades 11-13 run, so clubs 13 has no second king to group with
		// and is left out.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 4));
		handCards.Add(GetCard(SUIT.SPADES, 13));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.SPADES, 11));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 4));
		correctAnswer.Add(GetCard(SUIT.SPADES, 13));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.SPADES, 11));
		correctAnswer.Add(GetCard(SUIT.SPADES, 12));
		
		Assert("One group with two sequences with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// The 13s of all four suits form a group of four next to the clubs 2-4 run and the group
		// of 5s, so all ten cards are expected.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 4));
		handCards.Add(GetCard(SUIT.SPADES, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.DIAMONDS, 13));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 3));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 4));
		correctAnswer.Add(GetCard(SUIT.SPADES, 13));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 13));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 13));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 13));
		
		Assert("Two groups with one sequences with no fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// The table group of 10s already holds all four suits, so no hand card can be added to it;
		// only the 5s group is expected.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.DIAMONDS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.DIAMONDS, 1));
		
		// Table meld supplied as a new list with its type; the dictionary value tells
		// GetPlayableCards whether to extend it by rank or by run.
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10), GetCard(SUIT.SPADES, 10)}, MeldType.GROUP);
		
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		
		Assert("One group with no fly off cards and one group on table", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Spades 1-3 is the only new meld; the full group of 10s on the table again takes nothing.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.DIAMONDS, 1));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10), GetCard(SUIT.SPADES, 10)}, MeldType.GROUP);
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 1));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 3));
		
		Assert("One sequence with no fly off cards and one group on table", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());

		ClearLists();
		
		// Hearts 10 completes the table group of 10s, and diamonds 6 extends the diamonds 7-9 run
		// at its low end. The 5s form a new group, while spades 2, 3 and 5 lack a 4.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 6));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 10));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10), GetCard(SUIT.SPADES, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 7), GetCard(SUIT.DIAMONDS, 8), GetCard(SUIT.DIAMONDS, 9)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 10));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 6));

		Assert("One group with two fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Hearts 10 extends the hearts 11-13 run on the table at its low end. The 2s and 5s form
		// new groups, and spades 3 and diamonds 12 are left out.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 2));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 10));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 11), GetCard(SUIT.HEARTS, 12), GetCard(SUIT.HEARTS, 13)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 10));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 5));
		
		Assert("Two groups with one fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Spades 1-3 is a new run. Hearts 10 joins the table group of 10s and diamonds 1 extends
		// the diamonds 2-5 run downward; hearts 9 is not expected.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.DIAMONDS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 10));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10), GetCard(SUIT.SPADES, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3), GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.DIAMONDS, 5)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 1));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 3));

		correctAnswer.Add(GetCard(SUIT.HEARTS, 10));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 1));
		
		Assert("One sequence with two fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Hearts 10-13 is a run from the hand alone, alongside spades 1-3. Hearts 10 is listed
		// once, even though it could also join the table group of 10s.
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 5));
		handCards.Add(GetCard(SUIT.HEARTS, 13));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 12));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.HEARTS, 11));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 10));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10), GetCard(SUIT.SPADES, 10)}, MeldType.GROUP);
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 1));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 3));

		correctAnswer.Add(GetCard(SUIT.HEARTS, 10));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 11));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 12));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 13));
		
		Assert("Two sequences with one fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// The expected set holds diamonds 3 and 4, which form a run only with diamonds 2, and also
		// the group of 2s that needs diamonds 2. So one hand card may make two melds playable.
		// Hearts 4 and hearts 9 extend the two table runs.
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		handCards.Add(GetCard(SUIT.DIAMONDS, 2));
		handCards.Add(GetCard(SUIT.HEARTS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 4));
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 1), GetCard(SUIT.HEARTS, 2), GetCard(SUIT.HEARTS, 3)}, MeldType.SEQUENCE);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.HEARTS, 11), GetCard(SUIT.HEARTS, 12)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 9));
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 4));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 4));
		
		Assert("One group with one sequence with two fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Again diamonds 2 and spades 2 each appear in both a run (diamonds 2-4, spades 1-3) and
		// the clubs-spades-diamonds group of 2s. Hearts 9 extends the table hearts 10-12 run,
		// while hearts 4 has no table run to join.
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		handCards.Add(GetCard(SUIT.DIAMONDS, 2));
		handCards.Add(GetCard(SUIT.SPADES, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		handCards.Add(GetCard(SUIT.SPADES, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 3));
		handCards.Add(GetCard(SUIT.CLUBS, 13));
		handCards.Add(GetCard(SUIT.HEARTS, 4));
		handCards.Add(GetCard(SUIT.CLUBS, 2));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.HEARTS, 11), GetCard(SUIT.HEARTS, 12)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 2));
		correctAnswer.Add(GetCard(SUIT.SPADES, 3));
		correctAnswer.Add(GetCard(SUIT.SPADES, 1));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 9));
		
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 3));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 4));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 2));
		
		Assert("One group with two sequences with one fly off card", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Hearts 8 and diamonds 10 each extend a table run by one step, but hearts 7 and diamonds
		// 9 are not expected even though they would follow on. Only a card next to a table meld's
		// end counts, not a chain of them.
		handCards.Add(GetCard(SUIT.HEARTS, 8));
		handCards.Add(GetCard(SUIT.HEARTS, 2));
		handCards.Add(GetCard(SUIT.DIAMONDS, 10));
		handCards.Add(GetCard(SUIT.HEARTS, 3));
		handCards.Add(GetCard(SUIT.HEARTS, 12));
		handCards.Add(GetCard(SUIT.HEARTS, 7));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.DIAMONDS, 9));
		handCards.Add(GetCard(SUIT.HEARTS, 4));
		handCards.Add(GetCard(SUIT.CLUBS, 12));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 9), GetCard(SUIT.HEARTS, 10), GetCard(SUIT.HEARTS, 11)}, MeldType.SEQUENCE);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 11), GetCard(SUIT.DIAMONDS, 12), GetCard(SUIT.DIAMONDS, 13)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 8));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 10));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 12));
		correctAnswer.Add(GetCard(SUIT.SPADES, 12));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 12));
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 2));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 3));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 4));
		
		Assert("One group with one sequence and four fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Spades 4 joins the table group of 4s and spades 10 the group of 10s. Diamonds 4 extends
		// the diamonds 1-3 run, and hearts 5-7 is a new run.
		handCards.Add(GetCard(SUIT.SPADES, 10));
		handCards.Add(GetCard(SUIT.HEARTS, 6));
		handCards.Add(GetCard(SUIT.DIAMONDS, 4));
		handCards.Add(GetCard(SUIT.HEARTS, 7));
		handCards.Add(GetCard(SUIT.CLUBS, 12));
		handCards.Add(GetCard(SUIT.DIAMONDS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 4));
		handCards.Add(GetCard(SUIT.HEARTS, 5));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 4));

		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 4));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 5));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 6));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 7));
		correctAnswer.Add(GetCard(SUIT.SPADES, 10));
		
		Assert("One sequence with four fly off cards", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// The table melds match the case before, but now a thrown card is present.
		handCards.Add(GetCard(SUIT.CLUBS, 6));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 9));
		handCards.Add(GetCard(SUIT.HEARTS, 7));
		handCards.Add(GetCard(SUIT.CLUBS, 8));
		handCards.Add(GetCard(SUIT.HEARTS, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 10));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		// With clubs 7 thrown, only clubs 6 and 8 are expected. Clubs 9 and 10 and the table melds
		// are not, although clubs 8-10 would form a run without the thrown card.
		cardsThrownOnTable.Add(GetCard(SUIT.CLUBS, 7));
		
		correctAnswer.Add(GetCard(SUIT.CLUBS, 8));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 6));
		
		Assert("One card thrown on table with four following sequence cards in hand", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Same hand and table as the case before, so only the thrown card changes the result.
		handCards.Add(GetCard(SUIT.CLUBS, 6));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 9));
		handCards.Add(GetCard(SUIT.HEARTS, 7));
		handCards.Add(GetCard(SUIT.CLUBS, 8));
		handCards.Add(GetCard(SUIT.HEARTS, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 10));
		handCards.Add(GetCard(SUIT.SPADES, 1));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		// Spades 6 thrown: hearts 6 and clubs 6 make a group with it. The clubs 8-10 run in hand
		// is still not expected.
		cardsThrownOnTable.Add(GetCard(SUIT.SPADES, 6));
		
		correctAnswer.Add(GetCard(SUIT.HEARTS, 6));
		correctAnswer.Add(GetCard(SUIT.CLUBS, 6));
		
		Assert("One card thrown on table with two following group cards in hand", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// The thrown card can take both a run partner pair and a group partner pair in one answer.
		handCards.Add(GetCard(SUIT.DIAMONDS, 6));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 9));
		handCards.Add(GetCard(SUIT.HEARTS, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 8));
		handCards.Add(GetCard(SUIT.SPADES, 7));
		handCards.Add(GetCard(SUIT.SPADES, 5));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		// Spades 6 thrown: spades 5 and 7 make a run with it and the 6s of hearts and diamonds
		// make a group, so all four are expected.
		cardsThrownOnTable.Add(GetCard(SUIT.SPADES, 6));
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 5));
		correctAnswer.Add(GetCard(SUIT.SPADES, 7));
		correctAnswer.Add(GetCard(SUIT.HEARTS, 6));
		correctAnswer.Add(GetCard(SUIT.DIAMONDS, 6));
		
		Assert("One card thrown on table with two following sequence cards in hand and with two following group cards in hand", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());
		
		ClearLists();
		
		// Two thrown cards of one suit set the meld to a run.
		handCards.Add(GetCard(SUIT.DIAMONDS, 6));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 9));
		handCards.Add(GetCard(SUIT.HEARTS, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 8));
		handCards.Add(GetCard(SUIT.SPADES, 7));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		// Spades 6 and 5 thrown together: only spades 7 is expected. Diamonds 6 and hearts 6 are
		// left out, although each would group with spades 6 alone.
		cardsThrownOnTable.Add(GetCard(SUIT.SPADES, 6));
		cardsThrownOnTable.Add(GetCard(SUIT.SPADES, 5));
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 7));
		
		Assert("Two sequence cards thrown on table with one following sequence card in hand.", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());

		ClearLists();
		
		// Two thrown cards of one rank set the meld to a group.
		handCards.Add(GetCard(SUIT.DIAMONDS, 8));
		handCards.Add(GetCard(SUIT.SPADES, 12));
		handCards.Add(GetCard(SUIT.CLUBS, 9));
		handCards.Add(GetCard(SUIT.SPADES, 6));
		handCards.Add(GetCard(SUIT.CLUBS, 8));
		handCards.Add(GetCard(SUIT.SPADES, 7));
		
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.HEARTS, 10), GetCard(SUIT.DIAMONDS, 10), GetCard(SUIT.CLUBS, 10)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 4), GetCard(SUIT.HEARTS, 4), GetCard(SUIT.CLUBS, 4)}, MeldType.GROUP);
		cardsOnTable.Add(new List<IRegionObject>() {GetCard(SUIT.DIAMONDS, 1), GetCard(SUIT.DIAMONDS, 2), GetCard(SUIT.DIAMONDS, 3)}, MeldType.SEQUENCE);
		
		// Hearts 6 and diamonds 6 thrown: only spades 6 completes the group. Spades 7 needs spades
		// 5 or 8 for a run, and neither is in hand.
		cardsThrownOnTable.Add(GetCard(SUIT.HEARTS, 6));
		cardsThrownOnTable.Add(GetCard(SUIT.DIAMONDS, 6));
		
		correctAnswer.Add(GetCard(SUIT.SPADES, 6));
		
		Assert("Two group cards thrown on table with one following group card in hand", RummyUtil.GetPlayableCards(handCards, cardsThrownOnTable, cardsOnTable).ToArray(), correctAnswer.ToArray());

		// Leaves all four shared lists empty once the last case has run.
		ClearLists();

		#endregion
	}
	/// <summary>
	/// The playable cards are a set: the result is compared with the expected cards in any order.
	/// </summary>
	protected override void Assert(string message, object[] value, object[] expected, bool shouldBeSame = true)
	{
		// Forwards to the five-argument base overload with the extra flag set, so every Assert
		// call in Test uses the same comparison.
		Assert(message, value, expected, shouldBeSame, true);
	}

	/// <summary>
	/// Resets the state that Test shares between cases; each case needs all four lists empty before
	/// it is built.
	/// </summary>
	private void ClearLists()
	{
		handCards.Clear();
		cardsThrownOnTable.Clear();
		// Clearing the dictionary also drops the list keys, so melds from one case cannot be
		// matched in the next.
		cardsOnTable.Clear();
		correctAnswer.Clear();
	}
}
