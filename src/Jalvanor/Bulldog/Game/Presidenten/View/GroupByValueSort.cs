/*
 * Groups cards by value: each overload first orders the cards with RankSuitSort, then buckets them
 * into lists keyed by card value, so each list keeps the sorted order. The IRegionObject overload
 * sorts the caller's list in place, while the Card overload sorts a copy and leaves its input
 * untouched.
 */
namespace JalvaNor.Bulldog.Game.Presidenten.View
{
	using JalvaNor.Cobra.Game.Model;
	using JalvaNor.Cobra.Game.Manager;
	using JalvaNor.Cobra.Game.View.RegionObject;
	using JalvaNor.Cobra.Game.View.Region.Layout;
	using JalvaNor.Cobra.Game.View.Region.Sort;
	using System.Collections.Generic;

	public class GroupByValueSort : IGroupedSortBehaviour
	{
		private ISortBehaviour sort = new RankSuitSort();
		public Dictionary<int, List<IRegionObject>> GetGroupedObjList(CardGameManager ccgManager, List<IRegionObject> objList)
		{
			// Sorting happens on objList itself, so the caller sees the reordered list.
			sort.Sort(ccgManager, objList);

			Dictionary<int, List<IRegionObject>> groupedObjList = new Dictionary<int, List<IRegionObject>>();
			foreach(IRegionObject obj in objList) {
				int val = obj.GetData().Value;
				if(!groupedObjList.ContainsKey(val)) {
					groupedObjList.Add(val, new List<IRegionObject>());
				}

				groupedObjList[val].Add(obj);
			}

			return groupedObjList;
		}

		public Dictionary<int, IList<Card>> GetGroupedObjList(CardGame game, IList<Card> cardList)
		{
			// Copied so the sort does not change cardList.
			List<Card> cardTempList = new List<Card>(cardList);
			sort.Sort(game, cardTempList);

			Dictionary<int, IList<Card>> groupedObjList = new Dictionary<int, IList<Card>>();
			foreach (Card c in cardTempList)
			{
				int val = c.Data.Value;
				if (!groupedObjList.ContainsKey(val))
				{
					groupedObjList.Add(val, new List<Card>());
				}

				groupedObjList[val].Add(c);
			}

			return groupedObjList;
		}
	}
}
