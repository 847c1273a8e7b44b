/*
 * Orders Skat cards with one comparer. Cards whose rank property is "11" lead, ordered clubs,
 * spades, hearts, diamonds, unless the game's contract is Null or Null Ouvert. The rest group by
 * their position in the "suit" sort index list, then the "rank" list, and finally by Id. Both
 * public overloads fetch the two lists once before sorting, from the manager or the game, but only
 * the card overload passes a game, so the region-object overload always puts rank 11 first.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region.Sort;


namespace JalvaNor.Bulldog.StateGame.Skat.Sort
{
	public class SkatSort : ISortBehaviour
	{
		const string sortKeyRank = "rank";
		const string sortKeySuit = "suit";

		public SkatSort () {}

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList)
		{
			List<string> rankPropertySort = cgManager.GetSortIndex (sortKeyRank);
			List<string> suitPropertySort = cgManager.GetSortIndex (sortKeySuit);

			// No game is passed, so isNullGame stays false and rank-11 cards always lead here.
			objList.Sort ((IRegionObject x, IRegionObject y) => { return Sort (null, x.GetData (), y.GetData (), rankPropertySort, suitPropertySort); });
		}

		public void Sort (CardGame game, List<Card> cardList)
		{
			List<string> rankPropertySort = game.GetSortIndex(sortKeyRank);
			List<string> suitPropertySort = game.GetSortIndex(sortKeySuit);
			// The as cast yields null for other CardGame types, which the comparer treats like no
			// contract.
			SkatGame skatGame = game as SkatGame;
			
			cardList.Sort ((Card x, Card y) => { return Sort (skatGame, x.Data, y.Data, rankPropertySort, suitPropertySort); });
		}

		int Sort (SkatGame game, RegionObjectBase x, RegionObjectBase y, List<string> rankPropertySort, List<string> suitPropertySort)
		{
			string xSuitProperty = x.GetProperty (sortKeySuit);
			string ySuitProperty = y.GetProperty (sortKeySuit);
			string xRankProperty = x.GetProperty (sortKeyRank);
			string yRankProperty = y.GetProperty (sortKeyRank);

			bool isNullGame = false;
			if (game != null && game.Contract != null) {
				if (game.Contract.Null || game.Contract.NullOuvert) {
					isNullGame = true;
				}
			}

			if (xRankProperty.Equals ("11") && !yRankProperty.Equals ("11") && !isNullGame) {
				return -1;
			}

			if (!xRankProperty.Equals ("11") && yRankProperty.Equals ("11") && !isNullGame) {
				return 1;
			}

			// Example: jacks of spades and clubs get indices 1 and 0, so clubs sorts first and the
			// comparer returns -1.
			if (xRankProperty.Equals ("11") && yRankProperty.Equals ("11") && !isNullGame) {
				if (XSuitIndexWins (xSuitProperty, ySuitProperty)) {
					return -1;
				}

				if (XSuitIndexWins (ySuitProperty, xSuitProperty)) {
					return 1;
				}

				// Jacks of equal suit index fall back to the id tie-break.
				return x.Id.CompareTo(y.Id);
			}

			// IndexOf returns -1 for a value missing from the list, so unlisted suits or ranks
			// sort before listed ones.
			if (suitPropertySort.IndexOf (xSuitProperty) < suitPropertySort.IndexOf (ySuitProperty)) {
				return -1;
			}

			if (suitPropertySort.IndexOf (xSuitProperty) > suitPropertySort.IndexOf (ySuitProperty)) {
				return 1;
			}

			if (rankPropertySort.IndexOf (xRankProperty) < rankPropertySort.IndexOf (yRankProperty)) {
				return -1;
			}

			if (rankPropertySort.IndexOf (xRankProperty) > rankPropertySort.IndexOf (yRankProperty)) {
				return 1;
			}

			// List.Sort is unstable; ending on Id gives distinct cards a fixed order.
			return x.Id.CompareTo(y.Id);
		}

        private bool XSuitIndexWins(string xSuitProperty, string ySuitProperty)
        {
            List<string> sortOrder = new List<string>();
            sortOrder.Add("clubs");
            sortOrder.Add("spades");
            sortOrder.Add("hearts");
            sortOrder.Add("diamonds");

            int xSuitIndex = sortOrder.IndexOf(xSuitProperty);
            int ySuitIndex = sortOrder.IndexOf(ySuitProperty);
            
            return xSuitIndex < ySuitIndex;
        }
    }
}
