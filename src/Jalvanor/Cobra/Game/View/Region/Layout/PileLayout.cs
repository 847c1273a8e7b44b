/*
 * Stacks a region's cards into a pile, raising each card by cardOffset along the pile's local y
 * axis and showing only the top maxCards (default 16). Cards beneath the visible ones are
 * deactivated but still positioned and rotated, directly rather than through the normal placement
 * path. Both overloads share this logic; the card-view one also orders the sibling transforms by
 * list index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Layout {
	public class PileLayout : ILayoutBehaviour {

		public PileLayout() {}
		
		public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties) {
			Vector3 globalPosition = region.Position;
			
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			Vector3 positionOffset = cgManager.TransformCenterPosition(xOffset, yOffset);
			
			float cardOffset = properties.GetFloat("cardOffset", 0.002f);
			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard =properties.GetFloat("rotationPerCard", 0f);
			int maxCards = properties.GetInt("maxCards", 16);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;
			
			int maxVisibleCards = Mathf.Min(maxCards, objList.Count);
			for (int i = 0; i < objList.Count; i++) {
				// The last maxVisibleCards entries form the visible top. Example: 20 cards with
				// maxCards 16 hide indices 0 to 3; a maxCards of 0 or less hides every card.
				bool isVisible = objList.Count - i <= maxVisibleCards;
				objList[i].GetGameObject().SetActive(isVisible);
				
				// The index is shifted so the lowest visible card sits at 0 and hidden cards go
				// negative. With 20 cards and 16 visible, index 4 gets 0, index 19 gets 15 and
				// index 0 gets -4.
				Vector3 localPosition = new Vector3(0, i - (objList.Count - maxVisibleCards), 0) * cardOffset;
				// Move to the correct position
				localPosition = Quaternion.AngleAxis(rotation, Vector3.forward) * localPosition;
				localPosition = localPosition + globalPosition + positionOffset;
				// Set z position
                localPosition.z = objList[i].GetCardZPosForIndex(i);
				if (isVisible) {
					objList[i].Place(localPosition, additionalRotation);
				} else {
					// Hidden objects are teleported and their rotation is set on the transform,
					// bypassing Place.
					cgManager.TeleportCards(localPosition, new IRegionObject[]{ objList[i] });
					objList[i].GetGameObject().transform.rotation = Quaternion.Euler(additionalRotation);
				}
			}
		}

		public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			Vector3 globalPosition = regionView.transform.position;

			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			Vector3 positionOffset = gameSizeInfo.TransformCenterPosition(xOffset, yOffset);

			float cardOffset = properties.GetFloat("cardOffset", 0.002f);
			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
			int maxCards = properties.GetInt("maxCards", 16);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;

			int maxVisibleCards = Mathf.Min(maxCards, cardList.Count);
			for (int i = 0; i < cardList.Count ; i++) {
				var cardView = regionView.GetView(cardList[i]);
				bool isVisible = cardList.Count - i <= maxVisibleCards;
				// Keeps the views' sibling order matching the list order.
				cardView.transform.SetSiblingIndex(i);
				cardView.gameObject.SetActive(isVisible);

				Vector3 localPosition = new Vector3(0, i - (cardList.Count - maxVisibleCards), 0) * cardOffset;
				// Move to the correct position
				localPosition = Quaternion.AngleAxis(rotation, Vector3.forward) * localPosition;
				localPosition = localPosition + globalPosition + positionOffset;
				// Set z position
                localPosition.z = regionView.GetZPosForCardIndex(i);

                if (isVisible) {
					cardView.Position = localPosition;
					cardView.Rotation = additionalRotation;
				} else {
					// Hidden views get their transform set directly instead of through the view's
					// Position and Rotation.
					cardView.transform.position = localPosition;
					cardView.transform.rotation = Quaternion.Euler(additionalRotation);
				}
			}
		}


	}
}
