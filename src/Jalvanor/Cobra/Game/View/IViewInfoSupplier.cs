using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.View
{
    /// <summary>
    /// Gives the views of the state game's cards and regions, the table size and the layout
    /// properties.
    /// </summary>
    public interface IViewInfoSupplier
    {
        GameSizeInfo SizeInfo { get; }
        PropertyBasedData Properties { get; }
        CardView GetView(Card card);
        CardRegionView GetView(CardRegion region);
    }
}
