/*
 * Manages the take-skat button and its message. ShowButton enables the button and hides the
 * background. ShowBeingTaken hides the button and shows a message naming the given player over the
 * background. DisableButton leaves the button visible but dimmed with its collider off, whereas
 * HideButton deactivates its object.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using Jalvanor.Thylacine.Commons.View;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatTakeSkatButton : MonoBehaviour
	{
		public BaseGameButton TakeSkatButton;
		public LocalizedTextMeshPro MessageText;
		public GameObject BackGround;

		public void ShowButton()
		{
			EnableButton();
			BackGround.SetActive(false);
			this.gameObject.SetActive(true);
		}		

		/// <summary>
		/// The background is only switched on here. The player's own view (ShowButton) switches it
		/// off.
		/// </summary>
		public void ShowBeingTaken(CobraPlayer player)
		{		
			HideButton ();
			string[] args = { player.Name () };
			MessageText.SetKey ("game.skat.skatBeingTaken", args);
			BackGround.SetActive(true);
			this.gameObject.SetActive (true);
		}			

		public void DisableButton()
		{
			TakeSkatButton.enabled = false;
			TakeSkatButton.SetAlpha(0.5f);
			TakeSkatButton.Button.GetComponent<BoxCollider>().enabled = false;
		}

		public void HideScreen()
		{
			HideButton();
			this.gameObject.SetActive(false);
		}									

		/// <summary>
		/// Restores everything that DisableButton and HideButton change: the component, full alpha,
		/// the active object and the collider.
		/// </summary>
		public void EnableButton()
		{
			TakeSkatButton.enabled = true;
			TakeSkatButton.SetAlpha(1f);
			TakeSkatButton.gameObject.SetActive(true);
			TakeSkatButton.Button.GetComponent<BoxCollider>().enabled = true;

		}			

		private void HideButton()
		{
			DebugConsole.Log("hiding takeskatbutton");
			TakeSkatButton.enabled = false;
			TakeSkatButton.gameObject.SetActive(false);
		}
	}
}
