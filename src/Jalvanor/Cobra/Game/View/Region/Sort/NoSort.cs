/*
 * Leaves both kinds of list in their current order; RegionView falls back to it when no sort is
 * found.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class NoSort : ISortBehaviour {

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {}

		public void Sort (CardGame game, List<Card> cardList) {}
	}

}
