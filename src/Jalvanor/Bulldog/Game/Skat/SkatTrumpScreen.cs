/*
 * Runs the Skat trump-selection panel. Awake fills a picker with Schwarz, Schneider and Ouvert and
 * turns its selection into three mutually exclusive flags. ShowChooseTrump records whether this is
 * a skat game, lays out and enables the six suit buttons, and dims Confirm and Specials. When a
 * suit is picked, GrayOthers reads that record, dims the other suits and reshapes the picker.
 * ShowTrumpBeingChosen instead hides every control behind a waiting message.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using System.Collections.Generic;
using System;
using Jalvanor.Thylacine.Commons.View;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatTrumpScreen : MonoBehaviour
	{
		public BaseGameButton GrandButton;
		public BaseGameButton SpadesButton;
		public BaseGameButton HeartsButton;
		public BaseGameButton ClubsButton;
		public BaseGameButton DiamondsButton;
		public BaseGameButton NoneButton;
		public BaseGameButton ConfirmButton;
		public LocalizedTextMeshPro MessageText;

		public float HorizontalButtonSpacing = 0.24f;
		public float VerticalButtonSpacing = 0.24f;
		public bool SchneiderToggle;
		public bool SchwarzToggle;
		public bool OpenToggle;

		public UnityEngine.UI.Button SchneiderButton;
		public UnityEngine.UI.Button SchwarzButton;
		public UnityEngine.UI.Button OpenButton;

		/// <summary>
		/// Set only by ShowChooseTrump and kept until the next call; GrayOthers and
		/// ActivateModifiers read it to decide whether the specials controls may be used.
		/// </summary>
		bool _isSkatGame = false;
		public UILegacyPickerView SpecialsPicker;
		public BaseGameButton SpecialsButton;

		// Use this for initialization
		protected void Awake()
		{
			// The item order is relied on: for the "None" suit, GrayOthers hides items 0 and 1,
			// which are Schwarz and Schneider, and leaves Ouvert.
			List<UILegacyPickerViewItemData> specials = new List<UILegacyPickerViewItemData>();
			specials.Add(new UILegacyPickerViewItemData("game.skat.schwarz", "Schwarz"));
			specials.Add(new UILegacyPickerViewItemData("game.skat.schneider", "Schneider"));
			specials.Add(new UILegacyPickerViewItemData("game.skat.open", "Ouvert"));

			// Only the first active toggle is read, and its value is lower-cased, so "Ouvert"
			// matches "ouvert" and sets only OpenToggle. An empty list, or an item without the
			// picker component, leaves the flags unchanged. Any other value clears all three
			// flags.
			SpecialsPicker.OnSelectedValueChanged += delegate(UILegacyPickerView uiPickerView, List<Toggle> activeToggleList) {

				if(activeToggleList.Count > 0)
				{
					UILegacyPickerViewItem item = activeToggleList[0].GetComponent<UILegacyPickerViewItem>();
					if(item != null)
					{
						string val = item.GetData().StringValue.ToLower();
						if(val == "schneider")
						{
							Debug.Log("<color=red>"+val+"</color>");
							SchneiderToggle = true;
							SchwarzToggle = false;
							OpenToggle = false;
						}
						else if(val == "schwarz")
						{
							Debug.Log("<color=red>"+val+"</color>");
							SchneiderToggle = false;
							SchwarzToggle = true;
							OpenToggle = false;
						}
						else if(val == "ouvert")
						{
							Debug.Log("<color=red>"+val+"</color>");
							SchneiderToggle = false;
							SchwarzToggle = false;
							OpenToggle = true;
						}
						else
						{
							SchneiderToggle = false;
							SchwarzToggle = false;
							OpenToggle = false;
						}
					}
				}
			};

			SpecialsPicker.InitDataFromList(specials);
		}

		public void ShowChooseTrump(bool skatGame)
		{
			_isSkatGame = skatGame;
			MessageText.SetKey("game.skat.chooseTrump");

            // The array order fixes the placement from left to right. PositionButtons reads
            // entries 2 and Length-3 from it, here HeartsButton and DiamondsButton, to place
            // Specials and Confirm.
            BaseGameButton[] buttons = {ClubsButton, SpadesButton, HeartsButton, DiamondsButton, NoneButton, GrandButton};
            PositionButtons (buttons,0.301f);


			EnableButton(GrandButton);
			EnableButton(SpadesButton);
			EnableButton(HeartsButton);
			EnableButton(ClubsButton);
			EnableButton(DiamondsButton);
			EnableButton(NoneButton);
			// Confirm and Specials stay visible but dimmed, with their components off.
			// EnableConfirmButton turns Confirm on later, and GrayOthers turns Specials on for the
			// "None" suit.
			DisableButton (ConfirmButton);
			DisableButton (SpecialsButton);

			// A non-skat game enables Specials; a skat game dims Specials and closes the picker.
			if(!skatGame)
			{
				ActivateModifiers();
			}
			else
			{
				DisactivateModifiers();
			}

			this.gameObject.SetActive(true);
		}			

        /// <summary>
        /// Centres the buttons on x = 0. With six buttons and 0.24 spacing, the start is -(5 ×
        /// 0.24) / 2 = -0.6, giving x from -0.6 to 0.6 at y = 0.301 - 0.17 = 0.131. The list needs
        /// at least three entries, because indices 2 and Length-3 are read afterwards.
        /// </summary>
        void PositionButtons(BaseGameButton[] buttonList, float textYPosition)
        {
            int count = buttonList.Length;
            float x = -((count-1)*HorizontalButtonSpacing)/2f;
			float y = textYPosition - 0.17f; // 0.17 is the distance from the center of text to first button
            Vector3 pos = Vector3.zero;
            pos.x = x;
            pos.y = y;
			pos.z = -0.9f;
            int buttonIndex = 0;
			foreach (BaseGameButton button in buttonList) {
                button.transform.localPosition = pos;
                pos.x += HorizontalButtonSpacing;
                buttonIndex++;
                // The remainder is zero only after the last button, so every button shares one
                // row, and the step down and reset move no button.
                if (buttonIndex%count == 0) {
                    pos.y -= VerticalButtonSpacing;
                    pos.x = x;
                }
            }
			Vector3 noneBtnPos = buttonList[2].transform.localPosition;
			Vector3 grandBtnPos = buttonList[buttonList.Length - 3].transform.localPosition;
			float x1 = noneBtnPos.x;
			float x2 = grandBtnPos.x;
			// Specials and Confirm go one and a half spacings below that row. With six buttons
			// this gives y = 0.131 - 0.36 = -0.229, at x = -0.12 for Specials and x = 0.12 for
			// Confirm. The picker sits 0.35 further left, at -0.47.
			float y1 = grandBtnPos.y - VerticalButtonSpacing * 1.5f;

			SpecialsButton.transform.localPosition = new Vector3(x1,y1,pos.z);
			ConfirmButton.transform.localPosition = new Vector3(x2,y1,pos.z);
			SpecialsPicker.transform.localPosition = new Vector3(x1 - 0.35f,y1,pos.z);
        }

		/// <summary>
		/// Chooses the specials.
		/// </summary>
		/// <param name="button">Button.</param>
		public void ChooseSpecials(tk2dUIItem button)
		{
			// Replaces the SpecialsButton field with the button on the clicked item's parent, then
			// toggles the picker without the enabled check that ToggleSpecials makes.
			SpecialsButton = button.transform.parent.gameObject.GetComponent<BaseGameButton>();
			SpecialsPicker.gameObject.SetActive(!SpecialsPicker.gameObject.activeSelf);
		}

		public void ShowTrumpBeingChosen()
		{		
			MessageText.SetKey("game.skat.trumpBeingChosen");

			GrandButton.gameObject.SetActive(false);
			SpadesButton.gameObject.SetActive(false);
			HeartsButton.gameObject.SetActive(false);
			ClubsButton.gameObject.SetActive(false);
			DiamondsButton.gameObject.SetActive(false);
			NoneButton.gameObject.SetActive(false);
			ConfirmButton.gameObject.SetActive(false);
			SpecialsButton.gameObject.SetActive(false);
			DisableModifiers();
			this.gameObject.SetActive (true);

		}		

		public void HideScreen()
		{
			this.gameObject.SetActive(false);
			// Also dims Specials and closes the picker, so the next showing starts with the picker
			// closed.
			DisactivateModifiers();
		}

		public void EnableButton(BaseGameButton button)
		{
			button.enabled = true;
			button.gameObject.SetActive(true);
			button.SetAlpha(1f);
		}

		public void DisableButton(BaseGameButton button)
		{
			button.enabled = false;
			button.SetAlpha(0.5f);
		}

		public void HideButton(BaseGameButton button)
		{
			button.gameObject.SetActive(false);
		}			

		/// <summary>
		/// Suit names are matched with exact case. For example, "Hearts" re-enables Hearts, dims
		/// the other five buttons and lays the picker out as three rows at 115 pixels. "None"
		/// enables None and Specials and hides the first two picker items, leaving one 38-pixel
		/// row.
		/// </summary>
		public void GrayOthers(string suit)
		{
			if(suit != "Grand")
			{
				GrayButton(GrandButton);
			}
			else
			{
				EnableButton(GrandButton);
			}

			if(suit != "None")
			{
				// In a skat game, any suit other than "None" also closes the picker and dims
				// Specials.
				if(_isSkatGame)
				{
					SpecialsPicker.gameObject.SetActive(false);
					DisableButton(SpecialsButton);
				}

				GrayButton(NoneButton);
				SpecialsPicker.GetAllItems()[0].gameObject.SetActive(true);
				SpecialsPicker.GetAllItems()[1].gameObject.SetActive(true);
				SpecialsPicker.FitXRowsInVertical = 3;
				SpecialsPicker.HeightInPixels = 115;
				SpecialsPicker.UpdateLayout();
			}
			else
			{
				EnableButton(NoneButton);
				EnableButton(SpecialsButton);

				SpecialsPicker.GetAllItems()[0].gameObject.SetActive(false);
				SpecialsPicker.GetAllItems()[1].gameObject.SetActive(false);
				SpecialsPicker.FitXRowsInVertical = 1;
				SpecialsPicker.HeightInPixels = 38;
				SpecialsPicker.UpdateLayout();
			}

			if(suit != "Clubs")
			{
				GrayButton(ClubsButton);
			}
			else
			{
				EnableButton(ClubsButton);
			}

			if(suit != "Hearts")
			{
				GrayButton(HeartsButton);
			}
			else
			{
				EnableButton(HeartsButton);
			}

			if(suit != "Spades")
			{
				GrayButton(SpadesButton);
			}
			else
			{
				EnableButton(SpadesButton);
			}

			if(suit != "Diamonds")
			{
				GrayButton(DiamondsButton);
			}
			else
			{
				EnableButton(DiamondsButton);
			}
		}			

		private void GrayButton(BaseGameButton button)
		{				
			button.SetAlpha(0.5f);
		}				

		public void ActivateModifiers() {
			if (!_isSkatGame) {
				EnableButton(SpecialsButton);
			} 
			else
			{
				DisableModifiers();
			}
		}

		public void ToggleSpecials()
		{
			// The enabled flag is set by EnableButton and cleared by DisableButton, so a dimmed
			// Specials button cannot open the picker.
			if(SpecialsButton.enabled)
			{
				SpecialsPicker.gameObject.SetActive(!SpecialsPicker.gameObject.activeSelf);
			}
		}

		public void DisactivateModifiers() {
			DisableButton(SpecialsButton);
			SpecialsPicker.gameObject.SetActive(false);
		}

		public void DeactivateNotOpenModifiers(){
		}

		public void EnableModifiers() {
		}

		public void EnableOpenModifier() {
		}

		public void DisableModifiers() {
			SchneiderToggle = false;
			SchwarzToggle = false;
			OpenToggle = false;
		}

		public void EnableConfirmButton(){
			EnableButton(ConfirmButton);
		}
	}
}
