/*
 * Controls the Skat bidding panel. ShowScreen shows the bidding controls with the current bid.
 * ShowBidInProgress hides every control and shows a message naming the active player and the bid.
 * The Lower button has two separate switches: its visibility follows the Higher button, while its
 * look and clickability are set by ActivateLowerButton and DeactivateLowerButton.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using System;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatBidScreen : MonoBehaviour
	{		
		public BaseGameButton HigherButton;
		public BaseGameButton LowerButton;		
		public BaseGameButton PassButton;
		public BaseGameButton BidButton;
		public LocalizedTextMeshPro MessageText;
		public LocalizedTextMeshPro BidValue;
		public LocalizedTextMeshPro BidLabel;

		private const string MESSAGE_BID = "game.skat.bid";

		public void ShowScreen(int bidValue)
		{
			MessageText.SetKey(MESSAGE_BID);
			UpdateBidValue(bidValue);
			// Order matters here: ActivateHigherButton also makes Lower visible, and the next call
			// then dims it and turns its collider off, so bidding opens with Lower shown but
			// unusable.
			ActivateHigherButton();
			DeactivateLowerButton();
			ActivateBidButton();
			ActivatePassButton();
			this.gameObject.SetActive(true);
		}					

		public void ShowBidInProgress(CobraPlayer activePlayer, int bidValue = 0)
		{
			DeactivateHigherButton();
			DeactivateLowerButton();
			DeactivateBidButton();
			DeactivatePassButton();
			DeactivateBidValue();

			// The player's name and the bid become the message arguments; when no bid is passed,
			// it defaults to 0.
			string[] args = {activePlayer.Name(), String.Empty + bidValue};

			MessageText.SetKey("game.skat.bidProgress", args);
			this.gameObject.SetActive(true);
		}

		public void HideScreen()
		{
			this.gameObject.SetActive(false);
		}							

		public void DeactivateLowerButton()
		{
			LowerButton.SetAlpha(0.75f);
			LowerButton.Button.GetComponent<BoxCollider>().enabled = false;
		}			

		public void ActivateLowerButton()
		{
			LowerButton.SetAlpha(1f);
			LowerButton.Button.GetComponent<BoxCollider>().enabled = true;
		}

		/// <summary>
		/// Hiding Higher also hides the Lower object, whatever alpha and collider state
		/// DeactivateLowerButton left it in.
		/// </summary>
		public void DeactivateHigherButton()
		{
			HigherButton.enabled = false;
			LowerButton.gameObject.SetActive(false);
			HigherButton.gameObject.SetActive(false);
		}			

		public void ActivateHigherButton()
		{
			HigherButton.enabled = true;
			LowerButton.gameObject.SetActive(true);
			HigherButton.gameObject.SetActive(true);
		}			

		public void DeactivatePassButton()
		{
			PassButton.enabled = false;
			PassButton.gameObject.SetActive(false);
		}

		public void ActivatePassButton()
		{
			PassButton.enabled = true;
			PassButton.gameObject.SetActive(true);
		}

		public void DeactivateBidButton()
		{
			BidButton.enabled = false;
			BidButton.gameObject.SetActive(false);
		}			

		public void ActivateBidButton()
		{
			BidButton.enabled = true;
			BidButton.gameObject.SetActive(true);
		}			

		public void UpdateBidValue(int bidValue)
		{		
			// The number is passed to SetKey as its string form, and the label and value are shown
			// together.
			BidValue.SetKey(String.Empty + bidValue);		
			BidLabel.gameObject.SetActive(true);
			BidValue.gameObject.SetActive(true);
		}

		public void DeactivateBidValue()
		{
			BidValue.gameObject.SetActive(false);
			BidLabel.gameObject.SetActive(false);
		}													
	}
}
