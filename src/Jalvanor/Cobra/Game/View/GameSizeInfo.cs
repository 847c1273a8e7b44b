/*
 * Converts layout coordinates given in a reference resolution into world positions. The
 * constructor takes screenSize from the world position of the main camera's upper-right tk2d
 * anchor, multiplied by targetHeight. ReferenceWidth and ReferenceHeight start at zero and must be
 * set before any Transform call, because they are divisors.
 */
using System;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View
{
    public class GameSizeInfo
    {
        public GameSizeInfo(int targetHeight)
        {
            ReferenceHeight = 0;
            ReferenceWidth = 0;
            screenSize = GetScreenSize(targetHeight);
        }
        public int ReferenceWidth { get; set; }
        public int ReferenceHeight { get; set; }
        public Vector2 screenSize { get; private set; }
        /// <summary>
        /// For example, with screenSize (1920,1080) and a 1920×1080 reference, x 960 maps to 960 /
        /// 540 ≈ 1.78.
        /// </summary>
        public Vector3 TransformCenterPosition(float x, float y)
        {
            x = screenSize.x / ReferenceWidth * x;
            y = screenSize.y / ReferenceHeight * y;
            var h = screenSize.y / 2f;
            return new Vector3(x / h, y / h, 0f);
        }
        /// <summary>
        /// Top and left are measured from the top-left corner, so the y axis is inverted and both
        /// values are shifted by half the screen; containerZ is not used.
        /// </summary>
        public Vector3 TransformTopLeftPosition(float top, float left, float z, float containerZ)
        {
            left = screenSize.x / ReferenceWidth * left - screenSize.x / 2f;
            top = screenSize.y / ReferenceHeight * -top + screenSize.y / 2f;
            var h = screenSize.y / 2f;
            return new Vector3(left / h, top / h, z);
        }

        /// <summary>
        /// Mirrors the top-left version from the bottom-right corner, with x inverted.
        /// </summary>
        public Vector3 TransformBottomRightPosition(float bottom, float right, float z, float containerZ)
        {
            bottom = screenSize.y / ReferenceHeight * bottom - screenSize.y / 2f;
            right = screenSize.x / ReferenceWidth * -right + screenSize.x / 2f;
            var h = screenSize.y / 2f;
            return new Vector3(right / h, bottom / h, z);
        }

        private Vector2 GetScreenSize(int targetHeight)
        {
            tk2dCameraAnchor ancor = GetUpperRightAnchor();
            return new Vector2(ancor.transform.position.x * targetHeight, ancor.transform.position.y * targetHeight);
        }

        private tk2dCameraAnchor GetUpperRightAnchor()
        {
            tk2dCameraAnchor[] items = Camera.main.GetComponentsInChildren<tk2dCameraAnchor>();

            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].AnchorPoint == tk2dBaseSprite.Anchor.UpperRight) { return items[i]; }
            }
            // Without that anchor, no screen size can be derived.
            throw new Exception("The camera must have a Upper Right Camera Anchor.");
        }
    }
}
