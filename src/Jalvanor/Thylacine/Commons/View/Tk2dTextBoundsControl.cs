/*
 * Scales a group of texts to one shared scale. It takes the smallest fitting scale among itself
 * and LinkedTextMeshes and applies it to every member, and it marks the linked texts Controlled so
 * that their own fitting is skipped.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;

namespace Jalvanor.Thylacine.Commons.View
{
	public class Tk2dTextBoundsControl : Tk2dTextBounds
	{
		public System.Collections.Generic.List<Tk2dTextBounds> LinkedTextMeshes = new System.Collections.Generic.List<Tk2dTextBounds>();

		public override void RescaleTextToBounds ()
		{
			// The reset threshold here is 0.1 rather than epsilon, and the reset also applies to
			// every linked text.
			if (textMesh.scale.x < 0.1f || textMesh.scale.x > 999f)
			{
				textMesh.scale = Vector3.one;
				foreach (var textBounds in LinkedTextMeshes)
				{
					textBounds.textMesh.scale = Vector3.one;
				}
				return;
			}

			// With no linked texts nothing is rescaled, not even this text.
			if (LinkedTextMeshes.Count > 0)
			{
				var newScale = GetLinkedTextScale();
				textMesh.scale = newScale;
				foreach (var textBounds in LinkedTextMeshes)
				{
					textBounds.textMesh.scale = newScale;
				}
			}
		}

		public Vector3 GetLinkedTextScale ()
		{
			var scale = GetTextScale();

			foreach (var textBounds in LinkedTextMeshes) {
				var textScale = textBounds.GetTextScale();
				// The smallest scale by magnitude wins, so every text in the group fits its own
				// box.
				if (scale.magnitude > textScale.magnitude)
					scale = textScale;
				textBounds.Controlled = true;
			}

			return scale;
		}
	}
}
