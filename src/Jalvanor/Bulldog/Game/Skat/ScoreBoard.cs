/*
 * Displays the Skat game a player declared. The board is activated and one localized label is
 * chosen from the bid modifiers. The button for the declared suit is then shown with its collider
 * turned off, so it serves as a display rather than an input.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using Jalvanor.Thylacine.Commons.View;
using SUIT = JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class ScoreBoard : MonoBehaviour
	{		
		public LocalizedTextMeshPro BidtypeText;
		public BaseGameButton ClubsButton;
		public BaseGameButton HeartsButton;
		public BaseGameButton DiamondsButton;
		public BaseGameButton SpadesButton;
		public BaseGameButton NoneButton;
		public BaseGameButton GrandButton;

		public void ShowChosenGame(string suit, bool schneider, bool schwarz, bool open)
		{
			DebugConsole.Log("ShowChosenGame");
			this.gameObject.SetActive(true);

			// Only one label is shown, checked in the order open, schwarz, schneider; for example,
			// schneider and schwarz both true gives "schwarz".
			if (open)
			{
				BidtypeText.Key = "open";
			}
			else if (schwarz)
			{
				BidtypeText.Key = "schwarz";
			}
			else if (schneider)
			{
				BidtypeText.Key = "schneider";
			}
			else
			{
				BidtypeText.Key = "normal";
			}

			// The suit string is matched with exact case against the enum names and the literal
			// "GRAND"; any other value shows no button.
			if(suit == SUIT.CLUBS.ToString())
			{
				ShowButton(ClubsButton);
			}
			else if(suit == SUIT.HEARTS.ToString())
			{
				ShowButton(HeartsButton);
			}
			else if(suit == SUIT.DIAMONDS.ToString())
			{
				ShowButton(DiamondsButton);
			}
			else if(suit == SUIT.SPADES.ToString())
			{
				ShowButton(SpadesButton);
			}
			else if(suit == SUIT.NONE.ToString())
			{
				ShowButton(NoneButton);
			}
			else if(suit == "GRAND")
			{
				ShowButton(GrandButton);
			}
		}				

		private void ShowButton(BaseGameButton button)
		{
			button.Button.GetComponent<Collider>().enabled = false;
			button.gameObject.SetActive(true);
		}
	}
}
