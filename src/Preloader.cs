/*
 * Drives the startup scene. It starts an asynchronous internet check, and when the result arrives
 * it initialises the Cobra service with the stored user key and locale, then picks an exit path.
 * When offline, it queues a status message and either waits for the first theme load (kiosk mode
 * with a stored user key) or forces offline mode. When online, it reads the application info
 * status and, unless that is OFFLINE, waits for auto-login success, auto-login error or a 20
 * second timeout. The other paths end in ExitHandler, which waits for the user change to be
 * handled, then plays the closing animation and chooses the next scene.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// Main entry point.
/// Checks for internet connection, gets Cobra application info, inits Facebook (if possible) and gets user profile (if possible).
/// Takes you to dashboard, first run or status screen.
/// </summary>
public class Preloader : MonoBehaviour {

	/// <summary>
	/// Spinner turned every frame by Update; LoadSceneAnimation sets this field to null, which
	/// stops the spin without destroying the object.
	/// </summary>
	public GameObject LoaderImage;
	/// <summary>
	/// Its material's "_MaskValue" float is animated from its current value down to -0.4 by
	/// LoadSceneAnimation.
	/// </summary>
	public SpriteRenderer SplashImage;
	/// <summary>
	/// Slid left during LoadSceneAnimation by a distance tied to the mask change.
	/// </summary>
	public Transform LogoImage;

	/// <summary>
	/// Started in Start; every log line prints its elapsed milliseconds, so the timing of each
	/// startup step can be read from the console.
	/// </summary>
	private Stopwatch stopwatch;

	/// <summary>
	/// Assigned only on the online path; TryLoginComplete reads it to choose between the update,
	/// announcement and complete exits.
	/// </summary>
	private BulldogAppManager.AppInfoStatus status;

	void Start() {
		stopwatch = new Stopwatch();
		stopwatch.Start();

		DebugConsole.Log("Preloader::Start::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);

		// Resets the shared message list and the static index that PreloaderStatus reads, so
		// messages from an earlier run are dropped and the status screen starts at the first
		// entry.
		BulldogAppManager.Singleton.SplashMessages = new List<PreloaderStatusObject>();
		PreloaderStatus.CurrentMessage = 0;

		// Subscribing before the check starts lets the result raised by the check reach this
		// handler; the handler removes itself after its first call.
		ConnectivityManager.OnInternetConnectionChange += OnInternetConnectionCheckComplete;
		MonoSingleton<ConnectivityManager>.Instance.ResetForcedOfflineMode();
		MonoSingleton<ConnectivityManager>.Instance.CheckForInternetConnectionAsync();

		AnalyticsUtil.TrackView(Application.loadedLevelName);
		
		DebugConsole.Log("Preloader::Start::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
    }

	/// <summary>
	/// Turns the spinner at 180 degrees per second, one full turn every 2 seconds, until
	/// LoaderImage becomes null.
	/// </summary>
	void Update() {
		if(LoaderImage != null) {
			LoaderImage.transform.Rotate(Vector3.back, 180 * Time.deltaTime);
		}
	}
    
	/// <summary>
	/// Raises the internet connection check complete event.
	/// Inits the services.
	/// </summary>
	/// <param name="connected">If set to <c>true</c> connected.</param>
	private void OnInternetConnectionCheckComplete(bool connected) {
		// The body is queued onto the main thread because it uses Unity APIs such as PlayerPrefs
		// and Invoke, and the connectivity event may be raised from another thread.
		Loom.QueueOnMainThread(() => {
			DebugConsole.Log("Preloader::OnInternetConnectionCheckComplete::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
			
			// Unsubscribing here keeps later connectivity changes from running the whole start-up
			// sequence again.
			ConnectivityManager.OnInternetConnectionChange -= OnInternetConnectionCheckComplete;
			
			// iOS 9 + 10 - Never check for connectivity after initial check.
			// We cannot check if we are online or not with integrity! 
			// SystemConfiguration library community reports false offline.
			BulldogAppManager.Singleton.SetConnectivityCallbacks();
			
			AnalyticsUtil.TrackEvent("Preloader", "Connectivity check", (connected == false) ? "Offline" : "Online");
			
			// A missing user key yields null; a missing stored locale falls back to the device
			// locale, and the language is then derived from whichever locale was picked.
			string userKey = PlayerPrefs.GetString(BulldogAppManager.STORED_USER_KEY, null);
			string userLocale = PlayerPrefs.GetString(BulldogAppManager.STORED_USER_LOCALE, LanguageManager.Singleton.DeviceLocale);
			string userLanguage = LanguageManager.Singleton.GetLanguageFromLocale(userLocale);
			
			if(PlayerPrefs.HasKey(BulldogAppManager.STORED_USER_LOCALE)) {
				userLanguage = LanguageManager.Singleton.GetLanguageFromLocale(userLocale);
			}
			
			Loom.QueueOnMainThread(() => {
				DebugConsole.Log("Preloader::Init services with: userKey: " + userKey + ", locale: " + userLocale + ", language:" + userLanguage);
			});
			
			// Init must come before the next lines, which read Services.ApplicationInfo and
			// replace the service invoker.
			BulldogAppManager.Singleton.Service.Init(BulldogAppManager.COBRA_HOST_NAME, BulldogAppManager.COBRA_HOST_SERVICES, BulldogAppManager.COBRA_HOST_PROTOCOL, BulldogAppManager.COBRA_APPLICATION_KEY, BulldogAppManager.COBRA_APPLICATION_VERSION, BulldogAppManager.COBRA_INSTALLATION_KEY, userKey, userLocale, userLanguage, BulldogAppManager.Singleton.Extra);
			
			ApplicationInfo appInfo = BulldogAppManager.Singleton.Service.Services.ApplicationInfo;
			
			// The invoker's base path is the host string followed directly by the services string,
			// with no separator added here.
			BulldogAppManager.Singleton.Service.Services.SetServiceInvoker(new BulldogServiceInvoker(appInfo.CobraHost + appInfo.CobraServices, appInfo.CobraProtocol));
			
			if(connected == false) {
				DebugConsole.Log("Preloader::No internet connection");
				
				// The fallback text is added only when the key is absent, so a loaded translation
				// is not overwritten.
				if(!LanguageManager.Singleton.ContainsValue("preloader.theme.internetneeded")) {
					LanguageManager.Singleton.Add("preloader.theme.internetneeded", "You need internet to download extra assets.");
				}
				
				// A blocked app gets a STAY button, which does nothing on the status screen, so
				// the user cannot move past it; otherwise the button is CONTINUE.
				if(BulldogAppManager.Singleton.AppIsBlocked()) {
					BulldogAppManager.Singleton.SplashMessages.Add(new PreloaderStatusObject("preloaderstatus.blocked.title", "preloaderstatus.blocked.text", "preloaderstatus.blocked.primarybuttontext", PreloaderStatus.ButtonAction.STAY, null, PreloaderStatus.ButtonAction.NONE));
				} else {
					BulldogAppManager.Singleton.SplashMessages.Add(new PreloaderStatusObject("preloaderstatus.nointernet.title", "preloaderstatus.nointernet.text", "preloaderstatus.nointernet.primarybuttontext", PreloaderStatus.ButtonAction.CONTINUE, null, PreloaderStatus.ButtonAction.NONE));
				}
				
				// Only kiosk mode with a stored user key goes on offline; clearing the list drops
				// the message just queued, so HandlePreloaderComplete does not route to the status
				// screen.
				if(BulldogAppManager.Singleton.KioskMode) {
					if(!string.IsNullOrEmpty(userKey)) {
						BulldogAppManager.Singleton.HandleUserChange();
						BulldogAppManager.Singleton.SplashMessages.Clear();
						
						// Runs PreloaderComplete once, when OnThemeLoaded first fires, whether the
						// load succeeded or not.
						ThemeManager.Singleton.OnThemeLoaded -= HandleOnThemeLoaded;
						ThemeManager.Singleton.OnThemeLoaded += HandleOnThemeLoaded;
					} else {
						// Kiosk mode without a stored user key ends the same way as non-kiosk
						// offline starts.
						NoInternetExit();
					}
				} else {
					NoInternetExit();
				}
			} else {
				DebugConsole.Log("Preloader::Internet connection");
				
				// Retrieve app information to determine kind of current application state and take appropriate action.
				status = BulldogAppManager.Singleton.CheckApplicationInfo();
				
				DebugConsole.Log("Preloader::App status: " + status);
				
				// An OFFLINE status skips Facebook and auto-login and goes straight to the shared
				// exit.
				if(status == BulldogAppManager.AppInfoStatus.OFFLINE) {
					CobraOfflineExit();
				} else {
					// Both handlers are attached before Facebook init starts, and each one cancels
					// the pending timeout.
					BulldogAppManager.Singleton.OnAutoLoginSuccess += HandleOnAutoLoginSuccess;
					BulldogAppManager.Singleton.OnAutoLoginError += HandleOnAutoLoginError;
					
					DebugConsole.Log("Preloader::Facebook init: " + BulldogAppManager.Singleton.Service.Services.User.IsFacebookInited);
					
					if(BulldogAppManager.Singleton.Service.Services.User.IsFacebookInited == false) {
						// If InitFacebook throws NotImplementedException, TryLoginComplete runs at
						// once through FacebookInitTimeout.
						try {
							BulldogAppManager.Singleton.InitFacebook();
						} catch(NotImplementedException e) {
							DebugConsole.Log ("Preloader:: Skipping facebook init: " + e.Message);
							FacebookInitTimeout();
						}
						// Invoke finds the method by its name string, as do the CancelInvoke
						// calls, so renaming FacebookInitTimeout breaks these calls without any
						// compile error.
						Invoke("FacebookInitTimeout", 20f);
					} else {
						// Facebook is already initialised, so the code goes on at once instead of
						// waiting for an auto-login event.
						FacebookInitTimeout();
					}
				}
			}
			
			DebugConsole.Log("Preloader::OnInternetConnectionCheckComplete::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		});
	}

	/// <summary>
	/// Only the login handlers are removed here; OnDestroy removes them again, together with the
	/// user-change and theme handlers.
	/// </summary>
	private void OnDisable() {
		BulldogAppManager.Singleton.OnAutoLoginSuccess -= HandleOnAutoLoginSuccess;
		BulldogAppManager.Singleton.OnAutoLoginError   -= HandleOnAutoLoginError;
	}

	/// <summary>
	/// Timeout method for Facebook inited or not.
	/// This function is invoked after 20 seconds.
	/// </summary>
    private void FacebookInitTimeout() {
		// Reached through the 20 second Invoke, or called directly when Facebook needs no init or
		// its init throws NotImplementedException.
		DebugConsole.Log("Preloader::FacebookInitTimeout::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		TryLoginComplete();
		DebugConsole.Log("Preloader::FacebookInitTimeout::End" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
    }

	/// <summary>
	/// Handlers if user has autologged in.
	/// </summary>
	/// <param name="services">Services.</param>
	private void HandleOnAutoLoginSuccess(Services services) {
		DebugConsole.Log("Preloader::HandleOnAutoLoginSuccess::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		// Cancelling the pending timeout keeps it from running TryLoginComplete a second time.
		CancelInvoke("FacebookInitTimeout");
		TryLoginComplete();
		DebugConsole.Log("Preloader::HandleOnAutoLoginSucces::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
	}

	/// <summary>
	/// Handlers if autologin has failed.
	/// </summary>
	/// <param name="services">Services.</param>
	/// <param name="e">Exception with some info.</param>
	private void HandleOnAutoLoginError(Services services, ServiceException e) {
		DebugConsole.Log("Preloader::HandleOnAutoLoginError::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		CancelInvoke("FacebookInitTimeout");
		TryLoginComplete();
		DebugConsole.Log("Preloader::HandleOnAutoLoginError::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
    }

	/// <summary>
	/// Method that checks if the login has been completed.
	/// Then goes to next function, depending on status of Cobra app info.
	/// </summary>
    private void TryLoginComplete() {
		DebugConsole.Log("Preloader::TryLoginComplete::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		// Removing both handlers means that, once the timeout has fired, a later auto-login event
		// does not run this method again.
		BulldogAppManager.Singleton.OnAutoLoginSuccess -= HandleOnAutoLoginSuccess;
		BulldogAppManager.Singleton.OnAutoLoginError   -= HandleOnAutoLoginError;
		
		// A failure in CheckTokenSent is logged and does not stop the exit.
		try {
			BulldogAppManager.Singleton.CheckTokenSent();
		} catch(Exception e) {
			DebugConsole.LogException(e);
		}
		
		// Any other status goes to CompleteExit; all three exits call ExitHandler and differ only
		// in their log line.
		if(status == BulldogAppManager.AppInfoStatus.UPDATE) {
			HasUpdateExit();
		} else if(status == BulldogAppManager.AppInfoStatus.ANNOUNCEMENT) {
			HasAnnouncementExit();
		} else {
			CompleteExit();
		}
		
		DebugConsole.Log("Preloader::TryLoginComplete::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
    }
    
    /// <summary>
    /// Exits preloader if no internet connection.
    /// </summary>
    private void NoInternetExit() {
		// Offline mode is forced before the shared exit; Start resets it the next time this scene
		// runs.
		MonoSingleton<ConnectivityManager>.Instance.ForceOfflineMode();
		
		DebugConsole.Log("Preloader::NoInternetExit::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		ExitHandler();
    }
    
    /// <summary>
    /// Exits preloader if cobra is offline.
    /// </summary>
    private void CobraOfflineExit() {
		DebugConsole.Log("Preloader::CobraOfflineExit::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		ExitHandler();
    }
    
    /// <summary>
    /// Exits preloader if there is a update available.
    /// </summary>
    private void HasUpdateExit() {
		DebugConsole.Log("Preloader::HasUpdateExit::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		ExitHandler();
    }
    
    /// <summary>
    /// Exits preloader if there is a announcement / warning from the Cobra.
    /// </summary>
    private void HasAnnouncementExit() {
		DebugConsole.Log("Preloader::HasAnnouncementExit::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		ExitHandler();
    }
    
    /// <summary>
    /// Exits preloader if login is completed.
    /// </summary>
    private void CompleteExit() {
		DebugConsole.Log("Preloader::CompleteExit::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		ExitHandler();
    }

	/// <summary>
	/// Exit handler.
	/// Loads in content thats needed.
	/// </summary>
    private void ExitHandler() {
		DebugConsole.Log("Preloader::ExitHandler::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		// Removing before adding keeps at most one subscription if ExitHandler runs more than
		// once, and subscribing before HandleUserChange catches the event even if it is raised
		// during that call.
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		BulldogAppManager.Singleton.OnUserChangeHandled += HandleOnUserChangeHandled;
		
		BulldogAppManager.Singleton.HandleUserChange();
		
		DebugConsole.Log("Preloader::ExitHandler::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
    }

	/// <summary>
	/// Handles all user changes.
	/// </summary>
    private void HandleOnUserChangeHandled() {
		DebugConsole.Log("Preloader::HandleOnUserChangeHandler::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		// Removing itself first means later user changes do not start the closing animation again.
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		
		PreloaderComplete();
		
		DebugConsole.Log("Preloader::HandleOnUserChangeHandler::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
	}
    
	/// <summary>
	/// Handles the first theme load in offline kiosk mode.
	/// </summary>
	private void HandleOnThemeLoaded(bool success, BulldogTheme theme) {
		// One-shot: the handler leaves before continuing, so later theme loads do not replay the
		// animation.
		ThemeManager.Singleton.OnThemeLoaded -= HandleOnThemeLoaded;
		PreloaderComplete();
	}

	/// <summary>
	/// Starts the closing animation, after which the next screen is loaded.
	/// </summary>
    private void PreloaderComplete() {
		Debug.Log("Preloader Complete");
		// Runs as a coroutine, so the next scene is chosen only after the animation has finished.
		StartCoroutine(LoadSceneAnimation());
	}
    
	/// <summary>
	/// Animation that fades out the splash image and slides the logo away.
	/// </summary>
    private IEnumerator LoadSceneAnimation() {
		// Nulling the field stops Update from spinning the loader during the fade.
		LoaderImage = null;
		
		yield return new WaitForSeconds(0.5f);
		
		float fadeTime = 0.7f;
		
		float startAlpha = SplashImage.material.GetFloat("_MaskValue");
		float endAlpha = -0.4f;
		float splashWidth = 3.554688f;
		
		Vector3 startPos = LogoImage.position;
		Vector3 endPos = startPos;
		// The logo moves left by splashWidth times the mask change; for example, a start mask of 1
		// gives 3.554688 × 1.4 ≈ 4.98 units.
		endPos.x -= splashWidth * (startAlpha - endAlpha);
		
		// Progress grows by deltaTime / 0.7 each frame, about 0.024 at 60 fps, so the fade takes
		// about 42 frames. The loop stops once progress passes 1, so the last applied values can
		// fall just short of the targets.
		for(var progress = 0f; progress <= 1f; progress += Time.deltaTime / fadeTime) {
		    var alpha = Mathf.Lerp(startAlpha, endAlpha, progress);
			
			LogoImage.position = Vector3.Lerp(startPos, endPos, progress);
			SplashImage.material.SetFloat("_MaskValue", alpha);
		    
		    yield return null;
		}
		
		// A short pause after the fade, before the next scene is chosen.
		yield return new WaitForSeconds(0.3f);
		
		HandlePreloaderComplete();
	}

	/// <summary>
	/// Handles the preloader completion.
	/// Determines if the user has been signed in and where to send it.
	/// </summary>
	private void HandlePreloaderComplete() {
		DebugConsole.Log("BulldogAppManager.Singleton.FirstSplashMessage == null: " + (BulldogAppManager.Singleton.FirstSplashMessage == null));
		DebugConsole.Log("BulldogAppManager.Singleton.Service.Services.CurrentUser != null: " + (BulldogAppManager.Singleton.Service.Services.CurrentUser != null));

		DebugConsole.Log("Preloader::PreloaderComplete::Begin::" + stopwatch.ElapsedMilliseconds);

		// Any queued splash message goes to the status screen; otherwise a signed-in user goes to
		// a dashboard, a kiosk with a stored user key goes to the kiosk dashboard, and everyone
		// else goes to first run.
		if(BulldogAppManager.Singleton.FirstSplashMessage == null) {
			if(BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
				if(BulldogAppManager.Singleton.KioskMode) {
					BulldogAppManager.Singleton.HandleUserChange();
					
					BulldogAppManager.Singleton.LoadScene("Kiosk_Dashboard");
				} else {
					BulldogAppManager.Singleton.LoadScene("Dashboard");

					// The daily bonus is requested right after the dashboard load is started.
					MonoSingleton<DailyBonusManager>.Instance.GetDailyBonus();					
				}
			} else {
				if(BulldogAppManager.Singleton.KioskMode) {
					string storedUserKey = PlayerPrefs.GetString(BulldogAppManager.STORED_USER_KEY, null);
					
					if(!string.IsNullOrEmpty(storedUserKey)) {
						BulldogAppManager.Singleton.HandleUserChange();
						
						BulldogAppManager.Singleton.LoadScene("Kiosk_Dashboard");
					} else {
						BulldogAppManager.Singleton.LoadScene("First_Run");
					}
				} else {
					BulldogAppManager.Singleton.LoadScene("First_Run");
				}
			}
		} else {
			BulldogAppManager.Singleton.LoadScene("Preloader_Status");
		}

		DebugConsole.Log("Preloader::PreloaderComplete::End::" + stopwatch.ElapsedMilliseconds);

		// These checks run after a scene has already been chosen and may call LoadScene again;
		// which scene is finally shown then depends on how LoadScene handles repeated calls.
		if(PlayerPrefs.HasKey(BulldogAppManager.STORED_ACCEPTED_STANDARD_PRIVACY_POLICY_VERSION)) {
			Version storedPPversion = new Version(0,0,0,0);
			Version responsePPversion = new Version(0,0,0,0);
			
			try {
				// System.Version needs two to four numeric parts, so "1.2" parses but "1" or an
				// empty string throws and keeps the default.
				storedPPversion = new Version(PlayerPrefs.GetString(BulldogAppManager.STORED_ACCEPTED_STANDARD_PRIVACY_POLICY_VERSION, "0.0.0.0"));
			} catch(Exception e) {
				Debug.LogException(e);
			}
			
			try {
				responsePPversion = new Version(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("privacypolicy_version"));
			} catch(Exception e) {
				Debug.LogException(e);
			}
			
			if(responsePPversion > storedPPversion) {
				BulldogAppManager.Singleton.LoadScene("StandardPrivatePolicyChanged");
			}
		} else {
			Version responsePPversion = new Version(0,0,0,0);
			
			try {
				responsePPversion = new Version(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("privacypolicy_version"));
			} catch(Exception e) {
				Debug.LogException(e);
			}
			
			PlayerPrefs.SetString(BulldogAppManager.STORED_ACCEPTED_STANDARD_PRIVACY_POLICY_VERSION, responsePPversion.ToString());
		}
		
		Version storedEULAversion = new Version(0,0,0,0);
		Version responseEULAversion = new Version(0,0,0,0);
		
		try {
			storedEULAversion = new Version(PlayerPrefs.GetString(BulldogAppManager.STORED_ACCEPTED_EULA_VERSION, "0.0.0.0"));
		} catch(Exception e) {
			Debug.LogException(e);
		}
		
		try {
			responseEULAversion = new Version(BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("eula_version"));
		} catch(Exception e) {
			Debug.LogException(e);
		}
		
		if(responseEULAversion > storedEULAversion) {
			BulldogAppManager.Singleton.LoadScene("EULA");
		}
	}

	/// <summary>
	/// Called when [destroy].
	/// Remove all callbacks.
	/// </summary>
	void OnDestroy() {
		// Every subscription this class may hold is removed, so an event raised after the scene
		// changes does not call into a destroyed object.
		DebugConsole.Log("Preloader::OnDestroy::Begin::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		BulldogAppManager.Singleton.OnAutoLoginSuccess  -= HandleOnAutoLoginSuccess;
		BulldogAppManager.Singleton.OnAutoLoginError    -= HandleOnAutoLoginError;
		ThemeManager.Singleton.OnThemeLoaded            -= HandleOnThemeLoaded;
		DebugConsole.Log("Preloader::OnDestroy::End::" + stopwatch.ElapsedMilliseconds, DebugConsole.MessageType.NORMAL, Color.magenta);
	}
}
