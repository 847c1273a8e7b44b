/*
 * Runs a card game session from catalog choice through matchmaking, lobby, play and exit, through
 * one instance created on first access. A start call sets the play type first: single player
 * builds a local room, fills it with AI and loads the game scene, while quickplay and invite play
 * connect to the multiplayer service and let its events (join, exit, room complete, AI added,
 * master change, room messages) drive the lobby scenes, AI filling and the delayed start. Timed
 * work runs as coroutines on TimerUtil named "CloseRoom", "FillRoomWithAI" and "StartGame", and
 * handlers stop them by those names before restarting them or when a player leaves. The current
 * game, room, play type, invitation and competition are fields shared by all these handlers, and
 * LoadCatalog must run before any lookup by game key. Coin charges, rewards and game entry
 * tracking all read the same play type and competition state.
 */
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.Service;
using System;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Model;
using UnityEngine;

public class GameManager
{
    /// <summary>
    /// Seconds the quickplay master waits after the latest join or a master change before CloseRoom
    /// runs; it is public and not readonly, so other code can change it at runtime.
    /// </summary>
    public static int DELAY_BEFORE_AI_JOINS_EMPTY_SLOTS = 10; //Normal value: 10	
    /// <summary>
    /// Seconds between the room filling up and the game scene loading; HandleComplete uses it, and
    /// so does OnAIPlayerAdded in quickplay.
    /// </summary>
    public static int DELAY_BEFORE_GAME_BEGINS_AFTER_ROOM_FULL = 4;	//Normal value: 4

    /// <summary>
    /// Auto-quit delay for invite play, in seconds: 600 s is ten minutes.
    /// </summary>
    public static readonly float DELAY_BEFORE_AUTO_QUIT_INVITE = 600f;
    /// <summary>
    /// Auto-quit delay for random play, in seconds: 60 s is one minute.
    /// </summary>
    public static readonly float DELAY_BEFORE_AUTO_QUIT_RANDOM = 60f;
    /// <summary>
    /// Free-form data shared with game code for the current game; ExitGameScene empties it.
    /// </summary>
    public Dictionary<string, object> GameData;
    /// <summary>
    /// Set when an invitation is accepted while logged out; the invitation is kept in the
    /// invitation field so JoinOnInvitation() can resume it after the Login scene.
    /// </summary>
    public bool DidAcceptInviteButNeedLoginFirst;
    /// <summary>
    /// Set when an invitation is accepted without enough coins; the invitation is kept so
    /// JoinOnInvitation() can resume it after the Store scene.
    /// </summary>
    public bool DidAcceptInviteButNeedsCoinsFirst;

    /// <summary>
    /// The numeric values are sent as the playmode of game entries through the cast in
    /// TrackGameEntry.
    /// </summary>
    public enum PlayType
    {
        UNDEFINED = 0,
        SINGLE_PLAYER = 1,
        QUICK_PLAY = 2,
        INVITE_PLAY = 3
    };


    /// <summary>
    /// Ids of players who asked to continue to the next round; when the count reaches the seat
    /// count on the master, ContinueGame is sent. It is cleared on ContinueGame and on
    /// ExitGameScene.
    /// </summary>
    List<int> confirmedContinuePlayers = new List<int>();
    /// <summary>
    /// False while a quickplay or an invite game of our own is being set up; invitations that pass
    /// the coin check are then auto-declined. StopInviting and StopGame set it back to true.
    /// </summary>
    bool canAcceptInvitations = true;

    private static GameManager _singleton;

    /// <summary>
    /// When set, coin charges and rewards are skipped, a private competition's key replaces the
    /// game key for matchmaking, and ExitGameScene returns to Tournaments.
    /// </summary>
    public CobraCompetition CurrentCompetition;

    public int MyRankingScore;

    /// <summary>
    /// One-shot flag read by ExitGameScene on the competition path: it is reset there and the
    /// current game is cleared.
    /// </summary>
    public bool ClearCurrentGameOnGameEnd;

    /// <summary>
    /// Catalog entry being played; null after ClearCurrentGame. Most start, cost and room methods
    /// dereference it, so it must be set before a game starts.
    /// </summary>
    private BulldogCatalogGame currentGame;
    /// <summary>
    /// Full catalog rebuilt by LoadCatalog; GetGameByKey searches it.
    /// </summary>
    private List<BulldogCatalogGame> gameList;
    /// <summary>
    /// Subset of gameList whose keys have a "favoritegame." preference.
    /// </summary>
    private List<BulldogCatalogGame> favoriteGameList;

    /// <summary>
    /// A fresh GUID for each CreateInviteGame, passed to CreateInviteRoom once the connection
    /// succeeds.
    /// </summary>
    private string inviteRoomId;
    /// <summary>
    /// Our own player object, set by HandleJoined on our own join or by single-player setup.
    /// </summary>
    private CobraPlayer me;
    private bool eventsRegistered = false;
    /// <summary>
    /// True only on the client that created the invite room; it picks between creating and joining
    /// in OnConnectSucces and gates SendInvitation and StartInviteGame.
    /// </summary>
    private bool isInviter = false;

    // How many players our inviter app thinks we have.
    private int numInvitedPlayers = 0;

    // Did any player leave the game before it started?
    private bool aPlayerLeft = false;

    // We memorize what room and invitation we're currently in
    private CobraRoom currentRoom;
    /// <summary>
    /// Invitation used by the invitee path of OnConnectSucces, and stored when acceptance has to
    /// wait for login or coins.
    /// </summary>
    private CobraInvitation2 invitation;
    private PlayType gamePlayType = PlayType.UNDEFINED;

    /// <summary>
    /// Current lobby screen; the handlers forward room events to it, and most of them check it for
    /// null first.
    /// </summary>
    private Lobby lobby;
    public bool IsPlaying;
    /// <summary>
    /// Measures playtime from StartGameEntry to UpdateGameEntry.
    /// </summary>
    private Stopwatch gameStopwatch = new Stopwatch();
    /// <summary>
    /// Room variable keys through which the master shares the game entry uuid and context with the
    /// other clients.
    /// </summary>
    private static string ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY = "ROOM_VARIABLE_GAME_ENTRY_CONTEXT";
    public static string ROOM_VARIABLE_GAME_ENTRY_UUID_KEY = "ROOM_VARIABLE_GAME_ENTRY_UUID";
    /// <summary>
    /// Setting the lobby also sizes a GameLobby to the current game's seat count, e.g. 4 visible
    /// items for a four-player game.
    /// </summary>
    public Lobby Lobby
    {
        get
        {
            return lobby;
        }
        set
        {
            lobby = value;

            if (lobby != null && currentGame != null && lobby is GameLobby)
            {
                ((GameLobby)lobby).NumVisibleItems = currentGame.SettingsNumPlayers;
            }
        }
    }

    public PointManager PointManager;

    /// <summary>
    /// Private, so the only instance comes from Singleton; it reads BulldogAppManager's services,
    /// so that service must exist at first access.
    /// </summary>
    private GameManager()
    {
        GameData = new Dictionary<string, object>();

        this.PointManager = new PointManager (BulldogAppManager.Singleton.Service.Services);
    }

    public static GameManager Singleton
    {
        get 
        {
            if (_singleton == null)
            {
                _singleton = new GameManager();
            }

            return _singleton;
        }
    }

    /// <summary>
    /// Idempotent through eventsRegistered, so Connect can call it on every connection without
    /// subscribing the handlers twice.
    /// </summary>
    public void RegisterEvents()
    {
        if (!eventsRegistered)
        {
            Services s = BulldogAppManager.Singleton.Service.Services;
            s.Multiplayer.InvitationDeclined += HandleInvitationDeclined;
            s.Multiplayer.RoomMessage += OnRoomMessage;
            s.Multiplayer.ConnectionLost += OnConnectionLost;

            s.Multiplayer.UserEnterQuickplayRoom += HandleJoined;
            s.Multiplayer.UserExitQuickplayRoom += HandleExit;
            s.Multiplayer.QuickplayRoomComplete += HandleComplete;
            s.Multiplayer.JoinQuickplayRoomError += HandleError;
            s.Multiplayer.AIPlayerAdded += OnAIPlayerAdded;
            s.Multiplayer.MasterChanged += HandleMasterChanged;
            s.Multiplayer.PlayerReplaced += OnPlayerReplaced;
            s.Multiplayer.RoomVariablesUpdate += OnRoomVariablesUpdate;
            eventsRegistered = true;
        }
    }

    /// <summary>
    /// Copies the game entry uuid and context from room variables into fields, so clients other
    /// than the master hold them too and can update the same entry if they become master. A changed
    /// name whose value is null leaves the stored field as it is.
    /// </summary>
    private void OnRoomVariablesUpdate(Services services, CobraRoom room, ArrayList changedVars)
    {
        for (var m = 0; m < changedVars.Count; m++)
        {
            var varName = (string) changedVars[m];
            if (varName == ROOM_VARIABLE_GAME_ENTRY_UUID_KEY && room.GetVariable(ROOM_VARIABLE_GAME_ENTRY_UUID_KEY) != null)
            {
                gameEntryKey = room.GetStringVariable(ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
            }
            if (varName == ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY && room.GetVariable(ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY) != null)
            {
                gameEntryContext = room.GetStringVariable(ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY);
            }
        }
    }

    /// <summary>
    /// Forwards the change to the lobby. If we became master in a quickplay GameLobby, CloseRoom is
    /// restarted with the 10-second delay so the waiting room is still closed under the new master.
    /// </summary>
    private void HandleMasterChanged(Services services, CobraRoom room, CobraPlayer master)
    {
        if (Lobby != null)
        {
            Lobby.HandleMasterChange(services, room, master);
        }
        if (Lobby != null && Lobby is GameLobby && master.IsMe() && gamePlayType == PlayType.QUICK_PLAY)
        {
            TimerUtil.Instance.StopCoroutine("CloseRoom");
            TimerUtil.Instance.StartCoroutine("CloseRoom", CloseRoom(DELAY_BEFORE_AI_JOINS_EMPTY_SLOTS));
        }
    }

    /// <summary>
    /// Exact mirror of RegisterEvents; the flag lets a later Connect register again.
    /// </summary>
    public void UnregisterEvents()
    {
        if (eventsRegistered)
        {
            Services s = BulldogAppManager.Singleton.Service.Services;
            s.Multiplayer.InvitationDeclined -= HandleInvitationDeclined;
            s.Multiplayer.RoomMessage -= OnRoomMessage;
            s.Multiplayer.ConnectionLost -= OnConnectionLost;

            s.Multiplayer.UserEnterQuickplayRoom -= HandleJoined;
            s.Multiplayer.UserExitQuickplayRoom -= HandleExit;
            s.Multiplayer.QuickplayRoomComplete -= HandleComplete;
            s.Multiplayer.JoinQuickplayRoomError -= HandleError;
            s.Multiplayer.AIPlayerAdded -= OnAIPlayerAdded;
            s.Multiplayer.MasterChanged -= HandleMasterChanged;
            s.Multiplayer.PlayerReplaced -= OnPlayerReplaced;
            s.Multiplayer.RoomVariablesUpdate -= OnRoomVariablesUpdate;
            eventsRegistered = false;
        }
    }

    public CobraPlayer Me
    {
        get
        {
            return me;
        }
    }

    /// <summary>
    /// Null when nobody is logged in.
    /// </summary>
    public CobraBuddy MeAsBuddy
    {
        get
        {
            var myUser = BulldogAppManager.Singleton.Service.Services.CurrentUser;
            if (myUser != null)
            {
                return myUser.ToCobraBuddy();
            }
            return null;
        }
    }

    /// <summary>
    /// Rebuilds both lists from the active theme's games. Each known key maps either to a scene
    /// name or to a controller type, and two different keys can give the same name. Unknown keys
    /// are logged and skipped by continue, so they never reach the catalog or the favorites.
    /// </summary>
    public void LoadCatalog()
    {
        gameList = new List<BulldogCatalogGame>();
        favoriteGameList = new List<BulldogCatalogGame>();
        foreach (BulldogThemeGame game in ThemeManager.Singleton.ActiveTheme.Games)
        {
            BulldogCatalogGame g = null;
            switch (game.Key)
            {
                case "32855ea8-59e8-11e4-9e61-1269db10bb79":
                    g = new BulldogCatalogGame(game, "Manillen");
                    break;
                case "5dd1d0c2-e2cc-4424-b5a8-79832bd067a5":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.Manillen.ManillenController));
                    break;
                case "1c7c1533-9ea1-4c80-acb7-bf8417c99419":
                    g = new BulldogCatalogGame(game, "Piekezot");
                    break;
                case "aa000b47-2292-4519-95ab-484c62f0130d":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.OldMaid.OldMaidController));
                    break;
                case "47f511f2-a78e-11e4-bcff-123139026e46":
                    g = new BulldogCatalogGame(game, "Presidenten");
                    break;
                case "0c16e9a2-e265-45ec-a986-f395487007ce":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.President.PresidentController));
                    break;
                case "23d38258-5a93-11e4-9e61-1269db10bb79":
                    g = new BulldogCatalogGame(game, "Kleurenwiezen");
                    break;
                case "5c90dda4-550e-4c4b-a858-1ae2a8187a0f":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.ColorWhist.ColorWhistController));
                    break;
                case "7faf5c8c-971a-11e4-bcff-123139026e46":
                    g = new BulldogCatalogGame(game, "Sample");
                    break;
                case "ee2392e0-b123-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "GinRummy");
                    break;
                case "fee69bd9-b123-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "BigTwo");
                    break;
                case "02d2e075-b124-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "Hearts");
                    break;
                case "0741ca8f-b124-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "Klaverjassen");
                    break;
                case "0e095bee-b124-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "Wiezen");
                    break;
                case "90449e57-b8d7-11e4-960b-123139026e46":
                    g = new BulldogCatalogGame(game, "Bridge");
                    break;
                case "9cd996d0-bd05-11e4-825f-123139026e46":
                    g = new BulldogCatalogGame(game, "Cribbage");
                    break;
                case "7b0692f4-d850-11e4-a65d-123139026e46":
                    g = new BulldogCatalogGame(game, "Skat");
                    break;
                case "01e4a5ac-e9ef-4744-8697-95b4730be94b":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.Skat.SkatController));
                    break;
                case "8faa88e7-d840-11e4-a65d-123139026e46":
                    g = new BulldogCatalogGame(game, "Jass");
                    break;
                case "65e797b1-38ba-4610-9801-a97475bbebc3":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.SchieberJass.SchieberJassController));
                    break;
                case "9b53f579-d840-11e4-a65d-123139026e46":
                    g = new BulldogCatalogGame(game, "Blackjack");
                    break;
                case "30c0ae30-ecb9-11e4-adaf-123139026e46":
                    g = new BulldogCatalogGame(game, "Botifarra");
                    break;
                case "50ea1feb-4203-4f9c-923f-85903e6712de":
                    g = new BulldogCatalogGame(game, "Kingen");
                    break;
                case "09041ef4-df84-11e5-9dba-22000a7fadb4":
                    g = new BulldogCatalogGame(game, "Wiezen");
                    break;
                case "360e98ac-1a96-4e47-823d-49898257d08a":
                    g = new BulldogCatalogGame(game, "Belote");
                    break;
                case "7aa2adf6-da0f-44e5-bbc3-6ea18c6cd265":
                    g = new BulldogCatalogGame(game, "Michigan");
                    break;
                case "20d15f53-8e9b-426c-a04e-340530450b0a":
                    g = new BulldogCatalogGame(game, "FrenchTarot");
                    break;
                case "dded5f57-dfe5-4f55-994d-5e28b79511c4":
                    g = new BulldogCatalogGame(game, "WizardGame");
                    break;
                case "3c043fa1-9adc-48c4-86e6-8e3943a055b1":
                    g = new BulldogCatalogGame(game, "SixNimmt");
                    break;
                case "72485b7c-eb5a-11e5-9dba-22000a7fadb4":
                    g = new BulldogCatalogGame(game, "Rage");
                    break;
                case "2a5617b5-45b1-4360-8510-7108fe789449":
                    g = new BulldogCatalogGame(game, "Rummy");
                    break;
                case "3bfd9787-541b-4ea5-be1b-b7d9129a024d":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.Rummy.RummyController));
                    break;
                case "ae57cca6-2a03-4282-97c8-d7cfce7d3718":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.Romme.RommeController));
                    break;
                case "df487166-b9e7-4b5b-b559-4e4e289b4c36":
                    g = new BulldogCatalogGame(game, "Schafkopf");
                    break;
                case "9fc3b5c4-a0b4-47bf-972e-29a756ed13d7":
                    g = new BulldogCatalogGame(game, "Schatzmeister");
                    break;
                case "2ceb8f8e-6504-4075-870d-bf2b21e2c5b4":
                    g = new BulldogCatalogGame(game, "Doppelkopf");
                    break;
                case "a5881077-acb4-4877-8b47-0fed8cb01e18":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.Doppelkopf.DoppelkopfController));
                    break;
                case "9167db12-bbac-11e6-9f94-22000a7fadb4":
                    g = new BulldogCatalogGame(game, typeof(JalvaNor.Bulldog.StateGame.MauMau.MauMauController));
                    break;
                default:
                    UnityEngine.Debug.LogError("GameNotFound: " + game.Key);
                    // continue skips the Add below, so a game with an unknown key is dropped.
                    continue;
            }
            gameList.Add(g);
            //Add game to favorites if selected
            if (PlayerPrefs.HasKey("favoritegame." + game.Key))
            {
                favoriteGameList.Add(g);
            }
        }
    }

    /// <summary>
    /// Only valid for the inviter in invite play; any other call throws. The counter goes up as
    /// soon as the send is issued, before the success callback runs, and HandleInvitationDeclined
    /// brings it back down.
    /// </summary>
    public void SendInvitation(CobraBuddy to, UserService.NotifyUserSuccessHandler success, UserService.NotifyUserErrorHandler error)
    {
        if (gamePlayType == PlayType.INVITE_PLAY && isInviter)
        {
            Services s = BulldogAppManager.Singleton.Service.Services;
            string inviterDisplayName = s.CurrentUser.ProfileData.GetString("display-name");
            string gameKey = currentGame.Theme.Key;
            string gameName = currentGame.Theme.Name;
            // Sends the current room, the theme key, the command "PLAY" and a localization key
            // filled with the inviter's display name and the game name.
            s.Multiplayer.SendGameInvitation(to, Singleton.CurrentRoom, gameKey, "PLAY", "general.games.invite", new string[] {
				inviterDisplayName,
				gameName
			}, 0, "message.caf", success, error);
            numInvitedPlayers++;
        }
        else
        {
            throw new Exception("Unable to send invitation for a none-invite play. Also, please make sure you ARE the inviter");
        }
    }

    /// <summary>
    /// Checks in order: an expired invitation is ignored silently; a game missing from the catalog
    /// shows an alert; with no logged-in user the player is offered login, which keeps the
    /// invitation; an invitation for another user is ignored. Otherwise the invitation is stashed
    /// and the coin balance is fetched, and GetCoinsSuccessHandler continues the flow.
    /// </summary>
    public void HandleReceiveInvitation(Services services, CobraInvitation2 invitation)
    {
        // Looked up before the expiry check; null when the catalog lacks the key.
        BulldogCatalogGame game = GetGameByKey(invitation.GameType);
        if (invitation.IsExpired())
        {
            return;
        }
        if (game == null)
        {
            UIAlertView.Singleton.ShowSimple("gamemanager.invitation.gamenotsupported");
            return;
        }
        if (services.CurrentUser == null)
        {
            UIAlertView alert = UIAlertView.Singleton;
            alert.Show("gamemanager.invitation.notloggedin", false, "general.popup.yes", delegate()
            {
                DidAcceptInviteButNeedLoginFirst = true;
                this.invitation = invitation;
                BulldogAppManager.Singleton.LoadScene("Login");
            }, "general.popup.no", delegate()
            {
                UIAlertView.Singleton.Close();
                services.Multiplayer.DeclineInvitation(invitation, "user-decline");
            });
            return;
        }
        if (!services.CurrentUser.Key.Equals(invitation.InviteeKey))
        {
            return;
        }
        // Kept in a field across the asynchronous coin request; a second invitation arriving
        // before the callback replaces it.
        tempInvitation = invitation;
        BulldogAppManager.Singleton.GetCoins(GetCoinsSuccessHandler, GetCoinsErrorHandler);
    }

    /// <summary>
    /// If we can accept invitations and coins are below the invite cost (e.g. 30 coins against a
    /// cost of 50), the Store is offered with the invitation kept. Otherwise the invitation prompt
    /// shows the inviter, the translated game name and the cost, and yes joins. While busy with our
    /// own quickplay or invite setup, the invitation is declined as "auto-decline".
    /// </summary>
    private void GetCoinsSuccessHandler(Services services, int coinsValue)
    {
        BulldogCatalogGame game = GetGameByKey(tempInvitation.GameType);
        if (canAcceptInvitations)
        {
            if (coinsValue < game.Theme.InviteplayCost)
            {
                UIAlertView.Singleton.Show("gamemanager.invitation.notenoughcoins", false, "general.popup.yes", delegate()
                {
                    UIAlertView.Singleton.Close();
                    DidAcceptInviteButNeedsCoinsFirst = true;
                    invitation = tempInvitation;
                    BulldogAppManager.Singleton.LoadScene("Store");
                }, "general.popup.no", delegate()
                {
                    UIAlertView.Singleton.Close();
                });
                return;
            }
            string translatedGameName = LanguageManager.Singleton.GetValue(game.Theme.Name);
            UIAlertView.Singleton.Show(LanguageManager.Singleton.GetValue("gamemanager.invitation.invited", tempInvitation.InviterPlayerDisplayName, translatedGameName, game.Theme.InviteplayCost), false, "general.popup.yes", delegate()
            {
                JoinOnInvitation(tempInvitation);
            }, "general.popup.no", delegate()
            {
                UIAlertView.Singleton.Close();
                services.Multiplayer.DeclineInvitation(tempInvitation, "user-decline");
            });
            return;
        }
        services.Multiplayer.DeclineInvitation(tempInvitation, "auto-decline");
    }

    private void GetCoinsErrorHandler(Services services, ServiceException e)
    {
    }

    /// <summary>
    /// Resumes the stored invitation, e.g. after the Login or Store scenes.
    /// </summary>
    public void JoinOnInvitation()
    {
        JoinOnInvitation(invitation);
    }

    /// <summary>
    /// Selects the invited game, marks us as invitee, clears any competition and connects;
    /// OnConnectSucces then joins the room by the invitation.
    /// </summary>
    private void JoinOnInvitation(CobraInvitation2 invitation)
    {
        SetCurrentGameByKey(invitation.GameType);
        isInviter = false;
        gamePlayType = PlayType.INVITE_PLAY;
        this.invitation = invitation;
        CurrentCompetition = null;
        Connect();
    }

    /// <summary>
    /// No charge in a competition or in single player. The invite cost is the default, and
    /// quickplay replaces it, so any other type is charged the invite cost.
    /// </summary>
    public void PayCurrentGame()
    {
        if (CurrentCompetition != null)
        {
            return;
        }

        if (gamePlayType == PlayType.SINGLE_PLAYER)
        {
            return;
        }
        int value = CurrentGame.Theme.InviteplayCost;
        string description = "start game: type: invite, key: " + CurrentGame.Theme.Key;
        if (gamePlayType == PlayType.QUICK_PLAY)
        {
            value = CurrentGame.Theme.QuickplayCost;
            description = "start game: type: quickplay, key: " + CurrentGame.Theme.Key;
        }
        BulldogAppManager.Singleton.DecrementCoins(value, description);
    }

    /// <summary>
    /// Rewards only invite play and quickplay, each with its own gain; competitions, single player
    /// and UNDEFINED get nothing.
    /// </summary>
    public void GainCurrentGame()
    {
        if (CurrentCompetition != null)
        {
            return;
        }
        if (gamePlayType == PlayType.SINGLE_PLAYER)
        {
            return;
        }
        if (gamePlayType == PlayType.INVITE_PLAY)
        {
            BulldogAppManager.Singleton.IncrementCoins(CurrentGame.Theme.InviteplayGain, "win game: type: invite, key: " + CurrentGame.Theme.Key);
        }
        else
        {
            if (gamePlayType == PlayType.QUICK_PLAY)
            {
                BulldogAppManager.Singleton.IncrementCoins(CurrentGame.Theme.QuickplayGain, "win game: type: quickplay, key: " + CurrentGame.Theme.Key);
            }
        }
    }

    public void StartGameOfType(PlayType playType)
    {
        // Set first, because the connect callbacks and the AI coroutine read it.
        gamePlayType = playType;
        switch (playType)
        {
            // Builds a local room around the current user, adds AI up to the seat count and loads
            // the game scene without any network step.
            case PlayType.SINGLE_PLAYER:
                CobraPlayer player = CobraPlayer.CreateSinglePlayer(BulldogAppManager.Singleton.Service.Services.CurrentUser, BulldogAppManager.Singleton.Username);
                if (BulldogAppManager.Singleton.ProfilePicture != null)
                {
                    player.SetStringVariable("picture", BulldogAppManager.Singleton.ProfilePicture);
                }
                List<CobraPlayer> players = new List<CobraPlayer>();
                players.Add(player);
                CobraRoom room = new CobraRoom(0, BulldogAppManager.Singleton.Service.Services, players.Count, players.Count, players, player, true);
                // Master is set before filling, so the coroutine's master check runs against this
                // player.
                room.Master = player;
                // In single player the coroutine never yields, so every AI is added before
                // StartCoroutine returns.
                FillRoomWithAI(room);
                currentRoom = room;
                me = player;
                CurrentRoom.Master = Me;
                IsPlaying = true;
                BulldogAppManager.Singleton.LoadScene(CurrentGame.GameScene, false);
                break;
            // Blocks incoming invitations, then connects; OnConnectSucces joins the matchmaking
            // room.
            case PlayType.QUICK_PLAY:
                canAcceptInvitations = false;
                Connect();
                break;
            // Invite play does not start here; it goes through CreateInviteGame or
            // JoinOnInvitation.
            default:
                UnityEngine.Debug.LogError("Failed to start game of type: " + playType);
                break;
        }
    }

    public void StartPracticeGame()
    {
        StartGameOfType(PlayType.SINGLE_PLAYER);
    }

    public void StartQuickplayGame()
    {
        StartGameOfType(PlayType.QUICK_PLAY);
    }

    void FillRoomWithAI(CobraRoom room)
    {
        TimerUtil.Instance.StartCoroutine("FillRoomWithAI", FillRoomWithAICoroutine(room));
    }

    /// <summary>
    /// Walks seat indices 0 to SettingsNumPlayers-1 and adds an AI for each index past the current
    /// player count; with 4 seats and 2 players, indices 2 and 3 each add one. The master check
    /// runs on every pass because the master can change during the waits.
    /// </summary>
    IEnumerator FillRoomWithAICoroutine(CobraRoom room)
    {
        for (int i = 0; i < currentGame.SettingsNumPlayers; i++)
        {
            if (!room.Master.IsMe()) // only the master can add to the room.
            {
                break;
            }
            if (i > room.NumPlayers - 1)
            {
                var user = AIProfileDataManager.Singleton.CreateUser("us");
                CobraPlayer aiPlayer = CobraPlayer.CreateAIPlayer(user.GetRandomNickname());
                aiPlayer.SetStringVariable("picture", GeneralUtil.GetRandom(ThemeManager.Singleton.ActiveTheme.Avatars).Content);
                room.AddAIPlayer(aiPlayer);
                if (gamePlayType == PlayType.QUICK_PLAY)
                {
                    // Quickplay spaces the AI arrivals 1.5 to 3.5 seconds apart; the other modes
                    // add them all at once.
                    yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3.5f)); // random delay so that the ai's won't join immediately.
                }
            }
        }
    }

    /// <summary>
    /// In quickplay the AI is shown in the lobby and the start waits 4 seconds; in invite play the
    /// delay stays 0. The game starts only when the room holds every seat and nobody has left, e.g.
    /// the fourth AI in a four-seat room.
    /// </summary>
    void OnAIPlayerAdded(Services services, CobraRoom room, CobraPlayer aiPlayer)
    {
        float delay = 0f;
        if (gamePlayType == PlayType.QUICK_PLAY)
        {
            delay = GameManager.DELAY_BEFORE_GAME_BEGINS_AFTER_ROOM_FULL;
            Lobby.HandlePlayerJoined(aiPlayer);
        }
        if (gamePlayType == PlayType.QUICK_PLAY || gamePlayType == PlayType.INVITE_PLAY)
        {
            if (room.Players.Count == currentGame.SettingsNumPlayers && !aPlayerLeft)
            {
                TimerUtil.Instance.StartCoroutine("StartGame", StartGame(delay));
            }
        }
    }

    /// <summary>
    /// Waits, marks the session as playing, then has the lobby load the game scene, so Lobby must
    /// be set by then.
    /// </summary>
    IEnumerator StartGame(float delay)
    {
        yield return new WaitForSeconds(delay);
        IsPlaying = true;
        
            Lobby.LoadScene(CurrentGame.GameScene, false);
    }

    #region invites

    /// <summary>
    /// Marks us as inviter with a new room id and blocks incoming invitations; after connecting,
    /// OnConnectSucces creates the room and HandleJoined opens InvitePlayers.
    /// </summary>
    public void CreateInviteGame()
    {
        canAcceptInvitations = false;
        gamePlayType = PlayType.INVITE_PLAY;
        inviteRoomId = Guid.NewGuid().ToString();
        isInviter = true;
        Connect();
    }

    /// <summary>
    /// Only re-enables incoming invitations; the room and connection stay.
    /// </summary>
    public void StopInviting()
    {
        canAcceptInvitations = true;
    }

    /// <summary>
    /// Throws unless we created a current invite game. If every invited player has joined, e.g. 3
    /// in the room with 2 invited (3 - 1 == 2), it starts at once; otherwise the inviter confirms
    /// first.
    /// </summary>
    public void StartInviteGame()
    {
        if (gamePlayType != PlayType.INVITE_PLAY || !isInviter || currentGame == null || currentRoom == null)
        {
            throw new Exception("You can only start an invite game if you created one.");
        }
        UnityEngine.Debug.Log("StartInvitePlay: joined: " + currentRoom.Players.Count + ", invited: " + numInvitedPlayers);
        if (currentRoom.Players.Count - 1 == numInvitedPlayers)
        {
            StartInviteGame_part2();
        }
        else
        {
            var a = UIAlertView.Singleton;
            a.Show("gamemanager.invitation.confirmstartnow", false, "general.popup.yes", delegate()
             {
                 UIAlertView.Singleton.Close();
                 StartInviteGame_part2();
             }, "general.popup.no", delegate()
             {
                 UIAlertView.Singleton.Close();
             });
        }
    }

    /// <summary>
    /// CloseRoom with no delay: a room that already holds an AI is handled as complete, otherwise
    /// the room update is sent at once.
    /// </summary>
    void StartInviteGame_part2()
    {
        TimerUtil.Instance.StartCoroutine("CloseRoom", CloseRoom(0f));
    }

    #endregion
    /// <summary>
    /// Both pause calls do nothing without a current room.
    /// </summary>
    public void PauseGame()
    {
        if (CurrentRoom != null)
        {
            BulldogAppManager.Singleton.Service.PausePlayer(CurrentRoom, Me, true);
        }
    }
    public void UnPauseGame()
    {
        if (CurrentRoom != null)
        {
            BulldogAppManager.Singleton.Service.PausePlayer(CurrentRoom, Me, false);
        }
    }
    /// <summary>
    /// Stops the CloseRoom and FillRoomWithAI coroutines, re-enables invitations, clears the left
    /// flag and unregisters the handlers. The pause, leave and disconnect calls are sent only while
    /// the service is connected and the device has internet. The room and game fields keep their
    /// values.
    /// </summary>
    public void StopGame()
    {
        TimerUtil.Instance.StopCoroutine("CloseRoom");
        TimerUtil.Instance.StopCoroutine("FillRoomWithAI");
        canAcceptInvitations = true;
        aPlayerLeft = false;
        UnregisterEvents();
        if (BulldogAppManager.Singleton.Service != null && BulldogAppManager.Singleton.Service.Services != null && BulldogAppManager.Singleton.Service.Services.Multiplayer != null && BulldogAppManager.Singleton.Service.Services.Multiplayer.IsConnected && MonoSingleton<ConnectivityManager>.Instance.HasInternetConnection)
        {
            if (currentRoom != null)
            {
                BulldogAppManager.Singleton.Service.Services.Multiplayer.UpdatePlayerPauseStatus(CurrentRoom, Me, true);
                BulldogAppManager.Singleton.Service.Services.Multiplayer.LeaveQuickplayRoom(CurrentRoom);
            }
            BulldogAppManager.Singleton.Service.Services.Multiplayer.Disconnect();
        }
    }

    /// <summary>
    /// Handlers are registered before connecting, so room events that follow a successful
    /// connection are caught.
    /// </summary>
    void Connect()
    {
        RegisterEvents();
        CardGameService s = BulldogAppManager.Singleton.Service;
        s.Connect(s.Services.CurrentUser, OnConnectSucces, OnConnectFail);
    }

    void OnConnectFail(Services sender2, ServiceException e)
    {
        UnityEngine.Debug.LogError("Connect failed");
        // Error code 7, stored as a short, means too many connections; other failures show the
        // server's message when there is one, else a generic text. The scene is reloaded in every
        // case.
        if (e.Data.Contains("errorCode") && ((short)e.Data["errorCode"]).Equals(7))
        {
            UIAlertView.Singleton.ShowSimple("gamemanager.toomanyconnections");
        }
        else
        {
            if (e.Data.Contains("errorMessage"))
            {
                UIAlertView.Singleton.ShowSimple((string)e.Data["errorMessage"]);
            }
            else
            {
                UIAlertView.Singleton.ShowSimple("gamemanager.connectfailed");
            }
        }
        BulldogAppManager.Singleton.ReloadScene();
    }

    /// <summary>
    /// Quickplay matchmakes on the theme key, or on the competition key for a private competition.
    /// In invite play the inviter creates the room under its id and the invitee joins through the
    /// invitation; other play types do nothing here.
    /// </summary>
    void OnConnectSucces(Services sender1)
    {
        UnityEngine.Debug.Log("Connect: " + gamePlayType);
        if (gamePlayType == PlayType.QUICK_PLAY)
        {
            string gameKey = currentGame.Theme.Key;
            if (CurrentCompetition != null && CurrentCompetition.Data.ContainsKey("type") && "private".Equals(CurrentCompetition.Data["type"]))
            {
                UnityEngine.Debug.LogWarning("Competition is private, changing game key to competition key");
                gameKey = CurrentCompetition.Key;
            }
            BulldogAppManager.Singleton.Service.Services.Multiplayer.JoinQuickplayRoom(gameKey, currentGame.SettingsNumPlayers);
        }
        else
        {
            if (gamePlayType == PlayType.INVITE_PLAY)
            {
                if (isInviter)
                {
                    BulldogAppManager.Singleton.Service.Services.Multiplayer.CreateInviteRoom(inviteRoomId, currentGame.SettingsNumPlayers);
                }
                else
                {
                    BulldogAppManager.Singleton.Service.Services.Multiplayer.JoinQuickplayRoomWithInvitation(invitation);
                }
            }
        }
    }

    /// <summary>
    /// The room is stored on every join. Our own join picks the scene: Game_Lobby for quickplay and
    /// invitees, InvitePlayers for the inviter. Other players' joins go to the lobby, which must
    /// exist by then.
    /// </summary>
    void HandleJoined(Services services, CobraRoom room, CobraPlayer player)
    {
        currentRoom = room;
        if (player.IsMe()) // joinedPlayer is ourselves
        {
            me = player;
            if (gamePlayType == PlayType.QUICK_PLAY) {
                BulldogAppManager.Singleton.LoadScene("Game_Lobby", false);
            }else if (gamePlayType == PlayType.INVITE_PLAY)
            {
                if (isInviter)
                {
                    BulldogAppManager.Singleton.LoadScene("InvitePlayers", false);
                }
                else
                {
                    BulldogAppManager.Singleton.LoadScene("Game_Lobby", false);
                }
            }
        }
        else
        {
            Lobby.HandlePlayerJoined(player);
        }

        // Each quickplay join restarts the master's 10-second timer, so it counts from the latest
        // arrival: joins at t=0 and t=6 close the room at t=16.
        if (room.Master.IsMe() && gamePlayType == PlayType.QUICK_PLAY)
        {
            TimerUtil.Instance.StopCoroutine("CloseRoom");

            TimerUtil.Instance.StartCoroutine("CloseRoom", CloseRoom(DELAY_BEFORE_AI_JOINS_EMPTY_SLOTS));
        }
    }

    /// <summary>
    /// After the delay, a room already holding an AI is treated as complete. Otherwise the room is
    /// updated with a unique "&lt;themeKey&gt;_&lt;guid&gt;_closed" name and its current player
    /// count.
    /// </summary>
    IEnumerator CloseRoom(float delay)
    {
        yield return new WaitForSeconds(delay);
        // With 2 players in a 4-seat game the log reads "adding 2 bots".
        UnityEngine.Debug.Log("CloseRoom - currently " + currentRoom.NumPlayers + " players, adding " + (currentGame.SettingsNumPlayers - currentRoom.NumPlayers) + " bots.");
        bool roomContainsAI = false;
        foreach (CobraPlayer player in currentRoom.Players)
        {
            if (player.IsAI())
            {
                roomContainsAI = true;
                break;
            }
        }
        // If there's an AI inside the room when we close it
        // handle the room as complete
        // otherwise, close the room
        if (roomContainsAI)
        {
            HandleComplete(BulldogAppManager.Singleton.Service.Services, currentRoom);
        }
        else
        {
            BulldogAppManager.Singleton.Service.Services.Multiplayer.UpdateQuickplayRoom(currentRoom, currentGame.Theme.Key + "_" + Guid.NewGuid() + "_closed", currentRoom.NumPlayers);
        }
    }

    /// <summary>
    /// Sets aPlayerLeft so OnAIPlayerAdded no longer starts the game, and stops all three named
    /// coroutines. In a GameLobby or InvitePlayers screen the session ends and the player is sent
    /// back; during play the master replaces the leaver with an AI.
    /// </summary>
    void HandleExit(Services services, CobraRoom room, CobraPlayer player)
    {
        UnityEngine.Debug.Log("player left the game: " + player);

        if (Lobby != null)
        {
            Lobby.HandlePlayerExited(player);
        }

        aPlayerLeft = true;

        TimerUtil.Instance.StopCoroutine("FillRoomWithAI");
        TimerUtil.Instance.StopCoroutine("CloseRoom");
        TimerUtil.Instance.StopCoroutine("StartGame");

        if (Lobby != null)
        {
            if (Lobby is GameLobby || Lobby is InvitePlayers)
            {
                StopGame();
                UIAlertView.Singleton.Clear();
                UIAlertView.Singleton.SetText("game.playerdisconnected");
                UIAlertView.Singleton.SetPrimaryButton("general.popup.return", delegate ()
                {
                    Lobby.LoadPreviousScene(0f);
                });
                UIAlertView.Singleton.Show();
                return;
            }
        }

        // Checks the stored room, not the room argument. The AI takes the leaver's name and
        // picture, and OnPlayerReplaced then moves the points across.
        if (currentRoom.Master.IsMe())
        {
            CobraPlayer aiPlayer = CobraPlayer.CreateAIPlayer(player.Name());
            aiPlayer.SetStringVariable("picture", player.User.ProfileData.GetString("picture"));
            currentRoom.ReplacePlayer(player, aiPlayer);
        }
    }

    /// <summary>
    /// Moves points to the replacement first, then tells the lobby.
    /// </summary>
    void OnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
    {
        if (PointManager != null)
        {
            PointManager.SwitchPlayer(oldPlayer, newPlayer);
        }
        if (Lobby != null)
        {
            Lobby.HandlePlayerReplaced(services, room, newPlayer, oldPlayer);
        }
    }

    /// <summary>
    /// Reached from the service event or from CloseRoom, and cancels any pending CloseRoom. A full
    /// room starts after 4 seconds; otherwise the master adds AI, and OnAIPlayerAdded starts the
    /// game once every seat is taken.
    /// </summary>
    void HandleComplete(Services services, CobraRoom room)
    {
        UnityEngine.Debug.Log("room " + room + " is complete, we can start the game.");

        TimerUtil.Instance.StopCoroutine("CloseRoom");
        UnityEngine.Debug.Log("Room.NumPlayers(" + room.NumPlayers + ") || currentGame.SettingsNumPlayers(" + currentGame.SettingsNumPlayers + ") || room.Players.Count(" + room.Players.Count + ")");
        if (room.NumPlayers == currentGame.SettingsNumPlayers)
        {
            // room is full, startgame
            TimerUtil.Instance.StartCoroutine("StartGame", StartGame(DELAY_BEFORE_GAME_BEGINS_AFTER_ROOM_FULL));
        }
        else
        {
            // we are the master
            if (room.Master.IsMe())
            {
                FillRoomWithAI(room);
            }
        }
    }

    /// <summary>
    /// Undoes the count added by SendInvitation; Lobby must be set.
    /// </summary>
    void HandleInvitationDeclined(Services services, CobraRoom room, CobraBuddy buddy, string reason)
    {
        numInvitedPlayers--;
        Lobby.HandleInvitationDeclined(buddy, reason);
    }

    public void RequestContinue()
    {
        RequestContinueForPlayer(Me);
    }

    public void RequestContinueForAIPlayer(CobraPlayer player)
    {
        RequestContinueForPlayer(player);
    }

    /// <summary>
    /// Broadcasts a PlayerRequestContinue command carrying the serialized player; nothing is sent
    /// without a current room. Receiving clients count it in HandlePlayerRequestContinue.
    /// </summary>
    void RequestContinueForPlayer(CobraPlayer player)
    {
        CobraObject msg = new CobraObject();
        msg.Put("cmd", "PlayerRequestContinue");
        msg.Put("player", player.ToCobraObject());
        if (CurrentRoom != null)
        {
            BulldogAppManager.Singleton.Service.Services.Multiplayer.SendMessageToRoom(CurrentRoom, msg, true);
        }
    }

    public bool PlayerConfirmedContinue(CobraPlayer player)
    {
        return confirmedContinuePlayers.Contains(player.Id());
    }

    /// <summary>
    /// Counted once per player id, so repeated requests from one player do not advance the count.
    /// </summary>
    void HandlePlayerRequestContinue(CobraPlayer player)
    {
        UnityEngine.Debug.Log("HandlePlayerRequestContinue :: " + player);
        if (!confirmedContinuePlayers.Contains(player.Id()))
        {
            confirmedContinuePlayers.Add(player.Id());
            UnityEngine.Debug.Log("HandlePlayerRequestContinue: numConfirmedPlayers: " +
                confirmedContinuePlayers.Count + ", settingsNumPlayers: " + CurrentGame.SettingsNumPlayers + ", isMaster: " + (Me.Id() == CurrentRoom.Master.Id()));

            CheckAllPlayersConfirmedContinue();
        }
    }

    /// <summary>
    /// Only the master, once every seat has confirmed (e.g. 4 of 4), sends ContinueGame; it returns
    /// true when it did. The list is cleared so the next round counts from zero.
    /// </summary>
    public bool CheckAllPlayersConfirmedContinue()
    {
        if (confirmedContinuePlayers.Count == CurrentGame.SettingsNumPlayers && Me.Id() == CurrentRoom.Master.Id())
        {
            CobraObject msg = new CobraObject();
            msg.Put("cmd", "ContinueGame");
            if (CurrentRoom != null)
            {
                UnityEngine.Debug.Log("Sending ContinueGame because everyone accepted");
                BulldogAppManager.Singleton.Service.Services.Multiplayer.SendMessageToRoom(CurrentRoom, msg, true);
            }
            else if (Lobby != null)
            {
                Lobby.HandleRoomMessage("ContinueGame", null);
            }
            confirmedContinuePlayers.Clear();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stops the fill and close coroutines and lets the lobby react; IsPlaying goes false.
    /// </summary>
    void OnConnectionLost(Services services, string reason)
    {
        UnityEngine.Debug.Log("you left the game unintended.");
        IsPlaying = false;
        
        TimerUtil.Instance.StopCoroutine("FillRoomWithAI");
        TimerUtil.Instance.StopCoroutine("CloseRoom");

        if (Lobby != null)
        {
            Lobby.HandleConnectionLost();
        }
    }

    /// <summary>
    /// HandleRealStartInvitePlay loads the game scene and returns without forwarding.
    /// PlayerRequestContinue is counted and ContinueGame clears the confirmations, and both are
    /// still forwarded to the lobby with every other command.
    /// </summary>
    void OnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
    {
        if (data.ContainsKey("cmd"))
        {
            string command = data.GetString("cmd");
            if (command == "HandleRealStartInvitePlay")
            {
                if (Lobby != null)
                {
                    IsPlaying = true;
                    Lobby.LoadScene(currentGame.GameScene, false);
                }
                return;
            }
            else if (command == "PlayerRequestContinue")
            {
                var p = new CobraPlayer(data.GetObject("player"), services);
                HandlePlayerRequestContinue(p);
            }
            else if (command == "ContinueGame")
            {
                confirmedContinuePlayers.Clear();
            }

            if (Lobby != null)
            {
                Lobby.HandleRoomMessage(command, data);
            }
        }
    }

    void HandleError(Services services, int errorCode, string errorMessage)
    {
        UnityEngine.Debug.Log("Quickplay failed:" + errorCode + ": " + errorMessage);
    }

    /// <summary>
    /// Resets per-game state and the play type, then routes: competitions go to Tournaments
    /// (clearing the game if flagged), kiosk mode goes to Kiosk_Dashboard, anything else to
    /// Game_Dashboard.
    /// </summary>
    public void ExitGameScene()
    {
        GameData.Clear();       
        confirmedContinuePlayers.Clear();
        GamePlayType = PlayType.UNDEFINED;
        
        MonoSingleton<BackgroundManager>.Instance.StartRandomBackgroundSelection(true);
        if (CurrentCompetition != null)
        {
            if (Singleton.ClearCurrentGameOnGameEnd)
            {
                ClearCurrentGameOnGameEnd = false;
                ClearCurrentGame();
            }
            BulldogAppManager.Singleton.LoadScene("Tournaments", false);
        }
        else
        {
            if (BulldogAppManager.Singleton.KioskMode)
            {
                BulldogAppManager.Singleton.LoadScene("Kiosk_Dashboard", false);
                return;
            }
            BulldogAppManager.Singleton.LoadScene("Game_Dashboard", false);
        }
    }

    #region game entry tracking
    /// <summary>
    /// Server uuid of the current game entry, from the update callback or a room variable.
    /// </summary>
    private string gameEntryKey;
    /// <summary>
    /// Context id shared by the entries of one room.
    /// </summary>
    private string gameEntryContext;

    public void StartGameEntry(List<GameEntryUser> users, GameStateUtil gameState)
    {
        TrackGameEntry(users, gameState, true);
    }

    public void UpdateGameEntry(List<GameEntryUser> users, GameStateUtil gameState)
    {
        TrackGameEntry(users, gameState, false);
    }

	/// <summary>
	/// Runs only for invite play and quickplay. A new entry restarts the stopwatch and forgets the
	/// stored key and context; an update stops it. Every client times, but only the master sends. A
	/// new entry goes out with a null key, and an update reuses the stored key.
	/// </summary>
	private void TrackGameEntry(List<GameEntryUser> users, GameStateUtil gameState, bool newEntry)
	{
        // track game entries only for invite and quickplay
		if (GamePlayType == PlayType.INVITE_PLAY || GamePlayType == PlayType.QUICK_PLAY)
		{
            if (newEntry)
            {
                gameStopwatch.Reset();
                gameStopwatch.Start();

                gameEntryKey = null;
                gameEntryContext = null;
            }
            else
            {
                gameStopwatch.Stop();
            }
            // only track a game entry from the master-client
			if (currentRoom.Master.IsMe())
			{
				UnityEngine.Debug.Log("TrackGameEntry ::  new: " + newEntry);
				UnityEngine.Debug.Log("TrackGameEntry ::  IsOffline: " + currentRoom.IsOffline);

			    string key = null;
			    if (!newEntry)
			    {
			        key = gameEntryKey;
			        UnityEngine.Debug.Log("TrackGameEntry ::  key: " + key);
			    }
                // The new-entry branch clears gameEntryContext, so a new entry always gets a fresh
                // GUID here, while an update reuses the stored or room-supplied context.
                string context;
			    if (gameEntryContext != null)
			    {
			        context = gameEntryContext;
                    UnityEngine.Debug.Log("TrackGameEntry ::  context from room: " + context);
                }
			    else
			    {
			        context = Guid.NewGuid().ToString();
                    UnityEngine.Debug.Log("TrackGameEntry ::  context: " + context);
                }

				// we store the game entry for all players
				GameEntry gameEntry = new GameEntry();
				gameEntry.SetKey(key);
				gameEntry.SetContext(context);
				gameEntry.SetGame(CurrentGame.Theme.Key);
				gameEntry.SetPlayerCount(currentRoom.Players.Count);
				gameEntry.SetPlaymode((int) GamePlayType);
			    if (gameState != null)
			    {
			        gameEntry.SetGameState(GeneralUtil.ToLiteral(gameState.ToString()));
			    }
				if (CurrentCompetition != null)
				{
					gameEntry.SetCompetition (CurrentCompetition.Key);
				}
                UnityEngine.Debug.Log("TrackGameEntry :: playtime: " + gameStopwatch.Elapsed.TotalMilliseconds);
			    if (!newEntry)
			    {
			        // Playtime in whole milliseconds and only on updates, e.g. 90.5 seconds gives
			        // 90500.
			        gameEntry.SetPlaytime((int) gameStopwatch.Elapsed.TotalMilliseconds);
			    }
				foreach (GameEntryUser gameEntryUser in users)
				{
				    gameEntry.AddUser(gameEntryUser);
				}
                BulldogAppManager.Singleton.Service.Services.Gamification.UpdateGameEntryAsync(gameEntry, delegate(Services services, string updateGameEntryUUID)
				{
				    // Only a new entry publishes the uuid as a room variable, and the context only
				    // when the room has none yet, so other clients learn them through
				    // OnRoomVariablesUpdate.
				    if (newEntry)
				    {
				        UnityEngine.Debug.Log("TrackGameEntry ::  store key: " + updateGameEntryUUID);
				        var cobraObject = new CobraObject();
				        cobraObject.Put(ROOM_VARIABLE_GAME_ENTRY_UUID_KEY, updateGameEntryUUID);
				        BulldogAppManager.Singleton.Service.Services.Multiplayer.SetRoomVariables(currentRoom, cobraObject);

				        if (!currentRoom.ContainsVariable(ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY))
				        {
				            UnityEngine.Debug.Log("TrackGameEntry ::  store context: " + context);
				            cobraObject = new CobraObject();
				            cobraObject.Put(ROOM_VARIABLE_GAME_ENTRY_CONTEXT_KEY, context);
				            BulldogAppManager.Singleton.Service.Services.Multiplayer.SetRoomVariables(currentRoom, cobraObject);
				        }


				        gameEntryKey = updateGameEntryUUID;
				        gameEntryContext = context;
				    }
				}, delegate (Services services1, ServiceException e)
				{
					UnityEngine.Debug.LogException(e);
				});
			}
		}
	}
    #endregion

    #region catalog game
    /// <summary>
    /// Null until LoadCatalog has run.
    /// </summary>
    public List<BulldogCatalogGame> Catalog
    {
        get
        {
            return gameList;
        }
    }

    /// <summary>
    /// Writes the preference, saves it and rebuilds both lists, so FavoriteCatalog reflects the
    /// change at once.
    /// </summary>
    public void SetGameFavorite(string gameKey, bool favorite)
    {
        if (favorite)
        {
            PlayerPrefs.SetInt("favoritegame." + gameKey, 1);
        }
        else
        {
            PlayerPrefs.DeleteKey("favoritegame." + gameKey);
        }
        PlayerPrefs.Save();
        LoadCatalog();
    }

    public bool IsFavoriteGame(string gameKey)
    {
        return PlayerPrefs.HasKey("favoritegame." + gameKey);
    }

    /// <summary>
    /// Falls back to the full catalog when nothing is marked as a favorite.
    /// </summary>
    public List<BulldogCatalogGame> FavoriteCatalog
    {
        get
        {
            if (favoriteGameList.Count == 0)
            {
                return gameList;
            }
            return favoriteGameList;
        }
    }

    public void ClearCurrentGame()
    {
        this.currentGame = null;
    }
    
    /// <summary>
    /// The key is stored in PlayerPrefs even when the lookup finds nothing and currentGame becomes
    /// null.
    /// </summary>
    public void SetCurrentGameByKey(string key)
    {
        currentGame = GetGameByKey(key);
        CurrentGameKey = key;
    }

    public string CurrentGameKey
    {
        get
        {
            // Null when no key has been stored.
            return PlayerPrefs.GetString(BulldogAppManager.STORED_GAME_KEY, null);
        }
        set
        {
            PlayerPrefs.SetString(BulldogAppManager.STORED_GAME_KEY, value);
        }
    }

    /// <summary>
    /// Linear search of the loaded catalog; null for an unknown key.
    /// </summary>
    public BulldogCatalogGame GetGameByKey(string key)
    {
        foreach (BulldogCatalogGame game in gameList)
        {			
            if (game.Theme.Key == key)
            {
                return game;
            }
        }
        return null;
    }

    /// <summary>
    /// Quickplay is free for a competition user whose status is ACTIVE or UNDEFINED, and otherwise
    /// costs the theme's quickplay price. Invite play costs the invite price, and any other type
    /// costs 0.
    /// </summary>
    public int GetCurrentCost()
    {
        if (PlayType.QUICK_PLAY.Equals(GamePlayType))
        {
            UnityEngine.Debug.Log(CurrentCompetition);
            if (CurrentCompetition != null)
            {
                if (CurrentCompetition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE || CurrentCompetition.CurrentUserStatus == CobraCompetition.UserStatus.UNDEFINED)
                {
                    return 0;
                }
            }
            return currentGame.Theme.QuickplayCost;
        }
        if (PlayType.INVITE_PLAY.Equals(GamePlayType))
        {
            return currentGame.Theme.InviteplayCost;
        }
        return 0;
    }

    /// <summary>
    /// Same play type split as GetCurrentCost, without the competition exception.
    /// </summary>
    public int GetCurrentGain()
    {
        if (PlayType.QUICK_PLAY.Equals(GamePlayType))
        {
            return currentGame.Theme.QuickplayGain;
        }
        if (PlayType.INVITE_PLAY.Equals(GamePlayType))
        {
            return currentGame.Theme.InviteplayGain;
        }
        return 0;
    }

    public BulldogCatalogGame CurrentGame
    {
        get
        {
            return currentGame;
        }
    }

    #endregion // catalog game

    #region gameplay type

    public PlayType GamePlayType
    {
        get
        {
            return gamePlayType;
        }
        // Only changes the stored type; nothing else is reset.
        set
        {
            gamePlayType = value;
        }
    }

    #endregion

    #region room / invitation

    public CobraRoom CurrentRoom
    {
        get
        {
            return currentRoom;
        }
        set
        {
            currentRoom = value;
        }
    }

    public CobraInvitation2 Invitation
    {
        get
        {
            return invitation;
        }
    }
    #endregion // room / invitation

    /// <summary>
    /// Invitation waiting for the coin balance in GetCoinsSuccessHandler.
    /// </summary>
    CobraInvitation2 tempInvitation;
}
