// Stand-in for the SmartFox client's entities (Sfs2X.Entities: User, Room, Buddy and their SFS
// classes, the user and buddy managers). Each client keeps its own view of the users and rooms
// it knows; the server (Server.cs) sends them as arrays that FromSFSArray reads:
// user = [id, name, variables], room = [id, name, group, isGame, maxUsers, userCount, variables,
// users], variables = array of [name, value].
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface User
	{
		int Id { get; }
		string Name { get; }
		bool IsItMe { get; }
		bool ContainsVariable (string name);
		UserVariable GetVariable (string name);
	}

	public interface Room
	{
		int Id { get; }
		string Name { get; }
		int UserCount { get; }
		List<User> UserList { get; }
		List<User> PlayerList { get; }
		User GetUserById (int id);
		bool ContainsVariable (string name);
		RoomVariable GetVariable (string name);
	}

	public interface Buddy
	{
		int Id { get; }
		string Name { get; }
	}

	public class SFSUser : User
	{
		private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable> ();

		public SFSUser (int id, string name, bool isItMe)
		{
			Id = id;
			Name = name;
			IsItMe = isItMe;
		}

		public int Id { get; private set; }
		public string Name { get; internal set; }
		public bool IsItMe { get; internal set; }

		public bool ContainsVariable (string name)
		{
			return variables.ContainsKey (name);
		}

		public UserVariable GetVariable (string name)
		{
			UserVariable v;
			return variables.TryGetValue (name, out v) ? v : null;
		}

		public static SFSUser FromSFSArray (ISFSArray arr)
		{
			if (arr == null) {
				return null;
			}
			SFSUser user = new SFSUser (arr.GetInt (0), arr.GetUtfString (1), false);
			user.ReadVariables (arr.GetSFSArray (2));
			return user;
		}

		internal void ReadVariables (ISFSArray vars)
		{
			// Unlike SmartFox, which updates only the user variables it receives and removes those
			// set to null, this stub clears the user's variables and keeps only those in the
			// array.
			variables.Clear ();
			for (int i = 0; i < vars.Size (); i++) {
				ISFSArray v = vars.GetSFSArray (i);
				variables [v.GetUtfString (0)] = new SFSUserVariable (v.GetUtfString (0), v.GetElementAt (1));
			}
		}

		public override string ToString ()
		{
			return "[User: " + Name + ", Id: " + Id + ", isMe: " + IsItMe + "]";
		}
	}

	public class SFSRoom : Room
	{
		private readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable> ();
		private readonly List<User> users = new List<User> ();
		private int userCount;

		public SFSRoom (int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int Id { get; private set; }
		public string Name { get; internal set; }
		public string GroupId { get; internal set; }
		public bool IsGame { get; internal set; }
		public bool IsJoined { get; internal set; }
		public int MaxUsers { get; internal set; }

		public int UserCount {
			get { return IsJoined ? users.Count : userCount; }
		}

		public List<User> UserList {
			get { return new List<User> (users); }
		}

		/// <summary>In a game room every user takes a seat as a player, in the order they joined.</summary>
		public List<User> PlayerList {
			get { return IsGame ? new List<User> (users) : new List<User> (); }
		}

		public User GetUserById (int id)
		{
			return users.Find (u => u.Id == id);
		}

		public bool ContainsVariable (string name)
		{
			return variables.ContainsKey (name);
		}

		public RoomVariable GetVariable (string name)
		{
			RoomVariable v;
			return variables.TryGetValue (name, out v) ? v : null;
		}

		public static SFSRoom FromSFSArray (ISFSArray arr)
		{
			if (arr == null) {
				return null;
			}
			SFSRoom room = new SFSRoom (arr.GetInt (0), arr.GetUtfString (1));
			room.Read (arr);
			ISFSArray userArrays = arr.GetSFSArray (7);
			for (int i = 0; i < userArrays.Size (); i++) {
				room.users.Add (SFSUser.FromSFSArray (userArrays.GetSFSArray (i)));
			}
			room.IsJoined = room.users.Count > 0;
			return room;
		}

		/// <summary>Takes the room's fields and variables from its array (the users are the client's).</summary>
		internal void Read (ISFSArray arr)
		{
			Name = arr.GetUtfString (1);
			GroupId = arr.GetUtfString (2);
			IsGame = arr.GetBool (3);
			MaxUsers = arr.GetInt (4);
			userCount = arr.GetInt (5);
			// As with users, the room's variables are replaced as a whole set rather than merged
			// one by one as SmartFox does.
			variables.Clear ();
			ISFSArray vars = arr.GetSFSArray (6);
			for (int i = 0; i < vars.Size (); i++) {
				ISFSArray v = vars.GetSFSArray (i);
				variables [v.GetUtfString (0)] = new SFSRoomVariable (v.GetUtfString (0), v.GetElementAt (1));
			}
		}

		internal void SetUsers (List<User> list)
		{
			users.Clear ();
			users.AddRange (list);
		}

		public override string ToString ()
		{
			return "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]";
		}
	}

	public class SFSBuddy : Buddy
	{
		public SFSBuddy (int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int Id { get; private set; }
		public string Name { get; private set; }

		public override string ToString ()
		{
			return "[Buddy: " + Name + ", id: " + Id + "]";
		}
	}
}

namespace Sfs2X.Entities.Managers
{
	using Sfs2X.Entities;

	public class SFSUserManager
	{
		private readonly Dictionary<int, User> users = new Dictionary<int, User> ();

		public User GetUserById (int id)
		{
			User u;
			return users.TryGetValue (id, out u) ? u : null;
		}

		internal void Put (User user)
		{
			users [user.Id] = user;
		}
	}

	public class SFSBuddyManager
	{
		private readonly List<Buddy> buddies = new List<Buddy> ();

		public List<Buddy> BuddyList {
			get { return new List<Buddy> (buddies); }
		}

		internal void Add (Buddy buddy)
		{
			buddies.RemoveAll (b => b.Name == buddy.Name);
			buddies.Add (buddy);
		}

		internal void Remove (string name)
		{
			buddies.RemoveAll (b => b.Name == name);
		}

		internal void Clear ()
		{
			buddies.Clear ();
		}
	}
}
