/*
 * Builds the score screen from a ScreenInfo that it expects in GameManager.Singleton.GameData
 * under ScreenInfo.key. Start widens the root panel for extra players and sets the labels and
 * result keys. It then clones one GameScoreTeamView per team and, when totals are shown,
 * GameScoreTotalView cells below them, with dividers between teams. The team and total prefabs are
 * scene templates that are hidden once cloned. Kiosk mode skips the totals, hides the sharing UI
 * and starts AutoQuit.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using Jalvanor.Thylacine.Commons.Util;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScore : BaseScore {

    /// <summary>
    /// Payload read from GameData; its teams list drives both the team row and the totals row, in
    /// the same order.
    /// </summary>
    public class ScreenInfo {
        public const string key = "GameScore.ScreenInfo";

        public int rankingPoints;
        public List<TeamInfo> teams = new List<TeamInfo>();

        /// <summary>
        /// Localisation keys that Start copies into the labels and the base-class result keys, so a
        /// caller can override any of them per game.
        /// </summary>
        public string keyResult = "game.scorescreen.title.score";
        public string keyTotal = "game.scorescreen.title.total";

        public string keyWon = "game.scorescreen.title.won";
        public string keyLost = "game.scorescreen.title.lost";
        public string keyDraw = "game.scorescreen.title.draw";

        /// <summary>
        /// When false, the totals container is hidden and no total cells are built.
        /// </summary>
        public bool showTotal = true;

        public ScreenInfo(int rankingPoints) {
            this.rankingPoints = rankingPoints;
        }
    }
    public class TeamInfo {
        public Sprite icon;
        public string title = string.Empty;

        public List<MemberInfo> members = new List<MemberInfo>();

        public string line1 = string.Empty;
        public string line2 = string.Empty;

        public string total1 = string.Empty;
        public string total2 = string.Empty;

        /// <summary>
        /// True gives one total cell for the whole team using this TeamInfo's total1/total2; false
        /// gives one cell per member using each MemberInfo's totals.
        /// </summary>
        public bool sharedTotal = true; // Totaal per team...
    }
    public class MemberInfo {
        public CobraPlayer player;
        public Sprite icon;

        public string total1 = string.Empty;
        public string total2 = string.Empty;

        public string say = string.Empty;
    }

    [Header("GameScore fields")]

    [SerializeField]
    private LocalizedUIText resultLabel;
    [SerializeField]
    private LocalizedUIText totalLabel;

    [SerializeField]
    private GameObject totalsObject;
    [SerializeField]
    private GameObject divider;
    [SerializeField]
    private GameScoreTeamView teamPref;
    [SerializeField]
    private GameScoreTotalView totalPref;

    [SerializeField]
    private RectTransform rootPanel;

    [SerializeField]
    private GameObject feedbackButton;

    [SerializeField]
    private int basePlayerCount = 4;

    protected override void Start() {
        object scoreInfo = null;
        // A missing key leaves scoreInfo null, and a value of another type becomes null through
        // the cast; both cases end in the error branch.
        GameManager.Singleton.GameData.TryGetValue(ScreenInfo.key, out scoreInfo);
        ScreenInfo screenInfo = scoreInfo as ScreenInfo;

        if(screenInfo == null) {
            DebugConsole.LogError("Failed to get ScreenInfo for GameScore");
            QuitClickHandler();
            return;
        }

        int playerCount = 0;
        foreach (var t in screenInfo.teams)
            playerCount += t.members.Count;

        // Widens the panel in proportion to the player count, e.g. width 800 with a base of 4 and
        // 6 players gives 800 / 4 * 6 = 1200; up to basePlayerCount the design width is kept.
        if (playerCount > basePlayerCount) {
            var tmp = rootPanel.sizeDelta;
            tmp.x = tmp.x / basePlayerCount * playerCount;
            rootPanel.sizeDelta = tmp;
        }

        SetMyPoints(screenInfo.rankingPoints);

        resultLabel.Key = screenInfo.keyResult;
        totalLabel.Key = screenInfo.keyTotal;
        totalsObject.SetActive(screenInfo.showTotal);

        wonLocalisationKey = screenInfo.keyWon;
        lostLocalisationKey = screenInfo.keyLost;
        drawLocalisationKey = screenInfo.keyDraw;

        List<GameScoreTeamView> createdTeams = new List<GameScoreTeamView>(screenInfo.teams.Count);
        foreach (TeamInfo ti in screenInfo.teams) {
            GameScoreTeamView teamView = Instantiate<GameScoreTeamView>(teamPref);
            // Clones go under the template's parent so the layout places them beside it; the scale
            // is copied because reparenting can change it.
            teamView.transform.SetParent(teamPref.transform.parent);
            teamView.transform.localScale = teamPref.transform.localScale;
            teamView.LoadInfo(ti);
            createdTeams.Add(teamView);

            // A reference check against the last team puts a divider between teams but not after
            // the last one.
            if (ti != screenInfo.teams.Last())
                AddDivider(teamPref.transform.parent);
        }

        //-- Force to disable anything with points 

        if (BulldogAppManager.Singleton.KioskMode)
            screenInfo.showTotal = false;

        // Each team's total cells take the width of that team's view, so the totals line up under
        // the team columns.
        if (screenInfo.showTotal) {
            for (int i = 0; i < screenInfo.teams.Count; ++i) {
                TeamInfo ti = screenInfo.teams[i];
                RectTransform rt = createdTeams[i].transform as RectTransform;
                float width = rt.sizeDelta.x;

                if (ti.sharedTotal) {
                    GameScoreTotalView total = Instantiate<GameScoreTotalView>(totalPref);
                    total.transform.SetParent(totalPref.transform.parent);
                    total.transform.localScale = totalPref.transform.localScale;
                    total.LoadInfo(ti, null);
                    total.Width = width;
                }
                else {
                    // Members split the team width evenly, e.g. 360 across 3 members gives 120
                    // each; with no members the loop adds nothing.
                    float memberWidth = width / ti.members.Count;
                    foreach (MemberInfo mi in ti.members) {
                        GameScoreTotalView view = Instantiate<GameScoreTotalView>(totalPref);
                        view.transform.SetParent(totalPref.transform.parent);
                        view.transform.localScale = totalPref.transform.localScale;
                        view.LoadInfo(ti, mi);
                        view.Width = memberWidth;
                    }
                }

                if (ti != screenInfo.teams.Last())
                    AddDivider(totalPref.transform.parent);
            }
        }

        // Templates are hidden only after cloning, because clones copy the active state of their
        // source.
        teamPref.gameObject.SetActive(false);
        totalPref.gameObject.SetActive(false);

        base.Start();

        // Kiosk mode hides sharing, feedback and status rows, shrinks the panel height, hides the
        // continue button's price and starts AutoQuit.
        if (BulldogAppManager.Singleton.KioskMode) {
            shareButtonIOS.SetActive(false);
            shareButtonAndroid.SetActive(false);
            feedbackButton.SetActive(false);
            titleText.transform.parent.gameObject.SetActive(false);
            rankingStatusText.transform.parent.gameObject.SetActive(false);
            coinsStatusText.transform.parent.gameObject.SetActive(false);
            var tmp = rootPanel.sizeDelta;
            tmp.y -= .6f;
            rootPanel.sizeDelta = tmp;
            StartCoroutine(AutoQuit(20));
            continueButton.transform.Find("content").Find("Price").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clones the divider template and activates the clone, so the template itself can stay
    /// inactive in the scene.
    /// </summary>
    private void AddDivider(Transform parent) {
        GameObject d = Instantiate(divider);
        d.transform.SetParent(parent);
        d.transform.localScale = divider.transform.localScale;
        d.SetActive(true);
    }
}
