/*
 * Adapts the SmartFox client to the ConnectorBase contract, turning outgoing calls into login,
 * extension, room-variable, user-variable and message requests, and turning incoming SmartFox
 * events into Cobra rooms, players and buddies that are passed on to eventManager. Connecting is a
 * chain of callbacks: Connect opens the socket, OnConnection logs in with a serialized username,
 * OnLogin asks for the buddy list, and OnBuddyInited finally reports success. The rooms and
 * players dictionaries cache wrappers by SmartFox id, so repeated events hand out the same
 * CobraRoom and CobraPlayer instances. Quickplay rooms keep their seat order and AI players in the
 * room variables "playerOrder" and "aiPlayers", which getCobraRoom reads to rebuild each room's
 * player list.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Requests.Buddylist;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using static JalvaNor.Cobra.Core.Service.MultiplayerService;

using CobraInvitation = JalvaNor.Cobra.Core.Model.CobraInvitation2;

namespace JalvaNor.Cobra.Core.Connectivity.Impl
{
	public class SFSConnector : ConnectorBase
	{
		/// <summary>
		/// CobraRoom wrappers keyed by SmartFox room id. getCobraRoom updates an existing entry
		/// instead of replacing it, so listeners keep one instance across events. Connect replaces
		/// the dictionary with an empty one.
		/// </summary>
		private Dictionary<int, CobraRoom> rooms = new Dictionary<int, CobraRoom>();
		/// <summary>
		/// CobraPlayer wrappers keyed by id, for human users (their SmartFox user id) and AI
		/// players (the "id" in their data object). Entries are added by getCobraPlayer,
		/// AddAIPlayer and ReplacePlayer and are not removed; only Connect swaps in an empty
		/// dictionary.
		/// </summary>
		private Dictionary<int, CobraPlayer> players = new Dictionary<int, CobraPlayer>();
		private SmartFox smartFox;
		/// <summary>
		/// Stored by Connect. The success handler is called from OnBuddyInited; the error handler
		/// from a failed OnConnection or from OnLoginError.
		/// </summary>
		private ConnectSuccessHandler connectSuccessHandler;
		private ConnectErrorHandler connectErrorHandler;
		/// <summary>
		/// Together with displayname and user, this decides the login name built by
		/// SerializeUsername and the nickname sent by JoinQuickplayRoom.
		/// </summary>
		private bool asGuest;
		private string displayname;
		private CobraUser user;
		/// <summary>
		/// Separates the key from the display name inside the SmartFox login name.
		/// DeserializeUsername cuts at its first occurrence, so a key containing it would split the
		/// name in the wrong place.
		/// </summary>
		private string delimiter = "__)<%°)s[__";
		/// <summary>
		/// State of the single pending SynchronizeBuddies call. A second call before the server
		/// replies overwrites it. The handlers are cleared after a reply, but cobraBuddyList is
		/// kept for GetCobraBuddy.
		/// </summary>
		private ListBuddiesSuccessHandler buddySuccessHandler;
		private ListBuddiesErrorHandler buddyErrorHandler;
		private List<CobraBuddy> cobraBuddyList;

		/// <summary>
		/// Calling Init here makes smartFox non-null from construction on, so IsConnected,
		/// FixedUpdate and the other methods can be used before Connect.
		/// </summary>
		public SFSConnector (Services services): base(services)
		{
			Init ();
		}

		/// <summary>
		/// Creates a fresh SmartFox client and subscribes every handler of this class to it.
		/// Connect calls it again, so each connection gets a new client with its own listeners, and
		/// the old client object is simply dropped from the field.
		/// </summary>
		private void Init ()
		{
			smartFox = new SmartFox ();
			smartFox.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
			smartFox.AddEventListener(SFSEvent.HANDSHAKE, OnHandshake);
			smartFox.AddEventListener (SFSEvent.CONNECTION, OnConnection);
			smartFox.AddEventListener (SFSEvent.CONNECTION_LOST, OnConnectionLost);
			smartFox.AddEventListener (SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			smartFox.AddEventListener (SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			smartFox.AddEventListener (SFSEvent.LOGIN, OnLogin);
			smartFox.AddEventListener (SFSEvent.LOGIN_ERROR, OnLoginError);
			smartFox.AddEventListener (SFSEvent.ROOM_ADD, OnRoomCreated);
			smartFox.AddEventListener (SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);
			smartFox.AddEventListener (SFSEvent.ROOM_JOIN, OnRoomJoined);
			smartFox.AddEventListener (SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
			smartFox.AddEventListener (SFSEvent.ROOM_REMOVE, OnRoomRemoved);
			smartFox.AddEventListener (SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
			smartFox.AddEventListener(SFSEvent.USER_COUNT_CHANGE, OnUserCountChanged);
			smartFox.AddEventListener (SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
			smartFox.AddEventListener (SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
			smartFox.AddEventListener (SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_LIST_INIT, OnBuddyInited);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_ADD, OnBuddyAdded);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_REMOVE, OnBuddyRemoved);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, OnBuddyOnlineStateUpdate);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, OnBuddyVarsUpdate);
			smartFox.AddEventListener (SFSBuddyEvent.BUDDY_ERROR, OnBuddyError);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			smartFox.AddEventListener(SFSEvent.OBJECT_MESSAGE, OnObjectMessage);
			smartFox.AddEventListener (SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
		}

		/// <summary>
		/// Pumps the SmartFox event queue each tick. ProcessEvents is where the On... handlers
		/// below are called, so they run on the caller of FixedUpdate.
		/// </summary>
		public override void FixedUpdate ()
		{
			if (smartFox != null) {
				smartFox.ProcessEvents ();
			}
		}

		/// <summary>
		/// Builds an UNEXPECTED_ERROR ServiceException whose message is the event's string form. It
		/// copies "errorMessage" and "errorCode" into Exception.Data when the event carries them.
		/// Connection, login and buddy-sync failures all use it, so error handlers always find
		/// codes under the same Data keys.
		/// </summary>
		private ServiceException WrapSFSEvent (BaseEvent e)
		{
			ServiceException error = new ServiceException (ServiceError.UNEXPECTED_ERROR, e.ToString ());

			if (e.Params != null) {
				if (e.Params.Contains ("errorMessage")) {
					error.Data.Add ("errorMessage", e.Params ["errorMessage"]);
				}

				if (e.Params.Contains ("errorCode")) {
					error.Data.Add ("errorCode", e.Params ["errorCode"]);
				}
			}

			return error;
		}

		private void OnSocketError (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnSocketError: " + evt);
		}

		private void OnHandshake (BaseEvent evt)
		{
			
		}

		/// <summary>
		/// Resets the cached state, records the identity and handlers, and starts a non-blocking
		/// connect. The outcome arrives later through OnConnection and not as a return value.
		/// </summary>
		public override void Connect (bool asGuest, string displayname, CobraUser user, ConnectSuccessHandler success, ConnectErrorHandler error)
		{
			Init ();
			rooms = new Dictionary<int, CobraRoom> ();
			players = new Dictionary<int, CobraPlayer> ();
			// Resets the static CobraPlayer.aiPlayerId to -1 together with the caches, so nothing
			// from an earlier session carries over.
			CobraPlayer.aiPlayerId = -1;

			try {
				this.asGuest = asGuest;
				this.displayname = displayname;
				this.user = user;
			
				// A missing host is raised as an exception instead of going to the error handler.
				// It is caught below, logged, wrapped by services.Invoker and rethrown to the
				// caller of Connect.
				if (services.ApplicationInfo.SFSHost == null) {
					throw new ServiceException (ServiceError.UNEXPECTED_ERROR, "SFSHost is null in ApplicationInfo");
				}
			
				this.connectSuccessHandler = success;
				this.connectErrorHandler = error;

				smartFox.Connect (services.ApplicationInfo.SFSHost, services.ApplicationInfo.SFSPort);
			} catch (Exception e) {
				services.Log ("SFSConnector: Connect: Unexpected error: " + e);
				throw services.Invoker.WrapServiceException (e);
			}
		}

		/// <summary>
		/// Listeners are removed before disconnecting, so events raised by this disconnect do not
		/// reach eventManager. The next Connect reinstalls them through Init.
		/// </summary>
		public override void Disconnect ()
		{
			smartFox.RemoveAllEventListeners ();
			smartFox.Disconnect ();
		}

		public override bool IsConnected ()
		{
			return smartFox.IsConnected;
		}

		/// <summary>
		/// MySelf is null before login; the resulting exception is caught, so any id yields false
		/// while not logged in.
		/// </summary>
		public override bool IsMe (int id)
		{
			try {
				return smartFox.MySelf.Id == id;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Builds the login name as key + delimiter + display name. A guest gets a new random Guid
		/// as key each time, plus the displayname field. A logged-in user uses user.Key and
		/// Username, and the profile's "display-name" replaces Username when GetString succeeds. If
		/// it throws, Username is kept. Example: key "k1" and display name "Ann" give "k1", then
		/// the delimiter, then "Ann".
		/// </summary>
		private string SerializeUsername ()
		{
			string displayname = this.displayname;
			string key = Guid.NewGuid ().ToString ();

			if (this.user != null) {
				displayname = this.user.Username;
				key = this.user.Key;

				try {
					displayname = user.ProfileData.GetString("display-name");
				} catch (Exception) {
				}
			}

			return key + delimiter + displayname;
		}

		/// <summary>
		/// Returns everything after the first delimiter. If the delimiter is missing, IndexOf gives
		/// -1 and the start index becomes delimiter.Length - 1. That drops that many leading
		/// characters, and Substring throws if the name is shorter than that.
		/// </summary>
		private string DeserializeUsername (string username)
		{
			return username.Substring (username.IndexOf (delimiter) + delimiter.Length);
		}
		
		/// <summary>
		/// Second step of Connect. On success it logs in with the serialized name and an empty
		/// password, passing SFSPlatform as the LoginRequest zone name. On failure it reports the
		/// wrapped event to the Connect error handler.
		/// </summary>
		private void OnConnection (BaseEvent evt)
		{
			bool success = (bool) evt.Params ["success"];
			
			if (success) {
				string username = this.SerializeUsername();
				
				smartFox.Send (new LoginRequest (username, string.Empty, services.ApplicationInfo.SFSPlatform));
			} else {
				services.Log ("SFSConnector: OnConnection: failed");
				connectErrorHandler (services, WrapSFSEvent (evt));
			}
		}
		
		private void OnConnectionLost (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnConnectionLost: " + evt);
			// The "reason" parameter is cast to string and forwarded as given.
			eventManager.DispatchConnectionLost ((string) evt.Params ["reason"]);
		}
		
		private void OnConnectionRetry (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnConnectionRetry: " + evt);
			eventManager.DispatchConnectionRetry ();
		}
		
		private void OnConnectionResume (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnConnectionResume: " + evt);
			eventManager.DispatchConnectionResume ();
		}
		
		/// <summary>
		/// Login alone does not complete Connect. It asks for the buddy list, and Connect's success
		/// is reported only when that list is initialised in OnBuddyInited.
		/// </summary>
		private void OnLogin (BaseEvent evt)
		{
			smartFox.Send (new InitBuddyListRequest ());
		}
		
		private void OnLoginError (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnLoginError: " + evt);
			connectErrorHandler (services, WrapSFSEvent (evt));
		}

		/// <summary>
		/// Sends the keys of the given buddies, in list order, as the "buddyList" string array to
		/// the "SyncBuddyList" extension. An empty list sends an empty array. The reply comes back
		/// as a BUDDY_LIST_SYNC_SUCCESS, BUDDY_LIST_SYNC_ERROR or BUDDY_LIST_NOT_INITIALIZED
		/// command in OnExtensionResponse, which calls the handlers stored here.
		/// </summary>
		public override void SynchronizeBuddies (List<CobraBuddy> buddyList, ListBuddiesSuccessHandler success, ListBuddiesErrorHandler error)
		{
			ISFSObject data = new SFSObject ();
			string[] usernames = new string[buddyList.Count];
			int i = 0;
			
			foreach (CobraBuddy buddy in buddyList) {
				usernames [i] = buddy.Key;
				i++;
			}
			
			data.PutUtfStringArray ("buddyList", usernames);
			this.buddySuccessHandler = success;
			this.buddyErrorHandler = error;
			cobraBuddyList = buddyList;
			smartFox.Send (new ExtensionRequest ("SyncBuddyList", data));
		}
		
		/// <summary>
		/// Last step of Connect. It fires the success handler each time BUDDY_LIST_INIT arrives.
		/// </summary>
		private void OnBuddyInited (BaseEvent evt)
		{ 
			connectSuccessHandler (services);
		}
		
		private void OnBuddyAdded (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnBuddyAdded");
		}
		
		private void OnBuddyRemoved (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnBuddyRemoved");
		}
		
		private void OnBuddyVarsUpdate (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnBuddyVarsUpdate");
		}
		
		private void OnBuddyOnlineStateUpdate (BaseEvent evt)
		{ 
			services.Log ("SFSConnector: OnBuddyOnlineStateUpdate");
		}
		
		/// <summary>
		/// Buddy errors are only logged. buddyErrorHandler is invoked only from the extension
		/// replies to SynchronizeBuddies.
		/// </summary>
		private void OnBuddyError (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnBuddyError");
		}
		
		/// <summary>
		/// Routes server extension replies by their "cmd" string. Unknown commands are logged as
		/// warnings. Any exception from a command handler, for example a missing key in the
		/// payload, is logged here, so it does not propagate out of ProcessEvents.
		/// </summary>
		private void OnExtensionResponse (BaseEvent evt)
		{
			services.Log("SFSConnector: OnExtensionResponse");
			
			try {
			
				string cmd = (string) evt.Params ["cmd"];
			
				services.Log ("SFSConnector: OnExtensionResponse, cmd: " + cmd);
				
				if (cmd == "BUDDY_LIST_SYNC_SUCCESS") {
					OnBuddyListSyncSuccess (evt);
				} else if (cmd == "BUDDY_LIST_SYNC_ERROR") {
					OnBuddyListSyncError (evt);
				} else if (cmd == "BUDDY_LIST_NOT_INITIALIZED") {
					OnBuddyListNotInitialized (evt);
				} else if (cmd == "USER_ENTER_QUICKPLAY_ROOM") {
					OnUserEnterQuickplayRoom (evt);
				} else if (cmd == "USER_REENTER_QUICKPLAY_ROOM") {
					OnUserReenterQuickplayRoom (evt);
				} else if (cmd == "USER_EXIT_QUICKPLAY_ROOM") {
					OnUserExitQuickplayRoom (evt);
				} else if (cmd == "QUICKPLAY_ROOM_COMPLETE") {
					OnQuickplayRoomComplete (evt);
				} else if (cmd == "JOIN_QUICKPLAY_ROOM_ERROR") {
					OnJoinQuickplayRoomError (evt);
				} else if (cmd == "REJOIN_QUICKPLAY_ROOM_ERROR") {
					OnRejoinQuickplayRoomError (evt);
				} else if (cmd == "INVITEE_ADDED") {
					OnInviteeAdded (evt);
				} else if (cmd == "INVITATION_DECLINED") {
					OnInvitationDeclined (evt);
				} else if (cmd == "MASTER_CHANGE") {
					OnMasterChange (evt);
				} else if (cmd == "USER_PAUSE_CHANGE") {
					OnPlayerPauseChanged (evt);
				} else {
					services.LogWarning("COMMAND '" + cmd + "' UNKNOWN");
				}
			} catch (Exception ex) {
				services.LogException(ex);
			}
		}
		
		/// <summary>
		/// Walks SmartFox's buddy list through UpdateOnlineStatus, then reports the same list
		/// object that was passed to SynchronizeBuddies. The handlers are cleared afterwards so the
		/// next sync starts clean.
		/// </summary>
		private void OnBuddyListSyncSuccess (BaseEvent evt)
		{
			List<Buddy> buddyList = smartFox.BuddyManager.BuddyList;
			
			foreach (SFSBuddy buddy in buddyList) {
				UpdateOnlineStatus (buddy);
			}

			buddySuccessHandler (services, cobraBuddyList);
			buddySuccessHandler = null;
			buddyErrorHandler = null;
		}
		
		/// <summary>
		/// Requires a pending SynchronizeBuddies call. Without one, buddyErrorHandler is null and
		/// invoking it throws, which OnExtensionResponse logs.
		/// </summary>
		private void OnBuddyListNotInitialized (BaseEvent evt)
		{
			buddyErrorHandler (services, WrapSFSEvent (evt));
			buddySuccessHandler = null;
			buddyErrorHandler = null;
		}
		
		/// <summary>
		/// Same contract as OnBuddyListNotInitialized: it reports the wrapped event through the
		/// stored error handler and then clears both handlers.
		/// </summary>
		private void OnBuddyListSyncError (BaseEvent evt)
		{
			buddyErrorHandler (services, WrapSFSEvent (evt));
			buddySuccessHandler = null;
			buddyErrorHandler = null;
		}
		
		/// <summary>
		/// Sends the "JoinQuickplayRoom" extension with the application key, room name, requested
		/// player count and the roomMustExistAlready flag. A guest is named by its display name and
		/// sends no userData. A logged-in user sends CurrentUser's username plus its full
		/// serialized data.
		/// </summary>
		public override void JoinQuickplayRoom (string room, int players, bool roomMustExistAlready)
		{
			ISFSObject param = new SFSObject ();
			param.PutUtfString ("application", services.applicationKey);
			param.PutUtfString ("room", room);
			param.PutUtfString ("nickname", (asGuest ? this.displayname : services.CurrentUser.Username));
			param.PutBool ("roomMustExistAlready", roomMustExistAlready);
			param.PutInt ("players", players);
			if(!asGuest) param.PutSFSObject ("userData", CobraObjectToSfsObject (services.CurrentUser.ToCobraObject ()));
			
			smartFox.Send (new ExtensionRequest ("JoinQuickplayRoom", param));
		}

		/// <summary>
		/// Sends the room id with the new player count and name. The keys are "room-id",
		/// "new-players" and "new-room-name".
		/// </summary>
		public override void UpdateQuickplayRoom (CobraRoom room, string roomName, int numPlayers)
		{
			ISFSObject param = new SFSObject ();
			param.PutInt ("room-id", room.Id);
			param.PutInt ("new-players", numPlayers);
			param.PutUtfString ("new-room-name", roomName);
			
			smartFox.Send (new ExtensionRequest ("UpdateQuickplayRoom", param));
		}
		
		/// <summary>
		/// Sends the room id and the player id held before the reconnect to the
		/// "RejoinQuickplayRoom" extension.
		/// </summary>
		public override void RejoinQuickplayRoom (int room, int previousPlayerId)
		{
			ISFSObject param = new SFSObject ();
			param.PutInt ("room-id", room);
			param.PutInt ("player-id", previousPlayerId);
			
			smartFox.Send (new ExtensionRequest ("RejoinQuickplayRoom", param));
		}
		
		/// <summary>
		/// No room is passed to SetRoomVariablesRequest, so SmartFox applies the variables to the
		/// room this client joined last.
		/// </summary>
		public override void SetRoomVariables (CobraObject data)
		{
			smartFox.Send (new SetRoomVariablesRequest (CobraObjectToRoomVariables (data)));
		}

		public override void SetRoomVariables (CobraObject vars, int roomId)
		{
		}
		
		/// <summary>
		/// Looks the room up among rooms known to this client. An unknown id returns null from
		/// GetRoomById and the ContainsVariable call then throws.
		/// </summary>
		public override bool ContainsRoomVariable (int roomId, string key)
		{
			Room room = smartFox.GetRoomById(roomId);
			return room.ContainsVariable(key);
		}
		
		/// <summary>
		/// Converts SmartFox values back to Cobra types. An SFSArray becomes a CobraObject[] whose
		/// elements must all be SFSObjects. An SFSObject becomes a CobraObject, and other values
		/// are returned as stored. A missing variable returns null.
		/// </summary>
		public override object GetRoomVariable (int roomId, string key)
		{
			Room room = smartFox.GetRoomById(roomId);
			
			RoomVariable variable = room.GetVariable (key);
			
			if (variable != null) {
				if (variable.Value is SFSArray) {
					return SfsArrayToCobraObjectArray ((SFSArray) variable.Value);
				} else if (variable.Value is SFSObject) {
					return SfsObjectToCobraObject ((SFSObject) variable.Value);
				} else {
					return variable.Value;
				}
			}
			
			return null;
		}

		/// <summary>
		/// This extension takes the room id under the key "room", while the other room requests
		/// here use "room-id".
		/// </summary>
		public override void LeaveQuickplayRoom (CobraRoom room)
		{
			ISFSObject param = new SFSObject ();

			param.PutInt ("room", room.Id);
			
			smartFox.Send (new ExtensionRequest ("LeaveQuickplayRoom", param));
		}
		
		/// <summary>
		/// Registers the AI player locally, appends its id to "playerOrder" and its data to
		/// "aiPlayers", and sends both with "addedAiPlayer" set to its id. OnRoomVariablesUpdate
		/// picks up "addedAiPlayer" and raises AIPlayerAdded instead of a generic update. Both
		/// variables must already exist on the room, and players.Add throws if the id is already
		/// cached.
		/// </summary>
		public override void AddAIPlayer (CobraRoom room, CobraPlayer player)
		{
			Room sfsroom = smartFox.GetRoomById (room.Id);
			
			players.Add (player.Id(), player);
			
			ISFSArray playerOrderData = sfsroom.GetVariable ("playerOrder").GetSFSArrayValue ();
			playerOrderData.AddInt (player.Id ());
		
			ISFSArray aiPlayersData = sfsroom.GetVariable ("aiPlayers").GetSFSArrayValue ();
			aiPlayersData.AddSFSObject (CobraObjectToSfsObject (player.ToCobraObject())); 
			
			List<RoomVariable> roomVars = new List<RoomVariable>();
			
			RoomVariable roomVar1 = new SFSRoomVariable ("playerOrder", playerOrderData);
			roomVars.Add(roomVar1);
			
			RoomVariable roomVar2 = new SFSRoomVariable ("aiPlayers", aiPlayersData);
			roomVars.Add(roomVar2);
			
			RoomVariable roomVar3 = new SFSRoomVariable ("addedAiPlayer", player.Id());
			roomVars.Add(roomVar3);
			
			smartFox.Send (new SetRoomVariablesRequest (roomVars));
		}
		
		/// <summary>
		/// Sends the room id and the invitee's data. OnInviteeAdded reads the same "room-id" and
		/// "invitee" keys from the INVITEE_ADDED command.
		/// </summary>
		public override void AddInvitee (CobraRoom room, CobraBuddy invitee)
		{
			ISFSObject param = new SFSObject ();
			param.PutInt ("room-id", room.Id);
			param.PutSFSObject ("invitee", CobraObjectToSfsObject (invitee.ToCobraObject())); 
			
			smartFox.Send (new ExtensionRequest ("AddInvitee", param));
		}
		
		/// <summary>
		/// The "room-id", "reason" and "buddy" keys sent here match the ones OnInvitationDeclined
		/// reads from INVITATION_DECLINED.
		/// </summary>
		public override void DeclineInvitation (CobraBuddy buddy, CobraInvitation invitation, string reason)
		{
			ISFSObject param = new SFSObject ();
			
			param.PutInt ("room-id", invitation.RoomId);
			param.PutUtfString ("reason", reason);
			param.PutSFSObject ("buddy", CobraObjectToSfsObject (buddy.ToCobraObject ()));
			
			smartFox.Send (new ExtensionRequest ("DeclineInvitation", param));
		}
		
		/// <summary>
		/// Swaps oldPlayer for newPlayer in the same seat and publishes the result as room
		/// variables. Example: playerOrder [3,7,9] with old 7 and new 12 becomes [3,12,9]. An id
		/// that is not present leaves the order unchanged. The old player is sent as a full data
		/// object so that OnRoomVariablesUpdate can rebuild it with getCobraPlayer even after it
		/// has left the lists.
		/// </summary>
		public override void ReplacePlayer (CobraRoom room, CobraPlayer oldPlayer, CobraPlayer newPlayer)
		{
			Room sfsroom = smartFox.GetRoomById (room.Id);
			
			// Unlike AddAIPlayer, an already cached id is tolerated, so a known player can be
			// swapped back in.
			if (!players.ContainsKey(newPlayer.Id()))
				players.Add (newPlayer.Id(), newPlayer);
			
			ISFSArray newPlayerOrderData = new SFSArray ();
			ISFSArray playerOrderData = sfsroom.GetVariable ("playerOrder").GetSFSArrayValue ();
			ISFSArray aiPlayersData = sfsroom.GetVariable ("aiPlayers").GetSFSArrayValue ();

			for (int i = 0; i < playerOrderData.Size(); i++) {
				int id = playerOrderData.GetInt (i);
				
				if (id == oldPlayer.Id()) {
					newPlayerOrderData.AddInt (newPlayer.Id ());
				} else {
					newPlayerOrderData.AddInt (id);
				}
			}
		
			

			// Only the first aiPlayers entry whose "id" matches the old player is removed; human
			// players have no entry there.
			if (oldPlayer.IsAI()) {
				int index = -1;
				for (int i = 0; i < aiPlayersData.Size (); i++) {
					ISFSObject aiPlayerData = aiPlayersData.GetSFSObject(i);
					if (aiPlayerData.GetInt("id") == oldPlayer.Id()) {
						index = i;
						break;
					}
				}
				if (index != -1) {
					aiPlayersData.RemoveElementAt(index);
				}
			}
		
			// Appending after the removal keeps aiPlayers consistent with the new playerOrder when
			// an AI replaces another AI.
			if (newPlayer.IsAI()) {
				aiPlayersData.AddSFSObject (CobraObjectToSfsObject (newPlayer.ToCobraObject()));
			}
			
			List<RoomVariable> roomVars = new List<RoomVariable>();
			
			RoomVariable roomVar1 = new SFSRoomVariable ("playerOrder", newPlayerOrderData);
			roomVars.Add(roomVar1);
			
			RoomVariable roomVar2 = new SFSRoomVariable ("aiPlayers", aiPlayersData);
			roomVars.Add(roomVar2);
			
			// "replaceNewPlayer" is the variable OnRoomVariablesUpdate watches for;
			// "replaceOldPlayer" is read only alongside it.
			RoomVariable roomVar3 = new SFSRoomVariable ("replaceOldPlayer", CobraObjectToSfsObject (oldPlayer.ToCobraObject ()));
			roomVars.Add(roomVar3);
			
			RoomVariable roomVar4 = new SFSRoomVariable ("replaceNewPlayer", newPlayer.Id ());
			roomVars.Add (roomVar4);
	
			smartFox.Send (new SetRoomVariablesRequest (roomVars));
		}
		
		/// <summary>
		/// OnPlayerPauseChanged handles the USER_PAUSE_CHANGE command, reading "pauseStatus" and a
		/// serialized "user".
		/// </summary>
		public override void UpdatePlayerPauseStatus (CobraRoom room, CobraPlayer player, bool pauseStatus)
		{
			ISFSObject data = new SFSObject ();
			data.PutBool ("pauseStatus", pauseStatus);
			data.PutInt ("roomId", room.Id);
			data.PutInt ("playerId", player.Id());
			
			smartFox.Send(new ExtensionRequest ("UpdatePlayerPauseStatus", data));
		}

		/// <summary>
		/// The "params" payload carries player counts plus the room, the entering user and the
		/// owner as serialized arrays rebuilt with FromSFSArray. getCobraRoom then prefers the
		/// client's live room with the same id and uses the counts given here.
		/// </summary>
		private void OnUserEnterQuickplayRoom (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserEnterQuickplayRoom");
			
			ISFSObject data = (ISFSObject) evt.Params["params"];
			int numPlayers = data.GetInt ("numPlayers");
			int numTotalPlayers = data.GetInt ("numTotalPlayers");
			Room sfsRoom = SFSRoom.FromSFSArray(data.GetSFSArray ("room"));
			User sfsUser = SFSUser.FromSFSArray(data.GetSFSArray ("user"));
			User owner = SFSUser.FromSFSArray(data.GetSFSArray ("owner"));
			CobraPlayer player = getCobraPlayer (sfsUser);
			
			services.Log ("SFSConnector: OnUserEnterQuickplayRoom: " + player + " connected, " + numPlayers + "/" + numTotalPlayers + " connected");
			eventManager.DispatchUserEnterQuickplayRoomHandler(getCobraRoom(sfsRoom, numPlayers, numTotalPlayers, owner), player);
		}
		
		/// <summary>
		/// Same payload as an enter, plus "playerId", which is passed through unchanged to the
		/// reenter listeners.
		/// </summary>
		private void OnUserReenterQuickplayRoom (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserReenterQuickplayRoom");
			
			ISFSObject data = (ISFSObject) evt.Params["params"];
			
			int playerId = data.GetInt ("playerId");
			int numPlayers = data.GetInt ("numPlayers");
			int numTotalPlayers = data.GetInt ("numTotalPlayers");
			Room sfsRoom = SFSRoom.FromSFSArray(data.GetSFSArray ("room"));
			User sfsUser = SFSUser.FromSFSArray(data.GetSFSArray ("user"));
			User owner = SFSUser.FromSFSArray(data.GetSFSArray ("owner"));
			
			eventManager.DispatchUserReenterQuickplayRoomHandler(getCobraRoom(sfsRoom, numPlayers, numTotalPlayers, owner), getCobraPlayer (sfsUser), playerId);
		}

		/// <summary>
		/// Rebuilds the room, removes the first player with the leaving user's id from room.Players
		/// if still listed, and then recalculates master and self. Any exception, including a null
		/// room from getCobraRoom, is logged and skips the dispatch.
		/// </summary>
		private void OnUserExitQuickplayRoom (BaseEvent evt)
		{
		try{
			ISFSObject data = (ISFSObject) evt.Params["params"];
			int numPlayers = data.GetInt ("numPlayers");
			int numTotalPlayers = data.GetInt ("numTotalPlayers");
			Room sfsRoom = SFSRoom.FromSFSArray(data.GetSFSArray ("room"));
			User sfsUser = SFSUser.FromSFSArray(data.GetSFSArray ("user"));
			User owner = SFSUser.FromSFSArray(data.GetSFSArray ("owner"));
			
			services.Log ("SFSConnector: OnExitUserQuickplayRoom: "  + sfsUser.Name + " disconnected, " + numPlayers + "/" + numTotalPlayers + " connected");
			
			CobraRoom cobraRoom = getCobraRoom (sfsRoom, numPlayers, numTotalPlayers, owner);
			CobraPlayer cobraPlayer = getCobraPlayer (sfsUser);
			
			int indexToBeRemoved = -1;
			
			int i = 0;
			foreach (CobraPlayer activeCobraPlayer in cobraRoom.Players) {
				if (activeCobraPlayer.Id() == cobraPlayer.Id()) {
					indexToBeRemoved = i;
					break;
				}
				i++;
			}
			
			if (indexToBeRemoved != -1 ) {
				cobraRoom.Players.RemoveAt(indexToBeRemoved);
				cobraRoom.UpdateMasterAndMe();
			}
			
			eventManager.DispatchUserExitQuickplayRoomHandler (cobraRoom, cobraPlayer);
			} catch (Exception e) {
				services.LogException(e);
			}
		}

		/// <summary>
		/// The payload has no entering user; only the counts, the room and the owner are used.
		/// </summary>
		private void OnQuickplayRoomComplete (BaseEvent evt)
		{
			ISFSObject data = (ISFSObject) evt.Params["params"];
			int numPlayers = data.GetInt ("numPlayers");
			int numTotalPlayers = data.GetInt ("numTotalPlayers");
			Room sfsRoom = SFSRoom.FromSFSArray(data.GetSFSArray ("room"));
			User owner = SFSUser.FromSFSArray(data.GetSFSArray ("owner"));
			
			services.Log ("SFSConnector: OnQuickplayRoomComplete: " + numPlayers + "/" + numTotalPlayers + " connected. Users found in room: " + sfsRoom.PlayerList.Count);
			eventManager.DispatchQuickplayRoomCompleteHandler(getCobraRoom(sfsRoom, numPlayers, numTotalPlayers, owner));
		}

		/// <summary>
		/// Dispatches only when the payload has both "errorCode" and "errorMessage". Otherwise the
		/// event is just logged and no listener hears of the failure.
		/// </summary>
		private void OnJoinQuickplayRoomError (BaseEvent evt)
		{
			if (evt != null) {
				services.Log (evt.Params);
				if (evt.Params != null && evt.Params.Contains ("params")) {
					ISFSObject data = (ISFSObject)evt.Params ["params"];
					if (data.ContainsKey ("errorMessage") && data.ContainsKey ("errorCode")) {
						eventManager.DispatchJoinQuickplayRoomErrorHandler (data.GetInt ("errorCode"), data.GetUtfString ("errorMessage"));
					}
				}
			}
		}

		private void OnRejoinQuickplayRoomError (BaseEvent evt)
		{
		}
		
		/// <summary>
		/// The room comes from the client's own room list. If the id is unknown, getCobraRoom
		/// receives null, logs the exception and returns null, so listeners get a null room.
		/// </summary>
		private void OnInviteeAdded (BaseEvent evt)
		{
			ISFSObject data = (ISFSObject) evt.Params ["params"];
			
			int roomId = data.GetInt ("room-id");
			CobraObject invitee = SfsObjectToCobraObject (data.GetSFSObject ("invitee"));
			
			CobraRoom room = getCobraRoom (smartFox.GetRoomById (roomId));
			
			eventManager.DispatchInviteeAddedHandler (room, CobraBuddy.FromCobraObject(invitee));
		}
		
		private void OnInvitationDeclined (BaseEvent evt)
		{
			ISFSObject data = (ISFSObject) evt.Params ["params"];
			
			int roomId = data.GetInt ("room-id");
			string reason = data.GetUtfString ("reason");
			CobraBuddy buddy = CobraBuddy.FromCobraObject (SfsObjectToCobraObject (data.GetSFSObject ("buddy")));
			
			CobraRoom room = getCobraRoom (smartFox.GetRoomById (roomId));
			
			eventManager.DispatchInvitationDeclinedHandler (room, buddy, reason);
		}
		
		/// <summary>
		/// Records the current master as PreviousMaster before changing it. If the new master
		/// cannot be resolved, the current one is kept; if there is none, a warning is logged and
		/// null is stored and dispatched. getCobraRoom has already run UpdateMasterAndMe before
		/// this override.
		/// </summary>
		private void OnMasterChange (BaseEvent evt)
		{
			try{
			ISFSObject data = (ISFSObject) evt.Params ["params"];
			
			int roomId = data.GetInt ("room-id");
			User sfsUser = SFSUser.FromSFSArray(data.GetSFSArray ("master"));
			CobraPlayer newMaster = getCobraPlayer (sfsUser);
			
			CobraRoom room = getCobraRoom (smartFox.GetRoomById (roomId));
			room.PreviousMaster = room.Master;
			
			if (newMaster == null && room.Master != null) {
				newMaster = room.Master;
			}

			if (newMaster == null) {
				services.LogWarning("Master is null :: shouldn't happen :: please solve");
			}
			
			room.Master = newMaster;
			
			eventManager.DispatchMasterChangedHandler (room, newMaster);
			} catch (Exception e) {
				services.LogException (e);
			}
		}
		
		private void OnPlayerPauseChanged (BaseEvent evt)
		{
			try{
			ISFSObject data = (ISFSObject) evt.Params ["params"];
			
			bool pauseStatus = data.GetBool ("pauseStatus");
			User sfsUser = SFSUser.FromSFSArray(data.GetSFSArray ("user"));
			
			eventManager.DispatchPlayerPauseChangedHandler (getCobraPlayer(sfsUser), pauseStatus);
			} catch(Exception e){
				services.LogException (e);
			}
		}
		
		private void OnRoomCreated (BaseEvent evt)
		{
		}
		
		/// <summary>
		/// The event's "errorMessage" and "errorCode" are forwarded as they are. The cast to int
		/// fails if the code is absent.
		/// </summary>
		private void OnRoomCreationError (BaseEvent evt)
		{
			string errorMessage = (string) evt.Params ["errorMessage"];
			int errorCode = (int) evt.Params ["errorCode"];
			
			eventManager.DispatchRoomCreationErrorHandler (errorCode, errorMessage);
		}

		/// <summary>
		/// The first user in PlayerList is taken as owner, or null when the list is empty. A room
		/// with exactly one user is treated as just created: its master defaults to the first
		/// player, and RoomCreated is dispatched before RoomJoined. So the creator receives both
		/// events and other joiners only RoomJoined.
		/// </summary>
		private void OnRoomJoined (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnRoomJoined");
			
			Room sfsRoom = (Room) evt.Params ["room"];
			
			User owner = null;
			if (sfsRoom != null && sfsRoom.PlayerList.Count > 0) {
				owner = sfsRoom.PlayerList [0];
			}
			CobraRoom cobraRoom = getCobraRoom (sfsRoom, owner);
			
			if (sfsRoom.UserCount == 1) {
				if (cobraRoom != null && cobraRoom.Master == null) {
					cobraRoom.Master = cobraRoom.Players [0];	
				}
				services.Log ("SFSConnector: OnRoomCreated: " + cobraRoom);
				eventManager.DispatchRoomCreatedHandler (cobraRoom);
			}
			
			eventManager.DispatchRoomJoinedHandler (cobraRoom);
		}
		
		/// <summary>
		/// SmartFox's own error details are not forwarded. Listeners always get code 0 and
		/// "unknown", and nothing is dispatched when the event has no params.
		/// </summary>
		private void OnRoomJoinError (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnRoomJoinError");
			
			try {
				if (evt.Params != null) {
					eventManager.DispatchRoomJoinErrorHandler (0, "unknown");
				}
			} catch (Exception e) {
				services.LogException (e);
			}
		}

		private void OnRoomRemoved (BaseEvent evt)
		{
			services.Log("SFSConnector: OnRoomRemoved");
			
			Room sfsRoom = (Room) evt.Params ["room"];
			
			eventManager.DispatchRoomRemovedHandler (getCobraRoom (sfsRoom));
		}

		/// <summary>
		/// Resolves the room first, so its player list already reflects the new variables. Changed
		/// names are then scanned in order. "addedAiPlayer" or "replaceNewPlayer" dispatch their
		/// specific event and return, and "invitees" returns with no dispatch. Only if none of
		/// these is present does the generic update go out. Example: AddAIPlayer's
		/// ["playerOrder","aiPlayers","addedAiPlayer"] yields only AIPlayerAdded, and GetPlayerById
		/// finds the AI because getCobraRoom rebuilt the list.
		/// </summary>
		private void OnRoomVariablesUpdate (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnRoomVariablesUpdate");
			
			Room sfsRoom = (Room)evt.Params ["room"];
			ArrayList changedVariables = (ArrayList)evt.Params ["changedVars"];
			CobraRoom room = getCobraRoom (sfsRoom);
			
			foreach (string variableName in changedVariables) {
				if (variableName == "addedAiPlayer" && sfsRoom.ContainsVariable ("addedAiPlayer")) {
					int id = sfsRoom.GetVariable ("addedAiPlayer").GetIntValue ();
					
					eventManager.DispatchAIPlayerAddedHandler (room, room.GetPlayerById (id));
					return;
				}
				
				if (variableName == "replaceNewPlayer" && sfsRoom.ContainsVariable ("replaceNewPlayer")) {
					int newId = sfsRoom.GetVariable ("replaceNewPlayer").GetIntValue ();
					CobraPlayer oldPlayer = getCobraPlayer (sfsRoom.GetVariable ("replaceOldPlayer").GetSFSObjectValue ());
					
					eventManager.DispatchPlayerReplacedHandler (room, room.GetPlayerById (newId), oldPlayer);
					return;
				}
				
				if (variableName == "invitees" && sfsRoom.ContainsVariable ("invitees")) {
					return;
				}
			}
			
			eventManager.DispatchRoomVariablesUpdateHandler (room, changedVariables);
		}
		
		/// <summary>
		/// Besides the given keys, CobraObjectToUserVariables adds "cobra-user-key" whenever a user
		/// is logged in.
		/// </summary>
		public override void SetUserVariables (CobraObject data)
		{
			smartFox.Send (new SetUserVariablesRequest (CobraObjectToUserVariables (data)));
		}
		
		/// <summary>
		/// Unlike GetRoomVariable, the value is returned without converting SmartFox objects. An
		/// unknown user id makes the GetVariable call throw.
		/// </summary>
		public override object GetUserVariable (int userId, string key)
		{
			User user = smartFox.UserManager.GetUserById(userId);
			
			UserVariable variable = user.GetVariable (key);
			
			if (variable != null) {
				return variable.Value;
			}
			
			return null;
		}

		/// <summary>
		/// uCount and sCount are SmartFox's user and spectator counts for the room, passed through
		/// unchanged.
		/// </summary>
		private void OnUserCountChanged (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserCountChanged");
			Room sfsRoom = (Room) evt.Params ["room"];
			int uCount = (System.Int32) evt.Params ["uCount"];
			int sCount = (System.Int32) evt.Params ["sCount"];
			
			eventManager.DispatchUserCountChangedHandler (getCobraRoom (sfsRoom), uCount, sCount);
		}
		
		private void OnUserEnterRoom (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserEnterRoom");
			Room sfsRoom = (Room) evt.Params ["room"];
			User sfsUser = (User) evt.Params ["user"];
			
			eventManager.DispatchUserEnterRoomHandler (getCobraRoom (sfsRoom), getCobraPlayer (sfsUser));
		}
		
		/// <summary>
		/// Rooms flagged with a true "isQuickplay" variable report exits as quickplay exits; all
		/// others as ordinary room exits. Exceptions are logged.
		/// </summary>
		private void OnUserExitRoom (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserExitRoom");
			Room sfsRoom = (Room) evt.Params ["room"];
			User sfsUser = (User) evt.Params ["user"];
		try {	
			if (sfsRoom.ContainsVariable("isQuickplay") && sfsRoom.GetVariable ("isQuickplay").GetBoolValue()) {
				eventManager.DispatchUserExitQuickplayRoomHandler (getCobraRoom (sfsRoom), getCobraPlayer (sfsUser));
			} else {
				eventManager.DispatchUserExitRoomHandler (getCobraRoom (sfsRoom), getCobraPlayer (sfsUser));
			}
			} catch (Exception e) {
				services.LogException(e);
			}
		}
		
		/// <summary>
		/// A change that includes "linkUserToPlayer" only refreshes the link through getCobraPlayer
		/// and returns. Listeners are not told about it, even if other variables changed in the
		/// same event.
		/// </summary>
		private void OnUserVariablesUpdate (BaseEvent evt)
		{
			services.Log ("SFSConnector: OnUserVariablesUpdate");
			User sfsUser = (User) evt.Params ["user"];
			ArrayList changedVariables = (ArrayList)evt.Params ["changedVars"];
			
			foreach (string variableName in changedVariables) {
				services.Log ("SFSConnector: changed var: " + variableName + ", SFSUser contains var: " + sfsUser.ContainsVariable(variableName));
				
				if (variableName == "linkUserToPlayer") {
					getCobraPlayer (sfsUser);
					return;
				}
			}
			
			eventManager.DispatchUserVariablesUpdateHandler (getCobraPlayer (sfsUser), changedVariables);
		}
		
		/// <summary>
		/// Forwards to the ISFSObject overload so both SFS types share one cache lookup.
		/// </summary>
		private CobraPlayer getCobraPlayer (SFSObject playerAsSfsObject)
		{
			return getCobraPlayer ((ISFSObject) playerAsSfsObject);
		}
	
		/// <summary>
		/// Resolves a player from serialized data, as used for AI players and replaced players. The
		/// "id" key is looked up in the cache first, and a new CobraPlayer is built from the data
		/// only on a miss, so later data for a known id is ignored. Null input gives null.
		/// </summary>
		private CobraPlayer getCobraPlayer (ISFSObject playerAsSfsObject)
		{
			if (playerAsSfsObject == null) {
				return null;
			}
			
			int id = playerAsSfsObject.GetInt ("id");
			
			CobraPlayer player;
			if (players.ContainsKey(id)) {
				player = players[id];
			} else {
				player = new CobraPlayer (SfsObjectToCobraObject(playerAsSfsObject), services);
				
				players.Add (player.Id(), player);
			}
			
			return player;
		}
		
		/// <summary>
		/// Resolves a human player by SmartFox user id. On a cache miss, the name is recovered from
		/// the login name by DeserializeUsername and the player is marked as self when the id
		/// equals MySelf's. Every call, cached or not, also tries linkUserToPlayer.
		/// </summary>
		private CobraPlayer getCobraPlayer (User sfsUser)
		{
			if (sfsUser == null) {
				return null;
			}
		
			CobraPlayer player;
			if (players.ContainsKey(sfsUser.Id)) {
				player = players[sfsUser.Id];
			} else {
				string username = DeserializeUsername(sfsUser.Name);
				
				player = new CobraPlayer (sfsUser.Id, username, sfsUser.Id == smartFox.MySelf.Id, services);
				players.Add (sfsUser.Id, player);
			}
			
			linkUserToPlayer(player, sfsUser);
			return player;
		}
		
		/// <summary>
		/// Links a CobraUser only once: when the SmartFox user carries "linkUserToPlayer" and the
		/// player has no User yet. The user is handed over as a player variable under a fixed
		/// internal name. Failures are logged, not thrown.
		/// </summary>
		private void linkUserToPlayer(CobraPlayer player, User sfsUser)
		{
			try{
			if(sfsUser.ContainsVariable("linkUserToPlayer") && player.User == null){
				CobraObject cobraObject = SfsObjectToCobraObject (sfsUser.GetVariable("linkUserToPlayer").GetSFSObjectValue ());
				CobraUser cUser = CobraUser.FromCobraObject(cobraObject);
				player.SetVariable("internal_cobra_command_link_user_to_player", cUser);
				services.Log ("User linked to player: " + player);
			}
			} catch (Exception e) {
				services.LogException(e);	
			}
		}
		
		/// <summary>
		/// Uses no explicit owner; getCobraRoom then falls back to the cached owner or to the first
		/// player.
		/// </summary>
		private CobraRoom getCobraRoom (Room sfsRoom)
		{
			return getCobraRoom (sfsRoom, null);
		}
		
		/// <summary>
		/// -1 is the sentinel for counts the event did not supply; getCobraRoom fills them from the
		/// room's users or the cached room.
		/// </summary>
		private CobraRoom getCobraRoom (Room sfsRoom, User owner)
		{
			return getCobraRoom (sfsRoom, -1, -1, owner);
		}

		/// <summary>
		/// Builds or refreshes the CobraRoom for a SmartFox room. It returns null when the room
		/// lacks "playerOrder" or "aiPlayers", or when anything throws. Players follow playerOrder,
		/// and each id is matched against human users and AI entries. Example: order [4,101], user
		/// 4 present and aiPlayers holding {id:101} gives [player 4, AI 101]. An id found in
		/// neither list is skipped.
		/// </summary>
		private CobraRoom getCobraRoom (Room sfsRoom, int numPlayers, int numTotalPlayers, User sfsOwner)
		{
		try {
			// Event payloads rebuilt with FromSFSArray are detached copies, so the client's live
			// room with the same id is used whenever it exists.
			Room currentSFSRoom = smartFox.GetRoomById (sfsRoom.Id);
			CobraPlayer owner = getCobraPlayer (sfsOwner);
			
			if (currentSFSRoom != null) {
				sfsRoom = currentSFSRoom;
			}
			
			if (sfsRoom == null) {
				return null;
			}
			
			List<CobraPlayer> players = new List<CobraPlayer> ();
			
			if (sfsRoom.ContainsVariable ("playerOrder") && sfsRoom.ContainsVariable ("aiPlayers")) {
				ISFSArray playerOrder = sfsRoom.GetVariable ("playerOrder").GetSFSArrayValue ();
				ISFSArray aiPlayers = sfsRoom.GetVariable ("aiPlayers").GetSFSArrayValue ();	
				
				services.Log ("aiPlayers count: " + aiPlayers.Count + ", playerOrder count: " + playerOrder.Count + ", sfsRoom.userList.count: " + sfsRoom.UserList.Count);
				for (int i = 0; i < playerOrder.Size(); i++) {
					int playerId = playerOrder.GetInt(i);
					
					foreach (User u in sfsRoom.UserList) {
						if (u.Id == playerId) {
							players.Add (getCobraPlayer (u));
							break;
						}
					}
					
					for (int j = 0; j < aiPlayers.Size(); j++) {
						ISFSObject aiPlayerData = aiPlayers.GetSFSObject(j);
						if (aiPlayerData.GetInt("id") == playerId) {
							players.Add (getCobraPlayer (aiPlayerData));
							break;
						}
					}
				}
				
				// An existing room takes missing values from its cache: user count, total, owner
				// and, when no player was found, its old list. numPlayers is raised to at least
				// the number of players, and the total is never lowered. Example: cached total 4,
				// event total 2 and 2 players with numPlayers 1 gives numPlayers 2 and total 4.
				if (rooms.ContainsKey(sfsRoom.Id)) {
					CobraRoom room = rooms [sfsRoom.Id];
					if (numPlayers == -1) {
						numPlayers = sfsRoom.UserList.Count;
					}
					if (numTotalPlayers == -1) {
						numTotalPlayers = room.NumTotalPlayers;
					}
					if (owner == null) {
						owner = room.Owner;
					}
					if (players.Count == 0) {
						players = room.Players;
					}
				
					services.Log ("Updating CobraRoom instance: " + room.Id + ", " + numPlayers + ", " + numTotalPlayers + ", " + players.Count + ", " + owner);
					if (numPlayers < players.Count) {
						numPlayers = players.Count;
					}
					if (room.NumTotalPlayers > numTotalPlayers) {
						numTotalPlayers = room.NumTotalPlayers;	
					}
					room.Update (numPlayers, numTotalPlayers, players, owner);
				} else {
					services.Log ("Creating new CobraRoom instance: " + sfsRoom.Id + ", " + numPlayers + ", " + numTotalPlayers + ", " + players.Count + ", " + owner);
					if (players.Count > 0) {
						owner = players [0];
					}
					CobraRoom room = new CobraRoom (sfsRoom.Id, services, numPlayers, numTotalPlayers, players, owner);
				
					if (owner == null) {
						services.LogWarning("Owner is null :: shouldn't happen :: please solve");
					}

					room.PreviousMaster = null;
					room.Master = owner;
				
					rooms.Add (sfsRoom.Id, room);
				}
				
				// UpdateMasterAndMe runs on every lookup, for new and cached rooms alike, so
				// callers always get recomputed master and self.
				CobraRoom rt = rooms [sfsRoom.Id];
				//We need to put this in here to make Invite functionality without removing ReplacePlayer
				rt.UpdateMasterAndMe();
				
				return rt;
			}
			return null;
			} catch(Exception e){
				services.LogException(e);
			}
			return null;
		}
		
		/// <summary>
		/// Wraps the converted data with four COBRA_MESSAGE_* envelope keys, which OnObjectMessage
		/// reads and strips. With receiveOnThisClient, the message is also dispatched locally using
		/// the original data, with this client as sender.
		/// </summary>
		public override void SendMessageToRoom (CobraRoom room, CobraObject data, bool receiveOnThisClient)
		{
			Room sfsRoom = smartFox.GetRoomById (room.Id);
			
			ISFSObject sfsObject = CobraObjectToSfsObject (data);
			sfsObject.PutUtfString ("COBRA_MESSAGE_TYPE", "ROOM");
			sfsObject.PutInt ("COBRA_MESSAGE_SENDER_ID", smartFox.MySelf.Id);
			sfsObject.PutInt ("COBRA_MESSAGE_ROOM_ID", room.Id);
			sfsObject.PutUtfString ("COBRA_MESSAGE_SENDER_NAME", smartFox.MySelf.Name);
			
			smartFox.Send (new ObjectMessageRequest (sfsObject, sfsRoom));
			
			if (receiveOnThisClient) {
				eventManager.DispatchRoomMessageHandler (getCobraPlayer (smartFox.MySelf), room, data);
			}
		}
		
		/// <summary>
		/// Tagged "USERS" so receivers dispatch it as a user message. Recipients are mapped to the
		/// room's SmartFox users by player id.
		/// </summary>
		public override void SendMessageToUsers (CobraRoom room, List<CobraPlayer> recipients, CobraObject data)
		{
			Room sfsRoom = smartFox.GetRoomById (room.Id);
			
			ISFSObject sfsObject = CobraObjectToSfsObject (data);
			sfsObject.PutUtfString ("COBRA_MESSAGE_TYPE", "USERS");
			sfsObject.PutInt ("COBRA_MESSAGE_SENDER_ID", smartFox.MySelf.Id);
			sfsObject.PutInt ("COBRA_MESSAGE_ROOM_ID", room.Id);
			sfsObject.PutUtfString ("COBRA_MESSAGE_SENDER_NAME", smartFox.MySelf.Name);
			
			smartFox.Send (new ObjectMessageRequest (sfsObject, sfsRoom, CobraPlayerListToSfsUserList (room, recipients)));
		}
		
		/// <summary>
		/// The player id is used directly as the SmartFox user id; getCobraPlayer(User) keys human
		/// players the same way.
		/// </summary>
		public override void SendMessageToUser (int cobraPlayerId, string message, CobraObject data)
		{
			smartFox.Send (new PrivateMessageRequest (message, cobraPlayerId, CobraObjectToSfsObject (data)));
		}
		
		/// <summary>
		/// Reads the envelope and resolves the sender and the room. The room stays null if this
		/// client does not know the id. The envelope keys are removed so listeners see only the
		/// payload. Type "ROOM" dispatches a room message; "USERS" dispatches a user message with a
		/// null text. Other types are ignored.
		/// </summary>
		private void OnObjectMessage (BaseEvent evt)
		{
			SFSObject data = (SFSObject) evt.Params ["message"];
			
			string type = data.GetUtfString ("COBRA_MESSAGE_TYPE");
			int roomId = data.GetInt ("COBRA_MESSAGE_ROOM_ID");
			
			CobraPlayer player = null;
			User sender = evt.Params.Contains ("sender") ? (User) evt.Params ["sender"] : null;
			if (sender != null) {
				player = getCobraPlayer(sender);
			}
			
			CobraRoom room = null;
			Room tmpRoom = smartFox.GetRoomById (roomId);
			if (tmpRoom != null) {
				room = getCobraRoom (smartFox.GetRoomById (roomId));	
			}
			
			data.RemoveElement ("COBRA_MESSAGE_TYPE");
			data.RemoveElement ("COBRA_MESSAGE_SENDER_ID");
			data.RemoveElement ("COBRA_MESSAGE_ROOM_ID");
			data.RemoveElement ("COBRA_MESSAGE_SENDER_NAME");
			
			services.Log ("SFSConnector: OnObjectMessage, type: " + type);
			
			if (type == "ROOM") {
				eventManager.DispatchRoomMessageHandler (player, room, SfsObjectToCobraObject (data));
			} else if (type == "USERS") {
				eventManager.DispatchUserMessageHandler (player, null, SfsObjectToCobraObject (data));
			}
		}
		
		/// <summary>
		/// Messages whose sender is this client are skipped, so only other users' private messages
		/// reach eventManager.
		/// </summary>
		private void OnPrivateMessage (BaseEvent evt)
		{
			User sender = (User) evt.Params ["sender"];
			SFSObject data = (SFSObject) evt.Params ["data"];
			string message = (string) evt.Params["message"];
			
			if (!sender.IsItMe) {
				services.Log ("SFSConnector: OnPrivateMessage: " + message);
				eventManager.DispatchUserMessageHandler (getCobraPlayer(sender), message, SfsObjectToCobraObject (data));
			}
		}
		
		/// <summary>
		/// Linear search matching the SmartFox buddy name to CobraBuddy.Key; returns null when none
		/// match. cobraBuddyList must have been set by SynchronizeBuddies.
		/// </summary>
		private CobraBuddy GetCobraBuddy (Buddy sfsBuddy)
		{
			foreach (CobraBuddy buddy in cobraBuddyList) {
				if (sfsBuddy.Name == buddy.Key) {
					return buddy;
				}	
			}
			return null;		
		}
		
		/// <summary>
		/// Returns the CobraBuddy matching the SmartFox buddy, or null.
		/// </summary>
		private CobraBuddy UpdateOnlineStatus (Buddy sfsBuddy)
		{
			return GetCobraBuddy (sfsBuddy);
		}
		
		/// <summary>
		/// Copies each property into an SFSObject using the put method for its type, converting
		/// nested objects and object arrays recursively. Properties of any other type are left out,
		/// and a null input returns null.
		/// </summary>
		private ISFSObject CobraObjectToSfsObject (CobraObject cobraObject)
		{
			if (cobraObject == null) {
				return null;
			}
		
			ISFSObject output = new SFSObject ();
			
			foreach (string key in cobraObject.Keys) {
				Property p = cobraObject.Get (key);
				
				if (p.Type == Property.PropertyType.INT) {
					output.PutInt (key, p.IntValue);
				} if (p.Type == Property.PropertyType.INT_ARRAY) {
					output.PutIntArray (key, p.IntArrayValue);
				} if (p.Type == Property.PropertyType.STRING) {
					output.PutUtfString (key, p.StringValue);
				} if (p.Type == Property.PropertyType.STRING_ARRAY) {
					output.PutUtfStringArray (key, p.StringArrayValue);
				} if (p.Type == Property.PropertyType.DOUBLE) {
					output.PutDouble (key, p.DoubleValue);
				} if (p.Type == Property.PropertyType.BOOL) {
					output.PutBool (key, p.BoolValue);
				} if (p.Type == Property.PropertyType.OBJECT) {
					output.PutSFSObject (key, CobraObjectToSfsObject (p.ObjectValue));
				} if (p.Type == Property.PropertyType.OBJECT_ARRAY) {
					output.PutSFSArray (key, CobraObjectArrayToSfsArray (p.ObjectArrayValue));
				}
			}
			
			return output;
		}
		
		/// <summary>
		/// Each element is converted with CobraObjectToSfsObject; a null array makes the foreach
		/// throw.
		/// </summary>
		ISFSArray CobraObjectArrayToSfsArray (CobraObject[] cobraObjectList)
		{
			ISFSArray output = new SFSArray ();
			
			foreach (CobraObject cobraObject in cobraObjectList) {
				output.AddSFSObject (CobraObjectToSfsObject (cobraObject));
			}
			
			return output;
		}
		
		/// <summary>
		/// Casts to the concrete SFSObject so one implementation handles both parameter types.
		/// </summary>
		private CobraObject SfsObjectToCobraObject (ISFSObject sfsObject)
		{
			return SfsObjectToCobraObject ((SFSObject) sfsObject);
		}
		
		/// <summary>
		/// Reads each key's raw value and stores it under the Cobra type matching its runtime type,
		/// converting nested objects and arrays recursively. Values of other SFS types such as
		/// long, float or byte are dropped. Example: {id:5, name:"x"} becomes a CobraObject with
		/// int id and string name.
		/// </summary>
		private CobraObject SfsObjectToCobraObject (SFSObject sfsObject)
		{
			if (sfsObject == null) {
				return null;
			}
		
			CobraObject output = new CobraObject ();
			// Get all keys of SFS Object
			string[] keys = sfsObject.GetKeys ();
				
			foreach(string key in keys) {
				object value = sfsObject.GetData (key).Data;
					
				// Check if is int
				if (value is int) {
					output.Put (key, (int) value);
				} if (value is int[]) {
					output.Put (key, (int[]) value);
				}
				
				// Check if is string
				if (value is string) {
					output.Put (key, (string) value);
				} if (value is string[]) {
					output.Put (key, (string[]) value);
				}
				
				// Check if is double
				if (value is double) {
					output.Put (key, (double) value);
				}
				
				// Check if is bool
				if (value is bool) {
					output.Put (key, (bool) value);
				}
				
				// Checks if is object
				if (value is SFSObject) {
					output.Put (key, SfsObjectToCobraObject ((SFSObject) value));
				}
				
				// Check if is array
				if (value is SFSArray) {
					output.Put (key, SfsArrayToCobraObjectArray ((SFSArray) value));
				}
			}
			
			return output;
		}

		/// <summary>
		/// Every element must be an SFSObject. The result has the same length and order as the
		/// input array.
		/// </summary>
		private CobraObject[] SfsArrayToCobraObjectArray (SFSArray sfsArray)
		{
			int size = sfsArray.Size();
			CobraObject[] output = new CobraObject[size];
			
			for (int i = 0; i < size; i++) {
				output[i] = SfsObjectToCobraObject (sfsArray.GetSFSObject (i));
			}
			
			return output;
		}
		
		/// <summary>
		/// Maps each player id to the user with that id in the room; AI players have no SmartFox
		/// user there.
		/// </summary>
		private ICollection<User> CobraPlayerListToSfsUserList (CobraRoom room, List<CobraPlayer> userList)
		{
			Room sfsRoom = smartFox.GetRoomById (room.Id);
			
			List<User> output = new List<User> ();
			
			foreach (CobraPlayer player in userList) {
				output.Add(sfsRoom.GetUserById (player.Id()));
			}
			
			return output;
		}
		
		/// <summary>
		/// Each key's raw Value becomes a user variable. Keys whose value SFSUserVariable rejects
		/// are logged and skipped instead of failing the whole request. "cobra-user-key" is
		/// appended when a user is logged in.
		/// </summary>
		private List<UserVariable> CobraObjectToUserVariables (CobraObject data)
		{
			List<UserVariable> output = new List<UserVariable> ();
			
			foreach (string key in data.Keys) {
				try {
					output.Add (new SFSUserVariable (key, data.Get (key).Value));
				} catch (Exception e) {
					services.Log (key + " can't be send, reason: " + e.Message);
				}
			}
			
			if (services.CurrentUser != null) {
				output.Add (new SFSUserVariable ("cobra-user-key", services.CurrentUser.Key));
			}
			
			return output;
		}
		
		/// <summary>
		/// Room variables hold SFS types, so nested CobraObject and CobraObject[] values are
		/// converted before wrapping. Keys that fail are logged and skipped.
		/// </summary>
		private List<RoomVariable> CobraObjectToRoomVariables (CobraObject data)
		{
			List<RoomVariable> output = new List<RoomVariable> ();
			
			foreach (string key in data.Keys) {
				try {
					object o = data.Get (key).Value;
					
					if (o is CobraObject[]) {
						o = CobraObjectArrayToSfsArray ((CobraObject[]) o);
					} else if (o is CobraObject) {
						o = CobraObjectToSfsObject ((CobraObject) o);
					}
					
					output.Add (new SFSRoomVariable (key, o));
				} catch (Exception e) {
					services.Log (key + " can't be send, reason: " + e.Message);
				}
			}
			return output;
		}
	}
}
