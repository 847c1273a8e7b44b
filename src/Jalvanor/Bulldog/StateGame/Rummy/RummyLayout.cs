//---------------------------
// COBRA EMBEDED COMPONENT
//---------------------------
using System;
using System.Collections.Generic;

using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;

/*!
 * \brief Base Implementation of ILayoutBehaviour for the Rummy case.
 *        This class show implementation of necessary functions to
 *        achieve the objective at hand through use of curves and shifting
 *        the card view positions.
 *
 * Class is derived from ILayoutBehaviour
 */
namespace JalvaNor.Bulldog.StateGame.Rummy
{
    public class RummyLayout : ILayoutBehaviour
    {

        /*!
         * Layout of generic region objects. This layout does nothing here;
         * classic cards are placed by the card list overload below.
         */
        public virtual void Layout(CardGameManager cgManager, List<IRegionObject> objList, IRegion region, PropertyBasedData properties)
        {
            // Only classic cards supported
        }

        /*!
         * Implementation for layout of cards exists here. This function layouts the given number of cards(cardList)
         * in the region(regionView) along a curve defined by the input parameters (properties and gameSizeInfo).
         * It calculates the shape of a curve if "curve" property is set, applies rotation and offset
         * and spreads the cards around the middle of the curve.
         *
         *  PARAMETERS:
         *  regionView -> CardRegionView(Cobra) input
         *  cardList -> cards to be layed-out input
         *  properties -> Region Properties(Cobra) input
         *  gameSizeInfo -> Screen size info(Cobra) input
         */
        public void Layout(CardRegionView regionView, IList<Card> cardList, PropertyBasedData properties, GameSizeInfo gameSizeInfo)
        {
            if (cardList.Count == 0)
                return;

            Vector3 centerOfHand = regionView.transform.position;
            Quaternion rot;
            Vector3 pos;

            //X1 & Y1 are the start coordinates of our curve
            int x1 = properties.GetInt("x1", 0);
            int y1 = properties.GetInt("y1", 0);
            Vector3 startPosition = gameSizeInfo.TransformCenterPosition(x1, y1);

            //X2 & Y2 are the end coordinates of our curve
            int x2 = properties.GetInt("x2", 0);
            int y2 = properties.GetInt("y2", 0);
            Vector3 endPosition = gameSizeInfo.TransformCenterPosition(x2, y2);

            //rotation
            float rotation = properties.GetFloat("rotation", 0f);
            float sx = startPosition.x;
            float sy = startPosition.y;
            float ex = endPosition.x;
            float ey = endPosition.y;

            //curve
            float curveAmount = properties.GetFloat("curve", 0);

            Vector3 curve = new Vector3();
            // The cross product with forward is perpendicular to the chord from end to start in
            // the screen plane, so the curve bows sideways from that line.
            curve = Vector3.Cross(startPosition - endPosition, Vector3.forward).normalized * curveAmount;

            // The control point sits at the chord's midpoint pushed out by the curve amount; a
            // curve of 0 gives a straight line.
            Vector3 controlpoint = startPosition + (((endPosition - startPosition) / 2f) + (curve));
            float bezierX = controlpoint.x;
            float bezierY = controlpoint.y;

            //SpaceBetweenCards
            float spaceBetweenCards = properties.GetFloat("spaceBetweenCards", 0.08f);
            // Total spread in t: 5 cards at 0.08 span 0.32, so the first card sits at t = 0.34 and
            // the last at 0.66, centred on 0.5.
            float deltaSize = ((cardList.Count) * spaceBetweenCards) - spaceBetweenCards;
            float startingTValue = (1f - deltaSize) / 2f;
            for (int i = 0; i < cardList.Count; i++)
            {
                float t = startingTValue + i * spaceBetweenCards;
                pos = GetPointOnBezier(t, sx, sy, bezierX, bezierY, ex, ey, 0f);
                // Points just before and after t give the local tangent, so each card turns to
                // follow the curve.
                Vector3 pos2 = GetPointOnBezier(t - 0.01f, sx, sy, bezierX, bezierY, ex, ey, 0f);
                Vector3 pos3 = GetPointOnBezier(t + 0.01f, sx, sy, bezierX, bezierY, ex, ey, 0f);

                Vector3 lookDirection;
                Vector3 cross = Vector3.Cross(pos2 - pos3, Vector3.forward);
                lookDirection = cross.normalized;

                rot = Quaternion.LookRotation(Vector3.forward, lookDirection);
                Vector3 euler = rot.eulerAngles;

                // The whole curve turns about the z axis by the region's rotation before the hand
                // centre and offset are added.
                pos = Quaternion.AngleAxis(rotation, Vector3.forward) * pos;
                pos = pos + centerOfHand + GetOffset(properties, gameSizeInfo);

                // Depth comes from the card index so later cards draw over earlier ones.
                pos.z = regionView.GetZPosForCardIndex(i);
                // Every card gets the same extra rotation, because GetRotation adds the per-card
                // value once and does not use the index.
                euler += GetRotation(properties, i);

                JalvaNor.Cobra.Game.View.CardView view = regionView.GetView(cardList[i]);
                view.Position = pos;
                view.Rotation = euler;
            }
        }

        /*!
         * This function gets the vector coordinates for the points on the curve
         */
        private Vector3 GetPointOnBezier(float t, float startX, float startY, float bezierX, float bezierY,
                                        float endX, float endY, float z)
        {
            // Quadratic Bezier: (1-t)^2*start + 2(1-t)t*control + t^2*end, giving start at t=0 and
            // end at t=1.
            float x = ((1 - t) * (1 - t) * startX) + ((2 * (1 - t)) * (t * bezierX)) + (t * t * endX);
            float y = ((1 - t) * (1 - t) * startY) + ((2 * (1 - t)) * (t * bezierY)) + (t * t * endY);
            return new Vector3(x, y, z);
        }

        /*!
         * This function gets Offset Vector to be added to the base position of the card,
         * using properties id passed parameter
         */
        protected virtual Vector3 GetOffset(PropertyBasedData properties, GameSizeInfo gameSizeInfo)
        {
            int xOffset = properties.GetInt("xOffset", 0);
            int yOffset = properties.GetInt("yOffset", 0);

            // The offsets go through the same screen transform as the curve end points, so they
            // scale with screen size.
            return gameSizeInfo.TransformCenterPosition(xOffset, yOffset);
        }

        /*!
         * This function gets the rotation Vector of the required card
         * using passed properties parameter
         */
        protected virtual Vector3 GetRotation(PropertyBasedData properties, int i)
        {
            float rotationBase = properties.GetFloat("rotation", 0f);
            float rotationPerCard = properties.GetFloat("rotationPerCard", 0f);

            Vector3 rotation = Vector3.zero;
            rotation.z = rotationBase + rotationPerCard;
            return rotation;
        }
    }
}
