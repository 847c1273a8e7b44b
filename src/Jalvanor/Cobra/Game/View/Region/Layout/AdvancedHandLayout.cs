/*
 * Places hand cards along a quadratic Bezier curve, in one or more rows. One overload handles
 * region objects driven by CardGameManager and the other handles card views in a CardRegionView.
 * Both read the same Properties and build the curve from two endpoints and a control point pushed
 * sideways by the curve amount, then take a row and column count from Properties. Each card gets a
 * curve parameter centered on 0.5 within its row, a Z angle from the curve's local direction and a
 * row offset along that angle. Finally the whole layout turns about the curve's origin before the
 * region center and offset are added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
	public class AdvancedHandLayout : ILayoutBehaviour
	{	
		public AdvancedHandLayout()
		{
		}
		
		#region ILayoutBehaviour implementation
		
		/// <summary>
		/// The early return on an empty list matters: with no objects GetRowsAndColumns would
		/// compute rows 0 and then divide by a column count of 0.
		/// </summary>
		public virtual void Layout (CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
		{
			if(objList.Count == 0)
			{
				return;
			}
			Vector3 regionCenter = region.Position;
		
			Properties props = new Properties(properties);
			
			Vector3 startPoint = cgManager.TransformCenterPosition(props.x1, props.y1);
			Vector3 endPoint = cgManager.TransformCenterPosition(props.x2, props.y2);
			Vector3 curvePoint;
			// Crossing the reversed chord with forward gives the chord's normal in the XY plane.
			// For a chord from (-1,0) to (1,0) it is (0,1), so a positive curve bows the hand
			// upward and a negative one bows it downward.
			curvePoint = Vector3.Cross(startPoint - endPoint, Vector3.forward).normalized * props.curve;
			// The control point is the chord midpoint pushed along that normal. With curve 0.5 it
			// lands at (0,0.5), and the curve's own midpoint at t = 0.5 then sits at (0,0.25),
			// half the push.
			Vector3 controlPoint = startPoint + ((endPoint-startPoint)/2.0f) + curvePoint;
			
			Vector3 offSet = GetOffset(props, cgManager);
			Vector3 rotation = GetRotation(props);
			int rows, columns;
			// GetRowColumns later reports how many cards a given row actually holds, so short rows
			// are centered on their own width.
			props.GetRowsAndColumns(objList.Count, out rows, out columns);
			for(int i = 0; i < objList.Count; ++i)
			{
				// With startHorizontal, cards fill one row before moving to the next; otherwise
				// they are dealt across the rows one at a time.
				int curRow = GetCurrentRow(i, objList.Count, rows, columns, props.startHorizontal);
				int ri = GetRowColumns(curRow, objList.Count, rows, columns, props.startHorizontal);
				int curColumn = GetCurrentColumn(i, objList.Count, rows, columns, props.startHorizontal);
				// This span covers the gaps between the row's cards, so the row sits symmetrically
				// about t = 0.5 as in the CardRegionView overload. Example: 5 cards at 0.08 give
				// size 0.32, start 0.34.
				float size = ri * props.spaceBetweenCards - props.spaceBetweenCards;
				float start = (1.0f - size) / 2.0f;
				// A long row can make size exceed 1, giving parameters below 0 or above 1 that
				// extend the curve past its endpoints. Example: 14 cards at 0.08 give size 1.04
				// and start -0.02.
				float curve = start + (curColumn * props.spaceBetweenCards);
				// Sampling 0.01 either side of the card approximates the tangent by a finite
				// difference. Crossing the backward difference with forward yields the normal on
				// the same side as curvePoint.
				Vector3 tangentPointMinus = GetPointOnBezier(curve - 0.01f, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f);
				Vector3 tangentPointPlus = GetPointOnBezier(curve + 0.01f, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f);
				Vector3 perpendicular = Vector3.Cross(tangentPointMinus - tangentPointPlus, Vector3.forward).normalized;
				// LookRotation with forward as the view axis and the normal as up gives a pure Z
				// angle, so cards tilt to follow the curve and fan out where it bends.
				Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, perpendicular);
				Vector3 calculatedRotation = lookRotation.eulerAngles;
				
				// Rows
				Vector3 rowOffset = new Vector3(0, curRow * props.spaceBetweenRows, 0);
				// The row offset is turned by the card's curve angle before the layout rotation is
				// added on the next line, so rows stack along each card's local up axis. Here row
				// 0 sits on the curve and later rows step outward, whereas the CardRegionView
				// overload centers the rows.
				rowOffset = (Quaternion.AngleAxis(calculatedRotation.z, Vector3.forward)*rowOffset);
				calculatedRotation += rotation;
				
				Vector3 pos = GetPointOnBezier(curve, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f) + rowOffset;
				// props.rotation turns the curve-space position about its origin before
				// regionCenter is added, so the whole hand pivots around the region. The same
				// angle also reaches each card's rotation through GetRotation.
				Vector3 rotatedPos = (Quaternion.AngleAxis(props.rotation , Vector3.forward)*pos);			
				
				pos = rotatedPos + regionCenter + offSet;
				// Each higher row adds rowZOffset to the object's index-based depth.
				pos.z = objList[i].GetCardZPosForIndex(i) + curRow * props.rowZOffset;
				objList[i].Place(pos, calculatedRotation);
			}
		}
		
		#endregion
		
		
		/// <summary>
		/// Example: with 7 cards in 2 rows of 4 filled horizontally, card 5 is row 5 / 4 = 1 and
		/// column 5 % 4 = 1.
		/// </summary>
		private int GetCurrentRow(int i, int objCount, int rows, int columns, bool startHorizontal)
		{
			int curRow = i%rows;
			if(startHorizontal)
			{
				curRow = i/columns;
			}
			return curRow;
		}
		
		private int GetCurrentColumn(int i, int objCount, int rows, int columns, bool startHorizontal)
		{
			if(startHorizontal)
			{
				return i%columns;
			}
			return i/rows;
		}
		
		/// <summary>
		/// Counts the cards in one row. When filling vertically, rows after the last card's row are
		/// one card short. Otherwise the last row holds what remains after the full rows. Vertical
		/// example, 7 cards in 3 rows of 3: the last card lands in row 0, so row 0 has 3 cards and
		/// rows 1 and 2 have 2 each. Horizontal example, 7 cards in 2 rows of 4: row 1 has 4 - (8 -
		/// 7) = 3.
		/// </summary>
		private int GetRowColumns(int row, int objCount, int rows, int columns, bool startHorizontal)
		{
			if(!startHorizontal)
			{
				int lastRow = GetCurrentRow(objCount-1, objCount, rows, columns, startHorizontal);
				if(row > lastRow)
				{
					return columns-1;
				}
			}
			int ri = 0;
			if(row+1 == rows)
			{
				int curRowMaxColumns = rows*columns;
				int objMissingOnCurrentRow = curRowMaxColumns-objCount;
				ri = columns - objMissingOnCurrentRow;
			}
			else
			{
				ri = columns;
			}
			return ri;
		}
		
		private Vector3 GetOffset(Properties properties, CardGameManager cgManager)
		{
			return cgManager.TransformCenterPosition(properties.xOffset, properties.yOffset);
		}
		
		private Vector3 GetOffset(Properties properties, GameSizeInfo gameSizeInfo)
		{
			return gameSizeInfo.TransformCenterPosition(properties.xOffset, properties.yOffset);
		}
		
		private Vector3 GetRotation(Properties properties)
		{
			float zRotation = properties.rotation;
			float rotationPerCardIndex = properties.rotationPerCard;
			
			Vector3 rotation = Vector3.zero;
			// The two values are summed into one Z angle with no card index involved, so every
			// card gets the same extra turn.
			rotation.z = zRotation + rotationPerCardIndex;
			return rotation; 
		}
		
		/// <summary>
		/// Quadratic Bezier (1-t)^2 P0 + 2(1-t)t P1 + t^2 P2, evaluated in XY only with z passed
		/// through.
		/// </summary>
		private Vector3 GetPointOnBezier(float t, Vector2 start, Vector2 pos, Vector2 end, float z)
		{
			float tX = (1 - t) * (1 - t) * start.x + 2 * (1 - t) * t * pos.x + t * t * end.x;
			float tY = (1 - t) * (1 - t) * start.y + 2 * (1 - t) * t * pos.y + t * t * end.y;
			return new Vector3(tX, tY, z);
		}
		
		
		
		/// <summary>
		/// Layout settings read from PropertyBasedData; each field's initial value is the default
		/// used when its key is absent.
		/// </summary>
		private class Properties
		{
			public float rowZOffset = 0.2f;
			public float spaceBetweenRows = 0.13f;
			public float spaceBetweenCards = 0.08f;
			public int x1;
			public int y1;
			public int x2;
			public int y2;
			public int xOffset;
			public int yOffset;
			public float rotation;
			public float rotationPerCard;
			public float curve;
			public int maxRows;
			public int maxColumns;
			public bool startHorizontal = true;
			public bool splitMiddle;
			
			public Properties(PropertyBasedData properties)
			{
				x1 = properties.GetInt("x1", x1);
				y1 = properties.GetInt("y1", y1);
				x2 = properties.GetInt("x2", x2);
				y2 = properties.GetInt("y2", y2);
				xOffset = properties.GetInt("xOffset", xOffset);
				yOffset = properties.GetInt("yOffset", yOffset);
				rotation = properties.GetFloat("rotation", rotation);
				rotationPerCard = properties.GetFloat("rotationPerCard", rotationPerCard);
				curve = properties.GetFloat("curve", curve);
				rowZOffset = properties.GetFloat("rowZOffset", rowZOffset);
				spaceBetweenRows = properties.GetFloat("spaceBetweenRows", spaceBetweenRows);
				spaceBetweenCards = properties.GetFloat("spaceBetweenCards", spaceBetweenCards);
				maxRows = properties.GetInt("maxRows", maxRows);
				maxColumns = properties.GetInt("maxColumns", maxColumns);
				// maxRows and maxColumns are exclusive. maxRows wins if both are set, and with
				// neither set the hand becomes a single row.
				if(maxRows > 0 && maxColumns > 0)
				{
					DebugConsole.LogWarning(string.Format("AdvancedHandLayout: can't set both maxRows({0}) and maxColumns({1}) parameters. Only using the maxRows parameter.", maxRows, maxColumns));
					maxColumns = 0;
				}
				else if(maxRows == 0 && maxColumns == 0)
				{
					maxRows = 1;
				}
				startHorizontal = properties.GetBool("startHorizontal", startHorizontal);
				this.splitMiddle = properties.GetBool("splitMiddle", splitMiddle);
			}
			
			/// <summary>
			/// With maxRows set, rows is capped by the card count and columns is the rounded-up
			/// quotient. With maxColumns set, rows is the rounded-up quotient. Columns is
			/// recomputed when filling vertically, or when splitMiddle spreads cards evenly.
			/// Example: 7 cards with maxColumns 5 give rows 2 and columns 5 (rows of 5 and 2). With
			/// splitMiddle, columns becomes 4 (rows of 4 and 3).
			/// </summary>
			public void GetRowsAndColumns(int objCount, out int rows, out int columns)
			{
				rows = Mathf.Min(objCount, maxRows);
				columns = Mathf.Min(objCount, maxColumns);
				if(rows == 0)
				{
					rows = objCount / columns;
					if(objCount % columns != 0)
					{
						rows++;
					}
				}
				if(columns == 0 || !startHorizontal || (splitMiddle && rows > 1))
				{
					columns = objCount / rows;
					if(objCount % rows != 0)
					{
						columns++;
					}
				}
			}
		}


		#region ILayoutBehaviour implementation
		/// <summary>
		/// Uses the same curve and grid as the CardGameManager overload, with three differences:
		/// rows are centered on the curve, depth comes only from the region's index-based z, and
		/// results are written straight to each CardView.
		/// </summary>
		public void Layout (CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
		{
			if(cardList.Count == 0)
			{
				return;
			}
			Properties props = new Properties(properties);
			
			Vector3 regionCenter = regionView.transform.position;
			
			Vector3 startPoint = gameSizeInfo.TransformCenterPosition(props.x1, props.y1);
			Vector3 endPoint = gameSizeInfo.TransformCenterPosition(props.x2, props.y2);
			
			Vector3 curvePoint;
			curvePoint = Vector3.Cross(startPoint - endPoint, Vector3.forward).normalized * props.curve;
			Vector3 controlPoint = startPoint + ((endPoint-startPoint)/2.0f) + curvePoint;
			int rows, columns;
			props.GetRowsAndColumns(cardList.Count, out rows, out columns);
			for(int i = 0; i < cardList.Count; ++i)
			{
				int curRow = GetCurrentRow(i, cardList.Count, rows, columns, props.startHorizontal);
				int curColumn = GetCurrentColumn(i, cardList.Count, rows, columns, props.startHorizontal);
				int ri = GetRowColumns(curRow, cardList.Count, rows, columns, props.startHorizontal);
				float size = ri * props.spaceBetweenCards - props.spaceBetweenCards;
				float start = (1.0f - size) / 2.0f;
				float curve = start + (curColumn * props.spaceBetweenCards);
				Vector3 tangentPointMinus = GetPointOnBezier(curve - 0.01f, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f);
				Vector3 tangentPointPlus = GetPointOnBezier(curve + 0.01f, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f);
				Vector3 perpendicular = Vector3.Cross(tangentPointMinus - tangentPointPlus, Vector3.forward).normalized;
				Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, perpendicular);
				Vector3 calculatedRotation = lookRotation.eulerAngles;
				// offset centers the rows on the curve. With 3 rows at 0.13 it is 0.13, so rows 0,
				// 1 and 2 sit at +0.13, 0 and -0.13 along the normal.
				float offset = (rows-1)*props.spaceBetweenRows/2.0f;
				Vector3 rowOffSet = new Vector3(0, -1 * curRow * props.spaceBetweenRows + offset, 0);
				rowOffSet = (Quaternion.AngleAxis(calculatedRotation.z, Vector3.forward)*rowOffSet);
				
				Vector3 pos = GetPointOnBezier(curve, (Vector2)startPoint, (Vector2)controlPoint, (Vector2)endPoint, 0.0f) + rowOffSet;
				Vector3 rotatedPos = (Quaternion.AngleAxis(props.rotation , Vector3.forward)*pos);
				
				pos = rotatedPos + regionCenter + GetOffset(props, gameSizeInfo);
				pos.z = regionView.GetZPosForCardIndex(i);
				// The layout and per-card angles are added only after the row offset was rotated,
				// keeping that offset tied to the curve angle alone.
				calculatedRotation += GetRotation(props);
				CardView view = regionView.GetView(cardList[i]);
				view.Position = pos;
				view.Rotation = calculatedRotation;
			}
		}
		#endregion
	}
}
