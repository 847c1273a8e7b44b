/*
 * Static helpers for the Michigan card game that read the card regions held by a CardGameManager.
 * Hands are found by the region name "hand", table regions by name or by an id containing the
 * table prefix, and the widow by its exact id. The helpers classify a card as a stop card or as
 * one of four boodle cards, and judge from hand sizes whether the game is still early. They also
 * pick cards to play: the lowest card of each suit, and then among those the one whose suit is
 * most plentiful in the hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Michigan
{
    public class MichiganUtil
    {
        /** Widow player name */
        public const string WIDOW_PLAYER = "player-widow";

        /** Region card table name */
        public const string TABLE_REGION_PLAYER_NAME = "card-table-region";

        /** Region card table player id */
        public const string TABLE_REGION_PLAYER_ID = "card-table-region-player-";

        /** Player hand id */
        public const string PLAYER_HAND = "hand";

        /// <summary>
        /// These are the results of IsBoodleCard, and NO_BOODLE is returned for every other card.
        /// </summary>
        public const string ACE_HEARTS_BOODLE = "ace-hearts-boodle";
        public const string KING_CLUBS_BOODLE = "king-clubs-boodle";
        public const string QUEEN_DIAMONDS_BOODLE = "queen-diamonds-boodle";
        public const string JACK_SPADES_BOODLE = "jack-spades-boodle";
        public const string NO_BOODLE = "no-boodle";
        
        /// <summary>
        /// A card is a stop card when its InternalValue is 13, or when the same-suit card one
        /// InternalValue higher already lies in a table region. When checkWidowPlayer is true, the
        /// widow region is searched as well. For example, a 7 of hearts stops if the 8 of hearts is
        /// found there.
        /// </summary>
        public static bool IsStopCard(CardGameManager cgManager, IRegionObject card, bool checkWidowPlayer = true)
        {
            List<IRegionObject> playedCardsInGame = new List<IRegionObject>();
            ClassicCard clickCard = (ClassicCard) card.GetData();
            if (clickCard.InternalValue == 13)
                return true;

            foreach (IRegion region in cgManager.GetRegions())
            {
                if (checkWidowPlayer)
                {
                    // Table regions match when their id contains the table prefix, while the widow
                    // matches only by its exact id.
                    if (region.GetData().Id.Contains(TABLE_REGION_PLAYER_ID) || region.GetData().Id.Equals(WIDOW_PLAYER))
                    {
                        playedCardsInGame.AddRange(region.GetRegionObjectList());
                    }
                }
                else
                {
                    if (region.GetData().Id.Contains(TABLE_REGION_PLAYER_ID))
                    {
                        playedCardsInGame.AddRange(region.GetRegionObjectList());
                    }
                }
            }

            List<IRegionObject> list = playedCardsInGame.FindAll(x =>
            {
                ClassicCard c = (ClassicCard) x.GetData();
                return c.Suit == clickCard.Suit && c.InternalValue == clickCard.InternalValue + 1;
            });

            return list.Count > 0;
        }

        /// <summary>
        /// This matches on Rank, not InternalValue, so the result depends on Rank numbering alone.
        /// </summary>
        public static string IsBoodleCard(IRegionObject card)
        {
            ClassicCard c = (ClassicCard) card.GetData();
            if (c.Rank == 1 && c.Suit == SUIT.HEARTS)
            {
                return ACE_HEARTS_BOODLE;
            }

            if (c.Rank == 13 && c.Suit == SUIT.CLUBS)
            {
                return KING_CLUBS_BOODLE;
            }

            if (c.Rank == 12 && c.Suit == SUIT.DIAMONDS)
            {
                return QUEEN_DIAMONDS_BOODLE;
            }

            if (c.Rank == 11 && c.Suit == SUIT.SPADES)
            {
                return JACK_SPADES_BOODLE;
            }

            return NO_BOODLE;
        }

        /// <summary>
        /// At least one hand region is needed, because totalPlayers is used as a divisor and
        /// integer division by zero throws.
        /// </summary>
        public static bool IsGameInTheStartingPhase(CardGameManager cgManager)
        {
            int totalCardsInHands = 0;
            int smallestAmountOfCardsInHand = 52;
            int totalPlayers = 0;
            cgManager.GetRegions().FindAll(x => x.GetData().Name != null && x.GetData().Name.Equals(PLAYER_HAND)).ForEach(value =>
            {
                int count = cgManager.GetRegion(value.GetData().Id).GetRegionObjectList().Count;
                if (smallestAmountOfCardsInHand > count)
                {
                    smallestAmountOfCardsInHand = count;
                }
                totalCardsInHands += cgManager.GetRegion(value.GetData().Id).GetRegionObjectList().Count;
                totalPlayers++;
            });
            // All divisions are integer divisions. With four hands of 13 cards, the average 13
            // exceeds 52/5/2 = 5, so the result is true. With four hands of 4 cards, 4 > 5 fails
            // and the smallest hand gives 4 > 52/4/3 = 4, which also fails, so the result is
            // false.
            return totalCardsInHands / totalPlayers > 52 / (totalPlayers + 1) / 2 || smallestAmountOfCardsInHand > 52 / totalPlayers / 3;
        }

        /// <summary>
        /// Returns at most one card per suit, the lowest of each, in the order clubs, diamonds,
        /// hearts, spades. Suits absent from the hand are skipped.
        /// </summary>
        public static List<IRegionObject> GetPossibleCardsToPlay(List<IRegionObject> hand)
        {
            List<IRegionObject> list = new List<IRegionObject>();
            IEnumerable<SUIT> suits = new List<SUIT> {SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES};
            IRegionObject temp = null;

            foreach (SUIT suit in suits)
            {
                temp = GetLowestCardOfSuit(hand, suit);
                if (temp != null)
                {
                    list.Add(temp);
                    temp = null;
                }
            }

            return list;
        }

        public static IRegionObject GetLowestCardOfSuit(List<IRegionObject> hand, SUIT suit)
        {
            List<IRegionObject> z = hand.FindAll(value => ((ClassicCard) value.GetData()).Suit == suit);
            // OrderBy is stable, so equal InternalValues keep their hand order. FirstOrDefault
            // gives null when the suit is absent.
            IOrderedEnumerable<IRegionObject> x = from value in z orderby((ClassicCard) value.GetData()).InternalValue select value;

            return x.FirstOrDefault();
        }

        public static List<IRegionObject> GetPlayerHand(CardGameManager cgManager, CobraPlayer player)
        {
            // Finds the player's hand region, then fetches the region again by that region's id
            // and returns its object list.
            IRegion tempRegion = cgManager.GetRegion(player, PLAYER_HAND);
            return cgManager.GetRegion(tempRegion.GetData().Id).GetRegionObjectList();
        }

        public static List<IRegionObject> GetPlayedCards(CardGameManager cgManager)
        {
            List<IRegionObject> playedCards = new List<IRegionObject>();

            // Unlike IsStopCard, table regions here are matched by their name, and the widow is
            // not included.
            cgManager.GetRegions().FindAll(value => value.GetData().Name != null && value.GetData().Name.Equals(TABLE_REGION_PLAYER_NAME))
                .ForEach(cards => { playedCards.AddRange(cgManager.GetRegion(cards.GetData().Id).GetRegionObjectList()); });

            return playedCards;
        }

        public static int GetNumberOfPlayersInGame(CardGameManager cgManager)
        {
            // Counts the regions named "hand" and subtracts one, so the result is one less than
            // the number of hand regions.
            return cgManager.GetRegions().FindAll(value => value.GetData().Name != null && value.GetData().Name.Equals(PLAYER_HAND)).Count - 1;
        }

        public static List<IRegionObject> GetCardsWithSuit(List<IRegionObject> cards, SUIT suit)
        {
            return cards.FindAll(value => ((ClassicCard) value.GetData()).Suit == suit);
        }

        public static IRegionObject GetLowestCard(List<IRegionObject> cards)
        {
            // Gives null for an empty list, and ties keep their list order.
            IOrderedEnumerable<IRegionObject> x = from value in cards orderby((ClassicCard) value.GetData()).InternalValue select value;
            return x.FirstOrDefault();
        }

        public static int GetNumberOfRanksInBetween(IRegionObject card1, IRegionObject card2)
        {
            // When card1 is not lower, this returns card1 minus card2 by InternalValue. When card1
            // is lower, the gap is doubled, so 8 and 5 give 3 while 5 and 8 give 6.
            int distance = ((ClassicCard) card1.GetData()).InternalValue - ((ClassicCard) card2.GetData()).InternalValue;
            if (distance < 0)
            {
                distance = 2 * -distance; // Lower card
            }

            return distance;
        }

        /// <summary>
        /// Returns the candidate whose suit has the most cards in the hand. On a tie, the strict
        /// comparison keeps the earlier candidate. Null comes back when possibleCard is empty or no
        /// candidate's suit appears in the hand.
        /// </summary>
        public static IRegionObject GetCardWithMostAmountOfSuitCards(List<IRegionObject> hand, List<IRegionObject> possibleCard)
        {
            IRegionObject highestCard = null;
            int highestCount = 0;
            foreach (IRegionObject card in possibleCard)
            {
                int count = GetCardsWithSuit(hand, ((ClassicCard) card.GetData()).Suit).Count;

                if (count <= highestCount)
                    continue;

                highestCard = card;
                highestCount = count;
            }
            return highestCard;
        }
    }
}
