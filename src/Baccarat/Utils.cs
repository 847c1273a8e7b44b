/*
 * Card-game helpers built on one static ClassicCardGameManager, which must be assigned to
 * ccgManager before any method that reads regions or players is called. They order the deal around
 * the table starting after the dealer, decide a trick's winner by suit and trump, and filter a
 * hand down to the cards that follow the lead suit. They also count cards and tricks from region
 * contents and wrap iTween movement and scaling. EnableCardsPlaying connects to the play rules
 * through the AdjustPossibleCardsToPlay callback, which it invokes only when play is enabled.
 */
using System;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.View.Region;
using System.Linq;
using JalvaNor.Cobra.Game.Model;

namespace Baccarat
{
    public static class Utils
    {
        /// <summary>
        /// Shared by every lookup here; each region or player access goes through it.
        /// </summary>
        public static ClassicCardGameManager ccgManager;

        /// <summary>
        /// Optional hook, invoked only when cards are enabled; if it is null the call is skipped.
        /// </summary>
        public static Action AdjustPossibleCardsToPlay;

        /// <summary>
        /// Gets the names of DealerRegions in order
        /// </summary>
        /// <returns>List of region names. First is the first one who gets dealt a card.</returns>
        public static List<string> GetDealRegions(string regionId)
        {
            List<string> dealRegions = new List<string>();

            // counter stays 0 until the dealer is reached, then counts the dealer as 1 plus one
            // for each region added. counter2 counts passes over the player list.
            int counter = 0;
            int counter2 = 0;

            // Passes wrap around the list, so the order runs from the player after the dealer back
            // round to the dealer. Example: players A, B, C, D with dealer B: the first pass adds
            // C and D, the second adds A and B and stops when counter reaches 5, giving C, D, A,
            // B.
            while (counter <= ccgManager.Room.Players.Count)
            {
                foreach (CobraPlayer player in ccgManager.Room.Players)
                {
                    if (counter != 0)
                    {
                        counter++;
                        dealRegions.Add(ccgManager.GetRegion(player, regionId).GetData().Id);
                    }
                    else
                    {
                        if (player.Id() == ccgManager.Dealer.Id())
                        {
                            counter++;
                        }
                    }

                    if (counter > ccgManager.Room.Players.Count)
                    {
                        break;
                    }
                }

                // After four passes the loop gives up; if the dealer's Id is never matched, the
                // list stays empty.
                counter2++;
                // to troubleshoot a rare bug where cards are sometimes dealt to the player currently biding
                if (counter2 > 3)
                {
                    DebugConsole.LogWarning("Not all deal regions we're found, only " + dealRegions.Count + " with counter " + counter);
                    break;
                }
            }

            return dealRegions;
        }

        /// <summary>
        /// Get the winning card of the given collection
        /// </summary>
        /// <param name="cards">The collection of card objects</param>
        /// <param name="trump">The suit which is the trump</param>
        public static IRegionObject GetWinningCard(List<IRegionObject> cards, SUIT trump)
        {
            IRegionObject highestCard = null;
            ClassicCard highestCardData = null;

            // Set once the first trump appears; from then on only trumps can take over the lead.
            bool hasWinningSuit = false;

            foreach (IRegionObject card in cards)
            {
                ClassicCard currentCardData = (ClassicCard)card.GetData();

                if (currentCardData.Suit == trump)
                {
                    hasWinningSuit = true;
                }

                // The first card always becomes the provisional winner, and an empty list returns
                // null. A later card replaces the winner only if IsHigherCard says it beats it,
                // and once a trump has appeared only trumps are tried. Example with hearts as
                // trump: a spade lead, then a higher spade, then a low heart; the heart wins
                // because a trump beats any card of another suit.
                if (highestCardData == null || ((hasWinningSuit && currentCardData.Suit == trump) || !hasWinningSuit) && IsHigherCard(currentCardData, highestCardData, trump))
                {
                    highestCard = card;
                    highestCardData = currentCardData;
                }
            }

            return highestCard;
        }

        /// <summary>
        /// Gets the highest card by comparing them with each other
        /// </summary>
        /// <returns><c>true</c>, card1 is higher then card2 <c>false</c>, card2 is higher then card1.</returns>
        /// <param name="card1">Card.</param>
        /// <param name="card2">Card.</param>
        /// <param name="trump">Trump.</param>
        public static bool IsHigherCard(ClassicCard card1, ClassicCard card2, SUIT trump)
        {
            // With different suits, card1 wins only by being trump, so a card that neither follows
            // suit nor trumps never wins; with no trump suit it always loses.
            if (card1.Suit != card2.Suit)
            {
                if (trump == SUIT.NONE)
                {
                    return false;
                }

                return card1.Suit == trump;
            }
            else
            {
                // With the same suit, the higher Value wins. Rank breaks the tie only when both
                // Values are 0; any other tie returns false.
                return card1.Value > card2.Value || (card1.Value == 0 && card2.Value == 0 && card1.Rank > card2.Rank);
            }
        }

        /// <summary>
        /// Enable/ Disable cards playing.
        /// Will really enable/disable cards playing,
        /// but will also enable/disable dropTarget of possible cards
        /// </summary>
        public static void EnableCardsPlaying(bool enable)
        {
            // activate droppin in general
            ccgManager.GetRegion("table").GetData().CanDropCards = enable;

            
            // Only enabling refreshes the playable cards; disabling just blocks drops onto the
            // table.
            if (enable)
            {
                // and dropping possible cards
                if(AdjustPossibleCardsToPlay != null)
                    AdjustPossibleCardsToPlay();
                 
            }
        }

        public static bool CanPlayCard(CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck)
        {
            // True only when exactly one card with the candidate's Id passes the follow-suit
            // filter.
            return GetValidCards(player, tableCards, cardToCheck).Count(value => value.GetData().Id == cardToCheck.GetData().Id) == 1;
        }

        public static List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, List<IRegionObject> tableCards)
        {
            return GetValidCards(player, tableCards, null);
        }

        private static List<IRegionObject> GetValidCards(CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck)
        {
            List<IRegionObject> validCards = new List<IRegionObject>();

            List<IRegionObject> playerCards = new List<IRegionObject>();


            // make a copy of the actual list
            foreach (IRegionObject card in ccgManager.GetRegion(player, "hand").GetRegionObjectList())
            {
                playerCards.Add(card);
            }
            

            // add a card to the player's list
            // can be used for checking if a card must be added to the table or picked up
            if (cardToCheck != null && !playerCards.Contains(cardToCheck))
            {
                playerCards.Add(cardToCheck);
            }

            // return all cards if no cards on table
            // needed to prevent exceptions further on
            if (tableCards.Count == 0)
            {
                return playerCards;
            }

            // The first card on the table sets the lead suit, and the added candidate counts as
            // part of the hand when looking for that suit.
            ClassicCard tableLeadCard = (ClassicCard)tableCards[0].GetData();
            bool hasLeadCard = false;


            // Check if card of lead suit is in hand
            foreach(IRegionObject playerCard in playerCards)
            {
                ClassicCard currentCard = (ClassicCard)playerCard.GetData();

                if(currentCard.Suit == tableLeadCard.Suit)
                {
                    hasLeadCard = true;
                }
            }

            foreach (IRegionObject playerCard in playerCards)
            {
                ClassicCard currentCard = (ClassicCard)playerCard.GetData();

                // Follow suit: if the hand holds any card of the lead suit, only those are valid;
                // if it holds none, every card is valid. Trump plays no part here.
                if (hasLeadCard && currentCard.Suit == tableLeadCard.Suit || !hasLeadCard)
                {
                    validCards.Add(playerCard);
                }
            }

            return validCards;
        }

        /// <summary>
        /// Each count helper casts every object's data to ClassicCard, so a list holding a non-card
        /// object throws InvalidCastException.
        /// </summary>
        public static int CountCardsOfSuit(List<IRegionObject> cards, SUIT suit)
        {
            int result = 0;

            foreach (IRegionObject card in cards)
            {
                if (((ClassicCard)card.GetData()).Suit == suit)
                {
                    result++;
                }
            }

            return result;
        }

        public static int CountCardsOfRank(List<IRegionObject> cards, int rank)
        {
            int result = 0;

            foreach (IRegionObject card in cards)
            {
                if (((ClassicCard)card.GetData()).Rank == rank)
                {
                    result++;
                }
            }

            return result;
        }

        public static int CountCardsOfSuitAndRank(List<IRegionObject> cards, SUIT suit, int rank)
        {
            int result = 0;

            foreach (IRegionObject card in cards)
            {
                if (((ClassicCard)card.GetData()).Suit == suit && ((ClassicCard)card.GetData()).Rank == rank)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// A team's tricks are the sum of each member's own discard pile count.
        /// </summary>
        public static int CountTeamTricks(Team t)
        {
            int result = 0;

            foreach(var member in t.MemberList)
            {
                result += CountPlayerTricks(member.Player);
            }

            return result;
        }

        public static int CountPlayerTricks(CobraPlayer p)
        {
            // Integer division at four cards per trick: a pile of 10 cards counts as 2 tricks.
            return ccgManager.GetRegion(p, "discard-pile").GetRegionObjectList().Count / 4;
        }

        public static void MoveTo(GameObject obj, Vector3 pos, float delay, float duration)
        {
            // Convenience overload that moves in world space, with isLocal false.
            MoveTo(obj, pos, delay, duration, false);
        }

        public static void MoveTo(this GameObject obj, Vector3 pos, float delay, float duration, bool isLocal)
        {
            // Starts fast and slows down (easeOutExpo), begins after delay seconds and lasts
            // duration seconds.
            iTween.MoveTo(obj, iTween.Hash("easeType", "easeOutExpo", "time", duration, "position", pos, "islocal", isLocal, "delay", delay));
        }

        public static void ScaleTo(this GameObject obj, Vector3 scale, float delay, float duration)
        {
            iTween.ScaleTo(obj, iTween.Hash("easeType", "easeOutExpo", "time", duration, "scale", scale, "delay", delay));
        }

        public static void ScaleFrom(GameObject obj, Vector3 scale, float delay, float duration)
        {
            // Animates from the given scale back to the object's current scale, using easeInExpo
            // so the motion speeds up toward the end.
            iTween.ScaleFrom(obj, iTween.Hash("easeType", "easeInExpo", "time", duration, "scale", scale, "delay", delay));
        }
    }
}
