// Stand-in for the SmartFox client's requests (Sfs2X.Requests, Sfs2X.Requests.Buddylist).
// Send writes each request to the server (Server.cs) as its wire message (Wire.cs); the server
// answers with events.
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
		/// <summary>The request as sent, or null when it has nowhere to go.</summary>
		internal abstract SFSObject ToWire (SmartFox sender);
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

		/// <summary>
		/// The password is stored but not put on the wire, whereas SmartFox's LoginRequest sends it
		/// to the server along with the name and zone.
		/// </summary>
		internal override SFSObject ToWire (SmartFox sender)
		{
			return SFSWire.Message ("op", "login", "name", userName, "zone", zoneName);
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

		internal override SFSObject ToWire (SmartFox sender)
		{
			return SFSWire.Message ("op", "extension", "cmd", extCmd, "params", parameters);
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

		internal override SFSObject ToWire (SmartFox sender)
		{
			Room target = room ?? sender.LastJoinedRoom;
			if (target == null) {
				return null;
			}
			SFSArray vars = new SFSArray ();
			foreach (RoomVariable v in roomVariables) {
				vars.AddSFSArray (SFSWire.Pair (v.Name, v.Value));
			}
			return SFSWire.Message ("op", "setRoomVariables", "room", target.Id, "vars", vars);
		}
	}

	public class SetUserVariablesRequest : BaseRequest
	{
		private readonly ICollection<UserVariable> userVariables;

		public SetUserVariablesRequest (ICollection<UserVariable> userVariables)
		{
			this.userVariables = userVariables;
		}

		internal override SFSObject ToWire (SmartFox sender)
		{
			SFSArray vars = new SFSArray ();
			foreach (UserVariable v in userVariables) {
				vars.AddSFSArray (SFSWire.Pair (v.Name, v.Value));
			}
			return SFSWire.Message ("op", "setUserVariables", "vars", vars);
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

		internal override SFSObject ToWire (SmartFox sender)
		{
			Room target = targetRoom ?? sender.LastJoinedRoom;
			if (target == null) {
				return null;
			}
			SFSObject message = SFSWire.Message ("op", "objectMessage", "room", target.Id, "message", obj);
			if (recipients != null) {
				List<int> ids = new List<int> ();
				foreach (User u in recipients) {
					if (u != null) {
						ids.Add (u.Id);
					}
				}
				message.PutIntArray ("recipients", ids.ToArray ());
			}
			return message;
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

		internal override SFSObject ToWire (SmartFox sender)
		{
			return SFSWire.Message ("op", "privateMessage", "message", message, "recipient", recipientId, "data", parameters);
		}
	}
}

namespace Sfs2X.Requests.Buddylist
{
	public class InitBuddyListRequest : BaseRequest
	{
		internal override SFSObject ToWire (SmartFox sender)
		{
			return SFSWire.Message ("op", "initBuddyList");
		}
	}
}
