/*
 * Walks registration through the app shell and the test server's mail. Fill opens Register from
 * First_Run, types every field and clicks an item in the language and country pickers. A
 * registered user lands on Profile_Not_Validated, where retryButton logs nobody in until the link
 * in the mailed text is fetched over HTTP; a resend mails again without verifying. A repeat
 * password that differs, or an email with a space, keeps Register open and no mail is recorded.
 */
using UnityEngine;
using Xunit;

/// <summary>Register, the profile not yet validated, the verification resent and its
/// link opened.</summary>
public class AppShellRegisterTests
{
    /// <summary>
    /// The password is always secret1 and repeat is typed apart from it, so a caller can make the
    /// two differ.
    /// </summary>
    static void Fill(PlayerHost host, string user, string repeat)
    {
        host.Commands.Execute("call FirstRun.RegisterClick");
        Assert.True(AppShellHost.Reach("Register"));
        Host.Advance(2);
        host.Commands.Execute("type usernameField " + user);
        host.Commands.Execute("type passwordField secret1");
        host.Commands.Execute("type repeatpasswordField " + repeat);
        host.Commands.Execute("type firstnameField Alice");
        host.Commands.Execute("type lastnameField Smith");
        host.Commands.Execute("type emailField " + user + "@example.com");
        host.Commands.Execute("click languagePickerField/_gridLayoutGroup/Item(Clone)");
        host.Commands.Execute("click countryPickerField/_gridLayoutGroup/Item(Clone)");
    }

    [Fact]
    public void RegisteredUserIsRefusedUntilTheMailsLinkIsOpenedThenLogsIn()
    {
        string user = "r" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            Fill(host, user, "secret1");
            host.Commands.Execute("call Register.DoneClick");
            Assert.True(AppShellHost.Reach("Profile_Not_Validated"));
            Host.Advance(2);

            // A retry before the link is opened leaves CurrentUser null.
            host.Commands.Execute("click retryButton");
            Host.Advance(3);
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);

            // A resend mails the link again and verifies nothing.
            host.Commands.Execute("call ProfileNotValidated.ResendEmailClick");
            Host.Advance(3);
            Assert.Contains("\"unvalidatedprofile.popup.emailbeenresend\"", host.Commands.Execute("show"));
            // LastMail gives the last mail text sent to the user; the form test below expects null
            // when none was sent.
            string mail = AppShellHost.Server.LastMail(user);
            Assert.StartsWith("Verify your account", mail);
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            host.Commands.Execute("click retryButton");
            Host.Advance(3);
            Assert.Null(BulldogAppManager.Singleton.Service.Services.CurrentUser);

            string link = System.Text.RegularExpressions.Regex.Match(mail, @"http://\S+").Value;
            using (var browser = new System.Net.Http.HttpClient())
                Assert.True(browser.GetAsync(link).Result.IsSuccessStatusCode, link);
            host.Commands.Execute("click retryButton");
            // Only now does a retry log in, and that may take up to RunUntil's limit.
            Assert.True(Host.RunUntil(() => BulldogAppManager.Singleton.Service.Services.CurrentUser != null, 20));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void PasswordsThatDifferOrAnEmailWithASpaceKeepTheFormOpen()
    {
        string user = "r" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            Fill(host, user, "other");
            host.Commands.Execute("call Register.DoneClick");
            Host.Advance(3);
            Assert.Equal("Register", Application.loadedLevelName);
            // No mail for the user shows that registration did not go through.
            Assert.Null(AppShellHost.Server.LastMail(user));
            // The repeat's own message tells why, beside its field.
            Assert.Contains("_text [CanvasRenderer, TextMeshProUGUI, LocalizedUIText] \"register.error.repeatnotequal\"", host.Commands.Execute("show"));

            // With the passwords matching, an email with a space still keeps it open.
            host.Commands.Execute("type repeatpasswordField secret1");
            // The email begins with "Alice " and so holds a space; the repeat was corrected above,
            // so only the email is wrong.
            host.Commands.Execute("type emailField Alice " + user + "@example.com");
            host.Commands.Execute("call Register.DoneClick");
            Host.Advance(3);
            Assert.Equal("Register", Application.loadedLevelName);
            Assert.Null(AppShellHost.Server.LastMail(user));
        }
        finally { AppShellHost.Stop(); }
    }
}
