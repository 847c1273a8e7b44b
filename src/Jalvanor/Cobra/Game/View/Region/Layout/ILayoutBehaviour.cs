using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
  /// <summary>
  /// Defines a layout behaviour to be used by Regions.
  /// </summary>
  public interface ILayoutBehaviour
  {
    /// <summary>
    /// Layouts the specified RegionObjects in the provided Region.
    /// </summary>
    /// <param name="cgManager">The CardGame Manager</param>
    /// <param name="objList">The RegionObjects to layout.</param>
    /// <param name="region">The Region in which to layout the RegionObjects.</param>
    void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties);

    /// <summary>
    /// Overload that works on CardRegionView and Card models rather than IRegionObjects. It also
    /// receives GameSizeInfo, which the other overload does not get.
    /// </summary>
    void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo);

  }

}
