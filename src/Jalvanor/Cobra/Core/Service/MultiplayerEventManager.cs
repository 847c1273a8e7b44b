/*
 * Delivers multiplayer notifications to subscribers in two layers. Each public Dispatch method
 * first raises the catch-all MultiplayerEventHandler with a MultiplayerEventType tag, then raises
 * its own specific event with the details. Each raise sits in its own try/catch, so a subscriber
 * exception is logged through services and does not stop the second raise or reach the caller. The
 * services object given to the constructor is the sender on every event. The AI-added and
 * player-replaced paths also lower the static CobraPlayer.aiPlayerId counter before anything is
 * raised.
 */
namespace JalvaNor.Cobra.Core.Service
{
	using Model;
	using System;
	using System.Collections;


	public class MultiplayerEventManager
	{

		/// <summary>
		/// Serves two roles: it is the sender passed to every subscriber, and it is the logger used
		/// in every catch block. The constructor does not check it, so if it is null, the first
		/// subscriber exception turns into a NullReferenceException thrown from inside the catch.
		/// </summary>
		private Services services;


		public MultiplayerEventManager(Services services)
		{
			this.services = services;
		}

		/// <summary>
		/// Catch-all event, raised before the specific event on every dispatch path. Subscribers
		/// that only need to know what kind of thing happened can subscribe here instead of to each
		/// specific event.
		/// </summary>
		public event MultiplayerService.MultiplayerEventHandler MultiplayerEventHandler;
		public event MultiplayerService.BuddyOnlineStatusUpdateHandler BuddyOnlineStatusUpdateHandler;
		public event MultiplayerService.ConnectionLostHandler ConnectionLostHandler;
		public event MultiplayerService.ConnectionRetryHandler ConnectionRetryHandler;
		public event MultiplayerService.ConnectionResumeHandler ConnectionResumeHandler;
		public event MultiplayerService.RoomCreatedHandler RoomCreatedHandler;
		public event MultiplayerService.RoomCreationErrorHandler RoomCreationErrorHandler;
		public event MultiplayerService.RoomJoinedHandler RoomJoinedHandler;
		public event MultiplayerService.RoomJoinErrorHandler RoomJoinErrorHandler;
		public event MultiplayerService.RoomRemovedHandler RoomRemovedHandler;
		public event MultiplayerService.RoomVariablesUpdateHandler RoomVariablesUpdateHandler;
		public event MultiplayerService.UserEnterQuickplayRoomHandler UserEnterQuickplayRoomHandler;
		public event MultiplayerService.UserReenterQuickplayRoomHandler UserReenterQuickplayRoomHandler;
		public event MultiplayerService.UserExitQuickplayRoomHandler UserExitQuickplayRoomHandler;
		public event MultiplayerService.QuickplayRoomCompleteHandler QuickplayRoomCompleteHandler;
		public event MultiplayerService.JoinQuickplayRoomErrorHandler JoinQuickplayRoomErrorHandler;
		public event MultiplayerService.RejoinQuickplayRoomErrorHandler RejoinQuickplayRoomErrorHandler;
		public event MultiplayerService.UserCountChangedHandler UserCountChangedHandler;
		public event MultiplayerService.UserEnterRoomHandler UserEnterRoomHandler;
		public event MultiplayerService.UserExitRoomHandler UserExitRoomHandler;
		public event MultiplayerService.UserVariablesUpdateHandler UserVariablesUpdateHandler;
		public event MultiplayerService.RoomMessageHandler RoomMessageHandler;
		public event MultiplayerService.AIPlayerAddedHandler AIPlayerAddedHandler;
		public event MultiplayerService.InviteeAddedHandler InviteeAddedHandler;
		public event MultiplayerService.InvitationDeclinedHandler InvitationDeclinedHandler;
		public event MultiplayerService.PlayerReplacedHandler PlayerReplacedHandler;
		public event MultiplayerService.MasterChangedHandler MasterChangedHandler;
		public event MultiplayerService.PlayerPauseChangedHandler PlayerPauseChangedHandler;
		public event MultiplayerService.UserMessageHandler UserMessageHandler;

		/// <summary>
		/// The null check is needed because invoking an event with no subscribers would throw
		/// NullReferenceException. If one subscriber in the invocation list throws, the subscribers
		/// after it are not called for this raise, but the error is logged and the caller carries
		/// on to the specific event.
		/// </summary>
		private void DispatchMultiplayerEvent(MultiplayerEventType type)
		{
			try
			{
				if (MultiplayerEventHandler != null)
				{
					MultiplayerEventHandler(services, new MultiplayerEventArgs(type));
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// This shows the order every Dispatch method follows: catch-all first, specific second.
		/// Because the catch-all raise swallows its own errors, a failing catch-all subscriber
		/// never prevents ConnectionLostHandler from firing.
		/// </summary>
		public void DispatchConnectionLost (string reason)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.CONNECTION_LOST);

			try
			{
				if (ConnectionLostHandler != null)
				{
					ConnectionLostHandler(services, reason);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchConnectionRetry ()
		{
			DispatchMultiplayerEvent(MultiplayerEventType.CONNECTION_RETRY);

			try
			{
				if (ConnectionRetryHandler != null)
				{
					ConnectionRetryHandler(services);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchConnectionResume ()
		{
			DispatchMultiplayerEvent (MultiplayerEventType.CONNECTION_RESUME);

			try
			{
				if (ConnectionResumeHandler != null)
				{
					ConnectionResumeHandler(services);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchRoomCreatedHandler (CobraRoom room)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.ROOM_CREATED);

			try
			{
				if (RoomCreatedHandler != null)
				{
					RoomCreatedHandler(services, room);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// The error code and message are passed through unchanged. Nothing in this class
		/// interprets or checks them, and the same holds for the other error dispatchers.
		/// </summary>
		public void DispatchRoomCreationErrorHandler(int errorCode, string errorMessage)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.ROOM_CREATION_ERROR);

			try
			{
				if (RoomCreationErrorHandler != null)
				{
					RoomCreationErrorHandler(services, errorCode, errorMessage);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchRoomJoinedHandler (CobraRoom room)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.ROOM_JOINED);

			try
			{
				if (RoomJoinedHandler != null)
				{
					RoomJoinedHandler(services, room);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchRoomJoinErrorHandler (int errorCode, string errorMessage)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.ROOM_JOIN_ERROR);

			try
			{
				if (RoomJoinErrorHandler != null)
				{
					RoomJoinErrorHandler(services, errorCode, errorMessage);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchRoomRemovedHandler (CobraRoom room)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.ROOM_REMOVED);

			try
			{
				if (RoomRemovedHandler != null)
				{
					RoomRemovedHandler(services, room);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// The changedVars ArrayList is passed by reference to every subscriber in turn. If one
		/// subscriber changes the list, the subscribers after it see that change.
		/// </summary>
		public void DispatchRoomVariablesUpdateHandler (CobraRoom room, ArrayList changedVars)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.ROOM_VARIABLES_UPDATE);

			try
			{
				if (RoomVariablesUpdateHandler != null)
				{
					RoomVariablesUpdateHandler(services, room, changedVars);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchUserEnterQuickplayRoomHandler(CobraRoom room, CobraPlayer user)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_ENTER_QUICKPLAY_ROOM);

			try
			{
				if (UserEnterQuickplayRoomHandler != null)
				{
					UserEnterQuickplayRoomHandler(services, room, user);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// previousPlayerId is forwarded as given. This class does not look it up or compare it
		/// with user's id.
		/// </summary>
		public void DispatchUserReenterQuickplayRoomHandler (CobraRoom room, CobraPlayer user, int previousPlayerId)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_REENTER_QUICKPLAY_ROOM);

			try
			{
				if (UserReenterQuickplayRoomHandler != null)
				{
					UserReenterQuickplayRoomHandler(services, room, user,previousPlayerId);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchUserExitQuickplayRoomHandler(CobraRoom room, CobraPlayer user)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_EXIT_QUICKPLAY_ROOM);

			try
			{
				if (UserExitQuickplayRoomHandler != null)
				{
					UserExitQuickplayRoomHandler(services, room, user);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchQuickplayRoomCompleteHandler (CobraRoom room)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.QUICKPLAY_ROOM_COMPLETE);

			try
			{
				if (QuickplayRoomCompleteHandler != null)
				{
					QuickplayRoomCompleteHandler(services, room);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}
			
		public void DispatchJoinQuickplayRoomErrorHandler (int errorCode, string errorMessage)
		{
			DispatchMultiplayerEvent (MultiplayerEventType.JOIN_QUICKPLAY_ROOM_ERROR);

			try
			{
				if (JoinQuickplayRoomErrorHandler != null)
				{
					JoinQuickplayRoomErrorHandler(services, errorCode, errorMessage);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchRejoinQuickplayRoomErrorHandler(int errorCode, string errorMessage)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.REJOIN_QUICKPLAY_ROOM_ERROR);

			try
			{
				if (RejoinQuickplayRoomErrorHandler != null)
				{
					RejoinQuickplayRoomErrorHandler(services, errorCode, errorMessage);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// Both counts are forwarded without range checks. Subscribers receive whatever the caller
		/// computed, zero included.
		/// </summary>
		public void DispatchUserCountChangedHandler (CobraRoom room, int userCount, int spectatorCount)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_COUNT_CHANGE);

			try
			{
				if (UserCountChangedHandler != null)
				{
					UserCountChangedHandler (services, room, userCount, spectatorCount);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchUserEnterRoomHandler (CobraRoom room, CobraPlayer user)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_ENTER_ROOM);

			try
			{
				if (UserEnterRoomHandler != null)
				{
					UserEnterRoomHandler (services, room, user);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchUserExitRoomHandler (CobraRoom room, CobraPlayer user)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_EXIT_ROOM);

			try
			{
				if (UserExitRoomHandler != null)
				{
					UserExitRoomHandler (services, room, user);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		public void DispatchUserVariablesUpdateHandler (CobraPlayer user, ArrayList changedVars)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_VARIABLES_UPDATE);

			try
			{
				if (UserVariablesUpdateHandler != null)
				{
					UserVariablesUpdateHandler (services, user, changedVars);
				}
			}
			catch (Exception e)
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// The parameter order differs between this method and the event it raises. The method
		/// takes (sender, room, data), but the event is invoked with (room, sender, data). Keep
		/// this mapping in mind when changing either signature.
		/// </summary>
		public void DispatchRoomMessageHandler(CobraPlayer sender, CobraRoom room, CobraObject data)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.ROOM_MESSAGE);

			try
			{
				if(RoomMessageHandler != null ) 
				{
					RoomMessageHandler(services, room, sender, data);
				}
			}
			catch(Exception e)
			{
				services.LogException(e);
			}
		 }

		/// <summary>
		/// The counter is adjusted before any event is raised, so subscribers already see the
		/// updated CobraPlayer.aiPlayerId. There is no IsAI check on this path. A null aiPlayer
		/// passes through, because UpdateAIId ignores null.
		/// </summary>
		public void DispatchAIPlayerAddedHandler(CobraRoom room, CobraPlayer aiPlayer)
		{
			UpdateAIId(aiPlayer);
			DispatchMultiplayerEvent(MultiplayerEventType.AI_PLAYER_ADDED);

			try 
			{
				if (AIPlayerAddedHandler != null)
				{
					AIPlayerAddedHandler(services, room, aiPlayer);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		 }

		/// <summary>
		/// The invitee is a CobraBuddy rather than a CobraPlayer, and it is forwarded to
		/// subscribers unchanged.
		/// </summary>
		public void DispatchInviteeAddedHandler(CobraRoom room, CobraBuddy invitee)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.INVITEE_ADDED);

			try 
			{
				if (InviteeAddedHandler != null)
				{
					InviteeAddedHandler(services, room, invitee);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		 }

		/// <summary>
		/// The reason string is forwarded unchanged. This class does not check it for null or
		/// empty.
		/// </summary>
		public void DispatchInvitationDeclinedHandler(CobraRoom room, CobraBuddy buddy, string reason)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.INVITATION_DECLINED);

			try 
			{
				if (InvitationDeclinedHandler != null)
				{
					InvitationDeclinedHandler(services, room, buddy, reason);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		 }

		/// <summary>
		/// newPlayer.IsAI() runs outside any try block. A null newPlayer therefore throws straight
		/// to the caller before either event is raised. A non-AI replacement leaves the counter
		/// untouched.
		/// </summary>
		public void DispatchPlayerReplacedHandler(CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			if(newPlayer.IsAI()) UpdateAIId(newPlayer);
			DispatchMultiplayerEvent(MultiplayerEventType.PLAYER_REPLACED);

			try 
			{
				if (PlayerReplacedHandler != null)
				{
					PlayerReplacedHandler(services, room, newPlayer, oldPlayer);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// The new master is forwarded as given. This class keeps no record of who the master is.
		/// </summary>
		public void DispatchMasterChangedHandler(CobraRoom room, CobraPlayer master)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.MASTER_CHANGED);

			try 
			{
				if (MasterChangedHandler != null)
				{
					MasterChangedHandler(services, room, master);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// Only the player and the new pause flag are passed. No room is involved on this path.
		/// </summary>
		public void DispatchPlayerPauseChangedHandler(CobraPlayer player, bool pauseStatus)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.PLAYER_PAUSE_CHANGED);

			try 
			{
				if (PlayerPauseChangedHandler != null)
				{
					PlayerPauseChangedHandler(services, player, pauseStatus);
				}
			} 
			catch (Exception e) 
			{
				services.LogException(e);
			}
		}

		/// <summary>
		/// Keeps the static CobraPlayer.aiPlayerId strictly below every AI id that passes through
		/// here. Because the field is static, the counter is shared by every
		/// MultiplayerEventManager instance. Example: counter -1 and id -3 gives -1 &gt;= -3, so
		/// the counter becomes -4. A later id of -5 gives -4 &gt;= -5, so the counter becomes -6.
		/// An id of 0 with the counter at -6 fails the test, and the counter stays at -6.
		/// </summary>
		private void UpdateAIId (CobraPlayer aiPlayer) {
			if (aiPlayer != null && CobraPlayer.aiPlayerId >= aiPlayer.Id())
			{
				CobraPlayer.aiPlayerId = aiPlayer.Id() - 1;
			}
		}

		/// <summary>
		/// Unlike DispatchRoomMessageHandler, this path carries no room. Subscribers receive the
		/// sender, a text message and the data object, in the same order as the parameters.
		/// </summary>
		public void DispatchUserMessageHandler(CobraPlayer sender, string message, CobraObject data)
		{
			DispatchMultiplayerEvent(MultiplayerEventType.USER_MESSAGE);

			try
			{
				if(UserMessageHandler != null ) 
				{
					UserMessageHandler(services, sender, message, data);
				}
			}
			catch(Exception e)
			{
				services.LogException(e);
			}
		}

	}
}
