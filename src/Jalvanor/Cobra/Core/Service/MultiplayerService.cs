/*
 * Manages buddies, user messages, real-time rooms and game invitations for the multiplayer
 * service. Buddy and message operations build argument dictionaries and call named HTTP services
 * through the base class's Invoker, either blocking or asynchronously. An asynchronous call
 * reports back through a private wrapper whose Complete handler parses the response and queues the
 * caller's success or error handler onto the main thread with Loom. Connection, room and messaging
 * calls go to a ConnectorManager that shares a MultiplayerEventManager, and every forwarded public
 * event subscribes directly on that manager. Connect starts a coroutine that pumps FixedUpdate
 * until Disconnect stops it. Game invitations travel as data tokens referenced from push
 * notifications, which HandleRemoteNotification turns back into events on the receiving side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

using JalvaNor.Cobra.Core.Connectivity;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using UnityEngine;

namespace JalvaNor.Cobra.Core.Service
{
	public class MultiplayerService : ServiceBase
    {
        #region Declaration
        /// <summary>
        /// Status values sent as the "status" argument of multiplayer/buddy/change. Within this
        /// class the requested, cancelled, confirmed, rejected, blocked and removed values are
        /// sent; the rest are public constants for callers to compare against.
        /// </summary>
        public static readonly string BUDDY_STATUS_UNKNOWN = "unknown";
        public static readonly string BUDDY_STATUS_REQUESTED = "requested";
        public static readonly string BUDDY_STATUS_PENDINGREQUEST = "pendingrequest";
        public static readonly string BUDDY_STATUS_CANCEL = "cancelled";
        public static readonly string BUDDY_STATUS_AUTOCANCEL = "autocancelled";
        public static readonly string BUDDY_STATUS_CONFIRMED = "confirmed";
        public static readonly string BUDDY_STATUS_REJECTED = "rejected";
        public static readonly string BUDDY_STATUS_BLOCKED = "blocked";
        public static readonly string BUDDY_STATUS_REMOVED = "removed";
        public static readonly string BUDDY_STATUS_AUTOADDED = "autoadded";
        public static readonly string BUDDY_STATUS_AUTOREMOVED = "autoremoved";
        public static readonly string BUDDY_STATUS_EXTERNALFRIEND = "externalfriend";
        public static readonly string BUDDY_STATUS_FACEBOOK = "facebook";

        /// <summary>
        /// Filters sent as the "status" argument of multiplayer/buddy/list by the
        /// ListXxxBuddiesAsync methods. These fields are not readonly, so assigning a new value
        /// changes what every later list request sends.
        /// </summary>
        public static string LIST_BUDDIES_ALL = "all";
        public static string LIST_BUDDIES_CONFIRMED = "confirmed";
        public static string LIST_BUDDIES_REQUESTED = "requested";

        /// <summary>
        /// Every connection, room, variable and real-time message call is delegated to this
        /// manager. It is built with the same event manager, so events it raises reach subscribers
        /// of this class's forwarded events.
        /// </summary>
        private ConnectorManager connectorManager;
        /// <summary>
        /// Holds the handler delegates behind the forwarded events below; AddAIPlayer and
        /// SendMessageToRoom also dispatch through it directly for offline rooms.
        /// </summary>
        private MultiplayerEventManager eventManager;

        /// <summary>
        /// The event manager is created first because the ConnectorManager constructor needs it;
        /// reversing the two lines would hand it a null manager.
        /// </summary>
        public MultiplayerService(Services services)
            : base(services)
        {
            eventManager = new MultiplayerEventManager(services);
            connectorManager = new ConnectorManager(services, eventManager);
        }
        #endregion
        #region Events

        // ====================================== //
        // ==== OnReceiveInvitation =============//
        // ====================================== //
        public event ReceiveInvitationHandler ReceiveInvitation;
        /// <summary>
        /// Raised only from OnGetDatatokenSuccess, after a game-invite push notification has been
        /// resolved into its data token and the token's JSON parsed into the invitation.
        /// </summary>
        public delegate void ReceiveInvitationHandler(Services services, CobraInvitation2 invitation);

        // ====================================== //
        // ==== OnReceiveBuddyRequest ============//
        // ====================================== //
        public event ReceiveBuddyRequestHandler ReceiveBuddyRequest;
        /// <summary>
        /// Raised from HandleRemoteNotification when a push notification carries is_buddy_invite
        /// set to "true"; it carries no buddy data, so subscribers have to list buddies to see the
        /// request.
        /// </summary>
        public delegate void ReceiveBuddyRequestHandler(Services services);

        public delegate void AcceptInvitationErrorHandler(Services services, string reason);
        #endregion

        #region event forwarding

        // ====================================== //
        // ==== MultiplayerEvent ================== //
        // ====================================== //
        public event MultiplayerEventHandler MultiplayerEvent
        {
            // Custom accessors keep no delegate in this class: the handler is added to and removed
            // from the event manager's field, and the manager's own dispatch code invokes it.
            // Every forwarded event below uses the same pattern.
            add
            {
                eventManager.MultiplayerEventHandler += value;
            }
            remove
            {
                eventManager.MultiplayerEventHandler -= value;
            }
        }
        /// <summary>
        /// General-purpose multiplayer event; its payload is whatever the event manager places in
        /// MultiplayerEventArgs.
        /// </summary>
        public delegate void MultiplayerEventHandler(Services services, MultiplayerEventArgs data);

        // ====================================== //
        // ==== OnBuddyOnlineStatusUpdate ================== //
        // ====================================== //
        public event BuddyOnlineStatusUpdateHandler BuddyOnlineStatusUpdate
        {
            add
            {
                eventManager.BuddyOnlineStatusUpdateHandler += value;
            }
            remove
            {
                eventManager.BuddyOnlineStatusUpdateHandler -= value;
            }
        }
        /// <summary>
        /// Reports one buddy's change of presence; isOnline is the new state.
        /// </summary>
        public delegate void BuddyOnlineStatusUpdateHandler(Services services, CobraBuddy buddy, bool isOnline);

        // ====================================== //
        // ==== OnConnectionLost ================== //
        // ====================================== //
        public event ConnectionLostHandler ConnectionLost
        {
            add
            {
                eventManager.ConnectionLostHandler += value;
            }
            remove
            {
                eventManager.ConnectionLostHandler -= value;
            }
        }
        /// <summary>
        /// Raised with a reason text when the connection managed by ConnectorManager is lost.
        /// </summary>
        public delegate void ConnectionLostHandler(Services services, string reason);

        // ====================================== //
        // ==== OnConnectionRetry ================= //
        // ====================================== //
        public event ConnectionRetryHandler ConnectionRetry
        {
            add
            {
                eventManager.ConnectionRetryHandler += value;
            }
            remove
            {
                eventManager.ConnectionRetryHandler -= value;
            }
        }
        /// <summary>
        /// Has no payload; only the Services instance is passed.
        /// </summary>
        public delegate void ConnectionRetryHandler(Services services);

        // ====================================== //
        // ==== OnConnectionResume ================ //
        // ====================================== //
        public event ConnectionResumeHandler ConnectionResume
        {
            add
            {
                eventManager.ConnectionResumeHandler += value;
            }
            remove
            {
                eventManager.ConnectionResumeHandler -= value;
            }
        }
        public delegate void ConnectionResumeHandler(Services services);

        // ====================================== //
        // ==== OnRoomCreated ===================== //
        // ====================================== //
        public event RoomCreatedHandler RoomCreated
        {
            add
            {
                eventManager.RoomCreatedHandler += value;
            }
            remove
            {
                eventManager.RoomCreatedHandler -= value;
            }
        }
        /// <summary>
        /// Receives the room that was created.
        /// </summary>
        public delegate void RoomCreatedHandler(Services services, CobraRoom room);

        // ====================================== //
        // ==== OnRoomCreationError =============== //
        // ====================================== //
        public event RoomCreationErrorHandler RoomCreationError
        {
            add
            {
                eventManager.RoomCreationErrorHandler += value;
            }
            remove
            {
                eventManager.RoomCreationErrorHandler -= value;
            }
        }
        /// <summary>
        /// Creation failures arrive as a numeric code plus a message rather than as an exception.
        /// </summary>
        public delegate void RoomCreationErrorHandler(Services services, int errorCode, string errorMessage);

        // =========================================== //
        // ==== OnRoomJoined ========================= //
        // =========================================== //
        public event RoomJoinedHandler RoomJoined
        {
            add
            {
                eventManager.RoomJoinedHandler += value;
            }
            remove
            {
                eventManager.RoomJoinedHandler -= value;
            }
        }
        /// <summary>
        /// Receives the room that was joined.
        /// </summary>
        public delegate void RoomJoinedHandler(Services services, CobraRoom room);

        // ====================================== //
        // ==== OnRoomJoinError =================== //
        // ====================================== //
        public event RoomJoinErrorHandler RoomJoinError
        {
            add
            {
                eventManager.RoomJoinErrorHandler += value;
            }
            remove
            {
                eventManager.RoomJoinErrorHandler -= value;
            }
        }
        /// <summary>
        /// Join failures arrive as a numeric code plus a message rather than as an exception.
        /// </summary>
        public delegate void RoomJoinErrorHandler(Services services, int errorCode, string errorMessage);

        // ====================================== //
        // ==== OnRoomRemoved ===================== //
        // ====================================== //
        public event RoomRemovedHandler RoomRemoved
        {
            add
            {
                eventManager.RoomRemovedHandler += value;
            }
            remove
            {
                eventManager.RoomRemovedHandler -= value;
            }
        }
        /// <summary>
        /// Receives the room that was removed.
        /// </summary>
        public delegate void RoomRemovedHandler(Services services, CobraRoom room);

        // ========================================= //
        // ==== OnRoomVariablesUpdate ============== //
        // ========================================= //
        public event RoomVariablesUpdateHandler RoomVariablesUpdate
        {
            add
            {
                eventManager.RoomVariablesUpdateHandler += value;
            }
            remove
            {
                eventManager.RoomVariablesUpdateHandler -= value;
            }
        }
        /// <summary>
        /// changedVars is an untyped ArrayList; its element type is set by the event manager that
        /// fills it.
        /// </summary>
        public delegate void RoomVariablesUpdateHandler(Services services, CobraRoom room, ArrayList changedVars);

        // ============================================= //
        // ==== OnUserEnterQuickplayRoom =============== //
        // ============================================= //
        public event UserEnterQuickplayRoomHandler UserEnterQuickplayRoom
        {
            add
            {
                eventManager.UserEnterQuickplayRoomHandler += value;
            }
            remove
            {
                eventManager.UserEnterQuickplayRoomHandler -= value;
            }
        }
        /// <summary>
        /// Signals a user entering a quickplay room, with the room and the player who entered.
        /// </summary>
        public delegate void UserEnterQuickplayRoomHandler(Services services, CobraRoom room, CobraPlayer user);

        // ============================================= //
        // ==== OnUserReenterQuickplayRoom =============== //
        // ============================================= //
        public event UserReenterQuickplayRoomHandler UserReenterQuickplayRoom
        {
            add
            {
                eventManager.UserReenterQuickplayRoomHandler += value;
            }
            remove
            {
                eventManager.UserReenterQuickplayRoomHandler -= value;
            }
        }
        /// <summary>
        /// Besides the room and user, carries previousPlayerId, the player id the returning user
        /// had earlier.
        /// </summary>
        public delegate void UserReenterQuickplayRoomHandler(Services services, CobraRoom room, CobraPlayer user, int previousPlayerId);

        // ============================================= //
        // ==== OnUserExitQuickplayRoom ================ //
        // ============================================= //
        public event UserExitQuickplayRoomHandler UserExitQuickplayRoom
        {
            add
            {
                eventManager.UserExitQuickplayRoomHandler += value;
            }
            remove
            {
                eventManager.UserExitQuickplayRoomHandler -= value;
            }
        }
        /// <summary>
        /// Signals a user leaving a quickplay room, with the room and the player who left.
        /// </summary>
        public delegate void UserExitQuickplayRoomHandler(Services services, CobraRoom room, CobraPlayer user);

        // ============================================= //
        // ==== OnQuickplayRoomComplete ================ //
        // ============================================= //
        public event QuickplayRoomCompleteHandler QuickplayRoomComplete
        {
            add
            {
                eventManager.QuickplayRoomCompleteHandler += value;
            }
            remove
            {
                eventManager.QuickplayRoomCompleteHandler -= value;
            }
        }
        /// <summary>
        /// Signals that a quickplay room is complete, carrying only the room.
        /// </summary>
        public delegate void QuickplayRoomCompleteHandler(Services services, CobraRoom room);

        // ====================================== //
        // ==== OnJoinQuickplayRoomError ========== //
        // ====================================== //
        public event JoinQuickplayRoomErrorHandler JoinQuickplayRoomError
        {
            add
            {
                eventManager.JoinQuickplayRoomErrorHandler += value;
            }
            remove
            {
                eventManager.JoinQuickplayRoomErrorHandler -= value;
            }
        }
        /// <summary>
        /// Quickplay join failures arrive as a code plus message, separate from the plain room join
        /// error.
        /// </summary>
        public delegate void JoinQuickplayRoomErrorHandler(Services services, int errorCode, string errorMessage);

        // ====================================== //
        // ==== OnRejoinQuickplayRoomError ========= //
        // ====================================== //
        public event RejoinQuickplayRoomErrorHandler RejoinQuickplayRoomError
        {
            add
            {
                eventManager.RejoinQuickplayRoomErrorHandler += value;
            }
            remove
            {
                eventManager.RejoinQuickplayRoomErrorHandler -= value;
            }
        }
        /// <summary>
        /// Rejoin failures arrive as a code plus message, separate from the first-join error.
        /// </summary>
        public delegate void RejoinQuickplayRoomErrorHandler(Services services, int errorCode, string errorMessage);

        // ====================================== //
        // ==== OnUserCountChanged ================ //
        // ====================================== //
        public event UserCountChangedHandler UserCountChanged
        {
            add
            {
                eventManager.UserCountChangedHandler += value;
            }
            remove
            {
                eventManager.UserCountChangedHandler -= value;
            }
        }
        /// <summary>
        /// Carries both counts for the room: userCount for users and spectatorCount for spectators.
        /// </summary>
        public delegate void UserCountChangedHandler(Services services, CobraRoom room, int userCount, int spectatorCount);

        // ====================================== //
        // ==== OnUserEnterRoom =================== //
        // ====================================== //
        public event UserEnterRoomHandler UserEnterRoom
        {
            add
            {
                eventManager.UserEnterRoomHandler += value;
            }
            remove
            {
                eventManager.UserEnterRoomHandler -= value;
            }
        }
        /// <summary>
        /// Signals a user entering a room, with the room and the player who entered.
        /// </summary>
        public delegate void UserEnterRoomHandler(Services services, CobraRoom room, CobraPlayer user);

        // ====================================== //
        // ==== OnUserExitRoom ==================== //
        // ====================================== //
        public event UserExitRoomHandler UserExitRoom
        {
            add
            {
                eventManager.UserExitRoomHandler += value;
            }
            remove
            {
                eventManager.UserExitRoomHandler -= value;
            }
        }
        /// <summary>
        /// Signals a user leaving a room, with the room and the player who left.
        /// </summary>
        public delegate void UserExitRoomHandler(Services services, CobraRoom room, CobraPlayer user);

        // ========================================= //
        // ==== OnUserVariablesUpdate ============== //
        // ========================================= //
        public event UserVariablesUpdateHandler UserVariablesUpdate
        {
            add
            {
                eventManager.UserVariablesUpdateHandler += value;
            }
            remove
            {
                eventManager.UserVariablesUpdateHandler -= value;
            }
        }
        /// <summary>
        /// changedVars is an untyped ArrayList holding the variables that changed for this user.
        /// </summary>
        public delegate void UserVariablesUpdateHandler(Services services, CobraPlayer user, ArrayList changedVars);

        // ====================================== //
        // ==== OnRoomMessage ===================== //
        // ====================================== //
        public event RoomMessageHandler RoomMessage
        {
            add
            {
                eventManager.RoomMessageHandler += value;
            }
            remove
            {
                eventManager.RoomMessageHandler -= value;
            }
        }
        /// <summary>
        /// For offline rooms SendMessageToRoom raises this itself, passing as sender the room
        /// player whose IsMe is true, or null when none matches.
        /// </summary>
        public delegate void RoomMessageHandler(Services services, CobraRoom room, CobraPlayer sender, CobraObject data);

        // ====================================== //
        // ==== OnAIPlayerAdded ================== //
        // ====================================== //
        public event AIPlayerAddedHandler AIPlayerAdded
        {
            add
            {
                eventManager.AIPlayerAddedHandler += value;
            }
            remove
            {
                eventManager.AIPlayerAddedHandler -= value;
            }
        }
        /// <summary>
        /// For offline rooms AddAIPlayer raises this directly after adding the player to
        /// room.Players; for online rooms ConnectorManager is left to raise it.
        /// </summary>
        public delegate void AIPlayerAddedHandler(Services services, CobraRoom room, CobraPlayer aiPlayer);

        // ====================================== //
        // ==== OnInviteeAdded ================== //
        // ====================================== //
        public event InviteeAddedHandler InviteeAdded
        {
            add
            {
                eventManager.InviteeAddedHandler += value;
            }
            remove
            {
                eventManager.InviteeAddedHandler -= value;
            }
        }
        /// <summary>
        /// Carries the room and the buddy added to it as an invitee.
        /// </summary>
        public delegate void InviteeAddedHandler(Services services, CobraRoom room, CobraBuddy invitee);

        // ====================================== //
        // ==== OnInvitationDeclined ================== //
        // ====================================== //
        public event InvitationDeclinedHandler InvitationDeclined
        {
            add
            {
                eventManager.InvitationDeclinedHandler += value;
            }
            remove
            {
                eventManager.InvitationDeclinedHandler -= value;
            }
        }
        /// <summary>
        /// Carries the room, the buddy that declined and the reason text given by the decliner.
        /// </summary>
        public delegate void InvitationDeclinedHandler(Services services, CobraRoom room, CobraBuddy buddy, string reason);

        // ====================================== //
        // ==== OnPlayerReplaced ================== //
        // ====================================== //
        public event PlayerReplacedHandler PlayerReplaced
        {
            add
            {
                eventManager.PlayerReplacedHandler += value;
            }
            remove
            {
                eventManager.PlayerReplacedHandler -= value;
            }
        }
        /// <summary>
        /// The new player comes before the old one here, the reverse of ReplacePlayer's parameter
        /// order.
        /// </summary>
        public delegate void PlayerReplacedHandler(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer);
        // ====================================== //
        // ==== OnMasterChanged ============== //
        // ====================================== //
        public event MasterChangedHandler MasterChanged
        {
            // Same forwarding pattern; the matching delegate type is declared after the
            // PlayerPauseChanged event.
            add
            {
                eventManager.MasterChangedHandler += value;
            }
            remove
            {
                eventManager.MasterChangedHandler -= value;
            }
        }
        // ====================================== //
        // ==== OnPlayerPauseChanged ============== //
        // ====================================== //
        public event PlayerPauseChangedHandler PlayerPauseChanged
        {
            // Same forwarding pattern as the other events.
            add
            {
                eventManager.PlayerPauseChangedHandler += value;
            }
            remove
            {
                eventManager.PlayerPauseChangedHandler -= value;
            }
        }
        /// <summary>
        /// Carries the room and the player who is now its master.
        /// </summary>
        public delegate void MasterChangedHandler(Services services, CobraRoom room, CobraPlayer master);
        /// <summary>
        /// Carries the player and the pause state that player now has.
        /// </summary>
        public delegate void PlayerPauseChangedHandler(Services services, CobraPlayer player, bool pauseStatus);
        // ====================================== //
        // ==== OnUserMessage ==================== //
        // ====================================== //
        public event UserMessageHandler UserMessage
        {
            // Same forwarding pattern as the other events.
            add
            {
                eventManager.UserMessageHandler += value;
            }
            remove
            {
                eventManager.UserMessageHandler -= value;
            }
        }
        /// <summary>
        /// A direct user message carries a string plus structured data, unlike room messages, which
        /// carry only the data.
        /// </summary>
        public delegate void UserMessageHandler(Services services, CobraPlayer sender, string message, CobraObject data);

        /// <summary>
        /// Exposes the shared event manager so other code, AddAIPlayer among it, can dispatch
        /// events without going through ConnectorManager.
        /// </summary>
        public MultiplayerEventManager EventManager
        {
            get
            {
                return eventManager;
            }
        }

        /// <summary>
        /// One processing step for the connector. ProcessMultiplayerEvent calls it once per fixed
        /// step while connected, so queued network activity and its events advance only as often as
        /// this runs.
        /// </summary>
        public void FixedUpdate()
        {
            connectorManager.FixedUpdate();
        }
        #endregion

        #region buddies

        /// <summary>
        /// Each asynchronous buddy operation takes a success and an error handler; the async paths
        /// reject a null handler through checkHandlerNotNull before any request is sent.
        /// </summary>
        public delegate void RequestBuddySuccessHandler(Services sender);
        public delegate void RequestBuddyErrorHandler(Services sender, ServiceException e);

        public delegate void CancelBuddyRequestSuccessHandler(Services sender);
        public delegate void CancelBuddyRequestErrorHandler(Services sender, ServiceException e);

        public delegate void ConfirmBuddyRequestSuccessHandler(Services sender);
        public delegate void ConfirmBuddyRequestErrorHandler(Services sender, ServiceException e);

        public delegate void RemoveBuddySuccessHandler(Services sender);
        public delegate void RemoveBuddyErrorHandler(Services sender, ServiceException e);

        public delegate void ListBuddiesSuccessHandler(Services sender, List<CobraBuddy> buddyList);
        public delegate void ListBuddiesErrorHandler(Services sender, ServiceException e);

        /// <summary>
        /// Completion handler for buddy requests; beyond the usual success and error routing it
        /// sends an optional push notification and an optional user message once the server has
        /// accepted the request.
        /// </summary>
        private class RequestBuddyHandlerWrapper : ServiceHandlerWrapper
        {
            public MultiplayerService.RequestBuddySuccessHandler Success;
            public MultiplayerService.RequestBuddyErrorHandler Error;
            /// <summary>
            /// Null when the overload used has no push parameters; the notification is then
            /// skipped.
            /// </summary>
            private CobraNotification notification;
            /// <summary>
            /// Null except in the overload that also stores a user message for the buddy.
            /// </summary>
            private CobraUserMessage message;

            public RequestBuddyHandlerWrapper(CobraNotification notification, CobraUserMessage message, MultiplayerService.RequestBuddySuccessHandler success, MultiplayerService.RequestBuddyErrorHandler error)
            {
                this.notification = notification;
                this.message = message;
                Success = success;
                Error = error;
            }

            /// <summary>
            /// Called by the web client when the upload finishes; follow-up sends happen here, and
            /// the caller's handlers are queued to the main thread.
            /// </summary>
            public void Complete(System.Object sender, UploadValuesCompletedEventArgs args)
            {
                try
                {
                    // Reading args.Result rethrows any error of the upload, and ProcessResponse
                    // can throw on a service error; either way control goes to the outer catch and
                    // only Error is queued.
                    invoker.ProcessResponse((WebClient)sender, args.Result);
                    // The notification and message follow only an accepted request. An exception
                    // thrown synchronously by either follow-up call also goes to the catch, so
                    // Error is reported although the buddy change itself succeeded.
                    if (notification != null)
                    {
                        services.Multiplayer.SendBuddyRequestNotification(notification);
                    }
                    if (message != null)
                    {
                        // The message update gets empty handlers, so its asynchronous outcome
                        // never reaches the caller.
                        services.Multiplayer.UpdateUserMessageAsync(message,
                                                                    (Services s) => { },
                                                                    (Services s, ServiceException e) => { });
                    }
                    // Success runs inside its own try, so an exception thrown by the caller's
                    // success handler is turned into a call to that caller's error handler.
                    Loom.QueueOnMainThread(() =>
                    {
                        try
                        {
                            Success(services);
                        }
                        catch (Exception e)
                        {
                            Error(services, invoker.WrapServiceException(e));
                        }
                    });
                }
                catch (Exception e)
                {
                    // The caught exception is captured by the lambda and wrapped on the main
                    // thread before Error is called.
                    Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
                }
            }
        }

	    /// <summary>
	    /// Replaces whatever Data the notification held with a single is_buddy_invite entry set to
	    /// "true"; the receiving client's HandleRemoteNotification looks for exactly this key and
	    /// value to raise ReceiveBuddyRequest.
	    /// </summary>
	    private void SendBuddyRequestNotification(CobraNotification notification) {
		    Dictionary<string,string> notificationData = new Dictionary<string,string>();
		    notificationData.Add("is_buddy_invite", "true");
		    notification.Data = notificationData;
		    SendNotification(notification);
	    }

	    /// <summary>
	    /// Forwards the notification's fields as a push to notification.UserKey; the null success
	    /// and error handlers mean the outcome of the push is not reported to anyone.
	    /// </summary>
	    private void SendNotification(CobraNotification notification) {
		    services.User.NotifyUserPushNotificationAsync(notification.UserKey, notification.AlertButtonKey, notification.AlertTextKey, 
			        notification.AlertTextArgs, notification.Data, notification.Badge, notification.Sound, null, null);
	    }

	    /// <summary>
	    /// Blocking request from the current user to the buddy, without push or message; failures
	    /// are thrown as the exception from WrapServiceException.
	    /// </summary>
	    public void RequestBuddy(string buddyUserKey) {
		    RequestBuddy(services.CurrentUser.Key, buddyUserKey, null, null, true, null, null);
	    }

        /// <summary>
        /// Asynchronous request from the current user; both handlers are required.
        /// </summary>
        public void RequestBuddyAsync(string buddyUserKey, RequestBuddySuccessHandler success, RequestBuddyErrorHandler error)
        {
            RequestBuddy(services.CurrentUser.Key, buddyUserKey, null, null, false, success, error);
        }

        /// <summary>
        /// Asks for the relationship in both directions. The first request goes from the current
        /// user to the buddy; only when it succeeds does the wrapped handler send a second request
        /// with the two keys swapped, then call the caller's success at once without waiting for
        /// the second reply.
        /// </summary>
        public void RequestBuddyTwoWayAsync(string buddyUserKey, RequestBuddySuccessHandler success, RequestBuddyErrorHandler error)
        {
            RequestBuddySuccessHandler s = new RequestBuddySuccessHandler((Services sender) =>
            {
                // The reverse request has an empty success handler and shares the caller's error
                // handler, so error can fire after success has already been reported. If this call
                // throws synchronously, the wrapper's try around Success routes it to error too.
                RequestBuddy(buddyUserKey, services.CurrentUser.Key, null, null, false, (Services reverseSender) => { }, error);
                // Unlike the other async methods, a null success is accepted here, because the
                // handler checked by RequestBuddy is the non-null wrapper s; error is still
                // checked and required.
                if (success != null)
                {
                    success(sender);
                }
            });

            RequestBuddy(services.CurrentUser.Key, buddyUserKey, null, null, false, s, error);
        }
		
		/// <summary>
		/// Also sends a push to the buddy once the request is accepted; the push Data is
		/// overwritten with the buddy-invite marker, so alertTextArgs and the alert keys are the
		/// only custom content.
		/// </summary>
		public void RequestBuddyAsync(string buddyUserKey, string alertButtonKey, string alertTextKey, 
		      string[] alertTextArgs, int badge, string sound, RequestBuddySuccessHandler success, RequestBuddyErrorHandler error) {
		    CobraNotification notification = new CobraNotification(buddyUserKey, alertButtonKey, alertTextKey, alertTextArgs, badge, sound);
		    RequestBuddy(services.CurrentUser.Key, buddyUserKey, notification, null, false, success, error);
	    }

        /// <summary>
        /// Also stores a user message from the current user to the buddy after the request
        /// succeeds, in addition to the push notification.
        /// </summary>
        public void RequestBuddyAsync(string buddyUserKey, string alertButtonKey, string alertTextKey,
              string[] alertTextArgs, int badge, string sound,
              string messageType, string messageStatus, string messageContent, string messageData,
              RequestBuddySuccessHandler success, RequestBuddyErrorHandler error)
        {
            CobraNotification notification = new CobraNotification(buddyUserKey, alertButtonKey, alertTextKey, alertTextArgs, badge, sound);
            CobraUserMessage message = new CobraUserMessage(null, services.CurrentUser.Key, buddyUserKey,
                                                            messageType, messageStatus, messageContent, messageData,
                                                            null, null);
            RequestBuddy(services.CurrentUser.Key, buddyUserKey, notification, message, false, success, error);
        }

        /// <summary>
        /// Shared implementation. userKey is a parameter, not always the current user, so
        /// RequestBuddyTwoWayAsync can send the reverse request from the buddy's side.
        /// </summary>
        private void RequestBuddy(string userKey, string buddyUserKey, CobraNotification notification, CobraUserMessage message, bool sync, RequestBuddySuccessHandler success, RequestBuddyErrorHandler error)
        {
            try
            {
                // Validation comes before any request is built; a failing check throws and the
                // catch below rewraps it like any other failure.
                checkParam("buddy-user-key", buddyUserKey, 36, false);

                // Default arguments from the base class come first, then the request's own keys;
                // status is always requested here.
                Dictionary<string, string> args = GetDefaultArgs();
                args.Add("user-key", userKey);
                args.Add("buddy-user-key", buddyUserKey);
                args.Add("status", MultiplayerService.BUDDY_STATUS_REQUESTED);

                // In the blocking path the notification and message follow only after
                // InvokeService returns without throwing, and the message update blocks as well.
                if (sync)
                {
                    Invoker.InvokeService("multiplayer/buddy/change", args);
                    if (notification != null)
                    {
                        SendBuddyRequestNotification(notification);
                    }
                    if (message != null)
                    {
                        UpdateUserMessage(message);
                    }

                    return;
                }
                else
                {
                    // Handlers are checked only in the asynchronous path; a null handler throws
                    // before any network call and leaves through the catch.
                    checkHandlerNotNull("success", success);
                    checkHandlerNotNull("error", error);
                    RequestBuddyHandlerWrapper wrapper = new RequestBuddyHandlerWrapper(notification, message, success, error);
                    // The wrapper's invoker and services must be set before the call starts,
                    // because Complete uses both and may run as soon as the upload finishes.
                    wrapper.invoker = Invoker;
                    wrapper.services = services;
                    Invoker.InvokeServiceAsync("multiplayer/buddy/change", args, null, wrapper.Complete, null);
                }
            }
            catch (Exception e)
            {
                // Every exception raised here, argument checks included, reaches the caller in the
                // form WrapServiceException gives it.
                throw Invoker.WrapServiceException(e);
            }
        }
			
		/// <summary>
		/// Withdraws the current user's pending request to the buddy by sending the cancelled
		/// status; blocks until the service answers.
		/// </summary>
		public void CancelBuddyRequest(string buddyUserKey) {
			CancelBuddyRequest(buddyUserKey, true, null, null);
		}

		/// <summary>
		/// Asynchronous cancel; both handlers are required.
		/// </summary>
		public void CancelBuddyRequestAsync(string buddyUserKey, CancelBuddyRequestSuccessHandler success, CancelBuddyRequestErrorHandler error) {
			CancelBuddyRequest(buddyUserKey, false, success, error);
		}

		/// <summary>
		/// Same request shape as the other buddy changes, always from the current user and always
		/// with the cancelled status.
		/// </summary>
		private void CancelBuddyRequest(string buddyUserKey, bool sync, CancelBuddyRequestSuccessHandler success, CancelBuddyRequestErrorHandler error) {
			try {
				checkParam("buddy-user-key", buddyUserKey, 36, false);
				
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("user-key", services.CurrentUser.Key);
				args.Add("buddy-user-key", buddyUserKey);
				args.Add("status", MultiplayerService.BUDDY_STATUS_CANCEL);
				
				if (sync) {
					Invoker.InvokeService("multiplayer/buddy/change", args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					CancelBuddyRequestHandlerWrapper wrapper = new CancelBuddyRequestHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync("multiplayer/buddy/change", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/// <summary>
		/// Completion handler for cancel: processes the response, then queues Success or Error on
		/// the main thread, turning an exception from Success into an Error call.
		/// </summary>
		private class CancelBuddyRequestHandlerWrapper : ServiceHandlerWrapper {
			public CancelBuddyRequestSuccessHandler Success;
			public CancelBuddyRequestErrorHandler Error;
						
			public CancelBuddyRequestHandlerWrapper(CancelBuddyRequestSuccessHandler success, CancelBuddyRequestErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
					invoker.ProcessResponse((WebClient)sender, args.Result);
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services); 
						} catch (Exception e) {
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Confirm, reject and reject-and-block share one implementation and differ only in the
		/// status string they send.
		/// </summary>
		public void ConfirmBuddyRequest(string buddyUserKey) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_CONFIRMED, buddyUserKey, true, null, null);
		}

		public void ConfirmBuddyRequestAsync(string buddyUserKey, ConfirmBuddyRequestSuccessHandler success, ConfirmBuddyRequestErrorHandler error) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_CONFIRMED, buddyUserKey, false, success, error);
		}

		/// <summary>
		/// Sends the rejected status for the buddy's request; blocks until the service answers.
		/// </summary>
		public void RejectBuddyRequest(string buddyUserKey) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_REJECTED, buddyUserKey, true, null, null);
		}

		public void RejectBuddyRequestAsync(string buddyUserKey, ConfirmBuddyRequestSuccessHandler success, ConfirmBuddyRequestErrorHandler error) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_REJECTED, buddyUserKey, false, success, error);
		}

		/// <summary>
		/// Sends the blocked status; this is the same request RemoveAndBlockBuddy makes.
		/// </summary>
		public void RejectAndBlockBuddyRequest(string buddyUserKey) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_BLOCKED, buddyUserKey, true, null, null);
		}

		public void RejectAndBlockBuddyRequestAsync(string buddyUserKey, ConfirmBuddyRequestSuccessHandler success, ConfirmBuddyRequestErrorHandler error) {
			ConfirmBuddyRequest(MultiplayerService.BUDDY_STATUS_BLOCKED, buddyUserKey, false, success, error);
		}

		/// <summary>
		/// status is taken as given, so any string from the caller is sent to
		/// multiplayer/buddy/change with the current user as user-key.
		/// </summary>
		private void ConfirmBuddyRequest(string status, string buddyUserKey, bool sync, ConfirmBuddyRequestSuccessHandler success, ConfirmBuddyRequestErrorHandler error) {
			try {
				checkParam("buddy-user-key", buddyUserKey, 36, false);
				
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("user-key", services.CurrentUser.Key);
				args.Add("buddy-user-key", buddyUserKey);
				args.Add("status", status);
				
				if (sync) {
					Invoker.InvokeService("multiplayer/buddy/change", args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					ConfirmBuddyRequestHandlerWrapper wrapper = new ConfirmBuddyRequestHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync("multiplayer/buddy/change", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/// <summary>
		/// Completion handler for confirm, reject and block, with the same main-thread routing as
		/// the other buddy wrappers.
		/// </summary>
		private class ConfirmBuddyRequestHandlerWrapper : ServiceHandlerWrapper {
			public ConfirmBuddyRequestSuccessHandler Success;
			public ConfirmBuddyRequestErrorHandler Error;
			
			public ConfirmBuddyRequestHandlerWrapper(ConfirmBuddyRequestSuccessHandler success, ConfirmBuddyRequestErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
					invoker.ProcessResponse((WebClient)sender, args.Result);
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services); 
						} catch (Exception e) {
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Remove and remove-and-block share one implementation; the blocked variant sends exactly
		/// the same arguments as RejectAndBlockBuddyRequest.
		/// </summary>
		public void RemoveBuddy(string buddyUserKey) {
			RemoveBuddy(MultiplayerService.BUDDY_STATUS_REMOVED, buddyUserKey, true, null, null);
		}

		public void RemoveBuddyAsync(string buddyUserKey, RemoveBuddySuccessHandler success, RemoveBuddyErrorHandler error) {
			RemoveBuddy(MultiplayerService.BUDDY_STATUS_REMOVED, buddyUserKey, false, success, error);
		}

		public void RemoveAndBlockBuddy(string buddyUserKey) {
			RemoveBuddy(MultiplayerService.BUDDY_STATUS_BLOCKED, buddyUserKey, true, null, null);
		}

		public void RemoveAndBlockBuddyAsync(string buddyUserKey, RemoveBuddySuccessHandler success, RemoveBuddyErrorHandler error) {
			RemoveBuddy(MultiplayerService.BUDDY_STATUS_BLOCKED, buddyUserKey, false, success, error);
		}

		/// <summary>
		/// Sends the given status for the current user and the buddy to multiplayer/buddy/change.
		/// </summary>
		private void RemoveBuddy(string status, string buddyUserKey, bool sync, RemoveBuddySuccessHandler success, RemoveBuddyErrorHandler error) {
			try {
				checkParam("buddy-user-key", buddyUserKey, 36, false);
				
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("user-key", services.CurrentUser.Key);
				args.Add("buddy-user-key", buddyUserKey);
				args.Add("status", status);
				
				if (sync) {
					Invoker.InvokeService("multiplayer/buddy/change", args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					RemoveBuddyHandlerWrapper wrapper = new RemoveBuddyHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync("multiplayer/buddy/change", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/// <summary>
		/// Completion handler for remove and remove-and-block, with the same routing as the other
		/// buddy wrappers.
		/// </summary>
		private class RemoveBuddyHandlerWrapper : ServiceHandlerWrapper {
			public RemoveBuddySuccessHandler Success;
			public RemoveBuddyErrorHandler Error;
			
			public RemoveBuddyHandlerWrapper(RemoveBuddySuccessHandler success, RemoveBuddyErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
					invoker.ProcessResponse((WebClient)sender, args.Result);
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services); 
						} catch (Exception e) {
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Lists are available only asynchronously; the three methods differ only in the filter
		/// they send.
		/// </summary>
		public void ListAllBuddiesAsync(ListBuddiesSuccessHandler success, ListBuddiesErrorHandler error) {
			ListBuddies(LIST_BUDDIES_ALL, false, success, error);
		}

		public void ListConfirmedBuddiesAsync(ListBuddiesSuccessHandler success, ListBuddiesErrorHandler error) {
			ListBuddies(LIST_BUDDIES_CONFIRMED, false, success, error);
		}

		public void ListRequestedBuddiesAsync(ListBuddiesSuccessHandler success, ListBuddiesErrorHandler error) {
			ListBuddies(LIST_BUDDIES_REQUESTED, false, success, error);
		}

		/// <summary>
		/// The current user's key and the filter are sent to multiplayer/buddy/list; the result
		/// arrives through ListBuddiesHandlerWrapper.
		/// </summary>
		private void ListBuddies(string status, bool sync, ListBuddiesSuccessHandler success, 
			ListBuddiesErrorHandler error) {
			try {
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("user-key", services.CurrentUser.Key);
				args.Add("status", status);
				
				if (sync) {
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					ListBuddiesHandlerWrapper wrapper = new ListBuddiesHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
                    wrapper.connectorManager = connectorManager;
					Invoker.InvokeServiceAsync("multiplayer/buddy/list", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/// <summary>
		/// Extends the shared wrapper base with a reference to the connector manager.
		/// </summary>
		private class MultiplayerServiceHandlerWrapper : ServiceHandlerWrapper {
			public ConnectorManager connectorManager;
		}

		/// <summary>
		/// Parses the buddy list before switching threads, so XML errors are handled by the outer
		/// catch instead of reaching Success.
		/// </summary>
		private class ListBuddiesHandlerWrapper : MultiplayerServiceHandlerWrapper {
			public ListBuddiesSuccessHandler Success;
			public ListBuddiesErrorHandler Error;
			
			public ListBuddiesHandlerWrapper(ListBuddiesSuccessHandler success, ListBuddiesErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			/// <summary>
			/// Both failure paths log the exception through services before queueing Error, unlike
			/// the change wrappers, which only report it.
			/// </summary>
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
				    byte[] data = invoker.ProcessResponse((WebClient)sender, args.Result);
					List<CobraBuddy> buddyList = CobraBuddy.ParseBuddyListFromXml(byteArrayToXml(data));	
					
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services, buddyList); 
						} catch (Exception e) {
		                    services.LogException(e);
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
                    services.LogException(e);
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Reduces the parsed list to a single result: the first buddy when there is any, otherwise
		/// Success is still called, with null.
		/// </summary>
		private class FindBuddyHandlerWrapper : ServiceHandlerWrapper {
			public FindBuddySuccessHandler Success;
			public FindBuddyErrorHandler Error;

			public FindBuddyHandlerWrapper(FindBuddySuccessHandler success, FindBuddyErrorHandler error) {
				Success = success;
				Error = error;
			}

			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
				    byte[] data = invoker.ProcessResponse((WebClient)sender, args.Result);
					List<CobraBuddy> buddyList = CobraBuddy.ParseBuddyListFromXml(byteArrayToXml(data));
					
					Loom.QueueOnMainThread(() => { 
						try {
							if (buddyList.Count > 0) {
								Success(services, buddyList[0]); 
							} else {
								Success(services, null);
							}
						} catch (Exception e) {
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/**
		 *  Find a buddy
		 */

		public delegate void FindBuddySuccessHandler(Services sender, CobraBuddy buddy);
		/// <summary>
		/// A search that finds nobody goes to the success handler with null, not to this error
		/// handler.
		/// </summary>
		public delegate void FindBuddyErrorHandler(Services sender, ServiceException e);

		/**
		 * Find buddy synchronously
		 * @param query The user key or login name of the user to search for.
		 * @return Returns the first buddy found. Returns null if none was found.
		 * @throws ServiceException thrown when a network error occurs or the service reports an error.
		 */
		public CobraBuddy FindBuddy(string query) {
			// Blocking search; returns null when nothing matches.
			return FindBuddy(query, true, null, null);
		}

		/**
		 * Find buddy asynchronously
		 * @param query The user key or login name of the user to search for.
		 * @param success Handles the find buddy success. Callback signature: (Services sender, CobraBuddy buddy)
		 * @param error Handles the find buddy error. Callback signature: (Services sender, ServiceException e)
		 * @return Returns null.
		 */
		public CobraBuddy FindBuddyAsync(string query, FindBuddySuccessHandler success, FindBuddyErrorHandler error) {
			// The return value is always null on this path; the result comes only through the
			// handlers.
			return FindBuddy(query, false, success, error);
		}
		
		/**
		 * Implementation
		 */
		private CobraBuddy FindBuddy(string query, bool sync, FindBuddySuccessHandler success, 
			FindBuddyErrorHandler error) {
			// query is sent as given, without the length check the buddy change calls apply to
			// their keys.
			try {
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("user-key", services.CurrentUser.Key);
				args.Add("query", query);
				
				if (sync) {
					// Example: when the parsed list holds two buddies, the first is returned; when
					// it is empty, control falls through to the final return null.
					byte[] data = Invoker.InvokeService("multiplayer/buddy/find", args);
					List<CobraBuddy> buddyList = CobraBuddy.ParseBuddyListFromXml(byteArrayToXml(data));
					if (buddyList.Count > 0) {
						return buddyList[0];
					}
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					FindBuddyHandlerWrapper wrapper = new FindBuddyHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync("multiplayer/buddy/find", args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
			// Reached by the async path and by a blocking search with no match.
			return null;
		}
		#endregion

		#region UserMessages

		/**
		 * Update User message synchronously
		 * @param message The user message to updated
		 * @throws ServiceException thrown when a network error occurs or the service reports an error.
		 */
		public void UpdateUserMessage(CobraUserMessage message) {
			// Blocking update of every field of the message.
			UpdateUserMessage(message, true, null, null);
		}
		
		
		/**
		 * Update User message asynchronously
		 * @param message The user message to be updated
		 * @param success Handles the update user message success. Callback signature: (Services sender)
		 * @param error Handles the update user message error. Callback signature: (Services sender, ServiceException e)
		 */
		public void UpdateUserMessageAsync(CobraUserMessage message, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
			// Asynchronous update; RequestBuddyHandlerWrapper uses this with empty handlers.
			UpdateUserMessage(message, false, success, error);
		}
		
		/**
		 * Implementation
		 */
		protected void UpdateUserMessage(CobraUserMessage message, bool sync, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
		    // All seven message fields are added whether empty or not, unlike ListUserMessages,
		    // which adds only non-empty filter fields.
		    string serviceName = "multiplayer/message/update";
		    
			try {
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("message-key", message.Key);
                args.Add("sender-key", message.Sender);
                args.Add("receiver-key", message.Receiver);
                args.Add("type", message.Type);
                args.Add("status", message.Status);
                args.Add("message", message.Message);
                args.Add("data", message.Data);
				
				if (sync) {
					// The response body is not read; success means only that InvokeService did not
					// throw.
					Invoker.InvokeService(serviceName, args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					UpdateUserMessageHandlerWrapper wrapper = new UpdateUserMessageHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync(serviceName, args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/**
		 * Update User message status synchronously
		 * @param messageKey The user message key to update
		 * @param status The new user message status
		 * @throws ServiceException thrown when a network error occurs or the service reports an error.
		 */
		public void UpdateUserMessageStatus(string messageKey, string status) {
			// Blocking change of only the status of the message with the given key.
			UpdateUserMessageStatus(messageKey, status, true, null, null);
		}

        /**
         * Update User message status asynchronously
         * @param messageKey The user message key to update
		 * @param status The new user message status
		 * @param success Handles the update success. Callback signature: (Services sender)
		 * @param error Handles the update error. Callback signature: (Services sender, ServiceException e)
         */
        public void UpdateUserMessageStatusAsync(string messageKey, string status, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
			// Asynchronous status change; both handlers are required.
			UpdateUserMessageStatus(messageKey, status, false, success, error);
		}

		/**
		 * Implementation
		 */
		protected void UpdateUserMessageStatus(string messageKey, string status, bool sync, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
		    // Only the key and new status are sent; the message's other fields stay as they are on
		    // the server.
		    string serviceName = "multiplayer/message/updatestatus";
		    
			try {
				Dictionary<string,string> args = GetDefaultArgs();
                args.Add("message-key", messageKey);
                args.Add("status", status);
				
				if (sync) {
					Invoker.InvokeService(serviceName, args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					UpdateUserMessageHandlerWrapper wrapper = new UpdateUserMessageHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync(serviceName, args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		/**
		 * Update all matching CobraUserMessages asynchronously.
		 * @param filter CobraUserMessage used to find messages. Use params from specs: sender, receiver, type, status & message-key
		 * @param newStatus New status 
		 * @param success Handles the update user success. Callback signature: (Services sender)
		 * @param error Handles the update user error. Callback signature: (Services sender, ServiceException e)
		 */
		public void UpdateUserMessageStatusBulkAsync(CobraUserMessage filter, string newStatus, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
			// Bulk status change without moving messages to another receiver.
			UpdateUserMessageStatusBulk(filter, newStatus, null, false, success, error);
		}
		
		public void UpdateUserMessageStatusBulkAsync(CobraUserMessage filter, string newStatus, string newReceiver, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
			// Bulk status change that also sets newReceiver as the receiver of every matching
			// message.
			UpdateUserMessageStatusBulk(filter, newStatus, newReceiver, false, success, error);
		}

		/**
		 * Implementation
		 */
		protected void UpdateUserMessageStatusBulk(CobraUserMessage filter, string newStatus, string newReceiver, bool sync, UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
		    // Matching messages are selected by sender, receiver, type, status and message text
		    // from the filter; filter.Key is not sent here.
		    string serviceName = "multiplayer/message/updatestatusbulk";
		    
			try {
				Dictionary<string,string> args = GetDefaultArgs();
				args.Add("sender-key", filter.Sender);
          		args.Add("receiver-key", filter.Receiver);
          		args.Add("type", filter.Type);
				args.Add("status", filter.Status);
          		args.Add("message", filter.Message);
				args.Add("status-new", newStatus);
     			// receiver-key-new is omitted when null; an empty string is still sent.
     			if (newReceiver != null) {
					args.Add("receiver-key-new", newReceiver);    			
     			}
				
				if (sync) {
					Invoker.InvokeService(serviceName, args);
					return;
				} else {
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					UpdateUserMessageHandlerWrapper wrapper = new UpdateUserMessageHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync(serviceName, args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
		}
		
		
		/**
		 * Get list of User messages synchronously
		 * @param filter CobraUserMessage used to find messages. Use params from specs: sender, receiver, type, status & message-key
		 * @return Returns null; sync mode is not supported.
		 */
		public List<CobraUserMessage> ListUserMessages(CobraUserMessage filter) {
			// Always returns null: with sync set, the implementation logs an error and makes no
			// request.
			return ListUserMessages(filter, string.Empty, string.Empty, true, null, null);
		}

        /**
         * Get list of user messages asynchronously
		 * @param filter CobraUserMessage used to find messages. Use params from specs: sender, receiver, type, status & message-key
         * @param success Handles the list user messages success. Callback signature: (Services sender, List<CobraUserMessage> messages)
         * @param error Handles the list user messages error. Callback signature: (Services sender, ServiceException e)
         */
		public void ListUserMessagesAsync(CobraUserMessage filter, ListUserMessagesSuccessHandler success, ListUserMessagesErrorHandler error) {
			// Empty strings for the two before-bounds mean neither bound is sent.
			ListUserMessages(filter, string.Empty, string.Empty, false, success, error);
		}
		
		/// <summary>
		/// Adds upper time bounds to the filter, alongside the lower bounds taken from
		/// filter.Inserted and filter.Updated.
		/// </summary>
		public void ListUserMessagesAsync(CobraUserMessage filter, string insertedBefore, string updatedBefore, ListUserMessagesSuccessHandler success, ListUserMessagesErrorHandler error) {
			ListUserMessages(filter, insertedBefore, updatedBefore, false, success, error);
		}


		/**
		 * Implementation
		 */
		
		protected List<CobraUserMessage> ListUserMessages(CobraUserMessage filter, string insertedBefore, string updatedBefore, bool sync, ListUserMessagesSuccessHandler success, 
			ListUserMessagesErrorHandler error) {
		    // Results arrive only through the handlers; the method returns null in every path.
		    string serviceName = "multiplayer/message/get";
			try {
				Dictionary<string,string> args = GetDefaultArgs();
                // Each filter field is added only when non-empty. Example: a filter with only
                // Receiver "r1" and Status "new" sends the default arguments plus receiver-key and
                // status.
                if (!string.IsNullOrEmpty(filter.Key))
                {
				    args.Add("message-key", filter.Key);
                }
                if (!string.IsNullOrEmpty(filter.Sender))
                {
                    args.Add("sender-key", filter.Sender);
                }
                if (!string.IsNullOrEmpty(filter.Receiver))
                {
                    args.Add("receiver-key", filter.Receiver);
                }
                if (!string.IsNullOrEmpty(filter.Type))
                {
                    args.Add("type", filter.Type);
                }
                if (!string.IsNullOrEmpty(filter.Status))
                {
                    args.Add("status", filter.Status);
                }
                if (!string.IsNullOrEmpty(filter.Message))
                {
                    args.Add("message", filter.Message);
                }
                // filter.Inserted and filter.Updated are sent as lower bounds, inserted-after and
                // updated-after, while the separate parameters supply the upper bounds.
                if (!string.IsNullOrEmpty(filter.Inserted))
                {
                    args.Add("inserted-after", filter.Inserted);
                }
                if (!string.IsNullOrEmpty(filter.Updated))
                {
                    args.Add("updated-after", filter.Updated);
                }
				if (!string.IsNullOrEmpty(insertedBefore))
				{
					args.Add("inserted-before", insertedBefore);
				}
				if (!string.IsNullOrEmpty(updatedBefore))
				{
					args.Add("updated-before", updatedBefore);
				}

                // The count includes the default arguments as well as the filter ones. When it is
                // zero, error is called directly on the current thread, not through Loom, and no
                // exception is thrown.
                if (args.Count == 0)
                {
                    services.LogError("MultiplayerService:ListUserMessages : at least 1 argument is needed to get a list of messages!");
                    if (error != null)
                    {
				        error(services, new ServiceException(ServiceError.INVALID_PARAMETER));
                    }
				    return null;
			    }
				
				// The blocking variant is refused after the arguments are built: it logs, returns
				// null and sends nothing.
				if (sync) {
				    services.LogError("MultiplayerService:ListUserMessages : doesn't support sync mode yet!");
				    return null;
				} else {
					// Handlers are checked only after the argument check, so with no arguments a
					// null error handler is just skipped and no exception follows.
					checkHandlerNotNull("success", success);
					checkHandlerNotNull("error", error);
					ListUserMessagesHandlerWrapper wrapper = new ListUserMessagesHandlerWrapper(success, error);
					wrapper.invoker = Invoker;
                    wrapper.services = services;
					Invoker.InvokeServiceAsync(serviceName, args, null, wrapper.Complete, null);
				}
			} catch (Exception e) {
				throw Invoker.WrapServiceException(e);
			}
			// Reached after the asynchronous request has been started.
			return null;
		}
				
		/// <summary>
		/// Shared by update, updatestatus and updatestatusbulk, none of which read the response
		/// body.
		/// </summary>
		private class UpdateUserMessageHandlerWrapper : ServiceHandlerWrapper {
			public UpdateUserMessageSuccessHandler Success;
			public UpdateUserMessageErrorHandler Error;
			
			public UpdateUserMessageHandlerWrapper(UpdateUserMessageSuccessHandler success, UpdateUserMessageErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			/// <summary>
			/// Errors from args.Result or ProcessResponse queue Error; an exception from Success is
			/// turned into an Error call as well.
			/// </summary>
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
					invoker.ProcessResponse((WebClient)sender, args.Result);
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services); 
						} catch (Exception e) {
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Parses the message list before queueing Success, and logs each exception before
		/// reporting it.
		/// </summary>
		private class ListUserMessagesHandlerWrapper : ServiceHandlerWrapper {
			public ListUserMessagesSuccessHandler Success;
			public ListUserMessagesErrorHandler Error;
			
			public ListUserMessagesHandlerWrapper(ListUserMessagesSuccessHandler success, ListUserMessagesErrorHandler error) {
				Success = success;
				Error = error;
			}
			
			public void Complete(System.Object sender, UploadValuesCompletedEventArgs args) {
				try {
				    byte[] data = invoker.ProcessResponse((WebClient)sender, args.Result);
					List<CobraUserMessage> messageList = CobraUserMessage.ParseMessageListFromXml(byteArrayToXml(data));	
					
					Loom.QueueOnMainThread(() => { 
						try {
							Success(services, messageList); 
						} catch (Exception e) {
		                    services.LogException(e);
							Error(services, invoker.WrapServiceException(e));
						}
					});
				} catch (Exception e) {
                    services.LogException(e);
					Loom.QueueOnMainThread(() => { Error(services, invoker.WrapServiceException(e)); });
				}
			}
		}

		/// <summary>
		/// Success and error callback types shared by the three user-message update operations.
		/// </summary>
		public delegate void UpdateUserMessageSuccessHandler(Services sender);
		public delegate void UpdateUserMessageErrorHandler(Services sender, ServiceException e);

		/// <summary>
		/// Success and error callback types for listing user messages; success receives the parsed
		/// list.
		/// </summary>
		public delegate void ListUserMessagesSuccessHandler(Services sender, List<CobraUserMessage> messages);
		public delegate void ListUserMessagesErrorHandler(Services sender, ServiceException e);

		#endregion

		#region connect
		
		/// <summary>
		/// Connect handlers are passed on to ConnectorManager.Connect, which decides when they run.
		/// </summary>
		public delegate void ConnectSuccessHandler(Services sender);
        public delegate void ConnectErrorHandler(Services sender, ServiceException e);

        /// <summary>
        /// Turns off Bluetooth and Wi-Fi and turns on the internet transport before connecting; the
        /// flags stay set on the connector manager after this call.
        /// </summary>
        public void ConnectOnline(CobraUser user, ConnectSuccessHandler success, ConnectErrorHandler error)
        {
            connectorManager.UseBluetooth = false;
            connectorManager.UseWifi = false;
            connectorManager.UseInternet = true;
            Connect(null, user, success, error);
        }

        /// <summary>
        /// Same transport setup as ConnectOnline, but with a name and no user, so Connect's first
        /// argument to the manager is true.
        /// </summary>
        public void ConnectOnlineAsGuest(string username, ConnectSuccessHandler success, ConnectErrorHandler error)
        {
            connectorManager.UseBluetooth = false;
            connectorManager.UseWifi = false;
            connectorManager.UseInternet = true;
            Connect(username, null, success, error);
        }

        /// <summary>
        /// The first argument to ConnectorManager.Connect is true exactly when no CobraUser is
        /// given, as in the guest path.
        /// </summary>
        private void Connect(string username, CobraUser user, ConnectSuccessHandler success, ConnectErrorHandler error)
        {
            try
            {
				// The event processor is stopped and started under the same name
				// DisconnectCoroutine stops, so connect and disconnect pair up on one pump.
				TimerUtil.Instance.StopCoroutine("multiplayerEventProcessor");
				TimerUtil.Instance.StartCoroutine("multiplayerEventProcessor", ProcessMultiplayerEvent());

				// An exception thrown here by the connector is rewrapped; failures it reports
				// later go to the error handler.
				connectorManager.Connect(user == null, username, user, success, error);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

		/// <summary>
		/// Runs until stopped: one FixedUpdate, then a wait for Unity's next fixed physics step, so
		/// connector processing follows the fixed time step.
		/// </summary>
		private IEnumerator ProcessMultiplayerEvent() {
			while(true) {
				FixedUpdate();
				yield return new WaitForFixedUpdate();
			}
		}

        /// <summary>
        /// Returns at once; the disconnect itself happens in the coroutine after a short delay.
        /// </summary>
        public void Disconnect()
        {
            TimerUtil.Instance.StartCoroutine(DisconnectCoroutine());
        }

        private IEnumerator DisconnectCoroutine() {
			// During this wait the pump keeps running, so work issued just before Disconnect, such
			// as the decline sent in OnConnectSuccess, still gets fixed-step updates.
			// WaitForSeconds counts scaled time.
			yield return new WaitForSeconds(0.1f);
            // The connector is disconnected before the pump stops, so the manager can still be
            // processed up to the disconnect.
            connectorManager.Disconnect();
			TimerUtil.Instance.StopCoroutine("multiplayerEventProcessor");
        }

        /// <summary>
        /// Exceptions from the connector are rewrapped rather than read as false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return connectorManager.IsConnected();
                }
                catch (Exception e)
                {
                    throw Invoker.WrapServiceException(e);
                }
            }
        }

        /// <summary>
        /// Unlike the other wrappers, any exception is swallowed and the answer is false.
        /// </summary>
        public bool IsMe(int id)
        {
            try
            {
                return connectorManager.IsMe(id);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rejoins the room with the given id under the player id used before, forwarding straight
        /// to the connector; a failure is rewrapped.
        /// </summary>
        public void RejoinQuickplayRoom(int room, int previousPlayerId)
        {
            try
            {
                connectorManager.RejoinQuickplayRoom(room, previousPlayerId);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Creates or joins a quickplay room with that name and player count, since the room need
        /// not already exist.
        /// </summary>
        public void JoinQuickplayRoom(string room, int players)
        {
            JoinQuickplayRoom(room, players, false);
        }

        /// <summary>
        /// roomMustExistAlready is false for JoinQuickplayRoom and CreateInviteRoom and true only
        /// for JoinQuickplayRoomWithInvitation.
        /// </summary>
        private void JoinQuickplayRoom(string room, int players, bool roomMustExistAlready)
        {
            try
            {
                connectorManager.JoinQuickplayRoom(room, players, roomMustExistAlready);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Changes the quickplay room's name and player count through the connector; a failure is
        /// rewrapped.
        /// </summary>
        public void UpdateQuickplayRoom(CobraRoom room, string roomName, int numPlayers)
        {
            try
            {
                connectorManager.UpdateQuickplayRoom(room, roomName, numPlayers);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Offline rooms keep variables locally; the online call passes only the data, not the
        /// room, so the connector decides which room it applies to. A null room fails on IsOffline
        /// and the exception is rewrapped.
        /// </summary>
        public void SetRoomVariables(CobraRoom room, CobraObject data)
        {
            try
            {
				if (room.IsOffline) {
					room.SetOfflineRoomVariable(data);
				} else {
                	connectorManager.SetRoomVariables(data);
				}
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Checks the connector for the named variable in the room with that id; a failure is
        /// rewrapped.
        /// </summary>
        public bool ContainsRoomVariable(int roomId, string key)
        {
            try
            {
                return connectorManager.ContainsRoomVariable(roomId, key);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Reads the named variable from the room with that id through the connector; a failure is
        /// rewrapped.
        /// </summary>
        public object GetRoomVariable(int roomId, string key)
        {
            try
            {
                return connectorManager.GetRoomVariable(roomId, key);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Leaves the given quickplay room through the connector; a failure is rewrapped.
        /// </summary>
        public void LeaveQuickplayRoom(CobraRoom room)
        {
            try
            {
                connectorManager.LeaveQuickplayRoom(room);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Accepts only non-null AI players. Offline, the player is appended to room.Players and
        /// AIPlayerAdded fires synchronously; online, the connector handles both. A null room
        /// throws at IsOffline and is rewrapped.
        /// </summary>
        public void AddAIPlayer(CobraRoom room, CobraPlayer player)
        {
            try
            {
                if (player == null) {
                    throw new Exception("Unable to add a non existent player");
                }
                if (!player.IsAI()) {
                    throw new Exception("Unable to add a non AI player");
                }
				if (!room.IsOffline) {
                	connectorManager.AddAIPlayer(room, player);
				} else {
					room.Players.Add(player);
	                services.Multiplayer.EventManager.DispatchAIPlayerAddedHandler(room, player);
				}
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Only the invitee is checked; the room is passed as given.
        /// </summary>
        public void AddInvitee(CobraRoom room, CobraBuddy invitee)
        {
            try
            {
                if (invitee == null) {
                    throw new Exception("Unable to add a non existent player");
                }
                connectorManager.AddInvitee(room, invitee);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure throws a plain Exception that the catch
        /// rewraps. Example: old id 3 and new id 3 fails the self check; new id 5 already among
        /// room.Players fails the membership check; new id 7 not in the room goes to the connector.
        /// </summary>
        public void ReplacePlayer(CobraRoom room, CobraPlayer oldPlayer, CobraPlayer newPlayer)
        {
            try
            {
                if (room == null) {
                    throw new Exception("Unable to replace a player in a non existent room");
                }
                if (room.IsOffline) {
                    throw new Exception("Unable to replace player in an offline room");
                }
                if (oldPlayer == null || newPlayer == null) {
                    throw new Exception("Unable to replace a non existent player");
                }
                if (oldPlayer.Id() == newPlayer.Id()) {
                    throw new Exception("Unable to replace a player by him/herself. oldPlayer: " + oldPlayer + ", newPlayer: " + newPlayer);
                }
                bool alreadyInRoom = false;
                // The loop keeps going after a match; only whether any player shares the new
                // player's id matters.
                foreach (CobraPlayer p in room.Players) {
                    if (p.Id() == newPlayer.Id()) {
                        alreadyInRoom = true;
                    }
                }
                if (alreadyInRoom) {
                    throw new Exception("Unable to replace by the new player as he/she is already in the given room. oldPlayer: " + oldPlayer + ", newPlayer: " + newPlayer);
                }

                connectorManager.ReplacePlayer(room, oldPlayer, newPlayer);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Offline rooms have no pause to send, so after the room check nothing happens; player is
        /// not checked here.
        /// </summary>
        public void UpdatePlayerPauseStatus(CobraRoom room, CobraPlayer player, bool pauseStatus)
        {
            try
            {
                if (room == null) {
                    throw new Exception("Unable to pause a player in a non existent room");
                }
                if (!room.IsOffline) {
                	connectorManager.UpdatePlayerPauseStatus(room, player, pauseStatus);
                }
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Sets the user variables through the connector; a failure is rewrapped.
        /// </summary>
        public void SetUserVariables(CobraObject data)
        {
            try
            {
                connectorManager.SetUserVariables(data);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Reads the named variable of the user with that id through the connector; a failure is
        /// rewrapped.
        /// </summary>
        public object GetUserVariable(int userId, string key)
        {
            try
            {
                return connectorManager.GetUserVariable(userId, key);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Online, the sender does not receive the room message; offline, the call only logs, since
        /// nothing is dispatched.
        /// </summary>
        public void SendMessageToRoom(CobraRoom room, CobraObject data)
        {
            SendMessageToRoom(room, data, false);
        }

        /// <summary>
        /// Offline rooms have no server, so the message is either dispatched locally to this client
        /// or dropped with a log line.
        /// </summary>
        public void SendMessageToRoom(CobraRoom room, CobraObject data, bool receiveOnThisClient)
        {
            try
            {
				if (room.IsOffline) {
	                if (receiveOnThisClient)
	                {
						CobraPlayer me = null;
						// If several players report IsMe, the last one wins; if none does, the
						// message is dispatched with a null sender.
						foreach (CobraPlayer p in room.Players) {
							if (p.IsMe()) {
								me = p;
							}
						}
	                    eventManager.DispatchRoomMessageHandler(me, room, data);
	                }
	                else
	                {
	                    services.Log("SendMessageToRoom in an offline room with receiveOnThisClient=false leads to NOTHING AT ALL");
	                }
				} else {
	                connectorManager.SendMessageToRoom(room, data, receiveOnThisClient);
				}
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// Sends only to the listed players of the room through the connector; a failure is
        /// rewrapped.
        /// </summary>
        public void SendMessageToUsers(CobraRoom room, List<CobraPlayer> recipients, CobraObject data)
        {
            try
            {
                connectorManager.SendMessageToUsers(room, recipients, data);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        /// <summary>
        /// recipient.Id() is called outside any try, so a null recipient throws a plain
        /// NullReferenceException that is not rewrapped.
        /// </summary>
        public void SendMessageToUser(CobraPlayer recipient, string message, CobraObject data)
        {
            SendMessageToUser(recipient.Id(), message, data);
        }

        /// <summary>
        /// Sends to the player with that id through the connector; a failure is rewrapped.
        /// </summary>
        public void SendMessageToUser(int cobraPlayerId, string message, CobraObject data)
        {
            try
            {
                connectorManager.SendMessageToUser(cobraPlayerId, message, data);
            }
            catch (Exception e)
            {
                throw Invoker.WrapServiceException(e);
            }
        }

        #endregion

        #region "invitation"

        /// <summary>
        /// Carries the push notification settings and the caller's handlers through
        /// InsertDatatokenAsync's untyped data argument to OnInsertDatatokenSucces.
        /// </summary>
        private class InvitationData
        {
            public CobraBuddy buddy;
            public string alertButtonKey;
            public string alertTextKey;
            public string[] alertTextArgs;
            public int badge;
            public string sound;
            public UserService.NotifyUserSuccessHandler success;
            public UserService.NotifyUserErrorHandler error;

            public InvitationData(CobraBuddy buddy, string alertButtonKey,
                 string alertTextKey, string[] alertTextArgs, int badge, string sound,
                 UserService.NotifyUserSuccessHandler success, UserService.NotifyUserErrorHandler error)
            {
                this.buddy = buddy;
                this.alertButtonKey = alertButtonKey;
                this.alertTextKey = alertTextKey;
                this.alertTextArgs = alertTextArgs;
                this.badge = badge;
                this.sound = sound;
                this.success = success;
                this.error = error;
            }
        }

        /// <summary>
        /// Three steps: the buddy is added to the room as an invitee, the invitation details are
        /// stored as a data token, and once the token exists a push notification referencing it is
        /// sent. The caller's handlers are reached only by the push step; failures before it, in
        /// this method or in token storage, are only logged.
        /// </summary>
        public void SendGameInvitation(CobraBuddy toBuddy, CobraRoom room, string gameType,
            string alertButtonKey, string alertTextKey, string[] alertTextArgs, int badge, string sound,
            UserService.NotifyUserSuccessHandler success, UserService.NotifyUserErrorHandler error)
        {
            try
            {
                connectorManager.AddInvitee(room, toBuddy);

                InvitationData invitationData = new InvitationData(toBuddy, alertButtonKey, alertTextKey, alertTextArgs, badge, sound, success, error);

                JSONObject jsonObject = new JSONObject();
                // These field names are read back by OnGetDatatokenSuccess on the receiving
                // client; a name changed here must change there too.
                jsonObject.AddField("room_name", room.Name);
                jsonObject.AddField("room_id", room.Id);
                jsonObject.AddField("room_num_total_players", room.NumTotalPlayers);
                jsonObject.AddField("game_type", gameType);
                jsonObject.AddField("from_player_key", services.CurrentUser.Key);
                jsonObject.AddField("from_player_displayname", services.CurrentUser.ProfileData.GetString("display-name"));
                jsonObject.AddField("to_buddy_key", toBuddy.Key);
                // 300 is passed to InsertDatatokenAsync unchanged, and invitationData is handed
                // back in the success callback's data argument.
                services.Data.InsertDatatokenAsync(jsonObject.ToString(), 300, invitationData, OnInsertDatatokenSucces, OnInsertDatatokenError);
            }
            catch (Exception e)
            {
                services.LogException(e);
            }
        }

        /// <summary>
        /// The cast holds because this callback is only registered by SendGameInvitation, which
        /// always passes an InvitationData. The push carries the token and the is_game_invite
        /// marker that HandleRemoteNotification checks.
        /// </summary>
        private void OnInsertDatatokenSucces(Services services, string token, System.Object data)
        {
            InvitationData invitationData = (InvitationData)data;

            Dictionary<string, string> datatokenInvitation = new Dictionary<string, string>();
            datatokenInvitation.Add("token", token);
            datatokenInvitation.Add("is_game_invite", "true");

            services.User.NotifyUserPushNotificationAsync(invitationData.buddy, invitationData.alertButtonKey, invitationData.alertTextKey,
                    invitationData.alertTextArgs, datatokenInvitation, invitationData.badge,
                    invitationData.sound, invitationData.success, invitationData.error);
        }

        /// <summary>
        /// Token storage failed, so no push is sent; the failure is only logged and the caller's
        /// handlers are never called.
        /// </summary>
        private void OnInsertDatatokenError(Services services, ServiceException exception)
        {
            services.LogException(exception);
        }

        /// <summary>
        /// Returns true when it recognises a game invite with a token or a buddy invite, false
        /// otherwise, including after an exception. Game invites take precedence. Values must equal
        /// "true" exactly. Example: token "t1" with is_game_invite "true" starts a token fetch and
        /// returns true; is_buddy_invite "true" alone raises ReceiveBuddyRequest.
        /// </summary>
        public bool HandleRemoteNotification(System.Collections.IDictionary userInfo)
        {
            try
            {
                string token = null;
                string isGameInvite = null;
                string isBuddyInvite = null;

                // Keys are matched with Equals against strings, so only string keys are
                // recognised; other entries are ignored.
                foreach (object key in userInfo.Keys)
                {
                    if (key.Equals("token"))
                    {
                        token = userInfo[key].ToString();
                    }
                    else if (key.Equals("is_game_invite"))
                    {
                        isGameInvite = userInfo[key].ToString();
                    }
                    else if (key.Equals("is_buddy_invite"))
                    {
                        isBuddyInvite = userInfo[key].ToString();
                    }
                }

                services.Log("isGameInvite: " + isGameInvite + ", isBuddyInvite: " + isBuddyInvite);
                // A game invite without a token does not stop here and falls through to the
                // buddy-invite check.
                if (token != null && isGameInvite == "true")
                {
                    try
                    {
                        services.Data.GetDatatokenAsync(token, null, OnGetDatatokenSuccess, OnGetDatatokenError);
                    }
                    catch (Exception e)
                    {
                        services.LogException(e);
                    }
                    // True is returned even when starting the token fetch threw, since that
                    // exception is only logged.
                    return true;
                }
                else if (isBuddyInvite == "true")
                {
                    services.Log("dispatch ReceiveBuddyRequest");
                    // With no subscriber the notification is still reported as handled.
                    if (ReceiveBuddyRequest != null)
                    {
                        try
                        {
                            ReceiveBuddyRequest(services);
                        }
                        catch (Exception e)
                        {
                            services.LogException(e);
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                services.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// The token is parsed only when someone subscribes to ReceiveInvitation; numeric fields
        /// come back as floats and are cast to int, and any parsing or handler exception is only
        /// logged.
        /// </summary>
        private void OnGetDatatokenSuccess(Services services, DataToken token, System.Object data)
        {
            services.Log("OnGetDatatokenSuccess :: " + token.Value);
            if (ReceiveInvitation != null)
            {
                try
                {
                    JSONObject jsonObject = new JSONObject(token.Value, -2, false, false);
                    CobraInvitation2 invitation = new CobraInvitation2(jsonObject.GetField("from_player_key").str,
																	   jsonObject.GetField("from_player_displayname").str,
                                                                       jsonObject.GetField("to_buddy_key").str,
                                                                       jsonObject.GetField("room_name").str,
                                                                       (int)jsonObject.GetField("room_id").f,
                                                                       (int)jsonObject.GetField("room_num_total_players").f,
                                                                       jsonObject.GetField("game_type").str,
                                                                       token.ExpiresInSeconds);
                    ReceiveInvitation(services, invitation);
                }
                catch (Exception e)
                {
                    services.LogException(e);
                }
            }
        }

        private void OnGetDatatokenError(Services services, ServiceException exception)
        {
            services.LogException(exception);
        }

        /// <summary>
        /// State for a decline that must wait for a connection. Only one decline can be pending: a
        /// second call made before the connection succeeds overwrites the stored invitation and
        /// reason.
        /// </summary>
        private bool connectedBecauseOfDecline = false;
        private CobraInvitation2 tempInvitation;
        private string tempReason;

        /// <summary>
        /// Connected: the decline is sent right away. Otherwise the invitation is stored, an online
        /// connection is opened, and OnConnectSuccess sends the decline and disconnects again.
        /// </summary>
        public void DeclineInvitation(CobraInvitation2 invitation, string reason)
        {
            services.Log("DeclineInvitation: connected: " + services.Multiplayer.IsConnected + ", reason: " + reason);
            if (services.Multiplayer.IsConnected)
            {
                DeclineInvitation_part2(invitation, reason);
            }
            else
            {
                connectedBecauseOfDecline = true;
                tempInvitation = invitation;
                tempReason = reason;
                services.Multiplayer.ConnectOnline(services.CurrentUser, OnConnectSuccess, OnConnectError);
            }
        }

        /// <summary>
        /// The flag is cleared before the decline is sent, so a later success callback sends
        /// nothing twice; the disconnect goes through DisconnectCoroutine's delay, which lets the
        /// decline be processed first.
        /// </summary>
        private void OnConnectSuccess(Services services)
        {
            services.Log("OnConnectSuccess");
            if (connectedBecauseOfDecline)
            {
                connectedBecauseOfDecline = false;
                DeclineInvitation_part2(tempInvitation, tempReason);
                services.Multiplayer.Disconnect();
            }
        }
        /// <summary>
        /// On failure the decline is not sent and the pending flag and invitation are left as they
        /// are.
        /// </summary>
        private void OnConnectError(Services services, ServiceException e)
        {
            services.Log("OnConnectError");
            services.LogException(e);
        }
        /// <summary>
        /// The decline is sent with the current user converted to a buddy as the decliner.
        /// </summary>
        private void DeclineInvitation_part2(CobraInvitation2 invitation, string reason)
        {
            services.Log("DeclineInvitation_part2");
            connectorManager.DeclineInvitation(services.CurrentUser.ToCobraBuddy(), invitation, reason);
            services.Log("DeclineInvitation_part2 END");
        }

        /// <summary>
        /// Same call as JoinQuickplayRoom, which accepts a room that does not exist yet.
        /// </summary>
        public void CreateInviteRoom(String roomName, int numPlayers) {
            JoinQuickplayRoom(roomName, numPlayers, false);
        }

        /// <summary>
        /// Joins the invited room by name and total player count, requiring the room to exist
        /// already.
        /// </summary>
        public void JoinQuickplayRoomWithInvitation(CobraInvitation2 invitation) {
            JoinQuickplayRoom(invitation.RoomName, invitation.NumTotalPlayers, true);
        }

        #endregion
    }
}
