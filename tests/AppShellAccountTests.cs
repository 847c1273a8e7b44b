/*
 * Drives the app's password screens through its command console against the shared backend, then
 * proves each change by starting a fresh program and logging in with the new password. Each test
 * stops its first host in a finally block before the second start, because a start clears the
 * app's static state and the two runs must not overlap.
 */
using UnityEngine;
using Xunit;

/// <summary>Forgot password and change password.</summary>
public class AppShellAccountTests
{
    /// <summary>Logs in from First_Run, as a person would after a password change.</summary>
    static bool LogsIn(PlayerHost host, string user, string password)
    {
        AppShellHost.LogIn(host, user, password);
        // Success is judged only by the app's current user becoming set within 20 game seconds,
        // not by the scene that is reached.
        return Host.RunUntil(() => BulldogAppManager.Singleton.Service.Services.CurrentUser != null, 20);
    }

    [Fact]
    public void ForgotPasswordSendsACodeThatSetsTheNewPassword()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            host.Commands.Execute("call Login.ForgotPasswordClick");
            Assert.True(AppShellHost.Reach("Forgot_Password"));
            host.Commands.Execute("type ForgotPassword/username " + user);
            host.Commands.Execute("call ForgotPassword.SendClick");
            Host.Advance(3);
            // The send gets three game seconds to reach the backend before the backend's last mail
            // for the user is read.
            string mail = AppShellHost.Server.LastMail(user);
            Assert.NotNull(mail);
            // The code is the mail's last space-separated word: a mail ending "code is 123456"
            // yields "123456", and a mail with no space yields its whole text.
            string code = mail.Substring(mail.LastIndexOf(' ') + 1);

            host.Commands.Execute("type usernameStep2 " + user);
            host.Commands.Execute("type code 000000");
            host.Commands.Execute("type ForgotPassword/password newpass");
            host.Commands.Execute("type repeatpassword newpass");
            host.Commands.Execute("call ForgotPassword.ChangePasswordClick");
            Host.Advance(3);
            // The text after the first "_textField" in the show output, up to its line end, must
            // contain an E once the wrong code is sent; only the code is then retyped, so the
            // other fields are reused for the next attempt.
            Assert.Contains("E", host.Commands.Execute("show").Split("_textField")[1].Split('\n')[0]);

            host.Commands.Execute("type code " + code);
            host.Commands.Execute("call ForgotPassword.ChangePasswordClick");
            Host.Advance(3);
        }
        finally { AppShellHost.Stop(); }

        host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            Assert.True(LogsIn(host, user, "newpass"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void ChangePasswordFromTheProfileNeedsTheOldOne()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.ProfileClick");
            Assert.True(AppShellHost.Reach("Edit_Profile"));
            host.Commands.Execute("call EditProfile.ChangePasswordClick");
            Assert.True(AppShellHost.Reach("Change_Password"));
            // A repeat that differs is refused beside its field.
            host.Commands.Execute("type oldPassword wrong");
            host.Commands.Execute("type newPassword newpass");
            host.Commands.Execute("type repeatPassword other");
            host.Commands.Execute("call ChangePassword.SaveClick");
            Host.Advance(1);
            Assert.Contains("_text [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"changepassword.error.newrepeatnotequal\"", host.Commands.Execute("show"));
            host.Commands.Execute("type repeatPassword newpass");
            host.Commands.Execute("call ChangePassword.SaveClick");
            Host.Advance(3);
            // With the repeat fixed but the old password wrong, the screen must stay on
            // Change_Password after three seconds.
            Assert.Equal("Change_Password", Application.loadedLevelName);
            // secret1 is the password NewUser gives every user, so only now is the old password
            // right.
            host.Commands.Execute("type oldPassword secret1");
            host.Commands.Execute("call ChangePassword.SaveClick");
            Assert.True(AppShellHost.Reach("Edit_Profile"));
        }
        finally { AppShellHost.Stop(); }

        host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.LoginClick");
            AppShellHost.Reach("Login");
            Assert.True(LogsIn(host, user, "newpass"));
        }
        finally { AppShellHost.Stop(); }
    }
}
