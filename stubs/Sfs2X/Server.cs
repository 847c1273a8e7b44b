// Stand-in for the SmartFox server and the game's server extension. It listens on 127.0.0.1 (a
// free port, or the one given) for the SmartFox clients of any process (SmartFox.cs): each
// connection is a session, and requests and events travel as lines of the stand-ins' own wire
// (Wire.cs). It keeps users, rooms and their variables, buddy lists, and answers the extension
// commands that SFSConnector sends (quick-play rooms, invitees, pause status, buddy sync) with
// the events and data shapes the connector reads. Requests are handled one at a time; each is
// followed by an "ack" line to its sender once the events it caused are written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities.Data;

namespace Sfs2X
{
	public sealed class SfsServer : IDisposable
	{
		private readonly object sync = new object ();
		private readonly TcpListener listener;
		private readonly List<Session> sessions = new List<Session> ();
		private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone> ();
		private int nextUserId = 1;
		private int nextRoomId = 1;
		private int nextBuddyId = 1;

		private class Session
		{
			public TcpClient Socket;
			public StreamWriter Writer;
			public ServerUser User;
			public Zone Zone;
			public bool BuddyListInited;
			public Dictionary<string, int> Buddies = new Dictionary<string, int> ();

			/// <summary>A client that has gone misses the line; its reader ends the session.</summary>
			public void Send (string line)
			{
				try {
					Writer.Write (line + "\n");
					Writer.Flush ();
				} catch (IOException) {
				} catch (ObjectDisposedException) {
				}
			}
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

		private SfsServer (TcpListener listener)
		{
			this.listener = listener;
			Port = ((IPEndPoint) listener.LocalEndpoint).Port;
		}

		public int Port { get; private set; }

		/// <summary>Starts listening on 127.0.0.1 at the port (0: a free one).</summary>
		public static SfsServer Start (int port = 0)
		{
			TcpListener listener = new TcpListener (IPAddress.Loopback, port);
			listener.Start ();
			SfsServer server = new SfsServer (listener);
			new Thread (server.Accept) { IsBackground = true, Name = "SmartFox server" }.Start ();
			return server;
		}

		public void Dispose ()
		{
			listener.Stop ();
			lock (sync) {
				foreach (Session s in sessions.ToArray ()) {
					s.Socket.Close ();
				}
			}
		}

		private void Accept ()
		{
			while (true) {
				TcpClient socket;
				try {
					socket = listener.AcceptTcpClient ();
				} catch (SocketException) {
					return;
				} catch (ObjectDisposedException) {
					return;
				}
				socket.NoDelay = true;
				Session s = new Session { Socket = socket, Writer = new StreamWriter (socket.GetStream (), new UTF8Encoding (false)) };
				new Thread (() => Serve (s)) { IsBackground = true, Name = "SmartFox session" }.Start ();
			}
		}

		/// <summary>Reads the session's requests until its client goes, then ends the session.</summary>
		private void Serve (Session s)
		{
			lock (sync) {
				sessions.Add (s);
				Send (s, SFSEvent.CONNECTION, SFSWire.Message ("success", true));
			}
			try {
				StreamReader reader = new StreamReader (s.Socket.GetStream (), new UTF8Encoding (false));
				string line;
				while ((line = reader.ReadLine ()) != null) {
					SFSObject request = SFSWire.Read (line);
					lock (sync) {
						try {
							Handle (s, request);
						} catch (Exception e) {
							Console.Error.WriteLine ("SmartFox server: error in " + line + ": " + e);
						}
						Send (s, "ack", new SFSObject ());
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
			lock (sync) {
				Disconnect (s);
			}
			s.Socket.Close ();
		}

		private void Handle (Session client, SFSObject r)
		{
			string op = r.GetUtfString ("op");
			if (op == "login") {
				Login (client, r.GetUtfString ("name"), r.GetUtfString ("zone"));
				return;
			}
			Session s = client.User != null && sessions.Contains (client) ? client : null;
			if (s == null) {
				return;
			}
			switch (op) {
			case "initBuddyList":
				InitBuddyList (s);
				break;
			case "setRoomVariables":
				SetRoomVariables (s, r.GetInt ("room"), Vars (r.GetSFSArray ("vars")));
				break;
			case "setUserVariables":
				SetUserVariables (s, Vars (r.GetSFSArray ("vars")));
				break;
			case "objectMessage":
				ObjectMessage (s, r.GetInt ("room"), r.GetSFSObject ("message"), r.ContainsKey ("recipients") ? new List<int> ((int[]) r.GetData ("recipients").Data) : null);
				break;
			case "privateMessage":
				PrivateMessage (s, r.GetUtfString ("message"), r.GetInt ("recipient"), r.GetSFSObject ("data"));
				break;
			case "extension":
				Extension (s, r.GetUtfString ("cmd"), r.GetSFSObject ("params"));
				break;
			}
		}

		private static List<KeyValuePair<string, object>> Vars (ISFSArray pairs)
		{
			List<KeyValuePair<string, object>> vars = new List<KeyValuePair<string, object>> ();
			for (int i = 0; i < pairs.Size (); i++) {
				ISFSArray pair = pairs.GetSFSArray (i);
				vars.Add (new KeyValuePair<string, object> (pair.GetUtfString (0), pair.GetElementAt (1)));
			}
			return vars;
		}

		// ---- connection, login, buddy list -------------------------------------------------

		/// <summary>A user who goes away leaves every room, as with LeaveQuickplayRoom.</summary>
		private void Disconnect (Session s)
		{
			if (!sessions.Remove (s)) {
				return;
			}
			if (s.User != null) {
				foreach (ServerRoom room in s.Zone.Rooms.ToArray ()) {
					if (room.Users.Contains (s.User)) {
						LeaveRoom (room, s.User);
					}
				}
				s.Zone.Users.Remove (s.User);
			}
		}

		/// <summary>
		/// An empty name gets a guest name. A name already logged in to the zone logs in again:
		/// the old session is dropped (it leaves its rooms and its client loses the connection).
		/// </summary>
		private void Login (Session s, string name, string zoneName)
		{
			if (s.User != null) {
				Send (s, SFSEvent.LOGIN_ERROR, SFSWire.Message ("errorMessage", "Already logged in", "errorCode", (short) 28));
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
				Disconnect (old.Session);
				Send (old.Session, SFSEvent.CONNECTION_LOST, SFSWire.Message ("reason", "kick"));
				old.Session.Socket.Close ();
			}
			ServerUser user = new ServerUser { Id = nextUserId++, Name = name, Session = s };
			s.User = user;
			s.Zone = zone;
			zone.Users.Add (user);
			SFSArray rooms = new SFSArray ();
			foreach (ServerRoom r in zone.Rooms) {
				rooms.AddSFSArray (EncodeRoom (r));
			}
			Send (s, SFSEvent.LOGIN, SFSWire.Message ("user", EncodeUser (user), "rooms", rooms, "zone", zoneName, "data", new SFSObject ()));
		}

		private void InitBuddyList (Session s)
		{
			s.BuddyListInited = true;
			SFSArray buddies = new SFSArray ();
			foreach (KeyValuePair<string, int> b in s.Buddies) {
				buddies.AddSFSArray (EncodeBuddy (b.Value, b.Key));
			}
			Post (s.User, SFSBuddyEvent.BUDDY_LIST_INIT, SFSWire.Message ("buddyList", buddies));
		}

		// ---- variables and messages --------------------------------------------------------

		/// <summary>A null value deletes the variable. Every user in the room hears of the change.</summary>
		private void SetRoomVariables (Session s, int roomId, List<KeyValuePair<string, object>> vars)
		{
			ServerRoom room = FindRoom (s.Zone, roomId);
			if (room == null || !room.Users.Contains (s.User)) {
				return;
			}
			List<string> changed = new List<string> ();
			foreach (KeyValuePair<string, object> v in vars) {
				if (v.Value == null) {
					room.Vars.Remove (v.Key);
				} else {
					room.Vars [v.Key] = v.Value;
				}
				changed.Add (v.Key);
			}
			PostRoomVariablesUpdate (room, changed.ToArray ());
		}

		/// <summary>The user and everyone sharing a room with them hear of the change.</summary>
		private void SetUserVariables (Session s, List<KeyValuePair<string, object>> vars)
		{
			List<string> changed = new List<string> ();
			foreach (KeyValuePair<string, object> v in vars) {
				if (v.Value == null) {
					s.User.Vars.Remove (v.Key);
				} else {
					s.User.Vars [v.Key] = v.Value;
				}
				changed.Add (v.Key);
			}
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
				Post (u, SFSEvent.USER_VARIABLES_UPDATE, SFSWire.Message ("user", EncodeUser (s.User), "changedVars", changed.ToArray ()));
			}
		}

		/// <summary>Goes to the named users of the room, or to every other user of the room; never
		/// back to the sender. The event names the room by its id: the receiver's view of it.</summary>
		private void ObjectMessage (Session s, int roomId, ISFSObject message, List<int> recipients)
		{
			ServerRoom room = FindRoom (s.Zone, roomId);
			if (room == null || !room.Users.Contains (s.User)) {
				return;
			}
			foreach (ServerUser u in room.Users) {
				if (u == s.User || (recipients != null && !recipients.Contains (u.Id))) {
					continue;
				}
				Post (u, SFSEvent.OBJECT_MESSAGE, SFSWire.Message ("message", message, "sender", EncodeUser (s.User), "room", roomId));
			}
		}

		/// <summary>Goes to the recipient and, as an echo, back to the sender.</summary>
		private void PrivateMessage (Session s, string message, int recipientId, ISFSObject data)
		{
			ServerUser recipient = s.Zone.Users.Find (u => u.Id == recipientId);
			if (recipient == null) {
				return;
			}
			List<ServerUser> targets = new List<ServerUser> { recipient };
			if (recipient != s.User) {
				targets.Add (s.User);
			}
			foreach (ServerUser u in targets) {
				Post (u, SFSEvent.PRIVATE_MESSAGE, SFSWire.Message ("message", message, "sender", EncodeUser (s.User), "recipient", EncodeUser (recipient), "data", data));
			}
		}

		// ---- the game's extension ----------------------------------------------------------

		private void Extension (Session s, string cmd, ISFSObject p)
		{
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

		/// <summary>The user's buddies become the given keys; added and removed ones are announced first.</summary>
		private void SyncBuddyList (Session s, ISFSObject p)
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
					Post (s.User, SFSBuddyEvent.BUDDY_REMOVE, SFSWire.Message ("buddy", EncodeBuddy (b.Value, b.Key)));
				}
			}
			foreach (string key in keys) {
				if (key != null && !s.Buddies.ContainsKey (key)) {
					s.Buddies [key] = nextBuddyId++;
					Post (s.User, SFSBuddyEvent.BUDDY_ADD, SFSWire.Message ("buddy", EncodeBuddy (s.Buddies [key], key)));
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
		private void JoinQuickplayRoom (Session s, ISFSObject p)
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
		private void UpdateQuickplayRoom (Session s, ISFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			if (room == null || !room.Users.Contains (s.User)) {
				return;
			}
			room.Name = p.GetUtfString ("new-room-name");
			room.Vars ["name"] = room.Name;
			room.TotalPlayers = p.GetInt ("new-players");
			PostRoomVariablesUpdate (room, new[] { "name" });
			CheckComplete (room);
		}

		/// <summary>The user takes back the seat of their previous player id.</summary>
		private void RejoinQuickplayRoom (Session s, ISFSObject p)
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

		private void AddInvitee (Session s, ISFSObject p)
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
			PostRoomVariablesUpdate (room, new[] { "invitees" });
			SFSObject added = new SFSObject ();
			added.PutInt ("room-id", room.Id);
			added.PutSFSObject ("invitee", p.GetSFSObject ("invitee"));
			ReplyAll (room, "INVITEE_ADDED", added);
		}

		/// <summary>The decliner need not be in the room; its users hear of it.</summary>
		private void DeclineInvitation (Session s, ISFSObject p)
		{
			ServerRoom room = FindRoom (s.Zone, p.GetInt ("room-id"));
			if (room == null) {
				return;
			}
			ISFSObject buddy = p.GetSFSObject ("buddy");
			if (buddy != null && MarkInvitee (room, buddy.GetUtfString ("key"), "declined")) {
				PostRoomVariablesUpdate (room, new[] { "invitees" });
			}
			SFSObject declined = new SFSObject ();
			declined.PutInt ("room-id", room.Id);
			declined.PutUtfString ("reason", p.GetUtfString ("reason"));
			declined.PutSFSObject ("buddy", buddy);
			ReplyAll (room, "INVITATION_DECLINED", declined);
		}

		private void UpdatePlayerPauseStatus (Session s, ISFSObject p)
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
			foreach (ServerUser u in zone.Users) {
				Post (u, SFSEvent.ROOM_ADD, SFSWire.Message ("room", EncodeRoom (room)));
			}
			return room;
		}

		private void JoinRoom (ServerRoom room, ServerUser user)
		{
			room.Users.Add (user);
			Post (user, SFSEvent.ROOM_JOIN, SFSWire.Message ("room", EncodeRoom (room)));
			foreach (ServerUser u in room.Users) {
				if (u != user) {
					Post (u, SFSEvent.USER_ENTER_ROOM, SFSWire.Message ("room", EncodeRoom (room), "user", EncodeUser (user)));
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
			Post (user, SFSEvent.USER_EXIT_ROOM, SFSWire.Message ("room", roomArr, "user", userArr));
			foreach (ServerUser u in room.Users) {
				Post (u, SFSEvent.USER_EXIT_ROOM, SFSWire.Message ("room", roomArr, "user", userArr));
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
					Post (u, SFSEvent.ROOM_REMOVE, SFSWire.Message ("room", roomArr));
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

		private void PostRoomVariablesUpdate (ServerRoom room, string[] changed)
		{
			foreach (ServerUser u in room.Users) {
				Post (u, SFSEvent.ROOM_VARIABLES_UPDATE, SFSWire.Message ("room", EncodeRoom (room), "changedVars", changed));
			}
		}

		/// <summary>Users of the zone outside the room hear only its new user count.</summary>
		private void PostUserCountChange (ServerRoom room)
		{
			foreach (ServerUser u in room.Zone.Users) {
				if (!room.Users.Contains (u) && room.Zone.Rooms.Contains (room)) {
					Post (u, SFSEvent.USER_COUNT_CHANGE, SFSWire.Message ("room", EncodeRoom (room), "uCount", room.Users.Count, "sCount", 0));
				}
			}
		}

		// ---- helpers -----------------------------------------------------------------------

		private static ServerRoom FindRoom (Zone zone, int id)
		{
			return zone.Rooms.Find (r => r.Id == id);
		}

		/// <summary>Events for a user whose client has gone are dropped.</summary>
		private void Post (ServerUser to, string type, SFSObject p)
		{
			if (sessions.Contains (to.Session)) {
				Send (to.Session, type, p);
			}
		}

		private static void Send (Session s, string type, SFSObject p)
		{
			s.Send (SFSWire.Write (SFSWire.Message ("type", type, "params", p)));
		}

		private void Reply (ServerUser to, string cmd, SFSObject p)
		{
			Post (to, SFSEvent.EXTENSION_RESPONSE, SFSWire.Message ("cmd", cmd, "params", p));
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
				arr.AddSFSArray (SFSWire.Pair (v.Key, v.Value));
			}
			return arr;
		}

		private static ISFSArray EncodeBuddy (int id, string name)
		{
			SFSArray arr = new SFSArray ();
			arr.AddInt (id);
			arr.AddUtfString (name);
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
