/*
 * Drives the achievements screen: once the scene's tiles have moved in, it fetches the current
 * user's achievement groups asynchronously. It totals earned and possible points into a level text
 * and a per-category summary, and feeds three UIGridViews through their count and cell callbacks.
 * Picking a group fills the achievement grid from selectedAchievementGroup. Picking an achievement
 * opens a detail view whose previous and next buttons step selectedAchievement through that group,
 * and LevelTileClick returns to the total view. Static sprite and name helpers read the Instance
 * set in Start, and Share captures a screenshot and hands it to SocialSharing.
 */
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;

public class Achievements : BaseScene
{
    [Header("Achievements fields")]
    public GameObject shareButtonIOS;
    public GameObject shareButtonAndroid;
    [Header("Left Top")]
    public LocalizedUIText LevelTitle;
    public LocalizedUIText LevelText;
    public Image LevelBackground;
    [Header("Left Bottom")]
    public LocalizedUIText NoAchievementGroupsAvailableText;
    public UIGridView AchievementGroupsGridView;
    [Header("Right: total view")]
    public UIGridView LevelAchievementsGridView;
    public Image LevelAchievementsBackground;
    public LocalizedUIText LevelAchievementsDescription;
    public LocalizedUIButton LevelVisitSiteButton;
    [Header("Right: category view")]
    public LocalizedUIText NoAchievementsAvailableText;
    public UIGridView AchievementsGridView;
    public GameObject AchievementsScrollIndicator;
    [Header("Right: detail view - top - left")]
    public GameObject AchievementDetail;
    public RawImage AchievementDetailImage;
    public Image AchievementDetailLoader;
    public Image AchievementDetailBorder;
    public Image AchievementDetailCorner;
    public LocalizedUIText AchievementDetailProgress;
    [Header("Right: detail view - top - right - top")]
    public LocalizedUIText AchievementGroupDescription;
    public LocalizedUIText GroupValueIndicator;
    public Image AchievementDetailGroup;
    [Header("Right: detail view - top - right - bottom")]
    public GameObject AchievementCoins;
    public LocalizedUIText CoinValueIndicator;
    [Header("Right: detail view - center")]
    public LocalizedUIText AchievementDetailDescription;
    [Header("Right: detail view - bottom")]
    public Button NextAchievementButton;
    public Button PreviousAchievementButton;
    public Image NextAchievementButtonArrow;
    public Image PreviousAchievementButtonArrow;
    [Header("Images")]
    public Sprite Hearts;
    public Sprite Clubs;
    public Sprite Diamonds;
    public Sprite Spades;
    
    /// <summary>
    /// Set in Start to the most recently started instance; the static helpers below read sprites
    /// from it, so they need a started scene.
    /// </summary>
    public static Achievements Instance;

    /// <summary>
    /// Filled by the LoadAchievementGroups success callback and null until then, which makes the
    /// group grid report zero cells.
    /// </summary>
    private List<CobraAchievementGroup> achievementGroupList;
    /// <summary>
    /// Group whose achievements fill AchievementsGridView and the detail view; selectedAchievement
    /// is an index into its AchievementList, moved by the previous and next buttons.
    /// </summary>
    private CobraAchievementGroup selectedAchievementGroup;
    private int selectedAchievement;

    /// <summary>
    /// One summary entry per category prefix found in the loaded achievements, shown in
    /// LevelAchievementsGridView.
    /// </summary>
    private List<CobraAchievement> categoryList;

    /// <summary>
    /// Z rotation last applied to the detail image, kept so SelectAchievement can undo it before
    /// applying a new one.
    /// </summary>
    float currentRotation = 0f;

    protected override void Awake ()
    {
        base.Awake();

        if (shareButtonIOS != null)
        {
            shareButtonIOS.SetActive(false);
        }
        
        if (shareButtonAndroid != null)
        {
            // Visible only when the runtime platform is Android; the iOS button above is hidden in
            // every case.
            shareButtonAndroid.SetActive(Application.platform == RuntimePlatform.Android);
        }
    }

    protected override void Start ()
    {
        base.Start();

        Achievements.Instance = this;

        ResetUI();

        // The grids are only initialised later, from the LoadAchievementGroups callback, so these
        // count and cell callbacks are in place before any grid asks for them.
        AchievementGroupsGridView.OnNumberOfRectTransforms += OnAchievementGroupNumberOfRectTransforms;
        AchievementGroupsGridView.OnRectTransformAtIndex += OnAchievementGroupRectTransformAtIndex;

        AchievementsGridView.OnNumberOfRectTransforms += OnAchievementNumberOfRectTransforms;
        AchievementsGridView.OnRectTransformAtIndex += OnAchievementRectTransformAtIndex;

        LevelAchievementsGridView.OnNumberOfRectTransforms += OnLevelAchievementNumberOfRectTransforms;
        LevelAchievementsGridView.OnRectTransformAtIndex += OnLevelAchievementRectTransformAtIndex;
    }

    protected override void MoveInComplete ()
    {
        base.MoveInComplete();

        // The load completes through a callback; when that callback runs after this method, it
        // shows the level panel again that the lines below hide.
        LoadAchievementGroups();

        // Clears the level text until the callback fills it with point totals.
        LevelText.SetKey("", new string[0]);

        LevelTileClick();

        this.LevelAchievementsBackground.gameObject.SetActive(false);
        this.LevelAchievementsDescription.gameObject.SetActive(false);

        this.NoAchievementGroupsAvailableText.gameObject.SetActive(false);
        this.NoAchievementsAvailableText.gameObject.SetActive(false);
        this.LevelAchievementsGridView.gameObject.SetActive(false);

        this.AchievementGroupsGridView.gameObject.SetActive(true);
    }

    protected override void AnalyticsTrackView()
    {
        base.AnalyticsTrackView();

        // Tags the view with the current game's scene when a game is active, otherwise with the
        // loaded level name.
        if (GameManager.Singleton.CurrentGame != null)
        {
            AnalyticsUtil.TrackEvent("Achievements", GameManager.Singleton.CurrentGame.GameScene);
        }
        else
        {
            AnalyticsUtil.TrackEvent("Achievements", Application.loadedLevelName);
        }
    }

    /// <summary>
    /// Hides the group grid, the achievement grid, its scroll indicator, both empty-state texts and
    /// the detail view, so nothing shows before data arrives.
    /// </summary>
    private void ResetUI ()
    {
        NoAchievementGroupsAvailableText.gameObject.SetActive(false);
        AchievementGroupsGridView.gameObject.SetActive(false);

        NoAchievementsAvailableText.gameObject.SetActive(false);
        AchievementsGridView.gameObject.SetActive(false);
        AchievementsScrollIndicator.SetActive(false);

        AchievementDetail.SetActive(false);
    }

    /// <summary>
    /// Requests the current user's achievement groups. On success it stores the list, shows the
    /// group and level widgets, computes point totals and the category summary, then calls Init on
    /// the group and level grids. On failure it logs the exception and shows the no-groups text.
    /// </summary>
    private void LoadAchievementGroups ()
    {
        Services appServices = BulldogAppManager.Singleton.Service.Services;

        appServices.Gamification.GetAchievementGroupsAsync(appServices.CurrentUser.Key, true, (Services services, List<CobraAchievementGroup> achievementGroupList) =>
        {
            this.achievementGroupList = achievementGroupList;

            this.NoAchievementGroupsAvailableText.gameObject.SetActive(false);
            this.NoAchievementsAvailableText.gameObject.SetActive(false);

            this.AchievementGroupsGridView.gameObject.SetActive(true);
            this.LevelAchievementsBackground.gameObject.SetActive(true);
            this.LevelAchievementsGridView.gameObject.SetActive(true);
            this.LevelAchievementsDescription.gameObject.SetActive(true);

            this.AchievementsGridView.LoadingImage.gameObject.SetActive(false);

            // Maps each category prefix to the points of its achieved achievements; unachieved
            // ones still register their prefix with 0.
            Dictionary<string, int> categoryDictionary = new Dictionary<string, int>();

            int groupTotal = 0;
            int groupTotalAchieved = 0;

            // Example: Contexts hearts|a (10 points, achieved), hearts|b (5, not achieved) and
            // spades|c (20, achieved) give groupTotal 35, groupTotalAchieved 30, and categories
            // hearts 10 and spades 20.
            foreach (CobraAchievementGroup group in achievementGroupList)
            {
                foreach (CobraAchievement achievement in group.AchievementList)
                {
                    groupTotal += achievement.Points;

                    if (achievement.IsAchieved == true)
                    {
                        groupTotalAchieved += achievement.Points;
                    }
                    
                    // The text before the first '|' is the category; a Context without '|' is used
                    // whole.
                    string value = achievement.Context.Split('|')[0];
                    
                    if (categoryDictionary.ContainsKey(value) == false)
                    {
                        categoryDictionary.Add(value, 0);
                    }

                    int achievementTotal = 0;

                    if (achievement.IsAchieved == true)
                    {
                        achievementTotal = achievement.Points;
                    }

                    categoryDictionary[value] += achievementTotal;
                }
            }

            // Fills the level text with achieved points first, then total points.
            LevelText.SetKey("achievements.leveltext", new string[] { groupTotalAchieved + "", groupTotal + "" });

            this.categoryList = new List<CobraAchievement>();

            // Entries follow dictionary enumeration order; prefixes other than the four suit words
            // get the UNKNOWN label.
            foreach (KeyValuePair<string, int> kvp in categoryDictionary)
            {
                string description = "UNKNOWN";

                if (kvp.Key == "hearts")
                {
                    description = "SOCIAL";
                }
                else if (kvp.Key == "spades")
                {
                    description = "COMPETITIVE";
                }
                else if (kvp.Key == "diamonds")
                {
                    description = "SKILLFULL";
                }
                else if (kvp.Key == "clubs")
                {
                    description = "FREQUENT";
                }

                // A summary achievement built only for display, carrying the prefix as its key and
                // context plus the summed achieved points.
                categoryList.Add(new CobraAchievement(kvp.Key, description, null, null, kvp.Key, null, 0, kvp.Value, 0, 1, false));
            }

            // Init makes the grids read counts and cells through the callbacks registered in
            // Start, now that achievementGroupList and categoryList are set.
            AchievementGroupsGridView.Init();
            LevelAchievementsGridView.Init();

        }, (Services services, ServiceException e) =>
        {
            DebugConsole.LogException(e);

            this.NoAchievementGroupsAvailableText.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Switches from the total view to one group: the toggle group stops allowing all toggles off,
    /// the level tile dims to alpha 25/255, and the detail view and level panel hide. It then shows
    /// the achievement grid, or the empty text if the group has no achievements.
    /// </summary>
    private void HandleAchievementGroupClick (AchievementGroupGridCell cell)
    {
        ToggleGroup group = AchievementGroupsGridView.GetComponent<ToggleGroup>();
        group.allowSwitchOff = false;

        this.LevelBackground.color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 25f / 255f);

        AchievementDetail.SetActive(false);

        CobraAchievementGroup achievementGroup = cell.GetAchievementGroup();
        this.selectedAchievementGroup = achievementGroup;

        this.LevelAchievementsBackground.gameObject.SetActive(false);
        this.LevelAchievementsGridView.gameObject.SetActive(false);
        this.LevelAchievementsDescription.gameObject.SetActive(false);
        this.LevelVisitSiteButton.gameObject.SetActive(false);

        if (achievementGroup.AchievementList.Count == 0)
        {
            this.NoAchievementsAvailableText.gameObject.SetActive(true);
            this.AchievementsGridView.gameObject.SetActive(false);
            AchievementsScrollIndicator.SetActive(false);
        }
        else
        {
            this.NoAchievementsAvailableText.gameObject.SetActive(false);
            this.AchievementsGridView.gameObject.SetActive(true);
            AchievementsScrollIndicator.SetActive(true);

            // Init is needed only on first use; later group changes call RefreshData so the grid
            // re-queries counts and cells for the new group.
            if (this.AchievementsGridView.Initialized == false)
            {
                this.AchievementsGridView.Init();
            }
            else
            {
                this.AchievementsGridView.RefreshData();
            }
        }
    }

    /// <summary>
    /// Opens the detail view for the clicked cell and hides the grid; the index is found by
    /// comparing the clicked achievement with each list entry using ==.
    /// </summary>
    private void HandleAchievementClick (AchievementGridCell cell)
    {
        this.AchievementsGridView.gameObject.SetActive(false);
        AchievementsScrollIndicator.SetActive(false);

        CobraAchievement achievement = cell.GetAchievement();

        int i = 0;

        foreach (CobraAchievement currentAchievement in selectedAchievementGroup.AchievementList)
        {
            if (achievement == currentAchievement)
            {
                this.selectedAchievement = i;
            }

            i++;
        }
        
        AchievementDetail.SetActive(true);
        
        // Example: in a group of 5 achievements, index 0 disables Previous and enables Next, while
        // index 4 enables Previous and disables Next.
        this.EnableButton(this.PreviousAchievementButton, this.selectedAchievement != 0);
        this.EnableButton(this.NextAchievementButton, this.selectedAchievement != this.selectedAchievementGroup.TotalAchievements - 1);

        this.SelectAchievement();
    }

    /// <summary>
    /// Nothing here bounds the increment, so this relies on Next being disabled at the last index;
    /// Previous becomes available again after any forward step.
    /// </summary>
    public void SelectNextAchievement ()
    {
        this.selectedAchievement++;

        if (this.selectedAchievement == this.selectedAchievementGroup.TotalAchievements - 1)
        {
            this.EnableButton(this.NextAchievementButton, false);
        }

        this.EnableButton(this.PreviousAchievementButton, true);

        this.SelectAchievement();
    }

    /// <summary>
    /// Mirror of SelectNextAchievement, relying on Previous being disabled at index 0.
    /// </summary>
    public void SelectPreviousAchievement ()
    {
        this.selectedAchievement--;

        if (this.selectedAchievement == 0)
        {
            this.EnableButton(this.PreviousAchievementButton, false);
        }

        this.EnableButton(this.NextAchievementButton, true);

        this.SelectAchievement();
    }

    /// <summary>
    /// Picks the arrow image for the given button; any button other than NextAchievementButton is
    /// paired with the previous arrow.
    /// </summary>
    private void EnableButton (Button button, bool enabled)
    {
        if (button == this.NextAchievementButton)
        {
            this.EnableButton(button, this.NextAchievementButtonArrow, enabled);
        }
        else
        {
            this.EnableButton(button, this.PreviousAchievementButtonArrow, enabled);
        }
    }

    /// <summary>
    /// Disabled arrows stay white but drop to alpha 0.1 from full opacity, alongside the button's
    /// interactable flag.
    /// </summary>
    private void EnableButton (Button button, Image arrow, bool enabled)
    {
        button.interactable = enabled;

        if (enabled == true)
        {
            arrow.color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f); 
        }
        else
        {
            arrow.color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 0.1f);
        }
    }

    /// <summary>
    /// Fills the detail view from the achievement at selectedAchievement. The image stays hidden
    /// until the cache or download callback sets its texture and shows it again.
    /// </summary>
    private void SelectAchievement ()
    {
        CobraAchievement achievement = selectedAchievementGroup.AchievementList[selectedAchievement];

        this.AchievementDetailImage.gameObject.SetActive(false);

        // Undoes the previous random tilt before applying a new one in [-35, 35] degrees, so
        // angles do not accumulate. Example: previous 20 and new -10 rotate by -20 and then -10,
        // leaving the image at -10 from its base.
        this.AchievementDetailImage.transform.Rotate(new Vector3(0f, 0f, currentRotation * -1f));
        currentRotation = UnityEngine.Random.Range(-35f, 35f);
        this.AchievementDetailImage.transform.Rotate(new Vector3(0f, 0f, currentRotation));

        this.AchievementDetailDescription.Key = achievement.Description;
        this.AchievementDetailLoader.fillAmount = achievement.PercentualProgress;
        // The corner marker appears only when progress equals its maximum.
        this.AchievementDetailCorner.gameObject.SetActive(achievement.Progress == achievement.MaxProgress);

        this.AchievementDetailGroup.sprite = Achievements.GetSpriteByAchievement(achievement);

        // Progress is shown as a percentage: a PercentualProgress of 0.5 becomes 50.
        this.AchievementDetailProgress.SetKey("achievements.percentagetext", new string[] { achievement.PercentualProgress * 100f + "" });

        this.AchievementGroupDescription.Key = Achievements.GetGroupName(achievement);
        // The coins block is hidden when the achievement carries no coin value.
        this.AchievementCoins.SetActive(achievement.Value != 0);
        this.GroupValueIndicator.Key = achievement.Points + "";
        this.CoinValueIndicator.Key = achievement.Value + "";

        // Both indicator texts were just changed, so their backgrounds are resized to the new text
        // widths.
        UpdateValueIndicatorBackground(this.GroupValueIndicator);
        UpdateValueIndicatorBackground(this.CoinValueIndicator);

        string url = ThemeManager.Singleton.ActiveTheme.GetPathForFile(achievement.Image);

        // Loads the theme-resolved image path as a texture through the shared cache; only the
        // fourth Subscribe callback is supplied, and it applies the texture and shows the image.
        DownloadObject download = SharedCachingManager.Singleton.LoadFromCacheOrDownload(url, 1, SharedCachingType.TEXTURE);
        download.Subscribe(null, null, null, (WWW www) =>
        {
            this.AchievementDetailImage.texture = www.texture;
            this.AchievementDetailImage.gameObject.SetActive(true);
        });

        if (achievement != null)
        {
            AnalyticsUtil.TrackEvent("Achievements", "Achievement", achievement.Key, (long)achievement.PercentualProgress);
        }
    }

    /// <summary>
    /// Resizes the sliced sprite named Background, found under the text's parent, to the text width
    /// plus the sprite's left and right borders in pixels, with a floor of 38. Example: text 20
    /// pixels wide, borders of 0.1 each and a scale of 50 give 20 + 5 + 5 = 30, which is raised to
    /// 38.
    /// </summary>
    private void UpdateValueIndicatorBackground (LocalizedUIText text)
    {
        tk2dSlicedSprite indicator = text.transform.parent.Find("Background").GetComponent<tk2dSlicedSprite>(); ;

        if (text != null && indicator != null)
        {
            Vector4 rect = GeneralUtil.GetDataRect(text.gameObject, true, false, false);

            float textWidth = rect.z - rect.x;
            float textWidthPixels = GeneralUtil.UnitsToPixels(textWidth);

            Vector2 dimensions = indicator.dimensions;

            // Without a current sprite the dimensions are written back unchanged.
            if (indicator.CurrentSprite != null)
            {
                Vector3 indicatorWidth = indicator.CurrentSprite.boundsData[1];
                // Pixels-per-unit factors, from the sprite's bounds data divided by its texel
                // size, used to convert the border values.
                Vector3 scalePixelsPerUnit = new Vector3(indicatorWidth.x / indicator.CurrentSprite.texelSize.x, indicatorWidth.y / indicator.CurrentSprite.texelSize.y, 1f);

                dimensions.x = textWidthPixels + indicator.borderLeft * scalePixelsPerUnit.x + indicator.borderRight * scalePixelsPerUnit.x;

                if (dimensions.x < 38f)
                {
                    dimensions.x = 38f;
                }
            }

            indicator.dimensions = dimensions;
        }
    }

    /// <summary>
    /// Searches the whole Context, not only its prefix, in the order spades, hearts, clubs,
    /// diamonds. The first word found wins, and null is returned when none appears. Reads Instance,
    /// so Start must have run.
    /// </summary>
    public static Sprite GetSpriteByAchievement (CobraAchievement achievement)
    {
        if (achievement.Context.Contains("spades"))
        {
            return Instance.Spades;
        }
        else if (achievement.Context.Contains("hearts"))
        {
            return Instance.Hearts;
        }
        else if (achievement.Context.Contains("clubs"))
        {
            return Instance.Clubs;
        }
        else if (achievement.Context.Contains("diamonds"))
        {
            return Instance.Diamonds;
        }

        return null;
    }

    /// <summary>
    /// Builds the localisation key achievements.&lt;prefix&gt;.group from the Context prefix; for
    /// example hearts|x looks up achievements.hearts.group.
    /// </summary>
    public static string GetGroupName (CobraAchievement achievement)
    {
        String value = achievement.Context.Split('|')[0];

        string urlPrefix = ThemeManager.Singleton.ActiveTheme.GetUrlPrefix();

        return LanguageManager.Singleton.GetValue("achievements." + value + ".group");
    }

    /// <summary>
    /// Returns to the total view: the group toggles may now all be off and are cleared, the level
    /// tile brightens to alpha 50/255, the achievement grid and detail view hide, and the level
    /// panel shows with its description key.
    /// </summary>
    public void LevelTileClick ()
    {
        ToggleGroup group = AchievementGroupsGridView.GetComponent<ToggleGroup>();
        group.allowSwitchOff = true;
        group.SetAllTogglesOff();

        this.LevelBackground.color = new Color(255f / 255f, 255f / 255f, 255f / 255f, 50f / 255f);

        this.AchievementsGridView.gameObject.SetActive(false);
        AchievementsScrollIndicator.SetActive(false);

        this.LevelAchievementsBackground.gameObject.SetActive(true);
        this.LevelAchievementsGridView.gameObject.SetActive(true);
        this.LevelAchievementsDescription.gameObject.SetActive(true);

        this.NoAchievementsAvailableText.gameObject.SetActive(false);
        AchievementDetail.SetActive(false);

        this.LevelAchievementsDescription.Key = "achievements.description";

        AnalyticsUtil.TrackEvent("Achievements", "Level", "General");
    }

    /// <summary>
    /// Reads achievement_url from the application info, lets the service format it, then opens it
    /// with the platform URL handler.
    /// </summary>
    public void ClaimPrizeClick ()
    {
        String achievementUrl = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString("achievement_url");
        achievementUrl = BulldogAppManager.Singleton.Service.Services.FormatURL(achievementUrl);

        Debug.Log(achievementUrl);

        Application.OpenURL(achievementUrl);
    }

    /// <summary>
    /// Rounds a count up to the next multiple of cellsPerScreen so grids fill whole screens, with
    /// zero becoming one full screen. Examples with 7 per screen: 0 gives 7, 7 stays 7, 9 gives 14.
    /// cellsPerScreen must be non-zero for the modulo.
    /// </summary>
    int GetCellCount (int numPlayers, int cellsPerScreen)
    {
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
    /// Number of screens the padded count spans: 9 cells at 7 per screen pad to 14, giving 2.
    /// </summary>
    int GetColumnCount (int numPlayers, int cellsPerScreen)
    {
        numPlayers = GetCellCount(numPlayers, cellsPerScreen);

        return (int) Mathf.Max(numPlayers / (float) cellsPerScreen);
    }

    public void Share ()
    {
        StartCoroutine(ShareCoroutine());
    }

    /// <summary>
    /// Captures the screen to a uniquely named PNG, polls each frame until the file exists under
    /// persistentDataPath, and waits one more frame before passing the path, localised text and
    /// link to SocialSharing.
    /// </summary>
    private IEnumerator ShareCoroutine ()
    {
        string filename = "screen_" + Guid.NewGuid() + ".png";
        string filepath = Application.persistentDataPath + "/" + filename;

        Application.CaptureScreenshot(filename);

        while (File.Exists(filepath) == false)
        {
            yield return null;
        }

        yield return null;

        SocialSharing.Singleton.Share(LanguageManager.Singleton.GetValue("sharing.achievement.text.default"), LanguageManager.Singleton.GetValue("sharing.url.default"), filepath);
    }

    private int OnAchievementGroupNumberOfRectTransforms(UIGridView uiGridView)
    {
        // Pads the group count to a multiple of 7, so the spare cells become disabled blanks.
        return this.achievementGroupList == null ? 0 : this.GetCellCount(this.achievementGroupList.Count, 7);
    }

    /// <summary>
    /// Called for each cell; indexes past the list are padding and get a disabled, empty cell,
    /// while real groups start switched off.
    /// </summary>
    private void OnAchievementGroupRectTransformAtIndex(UIGridView uiGridView, RectTransform rt, int index)
    {
        AchievementGroupGridCell achievementGroupGridCell = rt.GetComponent<AchievementGroupGridCell>();
        Toggle toggle = achievementGroupGridCell.GetComponent<Toggle>();

        achievementGroupGridCell.OnClick += HandleAchievementGroupClick;

        if (index > this.achievementGroupList.Count - 1)
        {
            toggle.interactable = false;

            achievementGroupGridCell.SetAchievementGroup(null);
            achievementGroupGridCell.UpdateBackgroundAlpha(false);
        }
        else
        {
            CobraAchievementGroup data = this.achievementGroupList[index];

            toggle.interactable = true;
            toggle.isOn = false;

            achievementGroupGridCell.SetAchievementGroup(data);
            achievementGroupGridCell.UpdateBackgroundAlpha(false);

            // The group whose Context equals the current game's theme key is switched on and
            // opened at once, so arriving from a game shows that game's group.
            if (GameManager.Singleton.CurrentGame != null && GameManager.Singleton.CurrentGame.Theme.Key == data.Context)
            {
                toggle.isOn = true;

                HandleAchievementGroupClick(achievementGroupGridCell);
            }
        }
    }

    private int OnAchievementNumberOfRectTransforms(UIGridView uiGridView)
    {
        // Pads the selected group's count to a multiple of 12.
        return this.achievementGroupList == null ? 0 : this.GetCellCount(this.selectedAchievementGroup.TotalAchievements, 12);
    }

    private void OnAchievementRectTransformAtIndex(UIGridView uiGridView, RectTransform rt, int index)
    {
        AchievementGridCell achievementGridCell = rt.GetComponent<AchievementGridCell>();
        Toggle toggle = achievementGridCell.GetComponent<Toggle>();

        achievementGridCell.OnClick += HandleAchievementClick;

        // Cells past TotalAchievements are padding and stay empty and non-interactive.
        if (index > this.selectedAchievementGroup.TotalAchievements - 1)
        {
            toggle.interactable = false;

            achievementGridCell.SetAchievement(null);
        }
        else
        {
            CobraAchievement data = this.selectedAchievementGroup.AchievementList[index];

            toggle.interactable = true;

            achievementGridCell.SetAchievement(data);
        }
    }

    private int OnLevelAchievementNumberOfRectTransforms(UIGridView uiGridView)
    {
        // Asks for four cells once the summary exists; categories past the fourth are not shown,
        // and a missing category becomes an empty, disabled cell.
        return this.categoryList == null ? 0 : 4;
    }

    private void OnLevelAchievementRectTransformAtIndex(UIGridView uiGridView, RectTransform rt, int index)
    {
        AchievementGridCell achievementGridCell = rt.GetComponent<AchievementGridCell>();
        Toggle toggle = achievementGridCell.GetComponent<Toggle>();

        if (index > this.categoryList.Count - 1)
        {
            toggle.interactable = false;

            achievementGridCell.SetAchievement(null);
        }
        else
        {
            CobraAchievement data = this.categoryList[index];

            toggle.interactable = true;

            achievementGridCell.SetAchievement(data);
        }
    }
}
