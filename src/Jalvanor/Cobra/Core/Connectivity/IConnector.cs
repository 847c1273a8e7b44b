/*
 * Declares the operations a transport connector performs: connecting and disconnecting, buddy
 * sync, joining, rejoining and leaving quickplay rooms, room and user variables, room membership
 * changes, and messages. Connect and SynchronizeBuddies take MultiplayerService success and error
 * handlers, and SetEventManager hands over the manager that receives events.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Connectivity
{
	/// <summary>
	/// The calls ConnectorManager forwards to a transport connector (see ConnectorBase).
	/// </summary>
	public interface IConnector
	{
		void SetEventManager(MultiplayerEventManager eventManager);
		void FixedUpdate();
		void Connect(bool asGuest, string username, CobraUser user, MultiplayerService.ConnectSuccessHandler success, MultiplayerService.ConnectErrorHandler error);
		bool IsConnected();
		bool IsMe(int id);
		void Disconnect();
		void SynchronizeBuddies(List<CobraBuddy> buddyList, MultiplayerService.ListBuddiesSuccessHandler success, MultiplayerService.ListBuddiesErrorHandler error);
		void JoinQuickplayRoom(string room, int players, bool roomMustExistAlready);
		void UpdateQuickplayRoom(CobraRoom room, string roomName, int players);
		void RejoinQuickplayRoom(int room, int previousPlayerId);
		void SetRoomVariables(CobraObject data);
		/// <summary>
		/// This overload names the target room by id; the overload above takes no room.
		/// </summary>
		void SetRoomVariables(CobraObject data, int roomId);
		bool ContainsRoomVariable(int roomId, string key);
		object GetRoomVariable(int roomId, string key);
		void LeaveQuickplayRoom(CobraRoom room);
		void AddAIPlayer(CobraRoom room, CobraPlayer player);
		void AddInvitee(CobraRoom room, CobraBuddy invitee);
		void DeclineInvitation(CobraBuddy buddy, CobraInvitation2 invitation, string reason);
		void ReplacePlayer(CobraRoom room, CobraPlayer oldPlayer, CobraPlayer newPlayer);
		void UpdatePlayerPauseStatus(CobraRoom room, CobraPlayer player, bool pauseStatus);
		void SetUserVariables(CobraObject data);
		object GetUserVariable(int userId, string key);
		void SendMessageToRoom(CobraRoom room, CobraObject data, bool receiveOnThisClient);
		void SendMessageToUsers(CobraRoom room, List<CobraPlayer> recipients, CobraObject data);
		/// <summary>
		/// Unlike the two sends above, this one addresses a user by cobra player id and carries a
		/// message string beside the data.
		/// </summary>
		void SendMessageToUser(int cobraPlayerId, string message, CobraObject data);
	}
}
