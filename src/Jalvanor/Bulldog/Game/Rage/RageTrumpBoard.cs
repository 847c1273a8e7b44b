/*
 * Shows the trump chosen in the bidding on a board. It switches on the board's label and puts a
 * small, unclickable copy of the bid screen's matching suit button at a placeholder. A new copy is
 * made on each call, and the previous one is faded out.
 */
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Rage
{
    public class RageTrumpBoard : MonoBehaviour
    {
        [SerializeField]
        private Transform trumpIconPlaceHolder;

        [SerializeField]
        private LocalizedTextMeshPro trumpText;

        [SerializeField]
        private RageBidScreen bidScreen;

        [SerializeField]
        private BaseGame game;

        private BaseGameButton trumpIcon;

        /// <summary>
        /// An empty or null trump means no trump. It then uses the "notrump" label and the bid
        /// screen's NoneButton, provided GetSuitButton returns null for that value.
        /// </summary>
        public void SetTrump(string trump)
        {
            gameObject.SetActive(true);
            if (string.IsNullOrEmpty(trump))
            {
                trumpText.Key = "game.rage.notrump";
            }
            else
            {
                trumpText.Key = RageUtil.SuitKey(trump);
            }
            var t = bidScreen.GetSuitButton(trump) ?? bidScreen.NoneButton;
            // The old copy is faded out before the field is pointed at the new copy.
            if (trumpIcon != null)
                game.FadeOut(trumpIcon, 0.3f);
            trumpIcon = Instantiate(t);
            bidScreen.EnableButton(trumpIcon);
            // Turning off the collider stops the copy from taking clicks like a real bid button.
            trumpIcon.Button.GetComponent<Collider>().enabled = false;
            // The copy is parented to the placeholder's parent and moved to the placeholder's
            // world position. The placeholder itself only marks the spot.
            trumpIcon.transform.parent = trumpIconPlaceHolder.parent;
            trumpIcon.transform.position = trumpIconPlaceHolder.position;
            trumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            trumpIcon.gameObject.SetActive(true);
            trumpIcon.Text.gameObject.SetActive(false);
            game.FadeIn(trumpIcon, 0.3f);
        }
    }
}
