/*
 * Resets a password in two steps. In the first, the username goes to ResetPasswordAsync, which
 * sends a code. In the second, the username, code and new password go to
 * ChangePasswordWithTicketAsync. A listener copies the step-one username into the step-two field.
 * Each step checks its fields and opens a notification on every invalid one. When the checks pass,
 * it shows a loading alert and replaces it with a success or error alert when the service answers.
 */
using UnityEngine;
using TMPro;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Core.Service;

public class ForgotPassword : BaseScene {

    public TMP_InputField username;
	public TMP_InputField usernameStep2;
	public TMP_InputField code;
	public TMP_InputField password;
	public TMP_InputField repeatpassword;

	protected override void Start() {
		base.Start ();

		username.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<string>(HandleUsernameChanged));
	}

	protected override void OnDestroy() {
		base.OnDestroy ();
		// A new delegate for the same method on the same instance compares equal, so this removes
		// the listener added in Start.
		username.onValueChanged.RemoveListener(new UnityEngine.Events.UnityAction<string>(HandleUsernameChanged));
	}

	/// <summary>
	/// The parameter hides the field of the same name. The copy goes in one direction only, so
	/// edits in the step-two field do not flow back.
	/// </summary>
	private void HandleUsernameChanged(string username) {
		usernameStep2.text = username;
	}

	public void SendClick() 
	{
		bool isValid = true;

		// Step one checks only that the username is not empty.
		if (GeneralUtil.IsNullOrEmpty (username.text) )
		{
			isValid = false;
			UINotificationView unv = UINotificationHelper.UINotificationView (username);
			if (unv != null)
			{
				unv.Open ();
			}
		}

		if (isValid) 
		{
			// Only exceptions thrown while starting the call are caught here. The service reports
			// its own failures through the error handler.
			try
			{
				UIAlertView.Singleton.Clear ();
				UIAlertView.Singleton.SetText ("forgotpassword.popup.sendingcode");
				UIAlertView.Singleton.ShowLoader = true;
				UIAlertView.Singleton.Show ();

				BulldogAppManager.Singleton.Service.Services.User.ResetPasswordAsync (username.text, 
					ResetPasswordSuccessHandler, 
					ResetPasswordErrorHandler);
			}
			catch (System.Exception e)
			{
				DebugConsole.LogException(e);
			}
		}
	}

	private void ResetPasswordSuccessHandler(Services services) 
	{
		UIAlertView.Singleton.Clear ();
		UIAlertView.Singleton.SetText ("forgotpassword.popup.codesend");
		UIAlertView.Singleton.SetPrimaryButton ("general.popup.ok", null);
		UIAlertView.Singleton.Show ();
	}

	private void ResetPasswordErrorHandler(Services services, ServiceException e) 
	{
		// Shows the alert for the service's error code with an OK button.
		UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");
	}



	public void ChangePasswordClick() 
	{
		bool isValid = true;

		// The checks do not stop at the first failure, so every invalid field gets its
		// notification at once.
		if (GeneralUtil.IsNullOrEmpty (usernameStep2.text) )
		{
			isValid = false;
			UINotificationView unv = UINotificationHelper.UINotificationView (usernameStep2);
			if (unv != null)
			{
				unv.Open ();
			}
		}
		if (GeneralUtil.IsNullOrEmpty (code.text) )
		{
			isValid = false;
			UINotificationView unv = UINotificationHelper.UINotificationView (code);
			if (unv != null)
			{
				unv.Open ();
			}
		}
		if (GeneralUtil.IsNullOrEmpty (password.text) )
		{
			isValid = false;
			UINotificationView unv = UINotificationHelper.UINotificationView (password);
			if (unv != null)
			{
				unv.Open ();
			}
		}
		// Compares the two values exactly. Two empty fields pass this check, but the
		// empty-password check above has already failed in that case.
		if (!repeatpassword.text.Equals (password.text))
		{
			isValid = false;
			UINotificationView unv = UINotificationHelper.UINotificationView (repeatpassword);
			if (unv != null)
			{
				unv.Open ();
			}
		}

		if (isValid) 
		{
			try
			{
				UIAlertView.Singleton.Clear ();
				UIAlertView.Singleton.SetText ("forgotpassword.popup.changingpassword");
				UIAlertView.Singleton.ShowLoader = true;
				UIAlertView.Singleton.Show ();

				BulldogAppManager.Singleton.Service.Services.User.ChangePasswordWithTicketAsync (usernameStep2.text, password.text, code.text, 
					ChangePasswordSuccessHandler, 
					ChangePasswordErrorHandler);
			}
			catch (System.Exception e)
			{
				DebugConsole.LogException(e);
			}
		}
	}

	private void ChangePasswordSuccessHandler(Services services) 
	{
		UIAlertView.Singleton.Close ();
		UIAlertView.Singleton.SetText ("forgotpassword.popup.changesuccess");
		// Pressing OK runs the move-out transition and then returns to the previous scene.
		UIAlertView.Singleton.SetPrimaryButton ("general.popup.ok", ()=>{ this.MoveOutAndInvoke ("ChangePasswordClickTweenComplete");});
		UIAlertView.Singleton.Show ();
	}

	private void ChangePasswordErrorHandler(Services services, ServiceException e) 
	{
		UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");
	}

	private void ChangePasswordClickTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadPreviousScene ();
	}
}
