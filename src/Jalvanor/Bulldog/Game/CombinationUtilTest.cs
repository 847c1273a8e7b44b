/*
 * Runs a fixed series of checks against the CombinationUtil card-combination helpers, using card
 * objects taken from a game manager's deck region. Each case works the same way. Test fills a list
 * of suit/rank pairs and, for each pair, looks up the first matching card in the region named by
 * REGION_ID_DECK. It passes the cards it found to one helper and hands the result and the expected
 * value to Assert. It then clears both lists before the next case. Assert writes one numbered line
 * per check through DebugConsole and advances the shared static counter countOfTests. A mismatch
 * throws nothing and returns nothing; it only changes the logged text.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game
{
    /// <summary>
    /// The class holds state only in countOfTests, so test numbers keep rising across repeated
    /// calls to Test within one run of the program.
    /// </summary>
    public static class CombinationUtilTest
    {
        #region Members

        /// <summary>
        /// Id passed to ccgManager.GetRegion for every lookup. It is a public, non-readonly static,
        /// so any code that assigns it before Test runs changes which region every case reads its
        /// cards from.
        /// </summary>
        public static string REGION_ID_DECK = "deck";

        /// <summary>
        /// Number printed before each message. It starts at 1, only Assert increments it, and it is
        /// never reset. Test makes 30 checks, so two calls to Test number them 1 to 60.
        /// </summary>
        private static int countOfTests = 1;

        #endregion

        #region Public / Protected Methods

        /// <summary>
        /// Requires that ccgManager already holds a region with id REGION_ID_DECK whose objects
        /// carry ClassicCard data with the suits and ranks used below. A card that cannot be found
        /// is skipped, so the helper then sees fewer cards than the case lists and the logged
        /// result may differ from the expectation. The cases run in a fixed order and share the two
        /// lists declared here, which is why every case ends by clearing both.
        /// </summary>
        public static void Test(ClassicCardGameManager ccgManager)
        {
            // Cards handed to the helper under test. It is refilled for each case in the same
            // order as cardinfo, minus any pair that had no matching card.
            var regionObjects = new List<IRegionObject>();
            // This is a list of pairs rather than a dictionary keyed by suit because one suit
            // appears with several ranks, and in the eighteen-card-run case the very same pair
            // appears twice. The int is compared with ClassicCard.Rank.
            var cardinfo = new List<KeyValuePair<SUIT, int>>();
            
            //TEST FLUSH
                
            // This should return true  
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            // Each pass searches the whole region list again with List.Find, which returns the
            // first object whose card matches both suit and rank, or null when none does. Repeated
            // pairs in cardinfo therefore resolve to the same object.
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                // The anonymous delegate captures the loop variable cardinfo1. Find calls it at
                // once within this iteration, so each search uses the pair of the current pass.
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        // GetData is cast to ClassicCard for each candidate. An object in the
                        // region whose data is not a ClassicCard makes the cast throw
                        // InvalidCastException, and no try block in Test catches it. Because &&
                        // short-circuits, the rank cast and comparison run only when the suit
                        // already matched.
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                // A missing card is dropped without any log line, so a deck lacking one of these
                // cards still produces a result, just for a smaller hand.
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // Four diamonds, ranks 4 to 7, all share the suit DIAMONDS, so AreAllOfSameSuit is
            // expected to return true. Assert compares the boxed bools with Equals.
            Assert("Flush detects as flush: ", CombinationUtil.AreAllOfSameSuit(regionObjects), true);
            // Both lists are reset so the next case starts from an empty hand. Without this, the
            // next pairs would be appended to these four cards.
            cardinfo.Clear();
            regionObjects.Clear();
            
            // This should return false  
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            // The single clubs card is what should make the suit check fail: four diamonds plus
            // one club.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS, 7 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                // Each case repeats this lookup word for word. Changing how cards are matched
                // means changing every copy in this method.
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("noFlush detects as noFlush: ", CombinationUtil.AreAllOfSameSuit(regionObjects), false);
            cardinfo.Clear();
            // After this clear, regionObjects is empty. The next check passes that empty list
            // straight to CountOfFollowingCards with an expected count of 0, and no lookup runs
            // for it.
            regionObjects.Clear();
            
            //TEST FOLLOWERS
                
            //should return 0  
            Assert("0 cards detects as 0 followingCards: ", CombinationUtil.CountOfFollowingCards(regionObjects), 0);

            //should return 4 (4 out of 4 followers)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // Ranks 4, 5, 6 and 7 each step up by one, so the expected count of consecutive ranks
            // is all 4.
            Assert("Following 4 out of 4 gives? ", CombinationUtil.CountOfFollowingCards(regionObjects), 4);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return 2 (2 out of 3 followers)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            // Rank 5 is left out, so 4 stands alone and 6, 7 form the only consecutive stretch.
            // That is why 2 is expected rather than 3.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                // Only the three listed ranks are looked up, so the hand holds three cards even if
                // the deck also has a diamond 5.
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("Following 2 out of 3 gives 2? ", CombinationUtil.CountOfFollowingCards(regionObjects), 2);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return 4 (4 out of 5 followers)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            // The 9 follows a gap after 7 (there is no 8), so only 4 to 7 count and the expected
            // result is 4 of the 5 cards.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 9 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("Following 4 out of 5 gives 4? ", CombinationUtil.CountOfFollowingCards(regionObjects), 4);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return 7 (7 out of 7 followers)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 8 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 9 ));
            // Seven unbroken ranks, 4 through 10. The check expects all 7, more than the five
            // cards of the straight cases below.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 10 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("Following 7 out of 7 gives: ", CombinationUtil.CountOfFollowingCards(regionObjects), 7);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return Straight detects as Straight? True (Following 5 out of 5)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            // Exactly five consecutive ranks, 4 to 8, make the hand IsStraight is expected to
            // accept.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 8 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // IsStraight receives five cards here. The negative case below uses six, so the two
            // cases differ in both length and continuity.
            Assert("Straight detects as Straight? ", CombinationUtil.IsStraight(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return NoStraight detects as noStraight? True (Following 4 out of 6)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 7 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 9 ));
            // Six cards with a gap between 7 and 9. The longest stretch is 4 to 7 (four cards),
            // and IsStraight is expected to return false for this hand.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 10 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("NoStraight detects as noStraight? ", CombinationUtil.IsStraight(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();

            //should return pair detects as pair? True (2 cards of the same rank)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            // Rank 4 in two suits. Because the suits differ, the two lookups find distinct deck
            // objects rather than the same card twice.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("Pair detects as Pair? ", CombinationUtil.IsPair(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return noPair detects as noPair? True (2 cards not of the same rank)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            // The two ranks differ by one (4 and 5), giving IsPair a two-card hand that should not
            // match.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("noPair detects as noPair? ", CombinationUtil.IsPair(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return True (3 cards of the same rank)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            // Three suits of rank 4 form the three-card hand expected to pass IsThreeOfAKind.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("3ofakind detects as 3ofakind? ", CombinationUtil.IsThreeOfAKind(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return False (2 cards of same rank, 1 not)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            // Only the third card changes rank (to 5), leaving a pair, which IsThreeOfAKind is
            // expected to reject.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("no3ofakind detects as no3ofakind? ", CombinationUtil.IsThreeOfAKind(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return True (4 cards of the same rank)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            // All four suits of rank 4, the only way to hold four cards of one rank with distinct
            // deck objects.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 4 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("4ofakind detects as 4ofakind? ", CombinationUtil.IsFourOfAKind(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return False (3 cards of the same rank, 1 not)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            // Three 4s and one 5. That single card off rank is expected to make IsFourOfAKind
            // false.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("no4ofakind detects as no4ofakind? ", CombinationUtil.IsFourOfAKind(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return True (4 cards with at least 1 pair)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            // Ranks 4, 4, 6 and 5 put the pair among four cards, unlike the two-card IsPair cases,
            // so ContainsPair is expected to find it inside a larger hand.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsAPair detects as containsAPair? ", CombinationUtil.ContainsPair(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return False (4 cards with no pairs)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3 ));
            // Ranks 3, 4, 6 and 5 are all different, so no two cards share a rank and ContainsPair
            // is expected to return false.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsNoPair detects as containsNoPair? ", CombinationUtil.ContainsPair(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return True (3 of a kind within 4)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            // Three 4s plus a 5, so the triple sits inside a four-card hand.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsA3oak detects as containsA3oak? ", CombinationUtil.ContainsThreeOfAKind(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return False (no 3 of a kind within 4)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 6 ));
            // The same all-distinct hand (3, 4, 6, 5) as the no-pair case, here expected to hold
            // no three of a kind.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsNo3oak detects as containsNo3oak? ", CombinationUtil.ContainsThreeOfAKind(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return True (4 of a kind within 5)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 4 ));
            // Four 4s plus the hearts 5. Hearts appears twice but with different ranks, so both
            // lookups find distinct cards.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 5 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsA4oak detects as containsA4oak? ", CombinationUtil.ContainsFourOfAKind(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return False (3 of a kind within 5)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 4 ));
            // Three 4s with a 3 and a 6, one card short of four of a kind, so false is expected.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 6 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("containsNoPair detects as containsNoPair? ", CombinationUtil.ContainsFourOfAKind(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            //should return 2 (2 pairs in 4 cardinfos)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            // Two 4s and two 6s. Each rank contributes one pair, so AmountOfPairs is expected to
            // return 2.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 6 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("2 pairs in 4 cards gives 2 pairs? ", CombinationUtil.AmountOfPairs(regionObjects), 2);
            cardinfo.Clear();
            regionObjects.Clear();

            //should return 3 (3 of a kind in 4 cardinfos)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            // Three 4s (clubs, spades, hearts) and a 6. Choosing 2 of the 3 fours gives 3 distinct
            // pairs (clubs-spades, clubs-hearts, spades-hearts), which is the expected 3; the lone
            // 6 adds none.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 4 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // The expectation counts every two-card combination of equal rank, as traced above,
            // which is why a three of a kind is logged as 3 pairs.
            Assert("3 of a kind in 4 cards gives 3 pairs? ", CombinationUtil.AmountOfPairs(regionObjects), 3);
            cardinfo.Clear();
            regionObjects.Clear();
            
            // should return true (4 followingcards)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 5 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            // Ranks 4, 5, 6 and 7 in mixed suits, unlike the diamond-only follower cases. Every
            // rank is next to another in the hand, so AreAllSequentialCards is expected to return
            // true.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 7 ));

            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("onlyFollowingCards detects as onlyFollwingCards? ", CombinationUtil.AreAllSequentialCards(regionObjects), true);
            cardinfo.Clear();
            regionObjects.Clear();
            
            // should return false (not all followingcards)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 4 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 5 ));
            // Replacing the 6 with an 8 leaves 4, 5 and 7, 8 with a gap at 6, so the hand is
            // expected not to be all sequential. The cards are also out of rank order (8 before
            // 7).
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 8 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 7 ));

            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("Not onlyFollowingCards detects as not onlyFollwingCards? ", CombinationUtil.AreAllSequentialCards(regionObjects), false);
            cardinfo.Clear();
            regionObjects.Clear();
            
            // should return 6 (2 runs of 3)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 8 ));
            // Two 6s, a 7 and an 8 form the run 6-7-8, and either 6 can start it. That gives 2
            // runs of 3 cards, so 2 × 3 = 6 is expected.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 7 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // The second argument is 3 here and in every following runs case.
            Assert("2 combinations of runs of 3 gives 6 as AmountOfCardsInAllRuns?", CombinationUtil.AmountOfCardsInAllRuns(regionObjects,3), 6);
            cardinfo.Clear();
            regionObjects.Clear();

            // should return 18 (6 runs of 3)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 6 ));
            // This pair repeats the clubs 6 from two lines above. Find returns the same first
            // match both times, so the same deck object is added twice and the hand holds three
            // entries of rank 6.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 7 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 8 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 8 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // The entries are 6, 6, 6, 7, 8, 8. Three choices of 6 times one 7 times two choices
            // of 8 give 3 × 1 × 2 = 6 runs of 3 cards, so 6 × 3 = 18 is expected.
            Assert("6 combinations of runs of 3 gives 18 as AmountOfCardsInAllRuns: ", CombinationUtil.AmountOfCardsInAllRuns(regionObjects,3), 18);
            cardinfo.Clear();
            regionObjects.Clear();

            // should return 6 (1 run of 6)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 6 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 7 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 8 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 9 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 10 ));
            // Six consecutive ranks, 6 to 11, one card each, still queried with 3.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 11 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            // The expected value is 6, the card count, not 12, the total of the four 3-card
            // windows (6-8, 7-9, 8-10, 9-11). The expectation treats the whole stretch as one run
            // of its six cards.
            Assert("1 combination of runs of 6 gives 6 as AmountOfCardsInAllRuns: ", CombinationUtil.AmountOfCardsInAllRuns(regionObjects,3), 6);
            cardinfo.Clear();
            regionObjects.Clear();

            // should return 3 (1 runs of 3 with one king in the run)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 11 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 12 ));
            // Ranks 11, 12 and 13 end at 13, which the case's own note calls a king. The run is
            // expected to count its 3 cards.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 13 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("1 combination of runs (with a king in the run) of 3 gives 3 as AmountOfCardsInAllRuns: ", CombinationUtil.AmountOfCardsInAllRuns(regionObjects,3), 3);
            cardinfo.Clear();
            regionObjects.Clear();
            
            // should return 3 (1 run of 3)
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 9 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.HEARTS , 11 ));
            // The cards are added as 9, 11, 10, 13, out of rank order. 9-10-11 is the only run of
            // 3, and the 13 stands apart after the gap at 12, so 3 is expected.
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.CLUBS , 10 ));
            cardinfo.Add(new KeyValuePair<SUIT, int>(SUIT.SPADES , 13 ));
            foreach(KeyValuePair<SUIT, int> cardinfo1 in cardinfo)
            {
                IRegionObject Card = ccgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Find(
                    delegate (JalvaNor.Cobra.Game.View.RegionObject.IRegionObject x)
                    {
                        return (((ClassicCard)x.GetData()).Suit.Equals(cardinfo1.Key)) && (((ClassicCard)x.GetData()).Rank.Equals(cardinfo1.Value));
                    });
                if (Card != null)
                    regionObjects.Add(Card);
            }
            Assert("1 combination of runs of 3 (with a king out of the run) gives 3 as AmountOfCardsInAllRuns: ", CombinationUtil.AmountOfCardsInAllRuns(regionObjects,3), 3);
            cardinfo.Clear();
            // Both lists end empty. They are locals, so nothing carries into a later call except
            // countOfTests.
            regionObjects.Clear();


        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Logs one numbered line per check. value.Equals(expected) uses the runtime type's
        /// equality on the boxed values, so an int result only matches an int expectation: a boxed
        /// long 4 would not equal a boxed int 4. A null value throws NullReferenceException before
        /// anything is logged.
        /// </summary>
        private static void Assert(string message, object value, object expected)
        {
            // The green or red color tags are markup embedded in the logged string. On a mismatch,
            // the actual value is appended through its ToString so the log shows what the helper
            // returned.
            DebugConsole.Log("Test "+countOfTests+": "+message +(value.Equals(expected) ? "<color=green>yes</color>" : "<color=red>no, instead gives: " + value + "</color>"));
            // Incremented after logging, so each message carries the number it was logged under,
            // starting at 1.
            countOfTests++;
        }


        #endregion
    }
}
