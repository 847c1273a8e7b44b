/*
 * Holds the screen placement and behaviour settings that LayoutParser reads for one CardRegion:
 * edge distances in reference coordinates, a z value, whether cards can be rearranged, and the
 * chosen layout, sort and trigger behaviours.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.IO {
    public class CardRegionViewInfo {

        public CardRegionViewInfo(CardRegion region) {
            this.Region = region;
        }

        public CardRegion Region { get; set; }

        /// <summary>
        /// Top and Bottom are distances from the top and bottom edges of the reference area, as
        /// LayoutParser derives them; Left and Right are measured likewise from the left and right
        /// edges.
        /// </summary>
        public int Top { get; set; }
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }
        public float ZIndex { get; set; }

        public bool CanRearrangeCards { get; set; }

        public VisualRegionViewInfo VisualRegionViewInfo { get; set; }

        public string SortBehaviour { get; set; }
        public string LayoutBehaviour { get; set; }

        public PropertyBasedData LayoutProperties { get; set; }

        public List<RegionBehaviour> BehaviourList { get; set; }

    }
}
