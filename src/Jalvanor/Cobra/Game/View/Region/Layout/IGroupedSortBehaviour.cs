/*
 * Declares a behaviour that splits cards into groups keyed by an int, either as view objects
 * through the game manager or as model cards through a game.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
  public interface IGroupedSortBehaviour
  {
    Dictionary<int, List<IRegionObject>> GetGroupedObjList(CardGameManager ccgManager, List<IRegionObject> objList);
    Dictionary<int, IList<Card>> GetGroupedObjList(CardGame game, IList<Card> cardList);
  }

}
