/*
 * Static Hearts rules and scoring helpers for a card-game manager. GetPossibleCardsToPlay reads
 * the player's hand region and applies lead and follow-suit rules through GetValidCards;
 * HeartsBroken supplies the lead rule for hearts. Two pieces of static state are shared by every
 * caller: a cached hearts-broken flag, which only ResetHeartsBroken clears, and one can-follow
 * flag per suit. GetRankingForPlayer turns last-round points into rank values and needs exactly
 * four players, with points read from the point manager after the round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.IO;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Hearts
{
    public class HeartsUtil
    {
        /// <summary>
        /// Used as the region name passed to GetRegion to get a player's hand.
        /// </summary>
        private const string REGION_NAME_HAND = "hand";
        /// <summary>
        /// Matched against a region's Name in HeartsBroken, while the table is matched against its
        /// Id instead.
        /// </summary>
        private const string REGION_NAME_DISCARD_PILE = "discard-pile";
        private const string REGION_ID_TABLE = "table";
        
        /// <summary>
        /// Static, so it is shared across every game in the process; once set it stays true until
        /// ResetHeartsBroken is called.
        /// </summary>
        private static bool _heartsBroken;

        /// <summary>
        /// All four flags start true and change only through SetPlayersCanFollowSuit.
        /// </summary>
        private static bool _playerCanFollowHearts = true;
        private static bool _playerCanFollowDiamonds = true;
        private static bool _playersCanFollowClubs = true;
        private static bool _playerCanFollowSpades = true;

        public static bool CanPlayCard(ClassicCardGameManager ccgManager, CobraPlayer player, List<IRegionObject> tableCards,
            IRegionObject cardToCheck)
        {
            // Both tests must pass: the card is in the valid set, and no card already on the table
            // has the same owner Id as this card. This stops one owner from playing twice into the
            // same trick.
            return GetPossibleCardsToPlay(ccgManager, player, tableCards).Contains(cardToCheck) && tableCards.Count(value => value.GetOwner().Id() == cardToCheck.GetOwner().Id()) == 0;
        }
        
        public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager ccgManager, CobraPlayer player, List<IRegionObject> tableCards)
        {
            // Passes a null card, so the whole hand is checked and every table card is kept.
            return GetValidCards(ccgManager, player, tableCards, null, HeartsBroken(ccgManager));
        }

        private static List<IRegionObject> GetValidCards(ClassicCardGameManager ccgManager, CobraPlayer player,
            List<IRegionObject> originalTableCards, IRegionObject cardToCheck, bool hearts_broken)
        {
            // Copies the region's list so that adding cardToCheck below does not change the real
            // hand.
            List<IRegionObject> hand = new List<IRegionObject>(ccgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            List<IRegionObject> tableCards = new List<IRegionObject>();
            if (cardToCheck != null && !hand.Contains(cardToCheck))
            {
                hand.Add(cardToCheck);
            }
            foreach (IRegionObject cardOnTable in originalTableCards)
            {
                // Cards are compared by data Id, so a table card that is cardToCheck is left out
                // even if it is a different region object.
                if (cardToCheck == null || cardOnTable.GetData().Id != cardToCheck.GetData().Id)
                {
                    tableCards.Add(cardOnTable);
                }
            }
            
            // An empty table means this player leads; the lead rules below apply to every lead,
            // not just the first.
            if (tableCards.Count == 0)
            {
                // First move of the round
                // we should check if we are wirting the 2 of clubs
                var lists = hand.FindAll(x => ((ClassicCard)x.GetData()).Suit == SUIT.CLUBS && ((ClassicCard)x.GetData()).Rank == HeartsGame.STARTING_CARD_RANK);
                // Holding the starting club forces a lead with it, whether or not hearts are
                // broken.
                if (lists.Count > 0)
                {
                    return lists;
                }

                // If there are no 2 of clubs we check if we can lead with something besides hearts
                List<IRegionObject> leadCardsWithoutHearts = hand.FindAll(x => ((ClassicCard)x.GetData()).Suit != SUIT.HEARTS);
                // Hearts may lead once broken, or when the hand has nothing else; an empty hand
                // also returns here, as an empty list.
                if (hearts_broken || leadCardsWithoutHearts.Count == 0)
                {
                    return hand;
                }

                return leadCardsWithoutHearts;
            }
            // Check if we have the same suite as the first suite in the table
            List<IRegionObject> cardsOfSameSuite = hand.FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)tableCards[0].GetData()).Suit);
            if (cardsOfSameSuite.Count > 0)
            {
                return cardsOfSameSuite;
            }
            // Cannot follow suit, so any card in the hand may be played.
            return hand;
        }

        public static bool CanFollowLeadingSuit(List<IRegionObject> hand, SUIT leadingSuit)
        {
            // Returns false for an empty hand.
            List<IRegionObject> cardsOfLeadingSuit = hand.FindAll(x => ((ClassicCard)x.GetData()).Suit == leadingSuit);
            return cardsOfLeadingSuit.Count > 0;
        }

        public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT startSuit)
        {
            // Stays null if no card matches startSuit, including for an empty list.
            IRegionObject winningCard = null;
            foreach (IRegionObject currentCard in cards)
            {
                if (((ClassicCard)currentCard.GetData()).Suit != startSuit) continue;
                
                // Uses a strict greater-than, so if two cards have equal InternalValue the earlier
                // one in the list wins.
                if (IsCardHigher(currentCard, winningCard))
                {
                    winningCard = currentCard;
                }
            }

            return winningCard;
        }

        private static bool IsCardHigher(IRegionObject card1, IRegionObject card2)
        {
            // A null candidate never wins, and a null current best always loses.
            if (card1 == null) return false;
            
            if (card2 == null) return true;
            
            // Cards of different suits are never ranked above each other.
            if (((ClassicCard)card1.GetData()).Suit != ((ClassicCard)card2.GetData()).Suit)
            {
                return false;
            }

            return ((ClassicCard)card1.GetData()).InternalValue > ((ClassicCard)card2.GetData()).InternalValue;
        }

        public static bool HeartsBroken(ClassicCardGameManager ccgManager)
        {
            // The cached flag skips the region scan on later calls.
            if (_heartsBroken) return true;
            
            List<IRegion> regions = ccgManager.GetRegions();
            foreach (IRegion region in regions)
            {
                // A region counts if its Name is the discard pile or its Id is the table.
                if (region.GetData().Name != REGION_NAME_DISCARD_PILE && region.GetData().Id != REGION_ID_TABLE) continue;
                
                foreach (IRegionObject rObject in region.GetRegionObjectList())
                {
                    if (((ClassicCard)rObject.GetData()).Suit != SUIT.HEARTS) continue;
                    
                    // Logged once, since later calls return at the cached flag.
                    DebugConsole.Log("Hearts are now broken");
                    _heartsBroken = true;
                    return _heartsBroken;
                }
                
            }
            return false;
        }

        public static void ResetHeartsBroken()
        {
            _heartsBroken = false;
        }

        public static bool OnlyHeartsInHand(List<IRegionObject> cards)
        {
            // An empty list returns true.
            foreach (IRegionObject cardObj in cards)
            {
                if (((ClassicCard)cardObj.GetData()).Suit != SUIT.HEARTS)
                {
                    return false;
                }
            }
            return true;
        }
        
        public static PASS_DIRECTION GetCardPassingDirection(int roundCount)
        {
            // For example, round 5 gives 1, which passes LEFT, and round 4 gives 0, which also
            // falls to LEFT. C# remainder keeps the sign, so negative counts also reach the
            // default.
            roundCount%= 4;
            
            switch (roundCount)
            {
                case 1:
                    return PASS_DIRECTION.LEFT;
                case 2:
                    return PASS_DIRECTION.RIGHT;
                case 3:
                    return PASS_DIRECTION.OPPOSITE;
                default:
                    return PASS_DIRECTION.LEFT;
            }
        }

        /// <summary>
        /// If canFollow is left out, the suit is marked as one that players cannot follow; suits
        /// outside the four cases are ignored.
        /// </summary>
        public static void SetPlayersCanFollowSuit(SUIT suit, bool canFollow = false)
        {
            switch (suit)
            {
                case SUIT.HEARTS:
                    _playerCanFollowHearts = canFollow;
                    break;
                case SUIT.DIAMONDS:
                    _playerCanFollowDiamonds = canFollow;
                    break;
                case SUIT.CLUBS:
                    _playersCanFollowClubs = canFollow;
                    break;
                case SUIT.SPADES:
                    _playerCanFollowSpades = canFollow;
                    break;
            }
        }

        public static bool GetAllPlayersCanFollowSuit(SUIT suit)
        {
            switch (suit)
            {
                case SUIT.HEARTS:
                    return _playerCanFollowHearts;
                case SUIT.DIAMONDS:
                    return _playerCanFollowDiamonds;
                case SUIT.CLUBS:
                    return _playersCanFollowClubs;
                case SUIT.SPADES:
                    return _playerCanFollowSpades;
            }

            // Suits outside the four cases are reported as followable.
            return true;
        }

        /// <summary>
        /// only calling after round is over
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public static int GetRankingForPlayer(CobraPlayer player)
        {
            // Every index below assumes exactly four sorted scores, so any other room size returns
            // 0 first.
            if (GameManager.Singleton.CurrentRoom.Players.Count != 4) return 0;

            int points = GameManager.Singleton.PointManager.GetPointsLastRound(player);
            
            // The check is true when the highest last-round score equals 26.
            if (ShootingTheMoon())
            {
                List<int> rankingForMoon = new List<int>() {-3, -3, -3, 9};
                // FindIndex returns the first position holding the player's score. For points
                // {0,0,0,26}, the player with 26 is at index 3 and gets 9, and each player with 0
                // is at index 0 and gets -3.
                return rankingForMoon[GetPointsPlayers().FindIndex(x => x == points)];
            }

            // Algorithm described on the rule page
            if (IsSingleWinner())
            {
                if (AllScoresAreDifferent())
                {
                    List<int> rankingForAllDifferent = new List<int> {6, -1, -2, -3};
                    // Example: for points {2,5,8,11}, the player with 8 is at index 2 and gets -2.
                    return rankingForAllDifferent[GetPointsPlayers().FindIndex(x => x == points)];
                }
                if (MiddlePlayerScoresAreEqual())
                {
                    List<int> rankingForMiddleEqual = new List<int> { 6, -1, -1, -4 };
                    // Both tied middle scores are found at index 1, so each gets -1.
                    return rankingForMiddleEqual[GetPointsPlayers().FindIndex(x => x == points)];
                }
            }
            else
            {
                if (IsTwoWayTie())
                {
                    // Example: for {4,4,9,9}, each player with 9 is found at index 2 and gets -3;
                    // for {4,4,7,9}, they get 3, 3, -2 and -4.
                    List<int> rankingForTwoWayTie = LastPlayersScoresAreEqual() ? 
                        new List<int> { 3, 3, -3, -3 } : 
                        new List<int> { 3, 3, -2, -4 };
                       
                    return rankingForTwoWayTie[GetPointsPlayers().FindIndex(x => x == points)];
                }
                if (IsThreeWayTie())
                {
                    // Four equal scores also pass IsThreeWayTie, and since FindIndex returns index
                    // 0 for everyone, each player gets 2.
                    List<int> rankingForThreeWayTie = new List<int> {2, 2, 2, -6};
                    return rankingForThreeWayTie[GetPointsPlayers().FindIndex(x => x == points)];
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Players are skipped by reference equality with excluded. Scores are sorted ascending, so
        /// index 0 is the fewest points, and reverse flips the list to descending. Each call reads
        /// every player's points again from the point manager.
        /// </summary>
        private static List<int> GetPointsPlayers(CobraPlayer excluded = null, bool reverse = false) {
            List<int> points = new List<int>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (player == excluded) {
                    continue;
                }
                points.Add(GameManager.Singleton.PointManager.GetPointsLastRound(player));
            }
            points.Sort((x, y) => x.CompareTo(y));
            // lowest points wins
            if (reverse)
            {
                points.Reverse();
            }
            return points;
        }
        
        /// <summary>
        /// The 2 first player points are the same
        /// </summary>
        /// <returns></returns>
        private static bool IsTwoWayTie()
        {
            List<int> points = GetPointsPlayers();
            // Requires at least three scores.
            return points[0] == points[1] && points[0] != points[2];
        }

        /// <summary>
        /// // All 3 players points are the same
        /// </summary>
        /// <returns></returns>
        private static bool IsThreeWayTie()
        {
            List<int> points = GetPointsPlayers();
            return points[0] == points[1] && points[0] == points[2];
        }

        /// <summary>
        /// The 2 first player points are not equal. winner is the first player
        /// </summary>
        /// <returns></returns>
        private static bool IsSingleWinner()
        {
            List<int> points = GetPointsPlayers();
            // Because the list is sorted ascending, the lowest score is alone at index 0 whenever
            // this is true.
            return points[0] != points[1];
        }

        private static bool AllScoresAreDifferent()
        {
            List<int> points = GetPointsPlayers();
            return points[0] != points[1] && points[1] != points[2] && points[2] != points[3];
        }
        
        /// <summary>
        /// The 2 middle player points are the same
        /// </summary>
        /// <returns></returns>
        private static bool MiddlePlayerScoresAreEqual()
        {
            List<int> points = GetPointsPlayers();
            return points[1] == points[2];
        }
        
        /// <summary>
        /// The 2 last points are the same
        /// </summary>
        /// <returns></returns>
        private static bool LastPlayersScoresAreEqual()
        {
            List<int> points = GetPointsPlayers();
            return points[2] == points[3];
        }

        /// <summary>
        /// Call this when a round is over
        /// </summary>
        /// <returns></returns>
        private static bool ShootingTheMoon()
        {
            List<int> points = GetPointsPlayers();
            // Index 3 is the highest score, so this needs four players.
            return points[3] == 26;
        }

        public static string CardToString(IRegionObject card)
        {
            if (card == null) return "?♥";
            // The numeric rank is turned into a string, so only ranks 11, 12 and 13 are replaced
            // by letters; every other rank stays as digits.
            string value = ((ClassicCard)card.GetData()).Rank.ToString();
            SUIT suit = ((ClassicCard)card.GetData()).Suit;

            switch (value)
            {
                case "11":
                    value = "V";
                    break;
                case "12":
                    value = "D";
                    break;
                case "13":
                    value = "R";
                    break;
            }

            // Returns Unity rich-text color tags, black for clubs and spades and red for diamonds
            // and hearts.
            switch (suit)
            {
                case SUIT.CLUBS:
                    return "<color=black>" + value + "♣</color>";
                case SUIT.SPADES:
                    return "<color=black>" + value + "♠</color>";
                case SUIT.DIAMONDS:
                    return "<color=red>" + value + "♦</color>";
                case SUIT.HEARTS:
                    return "<color=red>" + value + "♥</color>";
            }

            // Reached for any suit outside the four cases, giving the same text as a null card.
            return "?♥";
        }
    }
}
