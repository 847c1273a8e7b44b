/*
 * Backs the screen for a profile that is not yet verified: it lets the user ask for the
 * verification email again and clears the session-stored credentials on leaving.
 */
using System;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service;
using UnityEngine;

/// <summary>
/// Profile not validated.
/// </summary>
public class ProfileNotValidated : BaseScene {
	/// <summary>
	/// Back click.
	/// </summary>
	public override void BackClick() {
		base.BackClick();
		
		// The stored credentials are cleared after the base back handling runs.
		BulldogAppManager.sessionStoredUsername = string.Empty;
		BulldogAppManager.sessionStoredPassword = string.Empty;
	}
	
    /// <summary>
    /// Resends email with verification link.
    /// </summary>
	public void ResendEmailClick() {
        // The alert is shown before any request is sent and whatever its outcome; results are only
        // logged by the handlers below.
        UIAlertView.Singleton.Clear();
		UIAlertView.Singleton.SetText("unvalidatedprofile.popup.emailbeenresend");
		UIAlertView.Singleton.SetPrimaryButton("general.popup.ok");
		UIAlertView.Singleton.Show();
		
		// A Facebook login takes precedence over the stored username; with neither, no request is
		// sent, but the alert has already been shown.
		if(Facebook.Unity.FB.IsLoggedIn && GeneralUtil.IsNotNullOrEmpty(Facebook.Unity.AccessToken.CurrentAccessToken.UserId)) {
			try {
				BulldogAppManager.Singleton.Service.Services.User.NotifyUserVerificationEmailAsync("facebook", Facebook.Unity.AccessToken.CurrentAccessToken.UserId, NotifyUserSuccessHandler, NotifyUserErrorHandler);
			} catch(Exception e) {
				DebugConsole.LogException(e);
			}
		} else if(GeneralUtil.IsNotNullOrEmpty(BulldogAppManager.sessionStoredUsername)) {
			try {
				BulldogAppManager.Singleton.Service.Services.User.NotifyUserVerificationEmailAsync(BulldogAppManager.sessionStoredUsername, NotifyUserSuccessHandler, NotifyUserErrorHandler);
			} catch(Exception e) {
				DebugConsole.LogException(e);
			}
		}
    }
	
    private void NotifyUserSuccessHandler(Services services) {
		DebugConsole.Log("NotifyUserSuccess :: Successfully resend the verification e-mail.");
	}
	
	private void NotifyUserErrorHandler(Services services, ServiceException e) {
		DebugConsole.LogException(e);
		DebugConsole.LogError("NotifyUserError :: Something went wrong sending the verification e-mail.");
	}

    private void ProfileNotValidatedTweenComplete() {
		BulldogAppManager.Singleton.ReloadScene();
    }
}
