/*
 * Runs a logged self-check of SkatUtil's trump detection and matador counting against cards taken
 * from a live manager's deck region. Test builds one SkatUtil, fixes an 18 bid and a clubs game,
 * then repeatedly fills a list of (suit, rank) pairs, looks up the matching deck objects, and
 * hands the found objects to IsTrumpCard or AmountOfMatadors. Each result goes through Assert,
 * which writes a numbered pass/fail line to DebugConsole instead of throwing, so a failing check
 * never stops the remaining ones.
 */
namespace JalvaNor.Bulldog.Game.Skat
{
    using System;
    using System.Collections.Generic;
    using JalvaNor.Cobra.Game.Manager.Classic;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using JalvaNor.Cobra.Game.View.RegionObject;

    public class SkatUtilTest
    {
        /// <summary>
        /// Shared by every instance and never reset, so numbering continues across repeated Test
        /// calls; it starts at 1 and is bumped once per Assert.
        /// </summary>
        private static int countOfTests = 1;
        /// <summary>
        /// Id of the region whose objects supply the cards; the deck must still hold every card
        /// listed below, because a card that is not found is silently skipped.
        /// </summary>
        public static string REGION_ID_DECK = "deck";
        
        private SkatUtil _util;
        
        public void Test(ClassicCardGameManager ccgManager)
        {
            this._util = new SkatUtil(ccgManager, 0f);

            List<IRegionObject> discardCards = new List<IRegionObject>();
            List<KeyValuePair<SUIT, int>> cards = new List<KeyValuePair<SUIT, int>>();
            
            // All later checks run under this bid and a clubs game; every matador expectation
            // below counts from the clubs jack down the clubs trump order.
            this._util.BidValue = 18;
            this._util.SetGame(SUIT.CLUBS.ToString(), false, false, false);
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 7));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 11));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                // List.Find returns null when no object matches both suit and rank; each object's
                // data must be a ClassicCard or the cast throws.
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // These indexes assume all four cards were found, in the order added; if one is absent
            // from the deck, later indexes shift or go out of range.
            Assert("Trump detects as trump ", _util.IsTrumpCard(discardCards[0]), true);
            Assert("Jack of Trump detects as trump ", _util.IsTrumpCard(discardCards[1]), true);
            Assert("No Trump detects as no trump ", _util.IsTrumpCard(discardCards[2]), false);
            // The test expects a jack of a non-trump suit to count as trump, since in a suit game
            // all four jacks are trumps.
            Assert("Jack of No Trump detects as trump ", _util.IsTrumpCard(discardCards[3]), true);
            Assert("1 matador with is detected as 1 matador", _util.AmountOfMatadors(discardCards), 1);
            
            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair <SUIT, int>(SUIT.CLUBS, 11));
            cards.Add(new KeyValuePair <SUIT, int>(SUIT.SPADES, 11));
            cards.Add(new KeyValuePair <SUIT, int>(SUIT.DIAMONDS, 11));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // With the clubs and spades jacks but no hearts jack, the unbroken run from the top is
            // two; the diamonds jack after the gap does not count.
            Assert("2 matador with is detected as 2 matador", _util.AmountOfMatadors(discardCards), 2);
            
            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 1));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // All four jacks plus the clubs ace are the top five trumps held in a row, giving 5.
            Assert("5 matador with is detected as 5 matador", _util.AmountOfMatadors(discardCards), 5);

            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 1));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // Without the clubs jack the count is against: the trumps missing above the highest
            // one held; the spades jack is second, so one is missing.
            Assert("1 matador against is detected as 1 matador", _util.AmountOfMatadors(discardCards), 1);
            
            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 10));
            
            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // The clubs ten sits below the four jacks and the ace, so five trumps are missing
            // above it.
            Assert("5 matador against is detected as 5 matador", _util.AmountOfMatadors(discardCards), 5);

            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 7));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // The clubs seven is the lowest trump, so all ten trumps above it are missing.
            Assert("10 matador against is detected as 10 matador", _util.AmountOfMatadors(discardCards), 10);

            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES, 7));
            
            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // A spades seven is no trump in a clubs game, so all eleven trumps count as missing.
            Assert("11 matador against is detected as 11 matador", _util.AmountOfMatadors(discardCards), 11);

            cards.Clear();
            discardCards.Clear();
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 7));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 8));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 9));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 10));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 12));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 13));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 1));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS, 11));
            cards.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 11));

            foreach (KeyValuePair<SUIT, int> cardinfo in cards)
            {
                IRegionObject card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(e => ((ClassicCard)e.GetData()).Suit.Equals(cardinfo.Key) && ((ClassicCard)e.GetData()).Rank.Equals(cardinfo.Value));
                if (card != null)
                    discardCards.Add(card);
            }

            // Holding all eleven trumps gives the largest possible run, 11.
            Assert("11 matador with is detected as 11 matador", _util.AmountOfMatadors(discardCards), 11);

            cards.Clear();
            discardCards.Clear();
        }

        /// <summary>
        /// Compares with object.Equals, so boxed ints and bools compare by value; the log line uses
        /// rich-text color tags, green for a match and red with the actual value otherwise.
        /// </summary>
        private static void Assert(string message, object value, object expected)
        {
            DebugConsole.Log("Test " + countOfTests + ": " + message + (value.Equals(expected) ? (" <color=green> yes</color>") : ("<color=red> no, instead gives: " + value + "</color>")));
            countOfTests++;
        }
    }
}
