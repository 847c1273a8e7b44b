/*
 * Greys a button out by dimming child sprites and texts to half alpha and switching child
 * colliders off, or restores full alpha and colliders.
 */
using UnityEngine;
using TMPro;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
	public class FadeButton : BaseRefObject {
		public void SetEnabled(bool enabled) {
			// The true argument includes inactive children, so they match when later activated.
			tk2dSprite[] sprites = GetComponentsInChildren<tk2dSprite>(true);
			TextMeshPro[] texts = GetComponentsInChildren<TextMeshPro>(true);
			Color spriteColor = !enabled ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f);
			Color textColor = !enabled ? new Color(0f, 0f, 0f, 0.5f) : new Color(0f, 0f, 0f, 1f);
			foreach (tk2dSprite sprite in sprites) sprite.color = spriteColor;
			foreach (TextMeshPro text in texts) text.color = textColor;
			Collider[] colliders = GetComponentsInChildren<Collider>(true);
			foreach (Collider col in colliders) col.enabled = enabled;
		}
	}
}
