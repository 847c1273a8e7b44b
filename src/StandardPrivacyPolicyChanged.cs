/*
 * Shows a notice that the privacy policy changed, displays the policy URL without its query
 * string, opens the formatted URL on request, and on continue stores the accepted policy version
 * in PlayerPrefs before returning to the previous scene.
 */
using UnityEngine;

using JalvaNor.Cobra.Core.Util;

public class StandardPrivacyPolicyChanged : BaseScene {

	public LocalizedUIText _recap;
	public LocalizedUIText _agreeText;

    #region Unity lifecycle

	protected override void Awake() {
		base.Awake();

		string privacyPolicyUrl = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("privacypolicy_url");

		_recap.Key = "privacypolicy.standard.recap";
		// Only the text before the first '?' is shown; a URL without '?' is shown whole.
		int queryIndex = privacyPolicyUrl.IndexOf('?');
		_agreeText.Args = new string[] {
			queryIndex >= 0 ? privacyPolicyUrl.Substring(0, queryIndex) : privacyPolicyUrl
		};
	}

	public void ClickURL () {

		string privacyPolicyUrl = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("privacypolicy_url");
		DebugConsole.Log(privacyPolicyUrl);

		privacyPolicyUrl = BulldogAppManager.Singleton.Service.Services.FormatURL (privacyPolicyUrl);
		Application.OpenURL(privacyPolicyUrl);
	}

	public void ClickContinue () {

		try {
			// A malformed version string makes the System.Version constructor throw; the exception
			// is logged, nothing is stored, and the scene is still left.
			System.Version newVersion = new System.Version(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("privacypolicy_version"));
			PlayerPrefs.SetString( BulldogAppManager.STORED_ACCEPTED_STANDARD_PRIVACY_POLICY_VERSION, newVersion.ToString());
		} catch (System.Exception e) {
			Debug.LogException (e);
		}

		BulldogAppManager.Singleton.LoadPreviousScene();
	}
    #endregion

}
