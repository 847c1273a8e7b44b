/*
 * Picks every card tied at the lowest or highest InternalValue, with an optional inclusive bound.
 * The contracts use these helpers to narrow their candidate plays before choosing one at random.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
  public class ContractUtil
  {
    /// <summary>
    /// Returns all cards that share the smallest InternalValue not below minInternalValue, in input
    /// order. Cards under the bound are skipped, and an empty input or one where every card is
    /// skipped gives an empty list. Each card's data must be a ClassicCard, or the cast throws.
    /// </summary>
    public static List<IRegionObject> GetLowestValueCards(List<IRegionObject> cards, int minInternalValue = int.MinValue)
    {
      List<IRegionObject> result = new List<IRegionObject>();
      int currentMinValue = int.MaxValue;

      foreach (IRegionObject card in cards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();
        if (classicCard.InternalValue < minInternalValue)
        {
          continue;
        }

        if (classicCard.InternalValue < currentMinValue)
        {
          result.Clear();
          result.Add(card);
          currentMinValue = classicCard.InternalValue;
        }
        else if (classicCard.InternalValue == currentMinValue)
        {
          result.Add(card);
        }
      }
      return result;
    }

    /// <summary>
    /// Mirrors the method above with an inclusive upper bound. For values 3, 7, 7, 10 and a max of
    /// 8, the 10 is skipped and both 7s are returned.
    /// </summary>
    public static List<IRegionObject> GetHighestValueCards(List<IRegionObject> cards, int maxInternalValue = int.MaxValue)
    {
      List<IRegionObject> result = new List<IRegionObject>();
      int currentMaxValue = int.MinValue;
      foreach (IRegionObject card in cards)
      {
        ClassicCard classicCard = (ClassicCard)card.GetData();

        if (classicCard.InternalValue > maxInternalValue)
        {
          continue;
        }

        if (classicCard.InternalValue > currentMaxValue)
        {
          result.Clear();
          result.Add(card);
          currentMaxValue = classicCard.InternalValue;
        }
        else if (classicCard.InternalValue == currentMaxValue)
        {
          result.Add(card);
        }
      }
      return result;
    }
  }
}
