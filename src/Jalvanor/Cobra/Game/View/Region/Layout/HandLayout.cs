/*
 * Spreads a region's cards evenly along a quadratic curve and tilts each card to follow it. The
 * layout for IRegionObject items is virtual and gets its offset and extra rotation through
 * protected virtual hooks, so a subclass can move or tilt single cards. The card-view layout
 * repeats the same maths but calls the GameSizeInfo offset hook and the index-only rotation hook
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.View.Region.Layout {
	public class HandLayout : ILayoutBehaviour {

		public HandLayout() {}

		/// <summary>
		/// Cards are spaced by spaceBetweenCards (default 0.08) in the curve parameter t, not in
		/// world units. Each card's z comes from its own GetCardZPosForIndex, using its list index.
		/// </summary>
		public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties) {
			if (objList.Count == 0) {
				return;
			}

			Vector3 globalPosition = region.Position;
			
			int x1 = properties.GetInt("x1", 0);
			int y1 = properties.GetInt("y1", 0);
			Vector3 startPosition = cgManager.TransformCenterPosition(x1, y1);

			int x2 = properties.GetInt("x2", 0);
			int y2 = properties.GetInt("y2", 0);
			Vector3 endPosition = cgManager.TransformCenterPosition(x2, y2);
			
			float rotation = properties.GetFloat("rotation", 0f);

			float startX = startPosition.x;
			float startY = startPosition.y;
			float endX = endPosition.x;
			float endY = endPosition.y;

			float curve = properties.GetFloat("curve", 0f);
			Vector3 offset = (Vector3.Cross((startPosition - endPosition), Vector3.forward)).normalized	 * curve;
			Vector3 bezier = startPosition + (endPosition - startPosition) / 2 + offset;

			float bezierX = bezier.x;
			float bezierY = bezier.y;

			float spaceBetweenCards = properties.GetFloat("spaceBetweenCards", 0.08f);
			float objListLength = (objList.Count * spaceBetweenCards) - spaceBetweenCards;
			// Centres the run on t = 0.5. Example: 5 cards at a spacing of 0.08 give a span of
			// 0.32, so t runs 0.34, 0.42, 0.50, 0.58, 0.66. At 0.08, fourteen or more cards make
			// the span exceed 1, and the outer cards land past the curve's endpoints.
			float spaceFromMiddle = (1 - objListLength) / 2;

			for (var i = 0; i < objList.Count; i++) {
				float t = spaceFromMiddle + ( i * spaceBetweenCards);
				Vector3 position = GetPointOnBezier(t, startX, startY, bezierX, bezierY, endX, endY, 0f);

				Vector3 positionBehind = GetPointOnBezier(t - 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);
				Vector3 positionFirstInFront = GetPointOnBezier(t + 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);

				// The normal taken from tangent samples 0.01 either side of t becomes the card's
				// up direction.
				Vector3 direction = (Vector3.Cross((positionBehind - positionFirstInFront), Vector3.forward)).normalized;
				Vector3 rotate = Quaternion.LookRotation(Vector3.forward, direction).eulerAngles;

				// Move to the correct position.
				position = Quaternion.AngleAxis(rotation, Vector3.forward) * position;
				// The curve point is turned about z before the region position and offset are
				// added. The offset hook is asked once per card, so an override may shift
				// individual cards.
				position = position + globalPosition + GetOffset(properties, cgManager, objList, i);

				// Set z position.
                position.z = objList[i].GetCardZPosForIndex(i);

				// Move the card.
				objList[i].Place(position, rotate + GetRotation(properties, objList, i));
			}
		}

		/// <summary>
		/// The base offset ignores the list and the index, so every card gets the same
		/// xOffset/yOffset shift.
		/// </summary>
		protected virtual Vector3 GetOffset(PropertyBasedData properties, CardGameManager cgManager, List<IRegionObject> objList, int index) {
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			return cgManager.TransformCenterPosition(xOffset, yOffset);
		}

		// The tilt hook gets the list and index, so an override can tilt individual cards.
		protected virtual Vector3 GetRotation(PropertyBasedData properties, List<IRegionObject> objList, int index) {
			return GetRotation(properties, index);
		}

		/// <summary>
		/// The base tilt ignores the index and adds rotation plus rotationPerCard to every card, on
		/// top of the curve-following angle.
		/// </summary>
		protected virtual Vector3 GetRotation(PropertyBasedData properties, int i) {
			float rotation = properties.GetFloat("rotation", 0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
			Vector3 additionalRotation = Vector3.zero;
			additionalRotation.z = rotation + rotationPerCard;
			return additionalRotation;
		}

		/// <summary>
		/// Quadratic Bezier curve at t, running from start through the control point to end.
		/// </summary>
		private Vector3 GetPointOnBezier(float t, float startX, float startY, float bezierX, float bezierY, float endX, float endY, float z) {
			float x = (1 - t) * (1 - t) * startX + 2 * (1 - t) * t * bezierX + t * t * endX;
			float y = (1 - t) * (1 - t) * startY + 2 * (1 - t) * t * bezierY + t * t * endY;
			return new Vector3(x, y, z);
		}


		#region Grouped Layout

		/// <summary>
		/// Not virtual; it calls GetOffset(properties, gameSizeInfo) and GetRotation(properties,
		/// i), so overriding the list-based hooks changes only the other overload.
		/// </summary>
		public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			if (cardList.Count == 0) {
				return;
			}

			Vector3 globalPosition = regionView.transform.position;

			int x1 = properties.GetInt("x1", 0);
			int y1 = properties.GetInt("y1", 0);
			Vector3 startPosition = gameSizeInfo.TransformCenterPosition(x1, y1);

			int x2 = properties.GetInt("x2", 0);
			int y2 = properties.GetInt("y2", 0);
			Vector3 endPosition = gameSizeInfo.TransformCenterPosition(x2, y2);

			float rotation = properties.GetFloat("rotation", 0f);

			float startX = startPosition.x;
			float startY = startPosition.y;
			float endX = endPosition.x;
			float endY = endPosition.y;

			float curve = properties.GetFloat("curve", 0f);
			Vector3 offset = (Vector3.Cross((startPosition - endPosition), Vector3.forward)).normalized * curve;
			Vector3 bezier = startPosition + (endPosition - startPosition) / 2 + offset;

			float bezierX = bezier.x;
			float bezierY = bezier.y;

			float spaceBetweenCards = properties.GetFloat("spaceBetweenCards", 0.08f);
			float cardListLength = (cardList.Count * spaceBetweenCards) - spaceBetweenCards;
			float spaceFromMiddle = (1 - cardListLength) / 2;

			for (var i = 0; i < cardList.Count; i++)
			{
				float t = spaceFromMiddle + (i * spaceBetweenCards);
				Vector3 position = GetPointOnBezier(t, startX, startY, bezierX, bezierY, endX, endY, 0f);

				Vector3 positionBehind = GetPointOnBezier(t - 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);
				Vector3 positionFirstInFront = GetPointOnBezier(t + 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);

				Vector3 direction = (Vector3.Cross((positionBehind - positionFirstInFront), Vector3.forward)).normalized;
				Vector3 rotate = Quaternion.LookRotation(Vector3.forward, direction).eulerAngles;

				// Move to the correct position.
				position = Quaternion.AngleAxis(rotation, Vector3.forward) * position;
				position += globalPosition + GetOffset(properties, gameSizeInfo);

				// Set z position.
                position.z = regionView.GetZPosForCardIndex(i);
				// Calls the index hook directly, so the list-based rotation hook is skipped here.
				rotate += GetRotation(properties, i);

				// Move the card.
				var cardView = regionView.GetView(cardList[i]);
				cardView.Position = position;
				cardView.Rotation = rotate;
			}
		}

		/// <summary>
		/// Offset hook for card views: the same xOffset/yOffset keys, converted through
		/// GameSizeInfo.
		/// </summary>
		protected virtual Vector3 GetOffset(PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);
			return gameSizeInfo.TransformCenterPosition(xOffset, yOffset);
		}

		#endregion



	}
}
