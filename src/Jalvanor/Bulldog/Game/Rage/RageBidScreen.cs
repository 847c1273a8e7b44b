/*
 * Runs the bidding overlay of the Rage game: it shows either interactive bid and suit buttons or
 * read-only waiting messages, and sends the local player's choices to RageGame. The bid counter
 * lives in currentBidValue, is kept between 0 and the trick maximum given in ShowChooseTricks, and
 * the cloned plus and minus buttons are turned on or off to match its limits.
 */
using UnityEngine;
using System.Linq;
using System;

namespace JalvaNor.Bulldog.Game.Rage
{
	public class RageBidScreen : BaseGameScreen
	{
		[SerializeField]
		RageGame game;

		[SerializeField]
		BaseGameButton[] suitButtons;

		[SerializeField]
		BaseGameButton higherButton;

		[SerializeField]
		BaseGameButton lowerButton;

		[SerializeField]
		BaseGameButton bidButton;

		public void ShowChooseTricks(int maxTricks)
		{
			Interactable = true;
			
			// we can't reuse the data from the prefab, so we clone it
			BaseGameButton[] buttons = new BaseGameButton[]{ lowerButton, higherButton, bidButton };
			BaseGameButton[] buttonsCloned = ShowScreen(buttons, string.Empty);
			// The clones are read by position, matching the lower, higher, bid order passed in.
			lowerButtonClone = buttonsCloned[0];
			higherButtonClone = buttonsCloned[1];

			maxBidValue = maxTricks;
			// Each bid round starts at 0, which also disables the minus button.
			UpdateBidValue(0);
		}

		public void ShowTricksBeingChosen()
		{
			Interactable = false;
			ShowScreen(null, "game.rage.tricksbeingchosen");
		}

		public void ShowChooseSuit()
		{
			Interactable = true;
			ShowScreen(suitButtons, "game.rage.choosesuit");
		}

		public void ShowSuitBeingChosen()
		{
			Interactable = false;
			ShowScreen(null, "game.rage.suitbeingchosen");
		}

		public void ShowDetermineTrump()
		{
			Interactable = false;
			ShowScreen(null, "game.rage.determinetrump");
		}

		public void PlaceBid()
		{
			// Sends the shown value as the local player's bid; it is already clamped by
			// UpdateBidValue.
			game.ChooseTricks(game.CGManager.Me, currentBidValue);
		}

		public void IncreaseBid()
		{
			UpdateBidValue(currentBidValue + 1);
		}

		public void DecreaseBid()
		{
			UpdateBidValue(currentBidValue - 1);
		}	

		void UpdateBidValue(int bidValue)
		{
			// Clamping keeps the value in 0..maxBidValue; with a maximum of 5, pressing plus at 5
			// stays at 5 and the plus button is disabled.
			currentBidValue = Mathf.Clamp(bidValue, 0, maxBidValue);
			EnableButton(higherButtonClone, currentBidValue < maxBidValue);
			EnableButton(lowerButtonClone, currentBidValue > 0);
			UpdateMessageText("game.rage.choosetricks", new string[]{ currentBidValue.ToString() });
		}

		/// <summary>
		/// Each handler passes its suit as a numeric string, and GetSuitButton turns such a string
		/// back into an index.
		/// </summary>
		public void ChooseSuit0(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "0"); }
		public void ChooseSuit1(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "1"); }
		public void ChooseSuit2(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "2"); }
		public void ChooseSuit3(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "3"); }
		public void ChooseSuit4(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "4"); }
		public void ChooseSuit5(tk2dUIItem button) { game.ChooseSuit(game.CGManager.Me, "5"); }

		public BaseGameButton GetSuitButton(string suit)
		{
			int suitInt = 0;
			// A suit that is not a number gives null, and ElementAtOrDefault also gives null for
			// an index outside the button array.
			if (!Int32.TryParse(suit, out suitInt))
			{
				return null;
			}
			return suitButtons.ElementAtOrDefault(suitInt);
		}

		/// <summary>
		/// Current bid and its upper limit, both set by ShowChooseTricks.
		/// </summary>
		int currentBidValue;
		int maxBidValue;

		/// <summary>
		/// Cloned buttons from the last ShowChooseTricks call, enabled or disabled by
		/// UpdateBidValue.
		/// </summary>
		BaseGameButton lowerButtonClone;
		BaseGameButton higherButtonClone;
	}
}
