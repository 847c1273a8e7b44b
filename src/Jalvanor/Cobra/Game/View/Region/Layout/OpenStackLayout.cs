/*
 * Lines cards up along the straight segment between two configured points, all with the same
 * rotation. By default the spacing is the segment length divided by the card count, and the row is
 * centred on the region position. A non-negative fixedStart instead anchors the first card at that
 * fraction of the way along the segment. Both Layout overloads share this maths: one places
 * IRegionObject items, the other sets card-view Position and Rotation.
 */
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Layout {
	public class OpenStackLayout : ILayoutBehaviour {

		public OpenStackLayout() { }

		public void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties) {
			if (objList.Count == 0) {
				return;
			}

			Vector3 globalPosition = region.Position;
			
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			Vector2 positionOffset = cgManager.TransformCenterPosition(xOffset, yOffset);
			
			int x1 = properties.GetInt("x1", 0);
			int y1 = properties.GetInt("y1", 0);
			Vector2 startPosition = cgManager.TransformCenterPosition(x1, y1);

			int x2 = properties.GetInt("x2", 0);
			int y2 = properties.GetInt("y2", 0);
			Vector2 endPosition = cgManager.TransformCenterPosition(x2, y2);
			
			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;
			
			Vector2 direction = (endPosition - startPosition);
			Vector2 normalizedDirection = direction.normalized;
			// The count is never zero here because of the early return. Example: endpoints 4 units
			// apart with 4 cards give a spacing of 1, unless fixedOffset overrides it.
			float fixedOffset = direction.magnitude / objList.Count;
			fixedOffset = properties.GetFloat("fixedOffset", fixedOffset);
			float fixedStart = properties.GetFloat("fixedStart", -1);
			// Vector2.Lerp clamps its fraction to 0..1, so values above 1 act as 1. This point is
			// only used when fixedStart >= 0.
			Vector2 startPositionWithOffset = Vector2.Lerp(startPosition, endPosition, fixedStart);
			// Negated half row length. With 4 cards spaced 1 apart it is -1.5, which puts the
			// cards at -1.5, -0.5, 0.5 and 1.5 along the direction, centred on zero wherever the
			// endpoints lie.
			float maxOffset = ((objList.Count - 1) * fixedOffset) / 2 * - 1;
			for (int i = 0; i < objList.Count; i++) {
				Vector3 localPosition = (maxOffset + fixedOffset * i) * normalizedDirection;
				if (fixedStart >= 0) {
					localPosition = startPositionWithOffset + (fixedOffset * i) * normalizedDirection;
				}
				// Move to the correct position
				localPosition = Quaternion.AngleAxis(rotation, Vector3.forward) * localPosition;
				// The row is turned about z before the region position and offset are added, so
				// rotation swings it around the region's origin.
				localPosition = localPosition + globalPosition + (Vector3)positionOffset;
				// Set z position
                localPosition.z = objList[i].GetCardZPosForIndex(i);

				// Move the card
				objList[i].Place(localPosition, additionalRotation);
			}
		}

		/// <summary>
		/// Card-view version of the same layout, positioned from the view's transform, with sizes
		/// taken from GameSizeInfo.
		/// </summary>
		public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			if (cardList.Count == 0)
			{
				return;
			}

			Vector3 globalPosition = regionView.transform.position;

			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			Vector2 positionOffset = gameSizeInfo.TransformCenterPosition(xOffset, yOffset);

			int x1 = properties.GetInt("x1", 0);
			int y1 = properties.GetInt("y1", 0);
			Vector2 startPosition = gameSizeInfo.TransformCenterPosition(x1, y1);

			int x2 = properties.GetInt("x2", 0);
			int y2 = properties.GetInt("y2", 0);
			Vector2 endPosition = gameSizeInfo.TransformCenterPosition(x2, y2);

			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;

			Vector2 direction = (endPosition - startPosition);
			Vector2 normalizedDirection = direction.normalized;
			float fixedOffset = direction.magnitude / cardList.Count;
			fixedOffset = properties.GetFloat("fixedOffset", fixedOffset);
			float fixedStart = properties.GetFloat("fixedStart", -1);
			Vector2 startPositionWithOffset = Vector2.Lerp(startPosition, endPosition, fixedStart);
			float maxOffset = ((cardList.Count - 1) * fixedOffset) / 2 * -1;
			
			// Move all cardviews.
			for (int i = 0; i < cardList.Count; i++) {
				Vector3 localPosition = (maxOffset + fixedOffset * i) * normalizedDirection;
				if (fixedStart >= 0) {
					localPosition = startPositionWithOffset + (fixedOffset * i) * normalizedDirection;
				}
				// Move to the correct position
				localPosition = Quaternion.AngleAxis(rotation, Vector3.forward) * localPosition;
				localPosition = localPosition + globalPosition + (Vector3)positionOffset;
				
				// Set z position
                localPosition.z = regionView.GetZPosForCardIndex(i);

                // Move the card
                var cardView = regionView.GetView(cardList[i]);
                cardView.Position = localPosition;
                cardView.Rotation = additionalRotation;
            }
		}



	}
}
