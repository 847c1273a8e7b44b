/*
 * Sorts region objects or cards in place by where their suit property sits in the suit order list
 * from the manager or game, with Id deciding between cards of one suit.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class SuitSort : ISortBehaviour {

		private const string sortKeySuit = "suit";

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {
			List<string> suitPropertySort = cgManager.GetSortIndex (sortKeySuit);

			objList.Sort (delegate (IRegionObject x, IRegionObject y) {
				return Sort (x.GetData (), y.GetData (), suitPropertySort);
			});
		}

		public void Sort (CardGame game, List<Card> cardList) {
			List<string> suitPropertySort = game.GetSortIndex (sortKeySuit);

			cardList.Sort (delegate (Card x, Card y) {
				return Sort (x.Data, y.Data, suitPropertySort);
			});
		}

		private int Sort (RegionObjectBase x, RegionObjectBase y, List<string> suitPropertySort) {

			string xSuit = x.GetProperty (sortKeySuit);
			string ySuit = y.GetProperty (sortKeySuit);

			// IndexOf gives -1 for a suit not in the list, placing it before all listed suits;
			// within one suit, Ids such as "c10" and "c2" compare as strings, so "c10" comes
			// first.
			if (suitPropertySort.IndexOf (xSuit) > suitPropertySort.IndexOf (ySuit)) {
				return 1;
			} else if (suitPropertySort.IndexOf (xSuit) < suitPropertySort.IndexOf (ySuit)) {
				return -1;
			} else {
				string xId = x.Id;
				string yId = y.Id;
				return xId.CompareTo (yId);
			}

		}
	}


}
