// Stand-in for the SmartFox client (Sfs2X.SmartFox). It talks to the in-process server of
// Server.cs instead of a socket: requests are handled when sent, and the server's answers are
// queued on the client and reach the listeners only when ProcessEvents runs, as on the real
// client. Each call of ProcessEvents handles the events queued before it started.
using System;
using System.Collections;
using System.Collections.Generic;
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
		private SfsServer server;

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
			get { return server != null; }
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
			server = SfsServer.At (host, port);
			server.Connect (this);
		}

		public void Disconnect ()
		{
			if (!IsConnected) {
				return;
			}
			SfsServer s = server;
			server = null;
			s.Disconnect (this);
			lock (queue) {
				queue.Clear ();
			}
			Post (SFSEvent.CONNECTION_LOST, c => new Hashtable { { "reason", "manual" } });
		}

		/// <summary>The server ended this client's session.</summary>
		internal void Dropped (string reason)
		{
			server = null;
			Post (SFSEvent.CONNECTION_LOST, c => new Hashtable { { "reason", reason } });
		}

		public void Send (IRequest request)
		{
			if (!IsConnected) {
				Console.Error.WriteLine ("SmartFox: not connected, request dropped: " + request);
				return;
			}
			((BaseRequest) request).Execute (server, this);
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
		internal void Post (string type, Func<SmartFox, Hashtable> makeParams)
		{
			lock (queue) {
				queue.Enqueue (new KeyValuePair<string, Func<SmartFox, Hashtable>> (type, makeParams));
			}
		}

		/// <summary>Updates (or adds) this client's view of a user from the server's array.</summary>
		internal User ReadUser (ISFSArray arr)
		{
			arr = (ISFSArray) SFSDataWrapper.CopyValue (arr);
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
		internal Room ReadRoom (ISFSArray arr)
		{
			arr = (ISFSArray) SFSDataWrapper.CopyValue (arr);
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

		internal void Joined (Room room)
		{
			LastJoinedRoom = room;
		}

		internal void Forget (Room room)
		{
			rooms.Remove (room.Id);
			if (LastJoinedRoom == room) {
				LastJoinedRoom = null;
			}
		}

		internal void SetMySelf (User user)
		{
			((SFSUser) user).IsItMe = true;
			MySelf = user;
		}
	}
}
