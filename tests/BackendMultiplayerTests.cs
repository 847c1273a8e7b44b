/*
 * Two players, each with their own Services, log in, connect online, join the same quick-play game
 * for two and exchange a room message. Player attaches its room-complete and room-message handlers
 * before connecting, and records the completed room, the last message and its sender, and any
 * connect error. A GUID in the game name keeps the room apart from other runs.
 */
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Xunit;

public class BackendMultiplayerTests
{
    /// <summary>
    /// Holds one logged-in connection and what its events delivered; the constructor returns only
    /// once it is connected and fails the test on a connect error.
    /// </summary>
    sealed class Player
    {
        public Services Services;
        public bool Connected;
        public CobraRoom Complete;
        public CobraObject Received;
        public CobraPlayer Sender;
        public ServiceException Error;

        public Player(BackendSession b, Services services, string username)
        {
            Services = services;
            CobraUser user = b.LogIn(username, "secret", services);
            services.Multiplayer.QuickplayRoomComplete += (s, room) => Complete = room;
            services.Multiplayer.RoomMessage += (s, room, sender, data) => { Sender = sender; Received = data; };
            services.Multiplayer.ConnectOnline(user, s => Connected = true, (s, e) => Error = e);
            BackendSession.Wait(() => Connected || Error != null);
            Assert.Null(Error);
        }
    }

    [Fact]
    public void QuickPlayRoomIsFilledAndCarriesARoomMessage()
    {
        using (var b = new BackendSession())
        {
            Player quinn = new Player(b, b.Services, "quinn");
            Player rosa = new Player(b, b.NewServices(), "rosa");
            // The GUID suffix makes the game name new on each run, so no room from another run is
            // joined.
            string game = "quickplay-" + Guid.NewGuid();

            quinn.Services.Multiplayer.JoinQuickplayRoom(game, 2);
            rosa.Services.Multiplayer.JoinQuickplayRoom(game, 2);
            // The app runs one Services, so its event processor has one process-wide id and the
            // second player's connect took it over; the first player's events are pumped here.
            BackendSession.Wait(() => { quinn.Services.Multiplayer.FixedUpdate(); return quinn.Complete != null && rosa.Complete != null; });
            // Both players completed the same room, and it holds two players.
            Assert.Equal(quinn.Complete.Id, rosa.Complete.Id);
            Assert.Equal(2, rosa.Complete.NumPlayers);

            CobraObject move = new CobraObject();
            move.Put("card", "HEARTS_QUEEN");
            quinn.Services.Multiplayer.SendMessageToRoom(quinn.Complete, move);
            BackendSession.Wait(() => rosa.Received != null);
            Assert.Equal("HEARTS_QUEEN", rosa.Received.GetString("card"));
            // rosa's IsMe is false for the sender's id, since quinn sent the message.
            Assert.False(rosa.Services.Multiplayer.IsMe(rosa.Sender.Id()));

            quinn.Services.Multiplayer.LeaveQuickplayRoom(quinn.Complete);
            rosa.Services.Multiplayer.LeaveQuickplayRoom(rosa.Complete);
            quinn.Services.Multiplayer.Disconnect();
            rosa.Services.Multiplayer.Disconnect();
        }
    }
}
