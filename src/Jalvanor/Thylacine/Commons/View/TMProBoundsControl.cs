namespace Jalvanor.Thylacine.Commons.View
{
    using UnityEngine;
    using System.Collections.Generic;

    /*
     * Similar to the TMProBounds interface, this contains the TMProBounds interface
     * but with the additional functionality of scaling the size of the text based off
     * the linked TMProBounds components's text size.
     */
    public class TMProBoundsControl : TMProBounds
    {
        /// <summary>
        /// All linked texts end up with one shared size, the smallest any of them needs.
        /// </summary>
        public List<TMProBounds> LinkedTextMeshes = new List<TMProBounds>();

        public override void RescaleTextToBounds()
        {
            // An out-of-range own size resets this and every linked text to 1 instead of computing
            // a scale.
            if (textMesh.fontSize < 0.1f || textMesh.fontSize > 999)
            {
                textMesh.fontSize = 1;
                foreach (TMProBounds tb in LinkedTextMeshes)
                {
                    tb.textMesh.fontSize = 1;
                }
            }
            else
            {
                // With nothing linked this component leaves its own size unchanged.
                if (LinkedTextMeshes.Count == 0)
                {
                    return;
                }
                float minVal = GetLinkedTextScale();
                textMesh.fontSize = minVal;
                foreach (TMProBounds tb in LinkedTextMeshes)
                {
                    tb.textMesh.fontSize = minVal;
                }
            }
        }

        public float GetLinkedTextScale()
        {
            float minVal = GetTextScale();
            foreach (TMProBounds tb in LinkedTextMeshes)
            {
                float newVal = tb.GetTextScale();
                if (minVal > newVal)
                {
                    minVal = newVal;
                }
                // Marks each linked text as controlled so its own rescale no longer overrides the
                // shared size.
                tb.Controlled = true;
            }

            return minVal;
        }
    }
}
