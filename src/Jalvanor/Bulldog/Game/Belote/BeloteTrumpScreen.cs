/*
 * Shows the trump-bidding prompt in one of three forms. The first offers the given suit's button
 * with a pass option. The second offers the three other suits plus pass. The third is a
 * non-interactive waiting message while the trump is being chosen. Each method sets Interactable
 * first, then calls the inherited ShowScreen with a button array and a text key.
 */
using UnityEngine;

using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Belote
{
	public class BeloteTrumpScreen : BaseGameScreen
	{
		public BeloteTrumpScreen()
		{
		}
		
		/// <summary>
		/// A suit outside the four cases, such as NONE, shows no screen but still leaves
		/// Interactable set to true.
		/// </summary>
		public void ShowTakeTrump(SUIT suit)
		{
			Interactable = true;
			
			switch( suit )
			{
			case SUIT.CLUBS:
				ShowScreen(new BaseGameButton[]{ClubsButton, PassButton}, "game.belote.taketrump");
				break;
			case SUIT.DIAMONDS:
				ShowScreen(new BaseGameButton[]{DiamondsButton, PassButton}, "game.belote.taketrump");
				break;
			case SUIT.HEARTS:
				ShowScreen(new BaseGameButton[]{HeartsButton, PassButton}, "game.belote.taketrump");
				break;
			case SUIT.SPADES:
				ShowScreen(new BaseGameButton[]{SpadesButton, PassButton}, "game.belote.taketrump");
				break;
			}
		}
		
		/// <summary>
		/// The passed suit is the one left out; for example, HEARTS yields the clubs, diamonds and
		/// spades buttons plus pass.
		/// </summary>
		public void ShowChooseTrump(SUIT suit)
		{
			Interactable = true;
			
			switch( suit )
			{
			case SUIT.CLUBS:
				ShowScreen(new BaseGameButton[]{DiamondsButton, HeartsButton, SpadesButton, PassButton}, "game.belote.choosetrumps");
				break;
			case SUIT.DIAMONDS:
				ShowScreen(new BaseGameButton[]{ClubsButton, HeartsButton, SpadesButton, PassButton}, "game.belote.choosetrumps");
				break;
			case SUIT.HEARTS:
				ShowScreen(new BaseGameButton[]{ClubsButton, DiamondsButton, SpadesButton, PassButton}, "game.belote.choosetrumps");
				break;
			case SUIT.SPADES:
				ShowScreen(new BaseGameButton[]{ClubsButton, DiamondsButton, HeartsButton, PassButton}, "game.belote.choosetrumps");
				break;
			}
		}
		
		public void ShowTrumpBeingChosen()
		{
			Interactable = false;
			ShowScreen(null, "game.belote.trumpbeingchosen");
		}
	}	
}
