/*
 * Shows the EULA and records its acceptance. After the move-in animation it downloads the EULA
 * text through the shared cache and shows it. It also passes the EULA URL, minus its query string,
 * to the agree label. ClickURL opens the formatted URL, and ClickIAgree stores the accepted
 * version in PlayerPrefs before returning to the previous scene.
 */
using System;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Eula : BaseScene {
	public SimpleSpinner _eulaSpinner;
	public TextMeshProUGUI _eulaText;
	public LocalizedUIText _agreeText;
	public LocalizedUIText _recapText;
	public LocalizedUIText _continueText;
	
	protected override void Awake(){
		base.Awake();
	}
	
	protected override void Start(){
		base.Start();
	}
	
	protected override void MoveInComplete()
	{
		base.MoveInComplete();
		
		string eulaText = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("eula_text");
		eulaText = BulldogAppManager.Singleton.Service.Services.FormatURL(eulaText);
		DebugConsole.Log(eulaText);

		// DownloadSuccess hides the spinner and shows the text; DownloadError only logs.
		DownloadObject textDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(eulaText, 1, SharedCachingType.TEXTASSET);
		textDownload.Subscribe(null, null, DownloadError, DownloadSuccess);

		if (BulldogAppManager.Singleton.Service.Services.ApplicationInfo.ContainsKey("eula_url"))
		{
			string eulaURL = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("eula_url");
			// The query string is cut for display; "a/b?x=1" becomes "a/b". A missing eula_url
			// gives an empty argument.
			if (eulaURL.IndexOf('?') < 0)
			{
				_agreeText.Args = new string[] {eulaURL};
			}
			else
			{
				_agreeText.Args = new string[] {eulaURL.Substring(0, eulaURL.IndexOf('?'))};
			}
		}
		else
		{
			_agreeText.Args = new string[] {string.Empty};
		}
		_recapText.UpdateText();
		_continueText.UpdateText();
	}
	
	private void DownloadError(DownloadObject dl, string error)
	{
		Debug.LogError(error);
	}

	private void DownloadSuccess(DownloadObject dl, WWW www)
	{
		if(_eulaSpinner != null){
			_eulaSpinner.gameObject.SetActive(false);
		}
		_eulaText.text = www.text;
	}
	
	public void ClickURL()
	{
		string eulaURL = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("eula_url");
		eulaURL = BulldogAppManager.Singleton.Service.Services.FormatURL(eulaURL);
		DebugConsole.Log(eulaURL);
		Application.OpenURL(eulaURL);
	}
	
	public void ClickIAgree()
	{
		try
		{
			// A malformed version string throws and is only logged; the scene still returns
			// without storing a version.
			System.Version version =
				new System.Version(
					BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("eula_version"));
			PlayerPrefs.SetString(BulldogAppManager.STORED_ACCEPTED_EULA_VERSION, version.ToString());
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}

		BulldogAppManager.Singleton.LoadPreviousScene();
	}
}
