// Stand-in for the SmartFox client's requests (Sfs2X.Requests, Sfs2X.Requests.Buddylist).
// Send hands each request to the in-process server (Server.cs), which answers with events.
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
	}

	public abstract class BaseRequest : IRequest
	{
		internal abstract void Execute (SfsServer server, SmartFox sender);
	}

	public class LoginRequest : BaseRequest
	{
		private readonly string userName;
		private readonly string password;
		private readonly string zoneName;

		public LoginRequest (string userName, string password, string zoneName)
		{
			this.userName = userName;
			this.password = password;
			this.zoneName = zoneName;
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			server.Login (sender, userName, zoneName);
		}
	}

	public class ExtensionRequest : BaseRequest
	{
		private readonly string extCmd;
		private readonly ISFSObject parameters;

		public ExtensionRequest (string extCmd, ISFSObject parameters)
		{
			this.extCmd = extCmd;
			this.parameters = parameters ?? new SFSObject ();
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			server.Extension (sender, extCmd, (SFSObject) SFSDataWrapper.CopyValue (parameters));
		}
	}

	public class SetRoomVariablesRequest : BaseRequest
	{
		private readonly ICollection<RoomVariable> roomVariables;
		private readonly Room room;

		public SetRoomVariablesRequest (ICollection<RoomVariable> roomVariables) : this (roomVariables, null)
		{
		}

		public SetRoomVariablesRequest (ICollection<RoomVariable> roomVariables, Room room)
		{
			this.roomVariables = roomVariables;
			this.room = room;
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			Room target = room ?? sender.LastJoinedRoom;
			if (target == null) {
				return;
			}
			List<KeyValuePair<string, object>> vars = new List<KeyValuePair<string, object>> ();
			foreach (RoomVariable v in roomVariables) {
				vars.Add (new KeyValuePair<string, object> (v.Name, SFSDataWrapper.CopyValue (v.Value)));
			}
			server.SetRoomVariables (sender, target.Id, vars);
		}
	}

	public class SetUserVariablesRequest : BaseRequest
	{
		private readonly ICollection<UserVariable> userVariables;

		public SetUserVariablesRequest (ICollection<UserVariable> userVariables)
		{
			this.userVariables = userVariables;
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			List<KeyValuePair<string, object>> vars = new List<KeyValuePair<string, object>> ();
			foreach (UserVariable v in userVariables) {
				vars.Add (new KeyValuePair<string, object> (v.Name, SFSDataWrapper.CopyValue (v.Value)));
			}
			server.SetUserVariables (sender, vars);
		}
	}

	public class ObjectMessageRequest : BaseRequest
	{
		private readonly ISFSObject obj;
		private readonly Room targetRoom;
		private readonly ICollection<User> recipients;

		public ObjectMessageRequest (ISFSObject obj, Room targetRoom) : this (obj, targetRoom, null)
		{
		}

		public ObjectMessageRequest (ISFSObject obj, Room targetRoom, ICollection<User> recipients)
		{
			this.obj = obj;
			this.targetRoom = targetRoom;
			this.recipients = recipients;
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			Room target = targetRoom ?? sender.LastJoinedRoom;
			if (target == null) {
				return;
			}
			List<int> ids = null;
			if (recipients != null) {
				ids = new List<int> ();
				foreach (User u in recipients) {
					if (u != null) {
						ids.Add (u.Id);
					}
				}
			}
			server.ObjectMessage (sender, target.Id, (SFSObject) SFSDataWrapper.CopyValue (obj), ids);
		}
	}

	public class PrivateMessageRequest : BaseRequest
	{
		private readonly string message;
		private readonly int recipientId;
		private readonly ISFSObject parameters;

		public PrivateMessageRequest (string message, int recipientId, ISFSObject parameters)
		{
			this.message = message;
			this.recipientId = recipientId;
			this.parameters = parameters;
		}

		internal override void Execute (SfsServer server, SmartFox sender)
		{
			server.PrivateMessage (sender, message, recipientId, (SFSObject) SFSDataWrapper.CopyValue (parameters));
		}
	}
}

namespace Sfs2X.Requests.Buddylist
{
	public class InitBuddyListRequest : BaseRequest
	{
		internal override void Execute (SfsServer server, SmartFox sender)
		{
			server.InitBuddyList (sender);
		}
	}
}
