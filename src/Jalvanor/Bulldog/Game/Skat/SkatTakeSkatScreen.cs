/*
 * Shows the choice of taking the skat or not. ShowTakeSkat reveals both buttons with a prompt.
 * ShowSkatBeingTaken hides them and puts the given player's name into a waiting message. The two
 * buttons are always switched together.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatTakeSkatScreen : MonoBehaviour
	{
		public BaseGameButton TakeSkatButton;
		public BaseGameButton DontTakeSkatButton;
		public LocalizedTextMeshPro MessageText;

		public void ShowTakeSkat()
		{
			ActivateButtons();
			MessageText.SetKey ("game.skat.chooseSkat");
			this.gameObject.SetActive(true);
		}			

		public void ShowSkatBeingTaken(CobraPlayer player)
		{		
			DeactivateButtons();
			string[] args = { player.Name () };
			MessageText.SetKey ("game.skat.skatBeingChosen", args);
			this.gameObject.SetActive (true);
		}		

		public void HideScreen()
		{
			this.gameObject.SetActive(false);
		}									

		/// <summary>
		/// Each button's component and object are toggled together, so a hidden button is also
		/// disabled.
		/// </summary>
		private void ActivateButtons() {
			TakeSkatButton.enabled = true;
			TakeSkatButton.gameObject.SetActive(true);
			DontTakeSkatButton.enabled = true;
			DontTakeSkatButton.gameObject.SetActive(true);
		}

		private void DeactivateButtons() {
			TakeSkatButton.enabled = false;
			TakeSkatButton.gameObject.SetActive(false);
			DontTakeSkatButton.enabled = false;
			DontTakeSkatButton.gameObject.SetActive(false);
		}
	}
}
