// Stand-in for the SmartFox client's events (Sfs2X.Core: BaseEvent, SFSEvent, SFSBuddyEvent,
// EventListenerDelegate). An event has a type and a table of named parameters.
using System.Collections;
using System.Text;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate (BaseEvent evt);

	public class BaseEvent
	{
		public BaseEvent (string type, Hashtable args)
		{
			Type = type;
			Params = args ?? new Hashtable ();
		}

		public string Type { get; private set; }

		public Hashtable Params { get; private set; }

		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder (Type + "[");
			foreach (DictionaryEntry entry in Params) {
				sb.Append (" " + entry.Key + "=" + entry.Value);
			}
			return sb.Append (" ]").ToString ();
		}
	}

	/// <summary>
	/// Only these event types are defined here, while the SmartFox SFSEvent class declares many
	/// more, such as LOGOUT and PUBLIC_MESSAGE.
	/// </summary>
	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string CONNECTION_RETRY = "connectionRetry";
		public const string CONNECTION_RESUME = "connectionResume";
		public const string HANDSHAKE = "handshake";
		public const string SOCKET_ERROR = "socketError";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string ROOM_ADD = "roomAdd";
		public const string ROOM_REMOVE = "roomRemove";
		public const string ROOM_CREATION_ERROR = "roomCreationError";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
		public const string USER_COUNT_CHANGE = "userCountChange";
		public const string USER_ENTER_ROOM = "userEnterRoom";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string OBJECT_MESSAGE = "objectMessage";
		public const string PRIVATE_MESSAGE = "privateMessage";

		public SFSEvent (string type, Hashtable args) : base (type, args)
		{
		}
	}

	public class SFSBuddyEvent : BaseEvent
	{
		public const string BUDDY_LIST_INIT = "buddyListInit";
		public const string BUDDY_ADD = "buddyAdd";
		public const string BUDDY_REMOVE = "buddyRemove";
		public const string BUDDY_ONLINE_STATE_UPDATE = "buddyOnlineStateChange";
		public const string BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate";
		public const string BUDDY_ERROR = "buddyError";

		public SFSBuddyEvent (string type, Hashtable args) : base (type, args)
		{
		}
	}
}
