/*
 * Runs a feedback form scene. Start fills a picker with a general entry plus one entry per catalog
 * game, preselects the current game's entry when there is one, and mirrors the chosen entry's
 * title on a button. SendClick splits the selected value at ':' into a type and an optional entry
 * key, then sends them with the message and the static GameEntryKey. After a successful send, the
 * popup's OK clears GameEntryKey, leaves the scene by exiting the game or loading the previous
 * scene depending on GoToGameDashboard, and resets that flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;

using JalvaNor.Cobra.Core.Util;

using JalvaNor.Cobra.Core.Service;


public class SendFeedback : BaseScene {

	[Header("SendFeedback properties")]
	public UIPickerView typePickerField;
	public LocalizedUIButton typeButton;
	public TMP_InputField messageField;

	/// <summary>
	/// Static, so the value outlives scene loads; it is cleared only after a send succeeds and the
	/// popup is confirmed.
	/// </summary>
	public static string GameEntryKey;
	public static bool GoToGameDashboard;

	#region Unity lifecycle
	protected override void Start () {
		base.Start ();

		// Subscribed before InitDataFromList is called at the end of Start, so the handler is in
		// place when the data is set.
		typePickerField.OnInitDataComplete += delegate (UIGridView uiGridView) {

			// Default selected item
			string selected = "general";

			// Where did we come from?
			if(GameManager.Singleton.CurrentGame != null) {
				// Matches the "game:" + key format of the catalog entries built below; a theme key
				// "forest" selects "game:forest".
				selected = "game:" + GameManager.Singleton.CurrentGame.Theme.Key;
			}

			typePickerField.SetActiveByStringValue(selected);
		};

		typePickerField.OnSelectedValueChanged += delegate (UIPickerView uiPickerView, List<Toggle> activeToggleList) {
			
			// Only the first active toggle is used; with none active, the button key is emptied.
			if (activeToggleList.Count > 0) {
				UIPickerViewItem activeToggleItem = activeToggleList[0].GetComponent<UIPickerViewItem>();

				if (activeToggleItem != null && typeButton != null) {
					typeButton.Key = activeToggleItem.GetData().Title;

					// Close potential notification
					if(typeButton.UINotificationView() != null) {
						typeButton.UINotificationView().Close();
					}

					// Make sure the text is visible
					Color notifColor = typeButton.UIText.Textmesh.color;
					// Forces full opacity so the title shows even if the text was faded.
					notifColor.a = 1f;
					typeButton.UIText.Textmesh.color = notifColor;
				}

			} 
			else {
				typeButton.Key = string.Empty;
			}
		};

		// Init type choices
		List<UIPickerViewItemData> data = new List<UIPickerViewItemData>();

		List<BulldogCatalogGame> catalog = GameManager.Singleton.Catalog;

		// General entry, no game key
		data.Add(new UIPickerViewItemData("sendfeedback.type.general", "general"));

		// Games entries
		foreach(BulldogCatalogGame game in catalog) {
			// Language.Get doesn't work here.
			string value = Jalvanor.Thylacine.Commons.Managers.LanguageManager.Singleton.GetValue("sendfeedback.type.game", Jalvanor.Thylacine.Commons.Managers.LanguageManager.Singleton.GetValue(game.Theme.Name));
			// The shown label is localized, while the stored value keeps the raw "game:" + key
			// form that SendClick splits.
			data.Add(new UIPickerViewItemData(value, "game:" + game.Theme.Key));
		}

		typePickerField.InitDataFromList(data);
	}

	public void TypeClick() {
		Keyboard.Singleton.CloseKeyboard();

		if(typePickerField.IsOpen) {
			typePickerField.Close();
		} 
		else {
			typePickerField.Open();
		}

		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open");
	}

	public void SendClick() {
		// "game:forest" splits into ["game","forest"], giving entry key "forest"; "general" gives
		// ["general"] and the entry key stays null.
		string [] selectedType = typePickerField.ActiveToggles[0].GetComponent<UIPickerViewItem>().GetData().StringValue.Split(':');
		string type = selectedType[0];

		string entryKey = null;
		if(selectedType.Length > 1) {
			entryKey = selectedType[1];
		}

		BulldogAppManager.Singleton.Service.Services.User.SendFeedbackAsync(
			type, 
			messageField.text,
			entryKey,
			GameEntryKey,

			// Success
			delegate(Services services) {

				// Display confirmation popup
				UIAlertView.Singleton.Show("sendfeedback.sent", false, "general.popup.ok", delegate () {
					// Cleared so a later send does not carry over the previous game entry key.
					GameEntryKey = null;
					
					// Exit the current game if we came from Game Dashboard
					if(GoToGameDashboard) {
						GameManager.Singleton.ExitGameScene();
					}
					else {
						// Go back to the previous scene
						BulldogAppManager.Singleton.LoadPreviousScene();
					}

					GoToGameDashboard = false;
				});

			},
			// Error
			delegate(Services services, ServiceException e) {
				// On failure the exception is only logged; no popup appears and the scene stays
				// open.
				Debug.LogException(e);	
			});
	}
	#endregion

}
