/*
 * Resizes a TextMeshPro font so the rendered text fills a configured box: the font size is
 * multiplied by the box-to-text ratio along whichever axis is tighter, once at the end of the
 * first frame and again one frame after each language change. A result that is not finite or lies
 * outside 0.1 to 999 leaves the font size unchanged. Setting DesiredBounds also zeroes its depth
 * and moves its center to follow the text alignment. A component with Controlled set skips its own
 * rescale; TMProBoundsControl sets it on the fields it sizes together, and OnEnable clears it.
 */
using System.Collections;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(TextMeshPro))]
    public class TMProBounds : MonoBehaviour
    {
        [HideInInspector]
        public bool Controlled;

        [HideInInspector]
        public TextMeshPro textMesh;

        [SerializeField]
        protected Bounds desiredBounds = new Bounds()
        {
            center = Vector3.zero,
            size = Vector3.zero
        };

        protected IEnumerator Start()
        {
            // Waits until the frame has finished so the text has been laid out once before its
            // bounds are measured.
            yield return new WaitForEndOfFrame();
            RescaleTextToBounds();
        }

        protected void OnEnable()
        {
            LanguageManager.OnChange += DelayedRescale;
            textMesh = GetComponent<TextMeshPro>();
            Controlled = false;
        }

        protected void OnDisable()
        {
            LanguageManager.OnChange -= DelayedRescale;
        }

        public void DelayedRescale()
        {
            StartCoroutine(ScaleNextFrame());
        }

        public IEnumerator ScaleNextFrame()
        {
            yield return null;
            RescaleTextToBounds();
        }

        public virtual void RescaleTextToBounds()
        {
            float scale = GetTextScale();
            if (Controlled)
            {
                return;
            }

            // Zero-size desired or text bounds give a NaN or infinite ratio; such values and
            // extremes are logged and replaced by the current size.
            if (float.IsNaN(scale) || scale == Mathf.Infinity || scale == Mathf.NegativeInfinity || scale < 0.1f || scale > 999)
            {
                Debug.Log("!rescaling to " + scale, this);
                scale = textMesh.fontSize;
            }
            else
            {
                scale = GetTextScale();
            }

            textMesh.fontSize = scale;
        }

        protected void OnDrawGizmos()
        {
            // The center is added to the world position directly, so the transform's rotation and
            // scale do not affect the drawn box.
            Gizmos.DrawWireCube(transform.position + desiredBounds.center, desiredBounds.size);
        }

        public float GetTextScale()
        {
            Bounds currentBounds = textMesh.bounds;
            float scale = 1;

            // A lower desired ratio means the box is relatively narrower, so width limits the fit.
            // Example: box 4×1 (ratio 4), text 10×1 at size 20 (ratio 10): scale 0.4, size 8, text
            // becomes 4×0.4.
            if (desiredRatio < currentRatio)
            {
                scale = desiredBounds.size.x / currentBounds.size.x;
            }
            else
            {
                scale = desiredBounds.size.y / currentBounds.size.y;
            }

            return textMesh.fontSize * scale;
        }

        public Bounds DesiredBounds
        {
            get { return desiredBounds; }
            set
            {
                desiredBounds = value;
                Vector3 vec = desiredBounds.size;
                // Depth is zeroed; only width and height take part in the fit.
                vec.z = 0;
                desiredBounds.size = vec;
                RescaleTextToBounds();
                UpdateBoundsCenter();
            }
        }


        private void UpdateBoundsCenter()
        {
            // x is half the width and y the full height; left alignments shift the center right by
            // x and right ones left, top alignments move it down by y and bottom ones up, while
            // justified, centered and unlisted alignments stay at the origin.
            float x = desiredBounds.extents.x;
            float y = desiredBounds.size.y;

            switch (textMesh.alignment)
            {
                case TextAlignmentOptions.TopLeft:
                    desiredBounds.center = new Vector3(x, -y, 0);
                    break;
                case TextAlignmentOptions.Top:
                    desiredBounds.center = new Vector3(0, -y, 0);
                    break;
                case TextAlignmentOptions.TopRight:
                    desiredBounds.center = new Vector3(-x, -y, 0);
                    break;
                case TextAlignmentOptions.TopJustified:
                    desiredBounds.center = new Vector3(0, 0, 0);
                    break;
                case TextAlignmentOptions.Left:
                    desiredBounds.center = new Vector3(x, 0, 0);
                    break;
                case TextAlignmentOptions.Center:
                    desiredBounds.center = new Vector3(0, 0, 0);
                    break;
                case TextAlignmentOptions.Right:
                    desiredBounds.center = new Vector3(-x, 0, 0);
                    break;
                case TextAlignmentOptions.Justified:
                    desiredBounds.center = new Vector3(0, 0, 0);
                    break;
                case TextAlignmentOptions.BottomLeft:
                    desiredBounds.center = new Vector3(x, y, 0);
                    break;
                case TextAlignmentOptions.Bottom:
                    desiredBounds.center = new Vector3(0, y, 0);
                    break;
                case TextAlignmentOptions.BottomRight:
                    desiredBounds.center = new Vector3(-x, y, 0);
                    break;
                default:
                    desiredBounds.center = Vector3.zero;
                    break;
            }
        }

        private void FitBounds()
        {
            // Copies the text's current size into the box without changing its center.
            desiredBounds.size = textMesh.bounds.size;
        }


        public float desiredRatio
        {
            // Width over height; a zero height yields infinity or NaN.
            get { return desiredBounds.size.x / desiredBounds.size.y; }
        }

        public float currentRatio
        {
            get
            {
                return textMesh.bounds.size.x / textMesh.bounds.size.y;
            }
        }
    }
}
