/*
 * Arranges card region objects into rows of groups for a Rummy-style table. Layout buckets the
 * objects by their integer "group" property. SortGroupsAndSequencesAndFillBoard then packs those
 * groups into a 4-by-5 board of rows and columns, using GetObjectCountOfRow to find spare room in
 * earlier rows. Layout then walks the board row by row. It gives each group a horizontal slot
 * whose start depends on the size of the group before it, and places the group's cards along a
 * curve through that slot. The board and the group dictionary are shared instance state, rebuilt
 * on every Layout call.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

public class RummyLayout : ILayoutBehaviour
{
    
    private const int LENGTH_TABLE = 500;
    private const int HEIGHT_ROW = 140;
    private const int PADDING_HEIGHT = 20;
    private const int PADDING_WIDTH = 75;
    private const int FACTOR_LENGTH_COUNT = 13;
    private const int MAX_CARDS_PER_ROW = 13;
    /// <summary>
    /// Maps each group id to the objects carrying that id, in the order they appear in the object
    /// list.
    /// </summary>
    private Dictionary<int, List<IRegionObject>> objectsPerGroup = new Dictionary<int, List<IRegionObject>>();
     /// <summary>
     /// Indexed by row, then column. Each occupied cell holds one group's list, and unoccupied
     /// cells stay null.
     /// </summary>
     private List<IRegionObject>[,] board = new List<IRegionObject>[4, 5];

    public RummyLayout()
    {
        
    }

    public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
    {
         // Both are rebuilt here so no group from an earlier call survives. An empty list returns
         // with an empty board and places nothing.
         board = new List<IRegionObject>[4, 5];
        objectsPerGroup = new Dictionary<int, List<IRegionObject>>();
        if (objList.Count == 0)
            return;

        foreach (var obj in objList)
        {
            // Objects with the same group value end up in one list, so a meld is packed and placed
            // as one unit.
            var group = obj.GetData().GetPropertyAsInt("group");
            if (objectsPerGroup.ContainsKey(group))
                objectsPerGroup[group].Add(obj);
            else
                objectsPerGroup.Add(group, new List<IRegionObject>() { obj });
        }

        SortGroupsAndSequencesAndFillBoard();

        var regionPosition = region.Position;
        var payload = new List<int>();
        // Counts the occupied columns of each row and skips rows with none. Payload ends up with
        // one column count per nonempty row, and its index k is then used as the board row.
        for (int i = 0; i < board.GetLength(0); i++)
        {
            var rowObjectCount = 0;
            for (int j = 0; j < board.GetLength(1); j++)
            {
                if (board[i, j] != null)
                    rowObjectCount = rowObjectCount + 1;
            }

            if (rowObjectCount > 0)
                payload.Add(rowObjectCount);
        }
        for (int k = 0; k < payload.Count; k++)
        {
            var cardsPerRowCount = payload[k];
            var yOffsetBot = 0;
            var yOffsetTop = 0;
            // Sets a fixed vertical offset per row, in the units passed to
            // TransformCenterPosition. Rows 0 and 1 sit at 20 and 160, and rows 2 and 3 at -120
            // and -260. Any other k keeps 0.
            switch (k)
            {
                case 0:
                    yOffsetBot = k * HEIGHT_ROW + PADDING_HEIGHT;
                    yOffsetTop = k * HEIGHT_ROW + PADDING_HEIGHT;
                    break;
                case 1:
                    yOffsetBot = k * HEIGHT_ROW + PADDING_HEIGHT;
                    yOffsetTop = k * HEIGHT_ROW + PADDING_HEIGHT;
                    break;
                case 2:
                    yOffsetBot = -120;
                    yOffsetTop = -120;
                    break;
                case 3:
                    yOffsetBot = -260;
                    yOffsetTop = -260;
                    break;
            }
           
            // Each column's slot is 50 units wide. It starts at the previous slot's end plus 30
            // units per card of the previous group, or 25 once that group has 5 or more. Example:
            // the first slot spans -250 to -200, and after a 3-card group the next spans -110 to
            // -60.
            var xOffsetBot = -250;
            int upperCardCountFromPreviousRow = 0;
            for (int i = 0; i < cardsPerRowCount; i++)
            {
                int yDifference = 0;
                if (upperCardCountFromPreviousRow < 5)
                    yDifference = 30;
                else
                    yDifference = 25;
                var xOffsetTop = xOffsetBot + yDifference * upperCardCountFromPreviousRow;
                var xEndPosHand = xOffsetTop + 50;
                xOffsetBot = xEndPosHand;
            
                // This is read after the gap above is computed, so the gap reflects the preceding
                // column's group.
                upperCardCountFromPreviousRow = board[k, i].Count;
                // Both ends use the same y, and p1 is their midpoint, so the quadratic curve
                // reduces to the straight line p0 + t(p2 - p0).
                var consumeDiscardPilePositionBot = cgManager.TransformCenterPosition(xOffsetTop, yOffsetBot);
                var handBot = cgManager.TransformCenterPosition(xEndPosHand, yOffsetTop);
                var p0x = consumeDiscardPilePositionBot.x;
                var p0y = consumeDiscardPilePositionBot.y;
                var p2x = handBot.x;
                var p2y = handBot.y;
                var p1 = consumeDiscardPilePositionBot + (handBot - consumeDiscardPilePositionBot) / 2;
                var p1x = p1.x;
                var p1y = p1.y;
                var spaceBetweenCards = properties.GetFloat("spaceBetweenCards", 0.4f);
                var t = 0.5f;

                // A set, where every card has the first card's InternalValue, keeps its order.
                // Anything else is sorted ascending by InternalValue, so a run reads in value
                // order.
                var firstCardValue = ((ClassicCard)board[k, i][0].GetData()).InternalValue;
                if (!board[k, i].All(card => firstCardValue == ((ClassicCard)card.GetData()).InternalValue))
                {
                    board[k, i].Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
                }
                for (int j = 0; j < board[k, i].Count; j++)
                {
                    float t2 = 0;
                    spaceBetweenCards = properties.GetFloat("spaceBetweenCards", 0.4f);
                    // The first card sits at t = 0.5, the slot's middle, and each further card
                    // moves on by spaceBetweenCards. With the default 0.4, three cards land at
                    // 0.5, 0.9 and 1.3 of the way from p0 to p2, so values past 1 extend beyond
                    // the slot's end.
                    t2 = t + j * spaceBetweenCards;
                    board[k, i][j].SetScale(0.6f);
                    var pos = GetPointOnBezier(t2, p0x, p0y, p1x, p1y, p2x, p2y, 0);
                    pos = regionPosition + pos;
                    // Depth comes from the card's index within its group, so overlapping cards in
                    // a meld are ordered by position.
                    pos.z = board[k, i][j].GetCardZPosForIndex(j);
                    board[k, i][j].Place(pos, new Vector3(0, 0, 0));
                }
            }
        }
    }


    /// <summary>
    /// Converts the "xOffset" and "yOffset" properties, both defaulting to 0, into a position
    /// through TransformCenterPosition. The result is the same for every index.
    /// </summary>
    protected virtual Vector3 GetOffset(PropertyBasedData properties, CardGameManager cgManager, List<IRegionObject> objList, int index)
    {
        int xOffset = properties.GetInt("xOffset", 0);
        int yOffset = properties.GetInt("yOffset", 0);
        return cgManager.TransformCenterPosition(xOffset, yOffset);
    }

    /// <summary>
    /// Rotates about z only, by the "rotation" property plus a single "rotationPerCard" step, both
    /// defaulting to 0. The result does not vary with i.
    /// </summary>
    protected virtual Vector3 GetRotation(PropertyBasedData properties, List<IRegionObject> objList, int i)
    {
        float rotation = properties.GetFloat("rotation", 0f);
        float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);
        Vector3 newRotation = Vector3.zero;
        newRotation.z = rotation + rotationPerCard;
        return newRotation;
    }

    private static Comparison<IRegionObject> bgt;

    /// <summary>
    /// Evaluates the quadratic Bezier (1-t)²P0 + 2(1-t)tP1 + t²P2 separately in x and y, and passes
    /// z through unchanged. A t outside 0..1 extrapolates along the same curve.
    /// </summary>
    private Vector3 GetPointOnBezier(float t, float startX, float startY, float bezierX, float bezierY, float endX, float endY, float z)
    {
        var x = (1 - t) * (1 - t) * startX + 2 * (1 - t) * t * bezierX + t * t * endX;
        var y = (1 - t) * (1 - t) * startY + 2 * (1 - t) * t * bezierY + t * t * endY;
        return new Vector3(x, y, z);
    }

    private int GetTotalCardsInRow(int row)
    {
        var cardCount = 0;
        for (int i = 0; i < board.GetLength(1); i++)
        {
            if (board[row, i] != null)
            {
                cardCount += board[row, i].Count;
            }
        }
        return cardCount;
    }

    /// <summary>
    /// Places each group into the next column of the current row. When a row would exceed 13 cards,
    /// the group goes into an earlier row with room, else to a new row.
    /// </summary>
    private void SortGroupsAndSequencesAndFillBoard()
    {
        // Row and column point at the next free cell of the current row, and objectCount is the
        // running card total of that row.
        int row = 0;
        int column = 0;
        var objectCount = 0;
        foreach (var group in objectsPerGroup.Values)
        {
            var objectsPerGroup = 0;
            // A group under 3 cards is counted as 3 for the room check. Example: after groups of
            // 4, 4 and 4 (12 cards), a group of 3 makes 15, which is over 13, so it goes
            // elsewhere.
            if (group.Count > 3)
                objectsPerGroup = group.Count;
            else
                objectsPerGroup = 3;

            if (objectCount + objectsPerGroup > MAX_CARDS_PER_ROW)
            {
                var fillSpace = false;
                var availableRow = -1;
                // Only an earlier row may take the group, since the current row is full and later
                // rows are empty; the loop keeps overwriting availableRow, so it ends up as the
                // last of them with room.
                for (int i = 0; i < row; i++)
                {
                    var objectsInRow = GetObjectCountOfRow(i);
                    if (objectsInRow + objectsPerGroup <= MAX_CARDS_PER_ROW)
                    {
                        availableRow = i;
                    }
                }

                // The group takes the first null column of the chosen row. If all five are
                // occupied, fillSpace stays false and the group goes to a new row instead.
                if (availableRow != -1)
                {
                    for (int i = 0; i < board.GetLength(1); i++)
                    {
                        if (board[availableRow, i] == null)
                        {
                            board[availableRow, i] = group;
                            fillSpace = true;
                            break;
                        }
                    }
                }
                // A group that went into no earlier row starts a new row. A fifth row would
                // exceed the 4-row board and throw IndexOutOfRangeException.
                if (!fillSpace)
                {
                    // The new row becomes current, so its count restarts at this group's size and
                    // the next group goes to column 1.
                    row += 1;
                    column = 0;
                    objectCount = group.Count;
                    board[row, column] = group;
                    column = column + 1;
                }
                
            }
            else
            {
                // A group that fits is appended to the current row at the next column.
                objectCount += group.Count;
                board[row, column] = group;
                column = column + 1;
            }
        }
    }

    /// <summary>
    /// Only the classic Rummy game registers this layout, so the state-game overload is never
    /// called.
    /// </summary>
    public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sums the cards across one row's occupied columns, with null cells adding nothing. The row
    /// must be 0 to 3.
    /// </summary>
    private int GetObjectCountOfRow(int row)
    {
        var cardCount = 0;
        for (int i = 0; i < board.GetLength(1); i++)
        {
            if (board[row, i] != null)
            {
                cardCount += board[row, i].Count;
            }
        }
        return cardCount;
    }
}
