/*
 * Scales a tk2d text mesh uniformly so its rendered size fits inside a configurable box while
 * keeping the text's aspect ratio. Fitting happens at the end of the first frame after Start, and
 * again at the end of a frame after every LanguageManager.OnChange, so the renderer bounds already
 * reflect the new text. ExecuteInEditMode makes the same fitting run in the editor. Setting
 * Controlled hands the scaling over to something else, and Tk2dTextBoundsControl uses this for its
 * linked texts.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;

namespace Jalvanor.Thylacine.Commons.View
{
    /// <summary>
    /// Tk2d text bounds.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(tk2dTextMesh))]
    public class Tk2dTextBounds : MonoBehaviour
    {
        /// <summary>
        /// When true, RescaleTextToBounds returns at once. Tk2dTextBoundsControl sets it, and every
        /// OnEnable clears it.
        /// </summary>
        [HideInInspector]
        public bool Controlled = false;

        protected System.Collections.IEnumerator Start()
        {
            // Waiting until the end of the frame lets the mesh and renderer bounds settle before
            // they are measured.
            yield return new WaitForEndOfFrame();
            RescaleTextToBounds();
        }

        [HideInInspector]
        public tk2dTextMesh textMesh;

        protected void OnEnable()
        {
            // Paired with the removal in OnDisable, so disabled objects are not rescaled by
            // language changes.
            LanguageManager.OnChange += DelayedRescale;

            textMesh = gameObject.GetComponent<tk2dTextMesh>();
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

        public System.Collections.IEnumerator ScaleNextFrame()
        {
            yield return new WaitForEndOfFrame();
            RescaleTextToBounds();
		}

        /// <summary>
        /// The target box, offset from transform.position as the gizmo draws it. The setter forces
        /// size.z to 0, but the serialized default keeps z at 1.
        /// </summary>
        [SerializeField]
        protected Bounds desiredBounds = new Bounds() { center = Vector3.zero, size = Vector3.one }; // size.z is irrelevant
        public Bounds DesiredBounds
        {
            get { return desiredBounds; }
            set
            {
                // The order is copy, flatten z, fit the text, and then re-center the box for the
                // text's anchor.
                desiredBounds = value;
                desiredBounds.size = new Vector3(desiredBounds.size.x, desiredBounds.size.y, 0);
                RescaleTextToBounds();
                UpdateBoundsCenter();
            }
        }

        public float desiredRatio 
        {   
            // Width over height, for example a 4x1 box gives 4. A height of zero makes this
            // infinite or NaN.
            get { return desiredBounds.size.x / desiredBounds.size.y; }   
        }

        public float currentRatio
        {
            get { Bounds prevBounds = GetComponent<Renderer>().bounds; return prevBounds.size.x / GetComponent<Renderer>().bounds.size.y; }
        }

        /// <summary>
        /// Subclasses override this, and Tk2dTextBoundsControl replaces it completely.
        /// </summary>
        public virtual void RescaleTextToBounds()
        {
            if (Controlled)
                return;

            // A scale outside (epsilon, 999] is reset to 1 without fitting, so the next rescale
            // starts from unit scale.
            if (textMesh.scale.x < float.Epsilon || textMesh.scale.x > 999f)
            {
                textMesh.scale = Vector3.one;
                return;
            }

            // Commit rebuilds the mesh, so the renderer bounds read in GetTextScale match the
            // current text.
            textMesh.Commit();
            textMesh.scale = GetTextScale();
        }
    
        protected void OnDrawGizmos()
        {
            Gizmos.DrawWireCube(transform.position + desiredBounds.center, desiredBounds.size);
        }

        /// <summary>
        /// Fits the limiting dimension. For a 4x1 box and rendered 8x1 text, 4 &lt; 8 so the width
        /// is used and the factor is 4/8 = 0.5. For 2x1 text, 4 ≥ 2 so the height is used and the
        /// factor is 1/1 = 1. The result multiplies the current scale because the measured bounds
        /// already include it.
        /// </summary>
        public Vector3 GetTextScale()
        {
            Bounds prevBounds = GetComponent<Renderer>().bounds;
            float scale = 1;
            if (desiredRatio < currentRatio)
                scale = desiredBounds.size.x / prevBounds.size.x;
            else
                scale = desiredBounds.size.y / prevBounds.size.y;

            return textMesh.scale * scale;
        }

        /// <summary>
        /// Moves the box center so that the box lies on the anchor's side of the pivot. For a 4x2
        /// box with LowerLeft, the center becomes (2, 2, 0), because the horizontal offset is
        /// extents.x and the vertical offset is the full size.y.
        /// </summary>
        private void UpdateBoundsCenter()
        {
            float halfWidth = desiredBounds.extents.x;
            float halfHeight = desiredBounds.size.y;
            switch (textMesh.anchor)
            {
                case TextAnchor.MiddleLeft:
                    desiredBounds.center = new Vector3(halfWidth, 0, 0);
                    break;
                case TextAnchor.MiddleRight:
                    desiredBounds.center = new Vector3(-halfWidth, 0, 0);
                    break;
                case TextAnchor.LowerLeft:
                    desiredBounds.center = new Vector3(halfWidth, halfHeight, 0);
                    break;
                case TextAnchor.LowerCenter:
                    desiredBounds.center = new Vector3(0, halfHeight, 0);
                    break;
                case TextAnchor.LowerRight:
                    desiredBounds.center = new Vector3(-halfWidth, halfHeight, 0);
                    break;
                case TextAnchor.UpperLeft:
                    desiredBounds.center = new Vector3(halfWidth, -halfHeight, 0);
                    break;
                case TextAnchor.UpperCenter:
                    desiredBounds.center = new Vector3(0, -halfHeight, 0);
                    break;
                case TextAnchor.UpperRight:
                    desiredBounds.center = new Vector3(-halfWidth, -halfHeight, 0);
                    break;
                default:
                    desiredBounds.center = Vector3.zero;
                    break;
            }
        }

        private void FitBounds()
        {
            desiredBounds.size = GetComponent<Renderer>().bounds.size;
        }
    }
}
