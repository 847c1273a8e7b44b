/*
 * Shows the waiting room of a multiplayer game as a grid of seat items. Start registers this
 * component as GameManager.Lobby and fills the seats. The join and exit handlers refill every seat
 * from CurrentRoom.Players. NumVisibleItems decides how many seats appear and the grid shape, and
 * Update re-lays the grid each frame. Back stops the game and returns to Tournaments or the game
 * dashboard.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using JalvaNor.Cobra.Core.Model;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;

public class GameLobby : Lobby {

	public UIGridView GridView;
	public GridLayoutGroup panel;

	private int numVisibleItems;

	public List<GameLobbyItem> itemList = new List<GameLobbyItem>();

	protected override void Start () {
		DebugConsole.Log("GameLobby::Start");

		GameManager.Singleton.Lobby = this;

		base.Start();
		UpdatePlayers();
	}

	protected override void AnalyticsTrackView() {
		base.AnalyticsTrackView();
		if (GameManager.Singleton.CurrentGame != null) {
			if (GameManager.Singleton.CurrentCompetition != null)
				AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene, GameManager.Singleton.CurrentCompetition.Key);
			else
				AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
		}
		else
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, Application.loadedLevelName);
	}

	/// <summary>
	/// A value of 5 or 7 is raised by one, and the extra last seat becomes a filler with its loader
	/// off and its background alpha at 0.1. For example, 5 gives 6 active items with index 5 faded,
	/// in 3 columns by 2 rows. Items beyond the count are deactivated.
	/// </summary>
	public int NumVisibleItems {
		get {
			return numVisibleItems;
		}
		set {
			bool addEmpty = false;
			numVisibleItems = value;
			if (numVisibleItems == 5 || numVisibleItems == 7) {
				numVisibleItems += 1;
				addEmpty = true;
			}

			int i = 0;

			foreach (GameLobbyItem item in itemList) {
				item.gameObject.SetActive((i < numVisibleItems));
				item.avatarView.LoaderSpeed = 180f;
				item.avatarView.ShowLoader = true;

				if (addEmpty && i == numVisibleItems -1) {
					item.avatarView.ShowLoader = false;

					Color bgColor = item.Background.color;
					bgColor.a = 0.1f;
					item.Background.color = bgColor;
				}

				i++;
			}
			// Shapes are 2 gives 2x1, 3 gives 3x1, 5 or 6 give 3x2, and 7 or 8 give 4x2. Any other
			// count, including 4, gives 2x2. Each cell takes 225 units, so 3 columns are 675 wide.
			int columnCount = 2;
			int rowCount = 2;
			if (numVisibleItems == 2) {
				rowCount = 1;
			} else if (numVisibleItems == 3) {
				rowCount = 1;
				columnCount = 3;
			} else if (numVisibleItems == 5 || numVisibleItems == 6) {
				columnCount = 3;
			} else if (numVisibleItems == 7 || numVisibleItems == 8) {
				columnCount = 4;
			}
			GridView.Columns = columnCount;
			GridView.FitXRowsInVertical = rowCount;

			GridView.GetComponent<LayoutElement>().preferredWidth = columnCount * 225;
			GridView.GetComponent<LayoutElement>().preferredHeight = rowCount * 225;

			GridView.UpdateLayout();
			panel.constraintCount = columnCount;
		}
	}

	public override void HandlePlayerJoined(CobraPlayer player) {
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/gamelobby/person_appear", null);
		UpdatePlayers();
	}

	public override void HandlePlayerExited(CobraPlayer player) {
		UpdatePlayers();
	}

	public override void HandleMasterChange(Services services, CobraRoom room, CobraPlayer player) {
		DebugConsole.Log("Master changed in game lobby.");
	}

	/// <summary>
	/// Players fill slots in room order; the room must not hold more players than itemList has
	/// entries, or indexing fails. The seats after them show empty again, as before anyone joined.
	/// </summary>
	private void UpdatePlayers() {
		int i = 0;
		foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
			GameLobbyItem item = itemList[i];

			item.SetData(player);

			item.avatarView.ShowLoader = false;
			i++;
		}
		// The Min bound keeps the reset inside itemList and within the game's player count, so
		// seats past SettingsNumPlayers keep what they held.
		for (; i < Mathf.Min(itemList.Count, GameManager.Singleton.CurrentGame.SettingsNumPlayers); i++) {
			itemList[i].usernameText.Key = string.Empty;
			itemList[i].avatarView.SetWithProfileData(null);
			itemList[i].avatarView.ShowLoader = true;
		}
	}

	protected override void Update() {
		base.Update();
		GridView.UpdateLayout();
	}

	public override void BackClick() {
		GameManager.Singleton.StopGame();
		MoveOutAndInvoke("BackClickTweenComplete");
	}

	private void BackClickTweenComplete() {
		if (GameManager.Singleton.CurrentCompetition != null) {
			// Inside a competition, the current game is cleared only when the flag is set, and the
			// flag is reset first.
			if (GameManager.Singleton.ClearCurrentGameOnGameEnd) {
				GameManager.Singleton.ClearCurrentGameOnGameEnd = false;
				GameManager.Singleton.ClearCurrentGame();
			}
			BulldogAppManager.Singleton.LoadScene("Tournaments", false);
		}
		else
			BulldogAppManager.Singleton.LoadScene("Game_Dashboard", false);
	}

}
