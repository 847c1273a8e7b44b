/*
 * Shows the chosen trump in the score table. It clones the trump screen's button for that suit,
 * places the clone at a placeholder and fades it in with a coroutine started on the given game
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Screens
{
    public class ScreenUtil
    {
        public const string TRUMP_MODE_CLASSIC = "classic";
        public const string TRUMP_MODE_UTRECHT = "utrecht";

        public static BaseGameButton ShowTrumpInScoreTable(TrumpScreen trumpScreen, SUIT trump, GameObject chosenTrumpIconPlaceHolder, KlaverjassenGame game)
        {
            BaseGameButton button = trumpScreen.GetTrumpButton(trump);
            // Works on a copy, so the button on the trump screen keeps its own place, scale and
            // text. The clone goes under the placeholder's parent, not under the placeholder
            // itself.
            BaseGameButton buttonInsideTable = GameObject.Instantiate(button);
            buttonInsideTable.transform.parent = chosenTrumpIconPlaceHolder.transform.parent;
            buttonInsideTable.transform.position = chosenTrumpIconPlaceHolder.transform.position;
            buttonInsideTable.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            buttonInsideTable.gameObject.SetActive(true);
            buttonInsideTable.Text.gameObject.SetActive(false);

            game.StartCoroutine(FadeIn(buttonInsideTable, 0.3f));

            return buttonInsideTable;
        }

        static private IEnumerator FadeIn(BaseGameButton button, float fadeTime = 0.3f)
        {
            float startAlpha = 0f;
            float endAlpha = 1f;
            float progress = 0;

            while (progress <= 1f)
            {
                float alpha = Mathf.Lerp(startAlpha, endAlpha, progress);

                button.SetAlpha(alpha);

                yield return null;

                // Progress grows by the frame time divided by fadeTime. With 0.3 s at 60 frames
                // per second, each frame adds about 0.056, so the loop runs about 18 frames and
                // stops once progress passes 1.
                progress += Time.deltaTime / fadeTime;
            }
        }
    }
}
