using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Sort
{
  /// <summary>
  /// Defines the contract for sort behaviours.
  /// </summary>
  public interface ISortBehaviour
  {
    /// <summary>
    /// Sorts the specified objects.
    /// </summary>
    /// <param name="cgManager">The CardGame Manager</param>
    /// <param name="objList">The list of objects.</param>
    void Sort(CardGameManager cgManager, List<IRegionObject> objList);

    /// <summary>
    /// Returns nothing, so the result has to be the reordered cardList itself.
    /// </summary>
    void Sort(CardGame game, List<Card> cardList);

  }

}
