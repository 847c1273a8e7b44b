/*
 * Runs the Doppelkopf bid dialog: a picker of special bids, buttons, and status messages shown
 * through the inherited ShowScreen. Awake builds the nine-item specials list once, attaches a row
 * handler that greys out marriage and poverty when the rules forbid them, and attaches a selection
 * handler that maps each row's string value to a DoppelkopfGame.BID and sends it through
 * Game.ChooseBid. ShowChooseBid refreshes the picker before showing it, so which rows are disabled
 * is re-evaluated against the current game. The remaining Show methods display a localized message
 * naming a player, either with no buttons or with Yes/No for a team request.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Doppelkopf;
using JalvaNor.Bulldog.Game;

namespace Assets.Games.Doppelkopf.Scripts
{
	public class DoppelkopfBidScreen : BaseGameScreen
	{
		/// <summary>
		/// Read by both picker handlers and by DoBid, so it has to be assigned before the picker
		/// renders rows or reports a selection.
		/// </summary>
		public DoppelkopfGame Game;
		[SerializeField]
		private BaseGameButton HealthyButton;


		[SerializeField]
		private BaseGameButton YesButton;
		[SerializeField]
		private BaseGameButton NoButton;

		public UILegacyPickerView SpecialsPicker;

		/// <summary>
		/// Holds the label's original colour, taken from the first row rendered, so that a row
		/// greyed out earlier can be set back to normal.
		/// </summary>
		private Color? specialsLabelColor;

		public DoppelkopfBidScreen ()
		{
		}

		protected void Awake()
		{
			
			List<UILegacyPickerViewItemData> specialsList = new List<UILegacyPickerViewItemData> ();
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.marriage", "marriage"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.poverty", "poverty"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.diamonds", "diamonds"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.hearts", "hearts"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.spades", "spades"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.clubs", "clubs"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.queen", "queen"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.jack", "jack"));
			specialsList.Add (new UILegacyPickerViewItemData ("game.doppelkopf.bidtype.fleshless", "fleshless"));
			// The row handler looks up rows by index in this list, which matches the picker rows
			// because this same list is later passed to InitDataFromList.
			List<UILegacyPickerViewItemData> specials = specialsList;


			// Runs for each picker row. Every row is restored first; marriage and poverty are then
			// greyed out and made non-interactive when the rules forbid them for the local player.
			SpecialsPicker.OnRectTransformAtIndex += (UILegacyGridView uiGridView, RectTransform rt, int index) => {
				var itemLabel = rt.gameObject.GetComponent<UILegacyPickerViewItem>().label.Textmesh;
				// Captured before anything in this call changes the colour, so the cached value is
				// the unmodified label colour.
				if (!specialsLabelColor.HasValue) {
					specialsLabelColor = itemLabel.color;
				}
				rt.gameObject.GetComponent<Toggle>().interactable = true;
				itemLabel.color = specialsLabelColor.Value;

				if (specials[index].StringValue == "marriage") {
					if (DoppelkopfUtil.CheckIfOptionMarriageShouldBeDissabled(Game, Game.CGManager.Me)) {
						rt.gameObject.GetComponent<Toggle>().interactable = false;
						rt.gameObject.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color = new Color(0.4f, 0.4f, 0.4f);
					}
				} else if (specials[index].StringValue == "poverty" && DoppelkopfUtil.CheckIfOptionPovertyShouldBeDissabled(Game, Game.CGManager.Me)) {
					rt.gameObject.GetComponent<Toggle>().interactable = false;
					rt.gameObject.GetComponent<UILegacyPickerViewItem>().label.Textmesh.color = new Color(0.4f, 0.4f, 0.4f);
				}


			};

			// Only the first active toggle counts. An empty list sends no bid, and so does a value
			// missing from the chain below. For example, the "fleshless" row sends SOLOACE and
			// "queen" sends SOLOQUEEN.
			SpecialsPicker.OnSelectedValueChanged += (UILegacyPickerView uiPickerView, List<Toggle> activeToggleList) => {
				if (activeToggleList.Count > 0) {
				
					UILegacyPickerViewItem selectedItem;
					selectedItem = activeToggleList [0].GetComponent<UILegacyPickerViewItem> ();
					if (selectedItem != null) {
						string stringVal = selectedItem.GetData ().StringValue;
						if (stringVal == "marriage") {
							DoBid (DoppelkopfGame.BID.MARRIAGE);
						} else if (stringVal == "poverty") {
							DoBid (DoppelkopfGame.BID.POVERTY);
						} else if (stringVal == "diamonds") {
							DoBid (DoppelkopfGame.BID.SOLODIAMOND);
						} else if (stringVal == "hearts") {
							DoBid (DoppelkopfGame.BID.SOLOHEARTS);
						} else if (stringVal == "spades") {
							DoBid (DoppelkopfGame.BID.SOLOSPADES);
						} else if (stringVal == "clubs") {
							DoBid (DoppelkopfGame.BID.SOLOCLUBS);
						} else if (stringVal == "queen") {
							DoBid (DoppelkopfGame.BID.SOLOQUEEN);
						} else if (stringVal == "jack") {
							DoBid (DoppelkopfGame.BID.SOLOJACK);
						} else if (stringVal == "fleshless") {
							DoBid (DoppelkopfGame.BID.SOLOACE);
						} 
					}
				}
			};


			// Called after both handlers are attached, so they are already in place when rows are
			// built from this list.
			SpecialsPicker.InitDataFromList (specials);




		}

		private void DoBid (DoppelkopfGame.BID bid)
		{
			Game.ChooseBid (bid);
		}

		public void ShowChooseBid ()
		{
			// SpecialsButton is inherited from the base screen and opens the picker through
			// ToggleSpecials. HealthyButton is the other choice offered.
			BaseGameButton[] buttons = new BaseGameButton[] { this.SpecialsButton,this.HealthyButton };

			// Refreshing runs the row handler again, so the marriage and poverty rows are
			// rechecked each time the bid choice is shown.
			SpecialsPicker.RefreshData ();
			ShowScreen (buttons, "game.doppelkopf.bidscreen.chooseyourbid");
		}

		public void ShowBidBeingChosenScreen (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.ischoosingabid", new object[] { player.Name () });
			// Passing null buttons shows only the message while another player is choosing.
			ShowScreen (null, content);
		}

		public override void RemoveScreens ()
		{
			base.RemoveScreens ();
			// The picker is hidden here as well, so it does not stay open after the bid screens
			// are removed.
			SpecialsPicker.gameObject.SetActive (false);
		}

		public void ToggleSpecials ()
		{
			// While the specials button component is disabled, the picker is left in its current
			// state.
			if (this.SpecialsButton.enabled) {
				SpecialsPicker.gameObject.SetActive (!SpecialsPicker.gameObject.activeSelf);
			}
		}

		public void ShowPovertyCardsAreBeingDiscard (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.isremovingpoverty", new object[] { player.Name () });
			ShowScreen (null, content);
		}

		public void ShowTeamBeingMade (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.lookingforteammatefor", new object[] { player.Name () });
			ShowScreen (null, content);
		}

		public void AskForTeamMember (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.wannebeteammateof", new object[] { player.Name () });
			// Yes and No let the local player accept or refuse becoming this player's teammate.
			ShowScreen (new BaseGameButton[] { this.YesButton, NoButton}, content);
		}

		public void ShowIsDiscardingCards (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.discardingCards", new object[] { player.Name () });
			ShowScreen (null, content);
		}


		public void RedealNoTeammateFound (CobraPlayer player)
		{
			string content = LanguageManager.Singleton.GetValue ("game.doppelkopf.redealnoteammatefound", new object[] { player.Name () });
			// The message only informs the player, with no buttons.
			ShowScreen (null, content);
		}
	}
}
