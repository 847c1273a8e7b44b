/*
 * Orders the cards shown in a Schafkopf region using the game manager's current trump and suit
 * order. Sort casts the manager to SchafkopfGameManager and hands List.Sort a comparison that
 * ranks cards in three tiers. First come cards that SchafkopfUtil.IsGentleMenCard accepts, then
 * cards of the trump suit, then the remaining suits grouped by their position in SuitSortIndex.
 * Within a tier, InternalValue decides. Because the comparison's parameters are named in reverse
 * order, higher-ranked cards end up first in the list.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.Region.Sort;
using System;
using JalvaNor.Bulldog.Game.Schafkopf.Manager;

namespace JalvaNor.Bulldog.Game.Schafkopf.Sort
{
    public class SchafkopfSort : ISortBehaviour
    {
        public void Sort(CardGameManager cgManager, List<IRegionObject> objList)
        {
            // The explicit cast throws InvalidCastException if any other manager type is passed
            // in.
            var game = (SchafkopfGameManager)cgManager;
            // List.Sort passes its two arguments as (y, x), so returning 1 when x outranks y
            // places y after x, and the list ends up in descending rank. For example, a gentlemen
            // card as x against a trump as y returns 1, so the gentlemen card comes first.
            // List.Sort is not stable, so cards that compare equal may swap places.
            objList.Sort(delegate(IRegionObject y, IRegionObject x)
            {
                // Trump is read inside the comparison, so whatever value the manager holds when
                // Sort is called governs the whole pass.
                var trump = game.trump;
                var cardX = (ClassicCard)x.GetData();
                var cardY = (ClassicCard)y.GetData();
                    if (SchafkopfUtil.IsGentleMenCard(cardX))
                    {
                        if (SchafkopfUtil.IsGentleMenCard(cardY))
                        {
                            if (cardX.InternalValue > cardY.InternalValue)
                            {
                                return 1;
                            }
                            else if (cardX.InternalValue < cardY.InternalValue)
                            {
                                return -1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else 
                        {
                            return 1;
                        }
                    }
                    else
                        if (SchafkopfUtil.IsGentleMenCard(cardY))  
                        {
                            return -1;
                        }
                        else
                            if (cardX.Suit == trump)
                            {
                                if (cardY.Suit == trump)
                                {
                                    if (cardX.InternalValue > cardY.InternalValue)
                                    {
                                        return 1;
                                    }
                                    else if (cardX.InternalValue < cardY.InternalValue)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        return 0;
                                    }
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            else
                                if (cardY.Suit == trump)
                                {
                                    return -1;
                                }
                                else
                                    if (game.SuitSortIndex.IndexOf(cardX.Suit) > game.SuitSortIndex.IndexOf(cardY.Suit))
                                    {
                                        return 1;
                                    }
                                    else if (game.SuitSortIndex.IndexOf(cardX.Suit) < game.SuitSortIndex.IndexOf(cardY.Suit))
                                    {
                                        return -1;
                                    }
                                    else if (cardX.InternalValue > cardY.InternalValue)
                                    {
                                        return 1;
                                    }
                                    else if (cardX.InternalValue < cardY.InternalValue)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        return 0;
                                    }
            });
        }

        public void Sort(CardGame game, List<Card> cardList)
        {
        }
    }
}
