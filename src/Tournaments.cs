/*
 * Drives the tournaments screen: it fetches the competitions for the current user, locale, game
 * theme and campaign and fills a grid. Each cell click fills a detail panel with status images,
 * dates, description, button state and, for entered users, statistics and ranking tiles.
 * GameManager.CurrentCompetition holds the selection, which the click handlers and load callbacks
 * read. Grid handlers are registered in MoveInComplete before LoadCompetitions assigns
 * competitionList and calls Init. The stats and ranking loads each report to
 * CheckNumAnimationsLoaded, which reveals both tiles only after two reports.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tournaments : BaseScene
{
    [Header("Tournaments fields")]
    public LocalizedUIText NoTournamentsAvailableText;
    public UIGridView TournamentsGridView;
    public LocalizedUIText Description;
    public GameObject DescriptionBackground;
    public LocalizedUIText StartEndText;

    [Header("Images")]
    public RawImage Image;
    public Image WaitImage;
    public Image OpenImage;
    public Image FinishedWonImage;
    public Image FinishedClosedImage;

    [Header("Buttons")]
    public LocalizedUIButton JoinButton;
    public LocalizedUIButton VisitWebsiteButton;

    [Header("Stats Animation")]
    public TileAnimation StatsAnimation;
    public LocalizedUIText NoStatisticsAvailableText;
    public SimpleSpinner _statisticsSpinner;

    [Header("Ranking Animation")]
    public TileAnimation RankingAnimation;
    public LocalizedUIText NoRankingAvailableText;
    public SimpleSpinner _rankingSpinner;

    /// <summary>
    /// Counts finished stats and ranking loads; CheckNumAnimationsLoaded shows both tiles when it
    /// reaches 2 and then resets it to 0.
    /// </summary>
    private int numAnimationsLoaded;
    /// <summary>
    /// Holds the competitions left after filtering; it is null until the first fetch succeeds, and
    /// while null the grid count handler returns 0.
    /// </summary>
    private List<CobraCompetition> competitionList;
    /// <summary>
    /// False until a click has been handled on this screen, so the first click on the competition
    /// already stored in GameManager still fills the panel.
    /// </summary>
    private bool selectedCompetition;

    protected override void Start()
    {
        // Leaves the playing state and unloads all override themes, so a theme applied in
        // PlayQuickplayTweenComplete does not remain on this screen; the no-statistics, no-ranking
        // and no-tournaments texts all start hidden.
        GameManager.Singleton.IsPlaying = false;

        ThemeManager.Singleton.UnloadAllOverrideThemes();

        NoStatisticsAvailableText.gameObject.SetActive(false);
        NoRankingAvailableText.gameObject.SetActive(false);

        base.Start();

        NoTournamentsAvailableText.gameObject.SetActive(false);
    }

    protected override void MoveInComplete()
    {
        base.MoveInComplete();

        // Clears the detail panel before any competition is shown.
        ResetUI();

        // Sets the grid size to the competition count padded by GetCellCount to full screens of 5;
        // for example, 3 competitions give 5 cells and 7 give 7.
        TournamentsGridView.OnNumberOfRectTransforms += (uiGridView) =>
        {
            if (competitionList == null)
                return 0;

            return GetCellCount(competitionList.Count, 5);
        };
        // Binds one cell. Indices past the list become empty, non-interactable filler cells. Real
        // cells start unselected, and only the cell matching the current competition, or index 0
        // when none is set, is switched on and highlighted.
        TournamentsGridView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
            {
                CompetitionGridCell cell = rt.GetComponent<CompetitionGridCell>();
                Toggle toggle = cell.GetComponent<Toggle>();
                cell.OnClick += HandleCompetitionClick;

                if (index > competitionList.Count - 1)
                {
                    toggle.interactable = false;
                    cell.SetCompetition(null);
                    cell.UpdateBackgroundAlpha(false);
                }
                else
                {
                    var competition = competitionList[index];

                    toggle.interactable = true;
                    toggle.isOn = false;
                    cell.SetCompetition(competition);
                    cell.UpdateBackgroundAlpha(false);

                    // Because && binds tighter than ||, this reads as (a competition is set and
                    // has the same key) or (none is set and this is the first cell).
                    if (GameManager.Singleton.CurrentCompetition != null && GameManager.Singleton.CurrentCompetition.Key == competition.Key ||
                        GameManager.Singleton.CurrentCompetition == null && index == 0)
                    {
                        toggle.isOn = true;
                        cell.UpdateBackgroundAlpha(true);
                    }
                }
            };

        LoadCompetitions();
    }

    protected override void AnalyticsTrackView()
    {
        base.AnalyticsTrackView();

        // The second event argument is the current game's scene when a game is set, otherwise the
        // loaded level name again.
        if (GameManager.Singleton.CurrentGame != null)
        {
            AnalyticsUtil.TrackEvent(
                Application.loadedLevelName,
                GameManager.Singleton.CurrentGame.GameScene
            );
        }
        else
        {
            AnalyticsUtil.TrackEvent(Application.loadedLevelName, Application.loadedLevelName);
        }
    }

    public void RankingClick()
    {
        // Stays on this screen when CheckAll(true) returns false.
        if (!BulldogAppManager.Singleton.CheckAll(true))
        {
            return;
        }

        // The string names the private method below, which loads the Ranking scene after the
        // move-out, so the two names must match.
        MoveOutAndInvoke("RankingClickTweenComplete");
    }

    private void RankingClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Ranking");
    }

    /// <summary>
    /// Pads a count that fits in one screen up to a whole screen: 0 becomes cellsPerScreen, 3 with
    /// 5 per screen becomes 5 and 5 stays 5. Counts above one screen, such as 7, come back
    /// unchanged with no padding.
    /// </summary>
    private int GetCellCount(int numCompetitions, int cellsPerScreen)
    {
        if (numCompetitions == 0)
        {
            numCompetitions = cellsPerScreen;
        }
        if (numCompetitions > cellsPerScreen)
        {
            return numCompetitions;
        }

        while (numCompetitions % cellsPerScreen != 0) // Add more cells to make a full screen
        {
            numCompetitions++;
        }
        return numCompetitions;
    }

    /// <summary>
    /// Divides the padded cell count by cellsPerScreen using integer division; with 5 per screen, 3
    /// gives 5/5 = 1 and 7 gives 7/5 = 1.
    /// </summary>
    private int GetColumnCount(int numCompetitions, int cellsPerScreen)
    {
        numCompetitions = GetCellCount(numCompetitions, cellsPerScreen);
        return Mathf.Max(numCompetitions / cellsPerScreen);
    }

    /// <summary>
    /// Returns the panel to a neutral state: default labels, join enabled, all four status images,
    /// the description and the start/end text cleared, and both tile panels hidden until
    /// CheckNumAnimationsLoaded shows them.
    /// </summary>
    private void ResetUI()
    {
        Debug.Log("ResetUI");

        VisitWebsiteButton.Key = "competition.visitsite";

        JoinButton.Key = "competition.button.join";
        JoinButton.Interactable = true;

        WaitImage.gameObject.SetActive(false);
        OpenImage.gameObject.SetActive(false);
        FinishedWonImage.gameObject.SetActive(false);
        FinishedClosedImage.gameObject.SetActive(false);

        Description.gameObject.SetActive(false);
        DescriptionBackground.SetActive(false);

        StartEndText.Key = string.Empty;

        StatsAnimation.transform.parent.gameObject.SetActive(false);
        RankingAnimation.transform.parent.gameObject.SetActive(false);
    }

    private void HandleCompetitionClick(CompetitionGridCell cell)
    {
        CobraCompetition competition = cell.GetCompetition();

        // Ignores a repeat click on the already selected competition, but only after a first click
        // has been handled.
        if (GameManager.Singleton.CurrentCompetition != null && GameManager.Singleton.CurrentCompetition.Key == competition.Key && selectedCompetition)
        {
            Debug.Log("selected SAME competition");
            return;
        }
        selectedCompetition = true;

        // The stored selection is what JoinOrPlayClickHandler, VisitWebsiteClickHandler,
        // PlayQuickplayTweenComplete and CheckNumAnimationsLoaded read later.
        GameManager.Singleton.CurrentCompetition = competition;

        // ACTIVE and SUBSCRIBED both count as entered; LoadCompetitions, JoinOrPlayClickHandler
        // and CheckNumAnimationsLoaded repeat the same test.
        bool userIsSubscribed =
            competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE
            || competition.CurrentUserStatus == CobraCompetition.UserStatus.SUBSCRIBED;

        // Runs on every real selection, so images and labels from the previous competition do not
        // carry over.
        ResetUI();

        Debug.Log("HandleCompetitionClick:: comp status: " + competition.CurrentCompetitionStatus + ", userSubscribed: " + userIsSubscribed);
        // Shows the description for competitions not yet open and for open ones the user has not
        // entered.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON ||
            (!userIsSubscribed && competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE))
        {
            Description.Key = LanguageManager.Singleton.GetValue(competition.Key + ".description");
            Description.gameObject.SetActive(true);
            DescriptionBackground.SetActive(true);
        }

        if (Image != null && competition.Data.ContainsKey("image"))
        {
            var currentUser = BulldogAppManager.Singleton.Service.Services.CurrentUser;
            string imageLocale = currentUser != null ? currentUser.Locale : LanguageManager.Singleton.DefaultLocale;
            string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.BaseURL + competition.Data["image"] + "?locale=" + imageLocale;
            var downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(url, 1, SharedCachingType.TEXTURE);
            downloadObject.Subscribe(null, null,
                null,
                (WWW www) =>
                {
                    Image.texture = www.texture;
                    Image.color = new Color(1, 1, 1, 1);
                }
            );
        }

        // For a competition not yet open, the end is always an absolute date. The start is a date
        // for users who have not entered and a countdown from now for users who have.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
        {
            string starts = string.Empty;
            string ends = CompetitionGridCell.FormatDate(competition.End);
            if (!userIsSubscribed)
            {
                starts = CompetitionGridCell.FormatDate(competition.Start);
            }
            else
            {
                starts = CompetitionGridCell.FormatTimeBetween(DateTime.Now, competition.Start);
            }

            StartEndText.SetKey("competitions.startend", new string[] { starts, ends });

            WaitImage.gameObject.SetActive(true);
        }
        else if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE)
        {
            string ends = CompetitionGridCell.FormatTimeBetween(DateTime.Now, competition.End);
            TimeSpan totalRemaining = competition.End.Subtract(DateTime.Now);
            // For an open competition, the remaining time picks the text. Over 30 total days uses
            // the countdown string; otherwise whole Days decide. For example, 2 days 5 hours 10
            // minutes gives durationdays with 2, 5 and 10. Exactly 1 day uses durationday, and
            // less than a day gives hours and minutes only.
            if (totalRemaining.TotalDays > 30)
            {
                StartEndText.SetKey("competitions.ends", new string[] { ends });
            }
            else if (totalRemaining.Days > 1)
            {
                StartEndText.SetKey("competitions.durationdays", new string[] { totalRemaining.Days + "", totalRemaining.Hours + "", totalRemaining.Minutes + "" });
            }
            else if (totalRemaining.Days == 1)
            {
                StartEndText.SetKey("competitions.durationday", new string[] { "1", totalRemaining.Hours + "", totalRemaining.Minutes + "" });
            }
            else
            {
                StartEndText.SetKey("competitions.duration", new string[] { totalRemaining.Hours + "", totalRemaining.Minutes + "" });
            }

            OpenImage.gameObject.SetActive(true);
        }

        // A private, locked competition gets the unlock label, though the branches below replace
        // it with play for an entered user on an open competition.
        if (!competition.IsPublic && !competition.Unlocked)
        {
            JoinButton.Key = "competition.button.unlock";
        }

        // Open and entered shows play. Finished disables the button. Not yet open and entered
        // shows play but disabled. Open or not yet open without entry keeps the join or unlock
        // label enabled.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE ||
            competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
        {
            if (userIsSubscribed && competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE)
            {
                JoinButton.Key = "competition.button.play";
            }
            else if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
            {
                JoinButton.Interactable = false;
            }
        }
        else if (userIsSubscribed)
        {
            if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
            {
                JoinButton.Key = "competition.button.play";
            }
            JoinButton.Interactable = false;
        }

        // For a finished competition, winners get the prize-claim label on the website button, and
        // the start/end text is replaced by the user's place.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
        {
            if (competition.UserWonPrize)
            {
                VisitWebsiteButton.Key = "competition.claimprize";
                FinishedWonImage.gameObject.SetActive(true);
            }
            else
            {
                FinishedClosedImage.gameObject.SetActive(true);
            }
            // MyRankingIndex counts from zero: index 0 shows 1, and index -1 gives position 0,
            // which is shown as a dash.
            int position = competition.MyRankingIndex + 1;
            StartEndText.SetKey("competitions.yourposition", new string[] { position != 0 ? position + "" : "-" });
        }

        // Reset before any leaderboard request so a score from an earlier competition is not kept.
        GameManager.Singleton.MyRankingScore = 0;

        // The tiles load only for an entered, signed-in user on an open or finished competition;
        // otherwise they stay hidden from ResetUI.
        if (userIsSubscribed && BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
            if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE ||
                competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
            {
                LoadStats(competition);
                LoadLeaderboard(competition);
            }
        }
    }

    private void LoadCompetitions()
    {
        Services services = BulldogAppManager.Singleton.Service.Services;

        string userKey = null;
        string locale = LanguageManager.Singleton.DefaultLocale;

        string extra = BulldogAppManager.Singleton.Extra;
        string gameThemeKey = null;
        // Without a signed-in user the user key stays null and the default locale is used; the
        // language is then derived from whichever locale results.
        if (services.CurrentUser != null)
        {
            userKey = services.CurrentUser.Key;
            locale = services.CurrentUser.Locale;
        }

        string language = LanguageManager.Singleton.GetLanguageFromLocale(locale);
        // The current game's theme key and the current campaign key are each passed as null when
        // absent.
        if (GameManager.Singleton.CurrentGame != null)
        {
            gameThemeKey = GameManager.Singleton.CurrentGame.Theme.Key;
        }

        services.Gamification.GetCompetitionsAsync(
            userKey, locale, language, extra, gameThemeKey, BulldogAppManager.Singleton.CurrentCampaign != null ? BulldogAppManager.Singleton.CurrentCampaign.Key : null, false,
            (Services s, List<CobraCompetition> competitionList) =>
            {
                // Drops finished competitions the user never entered. For each kept competition,
                // every Data value whose key starts with localisation is passed to
                // LanguageManager.LoadLocale.
                List<CobraCompetition> filteredList = new List<CobraCompetition>();
                foreach (var competition in competitionList)
                {
                    bool userIsSubscribed =
                        competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE
                        || competition.CurrentUserStatus == CobraCompetition.UserStatus.SUBSCRIBED;

                    if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED && !userIsSubscribed)
                    {
                        continue;
                    }

                    filteredList.Add(competition);

                    foreach (var item in competition.Data.Keys)
                    {
                        if (item.StartsWith("localisation"))
                        {
                            LanguageManager.Singleton.LoadLocale((string)competition.Data[item]);
                        }
                    }
                }

                // The field needs this. because the callback parameter has the same name; Init
                // comes after the assignment so the count handler sees the new list.
                this.competitionList = filteredList;

                NoTournamentsAvailableText.gameObject.SetActive(false);

                TournamentsGridView.Init();
                
            },
            (Services s, ServiceException e) =>
            {
                // On failure the existing list is left as it was and the no-tournaments text is
                // shown.
                DebugConsole.LogException(e);

                NoTournamentsAvailableText.gameObject.SetActive(true);
            }
        );
    }

    public void VisitWebsiteClickHandler()
    {
        if (!VisitWebsiteButton.Interactable)
        {
            return;
        }

        // Requires a selected competition whose Data holds a visitsiteurl string; the URL is
        // passed through FormatURL with the competition key before it is opened.
        CobraCompetition competition = GameManager.Singleton.CurrentCompetition;
        string url = (string)competition.Data["visitsiteurl"];
        url = BulldogAppManager.Singleton.Service.Services.FormatURL(url, "competition", competition.Key);
        Application.OpenURL(url);
    }

    public void JoinOrPlayClickHandler()
    {
        if (!JoinButton.Interactable)
        {
            return;
        }

        CobraCompetition competition = GameManager.Singleton.CurrentCompetition;
        if (competition == null)
        {
            return;
        }

        // Play path for an open competition the player has entered.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE && (competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE || competition.CurrentUserStatus == CobraCompetition.UserStatus.SUBSCRIBED))
        {
            // ClearCurrentGameOnGameEnd is set only when no game was current beforehand, and is
            // set back to false when the competition's game key is not found.
            if (GameManager.Singleton.CurrentGame == null)
            {
                GameManager.Singleton.ClearCurrentGameOnGameEnd = true;
            }
            GameManager.Singleton.SetCurrentGameByKey(competition.GameKey);
            if (GameManager.Singleton.CurrentGame != null)
            {
                MoveOutAndInvoke("PlayQuickplayTweenComplete");
            }
            else
            {
                UIAlertView.Singleton.ShowSimple("Game not known in catalog");
                GameManager.Singleton.ClearCurrentGameOnGameEnd = false;
            }
        }

        else if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE || competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
        {
            // Open competitions the user has not entered, and competitions not yet open, go to the
            // JoinTournament scene; finished ones do nothing here.
            MoveOutAndInvoke("JoinTweenComplete");
        }
    }

    private void PlayQuickplayTweenComplete()
    {
        CobraCompetition competition = GameManager.Singleton.CurrentCompetition;
        // With a theme package, shows a black loader and loads the package from the base URL. On
        // success the theme is applied as an override before the game starts; on failure the
        // loader still closes and the game starts without it.
        if (competition.ThemePackage != null)
        {
            UIAlertView.Singleton.LoaderColor = Color.black;
            UIAlertView.Singleton.ShowSimpleLoader();

            string themeUrl = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.BaseURL + competition.ThemePackage;
            ThemeManager.Singleton.LoadTheme(
                themeUrl,
                () =>
                {
                    BulldogTheme theme = ThemeManager.Singleton.GetThemeByUrl(themeUrl);
                    ThemeManager.Singleton.LoadOverrideTheme(theme, true);
                    UIAlertView.Singleton.Close();
                    GameManager.Singleton.StartQuickplayGame();
                },
                (message) =>
                {
                    UIAlertView.Singleton.Close();
                    GameManager.Singleton.StartQuickplayGame();
                }
            );
        }
        else
        {
            GameManager.Singleton.StartQuickplayGame();
        }
    }

    private void JoinTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("JoinTournament");
    }

    public override void BackClick()
    {
        // With the selection cleared, the next visit highlights the first competition.
        GameManager.Singleton.CurrentCompetition = null;

        // When the previous scene is not a dashboard, the history is searched from its end for the
        // nearest dashboard, and stepBack drops by one per scene passed. A history ending
        // Dashboard, Ranking gives -1. With no dashboard in the history nothing loads, though the
        // selection is already cleared.
        if (BulldogAppManager.Singleton.PreviousScene != "Dashboard" && BulldogAppManager.Singleton.PreviousScene != "Game_Dashboard")
        {
            // Could be 2 back
            List<string> previousScenes = BulldogAppManager.Singleton.PreviousScenes;

            int stepBack = 0;
            for (int i = previousScenes.Count - 1; i >= 0; i--)
            {
                string scene = previousScenes[i];
                if (scene == "Dashboard" || scene == "Game_Dashboard")
                {
                    BulldogAppManager.Singleton.LoadPreviousScene(stepBack);
                    break;
                }
                stepBack--;
            }
        }
        else
        {
            base.BackClick();
        }
    }

    private void LoadStats(CobraCompetition competition)
    {
        Services services = BulldogAppManager.Singleton.Service.Services;
        services.Gamification.GetUserStatsAsync(
            services.CurrentUser.Key,
            competition,
            (Services s, IDictionary<string, object> stats) =>
            {
                try
                {
                    // Adds only stats that have a label key gamedashboard.stats.<name> in
                    // LanguageManager; string values are themselves translated as locale keys.
                    StatsAnimation.Reset();

                    foreach (string key in stats.Keys)
                    {
                        string localeKey = "gamedashboard.stats." + key;
                        if (LanguageManager.Singleton.ContainsValue(localeKey))
                        {
                            object item = stats[key];
                            if (item is string)
                            {
                                item = LanguageManager.Singleton.GetValue((string)item);
                            }
                            else if (item is DateTime)
                            {
                                var date = (DateTime)item;
                                // A DateTime in year 1 is treated as a duration and rebuilt from
                                // its minute and second fields. For example, 2 minutes 1 second
                                // becomes the minutes text with 2, a space, then the singular
                                // second text. When both are zero it becomes an empty string.
                                if (date.Year == 1)
                                {
                                    var displayTime = string.Empty;
                                    if (date.Minute > 0)
                                    {
                                        if (date.Minute == 1)
                                        {
                                            displayTime += LanguageManager.Singleton.GetValue("gamedashboard.stats.minute", "1");
                                        }
                                        else
                                        {
                                            displayTime += LanguageManager.Singleton.GetValue("gamedashboard.stats.minutes", date.Minute);
                                        }
                                    }
                                    if (date.Second > 0)
                                    {
                                        if (displayTime != string.Empty)
                                        {
                                            displayTime += " ";
                                        }
                                        if (date.Second == 1)
                                        {
                                            displayTime += LanguageManager.Singleton.GetValue("gamedashboard.stats.second", "1");
                                        }
                                        else
                                        {
                                            displayTime += LanguageManager.Singleton.GetValue("gamedashboard.stats.seconds", date.Second);
                                        }
                                    }
                                    item = displayTime;
                                }
                            }
                            StatsAnimation.Add(localeKey, item);
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugConsole.LogException(e);
                }
                finally
                {
                    // The finally counts this load as done even if building the tile throws, and
                    // the error callback counts it too, so the two-report gate can still be
                    // reached.
                    CheckNumAnimationsLoaded();
                }
            },
            (Services s, ServiceException e) =>
            {
                CheckNumAnimationsLoaded();

                Debug.LogException(e);
            }
        );
    }

    private void LoadLeaderboard(CobraCompetition competition)
    {
        Services services = BulldogAppManager.Singleton.Service.Services;
        GameManager.Singleton.MyRankingScore = 0;
        services.Gamification.GetLeaderboardsAsync(
            competition,
            (Services s, List<CobraLeaderboard> leaderboardList) =>
            {
                // Uses only the first leaderboard. One request reads the user's ranking value into
                // MyRankingScore, while LoadLeaderboardStats runs for the same key without waiting
                // for that request.
                if (leaderboardList.Count > 0)
                {
                    // Request the score of the first leaderboard
                    services.Gamification.GetLeaderboardAsync(
                        leaderboardList[0].Key,
                        0,
                        0,
                        false,
                        (Services s2, CobraLeaderboard leaderboard) =>
                        {
                            if (leaderboard.MyRanking != null)
                            {
                                GameManager.Singleton.MyRankingScore = leaderboard.MyRanking.Value;
                                DebugConsole.Log("MyRankingScore: "+GameManager.Singleton.MyRankingScore +" in game: " +(GameManager.Singleton.CurrentGame != null ? GameManager.Singleton.CurrentGame.Theme : null));
                            }
                            else
                            {
                                DebugConsole.Log("MyRankingScore: none (I haven't played yet) in game: " + (GameManager.Singleton.CurrentGame != null ? GameManager.Singleton.CurrentGame.Theme : null));
                            }
                        },
                        (Services s2, ServiceException e) =>
                        {
                        }
                    );
                    LoadLeaderboardStats(leaderboardList[0].Key);
                }
                else
                {
                    // With no leaderboards the ranking side reports done at once, so the
                    // two-report gate can still complete.
                    CheckNumAnimationsLoaded();
                }
            },
            (Services s, ServiceException e) =>
            {
                DebugConsole.LogException(e);
            }
        );
    }

    private void LoadLeaderboardStats(string leaderboardKey)
    {
        Services services = BulldogAppManager.Singleton.Service.Services;
        services.Gamification.GetLeaderboardStatsAsync(
            leaderboardKey,
            BulldogAppManager.Singleton.Service.Services.CurrentUser.Key,
            (Services s, IDictionary<string, object> stats) =>
            {
                try
                {
                    RankingAnimation.Reset();

                    foreach (string key in stats.Keys)
                    {
                        // Adds only stats that have a label key
                        // gamedashboard.leaderboard.stats.<name>, with their values unchanged;
                        // both success and error report completion.
                        string localeKey = "gamedashboard.leaderboard.stats." + key;
                        if (LanguageManager.Singleton.ContainsValue(localeKey))
                        {
                            RankingAnimation.Add(localeKey, stats[key]);
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugConsole.LogException(e);
                }
                finally
                {
                    CheckNumAnimationsLoaded();
                }
            },
            (Services s, ServiceException e) =>
            {
                CheckNumAnimationsLoaded();
            }
        );
    }

    private void CheckNumAnimationsLoaded()
    {
        numAnimationsLoaded++;
        // Two reports are expected per selection, one from LoadStats and one from the ranking
        // side; at 2 the counter resets for the next selection.
        if (numAnimationsLoaded == 2)
        {
            numAnimationsLoaded = 0;

            CobraCompetition competition = GameManager.Singleton.CurrentCompetition;

            bool userIsSubscribed =
                competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE
                || competition.CurrentUserStatus == CobraCompetition.UserStatus.SUBSCRIBED;
            DebugConsole.Log("CheckNumAnimationsLoaded: userIsSubscribed: " + userIsSubscribed + " - " + competition.CurrentCompetitionStatus);

            // Repeats the subscription and status checks against the competition selected now,
            // since the requests finished asynchronously. The tiles then start with their
            // empty-state keys, and their parent panels hidden by ResetUI are shown.
            if (userIsSubscribed && BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
            {
                if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE ||
                    competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
                {
                    StatsAnimation.StartAnimation("gamedashboard.tile.statistics.nostatistics");
                    RankingAnimation.StartAnimation("gamedashboard.tile.ranking.noranking");
                    StatsAnimation.transform.parent.gameObject.SetActive(true);
                    RankingAnimation.transform.parent.gameObject.SetActive(true);
                }
            }
        }
    }
}
