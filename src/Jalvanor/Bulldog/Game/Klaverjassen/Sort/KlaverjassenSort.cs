/*
 * Sorts a hand in place for display. Cards are grouped by their suit's position in the manager's
 * SuitSortIndex. Within a suit they are ranked by TrumpRankSortIndex if that suit is the current
 * trump, and by RankSortIndex otherwise. Only the IRegionObject overload works; the CardGame
 * overload throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Sort
{
    public class KlaverjassenSort : ISortBehaviour
    {
        public KlaverjassenSort()
        {
        }

        public void Sort(CardGameManager cgManager, List<IRegionObject> cards)
        {
            // The cast throws InvalidCastException for any other manager type.
            KlaverjassenGameManager gameManager = (KlaverjassenGameManager)cgManager;

            cards.Sort(delegate (IRegionObject x, IRegionObject y)
                {
                    SUIT xSuit = ((KlaverjassenCard)x.GetData()).Suit;
                    SUIT ySuit = ((KlaverjassenCard)y.GetData()).Suit;

                    // A suit missing from SuitSortIndex gets IndexOf -1 and sorts before every
                    // listed suit. Two missing suits compare equal here and fall through to the
                    // rank comparison.
                    if (gameManager.SuitSortIndex.IndexOf(xSuit) > gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return 1;
                    }
                    else if (gameManager.SuitSortIndex.IndexOf(xSuit) < gameManager.SuitSortIndex.IndexOf(ySuit))
                    {
                        return -1;
                    }
                    else
                    {
                        int xValue = ((KlaverjassenCard)x.GetData()).Rank;
                        int yValue = ((KlaverjassenCard)y.GetData()).Rank;

                        // Only x's suit is checked, which matches y's suit when both are in
                        // SuitSortIndex. Example with hearts as trump: a 9 and a 1 of hearts sit
                        // at trump positions 1 and 2, so the 9 comes first. In a non-trump suit
                        // the 1 (position 0) comes before the 9 (position 5).
                        if (xSuit == gameManager.trump)
                        {
                            if (gameManager.TrumpRankSortIndex.IndexOf(xValue) > gameManager.TrumpRankSortIndex.IndexOf(yValue))
                            {
                                return 1;
                            }
                            else if (gameManager.TrumpRankSortIndex.IndexOf(xValue) < gameManager.TrumpRankSortIndex.IndexOf(yValue))
                            {
                                return -1;
                            }
                            else {
                                // List.Sort is not stable, so cards that compare equal may end up
                                // in any order.
                                return 0;
                            }
                        }
                        else
                        {
                            if (gameManager.RankSortIndex.IndexOf(xValue) > gameManager.RankSortIndex.IndexOf(yValue))
                            {
                                return 1;
                            }
                            else if (gameManager.RankSortIndex.IndexOf(xValue) < gameManager.RankSortIndex.IndexOf(yValue))
                            {
                                return -1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                });
        }

        public void Sort(CardGame game, List<Card> cardList)
        {
            throw new NotSupportedException();
        }
    }
}
