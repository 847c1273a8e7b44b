using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Answering buddies, inviting Facebook friends, messages kept
/// read, and what runs in the background (status, push token, pushes).</summary>
public class AppShellBuddyTests
{
    /// <summary>A new verified user whose display name is its username.</summary>
    static string Named(string prefix)
    {
        // Six hex digits of a new GUID keep names apart between tests, and the display name equals
        // the username so that screens show the name the test searches for.
        string name = prefix + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        AppShellHost.Server.AddUser(name, "secret1", new Dictionary<string, string> { { "display-name", name } });
        return name;
    }

    [Fact]
    public void BuddiesAreRejectedBlockedAndRemovedFromTheBuddyList()
    {
        string me = Named("me"), ann = Named("ann"), bob = Named("bob"), cid = Named("cid");
        // Both ann and bob ask before me starts, so their requests wait on the Buddies screen;
        // me's own request to cid is sent from the running app.
        foreach (string asker in new[] { ann, bob }) AppShellSocialTests.AsksToBeBuddies(asker, me);
        PlayerHost host = AppShellHost.AtDashboard(me);
        try
        {
            AppShellSocialTests.SendBuddyRequest(host, cid);
            Host.Advance(3);
            // The alert shown after sending is dismissed with its primary button before going
            // back.
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            host.Commands.Execute("call FindBuddy.BackClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(3);
            string shown = host.Commands.Execute("show");
            Assert.Contains("\"" + ann + "\"", shown);
            Assert.Contains("\"buddies.friendrequest\"", shown);
            Assert.Contains("\"buddies.pending\"", shown);
            // ann's request rejected, bob's rejected and bob blocked, the request to cid removed.
            host.Commands.Execute("call FriendGridCell.OnRejectClick");
            host.Commands.Execute("call FriendGridCell.OnRejectAndBlockClick");
            host.Commands.Execute("call FriendGridCell.OnDeleteClick");
            // Three game seconds let the answers reach the backend; the list is then rebuilt by
            // leaving Buddies and opening it again from the dashboard, so the checks read what the
            // backend kept rather than the screen's own state.
            Host.Advance(3);
            host.Commands.Execute("call Buddies.BackClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            Host.Advance(2);
            host.Commands.Execute("call Dashboard.BuddiesClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(3);
            shown = host.Commands.Execute("show");
            // ann's name still appears with no request label left, while bob and cid appear
            // nowhere.
            Assert.Contains("\"" + ann + "\"", shown);
            Assert.DoesNotContain("\"buddies.friendrequest\"", shown);
            Assert.DoesNotContain("\"" + bob + "\"", shown);
            Assert.DoesNotContain("\"" + cid + "\"", shown);
        }
        finally { AppShellHost.Stop(); }

        // The blocked user's new request is answered as sent, but is not sent.
        host = AppShellHost.AtDashboard(bob);
        try
        {
            AppShellSocialTests.SendBuddyRequest(host, me);
            Host.Advance(3);
            Assert.Contains("\"findbuddy.requestsuccess\"", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void AMessageReadStaysReadOnTheNextStart()
    {
        string other = AppShellHost.NewUser("b");
        string user = AppShellHost.NewUser();
        AppShellSocialTests.AsksToBeBuddies(user, other);

        // Two starts as the same user: the first opens the message and clicks it, and the second
        // checks what was kept from that click.
        for (int start = 0; start < 2; start++)
        {
            PlayerHost host = AppShellHost.AtDashboard(other);
            try
            {
                host.Commands.Execute("call Dashboard.MessagesClick");
                Assert.True(AppShellHost.Reach("Messages"));
                Host.Advance(3);
                string shown = host.Commands.Execute("show");
                Assert.Contains("MessageCell(Clone)", shown);
                // Only a Read line at exactly this indentation counts; it must be present on the
                // first start and absent on the second.
                Assert.Equal(start == 0, shown.Contains("        Read ["));
                host.Commands.Execute("call MessageGridCell.InternalOnClick");
                Host.Advance(3);
            }
            finally { AppShellHost.Stop(); }
        }
    }

    [Fact]
    public void FacebookFriendsAreInvitedForCoins()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.BuddiesClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(2);
            host.Commands.Execute("call Buddies.InviteFacebookFriendClick");
            // The Facebook friends arrive asynchronously, so frames run until the third one's name
            // is shown.
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"Facebook friend 3\""), 20));
            // Two friends are chosen, as their toggles would, and invited.
            foreach (FriendGridCell cell in Object.FindObjectsOfType<FriendGridCell>())
                if (cell.displayNameLabel.text == "Facebook friend 1" || cell.displayNameLabel.text == "Facebook friend 3")
                    cell.OnValueChanged(true);
            // The balance is read after the friends are chosen, so only the invite itself can
            // change it.
            int coins = AppShellHost.Server.GetUserValue(user, "coins");
            host.Commands.Execute("call Buddies.FindFriendClick");
            // The test expects 50 coins per invited friend: with two chosen, 2 * 50 = 100 above
            // the earlier balance.
            Assert.True(Host.RunUntil(() => AppShellHost.Server.GetUserValue(user, "coins") == coins + 2 * 50, 10));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void TheAppStaysOnlineGetsPushesAndABuddyRequestPushLeadsToTheBuddies()
    {
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            // The backend knows the user by this key, which the online and token checks use.
            string key = BulldogAppManager.Singleton.Service.Services.CurrentUser.Key;
            // Its status update has it online, and its push token is set.
            Assert.True(Host.RunUntil(() => AppShellHost.Server.IsOnline(key) && AppShellHost.Server.DeviceTokens(key).Count == 1, 10));
            // Another person asks the user to be his buddy; the push reaches the app, which asks.
            GameInvitationTests.Friend tom = new GameInvitationTests.Friend("Tom");
            // The error callback rethrows, so a failed request surfaces as an exception instead of
            // passing silently.
            tom.Services.Multiplayer.RequestBuddyAsync(key, "view", "You have a new friend invite", new string[0], 0, "friend_request.caf", "friend-request", "created", "{}", null, s => { }, (s, e) => throw e);
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("wants to be your friend"), 20));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(AppShellHost.Reach("Buddies"));
            Assert.True(Host.RunUntil(() => host.Commands.Execute("show").Contains("\"buddies.friendrequest\""), 10));

            // Signed out (as the profile screen does once the profile is saved), the app goes
            // offline and its push token is cleared.
            BulldogAppManager.Singleton.SignOut();
            // Both the token removal and going offline must happen within twenty game seconds of
            // sign-out.
            Assert.True(Host.RunUntil(() => AppShellHost.Server.DeviceTokens(key).Count == 0 && !AppShellHost.Server.IsOnline(key), 20));
        }
        finally { AppShellHost.Stop(); }
    }
}
