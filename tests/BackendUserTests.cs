using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Xunit;

public class BackendUserTests
{
    [Fact]
    public void ApplicationInfoIsReadAtInit()
    {
        using (var b = new BackendSession())
        {
            // Read with no wait, right after the session constructor; host, path and protocol must
            // echo what NewServices passes to Init.
            ApplicationInfo info = b.Services.ApplicationInfo;
            Assert.Equal(b.Server.Host, info.CobraHost);
            Assert.Equal("/services", info.CobraServices);
            Assert.Equal("http", info.CobraProtocol);
            Assert.Equal("online", info.CobraStatus);
        }
    }

    [Fact]
    public void RegisterVerifyThenLogInByUsernameAndByStoredToken()
    {
        using (var b = new BackendSession())
        {
            bool registered = false;
            ServiceException error = null;
            // Registered through the service instead of BackendSession.LogIn, which adds an
            // account already verified.
            ProfileData profile = ProfileData.ForRegistration("Ann", "Smith", "ann@example.org", "en_GB", "f");
            b.Services.User.RegisterUserAsync("ann", "secret", profile, s => registered = true, (s, e) => error = e);
            BackendSession.Wait(() => registered || error != null);
            Assert.Null(error);

            CobraUser user = null;
            // Before verification the log-in must fail with USER_NOT_VERIFIED.
            b.Services.User.LoginUserWithCredentialsAsync("ann", "secret", (s, u) => user = u, (s, e) => error = e);
            BackendSession.Wait(() => user != null || error != null);
            Assert.Same(ServiceError.USER_NOT_VERIFIED, error.Error);

            bool verified = false;
            // Cleared because every wait below ends as soon as error is non-null.
            error = null;
            b.Services.User.VerifyUserEmailAsync(b.CodeFromMail("ann"), s => verified = true, (s, e) => error = e);
            BackendSession.Wait(() => verified || error != null);
            // The verification result isn't asserted; this log-in succeeding is what shows it
            // worked.
            b.Services.User.LoginUserWithCredentialsAsync("ann", "secret", (s, u) => user = u, (s, e) => error = e);
            BackendSession.Wait(() => user != null || error != null);
            Assert.Null(error);
            Assert.Equal("ann", user.Username);
            Assert.Equal("Ann", user.ProfileData.GetFirstName());
            // A successful log-in also sets CurrentUser to the same object it returns.
            Assert.Same(user, b.Services.CurrentUser);

            string token = user.Token;
            user = null;
            // Both are cleared so the token log-in's answer can't be confused with the earlier one
            // and it starts with no logged-in user.
            b.Services.CurrentUser = null;
            b.Services.User.LoginUserWithTokenAsync(token, (s, u) => user = u, (s, e) => error = e);
            BackendSession.Wait(() => user != null || error != null);
            Assert.Null(error);
            Assert.Equal("ann", user.Username);
        }
    }

    [Fact]
    public void RegisteringATakenUsernameOrLoggingInWithAWrongPasswordIsRefused()
    {
        using (var b = new BackendSession())
        {
            b.LogIn("bob");
            ServiceException error = null;
            ProfileData profile = ProfileData.ForRegistration("Bob", "Other", "bob2@example.org", "en_GB", "m");
            b.Services.User.RegisterUserAsync("bob", "other", profile, s => { }, (s, e) => error = e);
            // The success callbacks do nothing, so only an error ends these waits; a call that
            // succeeded would time out after 30 seconds and fail the assert.
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.USER_DUPLICATE_USERNAME, error.Error);

            error = null;
            b.Services.User.LoginUserWithCredentialsAsync("bob", "wrong", (s, u) => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.PASSWORD_INCORRECT, error.Error);

            error = null;
            b.Services.User.LoginUserWithCredentialsAsync("nobody", "secret", (s, u) => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.USER_NOT_FOUND, error.Error);
        }
    }

    [Fact]
    public void PasswordIsResetWithTheMailedCodeThenChangedWithTheOldOne()
    {
        using (var b = new BackendSession())
        {
            b.LogIn("cleo", "first");
            bool done = false;
            ServiceException error = null;
            // The reset mails cleo a ticket that CodeFromMail reads for the change below.
            b.Services.User.ResetPasswordAsync("cleo", s => done = true, (s, e) => error = e);
            BackendSession.Wait(() => done || error != null);
            Assert.Null(error);

            done = false;
            b.Services.User.ChangePasswordWithTicketAsync("cleo", "second", b.CodeFromMail("cleo"), s => done = true, (s, e) => error = e);
            BackendSession.Wait(() => done || error != null);
            Assert.Null(error);

            done = false;
            // This change needs second as the old password, so it also proves the ticket change
            // took effect; the log-in with third proves this one did.
            b.Services.User.ChangePasswordWithOldPasswordAsync("cleo", "third", "second", s => done = true, (s, e) => error = e);
            BackendSession.Wait(() => done || error != null);
            Assert.Null(error);

            CobraUser user = null;
            b.Services.User.LoginUserWithCredentialsAsync("cleo", "third", (s, u) => user = u, (s, e) => error = e);
            BackendSession.Wait(() => user != null || error != null);
            Assert.Null(error);
        }
    }

    [Fact]
    public void CoinsAreReadAndChangedAndCannotGoBelowZero()
    {
        using (var b = new BackendSession())
        {
            CobraUser user = b.LogIn("dora");
            // Starts at -1 so the wait can tell a read value, at least 0, from no answer yet.
            int coins = -1;
            ServiceException error = null;
            b.Services.User.GetUservalueAsync(user, "coins", (s, v) => coins = v, (s, e) => error = e);
            BackendSession.Wait(() => coins >= 0 || error != null);
            Assert.Equal(BackendServer.StartCoins, coins);

            bool changed = false;
            b.Services.User.ModifyUservalueAsync(user, "coins", -300, "game", "entrance fee", s => changed = true, (s, e) => error = e);
            BackendSession.Wait(() => changed || error != null);
            Assert.Null(error);
            Assert.Equal(BackendServer.StartCoins - 300, b.Server.GetUserValue("dora", "coins"));

            // The test expects -5000 to take the balance below zero, so it is refused and the
            // stored value stays at StartCoins minus 300.
            b.Services.User.ModifyUservalueAsync(user, "coins", -5000, "game", "entrance fee", s => { }, (s, e) => error = e);
            BackendSession.Wait(() => error != null);
            Assert.Same(ServiceError.USER_USERVALUE_INVALID, error.Error);
            Assert.Equal(BackendServer.StartCoins - 300, b.Server.GetUserValue("dora", "coins"));
        }
    }

    [Fact]
    public void FeedbackIsSent()
    {
        using (var b = new BackendSession())
        {
            b.LogIn("ed");
            bool sent = false;
            ServiceException error = null;
            b.Services.User.SendFeedbackAsync("general", "Nice game", null, null, s => sent = true, (s, e) => error = e);
            BackendSession.Wait(() => sent || error != null);
            Assert.Null(error);
            Assert.Contains("general: Nice game", b.Server.Feedback);
        }
    }
}
