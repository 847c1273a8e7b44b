/*
 * Bundles a game button's text, button sprite and background so they fade together. SetAlpha
 * writes one alpha into each present part's SkinnableItem colour multiplier and keeps its RGB.
 * Parts that are null or lack a SkinnableItem are skipped.
 */
namespace JalvaNor.Bulldog.Game {
    using UnityEngine;
    using Jalvanor.Thylacine.Commons.View;

    public class BaseGameButton : MonoBehaviour {

        public LocalizedTextMeshPro Text;
        public tk2dSprite Button;
        public tk2dSprite Background;

        /// <summary>
        /// 0 is fully transparent and 1 fully shown; BaseGameScreen calls this every frame during
        /// its fades.
        /// </summary>
        public void SetAlpha(float a) {
            if(Button != null) {
                SkinnableItem skin = Button.GetComponent<SkinnableItem>();
                if(skin != null) {
                    Color c = skin.ColorMultiplier;
                    c.a = a;
                    skin.ColorMultiplier = c;
                }
            }

            if(Text != null) {
                SkinnableItem skin = Text.GetComponent<SkinnableItem>();
                if(skin != null) {
                    Color c = skin.ColorMultiplier;
                    c.a = a;
                    skin.ColorMultiplier = c;
                }
            }

            if(Background != null) {
                SkinnableItem skin = Background.GetComponent<SkinnableItem>();
                if(skin != null) {
                    Color c = skin.ColorMultiplier;
                    c.a = a;
                    skin.ColorMultiplier = c;
                }
            }
        }
    }
}
