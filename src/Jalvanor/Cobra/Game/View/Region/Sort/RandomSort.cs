/*
 * Reorders region objects or cards in place at random, with both Sort overloads sharing one static
 * Random and one generic swap loop.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort {
	public class RandomSort : ISortBehaviour {

		private static Random rnd = new Random ();

		public void Sort (CardGameManager cgManager, List<IRegionObject> objList) {
			// A Fisher-Yates shuffle gives every order the same chance.
			Shuffle (objList);
		}

		public void Sort (CardGame game, List<Card> cardList) {
			Shuffle (cardList);
		}

		private static void Shuffle<T> (List<T> list) {
			for (int i = list.Count - 1; i > 0; i--) {
				// j runs from 0 to i inclusive, so an element may stay where it is.
				int j = rnd.Next (i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}

	}
}
