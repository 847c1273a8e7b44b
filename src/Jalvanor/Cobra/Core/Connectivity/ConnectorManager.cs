/*
 * Routes every multiplayer request to one connector that is chosen and created lazily by
 * GetConnector, and logs most calls through Services first. The selection depends only on
 * UseInternet, so that flag must be set before any forwarding call. Otherwise GetConnector throws
 * a ServiceException, which reaches the caller from Connect, Disconnect and the room and message
 * methods. IsConnected and IsMe catch every exception and return false instead. FixedUpdate
 * forwards the per-frame tick only when at least one connectivity flag is set, so it can run every
 * frame before setup without throwing.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Connectivity.Impl;
using System.Collections.Generic;

namespace JalvaNor.Cobra.Core.Connectivity
{
	public class ConnectorManager
	{
		private Services services;
		private bool useInternet;
		/// <summary>
		/// useWifi and useBluetooth are read only by the FixedUpdate guard; GetConnector ignores
		/// them when it picks a connector.
		/// </summary>
		private bool useWifi;
		private bool useBluetooth;
		
		/// <summary>
		/// Created on the first GetConnector call while useInternet is true and reused after that,
		/// even if the flag is later turned off and back on.
		/// </summary>
		private IConnector internetConnector;
		private MultiplayerEventManager eventManager;
		
		public ConnectorManager(Services services, MultiplayerEventManager eventManager)
		{
			this.services = services;
			this.eventManager = eventManager;
		}
		
		public bool UseInternet {
			get {
				return useInternet;
			}
			set {
				useInternet = value;
			}
		}
		
		public bool UseWifi {
			get {
				return useWifi;
			}
			set {
				useWifi = value;
			}
		}
		
		public bool UseBluetooth {
			get {
				return useBluetooth;
			}
			set {
				useBluetooth = value;
			}
		}
		
		public void FixedUpdate() {
			// If no flag is set, the tick is skipped entirely, so nothing reaches GetConnector and
			// its exception.
			if (useInternet || useWifi || useBluetooth)
			{
				GetConnector().FixedUpdate();
			}
		}
		
		/// <summary>
		/// Unlike IsConnected, this lets the ServiceException from GetConnector escape to the
		/// caller, so a missing connectivity choice shows up as an exception rather than through
		/// the error handler.
		/// </summary>
		public void Connect(bool asGuest, string username, CobraUser user, MultiplayerService.ConnectSuccessHandler success, MultiplayerService.ConnectErrorHandler error) {
			services.Log("ConnectManager: Connect");
			GetConnector().Connect(asGuest, username, user, success, error);
		}
		
		public void SynchronizeBuddies(List<CobraBuddy> buddyList, MultiplayerService.ListBuddiesSuccessHandler success, MultiplayerService.ListBuddiesErrorHandler error)
		{
			services.Log("ConnectManager: SynchronizeBuddies");
			GetConnector().SynchronizeBuddies(buddyList, success, error);
		}
		
		public bool IsConnected() {
			services.Log("ConnectManager: IsConnected");
			bool result;
			// The catch covers the "no connectivity type" exception as well as connector failures,
			// so callers get false before any setup.
			try
			{
				result = GetConnector().IsConnected();
			}
			catch (System.Exception)
			{
				result = false;
			}
			return result;
		}
		
		public bool IsMe(int id) {
			services.Log("ConnectManager: IsMe: " + id);
			bool result;
			// Same pattern as IsConnected: any failure means "not me" rather than an exception.
			try
			{
				result = GetConnector().IsMe(id);
			}
			catch (System.Exception)
			{
				result = false;
			}
			return result;
		}
		
		public void Disconnect() {
			services.Log("ConnectManager: Disconnect");
			GetConnector().Disconnect();
		}
		
		public void JoinQuickplayRoom(string room, int players, bool roomMustExistAlready) {
			services.Log("ConnectManager: JoinQuickplayRoom: " + room + ", " + players);
			GetConnector().JoinQuickplayRoom(room, players, roomMustExistAlready);
		}
		
		public void UpdateQuickplayRoom(CobraRoom room, string roomName, int numPlayers) {
			services.Log("ConnectManager: UpdateQuickplayRoom");
			GetConnector().UpdateQuickplayRoom(room, roomName, numPlayers);
		}
		
		public void RejoinQuickplayRoom(int room, int previousPlayerId) {
			services.Log("ConnectManager: RejoinQuickplayRoom");
			GetConnector().RejoinQuickplayRoom(room, previousPlayerId);
		}
		
		public void SetRoomVariables(CobraObject data)
		{
			services.Log("ConnectManager: SetRoomVariables");
			GetConnector().SetRoomVariables(data);
		}
		
		public void SetRoomVariables(CobraObject data, int roomId)
		{
			services.Log("ConnectManager: SetRoomVariables");
			GetConnector().SetRoomVariables(data, roomId);
		}
		
		public bool ContainsRoomVariable(int roomId, string key)
		{
			services.Log("ConnectManager: ContainsRoomVariable: " + key + " from room: " + roomId);
			// Not wrapped in a try block, so a missing connectivity choice throws here, unlike
			// IsConnected.
			return GetConnector().ContainsRoomVariable(roomId, key);
		}
		
		public object GetRoomVariable(int roomId, string key)
		{
			services.Log("ConnectManager: GetRoomVariable: " + key + " from room: " + roomId);
			return GetConnector().GetRoomVariable(roomId, key);
		}
		
		public void LeaveQuickplayRoom(CobraRoom room) {
			services.Log("ConnectManager: LeaveQuickplayRoom");
			GetConnector().LeaveQuickplayRoom(room);
		}
		
		public void AddAIPlayer(CobraRoom room, CobraPlayer player) {
			services.Log("ConnectManager: AddAIPlayer");
			GetConnector().AddAIPlayer(room, player);
		}
		
		public void AddInvitee(CobraRoom room, CobraBuddy player) {
			services.Log("ConnectManager: AddInvitee");
			GetConnector().AddInvitee(room, player);
		}
		
		public void DeclineInvitation(CobraBuddy buddy, CobraInvitation2 invitation, string reason) {
			services.Log("ConnectManager: DeclineInvitation");
			GetConnector().DeclineInvitation(buddy, invitation, reason);
		}
		
		public void ReplacePlayer(CobraRoom room, CobraPlayer oldPlayer, CobraPlayer newPlayer) {
			services.Log("ConnectManager: ReplacePlayer");
			GetConnector().ReplacePlayer(room, oldPlayer, newPlayer);
		}
		
		public void UpdatePlayerPauseStatus(CobraRoom room, CobraPlayer player, bool pauseStatus) {
			services.Log("ConnectManager: UpdatePlayerPauseStatus");
			GetConnector().UpdatePlayerPauseStatus(room, player, pauseStatus);
		}
		
		public void SetUserVariables(CobraObject data) {
			services.Log("ConnectManager: SetUserVariables");
			GetConnector().SetUserVariables(data);
		}
		
		public object GetUserVariable(int userId, string key)
		{
			// The only forwarder without a log line; it throws the same way when UseInternet is
			// false.
			return GetConnector().GetUserVariable(userId, key);
		}
		
		public void SendMessageToRoom(CobraRoom room, CobraObject data, bool receiveOnThisClient) {
			services.Log("ConnectManager: SendMessageToRoom: " + room);
			GetConnector().SendMessageToRoom(room, data, receiveOnThisClient);
		}
		
		public void SendMessageToUsers(CobraRoom room, List<CobraPlayer> recipients, CobraObject data) {
			services.Log("ConnectManager: SendMessageToUsers: " + room);
			GetConnector().SendMessageToUsers(room, recipients, data);
		}
		
		public void SendMessageToUser(int cobraPlayerId, string message, CobraObject data) {
			// The message text goes into the log, so the log grows with the size of each message.
			services.Log("ConnectManager: SendMessageToUser: " + cobraPlayerId + ", message: "+message);
			GetConnector().SendMessageToUser(cobraPlayerId, message, data);
		}
		
		/// <summary>
		/// Creates the connector and attaches the event manager before returning it for the first
		/// time, so the connector never runs without one.
		/// </summary>
		private IConnector GetConnector()
		{
			if (useInternet)
			{
				if (internetConnector == null)
				{
					internetConnector = new SFSConnector(services);
					internetConnector.SetEventManager(eventManager);
				}
				return internetConnector;
			}
			else
			{
				// Reached whenever UseInternet is false, even when UseWifi or UseBluetooth is
				// true.
				throw new ServiceException(ServiceError.UNEXPECTED_ERROR, "No connectivity type (internet, wifi, bluetooth) chosen.");
			}
		}
	}
}
