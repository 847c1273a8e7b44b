/*
 * Sorts region objects or cards in place by rank order first, then suit order, then Id, with both
 * order lists fetched once per Sort call from the manager or game.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class RankSuitSort : ISortBehaviour {

		private const string sortKeyRank = "rank";
		private const string sortKeySuit = "suit";

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {
			List<string> rankPropertySort = cgManager.GetSortIndex (sortKeyRank);
			List<string> suitPropertySort = cgManager.GetSortIndex (sortKeySuit);

			objList.Sort (delegate (IRegionObject x, IRegionObject y) {
				return Sort (x.GetData (), y.GetData (), rankPropertySort, suitPropertySort);
			});
		}

		public void Sort (CardGame game, List<Card> cardList) {
			List<string> rankPropertySort = game.GetSortIndex (sortKeyRank);
			List<string> suitPropertySort = game.GetSortIndex (sortKeySuit);

			cardList.Sort (delegate (Card x, Card y) {
				return Sort (x.Data, y.Data, rankPropertySort, suitPropertySort);
			});
		}

		private int Sort (RegionObjectBase x, RegionObjectBase y, List<string> rankPropertySort, List<string> suitPropertySort) {
			string xRank = x.GetProperty (sortKeyRank);
			string yRank = y.GetProperty (sortKeyRank);

			// Positions in each order list decide, and an unlisted value gets -1 and sorts first;
			// two cards of equal rank, hearts and spades, with suit order [spades, hearts] end
			// with spades first.
			if (rankPropertySort.IndexOf (xRank) > rankPropertySort.IndexOf (yRank)) {
				return 1;
			} else if (rankPropertySort.IndexOf (xRank) < rankPropertySort.IndexOf (yRank)) {
				return -1;
			} else {
				string xSuit = x.GetProperty (sortKeySuit);
				string ySuit = y.GetProperty (sortKeySuit);

				if (suitPropertySort.IndexOf (xSuit) > suitPropertySort.IndexOf (ySuit)) {
					return 1;
				} else if (suitPropertySort.IndexOf (xSuit) < suitPropertySort.IndexOf (ySuit)) {
					return -1;
				} else {
					string xId = x.Id;
					string yId = y.Id;
					// Id breaks full ties, so cards of equal rank and suit still get a fixed
					// order.
					return xId.CompareTo (yId);
				}
			}
		}

	}

}
