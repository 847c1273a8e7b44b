/*
 * Drives the per-game dashboard scene. Start fills the title, the price tags and the tile states
 * from the current game's theme, and wires the tournaments grid to the competitionList field. Once
 * the scene has moved in, a signed-in user triggers four async jobs: user stats, competitions, the
 * leaderboard, and a repeating online-buddy count. An anonymous user gets login prompts instead.
 * The stats and leaderboard paths both report to CheckNumAnimationsLoaded, which starts the two
 * tile animations only after both have reported. Most tile clicks pass a private method name to
 * MoveOutAndInvoke, so the scene load or game start happens after the exit tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class GameDashboard : BaseScene {

	public LocalizedUIText GameTitle;
	public LocalizedUIText GameTitleShadow;
	public LocalizedUIText friendsTxt;

	public UIPriceView PracticePriceView;
	public UIPriceView QuickplayPriceView;
	public UIPriceView InviteplayPriceView;

	public TileAnimation StatsAnimation;
	public TileAnimation RankingAnimation;
	/// <summary>
	/// Counts finished reports from the stats path and the leaderboard path.
	/// CheckNumAnimationsLoaded resets it to zero on the second report, so the pair of animations
	/// starts once per round.
	/// </summary>
	private int numAnimationsLoaded;

	public UITileObject TournamentsTile;
	public UIGridView TournamentsGridView;
	/// <summary>
	/// Holds only the competitions that were OPEN or AVAILABLE_SOON in the last successful reply.
	/// It stays null until then, and both the grid count delegate and TournamentsClick treat null
	/// as empty.
	/// </summary>
	private List<CobraCompetition> competitionList;

	public LocalizedUIText NoTournamentsAvailableText;
	public LocalizedUIText NoStatisticsAvailableText;
	public LocalizedUIText NoRankingAvailableText;

	/// <summary>
	/// MoveInComplete and CheckNumAnimationsLoaded null-check these spinners before hiding them.
	/// </summary>
	public SimpleSpinner _tournamentsSpinner;
	public SimpleSpinner _statisticsSpinner;
	public SimpleSpinner _rankingSpinner;

	protected override void Start() {
		base.Start();

		GameManager.Singleton.IsPlaying = false;

		// Only a campaign without buddies swaps the friends label to the offline text. With no
		// campaign, the label keeps its initial key.
		if (BulldogAppManager.Singleton.CurrentCampaign != null && !BulldogAppManager.Singleton.CurrentCampaign.HasBuddy) {
			friendsTxt.SetKey("dashboard.tile.friends.offline.text");
		}

		// Builds the title from the localized theme name plus an optional localized suffix in
		// parentheses. Beta wins when both Beta and EarlyAccess are set. The same string is
		// assigned to the title and its shadow.
		string gameTitleValue = LanguageManager.Singleton.GetValue(GameManager.Singleton.CurrentGame.Theme.Name);
		if (GameManager.Singleton.CurrentGame.Theme.Beta) {
			gameTitleValue += " (" + LanguageManager.Singleton.GetValue("catalog.beta") + ")";
		} else if (GameManager.Singleton.CurrentGame.Theme.EarlyAccess) {
			gameTitleValue += " (" + LanguageManager.Singleton.GetValue("catalog.earlyaccess") + ")";
		}
		GameTitle.Key = gameTitleValue;
		GameTitleShadow.Key = gameTitleValue;

		// The grid and the three empty-state texts stay hidden, and both animations stay stopped,
		// until the async replies decide what to show.
		TournamentsGridView.gameObject.SetActive(false);

		NoTournamentsAvailableText.gameObject.SetActive(false);
		NoStatisticsAvailableText.gameObject.SetActive(false);
		NoRankingAvailableText.gameObject.SetActive(false);

		StatsAnimation.StopAnimation();
		RankingAnimation.StopAnimation();

		// Practice is always shown as free. The other two modes show the theme costs that
		// CheckAvailableCoins later compares against the coin balance.
		PracticePriceView.Price = 0;
		QuickplayPriceView.Price = GameManager.Singleton.CurrentGame.Theme.QuickplayCost;
		InviteplayPriceView.Price = GameManager.Singleton.CurrentGame.Theme.InviteplayCost;

		// The tournaments tile stays disabled until GetCompetitionsSuccessHandler finds at least
		// one displayable competition.
		TournamentsTile.GetComponent<UnityEngine.UI.Button>().interactable = false;

		// The grid pulls its row count through this delegate. While competitionList is null the
		// count is 0, so the grid has no cells to build.
		TournamentsGridView.OnNumberOfRectTransforms += delegate (UIGridView uiGridView) {
			return (competitionList == null ? 0 : competitionList.Count);
		};
		// Each cell built for an index gets that competition and a click handler. The handler
		// stores the competition as current, then opens the Tournaments scene through
		// CompetitionClickTweenComplete after the exit tween.
		TournamentsGridView.OnRectTransformAtIndex += delegate (UIGridView uiGridView, RectTransform rt, int index) {
			CompetitionGridCell cell = rt.GetComponent<CompetitionGridCell>();
			cell.SetCompetition(competitionList[index]);
			cell.OnClick += delegate (CompetitionGridCell c) {
				GameManager.Singleton.CurrentCompetition = c.GetCompetition();
				MoveOutAndInvoke("CompetitionClickTweenComplete");
			};
		};
	}

	/// <summary>
	/// Polls every 30 seconds in an endless loop. Without an internet connection it skips the
	/// request but still waits. A reply counts the buddies whose UserStatus equals Online and
	/// writes that number into the friends label. The friendsTxt check skips the update once the
	/// label is gone. Errors are only logged, so the label keeps its last value.
	/// </summary>
	IEnumerator UpdateOnlineBuddyCount() {
		while (true) {
			Services services = BulldogAppManager.Singleton.Service.Services;

			if (MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection) {
				services.Multiplayer.ListConfirmedBuddiesAsync(delegate (Services s, List<CobraBuddy> buddyList) {
					if (friendsTxt != null) {
						int numOnline = 0;
						foreach (CobraBuddy buddy in buddyList) {
							if (buddy.UserStatus == (int) UserService.UserStatus.Online) {
								numOnline++;
							}
						}
						// Concatenating with string.Empty turns the count into text, so 3 online
						// buddies becomes "3".
						friendsTxt.SetKey("dashboard.tile.friends.text", numOnline + string.Empty);
					}
				}, delegate (Services sender, ServiceException e) {
					DebugConsole.LogException(e);
				});
			}
			yield return new WaitForSeconds(30);
		}
	}

	/// <summary>
	/// Loads start only after the move-in tween finishes, and only with a CurrentUser, because
	/// LoadStats and LoadLeaderboardStats read CurrentUser.Key.
	/// </summary>
	protected override void MoveInComplete() {
		base.MoveInComplete();
		if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
			LoadStats();
			LoadCompetitions();
			LoadLeaderboard();
			StartCoroutine(UpdateOnlineBuddyCount());
		}
		else {
			if (_tournamentsSpinner != null)
				_tournamentsSpinner.gameObject.SetActive(false);
			if (_statisticsSpinner != null)
				_statisticsSpinner.gameObject.SetActive(false);
			if (_rankingSpinner != null)
				_rankingSpinner.gameObject.SetActive(false);
				
			NoTournamentsAvailableText.gameObject.SetActive(true);
			NoStatisticsAvailableText.gameObject.SetActive(true);
			NoRankingAvailableText.gameObject.SetActive(true);

			NoTournamentsAvailableText.Key = "gamedashboard.tile.tournaments.logintoseetournaments";
			NoStatisticsAvailableText.Key = "gamedashboard.tile.statistics.logintoseestatistics";
			NoRankingAvailableText.Key = "gamedashboard.tile.ranking.logintoseerankings";
			
		}
	}

	public void BuddiesClick() {
		// Navigation to Buddies happens only when CheckAll returns true. Its argument is true when
		// there is no campaign or the campaign has buddies.
		if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasBuddy)) {
			MoveOutAndInvoke("BuddiesClickTweenComplete");
		}
	}

	void BuddiesClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Buddies");
	}

	protected override void AnalyticsTrackView() {
		base.AnalyticsTrackView();
		// With a selected game, the game's scene name is tracked as the second argument. Otherwise
		// the loaded level name is passed twice.
		if (GameManager.Singleton.CurrentGame != null)
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
		else
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, Application.loadedLevelName);
	}

	/// <summary>
	/// Requests stats for the current user and theme. Both handlers end in
	/// CheckNumAnimationsLoaded, so this request is one of the two reports.
	/// </summary>
	private void LoadStats() {
		Services services = BulldogAppManager.Singleton.Service.Services;
		services.Gamification.GetUserStatsAsync(services.CurrentUser.Key, GameManager.Singleton.CurrentGame.Theme.Key, GetUserStatsSuccessHandler, GetUserStatsErrorHandler);
	}

	/// <summary>
	/// Keeps only the stats that have a localization under "gamedashboard.stats." plus the stat
	/// key; all others are dropped. A string value is treated as a localization key itself. The
	/// finally block counts the report even if one stat throws, so the animations can still start.
	/// </summary>
	private void GetUserStatsSuccessHandler(Services services, IDictionary<string, object> stats) {
		try {
			StatsAnimation.Reset();
			foreach (string key in stats.Keys) {
				string keyValue = "gamedashboard.stats." + key;
				if (LanguageManager.Singleton.ContainsValue(keyValue)) {
					object statValue = stats[key];

					if (statValue is string) {
						statValue = LanguageManager.Singleton.GetValue((string)statValue);
					} else if (statValue is DateTime) {
						DateTime time = (DateTime)statValue;
						// A DateTime in year 1 is shown as a duration built from its minute and
						// second parts only; hours are ignored. For 1 minute 5 seconds, the minute
						// text gets "1", then a space, then the seconds text gets 5. Zero minutes
						// and zero seconds give an empty string. Any other DateTime passes through
						// unchanged.
						if (time.Year == 1) {
							string statValueString = string.Empty;
							if (time.Minute > 0) {
								if (time.Minute == 1)
									statValueString += LanguageManager.Singleton.GetValue("gamedashboard.stats.minute", "1");
								else
									statValueString += LanguageManager.Singleton.GetValue("gamedashboard.stats.minutes", time.Minute);
							}
							if (time.Second > 0) {
								if (statValueString != string.Empty)
									statValueString += " ";
								if (time.Second == 1)
									statValueString += LanguageManager.Singleton.GetValue("gamedashboard.stats.second", "1");
								else
									statValueString += LanguageManager.Singleton.GetValue("gamedashboard.stats.seconds", time.Second);
							}
							statValue = statValueString;
						}
					}
					StatsAnimation.Add(keyValue, statValue);
				}
			}
		} catch(Exception e) {
			DebugConsole.LogException(e);
		} finally {
			CheckNumAnimationsLoaded();
		}
	}

	/// <summary>
	/// A failure still counts as a report, so the leaderboard side can still reach the second
	/// count.
	/// </summary>
	private void GetUserStatsErrorHandler(Services services, ServiceException e) {
		CheckNumAnimationsLoaded();
		DebugConsole.LogException(e);
	}

	private void LoadLeaderboardStats(string leaderboardKey) {
		Services services = BulldogAppManager.Singleton.Service.Services;
		services.Gamification.GetLeaderboardStatsAsync(leaderboardKey, BulldogAppManager.Singleton.Service.Services.CurrentUser.Key, GetLeaderboardStatsSuccessHandler, GetLeaderboardStatsErrorHandler);
	}

	/// <summary>
	/// Filters the same way as the user stats, with the prefix "gamedashboard.leaderboard.stats.",
	/// but passes the values on without formatting.
	/// </summary>
	private void GetLeaderboardStatsSuccessHandler(Services services, IDictionary<string, object> stats) {
		try {
			RankingAnimation.Reset();
			foreach (string key in stats.Keys) {
				string keyValue = "gamedashboard.leaderboard.stats." + key;

				if (LanguageManager.Singleton.ContainsValue(keyValue)) {
					RankingAnimation.Add(keyValue, stats[key]);
				}
			}
		} catch(Exception e) {
			DebugConsole.LogException(e);
		} finally {
			CheckNumAnimationsLoaded();
		}
	}

	private void GetLeaderboardStatsErrorHandler(Services services, ServiceException e) {
		CheckNumAnimationsLoaded();
		DebugConsole.LogException(e);
	}

	/// <summary>
	/// Each round needs two reports, one from each path. For example, the stats reply brings the
	/// count to 1 and nothing happens. The leaderboard report brings it to 2, resets it to 0,
	/// starts both animations with their no-data keys and hides both spinners.
	/// </summary>
	private void CheckNumAnimationsLoaded() {
		numAnimationsLoaded++;
		if (numAnimationsLoaded == 2) {
			numAnimationsLoaded = 0;

			StatsAnimation.StartAnimation("gamedashboard.tile.statistics.nostatistics");
			RankingAnimation.StartAnimation("gamedashboard.tile.ranking.noranking");

			if (_statisticsSpinner != null)
				_statisticsSpinner.gameObject.SetActive(false);

			if (_rankingSpinner != null)
				_rankingSpinner.gameObject.SetActive(false);
		}
	}

	private void LoadCompetitions() {
		Services services = BulldogAppManager.Singleton.Service.Services;

		// Falls back to a null user key and the default locale when nobody is signed in. The
		// language is always derived from whichever locale was chosen.
		string userKey = null;
		string userLocale = LanguageManager.Singleton.DefaultLocale;
		string platformName = BulldogAppManager.Singleton.Extra;
		string themeKey = null;

		if (services.CurrentUser != null) {
			userKey = services.CurrentUser.Key;
			userLocale = services.CurrentUser.Locale;
		}

		string language = LanguageManager.Singleton.GetLanguageFromLocale(userLocale);

		if (GameManager.Singleton.CurrentGame != null)
			themeKey = GameManager.Singleton.CurrentGame.Theme.Key;

		// The theme key and campaign key are sent as null when no game or campaign is current.
		services.Gamification.GetCompetitionsAsync(userKey, userLocale, language, platformName, themeKey, BulldogAppManager.Singleton.CurrentCampaign == null ? null : BulldogAppManager.Singleton.CurrentCampaign.Key, false, GetCompetitionsSuccessHandler, GetCompetitionsErrorHandler);
	}

	/// <summary>
	/// Each displayable competition's Data entries whose key starts with "localisation" are cast to
	/// string and passed to LoadLocale. This happens before the grid builds its cells. A non-string
	/// value would throw on the cast.
	/// </summary>
	private void GetCompetitionsSuccessHandler (Services services, List<CobraCompetition> competitionList) {
		List<CobraCompetition> displayableCompetitionList = new List<CobraCompetition>();
		foreach (CobraCompetition competition in competitionList) {
			if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.OPEN || competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON) {
				displayableCompetitionList.Add(competition);
				foreach (string key in competition.Data.Keys) {
					if (key.StartsWith("localisation")) {
						string value = (string)competition.Data[key];
						LanguageManager.Singleton.LoadLocale(value);
					}
				}
			}
		}
		// The field is replaced before Init, so the grid delegates read the filtered list.
		this.competitionList = displayableCompetitionList;
		if (displayableCompetitionList.Count > 0) {
			TournamentsTile.GetComponent<UnityEngine.UI.Button>().interactable = true;
			NoTournamentsAvailableText.gameObject.SetActive(false);
			TournamentsGridView.gameObject.SetActive(true);
			TournamentsGridView.Init();
		} else {
			// With nothing displayable, the tile stays disabled and the grid stays hidden, as
			// Start left them.
			NoTournamentsAvailableText.gameObject.SetActive(true);
		}

		_tournamentsSpinner.gameObject.SetActive(false);
	}

	/// <summary>
	/// competitionList is left unchanged, so on the first load it stays null and TournamentsClick
	/// keeps returning early.
	/// </summary>
	private void GetCompetitionsErrorHandler(Services services, ServiceException e) {
		DebugConsole.LogException(e);
		NoTournamentsAvailableText.gameObject.SetActive(true);
		_tournamentsSpinner.gameObject.SetActive(false);
	}

	void LoadLeaderboard() {
		Services services = BulldogAppManager.Singleton.Service.Services;
		// Resets the score to 0 first, so a theme with no leaderboard or no ranking leaves 0
		// rather than an earlier value.
		GameManager.Singleton.MyRankingScore = 0;
		// Uses only the first leaderboard of the theme. Reading MyRanking and loading the
		// leaderboard stats run in parallel. Only the stats handlers, the empty-list branch and
		// the list failure report to CheckNumAnimationsLoaded.
		services.Gamification.GetLeaderboardsAsync(GameManager.Singleton.CurrentGame.Theme.Key, delegate (Services s, List<CobraLeaderboard> leaderboardList) {
			if (leaderboardList.Count > 0) {
				services.Gamification.GetLeaderboardAsync(leaderboardList[0].Key, 0, 0, false, delegate (Services s2, CobraLeaderboard leaderboard) {
					// A null MyRanking means the user has no ranking yet, and the score stays 0.
					if (leaderboard.MyRanking != null) {
						GameManager.Singleton.MyRankingScore = leaderboard.MyRanking.Value;
						DebugConsole.Log("MyRankingScore: " + GameManager.Singleton.MyRankingScore + " in game: " + GameManager.Singleton.CurrentGame.Theme);
					} else {
						DebugConsole.Log("MyRankingScore: none (I haven't played yet) in game: " + GameManager.Singleton.CurrentGame.Theme);
					}
				}, delegate (Services s2, ServiceException e) {

				});
				LoadLeaderboardStats(leaderboardList[0].Key);
			} else {
				CheckNumAnimationsLoaded();
			}
		}, delegate (Services s, ServiceException e) {
			CheckNumAnimationsLoaded();
			DebugConsole.LogException(e);
		});
	}

	private void CompetitionClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Tournaments");
	}

	public void StoreClick() {
		if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasStore)) {
			MoveOutAndInvoke("StoreClickTweenComplete");
		}
	}

	private void StoreClickTweenComplete () {
		BulldogAppManager.Singleton.LoadScene("Store");
	}

	/// <summary>
	/// Invite play and quickplay go through CheckAvailableCoins with the theme's cost, while
	/// practice skips the coin check.
	/// </summary>
	public void PlayWithFriendsClick() {
		if (!GameAvailable()) {
			UIAlertView.Singleton.ShowSimple("This game isn't available yet.");
			return;
		}
		CheckAvailableCoins(GameManager.Singleton.CurrentGame.Theme.InviteplayCost, delegate () {
			MoveOutAndInvoke("PlayWithFriendsTweenComplete");
		});
	}

	void PlayWithFriendsTweenComplete() {
		GameManager.Singleton.CreateInviteGame();
	}

	public void PlayPracticeClick() {
		if (!GameAvailable()) {
			UIAlertView.Singleton.ShowSimple("This game isn't available yet.");
			return;
		}
		MoveOutAndInvoke("PlayPracticeTweenComplete");
	}

	void PlayPracticeTweenComplete() {
		GameManager.Singleton.StartPracticeGame();
	}

	public void PlayQuickplayClick() {
		if (!GameAvailable()) {
			UIAlertView.Singleton.ShowSimple("This game isn't available yet.");
			return;
		}
		CheckAvailableCoins(GameManager.Singleton.CurrentGame.Theme.QuickplayCost, delegate () {
			MoveOutAndInvoke("PlayQuickplayTweenComplete");
		});
	}

	/// <summary>
	/// A game counts as available when its theme key is non-empty.
	/// </summary>
	private bool GameAvailable() {
		if (GeneralUtil.IsNullOrEmpty(GameManager.Singleton.CurrentGame.Theme.Key)) {
			return false;
		}
		return true;
	}

	void PlayQuickplayTweenComplete() {
		GameManager.Singleton.StartQuickplayGame();
	}

	public void AchievementsClick() {
		if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasAchievements)) {
			MoveOutAndInvoke("AchievementsClickTweenComplete");
		}
	}

	void AchievementsClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Achievements");
	}

	/// <summary>
	/// Requires CheckConnectivity to return true. When the theme has no instructions, a popup is
	/// shown instead of navigating.
	/// </summary>
	public void HowtoplayClick() {
		if (BulldogAppManager.Singleton.CheckConnectivity()) {
			if (GeneralUtil.IsNullOrEmpty(GameManager.Singleton.CurrentGame.Theme.Instructions)) {
				UIAlertView.Singleton.Show("gamedashboard.tile.howtoplay.popup.notavailable", false, "general.popup.ok", null);
			} else {
				MoveOutAndInvoke("HowtoplayClickTweenComplete");
			}
		}
	}

	void HowtoplayClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("How_To_Play");
	}

	public void TournamentsClick() {
		// Navigation stays blocked until at least one displayable competition has loaded.
		if (competitionList == null || (competitionList != null && competitionList.Count == 0)) {
			return;
		}
		if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasCompetitions)) {
			MoveOutAndInvoke("TournamentsClickTweenComplete");
		}
	}

	void TournamentsClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Tournaments");
	}

	public void StatisticsClick() {
	}

	void StatisticsClickTweenComplete() {
	}

	public void RankingClick() {
		if (BulldogAppManager.Singleton.CheckAll(true)) {
			MoveOutAndInvoke("RankingClickTweenComplete");
		}
	}

	void RankingClickTweenComplete() {
		BulldogAppManager.Singleton.LoadScene("Ranking");
	}

	/// <summary>
	/// okAction runs only when CheckAll passes and the balance is at least the cost. For example,
	/// with a cost of 50, a balance of 50 proceeds, while 40 shows a yes/no dialog whose yes loads
	/// Store directly, without the exit tween. A failure to get coins is only logged, and okAction
	/// does not run.
	/// </summary>
	private void CheckAvailableCoins(int cost, Action okAction) {
		if (BulldogAppManager.Singleton.CheckAll(true)) {
			BulldogAppManager.Singleton.GetCoins(delegate (Services services, int value) {
				if (value < cost) {
					// not enough coins, ask for store navigation
					UIAlertView.Singleton.Show("choosegamemode.playonline.notenoughcoins", false, "general.popup.yes", delegate () {
								UIAlertView.Singleton.Close();
								LoadScene("Store");
							}, "general.popup.no", delegate () {
								UIAlertView.Singleton.Close();
							});
				} else {
					okAction();
				}
			}, delegate (Services services, ServiceException e) {
				DebugConsole.LogException(e);
			});
		}
	}

	public override void BackClick() {
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/back_button", null);
		MoveOutAndInvoke("BackClickTweenComplete");
	}

	void BackClickTweenComplete() {
		// Goes back to the previous scene only when it was Dashboard or FullCatalog. Any other
		// previous scene leads to Dashboard.
		if (BulldogAppManager.Singleton.PreviousScene != "Dashboard" && BulldogAppManager.Singleton.PreviousScene != "FullCatalog") {
			BulldogAppManager.Singleton.LoadScene("Dashboard");
		} else {
			BulldogAppManager.Singleton.LoadPreviousScene();
		}
	}
}
