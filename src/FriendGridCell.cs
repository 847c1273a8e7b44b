/*
 * Shows one buddy in a grid cell and lets the player act on that buddy. SetBuddy fills the cell
 * from a CobraBuddy: it clears the old content, then fills the name labels, the status corner and
 * the avatar container. The avatar picture itself is loaded only when the hideable child content
 * raises its load event, and it is emptied on unload. Selecting the cell swaps the text area for
 * an action button container chosen by IsGameInviteCell, the buddy status and the scene mode.
 * Accept, reject, block and delete clicks send a multiplayer request and, on success, write the
 * new status locally and redraw the labels and corner.
 */
using UnityEngine;
using UnityEngine.UI;
using BulldogAppServices = JalvaNor.Cobra.Core.Service.Services;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;

public class FriendGridCell : MonoBehaviour
{
	public delegate void OnInvitedHandler(FriendGridCell cell);
	public delegate void OnClickHandler(FriendGridCell cell, bool selected);
	
	/// <summary>
	/// Raised by OnInviteClick with this cell; the cell sends no invite request itself.
	/// </summary>
	public event OnInvitedHandler OnInvited;
	/// <summary>
	/// Raised at the end of OnValueChanged, after the buttons and corner already reflect the new
	/// selection.
	/// </summary>
	public event OnClickHandler OnClick;
	
    public GameObject textContainer;
    public TextMeshProUGUI displayNameLabel;
    public TextMeshProUGUI firstLastNameLabel;
    public LocalizedUIText somethingElseLabel;

    public GameObject corner;
    public GameObject gameInviteButtonContainer;
	public GameObject requestSentbuttonContainer;
	public GameObject friendInvitebuttonContainer;
	
	public BulldogAvatarView avatarView;
	public GameObject avatarContainer;
	public UIDownloadableImage avatarImage;

	public Texture NoAvatarAvailableTexture;

    public TextMeshProUGUI numberLabel;
    public GameObject background;
    public GameObject numberBackground;
    public GameObject cornerOnline;
    public GameObject cornerAccepted;
    public GameObject cornerDeclined;
    public GameObject cornerRequestSent;
    public GameObject cornerFriendInvite;

    /// <summary>
    /// Set only by SetBuddy and cleared by ClearBuddy; the click handlers and
    /// UpdateButtonContainers read buddy.Key and buddy.Status, so they expect SetBuddy to have
    /// given a buddy first.
    /// </summary>
    private CobraBuddy buddy;

    private void Awake()
    {		
		RectTransform rect = GetComponent<RectTransform>();
		// Searches inactive children too, so the handlers are hooked even when the hideable part
		// starts disabled; OnDestroy repeats the same lookup to unhook them.
		UIGridViewHideableContent hideableContent = rect.GetComponentInChildren<UIGridViewHideableContent>(true);
		
		if (hideableContent != null)
		{
			hideableContent.OnLoad += HandleOnLoad;
			hideableContent.OnUnload += HandleOnUnload;
		}
	}

	private void OnDestroy()
	{
		RectTransform rect = GetComponent<RectTransform>();
		UIGridViewHideableContent hideableContent = rect.GetComponentInChildren<UIGridViewHideableContent>(true);
		
		if (hideableContent != null)
		{
			hideableContent.OnLoad -= HandleOnLoad;
			hideableContent.OnUnload -= HandleOnUnload;
		}
	}

	public void HandleOnLoad()
	{
		// In the "facebook" scene mode no URL is loaded: the placeholder texture is shown and made
		// visible, and HandleOnUnload leaves it in place.
		if (Buddies.SceneMode == "facebook")
		{
			if (NoAvatarAvailableTexture != null)
			{
				avatarImage.GetComponent<RawImage>().texture = NoAvatarAvailableTexture;
				avatarImage.gameObject.SetActive(true);
			}
			return;
		}

		// Only a profile with a "picture" entry starts a download; otherwise the placeholder
		// texture, if assigned, replaces whatever was shown.
		if (buddy != null && buddy.ProfileData.ContainsKey("picture"))
		{
			avatarImage.URL = buddy.ProfileData.GetString("picture");
			avatarImage.Refresh();
		}
		else
		{
			if (NoAvatarAvailableTexture != null)
			{
				avatarImage.GetComponent<RawImage>().texture = NoAvatarAvailableTexture;
			}
		}
	}

	public void HandleOnUnload()
	{
		if (Buddies.SceneMode == "facebook")
		{
			return;
		}

		// Emptying the URL and refreshing drops the downloaded picture while the content is
		// unloaded; HandleOnLoad sets it again from the buddy.
		avatarImage.URL = string.Empty;
		avatarImage.Refresh();
	}

    /// <summary>
    /// Receives the new selection state. Selecting hides the corner so the action buttons stand
    /// alone; deselecting recomputes the corner from the buddy rather than restoring the previous
    /// one.
    /// </summary>
    public void OnValueChanged(bool selected)
    {		
		UpdateButtonContainers(selected);

        if(selected)
        {
            corner.SetActive(false);
        }
        else
        {
            if (buddy != null)
                UpdateCorner();
        }

        if (OnClick != null)
        {
            OnClick(this, selected);
        }
    }

	/// <summary>
	/// Turns every button container off, then, when selected, turns on at most one of them.
	/// Example: a non-game-invite cell in "buddies" mode whose buddy is not a pending request shows
	/// the request-sent container and hides the text; a pending request shows the friend-invite
	/// container instead. Game-invite cells keep the text visible. Deselecting always shows the
	/// text again. Unassigned containers are skipped.
	/// </summary>
	private void UpdateButtonContainers(bool selected) 
	{
		if (gameInviteButtonContainer != null)
		{
			gameInviteButtonContainer.SetActive(false);
		}
		
		if (requestSentbuttonContainer != null)
		{
			requestSentbuttonContainer.SetActive(false);
		}
		
		if (friendInvitebuttonContainer != null)
		{
			friendInvitebuttonContainer.SetActive(false);
		}
		
		if (selected) 
		{
			if (gameInviteButtonContainer != null && IsGameInviteCell)
			{
				textContainer.SetActive(true);
				gameInviteButtonContainer.SetActive(true);
			}
			else if (requestSentbuttonContainer != null && !IsGameInviteCell && buddy.Status != MultiplayerService.BUDDY_STATUS_PENDINGREQUEST && Buddies.SceneMode == "buddies")
			{
				textContainer.SetActive(false);
				requestSentbuttonContainer.SetActive(true);
			}
			else if (friendInvitebuttonContainer != null && !IsGameInviteCell && buddy.Status == MultiplayerService.BUDDY_STATUS_PENDINGREQUEST)
			{
				textContainer.SetActive(false);
				friendInvitebuttonContainer.SetActive(true);
			}
		}
		else 
		{
			textContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Defaults to true; when false, the status text, online corner and request buttons follow
	/// friend-list rules instead.
	/// </summary>
	public bool IsGameInviteCell = true;

    public void OnInviteClick()
    {
		if (OnInvited != null) 
		{
			OnInvited(this);
		}
    }

    public void OnAcceptClick()
    {
        MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.
            ChannelInterface.Play("Sounds/general/button_click");

        // On success the status becomes confirmed locally, and the text area, which was hidden
        // while the friend-invite buttons were up, is shown again. The failure callback does
        // nothing, so the cell stays as it was.
        BulldogAppManager.Singleton.Service.Services.Multiplayer
            .ConfirmBuddyRequestAsync(
            buddy.Key,
            (sender) =>
            {
                HandleChange(MultiplayerService.BUDDY_STATUS_CONFIRMED);
                textContainer.SetActive(true);
            },
            (sender, e) =>
            {                
            }
        );
    }

    public void OnRejectClick()
    {
        MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.
            ChannelInterface.Play("Sounds/general/button_click_negative_01");

        BulldogAppManager.Singleton.Service.Services.Multiplayer
            .RejectBuddyRequestAsync(
            buddy.Key,
            (sender) =>
            {
                HandleChange(MultiplayerService.BUDDY_STATUS_REJECTED);
            },
            (sender, e) =>
            {                
            }
        );

        // The cell's GameObject is destroyed right after the request is sent, without waiting for
        // its reply.
        Destroy(gameObject);
    }

    public void OnRejectAndBlockClick()
    {
        MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.
            ChannelInterface.Play("Sounds/general/button_click_negative_01");

        BulldogAppManager.Singleton.Service.Services.Multiplayer
            .RejectAndBlockBuddyRequestAsync(
            buddy.Key,
            (sender) =>
            {
                HandleChange(MultiplayerService.BUDDY_STATUS_BLOCKED);
            },
            (sender, e) =>
            {                
            }
        );

        Destroy(gameObject);
    }

    public void OnRemoveAndBlockClick()
    {
        MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.
            ChannelInterface.Play("Sounds/general/button_click_negative_01");

        BulldogAppManager.Singleton.Service.Services.Multiplayer
            .RemoveAndBlockBuddyAsync(
            buddy.Key,
            sender =>
            {
                HandleChange(MultiplayerService.BUDDY_STATUS_BLOCKED);
            },
            (sender, e) =>
            {       
            }
        );

        Destroy(gameObject);
    }

    public void OnDeleteClick()
    {
        MonoSingleton<Jalvanor.Thylacine.Commons.Managers.AudioManager>.Instance.
            ChannelInterface.Play("Sounds/general/button_click_negative_01");

        BulldogAppManager.Singleton.Service.Services.Multiplayer
            .RemoveBuddyAsync(
            buddy.Key,
            (sender) =>
            {
                HandleChange(MultiplayerService.BUDDY_STATUS_REMOVED);
            },
            (sender, e) =>
            {
            }
        );

        Destroy(gameObject);
    }

    /// <summary>
    /// Hides the labels, corner and avatar and empties the avatar image; the number label and
    /// button containers are left for SetBuddy to set.
    /// </summary>
    public void ClearBuddy()
    {
        buddy = null;
        displayNameLabel.gameObject.SetActive(false);
        firstLastNameLabel.gameObject.SetActive(false);
        somethingElseLabel.gameObject.SetActive(false);
        corner.SetActive(false);
        avatarContainer.SetActive(false);
		avatarImage.URL = string.Empty;
		avatarImage.Refresh();
    }

    public CobraBuddy GetBuddy()
    {
        return buddy;
    }

    public void SetCornerActive(bool active)
    {
        corner.SetActive(active);
    }

    public void SetCornerAccepted()
    {
        SetCorner(false, true, false, false, false);
    }

    public void SetCornerDeclined()
    {
        SetCorner(false, false, true, false, false);
    }

    public void SetCornerRequestSent()
    {
        SetCorner(false, false, false, true, false);
    }

    public void SetCornerFriendInvite()
    {
        SetCorner(false, false, false, false, true);
    }

    public void SetCornerOnline()
    {
        SetCorner(true, false, false, false, false);
    }

    /// <summary>
    /// When UserStatus is 0 or the cell is not a game-invite cell, the corner is hidden and then
    /// reshown with one variant: friend invite for a pending request, request sent for a requested
    /// buddy, online when UserStatus is 1. Because UserStatus 0 also enters this branch, online is
    /// reached only for non-game-invite cells. Any other case, such as a game-invite cell with
    /// UserStatus 1, just shows the corner and leaves the variant children as they were.
    /// </summary>
    private void UpdateCorner()
    {
        if (buddy.UserStatus == 0 || !IsGameInviteCell)
        {
            corner.SetActive(false);

            if (buddy.Status == MultiplayerService.BUDDY_STATUS_PENDINGREQUEST)
            {
                SetCornerFriendInvite();
            }
            else if (buddy.Status == MultiplayerService.BUDDY_STATUS_REQUESTED)
            {
                SetCornerRequestSent();
            }
            else if (buddy.UserStatus == 1)
            {
                SetCornerOnline();
            }
        }
        else
        {
            corner.SetActive(true);
        }
    }

    /// <summary>
    /// Each variant child is set to its flag, so only the chosen one stays on among those assigned.
    /// The corner itself is always activated.
    /// </summary>
    private void SetCorner(bool online, bool accepted, bool declined, bool requestSent, bool friendInvite)
    {
        SetCornerActive(true);
        if (cornerOnline != null) cornerOnline.SetActive(online);
        if (cornerAccepted != null) cornerAccepted.SetActive(accepted);
        if (cornerDeclined != null) cornerDeclined.SetActive(declined);
        if (cornerRequestSent != null) cornerRequestSent.SetActive(requestSent);
        if (cornerFriendInvite != null) cornerFriendInvite.SetActive(friendInvite);
    }

    /// <summary>
    /// Clears first so a reused cell keeps nothing from its previous buddy. A null buddy leaves the
    /// cell blank apart from the number, which is the index plus one; for example, index 0 shows
    /// "1".
    /// </summary>
    public void SetBuddy(CobraBuddy buddy, int index)
    {
        ClearBuddy();
        this.buddy = buddy;

		UpdateButtonContainers(false);
		
        if (buddy != null)
        {
            UpdateLabel();
            UpdateCorner();
            avatarContainer.SetActive(true);
        }

        if (numberLabel != null) numberLabel.text = (index + 1).ToString();
    }

    /// <summary>
    /// Hides every button container, then records the status on the buddy locally so that
    /// UpdateLabel and UpdateCorner draw the new state.
    /// </summary>
    private void HandleChange(string status)
    {
		if (friendInvitebuttonContainer != null)
		{
			friendInvitebuttonContainer.SetActive(false);
		}
		
        if (requestSentbuttonContainer != null)
        {
            requestSentbuttonContainer.SetActive(false);
		}

		if (gameInviteButtonContainer != null)
		{
			gameInviteButtonContainer.SetActive(false);
		}

        buddy.UpdateStatusLocally(status);
        UpdateLabel();
        UpdateCorner();
    }

    /// <summary>
    /// Each name label is shown only when its profile key is present, and first and last name are
    /// joined with a space. The status text is touched only for non-game-invite cells: pending
    /// request and requested each get their own localized key, and other statuses hide it. For
    /// game-invite cells it keeps its current state, which after SetBuddy is hidden.
    /// </summary>
    private void UpdateLabel()
    {
		ProfileData profileData = buddy.ProfileData;

        if (profileData != null && profileData.ContainsKey("firstname"))
        {            
            firstLastNameLabel.gameObject.SetActive(true);
            firstLastNameLabel.text = profileData.GetFirstName() + " " + profileData.GetLastName();
        }
        else
        {
            firstLastNameLabel.gameObject.SetActive(false);
		}

		if (profileData != null && profileData.ContainsKey("display-name"))
		{			
			 displayNameLabel.gameObject.SetActive(true);
			 displayNameLabel.text = profileData.GetString("display-name");
		}
		else
		{
			 displayNameLabel.gameObject.SetActive(false);
		 }

		if (!IsGameInviteCell)
        {
            if (buddy.Status == MultiplayerService.BUDDY_STATUS_PENDINGREQUEST)
            {
                somethingElseLabel.gameObject.SetActive(true);
                somethingElseLabel.SetKey("buddies.friendrequest");
            }
            else if (buddy.Status == MultiplayerService.BUDDY_STATUS_REQUESTED)
            {
                somethingElseLabel.gameObject.SetActive(true);
                somethingElseLabel.SetKey("buddies.pending");
            }
            else
            {
                somethingElseLabel.gameObject.SetActive(false);
            }
        }
    }
}
