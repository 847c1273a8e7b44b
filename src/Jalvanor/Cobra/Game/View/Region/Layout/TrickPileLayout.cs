/*
 * Stacks cards as a pile of tricks: every pileCount cards form one trick. Tricks step up the local
 * y axis by trickOffset and cards within a trick by cardOffset, and tricks past maxPiles share the
 * height of the last allowed trick. A counter prefab, created on first need and kept in the
 * instance's fields, shows the number of complete tricks. It is shown when that number exceeds
 * maxPiles or when alwaysShowIndicator is set, and hidden otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Cobra.Game.View.Region.Layout {
	public class TrickPileLayout : ILayoutBehaviour {

		/// <summary>
		/// Created once from indicatorPrefab and parented under the region, then reused and toggled
		/// by later Layout calls.
		/// </summary>
		private GameObject textMeshGameObject;
		private LocalizedTextMeshPro textMesh;

		public TrickPileLayout() {}

		public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties) {
			Vector3 globalPosition = region.Position;
			
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			Vector3 positionOffset = cgManager.TransformCenterPosition(xOffset, yOffset);
			
			float cardOffset = properties.GetFloat("cardOffset", 0.002f);
			float trickOffset = properties.GetFloat("trickOffset", 0.1f);
			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;

			int pileCount = properties.GetInt("pileCount", 4);	
			// Clamped to at least 1, so the divisions below never divide by zero.
			pileCount = Mathf.Clamp(pileCount, 1, Int32.MaxValue);
			int maxPiles = properties.GetInt("maxPiles", 50);
			
			string indicatorPrefab = properties.GetString("indicatorPrefab");
			bool alwaysShowIndicator = properties.GetBool("alwaysShowIndicator", false);
			int indicatorOffsetX = properties.GetInt("indicatorOffsetX", 0);
			int indicatorOffsetY = properties.GetInt("indicatorOffsetY", 0);
			Vector3 indicatorOffset = cgManager.TransformCenterPosition(indicatorOffsetX, indicatorOffsetY);

			// Show prefab if needed
			if (objList.Count / pileCount > maxPiles || alwaysShowIndicator) {
				if (textMesh == null) {
					if (!string.IsNullOrEmpty(indicatorPrefab)) {
						textMeshGameObject = UnityEngine.Object.Instantiate(Resources.Load(indicatorPrefab)) as GameObject;
						if (textMeshGameObject != null) {
							textMesh = textMeshGameObject.GetComponentInChildren<LocalizedTextMeshPro>();
							textMeshGameObject.transform.parent = (region as RegionView).transform;
						}
					}
				} else {
					textMeshGameObject.gameObject.SetActive(true);
				}

				if (textMesh != null) {
					if (objList.Count > 0) {
						// The indicator's z comes from the z index one past the last card.
						indicatorOffset.z = objList[0].GetCardZPosForIndex(objList.Count);
					}
					textMeshGameObject.transform.localPosition = indicatorOffset;
					// Integer division counts only complete tricks: 10 cards with pileCount 4 show
					// 2.
					textMesh.Key = (objList.Count / pileCount).ToString();
				}
			} else if (textMeshGameObject != null) {
				textMeshGameObject.SetActive(false);
			}

			// Move cards depending on pile layout.
			for (int i = 0; i < objList.Count; i++) {
				// Example with pileCount 4, trickOffset 0.1 and cardOffset 0.002: card 9 is in
				// trick 2 at slot 1, so its height is 0.2 + 0.002 = 0.202.
				float localTrickOffset = (i / pileCount) * trickOffset;
				float localVericalOffset = (i % pileCount) * cardOffset;
				// Tricks at or past maxPiles are held at (maxPiles - 1) * trickOffset but keep
				// their in-trick card offset.
				if (i / pileCount >= maxPiles) {
					localTrickOffset = (maxPiles - 1) * trickOffset;
				}
				
				Vector3 localPosition = new Vector3(0, 1, 0) * (localTrickOffset + localVericalOffset);
				// Move cards to the correct position
				localPosition = Quaternion.AngleAxis(rotation, Vector3.forward) * localPosition;
				localPosition = localPosition + globalPosition + positionOffset;
				// Set z position
                localPosition.z = objList[i].GetCardZPosForIndex(i);

				// Move the card
				objList[i].Place(localPosition, additionalRotation);
			}
		}

		public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
		}


	}
}
