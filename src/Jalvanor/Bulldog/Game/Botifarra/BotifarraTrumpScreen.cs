using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using Jalvanor.Thylacine.Commons.Managers;

namespace JalvaNor.Bulldog.Game.Botifarra
{
	/// <summary>
	/// Screen with all the components that might be shown during the trump process
	/// </summary>
	public class BotifarraTrumpScreen: BaseGameScreen
	{
		#region Inspector Variables
		
		/// <summary>
		/// The Pass button (translates to "Envida").
		/// </summary>
		[UnityEngine.SerializeField]
		protected BaseGameButton PassToTeamMateButton;
	
		#endregion	

		#region Public Methods
	
		/// <summary>
		/// Shows the options to choose the trump
		/// </summary>
		public void ShowChooseTrump (bool passedTrump)
		{
			// The chooser's buttons must respond, unlike the waiting screens.
			Interactable = true;
			// Once the trump choice has been passed, the Pass button is left out so the choice
			// cannot be passed again.
			if (passedTrump){
				ShowScreen (new BaseGameButton[]{SpadesButton, HeartsButton, ClubsButton, DiamondsButton, NoneButton},
				            "game.botifarra.choosetrumps");
			}else{
				ShowScreen (new BaseGameButton[]{SpadesButton, HeartsButton, ClubsButton, DiamondsButton, NoneButton, PassButton},
				            "game.botifarra.choosetrumps");	
			}
		}
		
		/// <summary>
		/// Shows the waiting message while someone chooses the trump
		/// </summary>
		public void ShowTrumpBeingChosen (CobraPlayer player)
		{
			Interactable = false;	
			string message = LanguageManager.Singleton.GetValue("game.botifarra.trumpbeingchosen", player.Name());
			ShowScreen (null, message);
		}

		/// <summary>
		/// Shows the option to raise the stake right after choosing trump, or to pass it along to the team mate.
		/// </summary>
		public void ShowFirstRaisOption (bool firstTime)
		{
			Interactable = true;
			// The first time the raise can be passed to the team mate; after that the choice is to
			// raise or start playing.
			if (firstTime){
				ShowScreen (new BaseGameButton[]{RaiseButton, PassToTeamMateButton}, "game.botifarra.firstraiseortoteammate");
			}else{
				ShowScreen (new BaseGameButton[]{RaiseButton, StartGameButton},	"game.botifarra.firstraise");
			}
		}
		
		/// <summary>
		/// Shows the waiting message while someone responds to the raise
		/// </summary>
		public void ShowBeingRaised (CobraPlayer player)
		{
			Interactable = false;	
			string message = LanguageManager.Singleton.GetValue("game.botifarra.waitforraise", player.Name());
			ShowScreen (null, message);
		}
				
		/// <summary>
		/// Shows the options to counter the "raise" bet
		/// </summary>
		public void ShowRaisedAgain (bool firstTime)
		{
			// Set twice; the second assignment has the same effect as the first.
			Interactable = true;
			Interactable = true;
			if (firstTime){
				ShowScreen (new BaseGameButton[]{RaiseButton, PassToTeamMateButton}, "game.botifarra.secondraiseortoteammate");
			}else{
				ShowScreen (new BaseGameButton[]{RaiseButton, StartGameButton},	"game.botifarra.secondraise");
			}
		}
		
		/// <summary>
		/// Shows the waiting message while someone responds to the second counter
		/// </summary>
		public void ShowBeingRaisedAgain (CobraPlayer player)
		{
			Interactable = false;	
			string message = LanguageManager.Singleton.GetValue("game.botifarra.counteragain", player.Name());
			ShowScreen (null, message);
		}
		
		/// <summary>
		/// Shows the options for a last call on this trump type
		/// </summary>
		public void ShowLastRaised (bool firstTime)
		{
			Interactable = true;
			if (firstTime){
				ShowScreen (new BaseGameButton[]{RaiseButton, PassToTeamMateButton}, "game.botifarra.lastRaiseortoteammate");
			}else{
				ShowScreen (new BaseGameButton[]{RaiseButton, StartGameButton},	"game.botifarra.lastRaise");
			}
		}
		
		/// <summary>
		/// Shows the waiting message while the other player is fixing the bet
		/// </summary>
		public void ShowBeingRaisedLastTime (CobraPlayer player)
		{
			Interactable = false;	
			string message = LanguageManager.Singleton.GetValue("game.botifarra.lastRaiseOther", player.Name());
			ShowScreen (null, message);
		}
		
		/// <summary>
		/// Shows the screen when a player has raised the bet
		/// </summary>
		public void ShowTeamRaised (CobraPlayer player, int numOfTimesRaised)
		{
			// Unless the bet was raised exactly twice, the key is shown as is rather than looked
			// up through LanguageManager.
			string message = "game.botifarra.nocounteragain";
			if (numOfTimesRaised == 2){
				message = LanguageManager.Singleton.GetValue("game.botifarra.quickchat.counteragain", player.Name());
			}
			ShowScreen (null, message);
		}
		
		/// <summary>
		/// Tells everyone no trump suit was picked; nobody can act while it shows.
		/// </summary>
		public void ShowNoTrump ()
		{
			Interactable = false;
			ShowScreen (null, "game.botifarra.notrumps");
		}
		
		/// <summary>
		/// Waiting screen, so input stays off while the team mate decides.
		/// </summary>
		public void ShowWaitForTeamMate ()
		{
			Interactable = false;
			ShowScreen (null, "game.botifarra.waitforteammate");
		}
	
		#endregion

	}
}
