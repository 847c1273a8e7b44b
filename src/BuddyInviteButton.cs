/*
 * Sends a friend request to the player shown by the attached Avatar when this button is clicked. A
 * click looks that player's user up through the multiplayer service. The lookup callback picks an
 * action from the returned buddy status. Results are reported as a personal quick-chat message to
 * that same player.
 */
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View;
using UnityEngine;

public class BuddyInviteButton : MonoBehaviour {
	/// <summary>
	/// Set in the inspector or through Avatar; each click and each feedback message reads the
	/// player from it, so it must be assigned before the button is used.
	/// </summary>
	[SerializeField]
	private Avatar avatar;
	public Avatar Avatar {
		get { return avatar; }
		set { avatar = value; }
	}
	
	/// <summary>
	/// Subscribes to the tk2d click event only while the object is enabled; pairing this with
	/// OnDisable keeps repeated enable and disable cycles from attaching the handler more than
	/// once.
	/// </summary>
	void OnEnable() {
		tk2dUIItem i = GetComponent<tk2dUIItem> ();
		if (i != null) {
			i.OnClick+= HandleOnClick;
		}
	}
	
	void OnDisable() {
		tk2dUIItem i = GetComponent<tk2dUIItem> ();
		if (i != null) {
			i.OnClick -= HandleOnClick;
		}
	}

	void HandleOnClick ()
	{
		// A player with no user account cannot be looked up by username, so it gets a feedback
		// message instead of a service call.
		CobraUser findUser = this.avatar.GetPlayer().User;
		if(findUser != null) {
			BulldogAppManager.Singleton.Service.Services.Multiplayer.FindBuddyAsync(findUser.Username,
			                                                                        new MultiplayerService.FindBuddySuccessHandler(FindBuddySuccess),
			                                                                        new MultiplayerService.FindBuddyErrorHandler(FindBuddyError));
		} else {
			ShowFeedBack("findbuddy.cantinvitebot");
		}
	}
	
	/// <summary>
	/// Pending, cancelled, rejected, removed and unknown statuses send a new request; auto-added,
	/// confirmed and external-friend statuses only report that the players are already friends; any
	/// other status shows no message.
	/// </summary>
	void FindBuddySuccess (Services sender, CobraBuddy buddy)
	{
		DebugConsole.Log(buddy.Status);
		if(buddy.Status == MultiplayerService.BUDDY_STATUS_PENDINGREQUEST ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_CANCEL ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_REJECTED ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_REMOVED ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_AUTOREMOVED ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_AUTOCANCEL ||
		   buddy.Status == MultiplayerService.BUDDY_STATUS_UNKNOWN)
		{
			// Request buddy
			BulldogAppManager.Singleton.Service.Services.Multiplayer.RequestBuddyAsync(buddy.Key, "view", "You have a new friend invite", new string[]{}, 0,
			                                                                           "friend_request.caf" ,"friend-request", "created", "{\"title\": \"messages.friendrequest.title\", \"content\": \"messages.friendrequest.content\"}", null,
			                                                                           (s) => {
				// Runs when the request call succeeds; a failed request goes to FindBuddyError,
				// the same handler as a failed lookup.
				ShowFeedBack("findbuddy.requestsuccess");
			},
			                                                                           this.FindBuddyError
			                                                                           );
		} else if (buddy.Status == MultiplayerService.BUDDY_STATUS_AUTOADDED ||
		           buddy.Status == MultiplayerService.BUDDY_STATUS_CONFIRMED ||
		           buddy.Status == MultiplayerService.BUDDY_STATUS_EXTERNALFRIEND)
		{
			//Already Friends
			ShowFeedBack("findbuddy.alreadyfriends");
		} else if (buddy.Status == MultiplayerService.BUDDY_STATUS_BLOCKED)
		{
			//The user has blocked you
			ShowFeedBack("findbuddy.requestsuccess");
		}
	}
	
	/// <summary>
	/// The exception is not inspected, so every lookup or request failure shows the same message.
	/// </summary>
	void FindBuddyError (Services sender, ServiceException e)
	{
		ShowFeedBack("findbuddy.requestfailed");
	}

	/// <summary>
	/// Sends msg to the avatar's player as a personal quick-chat message with no arguments,
	/// fetching QuickChat from its singleton on each call.
	/// </summary>
	private void ShowFeedBack(string msg)
	{
		QuickChat chat = MonoSingleton<QuickChat>.Instance;
		chat.Send(this.avatar.GetPlayer(), QuickChat.QuickChatType.PERSONAL_MESSAGE, msg, new string[0]);
	}
}
