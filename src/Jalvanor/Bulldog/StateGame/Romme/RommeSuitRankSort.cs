/*
 * Compares cards by their position in a caller-supplied suit order, then by their position in a
 * rank order, so callers can sort a hand as they choose.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    /// <summary>
    /// The RommeSuitRankSort lets you specify the ordering of suits and ranks.
    /// </summary>
    public class RommeSuitRankSort : IComparer<Card>
    {
        private List<JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT> _suitOrder;
        private List<int> _rankOrder;

        public  RommeSuitRankSort(List<JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT> suitOrder, List<int> rankOrder)
        {
            // The lists are kept by reference, so later changes to them change the ordering.
            _suitOrder = suitOrder;
            _rankOrder = rankOrder;
        }

        public int Compare(Card x, Card y)
        {
            ClassicCard cardX = (ClassicCard)x.Data;
            ClassicCard cardY = (ClassicCard)y.Data;

            // Suit decides first. With HEARTS before CLUBS, a heart five sorts before a club two
            // whatever the ranks are. A suit missing from the list gets index -1 and sorts before
            // every listed suit.
            if (_suitOrder.IndexOf(cardX.Suit) > _suitOrder.IndexOf(cardY.Suit))
                return 1;
            else if (_suitOrder.IndexOf(cardX.Suit) < _suitOrder.IndexOf(cardY.Suit))
                return -1;
            // Rank is compared only on a suit tie. With an ace-last order the ace has index 12 and
            // sorts after the king.
            if (_rankOrder.IndexOf(cardX.Rank) > _rankOrder.IndexOf(cardY.Rank))
                return 1;
            else if (_rankOrder.IndexOf(cardX.Rank) < _rankOrder.IndexOf(cardY.Rank))
                return -1;
            return 0;  
        }
    }
}
