/*
 * Drives the social scenes through the app shell against the test server. Feedback sent from a
 * game's dashboard is recorded with a type before the text, "game" by default and "general" once
 * the picker's item is clicked. SendBuddyRequest walks Dashboard, Buddies and FindBuddy to search
 * for a user and ask them; AsksToBeBuddies runs it in a shell it starts and stops, so a test can
 * then start again as the other user. The asked user accepts from the buddy list, after which a
 * second request reports them already friends, and the request is listed as an unread message that
 * a tap marks read.
 */
using UnityEngine;
using Xunit;

/// <summary>Find a buddy, the buddy list, messages, feedback.</summary>
public class AppShellSocialTests
{
    [Fact]
    public void FeedbackOfTheChosenTypeIsSentAndConfirmed()
    {
        // GameFlowTests.AtGameDashboard starts a new user at a game's dashboard.
        PlayerHost host = GameFlowTests.AtGameDashboard(AppShellHost.NewUser());
        try
        {
            // Opened from a game's dashboard, the feedback is about that game.
            host.Commands.Execute("call GameDashboard.SendFeedbackClick");
            Assert.True(AppShellHost.Reach("SendFeedback"));
            Host.Advance(2);
            host.Commands.Execute("type messageField The cards are too small");
            host.Commands.Execute("call SendFeedback.SendClick");
            Host.Advance(3);
            // Server.Feedback holds the recorded feedback with its type before the colon; "game"
            // is the type when nothing is picked.
            Assert.Contains("game: The cards are too small", AppShellHost.Server.Feedback);
            Assert.Contains("\"sendfeedback.sent\"", host.Commands.Execute("show"));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(AppShellHost.Reach("Game_Dashboard"));

            // The general type, the picker's first, chosen instead.
            host.Commands.Execute("call GameDashboard.SendFeedbackClick");
            Assert.True(AppShellHost.Reach("SendFeedback"));
            Host.Advance(2);
            host.Commands.Execute("click typePickerField/_gridLayoutGroup/Item(Clone)");
            host.Commands.Execute("type messageField More games please");
            host.Commands.Execute("call SendFeedback.SendClick");
            Host.Advance(3);
            Assert.Contains("general: More games please", AppShellHost.Server.Feedback);
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void BuddyIsFoundAndRequestedAndAnUnknownNameIsNotFound()
    {
        string other = AppShellHost.NewUser("b");
        string user = AppShellHost.NewUser();
        PlayerHost host = AppShellHost.AtDashboard(user);
        try
        {
            host.Commands.Execute("call Dashboard.BuddiesClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(2);
            host.Commands.Execute("call Buddies.FindFriendClick");
            Assert.True(AppShellHost.Reach("FindBuddy"));
            Host.Advance(2);
            // nobody-such is taken to be a name no user has.
            host.Commands.Execute("type FindBuddy/username nobody-such");
            host.Commands.Execute("call FindBuddy.SearchClick");
            Host.Advance(3);
            Assert.Contains("\"findbuddy.nomatchfound\"", host.Commands.Execute("show"));
            // The alert is closed before the second search so its text is not in the later dump.
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");

            host.Commands.Execute("type FindBuddy/username " + other);
            host.Commands.Execute("call FindBuddy.SearchClick");
            Host.Advance(3);
            // SendRequest acts on the found user, so it follows the search and its advance.
            host.Commands.Execute("call FindBuddy.SendRequest");
            Host.Advance(3);
            Assert.Contains("\"findbuddy.requestsuccess\"", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    /// <summary>The user, in a start of their own, asks the other to be buddies.</summary>
    internal static void AsksToBeBuddies(string user, string other)
    {
        PlayerHost host = AppShellHost.AtDashboard(user);
        // The advance lets the request reach the server before Stop ends this start.
        try { SendBuddyRequest(host, other); Host.Advance(3); }
        finally { AppShellHost.Stop(); }
    }

    /// <summary>From the dashboard to FindBuddy, where the other user is searched and asked.</summary>
    internal static void SendBuddyRequest(PlayerHost host, string other)
    {
        host.Commands.Execute("call Dashboard.BuddiesClick");
        // Reach's result is not asserted in this helper; callers check the outcome themselves.
        AppShellHost.Reach("Buddies");
        Host.Advance(2);
        host.Commands.Execute("call Buddies.FindFriendClick");
        AppShellHost.Reach("FindBuddy");
        Host.Advance(2);
        host.Commands.Execute("type FindBuddy/username " + other);
        host.Commands.Execute("call FindBuddy.SearchClick");
        Host.Advance(3);
        host.Commands.Execute("call FindBuddy.SendRequest");
    }

    [Fact]
    public void BuddyRequestIsAcceptedFromTheBuddyList()
    {
        string other = AppShellHost.NewUser("b");
        string user = AppShellHost.NewUser();
        // The request is made and its shell stopped before the other user's start below.
        AsksToBeBuddies(user, other);

        PlayerHost host = AppShellHost.AtDashboard(other);
        try
        {
            host.Commands.Execute("call Dashboard.BuddiesClick");
            Assert.True(AppShellHost.Reach("Buddies"));
            Host.Advance(3);
            // The pending request shows as a FriendCell in the buddy list.
            Assert.Contains("FriendCell(Clone)", host.Commands.Execute("show"));
            host.Commands.Execute("call FriendGridCell.OnAcceptClick");
            Host.Advance(3);
        }
        finally { AppShellHost.Stop(); }

        // Back as the first user, a second request answering findbuddy.alreadyfriends shows the
        // acceptance was stored.
        host = AppShellHost.AtDashboard(user);
        try
        {
            SendBuddyRequest(host, other);
            Host.Advance(2);
            Assert.Contains("\"findbuddy.alreadyfriends\"", host.Commands.Execute("show"));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void BuddyRequestMessageIsListedUnreadAndMarkedRead()
    {
        string other = AppShellHost.NewUser("b");
        string user = AppShellHost.NewUser();
        AsksToBeBuddies(user, other);

        PlayerHost host = AppShellHost.AtDashboard(other);
        try
        {
            host.Commands.Execute("call Dashboard.MessagesClick");
            Assert.True(AppShellHost.Reach("Messages"));
            Host.Advance(3);
            string shown = host.Commands.Execute("show");
            Assert.Contains("MessageCell(Clone)", shown);
            Assert.Contains("\"messages.friendrequest.content\"", shown);
            // The indented Read entry is in the dump while the message is unread; its absence
            // after the tap shows it was marked read.
            Assert.Contains("        Read [", shown);
            host.Commands.Execute("call MessageGridCell.InternalOnClick");
            Host.Advance(3);
            Assert.DoesNotContain("        Read [", host.Commands.Execute("show"));
            // The list is filled up with empty rows, and a tap on one is taken too.
            Assert.StartsWith("called", host.Commands.Execute("call MessageGridCell#2.InternalOnClick"));
        }
        finally { AppShellHost.Stop(); }
    }
}
