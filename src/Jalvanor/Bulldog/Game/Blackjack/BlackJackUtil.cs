/*
 * Scores blackjack hands from lists of region objects whose data are ClassicCard, and compares a
 * player hand with the dealer hand. BlackjackGame uses GetValue for turn decisions and scoring,
 * DealerShouldStand for both the dealer and automated players, and GetGameValue for round points.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Blackjack
{
    public class BlackjackUtil
    {
        /// <summary>
        /// Returns the hand total, or 0 for an empty list. Every object's data must cast to
        /// ClassicCard or the cast throws.
        /// </summary>
        public int GetValue(List<IRegionObject> cards)
        {
            int total = 0;
            int aces = 0;
            foreach (var card in cards)
            {
                // Rank 1 marks an ace; aces are held back so they can be valued after all other
                // cards are summed.
                if (((ClassicCard)card.GetData()).Rank != 1)
                {
                    total += ((ClassicCard)card.GetData()).InternalValue;
                }
                else
                {
                    aces++;
                }
            }

            if (aces == 0)
            {
                return total;
            }

            //Dealing with aces
            foreach (var card in cards)
            {
                // An ace counts 11 only if the total plus 11, plus 1 for each ace still unvalued
                // after it, stays within 21. Example A, A, 9: the sum is 9 with 2 aces; the first
                // ace gives 9+1<=10, so the total is 20; the second finds the total over 10 and
                // makes it 21. With a card of InternalValue 10 and two aces, 10+1>10 gives 11,
                // then 12.
                if (((ClassicCard)card.GetData()).Rank == 1)
                {
                    if (total > 10)
                    {
                        total += 1;
                    }
                    else if (total + (aces - 1) <= 10)
                    {
                        total += 11;
                    }
                    else
                    {
                        total += 1;
                    }

                    aces--;
                }
            }

            return total;
        }

        /// <summary>
        /// Threshold of 17: 16 returns false and 17 returns true. BlackjackGame also uses it for
        /// automated player decisions.
        /// </summary>
        public bool DealerShouldStand(int value)
        {
            return value >= 17;
        }

        /// <summary>
        /// The result of the player against the dealer of a certain player.
        /// </summary>
        /// <param name="playerCards">The player  cards.</param>
        /// <param name="dealerCards">The dealer cards.</param>
        /// <returns>
        /// -1 for a loss
        /// 0 for a draw
        /// 1 for a win
        /// </returns>
        public int GetGameValue(List<IRegionObject> playerCards, List<IRegionObject> dealerCards)
        {
            int playerValue = GetValue(playerCards);
            int dealerValue = GetValue(dealerCards);

            // The player's bust is checked first, so a hand over 21 loses even when the dealer
            // also busts.
            if (playerValue > 21) //Busted
            {
                return -1;
            }

            if (dealerValue > 21) //Dealer busted while player not
            {
                return 1;
            }

            // Example: player 20 against dealer 18 gives 1; both at 19 gives 0.
            if (playerValue == dealerValue)
            {
                return 0;
            }

            if (playerValue > dealerValue)
            {
                return 1;
            }

            return -1;
        }
    }
}
