/*
 * Shows the Skat follow prompt. ShowFollow shows the Follow and Pass buttons together with the bid
 * value. ShowFollowInProgress hides both buttons and shows a message with the given player's name
 * beside the same bid value. Both activate the screen as their last step.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using System;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatFollowScreen : MonoBehaviour
	{		
		public BaseGameButton FollowButton;
		public BaseGameButton PassButton;
		public LocalizedTextMeshPro MessageText;
		public LocalizedTextMeshPro BidValue;

		public void ShowFollow(int bidValue)
		{
			MessageText.SetKey("game.skat.follow");
			BidValue.SetKey(String.Empty + bidValue);
			ActivateFollowButton();
			ActivatePassButton();
			this.gameObject.SetActive(true);
		}					

		public void ShowFollowInProgress(int bidValue, CobraPlayer player)
		{
			// Both buttons are hidden first, so a screen left open from ShowFollow shows no
			// leftover controls.
			DeactivateFollowButton();
			DeactivatePassButton();

			string[] args = {player.Name()};

			MessageText.SetKey("game.skat.followProgress", args);
			BidValue.SetKey(String.Empty + bidValue);
			this.gameObject.SetActive(true);
		}

		public void HideScreen()
		{
			this.gameObject.SetActive(false);
		}							

		/// <summary>
		/// Each button is switched both as a component and as an object, so its visibility and
		/// component state stay in step.
		/// </summary>
		private void ActivateFollowButton() {
			FollowButton.enabled = true;
			FollowButton.gameObject.SetActive(true);
		}

		private void DeactivateFollowButton() {
			FollowButton.enabled = false;
			FollowButton.gameObject.SetActive(false);
		}
		private void ActivatePassButton() {
			PassButton.enabled = true;
			PassButton.gameObject.SetActive(true);
		}

		private void DeactivatePassButton() {
			PassButton.enabled = false;
			PassButton.gameObject.SetActive(false);
		}
	}
}
