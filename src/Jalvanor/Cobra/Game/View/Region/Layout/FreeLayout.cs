/*
 * Leaves cards where they are put instead of arranging them. The manager overload only applies a
 * queued move or refreshes depth by index. The card-view overload keeps a card at its queued or
 * current position when that point lies inside the region's rectangle. Otherwise it drops the card
 * near the previous card, or at a random spot in the region for the first card, with a random
 * tilt.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
	public class FreeLayout : ILayoutBehaviour
	{
		
		public FreeLayout()
		{
			
		}
		
		#region ILayoutBehaviour implementation 
		
		public void Layout (CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
		{
			int i = 0;
			
			foreach(IRegionObject o in objList)
			{
				float zPos = o.GetCardZPosForIndex(i);
				
				// A queued move is applied once and then cleared; without one, only the depth
				// changes.
				if (o.HasQueuedLayout())
				{
					Vector3 targetPosition = o.GetQueuedPosition();
					targetPosition.z = zPos;	
					
					o.Place(targetPosition, o.GetQueuedRotation());
					o.ResetQueuedLayout();
				}
				else
				{
					o.SetZpos(zPos);
				}
				
				++i;
			}
		}
		
		#endregion

		#region ILayoutBehaviour implementation

		public void Layout (CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			// The rectangle is centered on the region's transform, and Rect.Contains with a
			// Vector3 tests only x and y.
			Rect regionRect = new Rect();
			regionRect.size = regionView.Size;
			regionRect.center = regionView.transform.position;
			Vector3 pos = Vector3.zero;
			for(int i = 0;i < cardList.Count; ++i)
			{
				Card card = cardList[i];
				CardView view = regionView.GetView(card);
				Vector3? queuedPosition = view.QueuedPosition;
				if(queuedPosition != null && regionRect.Contains(queuedPosition.Value))
				{
					pos = queuedPosition.Value;
				}
				else if(regionRect.Contains(view.Position))
				{
					pos = view.Position;
				}
				else
				{
					Card prevCard = null;
					if(i > 0)
						prevCard = cardList[i-1];
					pos = PlayCardToRegion(view, regionView, regionView.GetView(prevCard));
					// Only cards brought in from outside the rectangle get a new random angle,
					// from -35 to 34 degrees.
					view.Rotation = new Vector3(0, 0, UnityEngine.Random.Range(-35, 35));
				}
				pos.z = regionView.GetZPosForCardIndex(i);
				view.Position = pos;
			}
		}
		
		/// <summary>
		/// Half the card's renderer size insets the random area so the card's unrotated bounds stay
		/// inside. Example: a 4 by 2 region at the origin with a 1 by 1.4 card gives x in -1.5 to
		/// 1.5 and y in -0.3 to 0.3. With a reference card, the spot is that card's queued or
		/// current position moved by up to 0.2 on each axis.
		/// </summary>
		protected Vector3 PlayCardToRegion(CardView card, CardRegionView regionView, CardView posRefCard)
		{
			float x;
			float y;
			float minOffset = -0.2f;
			float maxOffset = 0.2f;
			
			float cardWidth = card.GetComponent<Renderer>().bounds.size.x / 2f;
			float cardHeight = card.GetComponent<Renderer>().bounds.size.y / 2f;
			
			Rect regionRect = new Rect();
			regionRect.size = regionView.Size;
			regionRect.center = regionView.transform.position;
			if(posRefCard != null)
			{
				Vector3? queuedPosition = posRefCard.QueuedPosition;
				Vector3 pos = posRefCard.Position;
				if(queuedPosition != null) pos = queuedPosition.Value;
					
				x = pos.x + UnityEngine.Random.Range(minOffset, maxOffset);
				y = pos.y + UnityEngine.Random.Range(minOffset, maxOffset);
			}
			else
			{
				x = UnityEngine.Random.Range(regionRect.xMin + cardWidth, regionRect.xMax - cardWidth);
				y = UnityEngine.Random.Range(regionRect.yMin + cardHeight, regionRect.yMax - cardHeight);
			}
			
			return new Vector3(x, y, regionView.transform.position.z);
		}
		#endregion
	}
}
