using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.BigTwo
{
    /// <summary>
    /// Typed access to the data of a region object, as BigTwoUtil reads it.
    /// </summary>
    public static class RegionObjectExtensions
    {
        public static T GetData<T>(this IRegionObject obj) where T : RegionObjectBase
        {
            return (T)obj.GetData();
        }
    }
}
