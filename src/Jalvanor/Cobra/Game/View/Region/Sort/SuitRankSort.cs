/*
 * Sorts region objects or cards in place by suit order first, rank order only within one suit,
 * then Id, fetching both order lists once per Sort call.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class SuitRankSort : ISortBehaviour {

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
			string xSuit = x.GetProperty (sortKeySuit);
			string ySuit = y.GetProperty (sortKeySuit);

			// With suit order [clubs, hearts], every clubs card comes before every hearts card
			// whatever its rank; a suit missing from the list gets index -1 and leads.
			if (suitPropertySort.IndexOf (xSuit) > suitPropertySort.IndexOf (ySuit)) {
				return 1;
			} else if (suitPropertySort.IndexOf (xSuit) < suitPropertySort.IndexOf (ySuit)) {
				return -1;
			} else {
				string xRank = x.GetProperty (sortKeyRank);
				string yRank = y.GetProperty (sortKeyRank);

				if (rankPropertySort.IndexOf (xRank) > rankPropertySort.IndexOf (yRank)) {
					return 1;
				} else if (rankPropertySort.IndexOf (xRank) < rankPropertySort.IndexOf (yRank)) {
					return -1;
				} else {
					// Ties on both suit and rank fall back to string comparison of Id, which
					// CompareTo does with the current culture.
					string xId = x.Id;
					string yId = y.Id;
					return xId.CompareTo (yId);
				}

			}

		}
	}
}
