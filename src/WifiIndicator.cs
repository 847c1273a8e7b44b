/*
 * Shows a blinking indicator while the device has no internet connection. Start subscribes to the
 * connectivity change event and applies the current state once. Each change is queued to the main
 * thread, where going offline activates the object and restarts the Blink coroutine, and coming
 * online hides it. OnDestroy removes the subscription. GetConnectivityInfo builds an alert from
 * connectivity and server status.
 */
using UnityEngine;
using System.Collections;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Util;

public class WifiIndicator : MonoBehaviour
{
    /// <summary>
    /// Seconds between renderer toggles, so one full on-off cycle takes 1.5 seconds.
    /// </summary>
    private static readonly float BLINK_DURATION = 0.75f;
    /// <summary>
    /// Set when blinking first starts and never cleared, so every later offline event stops the old
    /// coroutine before starting a new one.
    /// </summary>
    private bool isBlinking;

    // Use this for initialization
    private void Start() 
    {
		ConnectivityManager.OnInternetConnectionChange += HandleOnInternetConnectionChange;
		// The handler is called once by hand, so the indicator matches the current state before
		// any change event fires.
		HandleOnInternetConnectionChange(MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection);
    }

	private void HandleOnInternetConnectionChange(bool hasInternet) {
        // The work is queued to the main thread because SetActive and coroutine calls are Unity
        // calls.
        Loom.QueueOnMainThread(() => {
			if(!hasInternet)
			{
				gameObject.SetActive(true);
                if (isBlinking)
                {
                    // Stopping by name only ends coroutines that were started by that same string,
                    // as StartCoroutine("Blink") does.
                    StopCoroutine("Blink");
                }

                StartCoroutine("Blink");
                isBlinking = true;
			}
			else
			{
				// Deactivating the GameObject also stops any running Blink coroutine.
				gameObject.SetActive(false);
			}
		});
    }

    private IEnumerator Blink()
    {
        // The loop polls the manager instead of the handler's argument, so it ends on the first
        // tick after the connection returns.
        while (!MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection)
        {
            gameObject.GetComponent<Renderer>().enabled = !gameObject.GetComponent<Renderer>().enabled;
            yield return new WaitForSeconds(BLINK_DURATION);

        }
    }
    
    
    /// <summary>
    /// With no internet and not forced offline, localized no-internet text is used. Otherwise, a
    /// cobra_status other than "online" picks the server's splash text when splash_text exists, or
    /// else localized unreachable text. If neither applies, both strings stay empty.
    /// </summary>
    private void GetConnectivityInfo()
	{
		string TITLE = string.Empty;
		string MESSAGE = string.Empty;
		
		if(!MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection && !MonoSingleton<ConnectivityManager>.Instance.ForcedOffline)
		{
            TITLE = LanguageManager.Singleton.GetValue("splashNoInternetTitle");
			MESSAGE = LanguageManager.Singleton.GetValue("splashNoInternetText");
		}
		else if(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.ContainsKey("cobra_status") && BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("cobra_status") != "online")
		{
			if(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.ContainsKey("splash_text"))
			{
				TITLE = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("splash_title");
				MESSAGE = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("splash_text");
			}
			else
			{
                TITLE = LanguageManager.Singleton.GetValue("splashServerUnreachableNoInternetTitle");
				MESSAGE = LanguageManager.Singleton.GetValue("splashServerUnreachableNoInternetText");
			}
		}
		                   
		// The title is wrapped in bold tags, and the OK button closes the alert.
		UIAlertView.Singleton.Show ("<b>" + @TITLE + "</b>\\n" + @MESSAGE, false, LanguageManager.Singleton.GetValue("general.popup.ok"), ()=>{
			UIAlertView.Singleton.Close();
		});
	}
	
	private void OnDestroy()
    {
		// Unsubscribing keeps the static event from calling back into a destroyed object.
		ConnectivityManager.OnInternetConnectionChange -= HandleOnInternetConnectionChange;
	}
}
