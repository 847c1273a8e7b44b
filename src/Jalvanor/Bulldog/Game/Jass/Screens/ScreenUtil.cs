/*
 * Places a copy of a trump-mode button into a score table and fades it in. The helper clones the
 * button that TrumpScreen returns for the mode and suit, moves the clone onto a placeholder, then
 * runs the FadeIn coroutine on the given game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Jass.Screens
{
    public class ScreenUtil
    {
        public ScreenUtil()
        {
        }

        /// <summary>
        /// The mode and trump must select a button on trumpScreen, because GetTrumpModeButton
        /// returns null for other combinations. The clone takes the placeholder's parent and world
        /// position, is scaled to half size relative to that parent, and has its label hidden.
        /// </summary>
        public static BaseGameButton ShowTrumpModeInScoreTable(TrumpScreen trumpScreen, TRUMPMODE mode, SUIT trump, GameObject chosenTrumpIconPlaceHolder, JassGame game)
        {
            BaseGameButton button = trumpScreen.GetTrumpModeButton(mode, trump);
            BaseGameButton newButton = GameObject.Instantiate(button);
            newButton.transform.parent = chosenTrumpIconPlaceHolder.transform.parent;
            newButton.transform.position = chosenTrumpIconPlaceHolder.transform.position;
            newButton.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            newButton.gameObject.SetActive(true);
            newButton.Text.gameObject.SetActive(false);
            game.StartCoroutine(FadeIn(newButton, 0.3f));
            return newButton;
        }

        /// <summary>
        /// Raises alpha linearly from 0, setting it before each frame yield and advancing progress
        /// by deltaTime/fadeTime. At 60 fps and 0.3 s, each step is about 0.056, so the fade lasts
        /// roughly 18 frames and ends once progress passes 1.
        /// </summary>
        private static IEnumerator FadeIn(BaseGameButton button, float fadeTime = 0.3f)
        {
            float startAlpha = 0;
            float endAlpha = 1;

            float progress = 0;

            while (progress <= 1.0f)
            {
                float alpha = Mathf.Lerp(startAlpha, endAlpha, progress);
                button.SetAlpha(alpha);
                yield return null;
                progress += Time.deltaTime / fadeTime;
            }
        }


    }
}
