/*
 * Runs a lobby screen where the player picks friends to invite to a multiplayer game and then
 * watches their replies. One FriendGridData holds every buddy with a matching status string. The
 * friends grid shows the "not-invited" entries and the invited grid shows all the others, and both
 * fill their cells through delegates that query that object by index. After the move-in animation
 * the confirmed buddy list is fetched, the local player is put first as "accepted", and both grids
 * are initialised. From then on, invite clicks and join, exit and decline events change statuses
 * and refresh the grids.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;

public class InvitePlayers : Lobby
{
	public UIGridView friendsGrid;
	public UIGridView invitedGrid;
	/// <summary>
	/// The only source of statuses for both grids; each handler below changes it and then refreshes
	/// or repaints the grids.
	/// </summary>
	FriendGridData allBuddyData;
	
	CobraRoom room;
	
	protected override void Start ()
	{
		base.Start ();
		GameManager.Singleton.Lobby = this;
		
		// An empty placeholder so the grid delegates can answer before MoveInComplete replaces it
		// with the fetched list.
		allBuddyData = new FriendGridData (new List<CobraBuddy> (), "not-invited");
		
		friendsGrid.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			// Always a whole number of 16-cell pages, padded with empty cells; e.g. 5 not-invited
			// buddies give 16 cells, 17 give 32, and 0 still gives one page of 16.
			return GetCellCount (allBuddyData.NotInvitedBuddyCount, 16);
		};
		
		friendsGrid.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) {

			FriendGridCell cell = rt.gameObject.GetComponent<FriendGridCell> ();
			FriendGridCellData data = allBuddyData.GetNotInvitedBuddyAt (index);

			// Used for cells that empty or whom who the Buddy is currently in game  
			Color deactivatedCell = cell.background.GetComponent<Image> ().color;
			deactivatedCell.a = 0.3f;
			// Every cell starts dimmed and non-interactive; only a real buddy can be re-enabled
			// below.
			cell.GetComponent<Toggle> ().interactable = false;
			
			// Not an empty cell with Buddy info 
			if (data != null) {
				cell.SetBuddy (data.Buddy, index);
				// The invited count includes the local player; once it reaches SettingsNumPlayers,
				// no remaining friend can be toggled.
				if (allBuddyData.InvitedBuddyCount < GameManager.Singleton.CurrentGame.SettingsNumPlayers) {
					cell.GetComponent<Toggle> ().interactable = true;
				}
			} else {
				cell.SetBuddy (null, index);
				// Padding cells are drawn fainter than buddy cells that cannot be toggled.
				deactivatedCell.a = 0.05f;
			}

			// Update Dragsnapper cell count and snapping ability 
			friendsGrid.ScrollRect.GetComponent<DragSnapper> ().itemCount = GetColumnCount (allBuddyData.NotInvitedBuddyCount, 16);


			cell.OnInvited -= OnInviteClickHandler;
			// The grid reuses cells, so removing first keeps exactly one subscription per cell and
			// a click sends one invitation.
			cell.OnInvited += OnInviteClickHandler;
			
			// Correct the cell alpha for the cell's local instance 
			cell.background.GetComponent<Image> ().color = deactivatedCell;
		};
		
		friendsGrid.ScrollRect.GetComponent<DragSnapper> ().OnSnapped += delegate(int column) {	
			DebugConsole.Log ("Snapped to column: " + column);
		};
		
		invitedGrid.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			// Always 8 slots whatever the player limit; slots at or beyond SettingsNumPlayers are
			// drawn faint and without a number.
			return 8;
		};
		
		invitedGrid.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) {
			
			FriendGridCell cell = rt.gameObject.GetComponent<FriendGridCell> ();
			FriendGridCellData data = allBuddyData.GetInvitedBuddyAt (index);
			
			Color deactivatedCell = cell.background.GetComponent<Image> ().color;
			cell.SetCornerActive (false);
			cell.numberBackground.SetActive (true);
			deactivatedCell.a = 0.3f;
			if (data != null) {

				// Filling the last allowed slot stops friends-grid scrolling, and an empty slot
				// inside the limit turns it back on.
				if (index == GameManager.Singleton.CurrentGame.SettingsNumPlayers - 1) {
					friendsGrid.ScrollingEnabled = false;
					friendsGrid.UpdateLayout ();
				}

				cell.SetBuddy (data.Buddy, index);
				// Any other status, such as "invited", takes the request-sent corner path.
				if (data.Status == "accepted") {
					cell.SetCornerAccepted ();
				} else if (data.Status == "declined") {
					cell.SetCornerDeclined ();
				} else {
					cell.SetCornerRequestSent ();
					cell.SetCornerActive (false);
				}
			} else if (index < GameManager.Singleton.CurrentGame.SettingsNumPlayers) {
				friendsGrid.ScrollingEnabled = true;
				friendsGrid.UpdateLayout ();
				
				cell.SetBuddy (null, index);
			} else {
				cell.SetBuddy (null, index);
				cell.numberBackground.SetActive (false);
				deactivatedCell.a = 0.05f;
			}
			
			cell.background.GetComponent<Image> ().color = deactivatedCell;
		};
		
	}
	
	protected override void MoveInComplete ()
	{
		base.MoveInComplete ();
		
		// On success the local player is inserted at index 0, so it is always the first invited
		// entry and counts as accepted; on failure the error is only logged and neither grid is
		// initialised.
		BulldogAppManager.Singleton.Service.Services.Multiplayer.ListConfirmedBuddiesAsync (
			delegate(Services sender, List<CobraBuddy> buddies) {
				buddies.Insert (0, GameManager.Singleton.MeAsBuddy);
				allBuddyData = new FriendGridData (buddies, "not-invited");
				allBuddyData.SetBuddyStatus (GameManager.Singleton.MeAsBuddy, "accepted");
				friendsGrid.Init ();
				invitedGrid.Init ();
		}, delegate(Services sender, ServiceException e) {
				DebugConsole.LogException (e);

		});
	}
	
	protected override void AnalyticsTrackView ()
	{
		base.AnalyticsTrackView ();
		if (GameManager.Singleton.CurrentGame != null) {
			AnalyticsUtil.TrackEvent (Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
		} else {
			AnalyticsUtil.TrackEvent (Application.loadedLevelName, Application.loadedLevelName);
		}
	}
	
	/// <summary>
	/// Rounds up to a multiple of cellsPerScreen, with zero treated as one full page; e.g. (20, 16)
	/// gives 32 and (0, 16) gives 16.
	/// </summary>
	int GetCellCount (int numPlayers, int cellsPerScreen)
	{
		if (numPlayers == 0) {
			numPlayers = cellsPerScreen;
		}
		while (numPlayers % cellsPerScreen != 0) {
			numPlayers++;
		}
		return numPlayers;
	}
	
	/// <summary>
	/// E.g. (20, 16) pads to 32 cells, and 32 / 16 gives 2 columns.
	/// </summary>
	int GetColumnCount (int numPlayers, int cellsPerScreen)
	{
		numPlayers = GetCellCount (numPlayers, cellsPerScreen);
		
		return (int)Mathf.Max (new float[]{((float)numPlayers / (float)cellsPerScreen)});
	}
	
	void OnInviteClickHandler (FriendGridCell c)
	{
		// Turn off the toggles just in case the ServiceException priorityview covers up a good portion of the top screen
		c.GetComponent<Toggle> ().isOn = false;

		CobraBuddy buddy = c.GetBuddy ();

		// If the invitation succeeds, a "game-invite" user message is stored for the buddy,
		// carrying the current game's theme name as its category data.
		GameManager.Singleton.SendInvitation (
			buddy, 
			delegate(Services services) {
				// The title and content are localisation keys packed as JSON, not display text.
				string title = "{\"title\": \"messages.gameinvite.title\", \"content\": \"messages.gameinvite.content\"}";

				// define the category of the user using the json to display the correct data based on viewselection
				string categoryData = string.Format("{{\"game\": \"{0}\"}}", GameManager.Singleton.CurrentGame.Theme.Name);

				CobraUserMessage msg = new CobraUserMessage(null, services.CurrentUser.Key, buddy.Key, "game-invite", "created", title, categoryData, null, null);
				services.Multiplayer.UpdateUserMessageAsync (
					msg,
					delegate(Services sender) {
					DebugConsole.Log ("buddy message sent");
				},
				delegate(Services sender, ServiceException e) {
					DebugConsole.LogException (e);
				}
				);
			}, 
			// ERROR
			delegate(Services services, ServiceException e) {
				// The failure path restores the toggle, alerts the player and moves the buddy back
				// to the friends grid.
				c.GetComponent<Toggle> ().isOn = true;

				UIAlertView.Singleton.ShowSimple ("inviteplayers.invitefailed");
				allBuddyData.SetBuddyStatus (buddy, "not-invited");
				invitedGrid.RefreshData ();
				friendsGrid.RefreshData ();
			}
		);
		// Runs as soon as SendInvitation returns, so the buddy moves to the invited grid without
		// waiting for the reply; the error callback undoes this.
		allBuddyData.SetBuddyStatus (buddy, "invited");
		invitedGrid.RefreshData ();
		friendsGrid.RefreshData ();
	}
	
	public override void HandlePlayerJoined (CobraPlayer player)
	{
		// The local player is already "accepted" from MoveInComplete, so only other players are
		// handled.
		if (!player.IsMe ()) {
			
			CobraBuddy buddy = player.ToCobraBuddy ();
			allBuddyData.SetBuddyStatus (buddy, "accepted");
			// Only the corner of matching invited cells is updated, with no full refresh; the
			// match is by Key.
			for (int i = 0; i < allBuddyData.InvitedBuddyCount; i++) {
				
				FriendGridCell cell = invitedGrid.GetCellAtIndex (i).GetComponent<FriendGridCell> ();
				
				if (cell.GetBuddy ().Key == buddy.Key) {
					cell.SetCornerAccepted ();
				}
			}
		}
	}
	
	public override void HandlePlayerExited (CobraPlayer player)
	{
		// An exit is handled the same way as a decline, with "exited" passed as the reason.
		HandleInvitationDeclined (player.ToCobraBuddy (), "exited");
	}
	
	public override void HandleInvitationDeclined (CobraBuddy buddy, string reason)
	{
		try {
			allBuddyData.SetBuddyStatus (buddy, "declined");
			
			// Update declined status in the grid
			for (int i = 0; i < allBuddyData.InvitedBuddyCount; i++) {
				FriendGridCell cell = invitedGrid.GetCellAtIndex (i).GetComponent<FriendGridCell> ();
				if (cell.GetBuddy ().Key == buddy.Key) {
					cell.SetCornerDeclined ();
				}
			}
			
			// The buddy stays in the invited grid with a declined corner until the coroutine moves
			// it back.
			StartCoroutine (MoveCancelledBuddy (buddy));
		} catch (Exception e) {
			DebugConsole.LogException (e);
		}
	}
	
	/// <summary>
	/// Waits 5 seconds so the declined mark stays visible, then resets the buddy to "not-invited"
	/// and redraws both grids.
	/// </summary>
	IEnumerator MoveCancelledBuddy (CobraBuddy buddy)
	{
		yield return new WaitForSeconds (5f);
		try {
			// Move declined buddy to Friends grid
			allBuddyData.SetBuddyStatus (buddy, "not-invited");
			invitedGrid.RefreshData ();
			friendsGrid.RefreshData ();
		} catch (Exception e) {
			DebugConsole.LogException (e);
		}
	}
	
	public void StartInvitePlay ()
	{
		// The local player counts as one accepted entry, so at least one other buddy must have
		// accepted.
		if (allBuddyData.AcceptedBuddyCount > 1) {
			GameManager.Singleton.StartInviteGame ();
		} else {
			UIAlertView.Singleton.ShowSimple ("inviteplayers.atleastoneaccept");
		}
	}
	
	public override void BackClick ()
	{
		GameManager.Singleton.StopGame ();
		// The game is stopped before leaving, and Game_Dashboard is loaded once the exit tween
		// finishes.
		MoveOutAndInvoke ("BackClickTweenComplete");
	}
	
	void BackClickTweenComplete ()
	{
		BulldogAppManager.Singleton.LoadScene ("Game_Dashboard", false);
	}
	
	/// <summary>
	/// Keeps two lists indexed together, where statusList[i] belongs to buddyList[i]. Buddies are
	/// matched by Key, and the list order never changes, so each grid keeps the fetched order.
	/// </summary>
	class FriendGridData
	{
		List<CobraBuddy> buddyList;
		List<string  > statusList; // status MUST be guaranteed to occur same count as buddyList
		
		public FriendGridData (List<CobraBuddy> buddyList, string status)
		{
			this.buddyList = buddyList;

			statusList = new List<string> ();
			for (int i = 0; i < buddyList.Count; i++) {
				  statusList.Add (status);
			}
		}
		
		/// <summary>
		/// Changes only the first buddy whose Key matches; a buddy not in the list is ignored, not
		/// added.
		/// </summary>
		public void SetBuddyStatus (CobraBuddy buddy, string status)
		{
			int index = 0;
			foreach (CobraBuddy b in buddyList) {
				if (b.Key == buddy.Key) {
					statusList [index] = status;
					break;
				}
				index++;
			}
		}
		
		/// <summary>
		/// Index counts only "not-invited" entries; e.g. statuses [accepted, not-invited, invited,
		/// not-invited] with index 1 return buddyList[3]. Past the end it returns null, which the
		/// grid draws as an empty cell.
		/// </summary>
		public FriendGridCellData GetNotInvitedBuddyAt (int index)
		{
			int numNotInvited = 0;
			int i = 0;
			foreach (string status in statusList) {
				if (status == "not-invited") {
					if (numNotInvited == index) {
						return new FriendGridCellData (buddyList [i], status);
					}
					numNotInvited++;
				}
				i++;
			}
			return null;
		}
		
		/// <summary>
		/// The same scan over every status other than "not-invited", so declined buddies stay in
		/// the invited grid until they are reset.
		/// </summary>
		public FriendGridCellData GetInvitedBuddyAt (int index)
		{
			int numNotInvited = 0;
			int i = 0;
			foreach (string status in statusList) {
				if (status != "not-invited") {
					if (numNotInvited == index) {
						return new FriendGridCellData (buddyList [i], status);
					}
					numNotInvited++;
				}
				i++;
			}
			return null;
		}
		
		public int NotInvitedBuddyCount {
			get {
				int tot = 0;
				foreach (string status in statusList) {
					if (status == "not-invited") {
						tot++;
					}
				}

				return tot;
			}
		}
		
		public int AcceptedBuddyCount {
			get {
				int tot = 0;
				
				foreach (string status in statusList) {
					if (status == "accepted") {
						tot++;
					}
				}

				return tot;
			}
		}
		
		public int InvitedBuddyCount {
			get {
				// Derived, so it counts the local player and every invited, accepted or declined
				// entry.
				return (buddyList.Count - NotInvitedBuddyCount);
			}
		}
	}

	/// <summary>
	/// A buddy and status pair handed to the grid delegates for one cell.
	/// </summary>
	public class FriendGridCellData
	{
		public CobraBuddy Buddy;
		public string Status;
		
		public FriendGridCellData (CobraBuddy buddy, string status)
		{
			this.Buddy = buddy;
			this.Status = status;
		}
	}

}
