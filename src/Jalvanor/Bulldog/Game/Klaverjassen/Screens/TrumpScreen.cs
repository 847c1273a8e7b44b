/*
 * Drives the trump-choice dialog. Each Show method sets whether the player may interact and passes
 * ShowScreen the buttons and text key for one phase: choosing a trump, waiting while another
 * player chooses, taking or passing an offered trump, or waiting while another player decides.
 * GetTrumpButton maps a suit to its button.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Klaverjassen.Screens
{
    public class TrumpScreen : BaseGameScreen
    {
		public BaseGameButton TakeButton;

        public void ShowChooseTrump()
        {
            Interactable = true;
            ShowScreen(new BaseGameButton[] { SpadesButton, HeartsButton, ClubsButton, DiamondsButton }, "game.klaverjassen.chooseTrump");
        }

        public void ShowTrumpBeingChosen()
        {
            Interactable = false;
            ShowScreen(null, "game.klaverjassen.waitChooseTrump");
        }

        public void ShowTakeTrump(SUIT trump)
        {
            Interactable = true;
            ShowScreen(new BaseGameButton[] { PassButton, GetTrumpButton(trump) }, "game.klaverjassen.takeTrump");
        }

        public void ShowTrumpBeingTaken(SUIT trump)
        {
            Interactable = false;
            ShowScreen(new BaseGameButton[] { GetTrumpButton(trump) }, "game.klaverjassen.waitTakeTrump");
        }

        /// <summary>
        /// Returns null for any suit other than the four listed. In that case ShowTakeTrump and
        /// ShowTrumpBeingTaken pass a null entry in their button arrays.
        /// </summary>
        public BaseGameButton GetTrumpButton(SUIT trump)
        {
            if (trump == SUIT.SPADES)
            {
                return SpadesButton;
            }
            else if (trump == SUIT.CLUBS)
            {
                return ClubsButton;
            }
            else if (trump == SUIT.HEARTS)
            {
                return HeartsButton;
            }
            else if (trump == SUIT.DIAMONDS)
            {
                return DiamondsButton;
            }
            return null;
        }
    }
}
