/*
 * Drives the main dashboard scene: it fills the favourite-game carousel and the tournaments grid,
 * updates the coins, friends and messages tiles, and moves to other scenes when a tile is clicked.
 * Start wires every grid and snapper callback and records the game that was current on entry.
 * MoveInComplete then reloads the catalog, initialises the carousel and, for a signed-in user,
 * starts three async fetches: competitions, a buddy count polled every 30 seconds, and messages.
 * Most clicks call MoveOutAndInvoke with the name of a matching *TweenComplete method, which loads
 * the target scene once the exit tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

public class Dashboard : BaseScene
{
    public LocalizedUIText coinsTxt;
    public LocalizedUIText friendsTxt;
    public LocalizedUIText messagesTxt;
   
    public Button NextButton;
    public Button PreviousButton; 
    public UIGridView catalog;
    public LocalizedUIText NoTournamentsAvailableText;
    public UIGridView TournamentsGridView;
    private List<CobraCompetition> competitionList;
    /// <summary>
    /// Index in FavoriteCatalog of the game that was current on entry; stays -1 until a bound
    /// item's theme key matches previousGameKey.
    /// </summary>
    private int previousGameIndex = -1;
    /// <summary>
    /// Captured in Start before ClearCurrentGame, so the carousel can snap back to the game the
    /// user came from.
    /// </summary>
    private string previousGameKey;

    public SimpleSpinner _tournamentsSpinner;
    public SimpleSpinner _catalogSpinner;
    
    protected override void Start()
    {
        BulldogAppManager.Singleton.ResetSceneHistory(Application.loadedLevelName);
        base.Start();

        // Read before ClearCurrentGame runs, so the key from before the reset is the one kept.
        previousGameKey = GameManager.Singleton.CurrentGameKey;

        GameManager.Singleton.ClearCurrentGame();

        // Both stay hidden until GetCompetitionsSuccessHandler or an error handler decides which
        // one to show.
        TournamentsGridView.gameObject.SetActive(false);
        NoTournamentsAvailableText.gameObject.SetActive(false);


        // With no campaign, each campaign check below is skipped and the tiles keep their default
        // text.
        if (BulldogAppManager.Singleton.CurrentCampaign != null && BulldogAppManager.Singleton.CurrentCampaign.HasStore == false)
        {
            coinsTxt.GetComponent<CoinIndicator>().Active = false;
            coinsTxt.SetKey("dashboard.tile.store.offline.text");
        }

        if (BulldogAppManager.Singleton.CurrentCampaign != null && BulldogAppManager.Singleton.CurrentCampaign.HasBuddy == false)
        {
            friendsTxt.SetKey("dashboard.tile.friends.offline.text");
        }

        if (BulldogAppManager.Singleton.CurrentCampaign != null)
        {
            // The messages tile shows offline text when there is no connection or nobody is signed
            // in; otherwise ListUserMessagesSuccessHandler sets its count later.
            if (MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection == false ||
                BulldogAppManager.Singleton.Service.Services.CurrentUser == null)
            {
                messagesTxt.SetKey("dashboard.tile.messages.offline.text");
            }
        }

        if (BulldogAppManager.Singleton.CurrentCampaign != null && BulldogAppManager.Singleton.CurrentCampaign.HasCompetitions == false)
        {
            DebugConsole.LogWarning("TODO: Dashboard - no internet = no competitions");
        }

        catalog.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) 
        {
            return GameManager.Singleton.FavoriteCatalog.Count;
        };

        // Runs for each carousel cell as it is bound. Once the last index is bound,
        // previousGameIndex holds the matching item's position, or -1 if nothing matched, and the
        // snap is started.
        catalog.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) 
        {
            CatalogItemView cv = rt.GetComponent<CatalogItemView>();
            cv.OnClick += CatalogGameItemClick;
            cv.SetData(GameManager.Singleton.FavoriteCatalog[index]);

            if (previousGameKey != null)
            {
                if (GameManager.Singleton.FavoriteCatalog[index].Theme.Key == previousGameKey)
                {
                    previousGameIndex = index;
                }

                //If this is the last game in the list, and we have a game we want to snap to, start the coroutine to snap there
                if (index == GameManager.Singleton.FavoriteCatalog.Count - 1)
                {
                    StartCoroutine(SetCatalogIndex(catalog.ScrollRect.GetComponent<DragSnapper>(), previousGameIndex));
                }
            }
        };

        catalog.OnInitDataComplete += delegate(UIGridView uiGridView) {
            if(_catalogSpinner != null)
                _catalogSpinner.gameObject.SetActive(false);
        };

        catalog.OnRefreshDataComplete += delegate(UIGridView uiGridView) {
            if(_catalogSpinner != null)
                _catalogSpinner.gameObject.SetActive(false);
        };
        
        // Each settled snap makes that game current, so leaving and coming back snaps to it again.
        catalog.ScrollRect.GetComponent<DragSnapper>().OnSnapped += delegate(int currentIndex) {            
             GameManager.Singleton.CurrentGameKey = GameManager.Singleton.FavoriteCatalog[currentIndex].Theme.Key;
        };

        catalog.ScrollRect.GetComponent<DragSnapper>().OnSnapTo += delegate(int currentIndex) { 
            MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/dashboard/catalog_swipe");
            // Disables the arrows at the ends. With 5 favourites, snapping to index 4 turns Next
            // off and index 0 turns Previous off.
            NextButton.interactable = (currentIndex == GameManager.Singleton.FavoriteCatalog.Count - 1) ? false : true;
            PreviousButton.interactable = (currentIndex == 0) ? false : true;
        };

        TournamentsGridView.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
            // Reports zero rows while competitionList is still null, before the fetch has
            // returned.
            return competitionList == null ? 
                0 : competitionList.Count;
        };

        TournamentsGridView.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) { 
            CompetitionGridCell cgcb = rt.GetComponent<CompetitionGridCell>();
            cgcb.SetCompetition(competitionList[index]);
            // A competition is opened only if CheckAll passes. It is stored as CurrentCompetition
            // before the exit tween so the Tournaments scene can read it.
            cgcb.OnClick += delegate(CompetitionGridCell c){
                if(BulldogAppManager.Singleton.CheckAll())
                {
                    GameManager.Singleton.CurrentCompetition = c.GetCompetition();
                    MoveOutAndInvoke("CompetitionClickTweenComplete");
                }
            };
        };

        TournamentsGridView.OnInitDataComplete += delegate(UIGridView uiGridView) 
        { 
            if(_tournamentsSpinner != null)
                _tournamentsSpinner.gameObject.SetActive(false);
        };

        TournamentsGridView.OnRefreshDataComplete += delegate(UIGridView uiGridView) 
        { 
            if(_tournamentsSpinner != null)
                _tournamentsSpinner.gameObject.SetActive(false);
        };

        BulldogAppManager.Singleton.CheckExternallyUnlockedContent(false);
    }

    /// <summary>
    /// Runs after the entry tween. The catalog must be reloaded before the snapper's itemCount is
    /// set and catalog.Init runs, because Init calls the count and bind callbacks set up in Start.
    /// </summary>
    protected override void MoveInComplete()
    {
        base.MoveInComplete();

        //This will reload any customization to the catalog
        GameManager.Singleton.LoadCatalog();

        catalog.ScrollRect.GetComponent<DragSnapper>().itemCount = GameManager.Singleton.FavoriteCatalog.Count;

        catalog.Init();

        // Removing the handler before adding it means returning to this scene does not leave a
        // second subscription.
        MonoSingleton<NotificationManager>.Instance.OnRemoteNotification -= BulldogAppManager.Singleton.HandleOnRemoteNotification;
        MonoSingleton<NotificationManager>.Instance.OnRemoteNotification += BulldogAppManager.Singleton.HandleOnRemoteNotification;

        if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
            LoadCompetitions();
            StartCoroutine(UpdateOnlineBuddyCount());

            BulldogAppManager.Singleton.Service.Services.Multiplayer.ListUserMessagesAsync(
                CobraUserMessage.GetStatusFilter(BulldogAppManager.Singleton.Service.Services.CurrentUser.Key, "created"),
                ListUserMessagesSuccessHandler,
                ListUserMessagesErrorHandler);
        }
        else
        {
            // Signed-out users see a prompt to log in instead of the grid, and no competition
            // request is made.
            if (_tournamentsSpinner != null)
            {
                _tournamentsSpinner.gameObject.SetActive(false);
            }
            NoTournamentsAvailableText.gameObject.SetActive(true);
            NoTournamentsAvailableText.Key = "gamedashboard.tile.tournaments.logintoseetournaments";
        }
    }

    void ListUserMessagesSuccessHandler(Services sender, List<CobraUserMessage> messages)
    {
        //Update the message counter on the dashboard 
        messagesTxt.SetKey("dashboard.tile.messages.text", messages.Count + "");
    }

    void ListUserMessagesErrorHandler(Services sender, ServiceException e)
    {
        DebugConsole.LogException(e);
    }

    /// <summary>
    /// Polls forever until Unity stops the coroutine with this behaviour. While offline the request
    /// is skipped but the 30-second wait still runs, so polling resumes once the connection
    /// returns.
    /// </summary>
    IEnumerator UpdateOnlineBuddyCount()
    {
        while(true)
        {
            Services s = BulldogAppManager.Singleton.Service.Services;
            if (MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection)
            {
                s.Multiplayer.ListConfirmedBuddiesAsync((Services ss, List<CobraBuddy> _buddyList) =>
                {
                    // The reply is async, so the tile is checked in case it is gone by the time
                    // the count arrives.
                    if (friendsTxt != null)
                    {
                        int count = 0;
                        foreach (var b in _buddyList)
                        {
                            // Counts only buddies whose status equals Online. For example, 5
                            // confirmed buddies with 2 online shows 2.
                            if (b.UserStatus == (int)UserService.UserStatus.Online)
                            {
                                count++;
                            }
                        }
                        friendsTxt.SetKey("dashboard.tile.friends.text", count + "");
                    }
                },
                (Services sender, ServiceException e) =>
                {
                    DebugConsole.LogException(e);
                });
            }
            yield return new WaitForSeconds(30);
        }
    }


    /// <summary>
    /// Waits one frame before moving the snapper, so the bind pass that started this coroutine has
    /// finished first.
    /// </summary>
    IEnumerator SetCatalogIndex(DragSnapper snapper, int index)
    {
        yield return null;
        snapper.Index = index;
    }

    void CompetitionClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Tournaments");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public void HandleCatalogLeftArrowClick()
    {
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/dashboard/catalog_button");
        catalog.ScrollRect.GetComponent<DragSnapper>().SelectPrevious();
    }

    public void HandleCatalogRightArrowClick()
    {
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/dashboard/catalog_button");
        catalog.ScrollRect.GetComponent<DragSnapper>().SelectNext();
    }

    public void ProfileClick()
    {
        // Both checks must pass before the user type is examined. Only "proprietary" and
        // "facebook" accounts reach the profile scene; any other type gets a not-available alert.
        if (BulldogAppManager.Singleton.CheckConnectivity() && BulldogAppManager.Singleton.CheckCurrentUser())
        {
            if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Type.Equals("proprietary"))
            {
                // The string passed to MoveOutAndInvoke must match a method name here exactly.
                // Renaming a *TweenComplete method without updating its string breaks that
                // navigation.
                MoveOutAndInvoke("ProfileClickTweenComplete");
            }
            else if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Type.Equals("facebook"))
            {
                MoveOutAndInvoke("ProfileClickTweenComplete");
            }
            else
            {
                UIAlertView.Singleton.ShowSimple("general.component.not.available");
            }
        }
    }

    void ProfileClickTweenComplete()
    {
        // The user is checked again because it may have changed while the exit tween played.
        if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
            BulldogAppManager.Singleton.LoadScene("Edit_Profile");
        }
    }

    public void CatalogGameItemClick(CatalogItemView view)
    {
        // Sets the current game from the clicked cell before the tween, so Game_Dashboard opens on
        // that game.
        GameManager.Singleton.SetCurrentGameByKey(view.GetGameKey());
        MoveOutAndInvoke("GameDashboardClickTweenComplete");
    }

    void GameDashboardClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Game_Dashboard");
    }

    public void StoreClick()
    {
        // CheckAll is given true when there is no campaign or the campaign has a store. The same
        // pattern gates achievements, tournaments and buddies.
        if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasStore))
        {
            MoveOutAndInvoke("StoreClickTweenComplete");
        }
    }

    void StoreClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Store");
    }

    public void AchievementsClick()
    {
        if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasAchievements))
        {
            MoveOutAndInvoke("AchievementsClickTweenComplete");
        }
    }

    void AchievementsClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Achievements");
    }

    public void ThemesClick()
    {
        if (BulldogAppManager.Singleton.CheckAll())
        {
            // Unlike the other tiles, this loads its scene at once without an exit tween.
            BulldogAppManager.Singleton.LoadScene("Themes");
        }
    }

    void HandleOnUserChangeHandled()
    {
        // Unsubscribes itself first, so each subscription triggers the alert close and dashboard
        // reload only once.
        BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
        UIAlertView.Singleton.Close();
        BulldogAppManager.Singleton.LoadScene("Dashboard");
    }

    void ThemesClickTweenComplete()
    {

    }

    public void FaqClick()
    {
        // The "dashboard_url" entry from application info is passed through FormatURL, logged, and
        // opened outside the app.
        string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("dashboard_url");
        url = BulldogAppManager.Singleton.Service.Services.FormatURL(url);
        Debug.Log(url);
        Application.OpenURL(url);
    }

    public void MessagesClick()
    {
        if (BulldogAppManager.Singleton.CheckAll())
        {
            MoveOutAndInvoke("MessagesClickTweenComplete");
        }
    }

    void MessagesClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Messages");
    }

    public void SettingsClick()
    {
        MoveOutAndInvoke("SettingsClickTweenComplete");
    }

    void SettingsClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Settings");
    }

    public void CatalogClick()
    {
        MoveOutAndInvoke("CatalogClickTweenComplete");
    }

    void CatalogClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("FullCatalog");
    }

    public void TournamentsClick()
    {
        // Ignores the click while competitions are not loaded yet or none passed the filter in
        // GetCompetitionsSuccessHandler.
        if (competitionList == null || (competitionList != null && competitionList.Count == 0))
        {
            return;
        }

        if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasCompetitions))
        {
            MoveOutAndInvoke("TournamentsClickTweenComplete");
        }
    }

    void TournamentsClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Tournaments");
    }

    public void BuddiesClick()
    {
        if (BulldogAppManager.Singleton.CheckAll(BulldogAppManager.Singleton.CurrentCampaign == null || BulldogAppManager.Singleton.CurrentCampaign.HasBuddy))
        {
            MoveOutAndInvoke("BuddiesClickTweenComplete");
        }
    }

    void BuddiesClickTweenComplete()
    {
        BulldogAppManager.Singleton.LoadScene("Buddies");
    }

    void LoadCompetitions()
    {
        Services services = BulldogAppManager.Singleton.Service.Services;
       
        // Without a signed-in user the request uses a null user key and the default locale.
        // competitionGroupKey always stays null.
        string  userKey             = null,
                locale              = LanguageManager.Singleton.DefaultLocale,
                competitionGroupKey = null;
       
       if(services.CurrentUser != null)
       {
            userKey = services.CurrentUser.Key;
            locale = services.CurrentUser.Locale;
       }
       
       // The language sent with the request is derived from whichever locale was chosen above.
       string language = LanguageManager.Singleton.GetLanguageFromLocale(locale);

        services.Gamification.GetCompetitionsAsync(
            userKey,
            locale,
            language,
            competitionGroupKey,
            null,
            BulldogAppManager.Singleton.CurrentCampaign != null ? BulldogAppManager.Singleton.CurrentCampaign.Key : null,
            false,
            GetCompetitionsSuccessHandler, 
            GetCompetitionsErrorHandler);
    }

    /// <summary>
    /// The parameter has the same name as the field, so the filtered result has to be stored
    /// through this.competitionList.
    /// </summary>
    void GetCompetitionsSuccessHandler(Services services, List<CobraCompetition> competitionList)
    {
        List<CobraCompetition> list = new List<CobraCompetition>();

        //Filter list if we ONLY have a game key installed that is corresponding to the competition game, else the game will be unable to start correctly.
        foreach (var item in competitionList)
        {
            // Keeps only competitions that are running now or available soon and whose GameKey
            // resolves to a known game. For example, a NOW competition for a game missing from the
            // catalog is dropped.
            if (item.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.NOW || 
                item.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
            {
                if (GameManager.Singleton.GetGameByKey(item.GameKey) != null)
                {
                    list.Add(item);

                    foreach (string key in item.Data.Keys)
                    {
                        // Every Data entry whose key starts with "localisation" is loaded as
                        // locale data, so the kept competitions' text can be shown.
                        if (key.StartsWith("localisation"))
                        {
                            LanguageManager.Singleton.LoadLocale((string)item.Data[key], false);
                        }
                    }
                }
            }
        }
         
        this.competitionList = list;
        
        // The grid is initialised only when something survived the filter. Otherwise the spinner
        // is hidden and the empty message is shown.
        if (list.Count > 0)
        {
            NoTournamentsAvailableText.gameObject.SetActive(false);
            TournamentsGridView.gameObject.SetActive(true);
            _tournamentsSpinner.gameObject.SetActive(false);
            TournamentsGridView.Init();
        }
        else
        {
            _tournamentsSpinner.gameObject.SetActive(false);
            NoTournamentsAvailableText.gameObject.SetActive(true);
        }
    }

    void GetCompetitionsErrorHandler(Services services, ServiceException e)
    {
        // Request failures get the same empty-state display as an empty list, and the exception is
        // logged.
        _tournamentsSpinner.gameObject.SetActive(false);
        NoTournamentsAvailableText.gameObject.SetActive(true);
        DebugConsole.LogException(e);
    }
}
