/*
 * Drives the app through the invitation flows with a second installation as the friend: a Friend
 * logs in with its own Services, connects online and records, through its event handlers, the room
 * it enters, the invitation it receives and any decline reason. Pushes subscribes to the backend's
 * PushSent event and queues each push's custom data, so a test can wait for the push to a given
 * user key and hand the friend's push to HandleRemoteNotification. Each test builds the app's
 * state through GameFlowTests or AppShellHost and stops the app shell in a finally block, so a
 * failing test doesn't leave it running.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using UnityEngine;
using Xunit;

/// <summary>Inviting a friend to a game and answering an invitation. The friend
/// is a second installation: the project's services logged in as another user on the same
/// backend and game server. Pushes the backend sends reach the app through its push service.</summary>
public class GameInvitationTests
{
    /// <summary>
    /// The game key invitations name; the started room's name begins with it, and the buddy test
    /// checks the received invitation's GameType against it.
    /// </summary>
    const string Hearts = "02d2e075-b124-11e4-960b-123139026e46";

    internal sealed class Friend
    {
        /// <summary>
        /// Kept apart from the app's Services, so the friend has its own current user and
        /// multiplayer connection.
        /// </summary>
        public readonly Services Services = new Services(true);
        public readonly CobraUser User;
        public CobraRoom Room;
        public CobraInvitation2 Invitation;
        public string Declined;

        /// <summary>
        /// The handlers are attached before ConnectOnline, and a failed connection throws instead
        /// of being recorded.
        /// </summary>
        public Friend(string displayName)
        {
            User = LogIn(Services, GameFlowTests.NewUser(displayName));
            // Only the friend's own entry is kept; entries by other players leave Room as it is.
            Services.Multiplayer.UserEnterQuickplayRoom += (s, room, player) => { if (player.IsMe()) Room = room; };
            Services.Multiplayer.ReceiveInvitation += (s, invitation) => Invitation = invitation;
            Services.Multiplayer.InvitationDeclined += (s, room, buddy, reason) => Declined = reason;
            bool connected = false;
            Services.Multiplayer.ConnectOnline(User, s => connected = true, (s, e) => { throw e; });
            Assert.True(Host.RunUntil(() => connected, 10));
        }

        /// <summary>Runs frames until the condition holds. The app's own connection took over the
        /// one event pump of the process, so this installation's events are pumped here.</summary>
        public bool Until(Func<bool> condition, float seconds = 20)
        {
            // Since the pump runs inside the condition, only waits through Until let Room,
            // Invitation and Declined change, which is why the tests use it even for conditions
            // about the app.
            return Host.RunUntil(() => { Services.Multiplayer.FixedUpdate(); return condition(); }, seconds);
        }
    }

    /// <summary>Logs the user in with another installation's services.</summary>
    static CobraUser LogIn(Services services, string name)
    {
        // Same backend as the app and the app's own key and version, with a fresh GUID per
        // installation.
        services.Init(AppShellHost.Server.Host + "/services", "http", BulldogAppManager.COBRA_APPLICATION_KEY, BulldogAppManager.COBRA_APPLICATION_VERSION, Guid.NewGuid().ToString(), null, "en_GB", "en", null);
        CobraUser user = null;
        // Users from GameFlowTests.NewUser log in with secret1; an error throws, and no answer
        // within 10 seconds fails the assert.
        services.User.LoginUserWithCredentialsAsync(name, "secret1", (s, u) => user = u, (s, e) => { throw e; });
        Assert.True(Host.RunUntil(() => user != null, 10));
        return user;
    }

    /// <summary>The pushes the backend sends to a user, as the custom data the app reads.</summary>
    sealed class Pushes : IDisposable
    {
        /// <summary>
        /// Each entry pairs the target user key with that push's flattened custom data.
        /// </summary>
        readonly ConcurrentQueue<(string, IDictionary)> sent = new ConcurrentQueue<(string, IDictionary)>();
        readonly Action<string, IDictionary<string, string>> handler;

        public Pushes()
        {
            // custom-dictionary is a JSON array of objects with key and value strings, flattened
            // into the dictionary form HandleRemoteNotification is given.
            handler = (userKey, push) =>
            {
                Dictionary<object, object> data = new Dictionary<object, object>();
                foreach (JsonElement pair in JsonDocument.Parse(push["custom-dictionary"]).RootElement.EnumerateArray())
                    data[pair.GetProperty("key").GetString()] = pair.GetProperty("value").GetString();
                sent.Enqueue((userKey, data));
            };
            // Pushes sent before a Pushes exists are not seen, so each test creates it before
            // anything can push.
            AppShellHost.Server.PushSent += handler;
        }

        public IDictionary For(string userKey)
        {
            (string, IDictionary) push = default;
            // Each dequeued push that belongs to another user is dropped, not kept for a later
            // call; no matching push within 10 seconds fails the assert.
            Assert.True(Host.RunUntil(() => sent.TryDequeue(out push) && push.Item1 == userKey, 10));
            return push.Item2;
        }

        /// <summary>
        /// Unsubscribing keeps later pushes from landing in this test's queue.
        /// </summary>
        public void Dispose() { AppShellHost.Server.PushSent -= handler; }
    }

    /// <summary>The friend opens an invite room and invites the person; the push reaches the
    /// app, which fetches the invitation by its data token and asks.</summary>
    static Friend Invited(PlayerHost host, Pushes pushes)
    {
        // Tom opens an invite room under a fresh GUID name and waits until his own player has
        // entered it.
        Friend tom = new Friend("Tom");
        tom.Services.Multiplayer.CreateInviteRoom(Guid.NewGuid().ToString(), 4);
        Assert.True(tom.Until(() => tom.Room != null));
        // Sent to the app's user as a buddy, with the invite text key and its Tom and Hearts
        // arguments.
        tom.Services.Multiplayer.SendGameInvitation(GameManager.Singleton.MeAsBuddy, tom.Room, Hearts, "PLAY", "general.games.invite", new[] { "Tom", "Hearts" }, 0, "message.caf", s => { }, (s, e) => { throw e; });
        // The push reaches the app through its push service.
        pushes.For(BulldogAppManager.Singleton.Service.Services.CurrentUser.Key);
        // The returned push is not needed; waiting for it only orders the steps before the alert
        // check.
        Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("\"gamemanager.invitation.invited\"")));
        return tom;
    }

    [Fact]
    public void AnAcceptedInvitationJoinsTheFriendsLobbyAndTheGameStartsWithAIInTheFreeSeats()
    {
        PlayerHost host = GameFlowTests.AtGameDashboard(GameFlowTests.NewUser("Sara"));
        using (Pushes pushes = new Pushes())
        {
            try
            {
                Friend tom = Invited(host, pushes);
                // The primary button accepts, and the lobby showing Tom means his seat is known
                // there.
                host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
                Assert.True(tom.Until(() => Application.loadedLevelName == "Game_Lobby"));
                Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("LocalizedUIText] \"Tom\"")));
                // The friend starts: his room is closed and, as its master, he seats AI players.
                tom.Services.Multiplayer.UpdateQuickplayRoom(tom.Room, Hearts + "_" + Guid.NewGuid() + "_closed", 2);
                // Two AI players next to the two people, so the sorted IsAI flags read false,
                // false, true, true whatever the seat order.
                tom.Room.AddAIPlayer(CobraPlayer.CreateAIPlayer("Bot One"));
                tom.Room.AddAIPlayer(CobraPlayer.CreateAIPlayer("Bot Two"));
                Assert.True(tom.Until(() => Application.loadedLevelName == "Hearts", 30));
                Assert.Equal(new[] { false, false, true, true }, GameManager.Singleton.CurrentRoom.Players.Select(p => p.IsAI()).OrderBy(a => a));
            }
            finally { AppShellHost.Stop(); }
        }
    }

    [Fact]
    public void ADeclinedInvitationIsReportedToTheInviter()
    {
        PlayerHost host = GameFlowTests.AtGameDashboard(GameFlowTests.NewUser("Ute"));
        using (Pushes pushes = new Pushes())
        {
            try
            {
                Friend tom = Invited(host, pushes);
                // The secondary button declines; Tom's handler gets user-decline, and the app
                // stays on the game dashboard.
                host.Commands.Execute("call UIAlertView.SecondaryButtonPressed");
                Assert.True(tom.Until(() => tom.Declined != null));
                Assert.Equal("user-decline", tom.Declined);
                Assert.Equal("Game_Dashboard", Application.loadedLevelName);
            }
            finally { AppShellHost.Stop(); }
        }
    }

    [Fact]
    public void AnInvitationAcceptedWhileLoggedOutIsJoinedAfterTheLogIn()
    {
        string sara = GameFlowTests.NewUser("Sara");
        // Starting at First_Run and continuing offline leaves nobody logged in when the invitation
        // arrives.
        PlayerHost host = AppShellHost.StartAt("First_Run");
        try
        {
            host.Commands.Execute("call FirstRun.ContinueOfflineClick");
            Assert.True(AppShellHost.Reach("Dashboard"));
            // The device is still registered for Sara from an earlier log-in, so her pushes reach
            // the app while nobody is logged in.
            Assert.True(Host.RunUntil(() => GoogleCloudMessageService.instance.registrationId.Length > 0, 5));
            // A separate installation logs Sara in and registers the app's push registration id as
            // her Android device token.
            Services earlier = new Services(true);
            CobraUser user = LogIn(earlier, sara);
            earlier.User.SetAndroidDeviceTokenAsync(user, GoogleCloudMessageService.instance.registrationId, s => { }, (s, e) => { throw e; });
            // Exactly one token for her means the invitation's push has one place to go.
            Assert.True(Host.RunUntil(() => AppShellHost.Server.DeviceTokens(user.Key).Count == 1, 10));

            Friend tom = new Friend("Tom");
            tom.Services.Multiplayer.CreateInviteRoom(Guid.NewGuid().ToString(), 4);
            Assert.True(tom.Until(() => tom.Room != null));
            // With nobody logged in, the invitation goes to user.ToCobraBuddy(), and the app
            // answers with the not-logged-in alert, whose primary button leads to Login.
            tom.Services.Multiplayer.SendGameInvitation(user.ToCobraBuddy(), tom.Room, Hearts, "PLAY", "general.games.invite", new[] { "Tom", "Hearts" }, 0, "message.caf", s => { }, (s, e) => { throw e; });
            Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("\"gamemanager.invitation.notloggedin\"")));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Assert.True(tom.Until(() => Application.loadedLevelName == "Login"));
            AppShellHost.LogIn(host, sara);
            // Logged in, the app joins the friend's lobby instead of showing the dashboard.
            Assert.True(tom.Until(() => Application.loadedLevelName == "Game_Lobby"));
            Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("LocalizedUIText] \"Tom\"")));
        }
        finally { AppShellHost.Stop(); }
    }

    [Fact]
    public void APersonInvitesABuddyWhoJoinsAndStartsTheGameWithAIInTheFreeSeats()
    {
        PlayerHost host = GameFlowTests.AtGameDashboard(GameFlowTests.NewUser("Vera"));
        using (Pushes pushes = new Pushes())
        {
            try
            {
                Friend tom = new Friend("Tom");
                Services mine = BulldogAppManager.Singleton.Service.Services;
                bool asked = false, confirmed = false;
                // Tom asks to be the app user's buddy, and the app's own Services confirm it, so
                // the InvitePlayers grid can list him.
                tom.Services.Multiplayer.RequestBuddyAsync(mine.CurrentUser.Key, "view", "You have a new friend invite", new string[0], 0, "friend_request.caf", "friend-request", "created", "{}", null, s => asked = true, (s, e) => { throw e; });
                Assert.True(Host.RunUntil(() => asked, 10));
                // Waits until the request's push reached the app's user before confirming.
                pushes.For(mine.CurrentUser.Key);
                mine.Multiplayer.ConfirmBuddyRequestAsync(tom.User.Key, s => confirmed = true, (s, e) => { throw e; });
                Assert.True(Host.RunUntil(() => confirmed, 10));

                host.Commands.Execute("call GameDashboard.PlayWithFriendsClick");
                Assert.True(tom.Until(() => Application.loadedLevelName == "InvitePlayers"));
                Assert.True(tom.Until(() => host.Commands.Execute("show").Contains("displayNameLabel [CanvasRenderer, TextMeshProUGUI] \"Tom\"")));
                host.Commands.Execute("call FriendGridCell.OnInviteClick");
                // Matches Tom's cell as show prints it, indentation and newlines included; the
                // cell is listed under invited(Clone) once the invite is sent.
                const string TomInvited = "invited(Clone) [FriendGridCell, Toggle]\n        background [CanvasRenderer, Image]\n        displayNameLabel [CanvasRenderer, TextMeshProUGUI] \"Tom\"";
                Assert.True(tom.Until(() => host.Commands.Execute("show").Contains(TomInvited)));
                // The friend's device gets the push, fetches the invitation by its token and joins.
                tom.Services.HandleRemoteNotification(pushes.For(tom.User.Key));
                Assert.True(tom.Until(() => tom.Invitation != null));
                Assert.Equal(Hearts, tom.Invitation.GameType);
                tom.Services.Multiplayer.JoinQuickplayRoomWithInvitation(tom.Invitation);
                // The person starts once the friend's cell shows them accepted (the room may count them a frame before).
                Assert.True(tom.Until(() => tom.Room != null && AcceptedCorner(host.Commands.Execute("show"), TomInvited)));

                host.Commands.Execute("call InvitePlayers.StartInvitePlay");
                Assert.True(tom.Until(() => Application.loadedLevelName == "Hearts", 30));
                Assert.Equal(new[] { false, false, true, true }, GameManager.Singleton.CurrentRoom.Players.Select(p => p.IsAI()).OrderBy(a => a));
            }
            finally { AppShellHost.Stop(); }
        }
    }

    /// <summary>
    /// Looks for cornerAccepted only between the cell and the next invited(Clone) cell, or the end
    /// of the output, so another cell's corner doesn't count. Example: cell at 100 and next cell at
    /// 400 searches characters 100 to 399; no cell found gives false.
    /// </summary>
    static bool AcceptedCorner(string shown, string cell)
    {
        int at = shown.IndexOf(cell);
        int next = at < 0 ? -1 : shown.IndexOf("invited(Clone)", at + cell.Length);
        return at >= 0 && shown.Substring(at, (next < 0 ? shown.Length : next) - at).Contains("cornerAccepted");
    }

    [Fact]
    public void AnInviteGameCannotStartBeforeAFriendHasAccepted()
    {
        PlayerHost host = GameFlowTests.AtGameDashboard(GameFlowTests.NewUser("Wim"));
        try
        {
            host.Commands.Execute("call GameDashboard.PlayWithFriendsClick");
            Assert.True(AppShellHost.Reach("InvitePlayers"));
            Host.Advance(1);
            // With nobody invited, starting shows the atleastoneaccept alert, and after it is
            // dismissed the app must still be on InvitePlayers.
            host.Commands.Execute("call InvitePlayers.StartInvitePlay");
            Assert.Contains("\"inviteplayers.atleastoneaccept\"", host.Commands.Execute("show"));
            host.Commands.Execute("call UIAlertView.PrimaryButtonPressed");
            Host.Advance(2);
            Assert.Equal("InvitePlayers", Application.loadedLevelName);
        }
        finally { AppShellHost.Stop(); }
    }
}
