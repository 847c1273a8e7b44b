/*
 * ShowChooseTrump opens an interactive screen with the four suit buttons, ShowTrumpBeingChosen
 * shows a non-interactive waiting text with no buttons, and GetTrumpButton maps a SUIT to its
 * matching button.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kingen.Screens
{
    public class TrumpScreen : BaseGameScreen
    {
        public void ShowChooseTrump()
        {
            Interactable = true;
            ShowScreen(new BaseGameButton[] { SpadesButton, HeartsButton, ClubsButton, DiamondsButton }, "game.kingen.chooseTrump");
        }

        public void ShowTrumpBeingChosen()
        {
            Interactable = false;
            ShowScreen(null, "game.kingen.waitChooseTrump");
        }

        public BaseGameButton GetTrumpButton(SUIT trump)
        {
            if (trump == SUIT.SPADES)
            {
                return SpadesButton;
            }

            if (trump == SUIT.CLUBS)
            {
                return ClubsButton;
            }

            if (trump == SUIT.HEARTS)
            {
                return HeartsButton;
            }

            if (trump == SUIT.DIAMONDS)
            {
                return DiamondsButton;
            }

            // Any SUIT value other than the four checked above yields null, so callers must handle
            // a missing button.
            return null;
        }
    }
}
