/*
 * Shows the trump-choice prompts and maps a chosen mode and suit back to its button. The suit
 * buttons and PassButton are inherited from BaseGameScreen. This screen adds obenabe, undenufe and
 * spacer buttons and hands them to ShowScreen in a fixed order, together with a message key.
 */
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Core.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Jass.Screens
{
	public class TrumpScreen : BaseGameScreen
	{
		public BaseGameButton ObenabeButton;
		
		public BaseGameButton UndenufeButton;
		
		public BaseGameButton Spacer;
					
		public TrumpScreen() : base()
		{
		}

		public void ShowChooseTrump() 
		{
			this.Interactable = true;
			this.ShowScreen(new BaseGameButton[]{ HeartsButton, DiamondsButton, ClubsButton, SpadesButton, Spacer, ObenabeButton, UndenufeButton }, "game.jass.chooseTrump");
		}
		
		/// <summary>
		/// Same buttons as ShowChooseTrump plus PassButton, with the spacer moved so it sits
		/// between the mode buttons and Pass.
		/// </summary>
		public void ShowChooseTrumpOrPass()
		{
			this.Interactable = true;
			this.ShowScreen(new BaseGameButton[]{ HeartsButton, DiamondsButton, ClubsButton, SpadesButton, ObenabeButton, UndenufeButton, Spacer, PassButton }, "game.jass.chooseTrumpOrPass");
		}
		
		/// <summary>
		/// Passes no buttons and turns interaction off, so only the wait message is shown.
		/// </summary>
		public void ShowTrumpBeingChosen()
		{
			this.Interactable = false;
			this.ShowScreen(null, "game.jass.waitChooseTrump");
		}

		/// <summary>
		/// For TRUMP, the suit picks one of the four suit buttons. For OBENABE and UNDENUFE, the
		/// suit is ignored. Any other mode, or TRUMP with a suit outside the four, falls through to
		/// null.
		/// </summary>
		public BaseGameButton GetTrumpModeButton(TRUMPMODE mode, SUIT trump)
        {
            if (mode == TRUMPMODE.TRUMP)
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
            }
            else
            {
                if (mode == TRUMPMODE.OBENABE)
                {
                    return ObenabeButton;
                }
                if (mode == TRUMPMODE.UNDENUFE)
                {
                    return UndenufeButton;
                }
            }

            return null;
        }
	}
}
