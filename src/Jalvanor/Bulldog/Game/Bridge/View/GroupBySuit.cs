/*
 * Groups the hand's cards by suit for layout, keyed by each suit's position in the manager's suit
 * order.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Bridge.View
{
    public class GroupBySuit : IGroupedSortBehaviour
    {
        public GroupBySuit()
        {
        }

        /// <summary>
        /// Sorts with SuitRankSort, then buckets each object by where its card's suit sits in
        /// SuitSortIndex. A suit at position 2 goes under key 2, and only suits that are present
        /// get a key. The casts throw unless the manager is a ClassicCardGameManager and every
        /// object's data is a ClassicCard.
        /// </summary>
        public Dictionary<int, List<IRegionObject>> GetGroupedObjList(CardGameManager cgManager, List<IRegionObject> objList)
        {
            SuitRankSort sort = new SuitRankSort();
            sort.Sort(cgManager, objList);
            ClassicCardGameManager cdGameMngr = (ClassicCardGameManager)cgManager;
            Dictionary<int, List<IRegionObject>> dict = new Dictionary<int, List<IRegionObject>>();
            
            foreach (IRegionObject obj in objList)
            {
                ClassicCard card = (ClassicCard)obj.GetData();
                SUIT suit = card.Suit;
                int i = cdGameMngr.SuitSortIndex.IndexOf(suit);

                if (!dict.ContainsKey(i))
                {
                    dict.Add(i, new List<IRegionObject>());
                }

                dict[i].Add(obj);
            }

            return dict;
        }

        /// <summary>
        /// This overload always throws NotSupportedException.
        /// </summary>
        public Dictionary<int, IList<Card>> GetGroupedObjList(CardGame game, IList<Card> cardList)
        {
            throw new System.NotSupportedException();
        }
    }
}
