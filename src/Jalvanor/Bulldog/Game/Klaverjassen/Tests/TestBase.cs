/*
 * Runs in-game checks against a classic card game manager. RunTests first moves every card into
 * the deck region, logs a header, runs the subclass's Test, logs a pass/fail footer, and then
 * moves all cards back to the deck. Subclasses index the deck by suit and rank with PrepareCards
 * and fetch cards with GetCard. They assign trick ownership with PrepareCardsOnTable and call the
 * Assert overloads. Each Assert call bumps the shared _testsDone and _testsSucceeded counters,
 * which the footer reads. Results only go to DebugConsole with color tags, and a failed check does
 * not throw.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Tests
{
    public abstract class TestBase
    {
		/// <summary>
		/// Region id used both for resetting all cards and for MoveCardToDeck.
		/// </summary>
		protected static string REGION_ID_DECK = "deck";

		/// <summary>
		/// The counters are only ever incremented, so the footer reports totals for everything
		/// asserted on this instance.
		/// </summary>
		protected int			                                _testsDone;
		protected int			                                _testsSucceeded;
		protected string 		                                _testName 			            = "TestBase";
		protected ClassicCardGameManager						_testGameManager	            = null;
		/// <summary>
		/// Per suit, a 13-slot array indexed by rank minus one, filled by PrepareCards and read by
		/// the two-argument GetCard.
		/// </summary>
		protected Dictionary<SUIT, IRegionObject[]>				orderedCards		            = new Dictionary<SUIT, IRegionObject[]>();

		protected abstract void Test();

		public TestBase( ClassicCardGameManager testGameManager, string testName )
		{
			_testGameManager 		= testGameManager;
			_testName				= testName;
		}

		/// <summary>
		/// PrepareTests must come before Test so each run starts with all cards in the deck, and
		/// FinishTests gathers them again afterwards.
		/// </summary>
		public virtual void RunTests()
		{
			PrepareTests();

			DisplayHeader();
			Test();
			DisplayFooter();

			FinishTests();
		}

		/// <summary>
		/// Casts each object's data to ClassicCard, creates a suit's array the first time that suit
		/// appears, then stores the object at its rank slot.
		/// </summary>
		protected void PrepareCards( List<IRegionObject> cards )
		{
			foreach( IRegionObject entry in cards )
			{
				var card 			= (ClassicCard) entry.GetData();

				IRegionObject[] 	orderedSuitCards;
				bool 				success = orderedCards.TryGetValue( card.Suit, out orderedSuitCards );
				if( !success )
				{
					orderedSuitCards = new IRegionObject[13];
					orderedCards.Add( card.Suit, orderedSuitCards );
				}

				// Rank 11 lands at index 10. A rank outside 1 to 13 throws, and a second card with
				// the same suit and rank replaces the first.
				orderedSuitCards[card.Rank-1] = entry;
			}
		}

		protected virtual void PrepareTests(  )
		{
			IRegion deck = _testGameManager.GetRegion( REGION_ID_DECK );
			_testGameManager.MoveAllCardsToRegion(deck, 0f, false);
		}

		protected virtual void FinishTests(  )
		{
			IRegion deck = _testGameManager.GetRegion( REGION_ID_DECK );
			_testGameManager.MoveAllCardsToRegion(deck, 0f, false);
		}

		protected virtual void DisplayHeader()
		{
			DebugConsole.Log( "<color=blue>" + _testName + ": START</color>" );
		}

		protected virtual void DisplayFooter()
		{
			// The failed count is done minus succeeded, for example 10 done and 8 succeeded logs
			// "2 FAILED".
			DebugConsole.Log( "<color=blue>" + _testName + ": END</color>: " + ( ( _testsDone != _testsSucceeded ) ? "<color=red>NOT ALL TESTS OK: " + ( _testsDone - _testsSucceeded ) + " FAILED</color>": "<color=green>ALL TESTS OK!</color>" ) );
		}

		protected virtual void Display(string text)
		{
			DebugConsole.Log( "<color=blue>" + text + "</color>" );
		}

		/// <summary>
		/// Passes when Equals agrees with shouldBeSame. With shouldBeSame false, a differing value
		/// counts as success.
		/// </summary>
		protected virtual void Assert(string message, object value, object expected, bool shouldBeSame = true )
		{
			_testsDone++;

			if( shouldBeSame )
			{
				// Equals is called on value, so a null value throws. Boxed ints compare by value,
				// so an int result matches an int literal.
				if( value.Equals(expected) )
				{
					DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: is same</color>" );
					_testsSucceeded++;
				}
				else
				{
					DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: instead gives: " + value + "</color>" );
				}
			}
			else
			{
				if( value.Equals(expected) )
				{
					DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: is same</color>" );
				}
				else
				{
					DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: instead gives: " + value + "</color>" );
					_testsSucceeded++;
				}
			}
		}

		/// <summary>
		/// Order-sensitive array check through CompareLists. On failure it logs only the actual
		/// array's length, not its contents.
		/// </summary>
		protected virtual void Assert(string message, object[] value, object[] expected, bool shouldBeSame = true )
		{
			_testsDone++;

			if( shouldBeSame )
			{
				if( CompareLists(value, expected) )
				{
					DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: is same</color>" );
					_testsSucceeded++;
				}
				else
				{
					DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: length: " + value.Length + "</color>" );
				}
			}
			else
			{
				if( CompareLists(value, expected) )
				{
					DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: is same</color>" );
				}
				else
				{
					DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: length: " + value.Length + "</color>" );
					_testsSucceeded++;
				}
			}


		}

		/// <summary>
		/// orderDoesntMatter picks CompareListsWithNoOrder instead of CompareLists. Everything else
		/// matches the three-argument array overload.
		/// </summary>
		protected virtual void Assert(string message, object[] value, object[] expected, bool shouldBeSame, bool orderDoesntMatter )
		{
			_testsDone++;

			if( shouldBeSame )
			{
				if( orderDoesntMatter )
				{
					if( CompareListsWithNoOrder(value, expected) )
					{
						DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: is same</color>" );
						_testsSucceeded++;
					}
					else
					{
						DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: length: " + value.Length + "</color>" );
					}
				}
				else
				{
					if( CompareLists(value, expected) )
					{
						DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: is same</color>" );
						_testsSucceeded++;
					}
					else
					{
						DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: length: " + value.Length + "</color>" );
					}

				}

			}
			else
			{
				if( orderDoesntMatter )
				{
					if( CompareListsWithNoOrder(value, expected) )
					{
						DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: is same</color>" );
					}
					else
					{
						DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: length: " + value.Length + "</color>" );
						_testsSucceeded++;
					}
				}
				else
				{
					if( CompareLists(value, expected) )
					{
						DebugConsole.LogError( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=red>FAIL: is same</color>" );
					}
					else
					{
						DebugConsole.Log( "<color=blue>Test " + _testsDone + ": </color>" + message + ": <color=green>OK: length: " + value.Length + "</color>" );
						_testsSucceeded++;
					}
				}
			}
		}



		/// <summary>
		/// Returns null when PrepareCards has seen no card of that suit. The rank must be 1 to 13,
		/// and an unfilled slot also yields null.
		/// </summary>
		protected virtual IRegionObject GetCard( SUIT suit, int rank )
		{
			IRegionObject[] orderedSuitCards;
			bool 			success = orderedCards.TryGetValue( suit, out orderedSuitCards );
			if( success )
			{
				return orderedSuitCards[rank-1];
			}
			return null;
		}

		/// <summary>
		/// Linear search of the given list instead of the lookup, returning the first object whose
		/// suit and rank both match, or null.
		/// </summary>
		protected virtual IRegionObject GetCard( SUIT suit, int rank, List<IRegionObject> cards )
		{
			foreach(var entry in cards)
			{
				var card = (ClassicCard) entry.GetData();

				if( card.Suit == suit && card.Rank == rank )
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// Owners follow play order from startPlayer: three cards go to startPlayer, then the next
		/// player by teams, then the one after that.
		/// </summary>
		protected virtual void PrepareCardsOnTable( List<IRegionObject> testCardsOnTable, CobraPlayer startPlayer )
		{
			foreach( IRegionObject card in testCardsOnTable )
			{
				card.SetOwner( startPlayer );
				startPlayer = _testGameManager.GetNextPlayerByTeams( startPlayer );
			}
		}

		/// <summary>
		/// Places the card in the player's "hand" region taken from the manager.
		/// </summary>
		protected virtual void MoveCardToPlayer( IRegionObject testCardInHand, CobraPlayer player )
		{
			testCardInHand.SetCurrentRegion( _testGameManager.GetRegion(player, "hand") );
		}

		protected virtual void MoveCardsToPlayer( List<IRegionObject> testCardsInHand, CobraPlayer player )
		{
			foreach( IRegionObject card in testCardsInHand )
			{
				MoveCardToPlayer( card, player );
			}
		}

		protected virtual void MoveCardToDeck( IRegionObject testCard )
		{
			testCard.SetCurrentRegion( _testGameManager.GetRegion( REGION_ID_DECK ) );
		}

		protected virtual void MoveCardsToDeck( List<IRegionObject> testCards )
		{
			foreach( IRegionObject card in testCards )
			{
				MoveCardToDeck( card );
			}
		}

		/// <summary>
		/// Uses != on object, so elements must be the same references, in the same positions. For
		/// example, {a,b} against {b,a} is false.
		/// </summary>
		protected virtual bool CompareLists( object[] list1, object[] list2 )
		{
			if( list1.Length == list2.Length )
			{
				for( int i = 0; i < list1.Length; i++ )
				{
					if( list1[i] != list2[i] )
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Counts every pair of identical references across both arrays and passes when the count
		/// reaches the length. {a,b} against {b,a} gives 2 matches, so it is true.
		/// </summary>
		protected virtual bool CompareListsWithNoOrder( object[] list1, object[] list2 )
		{
			if( list1.Length == list2.Length )
			{
				int matches = 0;
				for( int i = 0; i < list1.Length; i++ )
				{
					for( int j = 0; j < list2.Length; j++ )
					{
						if( list1[i] == list2[j] )
						{
							matches++;
						}
					}
				}
				if( matches < list1.Length )
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}
    }
}
