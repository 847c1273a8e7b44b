/*
 * Extends ClassicCard with two trump-only numbers, each read as an int from the card's properties.
 * TrumpValue adds to the point totals of trump cards, and TrumpInternalValue ranks trumps against
 * each other in KlaverjassenUtil.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Model
{
    public class KlaverjassenCard : ClassicCard
    {
        protected const string keyTrumpValue = "trump_value";
        protected const string keyTrumpInternalValue = "trump_internal_value";

        public KlaverjassenCard() : base()
        {

        }

        public KlaverjassenCard(KlaverjassenCard data) : base(data)
        {
        }

        /// <summary>
        /// Uses the copy constructor, so a copy is still a KlaverjassenCard, as the casts in
        /// KlaverjassenUtil and KlaverjassenSort require.
        /// </summary>
        public override RegionObjectBase Copy()
        {
            return new KlaverjassenCard(this);
        }

        public int TrumpValue
        {
            get
            {
                return GetPropertyAsInt(keyTrumpValue);
            }
        }

        public int TrumpInternalValue
        {
            get
            {
                return GetPropertyAsInt(keyTrumpInternalValue);
            }
        }
    }
}
