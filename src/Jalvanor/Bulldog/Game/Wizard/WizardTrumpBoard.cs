/*
 * Shows the current trump suit on a board. SetTrump activates the board, sets its localized label
 * from WizardUtil.SuitKey, and clones the matching suit button from the bid screen. The clone is
 * made unclickable, placed at the placeholder's position at half scale, and stripped of its text.
 * It is then faded in through the game.
 */
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using Jalvanor.Thylacine.Commons.View;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Wizard {
    public class WizardTrumpBoard : MonoBehaviour {
        [SerializeField]
        private Transform trumpIconPlaceHolder;
        [SerializeField]
        private LocalizedTextMeshPro trumpText;
        [SerializeField]
        private WizardBidScreen bidScreen;
        [SerializeField]
        private BaseGame game;

        /// <summary>
        /// The icon clone currently on display, or null before the first SetTrump call.
        /// </summary>
        private BaseGameButton trumpIcon;

        public void SetTrump(SUIT trump) {
            gameObject.SetActive(true);
            trumpText.Key = WizardUtil.SuitKey(trump);
            // Starts as the none icon, so a suit value that no case matches still shows the none
            // icon.
            var icon = bidScreen.NoneButton;
            switch (trump) {
                case SUIT.NONE:
                    icon = bidScreen.NoneButton;
                    break;
                case SUIT.SPADES:
                    icon = bidScreen.SpadesButton;
                    break;
                case SUIT.CLUBS:
                    icon = bidScreen.ClubsButton;
                    break;
                case SUIT.HEARTS:
                    icon = bidScreen.HeartsButton;
                    break;
                case SUIT.DIAMONDS:
                    icon = bidScreen.DiamondsButton;
                    break;
            }
            // Each call replaces any earlier icon with a fresh clone of the current suit's icon,
            // then places and fades it.
            if (trumpIcon != null) {
                Destroy(trumpIcon.gameObject);
            }
            trumpIcon = Instantiate(icon);
            // The clone copies a bid button. Turning off its collider keeps raycasts from hitting
            // the displayed copy.
            trumpIcon.Button.GetComponent<Collider>().enabled = false;
            // The clone becomes a sibling of the placeholder, not its child, and then takes the
            // placeholder's world position.
            trumpIcon.transform.parent = trumpIconPlaceHolder.transform.parent;
            trumpIcon.transform.position = trumpIconPlaceHolder.transform.position;

            trumpIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            trumpIcon.gameObject.SetActive(true);
            // Only the icon is shown here. The suit name comes from trumpText instead.
            trumpIcon.Text.gameObject.SetActive(false);
            game.FadeIn(trumpIcon, 0.3f);
        }
    }
}
