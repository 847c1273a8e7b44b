/*
 * Searches for another player by username and sends that player a friend request. SearchClick
 * shows the result in the foundBuddy cell and enables the send button only when a buddy was found.
 * SendRequest looks at the found buddy's status. For statuses with no active friendship it sends a
 * new request, for friend statuses it reports that the two are already friends, and for a blocked
 * buddy it shows the success alert without calling the service. The back button plays a sound,
 * runs the move-out transition and loads "Buddies".
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using TMPro;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

public class FindBuddy : BaseScene {

    [Header("FindBuddy fields")]
    public TMP_InputField username;
    public LocalizedUIButton sendRequestButton;
    public FriendGridCell foundBuddy;

	protected override void Start() {
		base.Start ();
        // Shows an empty cell until a search returns.
        foundBuddy.SetBuddy(null, 0);
        foundBuddy.HandleOnLoad();
	}



	public void SearchClick() 
	{
        BulldogAppManager.Singleton.Service.Services.Multiplayer.FindBuddyAsync(this.username.text,
            (sender, buddy) =>
            {
                foundBuddy.SetBuddy(buddy, 0);
                foundBuddy.HandleOnLoad();
                // A null result disables sending and also clears the cell, because SetBuddy
                // receives null.
                sendRequestButton.Interactable = buddy != null;
                if (buddy == null)
                {
                    UIAlertView.Singleton.ShowSimple("findbuddy.nomatchfound");
                }
            },
            (sender, e) =>
            {
                // NOTHING
            });
    }

	public void SendRequest() 
	{
        CobraBuddy b = foundBuddy.GetBuddy();
        if (b != null)
        {
            DebugConsole.Log(b);
            DebugConsole.Log(b.Status);
            if (b.Status == MultiplayerService.BUDDY_STATUS_PENDINGREQUEST ||
                b.Status == MultiplayerService.BUDDY_STATUS_CANCEL ||
                b.Status == MultiplayerService.BUDDY_STATUS_REJECTED ||
                b.Status == MultiplayerService.BUDDY_STATUS_REMOVED ||
                b.Status == MultiplayerService.BUDDY_STATUS_AUTOREMOVED ||
                b.Status == MultiplayerService.BUDDY_STATUS_AUTOCANCEL ||
                b.Status == MultiplayerService.BUDDY_STATUS_UNKNOWN)
            {
                // Sends the target's key together with the notification text, sound, category and
                // a JSON payload of localization keys for the title and content.
                BulldogAppManager.Singleton.Service.Services.Multiplayer.RequestBuddyAsync(b.Key, "view", "You have a new friend invite", new string[0], 0, "friend_request.caf", "friend-request", "created",
                    "{\"title\": \"messages.friendrequest.title\", \"content\": \"messages.friendrequest.content\"}", null,
                    (sender) =>
                    {
                        // A failure while updating the UI is logged, so it does not propagate out
                        // of the service callback.
                        try
                        {
                            UIAlertView.Singleton.ShowSimple("findbuddy.requestsuccess");
                            foundBuddy.SetBuddy(null, 0);
                            foundBuddy.HandleOnLoad();
                            username.text = string.Empty;
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    },
                    (sender, e) =>
                    {
                        UIAlertView.Singleton.ShowSimple("findbuddy.requestfailed");
                    }
                );

            }
            else if (b.Status == MultiplayerService.BUDDY_STATUS_AUTOADDED ||
                    b.Status == MultiplayerService.BUDDY_STATUS_CONFIRMED ||
                    b.Status == MultiplayerService.BUDDY_STATUS_EXTERNALFRIEND)
            {
                UIAlertView.Singleton.ShowSimple("findbuddy.alreadyfriends");
            }
            else if (b.Status == MultiplayerService.BUDDY_STATUS_BLOCKED)
            {
                UIAlertView.Singleton.ShowSimple("findbuddy.requestsuccess");
            }
        }

	}


	public override void BackClick() 
	{
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play ("Sounds/general/back_button");
		MoveOutAndInvoke ("BackClickTweenComplete");
	}

	private void BackClickTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadScene ("Buddies", false);
	}


}
