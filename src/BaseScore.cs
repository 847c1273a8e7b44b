/*
 * Runs the score screen shown after a game. Start picks the share button for the platform,
 * registers this screen as the GameManager lobby, shows the continue price and, for quick-play and
 * invite games, starts an auto-quit countdown. One frame later it maps the scene's avatars by
 * player id. If this client is room master, it then schedules delayed continue requests for any AI
 * players that have not confirmed. Room callbacks keep that map and the avatars' speech current,
 * and a COMMAND_CONTINUE message reloads the game scene. Continue clicks check the competition
 * status and coin balance before GameManager.RequestContinue, and autoQuitCancelled stops the
 * countdown once continue is requested or a player leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalvanor.Thylacine.Commons.View;
using TMPro;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using System;
using System.IO;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;

public abstract class BaseScore : Lobby {

    #region CONSTANTS

    /// <summary>
    /// Range in seconds for the random wait before the master requests continue for an AI player;
    /// each AI gets its own draw, so two AIs might continue at 2.9 s and 4.1 s.
    /// </summary>
    protected const float DELAY_AUTO_CONTINUE_MIN = 2.5f;
    protected const float DELAY_AUTO_CONTINUE_MAX = 4.5f;

    /// <summary>
    /// Room command names matched in HandleRoomMessage: the first makes the sender's avatar say a
    /// continue line, the second starts the move-out and scene reload.
    /// </summary>
    public const string COMMAND_PLAYER_REQUEST_CONTINUE = "PlayerRequestContinue";
    public const string COMMAND_CONTINUE = "ContinueGame";

    #endregion

    #region FIELDS

    [Header("BaseScore fields")]
    public GameObject shareButtonIOS;
    public GameObject shareButtonAndroid;
    public LocalizedUIText titleText;
    public LocalizedUIText coinsStatusText;
    public TextMeshProUGUI coinsText;
    public LocalizedUIText rankingStatusText;
    public TextMeshProUGUI rankingText;
    public LocalizedUIText quitButton;
    public UnityEngine.UI.Button continueButton;
    public UIPriceView continuePriceView;

    /// <summary>
    /// Title keys chosen by SetMyPoints from the sign of the points; protected so subclasses can
    /// swap them.
    /// </summary>
    protected string wonLocalisationKey = "game.scorescreen.title.won";
    protected string lostLocalisationKey = "game.scorescreen.title.lost";
    protected string drawLocalisationKey = "game.scorescreen.title.draw";

    /// <summary>
    /// Keyed by player Id(), filled by LoadAvatars and rekeyed by HandlePlayerReplaced; every
    /// lookup uses TryGetValue, so players without an avatar are ignored.
    /// </summary>
    protected Dictionary<int, Avatar> avatars = new Dictionary<int, Avatar>();
    /// <summary>
    /// Once true, AutoQuit stops counting and clears the quit label's counter; nothing here sets it
    /// back to false.
    /// </summary>
    private bool autoQuitCancelled;
    /// <summary>
    /// Pending AI continue coroutines, kept so HandleMasterChange can stop them.
    /// </summary>
    List<Coroutine> continueRoutines = new List<Coroutine>();

    #endregion

    #region START & INIT

    protected override void Start() {
        base.Start();

        // Exactly one share button shows: Android gets its own, and every other platform, the
        // editor included, gets the iOS one.
        shareButtonIOS.SetActive(Application.platform != RuntimePlatform.Android);
        shareButtonAndroid.SetActive(Application.platform == RuntimePlatform.Android);

        MonoSingleton<BackgroundManager>.Instance.StartRandomBackgroundSelection(true);

        GameManager.Singleton.Lobby = this;

        continuePriceView.Price = GameManager.Singleton.GetCurrentCost();

        // Single-player and any other play type get no countdown, so the screen waits for the
        // player.
        if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
            StartCoroutine(AutoQuit(GameManager.DELAY_BEFORE_AUTO_QUIT_RANDOM));
        }
        else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY) {
            StartCoroutine(AutoQuit(GameManager.DELAY_BEFORE_AUTO_QUIT_INVITE));
        }

        StartCoroutine(LoadAvatars());
    }

    private IEnumerator LoadAvatars() {
        yield return null;

        Avatar.MESSAGE_BOX_ANCHOR anchor = Avatar.MESSAGE_BOX_ANCHOR.UPPER_RIGHT;
        // Sorting by x orders avatars left to right, so anchors alternate across the screen; with
        // three avatars at x = -2, 0, 2 that all have players, they get UPPER_RIGHT, LOWER_LEFT,
        // UPPER_RIGHT. Avatars without a player are skipped and don't advance the alternation.
        List<Avatar> avatarList = new List<Avatar>(FindObjectsOfType<Avatar>());
        avatarList.Sort(delegate (Avatar a1, Avatar a2) {
            Vector3 p1 = a1.transform.position;
            return p1.x.CompareTo(a2.transform.position.x);
        });
        foreach(Avatar avatar in avatarList) {
            if(avatar.GetPlayer() != null) {
                avatars[avatar.GetPlayer().Id()] = avatar;
                avatar.SetAnchor(anchor);
                anchor = (anchor == Avatar.MESSAGE_BOX_ANCHOR.UPPER_RIGHT) ? Avatar.MESSAGE_BOX_ANCHOR.LOWER_LEFT : Avatar.MESSAGE_BOX_ANCHOR.UPPER_RIGHT;
            }
        }

        // Runs only after the map is filled.
        HandleContinueForAI();
    }

    /// <summary>
    /// Positive points mean a win, zero a draw and negative a loss. Outside single-player the
    /// points are first added to MyRankingScore, so a ranking of 120 with -15 points shows 105 and
    /// a lost status of 15.
    /// </summary>
    public void SetMyPoints(int points) {
        bool singlePlayer = GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER;

        if(!singlePlayer) {
            //Update score after the past game
            GameManager.Singleton.MyRankingScore += points;
        }

        // Totals show only for a signed-in user; the coin count arrives in the async callback, and
        // a failure is only logged, leaving the coin text as it was.
        if(BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
            rankingText.text = GameManager.Singleton.MyRankingScore.ToString();

            BulldogAppManager.Singleton.GetCoins((services, value) => {
                coinsText.text = value.ToString();
            }, (services, e) => {
                Debug.LogException(e);
            });
        }

        // In single-player only the title changes; the coin and ranking status texts keep their
        // previous content.
        if(points > 0) {
            titleText.SetKey(wonLocalisationKey);
            if(!singlePlayer) {
                coinsStatusText.SetKey("game.scorescreen.coinsstatus.won", GameManager.Singleton.GetCurrentGain().ToString());
                rankingStatusText.SetKey("game.scorescreen.rankingstatus.won", points.ToString());
            }
        }
        else if(points == 0) {
            titleText.SetKey(drawLocalisationKey);
            if(!singlePlayer) {
                coinsStatusText.SetKey("game.scorescreen.coinsstatus.none");
                rankingStatusText.SetKey("game.scorescreen.rankingstatus.none");
            }
        }
        else {
            titleText.SetKey(lostLocalisationKey);
            if(!singlePlayer) {
                if(points < 0) {
                    // Negated so the lost message shows a positive amount.
                    points *= -1;
                }
                coinsStatusText.SetKey("game.scorescreen.coinsstatus.none");
                rankingStatusText.SetKey("game.scorescreen.rankingstatus.lost", points.ToString());
            }
        }
    }

    /// <summary>
    /// Adds the competition key when there is one, and falls back to the loaded level name when no
    /// game is current.
    /// </summary>
    protected override void AnalyticsTrackView() {
        base.AnalyticsTrackView();

        if(GameManager.Singleton.CurrentGame != null) {
            if(GameManager.Singleton.CurrentCompetition != null) {
                AnalyticsUtil.TrackEvent("Game score", GameManager.Singleton.CurrentGame.GameScene, GameManager.Singleton.CurrentCompetition.Key);
            }
            else {
                AnalyticsUtil.TrackEvent("Game score", GameManager.Singleton.CurrentGame.GameScene);
            }
        }
        else {
            AnalyticsUtil.TrackEvent("Game score", Application.loadedLevelName);
        }
    }

    /// <summary>
    /// Only the room master schedules AI continues; each AI player not yet confirmed gets its own
    /// delayed coroutine.
    /// </summary>
    private void HandleContinueForAI() {
        if(GameManager.Singleton.CurrentRoom.Master.IsMe()) {
            foreach(CobraPlayer player in GameManager.Singleton.CurrentRoom.Players) {
                if(player.IsAI() && !GameManager.Singleton.PlayerConfirmedContinue(player)) {
                    continueRoutines.Add(StartCoroutine(RequestContinueForAIPlayer(player)));
                }
            }
        }
    }

    private IEnumerator RequestContinueForAIPlayer(CobraPlayer player) {
        yield return new WaitForSeconds(UnityEngine.Random.Range(DELAY_AUTO_CONTINUE_MIN, DELAY_AUTO_CONTINUE_MAX));
        GameManager.Singleton.RequestContinueForAIPlayer(player);
    }

    public override void HandlePlayerJoined(CobraPlayer player) {
        //Do nothing
    }

    /// <summary>
    /// The leaver's avatar stops spinning and says a quit line, auto-quit is cancelled, and the
    /// alert's OK disables the continue button, leaving quit as the way out.
    /// </summary>
    public override void HandlePlayerExited(CobraPlayer player) {
        Avatar avatar;
        if(avatars.TryGetValue(player.Id(), out avatar)) {
            avatar.StopSpinning();
            avatar.Say("game.quickchat.quit");
        }

        autoQuitCancelled = true;

        UIAlertView.Singleton.Clear();
        UIAlertView.Singleton.SetTitle(string.Empty);
        UIAlertView.Singleton.SetText("game.playerdisconnected");
        UIAlertView.Singleton.SetPrimaryButton("general.popup.ok", delegate () {
            continueButton.interactable = false;
        });
        UIAlertView.Singleton.Show();
    }

    /// <summary>
    /// Pending AI requests are stopped on any master change; if this client became master and not
    /// all players have confirmed, it schedules the requests itself, so the duty follows the master
    /// role.
    /// </summary>
    public override void HandleMasterChange(Services services, CobraRoom room, CobraPlayer master) {
        foreach(Coroutine r in continueRoutines) {
            StopCoroutine(r);
        }
        if(master.IsMe() && !GameManager.Singleton.CheckAllPlayersConfirmedContinue()) {
            HandleContinueForAI();
        }
    }

    public override void HandleRoomMessage(string cmd, CobraObject data) {
        DebugConsole.Log("BaseScore::HandleRoomMessage\n" + cmd);
        switch(cmd) {
            case COMMAND_PLAYER_REQUEST_CONTINUE:
                // Rebuilt from the message payload only to get the sender's Id for the avatar
                // lookup.
                CobraPlayer player = new CobraPlayer(data.GetObject("player"), BulldogAppManager.Singleton.Service.Services);
                Avatar avatar = null;
                if(avatars.TryGetValue(player.Id(), out avatar)) {
                    avatar.StopSpinning();
                    // Integer Random.Range excludes the upper bound, so the key ends in 1, 2 or 3.
                    avatar.Say("game.quickchat.continue." + UnityEngine.Random.Range(1, 4));
                }
                break;
            case COMMAND_CONTINUE:
                // The string must match the ContinueTweenComplete method name below, which loads
                // the game scene.
                MoveOutAndInvoke("ContinueTweenComplete");
                break;

        }
    }

    /// <summary>
    /// Moves the avatar's entry from the old Id to the new one so later messages from the
    /// replacement find it; if the old player had no avatar, nothing changes.
    /// </summary>
    public override void HandlePlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer) {
        Avatar avatar;
        if(avatars.TryGetValue(oldPlayer.Id(), out avatar)) {
            avatar.SetPlayer(newPlayer);

            avatars.Remove(oldPlayer.Id());
            avatars.Add(newPlayer.Id(), avatar);
        }
    }

    #endregion

    public void ContinueClickHandler() {
        // Disabled first so repeated clicks can't start more checks while the async calls run.
        continueButton.interactable = false;

        if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
            if(GameManager.Singleton.CurrentCompetition != null) {
                // In a competition, quick play may continue only while the competition is
                // ACCEPTED; an ended competition or a failed lookup shows an alert whose OK quits
                // the game.
                BulldogAppManager.Singleton.Service.Services.Gamification.GetCompetitionAsync(GameManager.Singleton.CurrentCompetition.Key, delegate (Services services, CobraCompetition competition) {
                    if(competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.ACCEPTED) {
                        CheckCoins();
                    }
                    else {
                        UIAlertView.Singleton.Clear();
                        UIAlertView.Singleton.SetText("game.scorescreen.competition.ended");
                        UIAlertView.Singleton.SetPrimaryButton("general.popup.ok", delegate () {
                            QuitClickHandler();
                        });
                        UIAlertView.Singleton.Show();
                    }
                }, delegate (Services services, ServiceException competition) {
                    UIAlertView.Singleton.Clear();
                    UIAlertView.Singleton.SetText("game.scorescreen.competition.endedcheckfailed");
                    UIAlertView.Singleton.SetPrimaryButton("general.popup.ok", delegate () {
                        QuitClickHandler();
                    });
                    UIAlertView.Singleton.Show();
                });
            }
            else {
                CheckCoins();
            }
        }
        else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY) {
            CheckCoins();
        }
        else {
            // Any other play type, single-player included, continues without a coin check.
            autoQuitCancelled = true;
            GameManager.Singleton.RequestContinue();
        }
    }

    private void CheckCoins() {
        // int.MaxValue stays as the cost when the play type has no theme cost.
        int cost = int.MaxValue;

        if(GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY) {
            cost = GameManager.Singleton.CurrentGame.Theme.QuickplayCost;
        }
        else if(GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY) {
            cost = GameManager.Singleton.CurrentGame.Theme.InviteplayCost;
        }

        // Compares the fetched balance with the cost: with a cost of 50 and a balance of 30 the
        // alert offers the store, while enough coins cancel auto-quit and request continue.
        BulldogAppManager.Singleton.GetCoins((services, coinsValue) => {
            if(coinsValue < cost) {
                UIAlertView.Singleton.Clear();
                UIAlertView.Singleton.SetText("choosegamemode.playonline.notenoughcoins");
                UIAlertView.Singleton.SetPrimaryButton("general.popup.yes", delegate () {
                    StoreClickHandler();
                });
                UIAlertView.Singleton.SetSecondaryButton("general.popup.no");
                UIAlertView.Singleton.Show();
            }
            else if(cost == int.MaxValue) {
                UIAlertView.Singleton.Clear();
                UIAlertView.Singleton.SetText("choosegamemode.playonline.failedgettingcost");
                UIAlertView.Singleton.SetPrimaryButton("general.popup.retry", delegate () {
                    // Retry reruns the whole continue flow, the competition check included.
                    ContinueClickHandler();
                });
                UIAlertView.Singleton.SetSecondaryButton("general.popup.cancel");
                UIAlertView.Singleton.Show();
            }
            else {
                autoQuitCancelled = true;
                GameManager.Singleton.RequestContinue();
            }
        }, GetCoinsErrorHandler);
    }

    /// <summary>
    /// Same retry alert as CheckCoins, shown when the coin fetch itself fails.
    /// </summary>
    private void GetCoinsErrorHandler(Services services, ServiceException e) {
        UIAlertView.Singleton.Clear();
        UIAlertView.Singleton.SetText("choosegamemode.playonline.failedgettingcost");
        UIAlertView.Singleton.SetPrimaryButton("general.popup.retry", delegate () {
            ContinueClickHandler();
        });
        UIAlertView.Singleton.SetSecondaryButton("general.popup.cancel");
        UIAlertView.Singleton.Show();
    }

    private void ContinueTweenComplete() {
        BulldogAppManager.Singleton.LoadScene(GameManager.Singleton.CurrentGame.GameScene, false);
    }

    /// <summary>
    /// Counts down per frame with Time.deltaTime and writes the remaining seconds, rounded by N0
    /// and bracketed, into the quit label; with time 10 and 3.4 s elapsed, the label shows "(7)".
    /// Cancelling clears the label, and running out moves the screen out and quits.
    /// </summary>
    protected IEnumerator AutoQuit(float time) {
        float autoQuitTimeElapsed = 0;
        while(autoQuitTimeElapsed < time && !autoQuitCancelled) {
            autoQuitTimeElapsed += Time.deltaTime;
            quitButton.Args = new string[1] { "(" + (time - autoQuitTimeElapsed).ToString("N0") + ")" };
            yield return null;
        }

        if(autoQuitCancelled) {
            quitButton.Args = new string[1] { string.Empty };
        }
        else {
            MoveOutAndInvoke("QuitClickHandler");
        }
    }

    public void QuitClickHandler() {
        GameManager.Singleton.StopGame();
        GameManager.Singleton.ExitGameScene();
    }

    public void StoreClickHandler() {
        // Remembers this scene so the store returns here after a purchase.
        StoreView.ReturnToSceneAfterPurchase = Application.loadedLevelName;
        MoveOutAndInvoke("StoreClickTweenComplete");
    }

    private void StoreClickTweenComplete() {
        BulldogAppManager.Singleton.LoadScene("Store");
    }

    public void Share() {
        StartCoroutine(ShareCoroutine());
    }

    private IEnumerator ShareCoroutine() {
        // The GUID gives each capture its own file name; filepath is where the coroutine waits for
        // it.
        string filename = "screen_" + System.Guid.NewGuid() + ".png";
        string filepath = Application.persistentDataPath + "/" + filename;

        Application.CaptureScreenshot(filename);

        // The capture is written asynchronously, so this polls each frame until the file exists,
        // with no time limit.
        while(!System.IO.File.Exists(filepath)) {
            yield return null;
        }

        yield return null;
        SocialSharing.Singleton.Share(LanguageManager.Singleton.GetValue("sharing.score.text.default"), LanguageManager.Singleton.GetValue("sharing.url.default"), filepath);
    }

    /// <summary>
    /// Yes stops the game, flags feedback to return to the game dashboard, passes the game entry
    /// UUID when the room holds one and loads SendFeedback; No only closes the alert.
    /// </summary>
    public void SendFeedbackClick() {
        UIAlertView.Singleton.Show("sendfeedback.ingame", false, "general.popup.yes", delegate () {
            GameManager.Singleton.StopGame();

            SendFeedback.GoToGameDashboard = true;
            CobraRoom room = GameManager.Singleton.CurrentRoom;
            if(room != null && room.ContainsVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY)) {
                SendFeedback.GameEntryKey = room.GetStringVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
            }

            BulldogAppManager.Singleton.LoadScene("SendFeedback");
        }, "general.popup.no", null);
    }
}
