/*
 * Turns a button click into one of three login flows chosen by loginType: a Facebook SDK login, a
 * username and password login from two input fields, or an automatic login from an existing
 * Facebook session or stored session credentials. Each flow that goes ahead moves the scene out
 * and shows a black loader first, and each of its failure paths closes the loader and moves the
 * scene back in. Successful logins all end in LoginUserSuccessHandler, which saves offline data,
 * stores a proprietary token, and asks the app manager to handle the user change. When
 * OnUserChangeHandled fires, LoginTweenComplete picks the next scene. Every event subscription
 * made here is removed inside its own handler.
 */
using System;
using UnityEngine;

using UnityEngine.UI;

using TMPro;
using UnityEngine.Events;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;

public class BulldogLoginButton : MonoBehaviour
{
	public enum BulldogLoginButtonType
	{
		AUTO,
		FACEBOOK,
		PROPRIETARY
	}
	
	public BaseScene _sceneScript;
	
	public BulldogLoginButtonType loginType;

	public TMP_InputField _usernameInput;
	
	public TMP_InputField _passwordInput;
	
	/// <summary>
	/// The listener is added only when a Button sits on the same GameObject, and OnDestroy removes
	/// the same delegate so a destroyed component is not called on click.
	/// </summary>
	private void Awake()
	{
		if (GetComponent<Button>() != null) {
			GetComponent<Button> ().onClick.AddListener (HandleOnClick);
		}
	}
	
	private void OnDestroy()
	{
		if (GetComponent<Button>() != null) {
			GetComponent<Button> ().onClick.RemoveListener (HandleOnClick);
		}
	}
	
	private void HandleOnClick()
	{
		// When CheckConnectivity returns false nothing happens: no loader is shown and no flow
		// starts.
		if(BulldogAppManager.Singleton.CheckConnectivity())
		{
			if(loginType == BulldogLoginButtonType.FACEBOOK)
			{
				try
				{  
					_sceneScript.MoveOutAndInvoke(string.Empty);
					UIAlertView.Singleton.Clear();
					UIAlertView.Singleton.LoaderColor = Color.black;
					UIAlertView.Singleton.ShowSimpleLoader();

					// Requests the email and user_friends permissions; the outcome comes back
					// through FBLoginCallback, not through this method.
					BulldogAppManager.Singleton.Service.Services.User.TryLoginWithFacebook(new System.Collections.Generic.List<string>{"email", "user_friends"}, FBLoginCallback);

				}
				catch(ServiceException e)
				{
					// On a Facebook services failure the flow falls back to auto-login: the two
					// handlers are subscribed before InitFacebook is called, so an event raised
					// during that call still reaches them.
					if(e.Error == ServiceError.FACEBOOK_SERVICES_FAILED) 
					{
						BulldogAppManager.Singleton.OnAutoLoginSuccess += HandleOnAutoLoginSuccess;
						BulldogAppManager.Singleton.OnAutoLoginError += HandleOnAutoLoginError;
						// Clears the stored proprietary token so the fallback does not reuse an
						// old credentials session.
						PlayerPrefs.DeleteKey(BulldogAppManager.STORED_PROPRIETARY_TOKEN_KEY);
                        PlayerPrefs.Save();

                        try
						{ 
							BulldogAppManager.Singleton.InitFacebook();
						}
						catch(Exception ex)
						{
							UIAlertView.Singleton.Close();
							_sceneScript.MoveIn();
							DebugConsole.LogException(ex);
						}
					}
					else
					{
						UIAlertView.Singleton.Close();
						_sceneScript.MoveIn();

						DebugConsole.LogException(e);
					}
				}
				catch(Exception e)
				{
					UIAlertView.Singleton.Close();
					_sceneScript.MoveIn();
					
					DebugConsole.LogException(e);
				}
			}
			else if(loginType == BulldogLoginButtonType.PROPRIETARY)
			{
				// Check if all fields are fulfilled:
				if(_usernameInput.text.IsNotNullOrEmpty() && _passwordInput.text.IsNotNullOrEmpty())
				{

					try
					{
						_sceneScript.MoveOutAndInvoke(string.Empty);
						UIAlertView.Singleton.Clear();
						UIAlertView.Singleton.LoaderColor = Color.black;
						UIAlertView.Singleton.ShowSimpleLoader();
					
						// An open Facebook session is closed first; otherwise a later AUTO click
						// would take the Facebook branch ahead of the stored credentials.
						if(Facebook.Unity.FB.IsLoggedIn)
						{
							Facebook.Unity.FB.LogOut();
						}

						BulldogAppManager.Singleton.Service.Services.User.LoginUserWithCredentialsAsync(_usernameInput.text, _passwordInput.text, LoginUserSuccessHandler, LoginUserErrorHandler);
					}
					catch(Exception e)
					{
						// This catch closes the loader and moves the scene back in.
						UIAlertView.Singleton.Close();
						_sceneScript.MoveIn();
						DebugConsole.LogException(e);
					}
				}
				else
				{
					// The two checks are independent, so when both fields are empty both
					// notifications open and both errors are logged.
					if(_usernameInput.text.IsNullOrEmpty())
					{
						if(UINotificationHelper.UINotificationView(_usernameInput) != null)
						{
							UINotificationHelper.UINotificationView(_usernameInput).Open();
						}
						DebugConsole.LogError("Username required");
					}
					if(_passwordInput.text.IsNullOrEmpty())
					{
						if(UINotificationHelper.UINotificationView(_passwordInput) != null)
						{
							UINotificationHelper.UINotificationView(_passwordInput).Open();
						}
						DebugConsole.LogError("Password required");
					}
				}
			}
			else if(loginType == BulldogLoginButtonType.AUTO)
			{
				_sceneScript.MoveOutAndInvoke(string.Empty);
				UIAlertView.Singleton.Clear();
				UIAlertView.Singleton.LoaderColor = Color.black;
				UIAlertView.Singleton.ShowSimpleLoader();
				// If there is no Facebook session and no stored session credentials, no call is
				// made and the loader is closed.
				if(Facebook.Unity.FB.IsLoggedIn)
				{
					
					// We are logged in, trying to get our user
					BulldogAppManager.Singleton.Service.Services.User.LoginUserWithFacebookAsync(Facebook.Unity.AccessToken.CurrentAccessToken, LoginUserSuccessHandler, LoginUserErrorHandler);
				}
				else
				{
					// These session fields are filled by LoginUserErrorHandler when a credentials
					// login fails with USER_NOT_VERIFIED.
					if(BulldogAppManager.sessionStoredUsername.IsNotNullOrEmpty() && BulldogAppManager.sessionStoredPassword.IsNotNullOrEmpty())
					{
						BulldogAppManager.Singleton.Service.Services.User.LoginUserWithCredentialsAsync(BulldogAppManager.sessionStoredUsername, BulldogAppManager.sessionStoredPassword, LoginUserSuccessHandler, LoginUserErrorHandler);
					}
					else
					{
						UIAlertView.Singleton.Close();
						_sceneScript.MoveIn();
					}
				}
			}
		}
	}
	
	private void FBLoginCallback(Services services, Facebook.Unity.ILoginResult result)
	{
		// An error wins over everything else; no error with no Facebook session is treated as the
		// player cancelling.
		if(result.Error!=null)
		{
			UIAlertView.Singleton.Close();
			_sceneScript.MoveIn();
			DebugConsole.LogError("Error response:\n" + result.Error);
		} else if(!Facebook.Unity.FB.IsLoggedIn)
		{
			UIAlertView.Singleton.Close();
			_sceneScript.MoveIn();
			DebugConsole.Log("Login cancelled by player");
		} else {
			// We are logged in, trying to get our user
			try
			{
				DebugConsole.Log("FBLogin successfull");
				BulldogAppManager.Singleton.Service.Services.User.LoginUserWithFacebookAsync(Facebook.Unity.AccessToken.CurrentAccessToken, LoginUserSuccessHandler, LoginUserErrorHandler);
			}
			catch(Exception e)
			{
				UIAlertView.Singleton.Close();
				_sceneScript.MoveIn();
				DebugConsole.LogException(e);
			}
		}
	}
	
	private void HandleOnAutoLoginSuccess(Services services)
	{
		// Both events are unsubscribed here and in HandleOnAutoLoginError, so whichever fires
		// first ends the fallback.
		BulldogAppManager.Singleton.OnAutoLoginSuccess -= HandleOnAutoLoginSuccess;
		BulldogAppManager.Singleton.OnAutoLoginError -= HandleOnAutoLoginError;
		
		if(services.CurrentUser != null)
		{
			// The service's current user stands in for the user a direct login would return.
			LoginUserSuccessHandler (services, services.CurrentUser);
		}
		else
		{
			_sceneScript.MoveIn();
			UIAlertView.Singleton.Close();
			DebugConsole.LogError("Auto login did fail.");
		}
	}
	
	private void HandleOnAutoLoginError(Services services, ServiceException e)
	{
		UIAlertView.Singleton.Close();
		_sceneScript.MoveIn();

		DebugConsole.Log ("HandleOnAutoLoginError");
		BulldogAppManager.Singleton.OnAutoLoginSuccess -= HandleOnAutoLoginSuccess;
		BulldogAppManager.Singleton.OnAutoLoginError -= HandleOnAutoLoginError;
	}
	
	private void LoginUserSuccessHandler(Services services, CobraUser user)
	{
		BulldogAppManager.Singleton.SaveOfflineData();
		
		try
		{
			// A failure here is only logged, so the login still goes on to the user change.
			BulldogAppManager.Singleton.CheckTokenSent ();
		}
		catch(Exception e)
		{
			DebugConsole.LogException (e);
		}
		
		// We need to save the token because it does not change when doing auto - login
		if(user.Type.Equals("proprietary"))
		{
			// Written under the same key the Facebook failure path deletes.
			PlayerPrefs.SetString(BulldogAppManager.STORED_PROPRIETARY_TOKEN_KEY, user.Token);
            PlayerPrefs.Save();
		}

		// When login with fb, and the fb login is successful, convert external invite friends on FB
		if(user.Type.Equals("facebook"))
		{
			// Both conversion handlers are empty, so its outcome is ignored and the scene change
			// does not wait for it.
			BulldogAppManager.Singleton.Service.Services.User.ConvertExternalFriendsByFacebookTokenAsync(user, Facebook.Unity.AccessToken.CurrentAccessToken, ConvertExternalFriendsSuccessHandler, ConvertExternalFriendsErrorHandler);
		}

		// Subscribing before HandleUserChange means an event raised during that call is still
		// handled.
		BulldogAppManager.Singleton.OnUserChangeHandled += HandleOnUserChangeHandled;
		BulldogAppManager.Singleton.HandleUserChange(true);
	}

	private void ConvertExternalFriendsSuccessHandler(Services services)
	{

	}

	private void ConvertExternalFriendsErrorHandler(Services services, ServiceException e)
	{

	}
	
	private void HandleOnUserChangeHandled()
	{
		// Unsubscribing first keeps a later user change from running this navigation again.
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		LoginTweenComplete();
		
		UIAlertView.Singleton.Close();
	}
	
	private void LoginUserErrorHandler(Services services, ServiceException e)
	{
		UIAlertView.Singleton.Close();
		
		// An unverified user goes to the Profile_Not_Validated scene without moving this scene
		// back in. For PROPRIETARY, the typed credentials are kept in the session fields that the
		// AUTO flow uses later; for FACEBOOK nothing is kept.
		if (ServiceError.ByCode(e.Error.Code) == ServiceError.USER_NOT_VERIFIED) 
		{
			ProfileNotValidatedTweenComplete();

			if(loginType==BulldogLoginButtonType.FACEBOOK) {
			}
			else if(loginType==BulldogLoginButtonType.PROPRIETARY) {
				BulldogAppManager.sessionStoredUsername = _usernameInput.text;
				BulldogAppManager.sessionStoredPassword = _passwordInput.text;
			}
		} 
		else {
			// Any other error is logged and shown in a popup that uses the error code and the
			// "general.popup.ok" key.
			DebugConsole.LogException(e);
			DebugConsole.LogError(e.Error.Code);

			_sceneScript.MoveIn();
			UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");
		}
	}
	
	private void ProfileNotValidatedTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Profile_Not_Validated");
	}

	private void LoginTweenComplete() {
		// Kiosk mode goes straight to Kiosk_Dashboard, skipping the app info check, invitations
		// and the daily bonus.
		if(BulldogAppManager.Singleton.KioskMode)
		{
			BulldogAppManager.Singleton.LoadScene("Kiosk_Dashboard");
		}
		else
		{
			BulldogAppManager.AppInfoStatus status = BulldogAppManager.Singleton.CheckApplicationInfo();
			switch (status)
			{
			// Offline, update and announcement states all route to Preloader_Status instead of the
			// dashboard.
			case BulldogAppManager.AppInfoStatus.OFFLINE:
			case BulldogAppManager.AppInfoStatus.UPDATE:
			case BulldogAppManager.AppInfoStatus.ANNOUNCEMENT:
				BulldogAppManager.Singleton.LoadScene("Preloader_Status");
				break;
			default:
				// An invitation accepted while logged out is joined now, when it was meant for
				// this user; the flag is cleared either way.
				if (GameManager.Singleton.DidAcceptInviteButNeedLoginFirst)
				{
					GameManager.Singleton.DidAcceptInviteButNeedLoginFirst = false;
					// When the keys match, the break skips both the Dashboard load and the daily
					// bonus request.
					if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Key == GameManager.Singleton.Invitation.InviteeKey)
					{
						GameManager.Singleton.JoinOnInvitation();
						break;
					}
					DebugConsole.LogWarning("Invitation wasn't meant for this user.");
				}
				// The daily bonus is requested only after the Dashboard load is started.
				BulldogAppManager.Singleton.LoadScene("Dashboard");
				DailyBonusManager.Instance.GetDailyBonus();
				break;
			}
		}
	}
}
