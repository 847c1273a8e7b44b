/*
 * Shows a leaderboard for the current competition or, failing that, for the current game's theme.
 * Loading starts only after the scene finishes moving in. The first list of leaderboards is
 * fetched, then the first leaderboard's entries are fetched. These are stored in the leaderboard
 * field and shown through grid-view callbacks. When there is no competition, game, leaderboard or
 * entry, the loader is hidden and an empty-state text is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

public class Ranking : BaseScene
{
	[Header("Ranking properties")]
	public Image LoadingImage;
	public LocalizedUIText NoRankingAvailableText;
	public UIGridView RankingGridView;
	public RankingGridCell MyRanking;
	public GameObject Splitter;


	/// <summary>
	/// Stays null until the second request succeeds. The grid callbacks read it, so the grid must
	/// not be initialised before it is set.
	/// </summary>
	private CobraLeaderboard leaderboard;

	protected override void Start()
	{
		base.Start ();
		NoRankingAvailableText.gameObject.SetActive (false);
		RankingGridView.OnNumberOfRectTransforms += (uiGridView) => {
			// Reports zero rows while no leaderboard has loaded, so an early grid refresh draws
			// nothing.
			return leaderboard == null? 0: leaderboard.RankingList.Count;
		};
		RankingGridView.OnRectTransformAtIndex += (uiGridView, rt, index) => {
			RankingGridCell rankingGridCell = rt.GetComponent<RankingGridCell>();
			// Binds each pooled cell to the ranking entry at the same index of the loaded list.
			rankingGridCell.SetCobraLeaderboardRanking(leaderboard.RankingList[index]);
		};
		RankingGridView.OnInitDataComplete += (uiGridView) => {
			Splitter.SetActive(true);
		};
	}

	protected override void MoveInComplete()
	{
		base.MoveInComplete ();
		LoadRankings ();
	}

	protected override void AnalyticsTrackView()
	{
		base.AnalyticsTrackView ();
		// Logs one of three events: game and competition, game only, or the scene name twice when
		// no game is set.
		if (GameManager.Singleton.CurrentGame != null) {
			if (GameManager.Singleton.CurrentCompetition != null) {
				AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene, GameManager.Singleton.CurrentCompetition.Key);
			}
			else {
				AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
			}
		} else {
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, Application.loadedLevelName);
		}
	}

	void LoadRankings () {
		
		Services services = BulldogAppManager.Singleton.Service.Services;
		
		// A current competition takes precedence over the game's theme key as the leaderboard
		// source.
		if (GameManager.Singleton.CurrentCompetition != null) {
			services.Gamification.GetLeaderboardsAsync(
				GameManager.Singleton.CurrentCompetition,
				HandleGetLeaderboardsSucces,
				HandleGetLeaderboardsError
			);
		} else if (GameManager.Singleton.CurrentGame != null) {
			services.Gamification.GetLeaderboardsAsync(
				GameManager.Singleton.CurrentGame.Theme.Key,
				HandleGetLeaderboardsSucces,
				HandleGetLeaderboardsError
			);
		} else {
			LoadingImage.gameObject.SetActive (false);
			NoRankingAvailable ();
		}
	}

	void HandleGetLeaderboardsSucces (Services services, List<CobraLeaderboard> leaderboardList)
	{
		if (leaderboardList.Count > 0) 
		{
			// Only the first leaderboard returned is used, and it is requested with the fixed
			// arguments 0, 10 and true.
			BulldogAppManager.Singleton.Service.Services.Gamification.GetLeaderboardAsync (
				leaderboardList[0].Key,
				0, 
				10,
				true,
			
				(s, leaderboard) => 
				{
					// Assigned before RankingGridView.Init below, so the count and cell callbacks
					// see the new list.
					this.leaderboard = leaderboard;
					LoadingImage.gameObject.SetActive (false);
					if (leaderboard.RankingList.Count == 0)
					{
						NoRankingAvailable();
					}
					else
					{
						// The player's own entry is shown in a separate cell outside the grid.
						MyRanking.SetCobraLeaderboardRanking(leaderboard.MyRanking);
						MyRanking.gameObject.SetActive (true);
						NoRankingAvailableText.gameObject.SetActive (false);
						RankingGridView.Init ();
					}
				},
				HandleGetLeaderboardsError
			);
		}
		else
		{
			LoadingImage.gameObject.SetActive (false);
			NoRankingAvailable ();
		}
	}

	public void EngagedPlayerClick()
	{
		// The URL template comes from the application info under "engaged_player_url". The
		// competition key, or an empty string when there is none, is then substituted into it.
		string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString ("engaged_player_url");
		string competiton = string.Empty;
		if (GameManager.Singleton.CurrentCompetition != null) {
			competiton = GameManager.Singleton.CurrentCompetition.Key;
		}
		url = BulldogAppManager.Singleton.Service.Services.FormatURL(url, "competition", competiton);
		DebugConsole.Log (url);
		Application.OpenURL (url);

	}
	
	private void NoRankingAvailable ()
	{
		NoRankingAvailableText.gameObject.SetActive (true);
		// Clears the own-ranking cell with null but keeps it visible beside the empty-state text.
		MyRanking.SetCobraLeaderboardRanking (null);
		MyRanking.gameObject.SetActive (true);
	}

	void HandleGetLeaderboardsError (Services services, ServiceException e)
	{
		// Only logs the failure. It is shared by both leaderboard requests.
		Debug.LogException (e);
	}
}
