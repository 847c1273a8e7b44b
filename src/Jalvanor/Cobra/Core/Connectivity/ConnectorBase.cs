/*
 * Abstract base for network connectors: it keeps the Services object passed to the constructor and
 * an event manager supplied later through SetEventManager, and leaves every multiplayer operation
 * abstract. A subclass can reach both fields, but eventManager stays null until SetEventManager is
 * called, so a subclass should not depend on it inside its own constructor. Results of Connect and
 * SynchronizeBuddies come back through the MultiplayerService handler delegates rather than as
 * return values.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Connectivity
{
	public abstract class ConnectorBase : IConnector
	{
		protected Services services;
		/// <summary>
		/// Null from construction until SetEventManager runs; ConnectorManager sets it right after
		/// creating its connector and before handing that connector out.
		/// </summary>
		protected MultiplayerEventManager eventManager;
	
		public ConnectorBase(Services services)
		{
			this.services = services;
		}
	
		/// <summary>
		/// Replaces any earlier manager with no check, so calling it again redirects where later
		/// events go.
		/// </summary>
		public void SetEventManager(MultiplayerEventManager eventManager)
		{
			this.eventManager = eventManager;
		}
	
		public abstract void FixedUpdate();
		/// <summary>
		/// Returns nothing; success or failure is reported only by invoking one of the two
		/// handlers.
		/// </summary>
		public abstract void Connect(bool asGuest, string username, CobraUser user, MultiplayerService.ConnectSuccessHandler success, MultiplayerService.ConnectErrorHandler error);
		public abstract bool IsConnected();
		public abstract bool IsMe(int id);
		public abstract void Disconnect();
		/// <summary>
		/// Like Connect, the outcome reaches the caller only through the success or error handler.
		/// </summary>
		public abstract void SynchronizeBuddies(List<CobraBuddy> buddyList, MultiplayerService.ListBuddiesSuccessHandler success, MultiplayerService.ListBuddiesErrorHandler error);
		public abstract void JoinQuickplayRoom(string room, int players, bool roomMustExistAlready);
		public abstract void UpdateQuickplayRoom(CobraRoom room, string roomName, int players);
		public abstract void RejoinQuickplayRoom(int room, int previousPlayerId);
		public abstract void SetRoomVariables(CobraObject data);
		public abstract void SetRoomVariables(CobraObject data, int roomId);
		public abstract bool ContainsRoomVariable(int roomId, string key);
		public abstract object GetRoomVariable(int roomId, string key);
		public abstract void LeaveQuickplayRoom(CobraRoom room);
		public abstract void AddAIPlayer(CobraRoom room, CobraPlayer player);
		public abstract void AddInvitee(CobraRoom room, CobraBuddy invitee);
		public abstract void DeclineInvitation(CobraBuddy buddy, CobraInvitation2 invitation, string reason);
		public abstract void ReplacePlayer(CobraRoom room, CobraPlayer oldPlayer, CobraPlayer newPlayer);
		public abstract void UpdatePlayerPauseStatus(CobraRoom room, CobraPlayer player, bool pauseStatus);
		public abstract void SetUserVariables(CobraObject data);
		public abstract object GetUserVariable(int userId, string key);
		/// <summary>
		/// receiveOnThisClient lets the sender opt in to getting its own room message back.
		/// </summary>
		public abstract void SendMessageToRoom(CobraRoom room, CobraObject data, bool receiveOnThisClient);
		public abstract void SendMessageToUsers(CobraRoom room, List<CobraPlayer> recipients, CobraObject data);
		public abstract void SendMessageToUser(int cobraPlayerId, string message, CobraObject data);
	}
}
