// Stand-in for the SmartFox client (Sfs2X.SmartFox). It talks to the server stand-in (Server.cs,
// which the backend stand-in runs) over a socket, in the stand-ins' own wire (Wire.cs): requests
// are written when sent, and a thread reads the server's events and queues them on the client;
// they reach the listeners only when ProcessEvents runs, as on the real client. Each call of
// ProcessEvents handles the events queued before it started. While a request waits for the
// server's "ack", game time keeps to the wall clock (Host.NetworkStarted).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Managers;
using Sfs2X.Requests;

namespace Sfs2X
{
	public class SmartFox
	{
		private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>> ();
		private readonly Queue<KeyValuePair<string, Func<SmartFox, Hashtable>>> queue = new Queue<KeyValuePair<string, Func<SmartFox, Hashtable>>> ();
		private readonly Dictionary<int, SFSRoom> rooms = new Dictionary<int, SFSRoom> ();
		private readonly object wire = new object ();
		private TcpClient socket;
		private StreamWriter writer;
		private int awaiting;

		public SmartFox ()
		{
			UserManager = new SFSUserManager ();
			BuddyManager = new SFSBuddyManager ();
		}

		public SFSUserManager UserManager { get; private set; }

		public SFSBuddyManager BuddyManager { get; private set; }

		public User MySelf { get; internal set; }

		internal Room LastJoinedRoom { get; private set; }

		public bool IsConnected {
			get { return Volatile.Read (ref socket) != null; }
		}

		public void AddEventListener (string eventType, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue (eventType, out list)) {
				list = new List<EventListenerDelegate> ();
				listeners [eventType] = list;
			}
			list.Add (listener);
		}

		public void RemoveAllEventListeners ()
		{
			listeners.Clear ();
		}

		public void Connect (string host, int port)
		{
			if (host == null) {
				throw new ArgumentException ("Invalid connection host: null");
			}
			if (IsConnected) {
				return;
			}
			TcpClient client = new TcpClient ();
			try {
				client.Connect (host, port);
			} catch (SocketException e) {
				client.Dispose ();
				Post (SFSEvent.CONNECTION, c => new Hashtable { { "success", false }, { "errorMessage", e.Message } });
				return;
			}
			client.NoDelay = true;
			lock (wire) {
				writer = new StreamWriter (client.GetStream (), new UTF8Encoding (false));
				socket = client;
			}
			new Thread (() => Read (client)) { IsBackground = true, Name = "SmartFox client" }.Start ();
		}

		public void Disconnect ()
		{
			lock (wire) {
				if (socket == null) {
					return;
				}
				Close ();
			}
			lock (queue) {
				queue.Clear ();
			}
			Post (SFSEvent.CONNECTION_LOST, c => new Hashtable { { "reason", "manual" } });
		}

		public void Send (IRequest request)
		{
			SFSObject message = IsConnected ? ((BaseRequest) request).ToWire (this) : null;
			lock (wire) {
				if (writer == null) {
					Console.Error.WriteLine ("SmartFox: not connected, request dropped: " + request);
					return;
				}
				if (message == null) {
					return;
				}
				try {
					writer.Write (SFSWire.Write (message) + "\n");
					writer.Flush ();
				} catch (IOException) {
					return;
				}
				awaiting++;
				UnityEngine.Host.NetworkStarted ();
			}
		}

		/// <summary>
		/// Reads the server's lines until the connection ends: an "ack" answers a request, any
		/// other line is an event, queued. A lost connection (the server ended the session, or went)
		/// is told once, unless the client closed it itself.
		/// </summary>
		private void Read (TcpClient client)
		{
			string reason = "unknown";
			try {
				StreamReader reader = new StreamReader (client.GetStream (), new UTF8Encoding (false));
				string line;
				while ((line = reader.ReadLine ()) != null) {
					SFSObject evt = SFSWire.Read (line);
					string type = evt.GetUtfString ("type");
					ISFSObject p = evt.GetSFSObject ("params");
					lock (wire) {
						if (socket != client) {
							return;
						}
						if (type == "ack") {
							if (awaiting > 0) {
								awaiting--;
								UnityEngine.Host.NetworkFinished ();
							}
						} else if (type == SFSEvent.CONNECTION_LOST) {
							reason = p.GetUtfString ("reason");
							break;
						} else {
							Post (type, c => c.Params (type, p));
						}
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
			lock (wire) {
				if (socket == client) {
					Close ();
					Post (SFSEvent.CONNECTION_LOST, c => new Hashtable { { "reason", reason } });
				}
			}
		}

		/// <summary>Ends the connection; requests still unanswered hold game time no longer.</summary>
		private void Close ()
		{
			socket.Close ();
			Volatile.Write (ref socket, null);
			writer = null;
			for (; awaiting > 0; awaiting--) {
				UnityEngine.Host.NetworkFinished ();
			}
		}

		public Room GetRoomById (int id)
		{
			SFSRoom room;
			return rooms.TryGetValue (id, out room) ? room : null;
		}

		public void ProcessEvents ()
		{
			int count;
			lock (queue) {
				count = queue.Count;
			}
			for (int i = 0; i < count; i++) {
				KeyValuePair<string, Func<SmartFox, Hashtable>> item;
				lock (queue) {
					if (queue.Count == 0) {
						return;
					}
					item = queue.Dequeue ();
				}
				BaseEvent evt;
				if (item.Key.StartsWith ("buddy", StringComparison.Ordinal)) {
					evt = new SFSBuddyEvent (item.Key, item.Value (this));
				} else {
					evt = new SFSEvent (item.Key, item.Value (this));
				}
				List<EventListenerDelegate> list;
				if (!listeners.TryGetValue (evt.Type, out list)) {
					continue;
				}
				foreach (EventListenerDelegate listener in list.ToArray ()) {
					try {
						listener (evt);
					} catch (Exception e) {
						Console.Error.WriteLine ("SmartFox: error in the listener of " + evt.Type + ": " + e);
					}
				}
			}
		}

		/// <summary>
		/// Queues an event from the server. Its parameters are made when it is processed, so the
		/// client's view of users and rooms changes in the order the events arrive.
		/// </summary>
		private void Post (string type, Func<SmartFox, Hashtable> makeParams)
		{
			lock (queue) {
				queue.Enqueue (new KeyValuePair<string, Func<SmartFox, Hashtable>> (type, makeParams));
			}
		}

		/// <summary>
		/// An event's parameters from the server's message: users, rooms and buddies travel as
		/// arrays and become this client's view of them (a room named by its id is the room this
		/// client knows); the client's view of its rooms and buddies follows the event.
		/// </summary>
		private Hashtable Params (string type, ISFSObject p)
		{
			if (type == SFSEvent.LOGIN) {
				SetMySelf (ReadUser (p.GetSFSArray ("user")));
				ISFSArray known = p.GetSFSArray ("rooms");
				for (int i = 0; i < known.Size (); i++) {
					ReadRoom (known.GetSFSArray (i));
				}
			}
			Hashtable h = new Hashtable ();
			foreach (string key in p.GetKeys ()) {
				object v = p.GetData (key).Data;
				switch (key) {
				case "rooms":
					continue;
				case "user":
				case "sender":
				case "recipient":
					v = ReadUser ((ISFSArray) v);
					break;
				case "room":
					v = v is int ? GetRoomById ((int) v) : ReadRoom ((ISFSArray) v);
					break;
				case "buddy":
					v = ReadBuddy ((ISFSArray) v);
					break;
				case "buddyList":
					List<Buddy> list = new List<Buddy> ();
					for (int i = 0; i < ((ISFSArray) v).Size (); i++) {
						list.Add (ReadBuddy (((ISFSArray) v).GetSFSArray (i)));
					}
					v = list;
					break;
				case "changedVars":
					v = new ArrayList ((string[]) v);
					break;
				}
				h [key] = v;
			}
			switch (type) {
			case SFSEvent.ROOM_JOIN:
				LastJoinedRoom = (Room) h ["room"];
				break;
			case SFSEvent.ROOM_REMOVE:
				Forget ((Room) h ["room"]);
				break;
			case SFSBuddyEvent.BUDDY_LIST_INIT:
				BuddyManager.Clear ();
				foreach (Buddy b in (List<Buddy>) h ["buddyList"]) {
					BuddyManager.Add (b);
				}
				break;
			case SFSBuddyEvent.BUDDY_ADD:
				BuddyManager.Add ((Buddy) h ["buddy"]);
				break;
			case SFSBuddyEvent.BUDDY_REMOVE:
				BuddyManager.Remove (((Buddy) h ["buddy"]).Name);
				break;
			}
			return h;
		}

		private static Buddy ReadBuddy (ISFSArray arr)
		{
			return new SFSBuddy (arr.GetInt (0), arr.GetUtfString (1));
		}

		/// <summary>Updates (or adds) this client's view of a user from the server's array.</summary>
		private User ReadUser (ISFSArray arr)
		{
			int id = arr.GetInt (0);
			SFSUser user = (SFSUser) UserManager.GetUserById (id);
			if (user == null) {
				user = new SFSUser (id, arr.GetUtfString (1), MySelf != null && MySelf.Id == id);
				UserManager.Put (user);
			}
			user.Name = arr.GetUtfString (1);
			user.ReadVariables (arr.GetSFSArray (2));
			return user;
		}

		/// <summary>
		/// Updates (or adds) this client's view of a room from the server's array. The room's
		/// users are known only while this client is in it.
		/// </summary>
		private Room ReadRoom (ISFSArray arr)
		{
			int id = arr.GetInt (0);
			SFSRoom room;
			if (!rooms.TryGetValue (id, out room)) {
				room = new SFSRoom (id, arr.GetUtfString (1));
				rooms [id] = room;
			}
			room.Read (arr);
			List<User> users = new List<User> ();
			bool inRoom = false;
			ISFSArray userArrays = arr.GetSFSArray (7);
			for (int i = 0; i < userArrays.Size (); i++) {
				User u = ReadUser (userArrays.GetSFSArray (i));
				inRoom |= u.IsItMe;
				users.Add (u);
			}
			room.IsJoined = inRoom;
			room.SetUsers (inRoom ? users : new List<User> ());
			if (!inRoom && LastJoinedRoom == room) {
				LastJoinedRoom = null;
			}
			return room;
		}

		private void Forget (Room room)
		{
			rooms.Remove (room.Id);
			if (LastJoinedRoom == room) {
				LastJoinedRoom = null;
			}
		}

		private void SetMySelf (User user)
		{
			((SFSUser) user).IsItMe = true;
			MySelf = user;
		}
	}
}
