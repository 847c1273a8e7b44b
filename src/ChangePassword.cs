/*
 * Validates the three password fields and, if they pass, moves the scene out and asks the user
 * service to change the password using the old one; on failure it shows the error and moves the
 * scene back in.
 */
using UnityEngine;
using TMPro;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

using Jalvanor.Thylacine.Commons.Util;

public class ChangePassword : BaseScene
{
	[Header("Password fields")]
	public TMP_InputField oldPassword;
	public TMP_InputField newPassword;
	public TMP_InputField repeatPassword;

    public void SaveClick() {
		// All checks run rather than stopping at the first, so each failing field shows its own
		// notification.
		bool valid = true;

		if (GeneralUtil.IsNullOrEmpty(oldPassword.text)) {
			valid = false;
			UINotificationHelper.UINotificationView(oldPassword).Open("changepassword.error.oldpasswordrequired");
		}

		if (GeneralUtil.IsNullOrEmpty(newPassword.text)) {
			valid = false;
			UINotificationHelper.UINotificationView(newPassword).Open("changepassword.error.newpasswordrequired");
		}

		// Two empty fields match here, but an empty new password is already caught above.
		if (!repeatPassword.text.Equals(newPassword.text)) {
			valid = false;
			UINotificationHelper.UINotificationView(repeatPassword).Open("changepassword.error.newrepeatnotequal");
		}

		if (valid) {
			AnalyticsUtil.TrackEvent("Change password", "Request change");

			MoveOutAndInvoke("DoChangePassword");
		}
    }

	private void DoChangePassword () {
        UIAlertView.Singleton.ShowSimpleLoader();
		// Sent with the current user's username, then the new password, then the old one.
		BulldogAppManager.Singleton.Service.Services.User.ChangePasswordWithOldPasswordAsync(BulldogAppManager.Singleton.Service.Services.CurrentUser.Username, newPassword.text, oldPassword.text, ChangePasswordSuccessHandler, ChangePasswordErrorHandler);
	}

    private void ChangePasswordSuccessHandler(Services services) {
		UIAlertView.Singleton.Close();
		BackClick();
    }

    private void ChangePasswordErrorHandler(Services services, ServiceException e) {
		UIAlertView.Singleton.Close();
		UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");

		// Brings back the scene moved out in SaveClick so the fields can be edited again.
		this.MoveIn();
    }
}
