/*
 * Fans a region's cards along a quadratic curve while keeping cards of the same group together,
 * with an extra gap between groups. Both Layout overloads run the same steps. They split the list
 * into groups through the grouped sort, or into one group if none is set. They read spacing,
 * endpoints, curve and rotation from the properties and pick a starting curve parameter that
 * centres the whole run. Then they walk group by group, advancing that parameter per card and per
 * group. One overload places IRegionObject items through CardGameManager; the other sets Position
 * and Rotation on the card views of a CardRegionView, using GameSizeInfo.
 */
using System.Collections.Generic;
using System.Linq;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.Region.Layout
{
    public class GroupHandLayout : ILayoutBehaviour
    {
        /// <summary>
        /// Splits the list into keyed groups. When it is null, both Layout overloads log a warning
        /// and treat the whole list as one group under key 1.
        /// </summary>
        IGroupedSortBehaviour _groupedSort;

        public IGroupedSortBehaviour GroupedSort
        {
            get { return _groupedSort; }
            set { _groupedSort = value; }
        }

        // Properties.
        static string OFFSET_X = "xOffset"; 
        static string OFFSET_Y = "yOffset"; 
        static string X_OFFSET_BETWEEN_CARDS = "xOffsetBetweenCards";
        static string Y_OFFSET_BETWEEN_CARDS = "yOffsetBetweenCards";
        static string Z_DIRECTION_BETWEEN_CARDS = "zDirectionBetweenCards";
        static string X_OFFSET_BETWEEN_GROUPS = "xOffsetBetweenGroups";
        static string Y_OFFSET_BETWEEN_GROUPS = "yOffsetBetweenGroups";
        /// <summary>
        /// x1/y1 and x2/y2 are the start and end points of the curve; xOffset/yOffset shift every
        /// card by the same amount.
        /// </summary>
        static string X1 = "x1";
        static string X2 = "x2";
        static string Y1 = "y1";
        static string Y2 = "y2";
        static string ROTATION = "rotation";
        /// <summary>
        /// The two rotation keys are summed into one z tilt added to every card; rotation alone
        /// also turns the curve positions about the z axis.
        /// </summary>
        static string ROTATION_PER_CARD = "rotationPerCard";
        static string CURVE = "curve";		
		
        /// <summary>
        /// Creates a GroupHandLayout (Grouped Layout).
        /// </summary>
        public GroupHandLayout()
        {
        }

        /// <summary>
        /// Returns at once on an empty list; otherwise each item gets its position and rotation
        /// through Place.
        /// </summary>
        public void Layout(CardGameManager ccgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
        {
            if (objList.Count == 0)
            {
                return;
            }

            var groupDictionary = new Dictionary<int, List<IRegionObject>>();
            if (_groupedSort != null)
            {
                //If we have an IGroupedSort algorithm, fill the groupDictionary with the correct groups.
                groupDictionary = _groupedSort.GetGroupedObjList(ccgManager, objList);
            }
            else
            {
                //If we don't have an IGroupedSort algorithm, put everything is one group.
                DebugConsole.LogWarning("GroupHandLayout::Grouped sort not initialized! All cards have been put in one group.", null);
                groupDictionary = new Dictionary<int, List<IRegionObject>>();
                // The fallback group holds the caller's list itself, not a copy.
                groupDictionary.Add(1, objList);
            }

            Vector3 globalPosition = region.Position;

            int xOffset = properties.GetInt(OFFSET_X, 0);
            int yOffset = properties.GetInt(OFFSET_Y, 0);
            // Each integer position property is converted by TransformCenterPosition, and only
            // components of the resulting vectors are used below.
            Vector3 positionOffset = ccgManager.TransformCenterPosition(xOffset, yOffset);           
            
            int xOffsetBetweenCards = properties.GetInt(X_OFFSET_BETWEEN_CARDS, 0);
            int yOffsetBetweenCards = properties.GetInt(Y_OFFSET_BETWEEN_CARDS, 0);
            // The x component is the step in the curve parameter t per card; the y component
            // shifts cards along the curve normal within a group.
            Vector3 offsetBetweenCards = ccgManager.TransformCenterPosition(xOffsetBetweenCards, yOffsetBetweenCards);
                               
            // The sign picks the z ordering below: zero or positive stacks by a running index
            // across all groups, while negative reverses the order inside each group.
            int zDirectionBetweenCards = properties.GetInt(Z_DIRECTION_BETWEEN_CARDS, 0);
            
            int xOffsetBetweenGroups = properties.GetInt(X_OFFSET_BETWEEN_GROUPS, 0);
            int yOffsetBetweenGroups = properties.GetInt(Y_OFFSET_BETWEEN_GROUPS, 0);
            // Only x is used: the extra step in t added after each group.
            Vector3 offsetBetweenGroups = ccgManager.TransformCenterPosition(xOffsetBetweenGroups, yOffsetBetweenGroups);

            int x1 = properties.GetInt(X1, 0);
            int y1 = properties.GetInt(Y1, 0);
            Vector3 startPosition = ccgManager.TransformCenterPosition(x1, y1);

            int x2 = properties.GetInt(X2, 0);
            int y2 = properties.GetInt(Y2, 0);
            Vector3 endPosition = ccgManager.TransformCenterPosition(x2, y2);

            float rotation = properties.GetFloat(ROTATION, 0f);
            float rotationPerCard = properties.GetFloat(ROTATION_PER_CARD, 0f);
            Vector3 additionalRotation = Vector3.zero;
            // rotationPerCard is added once and not scaled by the card index, so every card gets
            // the same extra z rotation.
            additionalRotation.z = rotation + rotationPerCard;
               
            float startX = startPosition.x;
            float startY = startPosition.y;
            float endX = endPosition.x;
            float endY = endPosition.y;

            float curve = properties.GetFloat(CURVE, 0f);
            // Crossing the start-to-end chord with forward turns it 90 degrees in the XY plane.
            // Scaled by curve, it lifts the control point off the chord's midpoint, so a curve of
            // 0 gives a straight line and the sign picks the side it bows to.
            Vector3 offset = (Vector3.Cross((startPosition - endPosition), Vector3.forward)).normalized * curve;
            Vector3 bezier = startPosition + (endPosition - startPosition) / 2 + offset;

            float bezierX = bezier.x;
            float bezierY = bezier.y;

            // Calculate the amount of groups and cards, we need this to calculate the correct card positions.
            float objListLength = (objList.Count * offsetBetweenCards.x) - offsetBetweenCards.x + (groupDictionary.Count * offsetBetweenGroups.x) - offsetBetweenGroups.x;
            // objListLength is the t span from the first to the last card: (n-1) card steps plus
            // (g-1) group steps. Taking it from 1 and halving centres the run on t = 0.5. Example:
            // 5 cards in groups of 3 and 2, with a card step of 0.1 and a group step of 0.05, give
            // a span of 0.45. The start t is then 0.275, and the cards sit at 0.275, 0.375, 0.475,
            // 0.625 and 0.725. This count assumes the groups together hold exactly the items of
            // objList.
            float spaceFromMiddle = (1 - objListLength) / 2;
            float t = spaceFromMiddle;
            
            // Necessary counters needed to iterate thru the IRegionObject lists inside the groupDictionary.       
            int cardCountPerGroup = 0;
            // cardCountPerGroup is a running index across all groups and is never reset;
            // cardIndexInGroup records its value at the first card of the current group.
            int cardIndexInGroup = 0;

            // Iterate thru every group in the groupDictionary.
            for (var i = 0; i < groupDictionary.Count; i++)
            {
                // Groups are laid out in the order the dictionary enumerates its keys.
                var currentGroup = groupDictionary.Keys.ToList()[i];
                var currentGroupList = groupDictionary[currentGroup];

                int groupCount = currentGroupList.Count;
                cardIndexInGroup = cardCountPerGroup;

                // Iterate thru every IRegionObject in a group in the groupDictionary.
                for (var j = 0; j < groupCount; j++)
                {
                    Vector3 position = GetPointOnBezier(t, startX, startY, bezierX, bezierY, endX, endY, 0f);

                    // Sampling 0.01 either side of t approximates the curve's tangent at the card.
                    Vector3 positionBehind = GetPointOnBezier(t - 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);
                    Vector3 positionFirstInFront = GetPointOnBezier(t + 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);

                    // Crossing the backward tangent with forward gives the curve normal.
                    // LookRotation makes that normal the card's up direction, so each card tilts
                    // to follow the curve.
                    Vector3 rotateVec = (Vector3.Cross((positionBehind - positionFirstInFront), Vector3.forward)).normalized;
                    Vector3 rotationOfCard = Quaternion.LookRotation(Vector3.forward, rotateVec).eulerAngles;

                    // Calculate the current position from the position above.
                    position = Quaternion.AngleAxis(rotation, Vector3.forward) * position;
                    // The z rotation is applied to the curve point before the region position is
                    // added, so the curve turns about the region's origin. The j term steps cards
                    // along their normal within a group and starts again at 0 in each group.
                    position += globalPosition + positionOffset + (j * offsetBetweenCards.y) * rotateVec;

                    // Set the current Z position of a card.
                    if (zDirectionBetweenCards >= 0)
                    {
                        // Example: groups of 3 and 2 get z indices 0, 1, 2 and then 3, 4.
                        position.z = currentGroupList[j].GetCardZPosForIndex(cardCountPerGroup);
                    }
                    else
                    {
                        // The group's start index minus j plus the group size reverses the order
                        // inside a group: groups of 3 and 2 get 3, 2, 1 and then 5, 4.
                        position.z = currentGroupList[j].GetCardZPosForIndex(cardIndexInGroup - j + groupCount);
                    }

                    // Place the card with the values we just calculated.
                    currentGroupList[j].Place(position, rotationOfCard + additionalRotation);

                    // Increase the local parameter t with the distance between cards.
                    t += offsetBetweenCards.x;
                    // The card step is added after every card, including the last card of a group,
                    // so neighbouring groups are separated by the card step plus the group step.
                    cardCountPerGroup++;
                }

                t += offsetBetweenGroups.x;
            }
        }

        /// <summary>
        /// Evaluates a quadratic Bezier curve from start through the control point to end. t = 0
        /// gives the start, t = 1 gives the end, and t = 0.5 lies midway between the chord midpoint
        /// and the control point.
        /// </summary>
        private Vector3 GetPointOnBezier(float t, float startX, float startY, float bezierX, float bezierY, float endX, float endY, float z)
        {
            float x = (1 - t) * (1 - t) * startX + 2 * (1 - t) * t * bezierX + t * t * endX;
            float y = (1 - t) * (1 - t) * startY + 2 * (1 - t) * t * bezierY + t * t * endY;
            return new Vector3(x, y, z);
        }

        #region Grouped Layout

        /// <summary>
        /// The same algorithm for Card models. Groups come from the grouped sort using the region
        /// model's Game, sizes come from GameSizeInfo and positions are relative to the view's
        /// transform. Results go to each card's view.
        /// </summary>
        public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
        {
            if (cardList.Count == 0)
            {
                return;
            }

            var groupDictionary = new Dictionary<int, IList<Card>>();
            if (_groupedSort != null)
            {
                //If we have an IGroupedSort algorithm, fill the groupDictionary with the correct groups.
                groupDictionary = _groupedSort.GetGroupedObjList(regionView.Model.Game, cardList);
            }
            else
            {
                //If we don't have an IGroupedSort algorithm, put everything is one group.
                DebugConsole.LogWarning("GroupHandLayout::Grouped sort not initialized! All cards have been put in one group.");
                groupDictionary = new Dictionary<int, IList<Card>>();
                groupDictionary.Add(1, cardList);
            }

            Vector3 regionPosition = regionView.transform.position;

            int xOffset = properties.GetInt(OFFSET_X, 0);
            int yOffset = properties.GetInt(OFFSET_Y, 0);
            Vector3 positionOffset = gameSizeInfo.TransformCenterPosition(xOffset, yOffset);

            int xOffsetBetweenCards = properties.GetInt(X_OFFSET_BETWEEN_CARDS, 0);
            int yOffsetBetweenCards = properties.GetInt(Y_OFFSET_BETWEEN_CARDS, 0);
            Vector3 offsetBetweenCards = gameSizeInfo.TransformCenterPosition(xOffsetBetweenCards, yOffsetBetweenCards);

            int zDirectionBetweenCards = properties.GetInt(Z_DIRECTION_BETWEEN_CARDS, 0);

            int xOffsetBetweenGroups = properties.GetInt(X_OFFSET_BETWEEN_GROUPS, 0);
            int yOffsetBetweenGroups = properties.GetInt(Y_OFFSET_BETWEEN_GROUPS, 0);
            Vector3 offsetBetweenGroups = gameSizeInfo.TransformCenterPosition(xOffsetBetweenGroups, yOffsetBetweenGroups);

            int x1 = properties.GetInt(X1, 0);
            int y1 = properties.GetInt(Y1, 0);
            Vector3 startPosition = gameSizeInfo.TransformCenterPosition(x1, y1);

            int x2 = properties.GetInt(X2, 0);
            int y2 = properties.GetInt(Y2, 0);
            Vector3 endPosition = gameSizeInfo.TransformCenterPosition(x2, y2);

            float rotation = properties.GetFloat(ROTATION, 0f);
            float rotationPerCard = properties.GetFloat(ROTATION_PER_CARD, 0f);
            Vector3 additionalRotation = Vector3.zero;
            additionalRotation.z = rotation + rotationPerCard;

            float startX = startPosition.x;
            float startY = startPosition.y;
            float endX = endPosition.x;
            float endY = endPosition.y;

            float curve = properties.GetFloat(CURVE, 0f);
            Vector3 offset = (Vector3.Cross((startPosition - endPosition), Vector3.forward)).normalized * curve;
            Vector3 bezier = startPosition + (endPosition - startPosition) / 2 + offset;

            float bezierX = bezier.x;
            float bezierY = bezier.y;

            // Calculate the amount of groups and cards, we need this to calculate the correct card positions.
            float cardListLength = (cardList.Count * offsetBetweenCards.x) - offsetBetweenCards.x + (groupDictionary.Count * offsetBetweenGroups.x) - offsetBetweenGroups.x;
            float spaceFromMiddle = (1 - cardListLength) / 2;
            float t = spaceFromMiddle;

            // Necessary counters needed to iterate thru the card lists inside the groupDictionary.       
            int cardCountPerGroup = 0;
            int cardIndexInGroup = 0;

            // Iterate thru every group in the groupDictionary.
            for (var i = 0; i < groupDictionary.Count; i++)
            {
                var currentGroup = groupDictionary.Keys.ToList()[i];
                var currentGroupList = groupDictionary[currentGroup];

                int groupCount = currentGroupList.Count;
                cardIndexInGroup = cardCountPerGroup;

                // Iterate thru every card in a group in the groupDictionary.
                for (var j = 0; j < groupCount; j++)
                {
                    Vector3 position = GetPointOnBezier(t, startX, startY, bezierX, bezierY, endX, endY, 0f);

                    Vector3 positionBehind = GetPointOnBezier(t - 0.01f, startX, startY, bezierX, bezierY, endX, endY, 0f);
                    Vector3 positionFirstInFront = GetPointOnBezier(t + 0.01f, startX, startY, bezierX, bezierY, endX, endY,0f);

                    Vector3 rotateVec = (Vector3.Cross((positionBehind - positionFirstInFront), Vector3.forward)).normalized;
                    Vector3 rotationOfCard = Quaternion.LookRotation(Vector3.forward, rotateVec).eulerAngles;

                    // Calculate the current position from the position above.
                    position = Quaternion.AngleAxis(rotation, Vector3.forward)*position;
                    position += regionPosition + positionOffset + (j*offsetBetweenCards.y)*rotateVec;

                    if (zDirectionBetweenCards >= 0) {
                        position.z = regionView.GetZPosForCardIndex (cardCountPerGroup);
                    } else {
                        position.z = regionView.GetZPosForCardIndex (cardIndexInGroup - j + groupCount);
                    }

                    // GetView maps the card model to its view, which receives the computed
                    // Position and Rotation.
                    var cardView = regionView.GetView(currentGroupList[j]);
                    cardView.Position = position;
                    cardView.Rotation = rotationOfCard + additionalRotation;

                    // Increase the local parameter t with the distance between cards.
                    t += offsetBetweenCards.x;
                    cardCountPerGroup++;
                }

                t += offsetBetweenGroups.x;
            }
        }

        #endregion
    }
}
