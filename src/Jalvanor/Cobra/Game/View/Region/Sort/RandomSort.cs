using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class RandomSort : ISortBehaviour {

		/// <summary>
		/// One shared generator for all instances; System.Random is not thread-safe.
		/// </summary>
		private static Random rnd = new Random ();

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {
			// A random comparer is not consistent, so List.Sort gives an uneven order and may
			// throw on some inputs.
			objList.Sort (delegate (IRegionObject x, IRegionObject y) {
				return rnd.Next (-1, 2);
			});
		}

		public void Sort (CardGame game, List<Card> cardList) {
			cardList.Sort (delegate (Card x, Card y) {
				return rnd.Next (-1, 2);
			});
		}

	}
}
