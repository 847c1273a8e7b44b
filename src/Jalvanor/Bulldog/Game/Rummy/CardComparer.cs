/*
 * Treats two region objects as the same card when their ClassicCard data share InternalValue and
 * Suit, so sets and dictionaries match cards by value rather than by object.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Rummy
{
    public class CardComparer : IEqualityComparer<IRegionObject>
    {
        public bool Equals(IRegionObject x, IRegionObject y)
        {
            // This check also covers the case where both are null.
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;

            // Both objects must carry ClassicCard data, or the cast throws InvalidCastException.
            return ((ClassicCard)x.GetData()).InternalValue == ((ClassicCard)y.GetData()).InternalValue &&
                   ((ClassicCard)x.GetData()).Suit == ((ClassicCard)y.GetData()).Suit;
        }

        public int GetHashCode(IRegionObject obj)
        {
            if (ReferenceEquals(obj, null)) return 0;
            var hashInternalValue = ((ClassicCard)obj.GetData()).InternalValue.GetHashCode();
            var hashType = ((ClassicCard)obj.GetData()).Suit.GetHashCode();

            // Equal cards always get equal hashes, which keeps this consistent with Equals.
            return hashInternalValue ^ hashType;
        }
    }
}
