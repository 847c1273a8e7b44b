// Stand-in for the SmartFox server and the game's server extension, kept in the process: one
// server per host and port, shared by every SmartFox client of the process, so several clients
// see the same zones, users and rooms. It keeps users, rooms and their variables, buddy lists,
// and answers the extension commands that SFSConnector sends (quick-play rooms, invitees,
// pause status, buddy sync) with the events and data shapes the connector reads.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X
{
	internal class SfsServer
	{
		private static readonly Dictionary<string, SfsServer> servers = new Dictionary<string, SfsServer> ();

		private readonly object sync = new object ();
		private readonly Dictionary<SmartFox, Session> sessions = new Dictionary<SmartFox, Session> ();
		private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone> ();
		private int nextUserId = 1;
		private int nextRoomId = 1;
		private int nextBuddyId = 1;

		private class Session
		{
			public SmartFox Client;
			public ServerUser User;
			public Zone Zone;
			public bool BuddyListInited;
			public Dictionary<string, int> Buddies = new Dictionary<string, int> ();
		}

		private class ServerUser
		{
			public int Id;
			public string Name;
			public Session Session;
			public Dictionary<string, object> Vars = new Dictionary<string, object> ();
		}

		private class Zone
		{
			public List<ServerUser> Users = new List<ServerUser> ();
			public List<ServerRoom> Rooms = new List<ServerRoom> ();
		}

		private class ServerRoom
		{
			public int Id;
			public string Name;
			public string Application;
			public int TotalPlayers;
			public bool Complete;
			public ServerUser Master;
			public Zone Zone;
			public List<ServerUser> Users = new List<ServerUser> ();
			public Dictionary<string, object> Vars = new Dictionary<string, object> ();

			/// <summary>The seats: user ids and AI player ids, in turn order.</summary>
			public ISFSArray PlayerOrder {
				get { return (ISFSArray) Vars ["playerOrder"]; }
			}
		}

		internal static SfsServer At (string host, int port)
		{
			lock (servers) {
				string key = host + ":" + port;
				SfsServer server;
				if (!servers.TryGetValue (key, out server)) {
					server = new SfsServer ();
					servers [key] = server;
				}
				return server;
			}
		}

		// ---- connection, login, buddy list -------------------------------------------------

		internal void Connect (SmartFox client)
		{
			lock (sync) {
				sessions [client] = new Session { Client = client };
				client.Post (SFSEvent.CONNECTION, c => new Hashtable { { "success", true } });
			}
		}

		/// <summary>A user who goes away leaves every room, as with LeaveQuickplayRoom.</summary>
		internal void Disconnect (SmartFox client)
		{
			lock (sync) {
				Session s;
				if (!sessions.TryGetValue (client, out s)) {
					return;
				}
				sessions.Remove (client);
				if (s.User != null) {
					foreach (ServerRoom room in s.Zone.Rooms.ToArray ()) {
						if (room.Users.Contains (s.User)) {
							LeaveRoom (room, s.User);
						}
					}
					s.Zone.Users.Remove (s.User);
				}
			}
		}

		/// <summary>
		/// An empty name gets a guest name. A name already logged in to the zone logs in again:
		/// the old session is dropped (it leaves its rooms and its client loses the connection).
		/// </summary>
		internal void Login (SmartFox client, string name, string zoneName)
		{
			lock (sync) {
				Session s;
				if (!sessions.TryGetValue (client, out s)) {
					return;
				}
				if (s.User != null) {
					client.Post (SFSEvent.LOGIN_ERROR, c => new Hashtable { { "errorMessage", "Already logged in" }, { "errorCode", (short) 28 } });
					return;
				}
				Zone zone;
				if (!zones.TryGetValue (zoneName ?? string.Empty, out zone)) {
					zone = new Zone ();
					zones [zoneName ?? string.Empty] = zone;
				}
				if (string.IsNullOrEmpty (name)) {
					name = "Guest#" + nextUserId;
				}
				ServerUser old = zone.Users.Find (u => u.Name == name);
				if (old != null) {
					Disconnect (old.Session.Client);
					old.Session.Client.Dropped ("kick");
				}
				ServerUser user = new ServerUser { Id = nextUserId++, Name = name, Session = s };
				s.User = user;
				s.Zone = zone;
				zone.Users.Add (user);
				ISFSArray userArr = EncodeUser (user);
				List<ISFSArray> roomArrs = zone.Rooms.ConvertAll (EncodeRoom);
				client.Post (SFSEvent.LOGIN, c => {
					c.SetMySelf (c.ReadUser (userArr));
					foreach (ISFSArray r in roomArrs) {
						c.ReadRoom (r);
					}
					return new Hashtable { { "user", c.MySelf }, { "zone", zoneName }, { "data", new SFSObject () } };
				});
			}
		}

		internal void InitBuddyList (SmartFox client)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				if (s == null) {
					return;
				}
				s.BuddyListInited = true;
				List<KeyValuePair<string, int>> buddies = new List<KeyValuePair<string, int>> (s.Buddies);
				client.Post (SFSBuddyEvent.BUDDY_LIST_INIT, c => {
					List<Buddy> list = new List<Buddy> ();
					c.BuddyManager.Clear ();
					foreach (KeyValuePair<string, int> b in buddies) {
						SFSBuddy buddy = new SFSBuddy (b.Value, b.Key);
						c.BuddyManager.Add (buddy);
						list.Add (buddy);
					}
					c.BuddyManager.Inited = true;
					return new Hashtable { { "buddyList", list } };
				});
			}
		}

		// ---- variables and messages --------------------------------------------------------

		/// <summary>A null value deletes the variable. Every user in the room hears of the change.</summary>
		internal void SetRoomVariables (SmartFox client, int roomId, List<KeyValuePair<string, object>> vars)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				ServerRoom room = s == null ? null : FindRoom (s.Zone, roomId);
				if (room == null || !room.Users.Contains (s.User)) {
					return;
				}
				ArrayList changed = new ArrayList ();
				foreach (KeyValuePair<string, object> v in vars) {
					if (v.Value == null) {
						room.Vars.Remove (v.Key);
					} else {
						room.Vars [v.Key] = v.Value;
					}
					changed.Add (v.Key);
				}
				PostRoomVariablesUpdate (room, changed);
			}
		}

		/// <summary>The user and everyone sharing a room with them hear of the change.</summary>
		internal void SetUserVariables (SmartFox client, List<KeyValuePair<string, object>> vars)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				if (s == null) {
					return;
				}
				ArrayList changed = new ArrayList ();
				foreach (KeyValuePair<string, object> v in vars) {
					if (v.Value == null) {
						s.User.Vars.Remove (v.Key);
					} else {
						s.User.Vars [v.Key] = v.Value;
					}
					changed.Add (v.Key);
				}
				ISFSArray userArr = EncodeUser (s.User);
				List<ServerUser> targets = new List<ServerUser> { s.User };
				foreach (ServerRoom room in s.Zone.Rooms) {
					if (room.Users.Contains (s.User)) {
						foreach (ServerUser u in room.Users) {
							if (!targets.Contains (u)) {
								targets.Add (u);
							}
						}
					}
				}
				foreach (ServerUser u in targets) {
					Post (u, SFSEvent.USER_VARIABLES_UPDATE, c => new Hashtable { { "user", c.ReadUser (userArr) }, { "changedVars", new ArrayList (changed) } });
				}
			}
		}

		/// <summary>Goes to the named users of the room, or to every other user of the room; never back to the sender.</summary>
		internal void ObjectMessage (SmartFox client, int roomId, SFSObject message, List<int> recipients)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				ServerRoom room = s == null ? null : FindRoom (s.Zone, roomId);
				if (room == null || !room.Users.Contains (s.User)) {
					return;
				}
				ISFSArray senderArr = EncodeUser (s.User);
				foreach (ServerUser u in room.Users) {
					if (u == s.User || (recipients != null && !recipients.Contains (u.Id))) {
						continue;
					}
					Post (u, SFSEvent.OBJECT_MESSAGE, c => new Hashtable {
						{ "message", SFSDataWrapper.CopyValue (message) },
						{ "sender", c.ReadUser (senderArr) },
						{ "room", c.GetRoomById (roomId) }
					});
				}
			}
		}

		/// <summary>Goes to the recipient and, as an echo, back to the sender.</summary>
		internal void PrivateMessage (SmartFox client, string message, int recipientId, SFSObject data)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				ServerUser recipient = s == null ? null : s.Zone.Users.Find (u => u.Id == recipientId);
				if (recipient == null) {
					return;
				}
				ISFSArray senderArr = EncodeUser (s.User);
				ISFSArray recipientArr = EncodeUser (recipient);
				List<ServerUser> targets = new List<ServerUser> { recipient };
				if (recipient != s.User) {
					targets.Add (s.User);
				}
				foreach (ServerUser u in targets) {
					Post (u, SFSEvent.PRIVATE_MESSAGE, c => new Hashtable {
						{ "message", message },
						{ "sender", c.ReadUser (senderArr) },
						{ "recipient", c.ReadUser (recipientArr) },
						{ "data", SFSDataWrapper.CopyValue (data) }
					});
				}
			}
		}

		// ---- the game's extension ----------------------------------------------------------

		internal void Extension (SmartFox client, string cmd, SFSObject p)
		{
			lock (sync) {
				Session s = LoggedIn (client);
				if (s == null) {
					return;
				}
				switch (cmd) {
				case "SyncBuddyList":
					SyncBuddyList (s, p);
					break;
				case "JoinQuickplayRoom":
					JoinQuickplayRoom (s, p);
					break;
				case "UpdateQuickplayRoom":
					UpdateQuickplayRoom (s, p);
					break;
				case "RejoinQuickplayRoom":
					RejoinQuickplayRoom (s, p);
					break;
				case "LeaveQuickplayRoom": {
					ServerRoom room = FindRoom (s.Zone, p.GetInt ("room"));
					if (room != null && room.Users.Contains (s.User)) {
						LeaveRoom (room, s.User);
					}
					break;
				}
				case "AddInvitee":
					AddInvitee (s, p);
					break;
				case "DeclineInvitation":
					DeclineInvitation (s, p);
					break;
				case "UpdatePlayerPauseStatus":
					UpdatePlayerPauseStatus (s, p);
					break;
				default:
					Console.Error.WriteLine ("SmartFox server: unknown extension command " + cmd);
					break;
				}
			}
		}

		/// <summary>The user's buddies become the given keys; added and removed ones are announced first.</summary>
		private void SyncBuddyList (Session s, SFSObject p)
		{
			if (!s.BuddyListInited) {
				SFSObject error = new SFSObject ();
				error.PutUtfString ("errorMessage", "Buddy list not initialized");
				Reply (s.User, "BUDDY_LIST_NOT_INITIALIZED", error);
				return;
			}
			List<string> keys = new List<string> (p.GetUtfStringArray ("buddyList") ?? new string[0]);
			foreach (KeyValuePair<string, int> b in new List<KeyValuePair<string, int>> (s.Buddies)) {
				if (!keys.Contains (b.Key)) {
					s.Buddies.Remove (b.Key);
					SFSBuddy buddy = new SFSBuddy (b.Value, b.Key);
					Post (s.User, SFSBuddyEvent.BUDDY_REMOVE, c => {
						c.BuddyManager.Remove (buddy.Name);
						return new Hashtable { { "buddy", buddy } };
					});
				}
			}
			foreach (string key in keys) {
				if (key != null && !s.Buddies.ContainsKey (key)) {
					s.Buddies [key] = nextBuddyId++;
					SFSBuddy buddy = new SFSBuddy (s.Buddies [key], key);
					Post (s.User, SFSBuddyEvent.BUDDY_ADD, c => {
						c.BuddyManager.Add (buddy);
						return new Hashtable { { "buddy", buddy } };
					});
				}
			}
			Reply (s.User, "BUDDY_LIST_SYNC_SUCCESS", new SFSObject ());
		}

		/// <summary>
		/// Joins the first open room of that name and application (one with a free seat that is
		/// not complete), else makes one for the given number of players, unless the room must
		/// exist already (an invitation). The joining user's "userData" becomes their
		/// "linkUserToPlayer" variable, and an invitee with the user's key is marked accepted.
		/// </summary>
		private void JoinQuickplayRoom (Session s, SFSObject p)
		{
			string name = p.GetUtfString ("room");
			string application = p.GetUtfString ("application");
			ServerRoom room = s.Zone.Rooms.Find (r => r.Name == name && r.Application == application && !r.Complete
				&& r.PlayerOrder.Size () < r.TotalPlayers && !r.Users.Contains (s.User));
			if (room == null) {
				if (p.GetBool ("roomMustExistAlready")) {
					SFSObject error = new SFSObject ();
					error.PutInt ("errorCode", 1);
					error.PutUtfString ("errorMessage", "No open room named " + name);
					Reply (s.User, "JOIN_QUICKPLAY_ROOM_ERROR", error);
					return;
				}
				room = CreateRoom (s.Zone, name, application, p.GetInt ("players"));
			}
			ISFSObject userData = p.GetSFSObject ("userData");
			if (userData != null) {
				s.User.Vars ["linkUserToPlayer"] = userData;
				if (userData.ContainsKey ("key")) {
					MarkInvitee (room, userData.GetUtfString ("key"), "accepted");
				}
			}
			room.PlayerOrder.AddInt (s.User.Id);
			if (room.Master == null) {
				room.Master = s.User;
			}
			JoinRoom (room, s.User);
			SFSObject entered = QuickplayParams (room);
			entered.PutSFSArray ("user", EncodeUser (s.User));
			ReplyAll (room, "USER_ENTER_QUICKPLAY_ROOM", entered);
			CheckComplete (room);
		}

		/// <summary>Renames the room and sets its number of seats; the room is complete once its seats are taken.</summary>
		private void UpdateQuickplayRoom (Session s, SFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			if (room == null || !room.Users.Contains (s.User)) {
				return;
			}
			room.Name = p.GetUtfString ("new-room-name");
			room.Vars ["name"] = room.Name;
			room.TotalPlayers = p.GetInt ("new-players");
			PostRoomVariablesUpdate (room, new ArrayList { "name" });
			CheckComplete (room);
		}

		/// <summary>The user takes back the seat of their previous player id.</summary>
		private void RejoinQuickplayRoom (Session s, SFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			int previousId = p.GetInt ("player-id");
			int seat = -1;
			if (room != null && !room.Users.Contains (s.User)) {
				for (int i = 0; i < room.PlayerOrder.Size (); i++) {
					if (room.PlayerOrder.GetInt (i) == previousId) {
						seat = i;
					}
				}
			}
			if (seat == -1) {
				SFSObject error = new SFSObject ();
				error.PutInt ("errorCode", 1);
				error.PutUtfString ("errorMessage", "No seat of player " + previousId + " in room " + p.GetInt ("room-id"));
				Reply (s.User, "REJOIN_QUICKPLAY_ROOM_ERROR", error);
				return;
			}
			SFSArray order = new SFSArray ();
			for (int i = 0; i < room.PlayerOrder.Size (); i++) {
				order.AddInt (i == seat ? s.User.Id : room.PlayerOrder.GetInt (i));
			}
			room.Vars ["playerOrder"] = order;
			if (room.Master == null) {
				room.Master = s.User;
			}
			JoinRoom (room, s.User);
			SFSObject reentered = QuickplayParams (room);
			reentered.PutInt ("playerId", previousId);
			reentered.PutSFSArray ("user", EncodeUser (s.User));
			ReplyAll (room, "USER_REENTER_QUICKPLAY_ROOM", reentered);
		}

		private void AddInvitee (Session s, SFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			if (room == null) {
				return;
			}
			object current;
			ISFSArray invitees = room.Vars.TryGetValue ("invitees", out current) && current is ISFSArray ? (ISFSArray) current : new SFSArray ();
			SFSObject entry = new SFSObject ();
			entry.PutSFSObject ("invitee", p.GetSFSObject ("invitee"));
			entry.PutUtfString ("status", "invited");
			invitees.AddSFSObject (entry);
			room.Vars ["invitees"] = invitees;
			PostRoomVariablesUpdate (room, new ArrayList { "invitees" });
			SFSObject added = new SFSObject ();
			added.PutInt ("room-id", room.Id);
			added.PutSFSObject ("invitee", p.GetSFSObject ("invitee"));
			ReplyAll (room, "INVITEE_ADDED", added);
		}

		/// <summary>The decliner need not be in the room; its users hear of it.</summary>
		private void DeclineInvitation (Session s, SFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			if (room == null) {
				return;
			}
			ISFSObject buddy = p.GetSFSObject ("buddy");
			if (buddy != null && MarkInvitee (room, buddy.GetUtfString ("key"), "declined")) {
				PostRoomVariablesUpdate (room, new ArrayList { "invitees" });
			}
			SFSObject declined = new SFSObject ();
			declined.PutInt ("room-id", room.Id);
			declined.PutUtfString ("reason", p.GetUtfString ("reason"));
			declined.PutSFSObject ("buddy", buddy);
			ReplyAll (room, "INVITATION_DECLINED", declined);
		}

		private void UpdatePlayerPauseStatus (Session s, SFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("roomId"));
			ServerUser player = room == null ? null : room.Users.Find (u => u.Id == p.GetInt ("playerId"));
			if (player == null) {
				return;
			}
			SFSObject changed = new SFSObject ();
			changed.PutBool ("pauseStatus", p.GetBool ("pauseStatus"));
			changed.PutSFSArray ("user", EncodeUser (player));
			ReplyAll (room, "USER_PAUSE_CHANGE", changed);
		}

		// ---- rooms -------------------------------------------------------------------------

		private ServerRoom CreateRoom (Zone zone, string name, string application, int totalPlayers)
		{
			ServerRoom room = new ServerRoom { Id = nextRoomId++, Name = name, Application = application, TotalPlayers = totalPlayers, Zone = zone };
			room.Vars ["name"] = name;
			room.Vars ["playerOrder"] = new SFSArray ();
			room.Vars ["aiPlayers"] = new SFSArray ();
			zone.Rooms.Add (room);
			ISFSArray roomArr = EncodeRoom (room);
			foreach (ServerUser u in zone.Users) {
				Post (u, SFSEvent.ROOM_ADD, c => new Hashtable { { "room", c.ReadRoom (roomArr) } });
			}
			return room;
		}

		private void JoinRoom (ServerRoom room, ServerUser user)
		{
			room.Users.Add (user);
			ISFSArray roomArr = EncodeRoom (room);
			ISFSArray userArr = EncodeUser (user);
			Post (user, SFSEvent.ROOM_JOIN, c => {
				Room r = c.ReadRoom (roomArr);
				c.Joined (r);
				return new Hashtable { { "room", r } };
			});
			foreach (ServerUser u in room.Users) {
				if (u != user) {
					Post (u, SFSEvent.USER_ENTER_ROOM, c => new Hashtable { { "room", c.ReadRoom (roomArr) }, { "user", c.ReadUser (userArr) } });
				}
			}
			PostUserCountChange (room);
		}

		/// <summary>
		/// Before the room is complete the leaver's seat is freed; after, it stays in the player
		/// order for the master to hand to an AI player. The master's role passes to the first
		/// user left in seat order. An empty room is removed.
		/// </summary>
		private void LeaveRoom (ServerRoom room, ServerUser user)
		{
			if (!room.Complete) {
				for (int i = room.PlayerOrder.Size () - 1; i >= 0; i--) {
					if (room.PlayerOrder.GetInt (i) == user.Id) {
						room.PlayerOrder.RemoveElementAt (i);
					}
				}
			}
			room.Users.Remove (user);
			bool masterChanged = false;
			if (room.Master == user) {
				room.Master = null;
				for (int i = 0; i < room.PlayerOrder.Size () && room.Master == null; i++) {
					room.Master = room.Users.Find (u => u.Id == room.PlayerOrder.GetInt (i));
				}
				if (room.Master == null && room.Users.Count > 0) {
					room.Master = room.Users [0];
				}
				masterChanged = room.Master != null;
			}
			ISFSArray roomArr = EncodeRoom (room);
			ISFSArray userArr = EncodeUser (user);
			Post (user, SFSEvent.USER_EXIT_ROOM, c => new Hashtable { { "room", c.ReadRoom (roomArr) }, { "user", c.ReadUser (userArr) } });
			foreach (ServerUser u in room.Users) {
				Post (u, SFSEvent.USER_EXIT_ROOM, c => new Hashtable { { "room", c.ReadRoom (roomArr) }, { "user", c.ReadUser (userArr) } });
			}
			SFSObject exited = QuickplayParams (room);
			exited.PutSFSArray ("user", userArr);
			ReplyAll (room, "USER_EXIT_QUICKPLAY_ROOM", exited);
			if (masterChanged) {
				SFSObject master = new SFSObject ();
				master.PutInt ("room-id", room.Id);
				master.PutSFSArray ("master", EncodeUser (room.Master));
				ReplyAll (room, "MASTER_CHANGE", master);
			}
			PostUserCountChange (room);
			if (room.Users.Count == 0) {
				room.Zone.Rooms.Remove (room);
				foreach (ServerUser u in room.Zone.Users) {
					Post (u, SFSEvent.ROOM_REMOVE, c => {
						Room r = c.ReadRoom (roomArr);
						c.Forget (r);
						return new Hashtable { { "room", r } };
					});
				}
			}
		}

		private void CheckComplete (ServerRoom room)
		{
			if (!room.Complete && room.PlayerOrder.Size () >= room.TotalPlayers) {
				room.Complete = true;
				ReplyAll (room, "QUICKPLAY_ROOM_COMPLETE", QuickplayParams (room));
			}
		}

		private bool MarkInvitee (ServerRoom room, string key, string status)
		{
			object current;
			if (key == null || !room.Vars.TryGetValue ("invitees", out current) || !(current is ISFSArray)) {
				return false;
			}
			ISFSArray invitees = (ISFSArray) current;
			for (int i = 0; i < invitees.Size (); i++) {
				ISFSObject entry = invitees.GetSFSObject (i);
				ISFSObject invitee = entry.GetSFSObject ("invitee");
				if (invitee != null && key == invitee.GetUtfString ("key")) {
					entry.PutUtfString ("status", status);
					return true;
				}
			}
			return false;
		}

		/// <summary>numPlayers counts the taken seats (users and AI players).</summary>
		private SFSObject QuickplayParams (ServerRoom room)
		{
			SFSObject p = new SFSObject ();
			p.PutInt ("numPlayers", room.PlayerOrder.Size ());
			p.PutInt ("numTotalPlayers", room.TotalPlayers);
			p.PutSFSArray ("room", EncodeRoom (room));
			p.PutSFSArray ("owner", room.Master == null ? null : EncodeUser (room.Master));
			return p;
		}

		private void PostRoomVariablesUpdate (ServerRoom room, ArrayList changed)
		{
			ISFSArray roomArr = EncodeRoom (room);
			foreach (ServerUser u in room.Users) {
				Post (u, SFSEvent.ROOM_VARIABLES_UPDATE, c => new Hashtable { { "room", c.ReadRoom (roomArr) }, { "changedVars", new ArrayList (changed) } });
			}
		}

		/// <summary>Users of the zone outside the room hear only its new user count.</summary>
		private void PostUserCountChange (ServerRoom room)
		{
			ISFSArray roomArr = EncodeRoom (room);
			int count = room.Users.Count;
			foreach (ServerUser u in room.Zone.Users) {
				if (!room.Users.Contains (u) && room.Zone.Rooms.Contains (room)) {
					Post (u, SFSEvent.USER_COUNT_CHANGE, c => new Hashtable { { "room", c.ReadRoom (roomArr) }, { "uCount", count }, { "sCount", 0 } });
				}
			}
		}

		// ---- helpers -----------------------------------------------------------------------

		private Session LoggedIn (SmartFox client)
		{
			Session s;
			return sessions.TryGetValue (client, out s) && s.User != null ? s : null;
		}

		private static ServerRoom FindRoom (Zone zone, int id)
		{
			return zone.Rooms.Find (r => r.Id == id);
		}

		/// <summary>Events for a user whose client has gone are dropped.</summary>
		private void Post (ServerUser to, string type, Func<SmartFox, Hashtable> makeParams)
		{
			if (sessions.ContainsKey (to.Session.Client)) {
				to.Session.Client.Post (type, makeParams);
			}
		}

		private void Reply (ServerUser to, string cmd, SFSObject p)
		{
			Post (to, SFSEvent.EXTENSION_RESPONSE, c => new Hashtable { { "cmd", cmd }, { "params", SFSDataWrapper.CopyValue (p) } });
		}

		private void ReplyAll (ServerRoom room, string cmd, SFSObject p)
		{
			foreach (ServerUser u in room.Users) {
				Reply (u, cmd, p);
			}
		}

		private static SFSArray EncodeVars (Dictionary<string, object> vars)
		{
			SFSArray arr = new SFSArray ();
			foreach (KeyValuePair<string, object> v in vars) {
				SFSArray pair = new SFSArray ();
				pair.AddUtfString (v.Key);
				pair.AddValue (SFSDataWrapper.CopyValue (v.Value));
				arr.AddSFSArray (pair);
			}
			return arr;
		}

		private static ISFSArray EncodeUser (ServerUser user)
		{
			SFSArray arr = new SFSArray ();
			arr.AddInt (user.Id);
			arr.AddUtfString (user.Name);
			arr.AddSFSArray (EncodeVars (user.Vars));
			return arr;
		}

		private static ISFSArray EncodeRoom (ServerRoom room)
		{
			SFSArray arr = new SFSArray ();
			arr.AddInt (room.Id);
			arr.AddUtfString (room.Name);
			arr.AddUtfString ("default");
			arr.AddBool (true);
			arr.AddInt (room.TotalPlayers);
			arr.AddInt (room.Users.Count);
			arr.AddSFSArray (EncodeVars (room.Vars));
			SFSArray users = new SFSArray ();
			foreach (ServerUser u in room.Users) {
				users.AddSFSArray (EncodeUser (u));
			}
			arr.AddSFSArray (users);
			return arr;
		}
	}
}
