/*
 * Lays out the cards of a trick pile by depth only. Each card gets the z position for its index in
 * the given list. A card with a queued move is placed at its queued position and rotation with
 * that z, and then its queue is cleared. Nothing happens when the region holds no cards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.Game.Bridge {
	public class BridgeTrickPile : ILayoutBehaviour {

		public void Layout( CardGameManager cgManager, List< IRegionObject > objList, IRegion region, PropertyBasedData properties ) {

			int i = 0;
			// The emptiness test reads the region's own list, not objList.
			var cardObject = region.GetRegionObjectList().LastOrDefault();

			if (cardObject != null) {
				foreach (IRegionObject reg in objList){ 
					float z = reg.GetCardZPosForIndex(i);

					if( reg.HasQueuedLayout() ){
						Vector3 queuedPosition = reg.GetQueuedPosition();
						// Replacing only z keeps the queued x and y but applies the pile's
						// stacking depth.
						queuedPosition.z = z;
						reg.Place(queuedPosition, reg.GetQueuedRotation());
						reg.ResetQueuedLayout();
					} else {
						reg.SetZpos( z );
					}
					i++;
				}
			}
		}

		// Only the classic games lay out with this behaviour; card models never reach it.
		public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
		}
	}
}
