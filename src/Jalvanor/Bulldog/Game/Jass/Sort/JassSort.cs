/*
 * Sorts a hand of Jass cards in place, first by each suit's position in a configured suit order
 * and then by each rank's position in an order chosen by the current trump mode. There are two
 * entry points. One takes view-side region objects and reads the orders as typed lists from
 * JassGameManager. The other takes model cards and looks the orders up by key from
 * SchieberJassGame as string lists. Both paths cast the game argument and each card's data to the
 * Jass types, so a non-Jass object throws InvalidCastException, and List.Sort is unstable, so
 * cards that compare equal may swap places.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Bulldog.StateGame.SchieberJass;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using Card = JalvaNor.Cobra.Game.Model.Card;

namespace JalvaNor.Bulldog.Game.Jass.Sort
{
    public class JassSort : ISortBehaviour
    {
        /// <summary>
        /// Picks the comparer from trumpMode. Any mode other than TRUMP, OBENABE or UNDENUFE falls
        /// through to SortNone.
        /// </summary>
        public void Sort(CardGameManager cgManager, List<IRegionObject> cards)
        {
            var gameManager = (JassGameManager) cgManager;

            switch (gameManager.trumpMode)
            {
                case TRUMPMODE.TRUMP:
                    SortTrump(gameManager, cards);
                    break;
                case TRUMPMODE.OBENABE:
                    SortObenabe(gameManager, cards);
                    break;
                case TRUMPMODE.UNDENUFE:
                    SortUndenufe(gameManager, cards);
                    break;
                default:
                    SortNone(gameManager, cards);
                    break;
            }
        }

        /// <summary>
        /// Only UNDENUFE gets its own order on this path. TRUMP, OBENABE and any other mode all use
        /// SortTrump, so an OBENABE hand is ordered here by the trump and plain rank lists rather
        /// than an obenabe list.
        /// </summary>
        public void Sort(CardGame game, List<Card> cardList)
        {
            var schieberJassGame = (SchieberJassGame) game;
            switch (schieberJassGame.TrumpMode)
            {
                case TRUMPMODE.UNDENUFE:
                    SortUndenufe(schieberJassGame, cardList);
                    break;
                case TRUMPMODE.TRUMP:
                case TRUMPMODE.OBENABE:
                default:
                    SortTrump(schieberJassGame, cardList);
                    break;
            }
        }

        protected void SortNone(JassGameManager gameManager, List<IRegionObject> cards)
        {
            // Suit position decides first, and ranks are compared only between cards of the same
            // suit.
            cards.Sort((x, y) =>
                {
                    SUIT xSuit = ((JassCard) x.GetData()).Suit;
                    SUIT ySuit = ((JassCard) y.GetData()).Suit;

                    // IndexOf returns -1 for a suit missing from SuitSortIndex, so such cards sort
                    // ahead of every listed suit. Example: x's suit at index 2 and y's at index 0
                    // gives 2 > 0, which returns 1 and puts x after y.
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) > gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return 1;
                    }
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) < gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return -1;
                    }

                    // In this mode every suit's ranks are placed by TrumpRankSortIndex, not by
                    // RankSortIndex.
                    int xRank = ((JassCard) x.GetData()).Rank;
                    int yRank = ((JassCard) y.GetData()).Rank;

                    if (gameManager.TrumpRankSortIndex.IndexOf(xRank) > gameManager.TrumpRankSortIndex.IndexOf(yRank))
                    {
                        return 1;
                    }
                    if (gameManager.TrumpRankSortIndex.IndexOf(xRank) < gameManager.TrumpRankSortIndex.IndexOf(yRank))
                    {
                        return -1;
                    }
                    return 0;
                }
            );
        }

        protected void SortTrump(JassGameManager gameManager, List<IRegionObject> cards)
        {
            cards.Sort((x, y) =>
                {
                    SUIT xSuit = ((JassCard) x.GetData()).Suit;
                    SUIT ySuit = ((JassCard) y.GetData()).Suit;

                    if (gameManager.SuitSortIndex.IndexOf(xSuit) > gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return 1;
                    }
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) < gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return -1;
                    }

                    int xRank = ((JassCard) x.GetData()).Rank;
                    int yRank = ((JassCard) y.GetData()).Rank;

                    // Both cards share a suit at this point, so checking x alone decides the pair.
                    // Trump-suit cards follow TrumpRankSortIndex, and every other suit follows
                    // RankSortIndex.
                    if (xSuit == gameManager.trump)
                    {
                        if (gameManager.TrumpRankSortIndex.IndexOf(xRank) > gameManager.TrumpRankSortIndex.IndexOf(yRank))
                        {
                            return 1;
                        }
                        if (gameManager.TrumpRankSortIndex.IndexOf(xRank) < gameManager.TrumpRankSortIndex.IndexOf(yRank))
                        {
                            return -1;
                        }
                        return 0;
                    }
                    if (gameManager.RankSortIndex.IndexOf(xRank) > gameManager.RankSortIndex.IndexOf(yRank))
                    {
                        return 1;
                    }
                    if (gameManager.RankSortIndex.IndexOf(xRank) < gameManager.RankSortIndex.IndexOf(yRank))
                    {
                        return -1;
                    }
                    return 0;
                }
            );
        }

        /// <summary>
        /// Uses the same suit step as SortTrump, with ranks in every suit following
        /// ObenabeRankSortIndex.
        /// </summary>
        protected void SortObenabe(JassGameManager gameManager, List<IRegionObject> cards)
        {
            cards.Sort((x, y) =>
                {
                    SUIT xSuit = ((JassCard) x.GetData()).Suit;
                    SUIT ySuit = ((JassCard) y.GetData()).Suit;

                    if (gameManager.SuitSortIndex.IndexOf(xSuit) > gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return 1;
                    }
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) < gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return -1;
                    }

                    int xRank = ((JassCard) x.GetData()).Rank;
                    int yRank = ((JassCard) y.GetData()).Rank;

                    if (gameManager.ObenabeRankSortIndex.IndexOf(xRank) > gameManager.ObenabeRankSortIndex.IndexOf(yRank))
                    {
                        return 1;
                    }
                    if (gameManager.ObenabeRankSortIndex.IndexOf(xRank) < gameManager.ObenabeRankSortIndex.IndexOf(yRank))
                    {
                        return -1;
                    }
                    return 0;
                }
            );
        }

        /// <summary>
        /// Uses the same suit step, with ranks in every suit following UndenufeRankSortIndex.
        /// </summary>
        protected void SortUndenufe(JassGameManager gameManager, List<IRegionObject> cards)
        {
            cards.Sort((x, y) =>
                {
                    SUIT xSuit = ((JassCard) x.GetData()).Suit;
                    SUIT ySuit = ((JassCard) y.GetData()).Suit;

                    if (gameManager.SuitSortIndex.IndexOf(xSuit) > gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return 1;
                    }
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) < gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return -1;
                    }

                    int xRank = ((JassCard) x.GetData()).Rank;
                    int yRank = ((JassCard) y.GetData()).Rank;

                    if (gameManager.UndenufeRankSortIndex.IndexOf(xRank) > gameManager.UndenufeRankSortIndex.IndexOf(yRank))
                    {
                        return 1;
                    }
                    if (gameManager.UndenufeRankSortIndex.IndexOf(xRank) < gameManager.UndenufeRankSortIndex.IndexOf(yRank))
                    {
                        return -1;
                    }
                    return 0;
                }
            );
        }

        /// <summary>
        /// This is the model-side comparer. Its orders are string lists fetched by key, so suits
        /// are turned into names with SuitHelper.NameFromSuit and ranks into their decimal text
        /// before lookup. A name or text missing from a list gets index -1 and sorts first.
        /// </summary>
        protected void SortUndenufe(SchieberJassGame game, List<Card> cardList)
        {
            cardList.Sort((x, y) =>
            {
                var xSuit = ((JassCard) x.Data).Suit;
                var ySuit = ((JassCard) y.Data).Suit;

                // GetSortIndex("suit") is fetched anew for each lookup, up to four times per
                // comparison, so it must return the same order each time for the sort to stay
                // consistent.
                if (game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(xSuit)) > game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(ySuit)))
                {
                    return 1;
                }

                if (game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(xSuit)) < game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(ySuit)))
                {
                    return -1;
                }

                var xRank = ((JassCard) x.Data).Rank;
                var yRank = ((JassCard) y.Data).Rank;

                // Rank text must match the entries in the "undenuferank" list exactly. For
                // example, rank 10 is looked up as "10".
                if (game.GetSortIndex("undenuferank").IndexOf(xRank.ToString()) > game.GetSortIndex("undenuferank").IndexOf(yRank.ToString()))
                {
                    return 1;
                }

                if (game.GetSortIndex("undenuferank").IndexOf(xRank.ToString()) < game.GetSortIndex("undenuferank").IndexOf(yRank.ToString()))
                {
                    return -1;
                }
                return 0;
            });
        }

        /// <summary>
        /// Mirrors the view-side SortTrump, using the "suit", "trumprank" and "rank" lists.
        /// </summary>
        protected void SortTrump(SchieberJassGame game, List<Card> cardList)
        {
            cardList.Sort((x, y) =>
            {
                var xSuit = ((JassCard) x.Data).Suit;
                var ySuit = ((JassCard) y.Data).Suit;

                if (game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(xSuit)) > game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(ySuit)))
                {
                    return 1;
                }

                if (game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(xSuit)) < game.GetSortIndex("suit").IndexOf(SuitHelper.NameFromSuit(ySuit)))
                {
                    return -1;
                }

                var xRank = ((JassCard) x.Data).Rank;
                var yRank = ((JassCard) y.Data).Rank;

                // The suits are equal here, so x's suit alone picks the "trumprank" list for trump
                // cards and the "rank" list for the rest.
                if (xSuit == game.Trump)
                {
                    if (game.GetSortIndex("trumprank").IndexOf(xRank.ToString()) > game.GetSortIndex("trumprank").IndexOf(yRank.ToString()))
                    {
                        return 1;
                    }

                    if (game.GetSortIndex("trumprank").IndexOf(xRank.ToString()) < game.GetSortIndex("trumprank").IndexOf(yRank.ToString()))
                    {
                        return -1;
                    }
                    return 0;
                }

                if (game.GetSortIndex("rank").IndexOf(xRank.ToString()) > game.GetSortIndex("rank").IndexOf(yRank.ToString()))
                {
                    return 1;
                }

                if (game.GetSortIndex("rank").IndexOf(xRank.ToString()) < game.GetSortIndex("rank").IndexOf(yRank.ToString()))
                {
                    return -1;
                }
                return 0;
            });
        }
    }
}
