/*
 * Lists connection, room, quickplay, user, invitation and message events with no explicit values,
 * so each member's number is its position from zero, and inserting or reordering members changes
 * the numbers of those after it.
 */
namespace JalvaNor.Cobra.Core.Service {
    /// <summary>
    /// The kinds of multiplayer event that MultiplayerEventManager hands to its listeners.
    /// </summary>
    public enum MultiplayerEventType
    {
        /// <summary>
        /// CONNECTION_LOST is 0, the default value.
        /// </summary>
        CONNECTION_LOST,
        CONNECTION_RETRY,
        CONNECTION_RESUME,
        ROOM_CREATED,
        ROOM_CREATION_ERROR,
        ROOM_JOINED,
        ROOM_JOIN_ERROR,
        ROOM_REMOVED,
        ROOM_VARIABLES_UPDATE,
        USER_ENTER_QUICKPLAY_ROOM,
        USER_REENTER_QUICKPLAY_ROOM,
        USER_EXIT_QUICKPLAY_ROOM,
        QUICKPLAY_ROOM_COMPLETE,
        JOIN_QUICKPLAY_ROOM_ERROR,
        REJOIN_QUICKPLAY_ROOM_ERROR,
        USER_COUNT_CHANGE,
        USER_ENTER_ROOM,
        USER_EXIT_ROOM,
        USER_VARIABLES_UPDATE,
        ROOM_MESSAGE,
        AI_PLAYER_ADDED,
        INVITEE_ADDED,
        INVITATION_DECLINED,
        PLAYER_REPLACED,
        MASTER_CHANGED,
        PLAYER_PAUSE_CHANGED,
        USER_MESSAGE
    }
}
