/*
 * Sorts a Skat hand's region objects in descending order by building a SkatUtil from the classic
 * manager, setting its game from the first SuitSortIndex entry, and calling SortDescending; the
 * Card-list overload does nothing.
 */
namespace JalvaNor.Bulldog.Game.Skat
{
    using JalvaNor.Cobra.Game.Manager;
    using System.Collections.Generic;
    using JalvaNor.Cobra.Game.Manager.Classic;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using JalvaNor.Cobra.Game.Model;
    using JalvaNor.Cobra.Game.View.Region.Sort;
    using JalvaNor.Cobra.Game.View.RegionObject;

    public class SkatSort : ISortBehaviour
    {
        public SkatSort()
        {
        }

        public void Sort(CardGameManager cgManager, List<IRegionObject> objList)
        {
            // The explicit cast throws InvalidCastException for any other manager type.
            ClassicCardGameManager ccgManager = (ClassicCardGameManager)cgManager;

            SkatUtil skatUtil = new SkatUtil(ccgManager, 0f);
            skatUtil.SetGame(ccgManager.SuitSortIndex[0].ToString(), false, false, false);
            skatUtil.SortDescending(objList);
        }

        public void Sort(CardGame game, List<Card> cardList)
        {
        }
    }
}
