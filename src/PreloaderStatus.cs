/*
 * Shows one entry of the shared SplashMessages list, picked by the static CurrentMessage index,
 * and maps its two buttons to actions. CONTINUE moves the index forward and reloads this same
 * scene to show the next entry; after the last entry it resets the index to 0 and goes to the
 * dashboard or to first run, depending on whether a user is signed in. UPDATE opens the update
 * address from the application info.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;

/// <summary>
/// Shows the status messages collected by the preloader, one at a time.
/// </summary>
public class PreloaderStatus : BaseScene {
	private PreloaderStatusObject _preloaderStatusObject;

	/// <summary>
	/// NONE hides a button; STAY makes the primary button do nothing, and the secondary handler has
	/// no STAY branch.
	/// </summary>
	public enum ButtonAction {
		NONE,
		STAY,
		CONTINUE,
		UPDATE
	}

	public LocalizedUIText title;
	public LocalizedUIText text;
	public LocalizedUIButton primaryButton;
	public LocalizedUIButton secondaryButton;

	/// <summary>
	/// Static, so it survives the reload of this scene between messages; Preloader.Start resets it
	/// to 0.
	/// </summary>
	public static int CurrentMessage;

	protected override void Start() {
		base.Start();

		// The list must hold an entry at this index; an empty list throws here.
		_preloaderStatusObject = BulldogAppManager.Singleton.SplashMessages[CurrentMessage];

		// Both buttons start hidden and are shown only when they have text and an action other
		// than NONE.
		primaryButton.gameObject.SetActive(false);
		secondaryButton.gameObject.SetActive(false);

		if(Jalvanor.Thylacine.Commons.Util.GeneralUtil.IsNotNullOrEmpty(_preloaderStatusObject.Title)) {
			title.Key = _preloaderStatusObject.Title;
		}

		if(Jalvanor.Thylacine.Commons.Util.GeneralUtil.IsNotNullOrEmpty(_preloaderStatusObject.Text)) {
			text.Key = _preloaderStatusObject.Text;
		}

		if(Jalvanor.Thylacine.Commons.Util.GeneralUtil.IsNotNullOrEmpty(_preloaderStatusObject.PrimaryButtonText) && _preloaderStatusObject.PrimaryButtonAction != ButtonAction.NONE) {
			primaryButton.gameObject.SetActive(true);
			primaryButton.UIText.Key = _preloaderStatusObject.PrimaryButtonText;
		}

		if(Jalvanor.Thylacine.Commons.Util.GeneralUtil.IsNotNullOrEmpty(_preloaderStatusObject.SecondaryButtonText) && _preloaderStatusObject.SecondaryButtonAction != ButtonAction.NONE) {
			secondaryButton.gameObject.SetActive(true);
			secondaryButton.UIText.Key = _preloaderStatusObject.SecondaryButtonText;
		}
	}

	public void PrimaryButtonAction() {
		DebugConsole.Log("PrimaryButtonAction");

		if(_preloaderStatusObject.PrimaryButtonAction.Equals(ButtonAction.STAY)) {
			// Do nothing.
		} else if(_preloaderStatusObject.PrimaryButtonAction.Equals(ButtonAction.CONTINUE)) {
			// With two messages, for example, index 0 moves to 1 and the scene reloads; at index 1
			// the index resets to 0 and the user leaves.
			if(CurrentMessage < BulldogAppManager.Singleton.SplashMessages.Count - 1) {
				CurrentMessage++;
				BulldogAppManager.Singleton.LoadScene("Preloader_Status");
			} else {
				CurrentMessage = 0;

				if(BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
					BulldogAppManager.Singleton.LoadScene("Dashboard");
					Jalvanor.Thylacine.Commons.Util.MonoSingleton<DailyBonusManager>.Instance.GetDailyBonus();
				} else {

					BulldogAppManager.Singleton.LoadScene("First_Run");
				}
			}
		} else if(_preloaderStatusObject.PrimaryButtonAction.Equals(ButtonAction.UPDATE)) {
			OpenUpdateUrl();
		}
	}

	public void SecondaryButtonAction() {
		DebugConsole.Log("SecondaryButtonAction: " + _preloaderStatusObject.SecondaryButtonAction);
		if(_preloaderStatusObject.SecondaryButtonAction.Equals(ButtonAction.CONTINUE)) {
			if(CurrentMessage < BulldogAppManager.Singleton.SplashMessages.Count - 1) {
				CurrentMessage++;
				BulldogAppManager.Singleton.LoadScene("Preloader_Status");
			} else {
				CurrentMessage = 0;

				if(BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
					BulldogAppManager.Singleton.LoadScene("Dashboard");
					Jalvanor.Thylacine.Commons.Util.MonoSingleton<DailyBonusManager>.Instance.GetDailyBonus();
				} else {
					BulldogAppManager.Singleton.LoadScene("First_Run");
				}
			}
		} else if(_preloaderStatusObject.SecondaryButtonAction.Equals(ButtonAction.UPDATE)) {
			OpenUpdateUrl();
		}
	}

	/// <summary>
	/// Opens the update address that the application info gives, or says that the update is not
	/// available yet.
	/// </summary>
	private void OpenUpdateUrl() {
		ApplicationInfo appInfo = BulldogAppManager.Singleton.Service.Services.ApplicationInfo;
		string url = null;

		// update_url may be a single string or a list, and for a list the first entry is used. Any
		// other type leaves url null, which shows the alert.
		if(appInfo.Get("update_url") is string) {
			url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("update_url");
		} else if(appInfo.Get("update_url") is System.Collections.Generic.List<string>) {
			url = appInfo.GetStringList("update_url")[0];
		}

		if(Jalvanor.Thylacine.Commons.Util.GeneralUtil.IsNotNullOrEmpty(url)) {
			Application.OpenURL(url);
		} else {
			UIAlertView.Singleton.Clear();
			UIAlertView.Singleton.SetText("general.component.available.soon");
			UIAlertView.Singleton.SetPrimaryButton("general.popup.close");
			UIAlertView.Singleton.Show();
		}
	}
}
