/*
 * Places a region's cards along a quadratic Bezier curve between two configured points, bent
 * sideways by a "curve" amount, and turns each card to follow the curve. Layout reads endpoints,
 * offsets and spacing from the properties and maps them through GameSizeInfo. It spaces the cards
 * evenly around the curve's middle and writes each card's position and rotation into its view.
 */
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
	public class RommeLayout : ILayoutBehaviour
	{
		public RommeLayout()
		{
		}

		public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, Core.Model.PropertyBasedData properties)
		{
		}

		public void Layout(CardRegionView regionView, IList<Card> cardList, Core.Model.PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			if (cardList.Count == 0)
			{
				return;
			}

			Vector3 regionPosition = regionView.transform.position;

			int x1 = properties.GetInt("x1", 0);
			int y1 = properties.GetInt("y1", 0);
			Vector3 start = gameSizeInfo.TransformCenterPosition(x1, y1);

			int x2 = properties.GetInt("x2", 0);
			int y2 = properties.GetInt("y2", 0);
			Vector3 end = gameSizeInfo.TransformCenterPosition(x2, y2);

			float overrideRotation = properties.GetFloat("rotation", 0.0f);

			float startX = start.x;
			float startY = start.y;
			float endX = end.x;
			float endY = end.y;
			float curve = properties.GetFloat("curve", 0.0f);

			Vector3 dif = start -  end;
			// Crossing the start-to-end vector with the Z axis gives a direction perpendicular to
			// that line. Scaled by curve, it moves the control point off the midpoint. A curve of
			// 0, or equal endpoints, keeps the path straight.
			Vector3 curveDif = Vector3.Cross(dif, Vector3.forward);
			curveDif = curveDif.normalized * curve;

			Vector3 bezierMid = start + ((end - start) / 2) + curveDif;
			float bezierX = bezierMid.x;
			float bezierY = bezierMid.y;

			float offset = properties.GetFloat("spaceBetweenCards", 0.08f);

			// Cards are centred on t = 0.5. With 3 cards and 0.08 spacing, totalLength is 0.16 and
			// start2 is 0.42, so t is 0.42, 0.50 and 0.58. Enough cards push t outside 0 to 1,
			// placing points beyond the endpoints.
			float totalLength = cardList.Count * offset - offset;
			float start2 = (1 - totalLength) / 2;

			for(int i = 0; i < cardList.Count; i++)
			{
				float t = start2 + i * offset;

				Vector3 normalPosition = GetPointOnBezier(t, startX, startY, bezierX, bezierY, endX, endY, 0.0f);

				Vector3 refValBehind = GetPointOnBezier(t - 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0.0f);
				Vector3 refValInfront = GetPointOnBezier(t + 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0.0f);

				// Points just before and after t give the local direction. Its cross with Z is
				// perpendicular to the curve and becomes the card's up vector.
				Vector3 dif2 = refValBehind - refValInfront;
				Vector3 curveDif2 = Vector3.Cross(dif2, Vector3.forward);
				Vector3 tangentVector = curveDif2.normalized;

				Vector3 angle = Quaternion.LookRotation(Vector3.forward, tangentVector).eulerAngles;

				// The rotation turns the position about the origin before the region position and
				// offset are added. Depth comes from the region view per index.
				Vector3 resultPosition = Quaternion.AngleAxis(overrideRotation, Vector3.forward) * normalPosition;
				resultPosition = resultPosition + regionPosition + this.GetOffset(properties, gameSizeInfo);
				resultPosition.z = regionView.GetZPosForCardIndex(i);

				angle = angle + GetRotation(properties, i);

				var cardView = regionView.GetView(cardList[i]);
				cardView.Position = resultPosition;
				cardView.Rotation = angle;
			}
		}

		private Vector3 GetPointOnBezier(float t, float startX, float startY, float bezierX, float bezierY, float endX, float endY, float z)
		{
			// At t = 0 this gives the start, at t = 1 the end, and the control point pulls the
			// middle.
			float x = ((1 - t) * (1 - t) * startX) + (2 * (1 - t) * t * bezierX) + (t * t * endX);
			float y = ((1 - t) * (1 - t) * startY) + (2 * (1 - t) * t * bezierY) + (t * t * endY);

			return new Vector3(x, y, z);
		}

		protected virtual Vector3 GetOffset(Core.Model.PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			int xOffset = properties.GetInt("xOffset", 0);
			int yOffset = properties.GetInt("yOffset", 0);

			return gameSizeInfo.TransformCenterPosition(xOffset, yOffset);
		}

		protected virtual Vector3 GetRotation(Core.Model.PropertyBasedData properties, int i)
		{
			float rotation = properties.GetFloat("rotation", 0.0f);
			float rotationPerCard = properties.GetFloat("rotationPerCard", 0.0f);

			Vector3 result = Vector3.zero;
			result.z = rotation + rotationPerCard;

			return result;
		}
	}
}
