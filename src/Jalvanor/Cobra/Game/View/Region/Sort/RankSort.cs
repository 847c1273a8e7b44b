/*
 * Sorts region objects or cards in place by where their rank property sits in the rank order list
 * from the manager or game, breaking ties by Id.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class RankSort : ISortBehaviour {

		private const string sortKeyRank = "rank";

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {
			List<string> rankPropertySort = cgManager.GetSortIndex (sortKeyRank);

			objList.Sort (delegate (IRegionObject x, IRegionObject y) {
				return Sort (x.GetData (), y.GetData (), rankPropertySort);
			});
		}

		public void Sort (CardGame game, List<Card> cardList) {
			List<string> rankPropertySort = game.GetSortIndex (sortKeyRank);

			cardList.Sort (delegate (Card x, Card y) {
				return Sort (x.Data, y.Data, rankPropertySort);
			});
		}

		private int Sort (RegionObjectBase x, RegionObjectBase y, List<string> rankPropertySort) {
			string xRank = x.GetProperty (sortKeyRank);
			string yRank = y.GetProperty (sortKeyRank);

			// A rank missing from the order list has index -1 and so comes before every listed
			// rank; with order [2,3,4], rank 3 (index 1) sorts after 2 and before 4. Equal indexes
			// fall back to a culture-sensitive string comparison of Id.
			if (rankPropertySort.IndexOf (xRank) > rankPropertySort.IndexOf (yRank)) {
				return 1;
			} else if (rankPropertySort.IndexOf (xRank) < rankPropertySort.IndexOf (yRank)) {
				return -1;
			} else {
				string xId = x.Id;
				string yId = y.Id;
				return xId.CompareTo (yId);
			}

		}
	}
}
