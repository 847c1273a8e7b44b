/*
 * Shows a paged grid of friends in one of two modes held in the static SceneMode. In buddies mode
 * the list comes from the multiplayer service with removed or blocked entries filtered out. In
 * Facebook mode friends are fetched with the Facebook access token, after a Facebook login when
 * the user needs one. Start wires the grid's count and cell callbacks to allBuddyData, and
 * MoveInComplete replaces that data and calls FriendsGrid.Init once the asynchronous load returns.
 * Tapping cells marks buddies invited or not invited, and FindFriendClick then sends requests for
 * the invited ones or, in buddies mode, opens the find-buddy scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;

using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;

public class Buddies : BaseScene
{
	/// <summary>
	/// Static so the mode survives the reload of this scene that switching modes performs;
	/// "facebook" is the only other value the code sets.
	/// </summary>
	public static string SceneMode = "buddies";
	[Header("Buddies fields")]
	public UIPickerView FriendsGrid;
	public LocalizedUIText Title;
	public LocalizedUIText FBInviteText;
	public LocalizedUIButton FindFriendButton;
	public LocalizedUIButton InviteFacebookFriendButton;
	public PagingIndicator PagingIndicator;

	/// <summary>
	/// Cells per page of the grid; cell counts are rounded up to a multiple of this so every page
	/// is full.
	/// </summary>
	private const int CELLS_PER_SCREEN = 18;

	/// <summary>
	/// Parallel buddy and status lists behind the grid; replaced whole on each load, which resets
	/// every status to not-invited.
	/// </summary>
	private FriendGridData allBuddyData;

    protected override void Start()
    {
        base.Start();

		FBInviteText.gameObject.SetActive(false);
		// Empty data lets the grid callbacks run before the asynchronous load in MoveInComplete;
		// with zero buddies the grid still gets 18 blank cells.
		allBuddyData = new FriendGridData(new List<CobraBuddy>(), "not-invited");


		FriendsGrid.OnNumberOfRectTransforms += (uiGridView) => {
			// Counts only not-invited buddies, padded to full pages; for example 20 buddies give
			// 36 cells.
			return GetCellCount(allBuddyData.NotInvitedBuddyCount, CELLS_PER_SCREEN);
		};
		
		FriendsGrid.OnRectTransformAtIndex += (uiGridView, rt, index) => {
			FriendGridCell fgc = rt.gameObject.GetComponent<FriendGridCell>();
			// Indexes past the not-invited count return null, which produces a disabled,
			// near-transparent padding cell below.
			FriendGridCellData fgcd = allBuddyData.GetNotInvitedBuddyAt(index);
			Color c = fgc.background.GetComponent<Image>().color;

			c.a = 0.3f;
			if (fgcd != null) {
				fgc.SetBuddy(fgcd.Buddy, index);
				fgc.GetComponent<Toggle>().interactable = true;
			}
			else {
				fgc.GetComponent<Toggle>().interactable = false;
				fgc.SetBuddy(null, index);
				c.a = 0.05f;
			}

            // Page count and current page are reset each time a cell is populated, from the same
            // padded count used for the cell total.
            FriendsGrid.ScrollRect.GetComponent<DragSnapper>().itemCount = GetColumnCount(allBuddyData.NotInvitedBuddyCount, CELLS_PER_SCREEN);
            PagingIndicator.NumPages = FriendsGrid.ScrollRect.GetComponent<DragSnapper>().itemCount;
            PagingIndicator.CurrentPage = 1;

            // Removing first keeps a reused cell from holding the handler twice, which would apply
            // each tap twice.
            fgc.OnClick -= this.OnCellClickHandler;
			fgc.OnClick += this.OnCellClickHandler;
			fgc.background.GetComponent<Image>().color = c;
		};

        FriendsGrid.ScrollRect.GetComponent<DragSnapper>().OnSnapped += (column) => {
            // the currently snapped column has changed, UI should be updated here

            PagingIndicator.CurrentPage = column + 1;
			DebugConsole.Log("Snapped to column: " + column);
        };
	}

	protected override void MoveInComplete () {
        base.MoveInComplete();

        Services services = BulldogAppManager.Singleton.Service.Services;

		// In Facebook mode the find button becomes the send-invites button, and the invite text
		// shows the theme's per-invite reward.
		if (SceneMode == "facebook") {
			FBInviteText.SetKey("buddies.fb.invitemessage", new string[] {ThemeManager.Singleton.ActiveTheme.FriendInviteReward + string.Empty});
			FBInviteText.gameObject.SetActive(true);
			InviteFacebookFriendButton.gameObject.SetActive(false);
			FindFriendButton.Key = "buddies.facebookinvite";
			Title.Key = "buddies.buddiesfacebooktitle";

			Vector3 pos = Title.transform.localPosition;
			pos.x = 0.21f;
			Title.transform.localPosition = pos;

			// Users of type "proprietary" log in with Facebook first, and FBLoginCallback then
			// links the account and loads friends; other users go straight to the current token.
			if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Type == "proprietary") {
				services.User.TryLoginWithFacebook(new List<string>(){"email", "user_friends", "read_custom_friendlists"}, FBLoginCallback);
			}
			else
				LoadFacebookFriends(AccessToken.CurrentAccessToken);
		}
		else {
			FBInviteText.gameObject.SetActive(false);

			Title.Key = "buddies.buddiestitle";
			services.Multiplayer.ListAllBuddiesAsync((sender, buddies) => {
				List<CobraBuddy> buddyList = new List<CobraBuddy> ();
				foreach (CobraBuddy buddy in buddies) {
					// Buddies with the auto-removed, blocked or removed status are left out before
					// they reach the grid.
					if (buddy.Status != MultiplayerService.BUDDY_STATUS_AUTOREMOVED && buddy.Status != MultiplayerService.BUDDY_STATUS_BLOCKED && buddy.Status != MultiplayerService.BUDDY_STATUS_REMOVED)
						buddyList.Add(buddy);
					}

				allBuddyData = new FriendGridData(buddyList, "not-invited");

				// Init runs only after allBuddyData is replaced, so the grid asks for counts and
				// cells against the fresh list; buddies mode allows one selection at a time,
				// Facebook mode several.
				FriendsGrid.Init();
				FriendsGrid.MultipleSelection = false;
			}, (sender, e) => {DebugConsole.LogException(e);});
		}
	}

	/// <summary>
	/// Rounds the count up to the next multiple of cellsPerScreen, treating zero as one full page:
	/// 0 gives 18, 18 gives 18, 19 gives 36.
	/// </summary>
	private int GetCellCount (int numPlayers, int cellsPerScreen) {
		if (numPlayers == 0)
		{
			numPlayers = cellsPerScreen;
		}

		while (numPlayers % cellsPerScreen != 0)
		{
			numPlayers++;
		}

		return numPlayers;
	}

    /// <summary>
    /// Number of pages, or snap columns, for the padded count: 19 players give 36 cells and 2
    /// columns.
    /// </summary>
    private int GetColumnCount(int numPlayers, int cellsPerScreen)
    {
        numPlayers = GetCellCount(numPlayers, cellsPerScreen);

        return (int) Mathf.Max(numPlayers / (float) cellsPerScreen);
    }

	private void LoadFacebookFriends(AccessToken token) {
		Services services = BulldogAppManager.Singleton.Service.Services;
		UserService user = services.User;
		CobraUser cobraUser = services.CurrentUser;

		// The callback replaces all grid data, so earlier selections are lost.
		user.GetExternalFriendsByFacebookTokenAsync(cobraUser, token, (s, buddies) => {
			allBuddyData = new FriendGridData(buddies, "not-invited");

			FriendsGrid.Init();
			FriendsGrid.MultipleSelection = true;
		}, (sender, e) => {DebugConsole.LogException(e);});
	}

	public void InviteFacebookFriendClick () {
		MoveOutAndInvoke("InviteFacebookFriendTweenComplete");
	}

	private void InviteFacebookFriendTweenComplete () {
		SceneMode = "facebook";
		BulldogAppManager.Singleton.LoadScene("Buddies", false);
	}

	/// <summary>
	/// A reported error and a login that leaves FB.IsLoggedIn false both only log and leave the
	/// grid empty. On success the Facebook friends are converted, the Facebook user id is stored in
	/// the profile data and friends load; any exception in these steps is logged.
	/// </summary>
	private void FBLoginCallback(Services services, ILoginResult result) {
		if (result.Error != null) {
			DebugConsole.LogError("Error response:\n" + result.Error);
		}
		else if (!FB.IsLoggedIn) {
			DebugConsole.Log("Login cancelled by player");
		}
		else {
			try {
				BulldogAppManager.Singleton.Service.Services.User.ConvertExternalFriendsByFacebookTokenAsync(BulldogAppManager.Singleton.Service.Services.CurrentUser, AccessToken.CurrentAccessToken, ConvertExternalFriendsSuccessHandler, ConvertExternalFriendsErrorHandler);
				BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.Add("facebook-external-id", AccessToken.CurrentAccessToken.UserId);
				BulldogAppManager.Singleton.Service.Services.User.ModifyUserdataAsync(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData, ModifyUserdataSuccessHandler, ModifyUserdataErrorHandler);

				LoadFacebookFriends(AccessToken.CurrentAccessToken);
			}
			catch (Exception e) {
				DebugConsole.LogException(e);
			}
		}
	}


    /// <summary>
    /// Result handlers with empty bodies; the convert and profile-update calls report nothing back
    /// to this scene.
    /// </summary>
    private void ConvertExternalFriendsSuccessHandler(Services services) {}

    private void ConvertExternalFriendsErrorHandler(Services services, ServiceException e) {}

    private void ModifyUserdataSuccessHandler(Services services, CobraUser user) {}

    private void ModifyUserdataErrorHandler(Services services, ServiceException e) {}


    public void FindFriendClick() {
		try {
			if (SceneMode == "buddies") {
				MoveOutAndInvoke("FindFriendTweenComplete");
			}
			else {
				// The invited count covers every status other than not-invited.
				int invitedCount = allBuddyData.InvitedBuddyCount;
				if (invitedCount == 0) {
					UIAlertView.Singleton.ShowSimple("buddies.fb.apprequest.inviteesrequired");
					return;
				}

				Services services = BulldogAppManager.Singleton.Service.Services;

				List<CobraBuddy> facebookBuddies = new List<CobraBuddy> ();
				List<string> facebookBuddyKeys = new List<string> ();

				// Buddies whose Status is "facebook" are batched by key into one Facebook app
				// request; each other buddy gets its own multiplayer buddy request.
				for (int i = 0; i < invitedCount; i++) {
					CobraBuddy buddy = allBuddyData.GetInvitedBuddyAt(i).Buddy;
					if (buddy.Status == "facebook") {
						facebookBuddies.Add(buddy);
						facebookBuddyKeys.Add(buddy.Key);
					}
					else {
						services.Multiplayer.RequestBuddyAsync(buddy.Key, "view", "You have a new friend invite", new string[0], 0, "friend_request.caf", "friend-request", "created", "{\"title\": \"messages.friendrequest.title\", \"content\": \"messages.friendrequest.content\"}", null, (s) => {
							try {
							}
							catch (Exception e) {DebugConsole.LogException(e);}
						}, (sender, e) => {DebugConsole.LogException(e);});
					}
				}

				if (facebookBuddies.Count > 0) {
					FB.AppRequest(
						LanguageManager.Singleton.GetValue("buddies.fb.apprequest.message"),
						facebookBuddyKeys.ToArray(), null, null, null, string.Empty,
						LanguageManager.Singleton.GetValue("buddies.fb.apprequest.title"),
						(result) => {
							// The error is logged here whatever the outcome.
							DebugConsole.Log("Invite callback error :: " + result.Error);

							// On success without cancel, each recipient id in result.To earns the
							// theme's invite reward in coins through a user-value change.
							if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
								try {
									foreach(String to in result.To) {
										services.User.ModifyUservalueAsync("coins", ThemeManager.Singleton.ActiveTheme.FriendInviteReward, "facebook_friend_invite", to, (s) => {}, (sender, e) => {DebugConsole.LogException(e);});
									}
								} catch(Exception e) {
									DebugConsole.LogException(e);
								}
							}
							else {
								DebugConsole.LogError(result.Error);
							}
						}
					);
				}

				// Switches off each selected toggle and marks its cell as request sent; this runs
				// right after the requests are started, without waiting for their callbacks.
				for (int i = FriendsGrid.CellCount - 1; i >= 0; i--) {
					Toggle cell = FriendsGrid.GetCellAtIndex(i).GetComponent<Toggle>();

					if (cell.isOn) {
						cell.isOn = false;
						cell.GetComponent<FriendGridCell>().SetCornerRequestSent();
					}
				}
			}
		}
		catch (Exception e) {DebugConsole.LogException(e);}
	}

	private void FindFriendTweenComplete () {
		BulldogAppManager.Singleton.LoadScene("FindBuddy", false);
	}

    public override void BackClick ()
    {
		MonoSingleton<AudioManager> .Instance.ChannelInterface.Play("Sounds/general/back_button", null);

		MoveOutAndInvoke("BackClickTweenComplete");
    }

    private void BackClickTweenComplete ()
    {
		// Back from Facebook mode returns to buddies mode by reloading this scene; otherwise the
		// previous scenes are logged and the previous one is loaded.
		if (SceneMode == "facebook") {
			SceneMode = "buddies";
			BulldogAppManager.Singleton.LoadScene("Buddies", false);
			return;
		}

		List<string> scenes = BulldogAppManager.Singleton.PreviousScenes;
		foreach (string scene in scenes) {
			Debug.Log(scene);
		}

        BulldogAppManager.Singleton.LoadPreviousScene();
    }


	/// <summary>
	/// Selection maps to the buddy's status, selected being invited and not selected not-invited,
	/// matched by buddy key.
	/// </summary>
	private void OnCellClickHandler (FriendGridCell fgc, bool selected) {
		MonoSingleton<AudioManager> .Instance.ChannelInterface.Play("Sounds/dashboard/tile_click_03", null);

		if (selected)
		{
			allBuddyData.SetBuddyStatus(fgc.GetBuddy(), "invited");
		} else {
			allBuddyData.SetBuddyStatus(fgc.GetBuddy(), "not-invited");
		}
	}


	/// <summary>
	/// Snapshot of one buddy and its status, created fresh by each lookup in FriendGridData.
	/// </summary>
	public class FriendGridCellData {
		public CobraBuddy Buddy;
		public string Status;

		public FriendGridCellData (CobraBuddy buddy, string status) {
			Buddy = buddy;
			Status = status;
		}
	}

	/// <summary>
	/// Keeps buddyList and statusList the same length with matching indexes; "not-invited" is the
	/// one status tested, and any other value counts as invited.
	/// </summary>
	private class FriendGridData {
		private List<CobraBuddy> buddyList;
		private List<string> statusList;

		public FriendGridData (List<CobraBuddy> buddyList, string status) {
			this.buddyList = buddyList;
			this.statusList = new List<string>();
			for (int i = 0; i < buddyList.Count; i++) {
				statusList.Add(status);
			}
		}

		/// <summary>
		/// Only the first buddy with a matching Key is updated; an unknown key changes nothing.
		/// </summary>
		public void SetBuddyStatus (CobraBuddy buddy, string status) {
			int i = 0;
			foreach (CobraBuddy b in buddyList) {
				if (b.Key == buddy.Key) {
					statusList[i] = status;
					break;
				}
				i++;
			}
		}

		/// <summary>
		/// Returns the index-th not-invited entry in list order: statuses not-invited, invited,
		/// not-invited with index 1 give buddyList[2]; an index out of range returns null.
		/// </summary>
		public FriendGridCellData GetNotInvitedBuddyAt (int index) {
			int count = 0;
			int j = 0;
			foreach (string s in statusList) {
				if (s == "not-invited") {
					if (count == index) {
						return new FriendGridCellData(buddyList[j], s);
					}
					count++;
				}
				j++;
			}
			return null;
		}

		public FriendGridCellData GetInvitedBuddyAt (int index) {
			int count = 0;
			int j = 0;
			foreach (string s in statusList) {
				// Any status other than not-invited matches, so "invited" and any other value
				// count.
				if (s != "not-invited") {
					if (count == index) {
						return new FriendGridCellData(buddyList[j], s);
					}
					count++;
				}
				j++;
			}
			return null;
		}

		public int NotInvitedBuddyCount {
			get {
				int count = 0;
				foreach(string s in statusList){
					if (s == "not-invited")
						count ++;
				}
				return count;
			}
		}

		/// <summary>
		/// Derived from the not-invited count, which rescans the status list on each call.
		/// </summary>
		public int InvitedBuddyCount {
			get {
				return buddyList.Count - NotInvitedBuddyCount;
			}
		}
	}
}
