/*
 * Shows the Manillen trump-selection panel in its bidding states by passing a button set and a
 * text to the base ShowScreen. States that offer a choice set Interactable to true and list
 * buttons. Waiting or info states pass null buttons and set it to false.
 */
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Manillen
{
	public class ManillenTrumpScreen : BaseGameScreen
	{
		public ManillenTrumpScreen() : base()
		{
		}
		public void ShowChooseTrump()
		{
			Interactable = true;
			ShowScreen(new BaseGameButton[] { SpadesButton, HeartsButton, ClubsButton, DiamondsButton, NoneButton }, "game.manillen.choosetrumps");
		}
		public void ShowTrumpBeingChosen()
		{
			Interactable = false;
			ShowScreen(null, "game.manillen.trumpbeingchosen");
		}
		public void ShowBeingRaised()
		{
			Interactable = false;
			ShowScreen(null, "game.manillen.waitforraise");
		}
		public void ShowBeingRaisedAgain()
		{
			Interactable = false;
			ShowScreen(null, "game.manillen.counteragain");
		}
		public void ShowOpponentRaised()
		{
			Interactable = true;
			ShowScreen(new BaseGameButton[] { RaiseButton, StartGameButton }, "game.manillen.counter");
		}
		public void ShowGoAlongOrRaise(SUIT trump)
		{
			Interactable = true;
			// The first slot gets the button of the proposed trump. For any other suit, such as
			// NONE, it stays null and is passed on as is.
			BaseGameButton[] buttons = new BaseGameButton[] { null, RaiseButton };
			if (trump == SUIT.SPADES)
			{
				buttons[0] = SpadesButton;
			}
			else if (trump == SUIT.CLUBS)
			{
				buttons[0] = ClubsButton;
			}
			else if (trump == SUIT.HEARTS)
			{
				buttons[0] = HeartsButton;
			}
			else if (trump == SUIT.DIAMONDS)
			{
				buttons[0] = DiamondsButton;
			}
			ShowScreen(buttons, "game.manillen.goalong");
		}
		/// <summary>
		/// Leaves Interactable unchanged. When raised, the text is already resolved through
		/// LanguageManager with the player's name filled in. Otherwise the key-like string goes
		/// straight to ShowScreen.
		/// </summary>
		public void ShowTeamRaised(JalvaNor.Cobra.Core.Model.CobraPlayer player, bool raised)
		{
			string text = "game.manillen.nocounteragain";
			if (raised)
			{
				text = LanguageManager.Singleton.GetValue("game.manillen.quickchat.counteragain", new object[] { player.Name() });
			}
			ShowScreen(null, text);
		}
		public void ShowNoTrump()
		{
			Interactable = false;
			ShowScreen(null, "game.manillen.notrumps");
		}
		public void ShowWaitForTeamMate()
		{
			Interactable = false;
			ShowScreen(null, "game.manillen.waitforteammate");
		}
	}
}
