/*
 * Tests the buddy and message calls of the multiplayer service with two installations on one
 * BackendSession: the session's own Services and a second set from NewServices, each logged in as
 * a different user. Each call stores its result or error in a local that BackendSession.Wait polls
 * while frames run. Two helpers read a player's buddies and unread messages the same way, so every
 * step can be checked from the other player's side.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Xunit;

public class BackendSocialTests
{
    /// <summary>
    /// confirmedOnly picks the confirmed list; otherwise the list that, as the request test shows,
    /// also holds pending requests.
    /// </summary>
    static List<CobraBuddy> Buddies(Services services, bool confirmedOnly)
    {
        List<CobraBuddy> list = null;
        ServiceException error = null;
        if (confirmedOnly) services.Multiplayer.ListConfirmedBuddiesAsync((s, l) => list = l, (s, e) => error = e);
        else services.Multiplayer.ListAllBuddiesAsync((s, l) => list = l, (s, e) => error = e);
        // Either callback ends the wait, and the assert then fails on an error rather than
        // returning a null list.
        BackendSession.Wait(() => list != null || error != null);
        Assert.Null(error);
        return list;
    }

    /// <summary>
    /// Unread here means still in the created status for the current user, so CurrentUser must be
    /// set by a log-in first.
    /// </summary>
    static List<CobraUserMessage> Unread(Services services)
    {
        List<CobraUserMessage> list = null;
        ServiceException error = null;
        services.Multiplayer.ListUserMessagesAsync(CobraUserMessage.GetStatusFilter(services.CurrentUser.Key, "created"), (s, l) => list = l, (s, e) => error = e);
        BackendSession.Wait(() => list != null || error != null);
        Assert.Null(error);
        return list;
    }

    [Fact]
    public void BuddyIsFoundRequestedAndAccepted()
    {
        using (var b = new BackendSession())
        {
            // A second installation, so fay and gus are logged in at once with separate current
            // users.
            Services other = b.NewServices();
            CobraUser fay = b.LogIn("fay");
            CobraUser gus = b.LogIn("gus", "secret", other);

            CobraBuddy found = null;
            ServiceException error = null;
            b.Services.Multiplayer.FindBuddyAsync("gus", (s, buddy) => found = buddy, (s, e) => error = e);
            BackendSession.Wait(() => found != null || error != null);
            Assert.Equal(gus.Key, found.Key);

            bool requested = false;
            // The friend-request type and created status sent here are what Unread and the Type
            // check on gus's side match.
            b.Services.Multiplayer.RequestBuddyAsync(found.Key, "view", "You have a new friend invite", new string[0], 0, "friend_request.caf", "friend-request", "created",
                "{\"title\": \"messages.friendrequest.title\", \"content\": \"messages.friendrequest.content\"}", null, s => requested = true, (s, e) => error = e);
            BackendSession.Wait(() => requested || error != null);
            Assert.Null(error);

            // Before confirmation, gus sees fay in the all-buddies list with a pending status.
            CobraBuddy asked = Buddies(other, false).Single(x => x.Key == fay.Key);
            Assert.Equal(MultiplayerService.BUDDY_STATUS_PENDINGREQUEST, asked.Status);
            Assert.Equal("friend-request", Unread(other).Single().Type);

            bool confirmed = false;
            // After gus confirms, each side's confirmed list must hold exactly the other player;
            // Single fails on zero or several.
            other.Multiplayer.ConfirmBuddyRequestAsync(fay.Key, s => confirmed = true, (s, e) => error = e);
            BackendSession.Wait(() => confirmed || error != null);
            Assert.Null(error);
            Assert.Equal(gus.Key, Buddies(b.Services, true).Single().Key);
            Assert.Equal(fay.Key, Buddies(other, true).Single().Key);
        }
    }

    [Fact]
    public void MessageIsSentAndRead()
    {
        using (var b = new BackendSession())
        {
            Services other = b.NewServices();
            CobraUser hal = b.LogIn("hal");
            CobraUser ivy = b.LogIn("ivy", "secret", other);

            bool sent = false;
            ServiceException error = null;
            // A new message has a null key; the sender and receiver keys route it from hal to ivy,
            // and the created status makes it unread.
            CobraUserMessage message = new CobraUserMessage(null, hal.Key, ivy.Key, "game-invite", "created", "Play Hearts?", "{}", null, null);
            b.Services.Multiplayer.UpdateUserMessageAsync(message, s => sent = true, (s, e) => error = e);
            BackendSession.Wait(() => sent || error != null);
            Assert.Null(error);

            CobraUserMessage received = Unread(other).Single();
            Assert.Equal(hal.Key, received.Sender);
            Assert.Equal("Play Hearts?", received.Message);

            bool read = false;
            // Setting the read status takes it out of the created filter, so ivy's unread list
            // ends empty.
            other.Multiplayer.UpdateUserMessageStatusAsync(received.Key, "read", s => read = true, (s, e) => error = e);
            BackendSession.Wait(() => read || error != null);
            Assert.Null(error);
            Assert.Empty(Unread(other));
        }
    }
}
