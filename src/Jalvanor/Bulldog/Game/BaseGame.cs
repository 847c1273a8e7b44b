/*
 * Runs the shared lifecycle of a Unity card-game scene: Awake builds hidden containers and
 * per-player bookkeeping, and Start asks the theme for a deck layout. When the layout arrives,
 * GetDeckLayoutComplete has the subclass create CGManager, loads the XML configuration from
 * Resources, lays out regions, avatar and deck positions, waits for card textures, subscribes to
 * manager events and assigns players and AI. It then loads the background and reports this client
 * ready. After that, manager events drive play: readiness, shuffle, dealing, player activation and
 * a round-finished room message that scores the round and opens the score scene. The coroutines
 * and lastAction dictionaries are keyed by player Id(); the avatars and deckPositions dictionaries
 * are keyed by the layout's player-id attribute.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalvaNor.Bulldog.Game
{
    /// <summary>
    /// Subclasses supply the manager, the game state util, the AI container and the score
    /// generator, and they implement the start, deal, AI and scoring hooks. This class calls those
    /// hooks in a fixed order: CreateCardGameManager first, then AssignPlayersToRegions and
    /// AssignPlayersToAvatars once regions exist, StartGame only on the master, and CalculateScores
    /// before CalculatePlayerWinnings when a round ends.
    /// </summary>
    public abstract class BaseGame : MonoBehaviour
    {
        // Optional loader
        [SerializeField, FormerlySerializedAs("_loader")]
        protected GameObject loader;
        /// <summary>
        /// Shown and hidden together with loader. The code only touches it when loader is non-null,
        /// so it has to be assigned whenever loader is.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_loaderBackground")]
        protected GameObject loaderBackground;
        /// <summary>
        /// Target of BoardMessage. BoardMessage does nothing while this is unassigned.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_text")]
        protected LocalizedTextMeshPro text;
        /// <summary>
        /// Hidden in Start whenever it is assigned.
        /// </summary>
        [SerializeField]
        protected GameObject feedbackButton;

        /// <summary>
        /// Parent passed to LayoutGame. It stays inactive from Awake until the coroutine started by
        /// InitGameDone activates it, so the layout is never seen half built.
        /// </summary>
        protected GameObject gameContainer = null;
        /// <summary>
        /// Screen-space-camera canvas. SetPositions parents every instantiated avatar prefab to it.
        /// </summary>
        protected GameObject avatarContainer = null;

        /// <summary>
        /// Seconds without a card entering a region, counted only in kiosk mode. Update adds
        /// Time.deltaTime and opens the quit prompt once the total passes 20.
        /// HandleOnCardEnterRegion and the prompt's yes button reset it to 0.
        /// </summary>
        protected float inactiveTime = 0;
        /// <summary>
        /// True while inactivity is being counted. Update sets it false when the limit is hit.
        /// While it is false, QuitGame shows the inactivity text with an auto-quit countdown, and
        /// the meanings of the yes and no buttons swap.
        /// </summary>
        private bool checkInactivity = true;

        /// <summary>
        /// Handle of the running CountdownAutoQuit, kept so that the yes button can stop it.
        /// </summary>
        private Coroutine checkCoroutine;
        /// <summary>
        /// Set true by HandleOnDealFinished so subclasses can tell that the manager reported the
        /// deal complete.
        /// </summary>
        protected bool dealIsFinished = false;

        /// <summary>
        /// Resources paths of the game and deck XML, set by subclasses. If either is empty,
        /// GetDeckLayoutComplete logs an error and stops before any config is loaded.
        /// </summary>
        protected string gameDataPath = string.Empty;
        protected string deckDataPath = string.Empty;
        /// <summary>
        /// Prefab paths passed to LoadGameConfig. An empty region or card path aborts game setup in
        /// the same way as an empty data path.
        /// </summary>
        protected string regionPrefabLocation = "CardGameEngine/Prefabs/Region";
        protected string cardPrefabLocation = "CardGameEngine/Prefabs/ClassicCard";
        /// <summary>
        /// Instantiated once for each distinct player-id that has an avatar position in the game
        /// XML.
        /// </summary>
        protected string avatarPrefabLocation = "CardGameEngine/Prefabs/BulldogUIAvatar";
        /// <summary>
        /// Set in HandleOnAllClientsAreReady. Until then HandleAIChange ignores master, pause and
        /// replacement events.
        /// </summary>
        protected bool allClientsReady = false;
        /// <summary>
        /// Region the cards are laid out in at start. It is sorted in InitGameDone and read as the
        /// deck when a shuffle finishes.
        /// </summary>
        protected string startRegion = REGION_ID_DECK;

        /// <summary>
        /// Keyed by the player-id attribute in the layout XML, not by the player's Id(). For that
        /// reason GetAvatar searches the values by the player each avatar holds.
        /// </summary>
        protected Dictionary<int, Avatar> avatars = new Dictionary<int, Avatar>();
        /// <summary>
        /// Seeded with null for each room player in Awake. Handlers only overwrite keys that
        /// already exist, so a player who joins later is never tracked.
        /// </summary>
        protected Dictionary<int, string> lastAction = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by layout player-id. GetDeckPosition reaches it through the PlayerId of the
        /// player's hand region.
        /// </summary>
        protected Dictionary<int, Vector3> deckPositions = new Dictionary<int, Vector3>();
        /// <summary>
        /// Running coroutines per player Id(). StartPlayerCoroutine indexes this directly, so the
        /// player must have been seeded in Awake or carried over by HandleOnPlayerReplaced.
        /// </summary>
        private Dictionary<int, List<Coroutine>> coroutines = new Dictionary<int, List<Coroutine>>();
        private Dictionary<CobraPlayer, string> competitions = new Dictionary<CobraPlayer, string>();
        /// <summary>
        /// Competition id per player, received when all clients are ready. While it is null,
        /// UpdateGameEntryData sends a null competition id for every player.
        /// </summary>
        private Dictionary<CobraPlayer, string> gameEntryCompetitions;

        /// <summary>
        /// Copy of the deck order taken when a shuffle finishes. ReturnAllCardsToDeck restores this
        /// order after moving every card back.
        /// </summary>
        protected List<IRegionObject> shuffleState = null;

        public abstract CardGameManager CGManager { get; }
        public abstract GameStateUtil GameStateUtil { get; }
        public abstract IAIContainer AIContainer { get; }
        public abstract IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get; }

        /// <summary>
        /// CreateCardGameManager must leave CGManager non-null, because GetDeckLayoutComplete
        /// assigns CGManager.Service right after calling it.
        /// </summary>
        protected abstract void CreateCardGameManager();
        protected abstract void AssignPlayersToRegions();
        protected abstract void AssignPlayersToAvatars();
        protected abstract void StartGame();
        protected abstract void StartDealingCards();
        protected abstract void CompleteDealIfNeeded();
        public abstract List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region);
        protected abstract void DetermineAIHandling();
        protected abstract void ActivateAIHandling(CobraPlayer player, string action, float time);
        protected abstract void CalculateScores();
        protected abstract void CalculatePlayerWinnings();

        /// <summary>
        /// Timing constants in seconds for subclasses to use.
        /// </summary>
        protected static float DELAY_BETWEEN_EACH_DEALT_REGION = 0.1f;
        protected static float DELAY_BETWEEN_EACH_DEALT_CARD = 0.1f;
        protected static float DELAY_BEFORE_DISCARDING = 1.25f;
        protected static float DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL = 1f;
        protected static float DELAY_BETWEEN_EACH_CARD_DISCARD = 0.1f;
        /// <summary>
        /// Together with the next three values, these are the endpoints GetRandomDelay interpolates
        /// between: 0.75 to 1 second with an empty hand, and 2.5 to 5 seconds with a full hand.
        /// </summary>
        protected static float DELAY_AI_MIN_NO_CARDS = 0.75f;
        protected static float DELAY_AI_MAX_NO_CARDS = 1f;
        protected static float DELAY_AI_MIN_ALL_CARDS = 2.5f;
        protected static float DELAY_AI_MAX_ALL_CARDS = 5f;
        protected static float DELAY_BEFORE_AUTO_HIDE_LAST_TRICK = 5f;
        protected static float DEFAULT_ACTION_TIME = 20f;

        /// <summary>
        /// Constants named REGION_ID are compared with a region's GetData().Id; those named
        /// REGION_NAME are compared with GetData().Name. The value "deck" also serves as the deck
        /// position type in SetPositions.
        /// </summary>
        public const string REGION_ID_DECK = "deck";
        public const string REGION_ID_TABLE = "table";
        public const string REGION_NAME_HAND = "hand";
        public const string REGION_NAME_DISCARD_PILE = "discard-pile";
        public const string REGION_NAME_LAST_TRICK = "last-trick";

        /// <summary>
        /// Key and value of the room message that ends a round. It is built in
        /// SendRoundFinishedMessageCoroutine and matched in HandleOnRoomMessage.
        /// </summary>
        public const string COMMAND = "cmd";
        public const string CMD_ROUND_FINISHED = "RoundFinished";

        public const string PLAYER_ACTION_THROW_CARD = "PLAYER_ACTION_THROW_CARD";

        //---------------------------------------------------------------------------
        // Unity engine methods
        //---------------------------------------------------------------------------
        protected virtual void Awake()
        {
            // Paired with UnregisterEvents in OnDestroy.
            GameManager.Singleton.RegisterEvents();

            // The loader stays visible until InitGameDone hides it.
            if (loader != null)
            {
                loader.SetActive(true);
                loaderBackground.SetActive(true);
            }

            gameContainer = new GameObject("GameContainer");
            gameContainer.transform.localPosition = Vector3.zero;
            //hide it, until everything is setup
            gameContainer.SetActive(false);

            // Avatars sit on a screen-space-camera canvas. The container's z of -5 and the canvas
            // plane distance of 6 decide how far in front of the camera they render relative to
            // the cards.
            avatarContainer = new GameObject("AvatarContainer");
            avatarContainer.transform.localPosition = new Vector3(0, 0, -5);
            Canvas avatarCanvas = avatarContainer.AddComponent<Canvas>();
            avatarCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            //If render mode is set to ScreenSpaceCamera, you need to define the Camera.
            avatarCanvas.worldCamera = Camera.main;
            avatarCanvas.planeDistance = 6;
            // Adds the extra vertex channels so UI shaders that read them receive data.
            avatarCanvas.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.Tangent;

            UnityEngine.UI.CanvasScaler avatarCanvasScaler = avatarContainer.AddComponent<UnityEngine.UI.CanvasScaler>();
            avatarCanvasScaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            avatarCanvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With ScaleWithScreenSize, avatar positions given in 1024 by 768 reference pixels
            // scale with the real screen, matching width or height.
            avatarCanvasScaler.referenceResolution = new Vector2(1024, 768);
            avatarCanvasScaler.referencePixelsPerUnit = 100;

            // The raycaster lets the avatars receive UI pointer events.
            UnityEngine.UI.GraphicRaycaster avatarGraphicRaycaster = avatarContainer.AddComponent<UnityEngine.UI.GraphicRaycaster>();

            // Dictionary.Add throws on a repeated Id(), so each room player must have a unique
            // Id() here.
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                coroutines.Add(player.Id(), new List<Coroutine>());
                lastAction.Add(player.Id(), null);
            }
        }

        protected virtual void Start()
        {
            //this prevents the screen from going to sleep (for powerplay)
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            
            //Log game view to analytics
            AnalyticsUtil.TrackView(Application.loadedLevelName);

            //Log game event to analytics
            if (GameManager.Singleton.CurrentGame != null)
            {
                // The competition key is added to the event only when a competition is active.
                if (GameManager.Singleton.CurrentCompetition != null)
                {
                    AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, GameManager.Singleton.CurrentCompetition.Key);
                }
                else
                {
                    AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene);
                }
            }
            else
            {
                AnalyticsUtil.TrackEvent("Game", Application.loadedLevelName);
            }

            // The layout arrives asynchronously. On success GetDeckLayoutComplete runs as a
            // coroutine; a failure goes to OnGameCreationError, which stops the game and offers to
            // leave the scene.
            ThemeManager.Singleton.ActiveTheme.GetGame(GameManager.Singleton.CurrentGame.Theme.Key).GetDeckLayout(
                    (XmlDocument doc) =>
                    {
                        StartCoroutine(GetDeckLayoutComplete(doc));
                    },
                    OnGameCreationError);

            if (feedbackButton != null)
            {
                feedbackButton.SetActive(false);
            }
        }

        /// <summary>
        /// Resources.Load returns null for a missing asset and the `as` cast returns null for a
        /// non-text asset. In either case reading asset.text throws, and the exception is not
        /// caught here.
        /// </summary>
        private XmlDocument LoadXml(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;
            XmlDocument document = new XmlDocument();
            document.LoadXml(asset.text);
            return document;
        }

        /// <summary>
        /// Setup order matters: points are initialised, the manager is created and configured,
        /// regions are laid out, textures are awaited, events are subscribed, players are assigned,
        /// and only after the background loads is the client marked ready.
        /// </summary>
        private IEnumerator GetDeckLayoutComplete(XmlDocument deckLayout)
        {
            // PrepareGameData sets this theme key at the end of a round. Its presence therefore
            // means a round of this theme has already been played, so points continue with
            // StartNextRound instead of being reset by StartNewGame.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                GameManager.Singleton.PointManager.StartNextRound(GameManager.Singleton.CurrentRoom);
            }
            else
            {
                GameManager.Singleton.PointManager.StartNewGame(GameManager.Singleton.CurrentRoom);
            }

            CreateCardGameManager();
            CGManager.Service = BulldogAppManager.Singleton.Service;
            CGManager.Room = GameManager.Singleton.CurrentRoom;

            // yield break ends setup here, leaving the loader on screen and the game container
            // hidden.
            if (string.IsNullOrEmpty(gameDataPath) || string.IsNullOrEmpty(deckDataPath) || string.IsNullOrEmpty(regionPrefabLocation) || string.IsNullOrEmpty(cardPrefabLocation))
            {
                DebugConsole.LogError("Unable to start game because not all parameters are setup correctly.");
                yield break;
            }

            XmlDocument gameData = LoadXml(gameDataPath);
            XmlDocument deckData = LoadXml(deckDataPath);

            // LoadGameConfig must run before ApplyPreLayout and LayoutGame, because those work on
            // the regions the config creates.
            CGManager.LoadGameConfig(gameData, deckData, deckLayout, regionPrefabLocation, cardPrefabLocation);
            ApplyPreLayout();
            CGManager.LayoutGame(gameContainer, startRegion, BulldogAppManager.TARGET_HEIGHT);

            // LayoutExtra reads avatar and deck positions from the same game XML. It runs after
            // LayoutGame, so CGManager.Game already carries the reference size.
            LayoutExtra(gameData);
            ApplyPostLayout();

            // Checks once per frame until every card texture has loaded.
            while (!CGManager.AllCardTexturesLoaded)
            {
                yield return null;
            }

            //signal our subclasses to continue subscribing to event handlers
            SubscribeToEventHandlers();

            //important! our subclasses should know which player control which region
            AssignPlayersToRegions();
            // Avatars must exist before this call; SetPositions created them during LayoutExtra.
            AssignPlayersToAvatars();

            //setup ai
            AssignAIToPlayers();

            //we need to show the background after loading, but we use the same method to lock it on the home card. so stop random
            Jalvanor.Thylacine.Commons.Util.MonoSingleton<BackgroundManager>.Instance.StopRandomBackgroundSelection();
            // Ready notification is deferred until the background texture has arrived, so other
            // clients only see this client ready once its board is shown.
            ThemeManager.Singleton.ActiveTheme.GetGame(GameManager.Singleton.CurrentGame.Theme.Key).GetGameBackground(
                    tex =>
                    {
                        // Shows the game background, passing 0 as the second argument.
                        Jalvanor.Thylacine.Commons.Util.MonoSingleton<BackgroundManager>.Instance.SelectBackground(tex, 0);
                        InitGameDone();
                        CGManager.NotifyClientIsReady(GameManager.Singleton.CurrentCompetition);
                    },
                    OnGameCreationError);
        }

        // Do some UI stuff before the layout is applied. Called after the layout is loaded and before the layout is shown
        protected virtual void ApplyPreLayout()
        {

        }

        // Do some UI stuff after the layout is applied. Called after the layout is loaded and before the layout is shown
        protected virtual void ApplyPostLayout()
        { }

        /// <summary>
        /// Shared failure path for the layout and background requests. It stops the game, and only
        /// the OK button leaves the scene.
        /// </summary>
        private void OnGameCreationError(string error)
        {
            DebugConsole.LogError(error);
            GameManager.Singleton.StopGame();

            UIAlertView.Singleton.Clear();
            UIAlertView.Singleton.SetText("game.create.failed");

            UIAlertView.Singleton.SetPrimaryButton("general.popup.ok", () =>
            {
                AudioManager.Instance.ChannelInterface.Play("Sounds/general/button_click");
                GameManager.Singleton.ExitGameScene();
            });
            UIAlertView.Singleton.Show();
        }

        //event subscriptions
        protected virtual void SubscribeToEventHandlers()
        {
            // Every subscription here has a matching removal in UnsubscribeToEventHandlers; keep
            // the two lists in step when adding handlers.
            CGManager.OnAllClientsAreReady += HandleOnAllClientsAreReady;
            CGManager.OnDealerChanged += HandleOnDealerChanged;
            CGManager.OnCardEnterRegion += HandleOnCardEnterRegion;
            CGManager.OnCardExitRegion += HandleOnCardExitRegion;
            CGManager.OnCardHandlingSound += HandleOnCardHandlingSound;
            CGManager.OnConnectionLost += HandleOnConnectionLost;
            CGManager.OnDealFinished += HandleOnDealFinished;
            CGManager.OnMasterChanged += HandleOnMasterChanged;
            CGManager.OnPlayerActivated += HandleOnPlayerActivated;
            CGManager.OnPlayerActivatedWithAction += HandleOnPlayerActivatedWithAction;
            CGManager.OnPlayerDeactivated += HandleOnPlayerDeactivated;
            CGManager.OnPlayerPaused += HandleOnPlayerPaused;
            CGManager.OnPlayerReplaced += HandleOnPlayerReplaced;
            CGManager.OnRequestCardMoveToRegion += HandleOnRequestCardMoveToRegion;
            CGManager.OnRoomMessage += HandleOnRoomMessage;
            CGManager.OnShuffleFinished += HandleOnShuffleFinished;
        }

        /// <summary>
        /// The deck moves to the new dealer's deck position before the dealer icon is shown.
        /// </summary>
        protected virtual void HandleOnDealerChanged(CobraPlayer dealer)
        {
            DebugConsole.Log("HandleOnDealerChanged: " + dealer);
            RepositionDeck(dealer);
            ShowDealerIcon();
        }

        /// <summary>
        /// Called from OnDestroy before the manager's GameObject is destroyed.
        /// </summary>
        protected virtual void UnsubscribeToEventHandlers()
        {
            CGManager.OnAllClientsAreReady -= HandleOnAllClientsAreReady;
            CGManager.OnDealerChanged -= HandleOnDealerChanged;
            CGManager.OnCardEnterRegion -= HandleOnCardEnterRegion;
            CGManager.OnCardExitRegion -= HandleOnCardExitRegion;
            CGManager.OnCardHandlingSound -= HandleOnCardHandlingSound;
            CGManager.OnConnectionLost -= HandleOnConnectionLost;
            CGManager.OnDealFinished -= HandleOnDealFinished;
            CGManager.OnMasterChanged -= HandleOnMasterChanged;
            CGManager.OnPlayerActivated -= HandleOnPlayerActivated;
            CGManager.OnPlayerActivatedWithAction -= HandleOnPlayerActivatedWithAction;
            CGManager.OnPlayerDeactivated -= HandleOnPlayerDeactivated;
            CGManager.OnPlayerPaused -= HandleOnPlayerPaused;
            CGManager.OnPlayerReplaced -= HandleOnPlayerReplaced;
            CGManager.OnRequestCardMoveToRegion -= HandleOnRequestCardMoveToRegion;
            CGManager.OnRoomMessage -= HandleOnRoomMessage;
            CGManager.OnShuffleFinished -= HandleOnShuffleFinished;
        }

        /// <summary>
        /// AI is only set up when the subclass provides an AIContainer.
        /// </summary>
        protected virtual void AssignAIToPlayers()
        {
            if (AIContainer != null)
            {
                AIContainer.AssignPlayers(CGManager.Room.Players);
            }
        }

        //called after the game is loaded an shown
        protected virtual void InitGameDone()
        {
            //Hide loader
            if (loader != null)
            {
                loader.SetActive(false);
                loaderBackground.SetActive(false);
            }

            // Layout the game
            CGManager.GetRegion(startRegion).SortAndLayout();

            // Cleared by HandleOnAllClientsAreReady. The start region is sorted and laid out
            // first, while the container is still hidden.
            BoardMessage("game.waitingforplayers");

            // Showing the container and avatars is moved into a coroutine so it happens on a later
            // frame instead of inside this call.
            StartCoroutine(WaitForNothingBecauseTheBackgroundIsAlsoWaitingForNothing());
        }

        private IEnumerator WaitForNothingBecauseTheBackgroundIsAlsoWaitingForNothing()
        {
            yield return new WaitForSeconds(0f);
            // Show the gameContainer
            gameContainer.SetActive(true);
            ShowAllAvaters();
        }

        /// <summary>
        /// Every client pays for the game and records the competitions. UpdateGameEntryData acts
        /// only on the master, and only the master calls StartGame; the other clients wait for
        /// manager events.
        /// </summary>
        protected virtual void HandleOnAllClientsAreReady(Dictionary<CobraPlayer, string> competitions)
        {
            ClearBoardMessage();

            allClientsReady = true;
            gameEntryCompetitions = competitions;

            GameManager.Singleton.PayCurrentGame();

            UpdateGameEntryData(GameEntryUser.STARTED);

            if (CGManager.IsMaster)
            {
                StartGame();
            }
        }

        /// <summary>
        /// The AI is reset and handed the shuffled deck, and the deck order is copied, before
        /// dealing starts on the next frame.
        /// </summary>
        protected virtual void HandleOnShuffleFinished()
        {
            IRegion deckRegion = CGManager.GetRegion(startRegion);

            if (AIContainer != null)
            {
                AIContainer.ResetAI();
                AIContainer.SetDeck(deckRegion.GetRegionObjectList());
            }

            // A new list is made so later card moves out of the deck region do not change the
            // saved order.
            shuffleState = new List<IRegionObject>(deckRegion.GetRegionObjectList());

            StartCoroutine(StartDealingCardsButWaitForFrame());
        }

        private IEnumerator StartDealingCardsButWaitForFrame()
        {
            yield return null;
            StartDealingCards();
        }

        /// <summary>
        /// Any deal still running is completed first, so no card is still moving when every card is
        /// sent back to the deck. The saved shuffle order is then applied to the deck region.
        /// </summary>
        protected void ReturnAllCardsToDeck()
        {
            CGManager.CompleteCurrentDeal();
            IRegion deckRegion = CGManager.GetRegion(REGION_ID_DECK);
            CGManager.MoveAllCardsToRegion(deckRegion);

            if (shuffleState != null)
            {
                deckRegion.__SetRegionObjectList(shuffleState);
            }
        }

        protected virtual void HandleOnDealFinished(IRegion fromRegion)
        {
            dealIsFinished = true;
        }

        /// <summary>
        /// Only the table region accepts requests; every other region returns false. A card is
        /// refused when its owner already has a card on the table. Otherwise it is allowed only if
        /// exactly one card returned by GetPossibleCardsToPlay has the same data Id.
        /// </summary>
        protected virtual bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            //make sure we don't allow regions to dump cards on the table all at once
            if (region.GetData().Id == REGION_ID_TABLE)
            {
                // Counts table cards owned by the same owner as the requested card. For example,
                // one card already played by that owner gives a count of 1, so the request is
                // refused.
                int count = region.GetRegionObjectList().Count(value => value.GetOwner().Id() == card.GetOwner().Id());
                if (count > 0)
                {
                    DebugConsole.LogWarning("HandleOnRequestCardMoveToRegion: player already has card on table");
                    return false;
                }
                bool allowed = GetPossibleCardsToPlay(player, region).Count(value => value.GetData().Id == card.GetData().Id) == 1;
                if (!allowed)
                {
                    DebugConsole.LogWarning("Invalid card move request to table, card: " + card.GetData().Id);
                }
                return allowed;
            }
            return false;
        }

        /// <summary>
        /// Cards entering a hand take that hand's player as owner. The table check and ShowCards
        /// rely on this owner.
        /// </summary>
        protected virtual void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            string name = region.GetData().Name;

            if (name == REGION_NAME_HAND)
            {
                obj.SetOwner(region.GetPlayer());
            }

            // Any card entering any region counts as activity in kiosk mode.
            if (BulldogAppManager.Singleton.KioskMode)
            {
                inactiveTime = 0;
            }
        }

        protected virtual void HandleOnCardExitRegion(IRegion region, IRegionObject obj)
        {

        }

        /// <summary>
        /// A master change reruns the AI decision, which takes effect only once all clients are
        /// ready.
        /// </summary>
        protected virtual void HandleOnMasterChanged(Services services, CobraRoom room, CobraPlayer master)
        {
            DebugConsole.Log("HandleOnMasterChanged::" + master);

            HandleAIChange();
        }

        /// <summary>
        /// Tells the room that the player took a break or resumed, then reruns the AI decision.
        /// </summary>
        protected virtual void HandleOnPlayerPaused(Services services, CobraPlayer player, bool pauseStatus)
        {
            if (pauseStatus)
            {
                QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.quickchat.break");
            }
            else
            {
                QuickChat.Instance.Send(player, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.quickchat.resume");
            }

            HandleAIChange();
        }

        /// <summary>
        /// The new player takes over the old player's avatar, coroutine list and last action under
        /// the new Id(), so later lookups by the new player find them.
        /// </summary>
        protected virtual void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            Avatar avatar = GetAvatar(oldPlayer);
            if (avatar != null)
            {
                avatar.SetPlayer(newPlayer);
            }

            if (coroutines.ContainsKey(oldPlayer.Id()))
            {
                List<Coroutine> playerCoroutines = coroutines[oldPlayer.Id()];
                coroutines.Remove(oldPlayer.Id());
                coroutines.Add(newPlayer.Id(), playerCoroutines);
            }

            if (lastAction.ContainsKey(oldPlayer.Id()))
            {
                string playerAction = lastAction[oldPlayer.Id()];
                lastAction.Remove(oldPlayer.Id());
                lastAction.Add(newPlayer.Id(), playerAction);
            }

            //replace in AI and GameStateUtil
            if (AIContainer != null) AIContainer.PlayerReplaced(newPlayer, oldPlayer);
            if (GameStateUtil != null) GameStateUtil.PlayerReplaced(newPlayer, oldPlayer);

            HandleAIChange();
        }

        /// <summary>
        /// Before all clients are ready this does nothing. Afterwards it stops every player's
        /// tracked coroutines and lets the subclass choose AI handling again.
        /// </summary>
        private void HandleAIChange()
        {
            if (allClientsReady)
            {
                DeactivateAIHandling();
                DetermineAIHandling();
            }
        }

        /// <summary>
        /// Stops the coroutines of every player and empties each list. The dictionary keys stay in
        /// place for later StartPlayerCoroutine calls.
        /// </summary>
        protected virtual void DeactivateAIHandling()
        {
            foreach (List<Coroutine> list in coroutines.Values)
            {
                foreach (Coroutine co in list)
                {
                    StopCoroutine(co);
                }
                list.Clear();
            }
        }

        /// <summary>
        /// Starts the avatar spin for 60. Only the local player gets the turn sound and chat
        /// message, with a null action and a time of 0.
        /// </summary>
        protected virtual void HandleOnPlayerActivated(CobraPlayer player)
        {
            Avatar avatar = GetAvatar(player);
            avatar.StartSpinning(60f);

            if (player.IsMe())
            {
                GotActivated(player, null, 0f);
            }
        }

        /// <summary>
        /// Single-player and invite games spin the avatar; other games show a countdown of the
        /// given time, passing 5 as the second argument for the local player and 0 for everyone
        /// else.
        /// </summary>
        protected virtual void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            Avatar avatar = GetAvatar(player);
            if (GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER || GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY)
            {
                avatar.StartSpinning(60f);
            }
            else if (player.IsMe())
            {
                avatar.CountDown(time, 5);
            }
            else
            {
                avatar.CountDown(time, 0);
            }

            // Store player last action
            if (lastAction.ContainsKey(player.Id()))
            {
                lastAction[player.Id()] = action;
            }

            // Called for every activated player, human or AI; the subclass decides whether AI
            // should act.
            ActivateAIHandling(player, action, time);

            if (player.IsMe())
            {
                GotActivated(player, action, time);
            }
        }

        /// <summary>
        /// Plays the turn sound and sends an automated chat message as the local player.
        /// </summary>
        protected virtual void GotActivated(CobraPlayer player, string action, float time)
        {
            AudioManager.Instance.ChannelGameInterface.Play("Sounds/game/your_turn");
            QuickChat.Instance.Send(GameManager.Singleton.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
        }

        /// <summary>
        /// Stops and clears only this player's coroutines and clears their last action. The local
        /// player also gets GotDeactivated.
        /// </summary>
        protected virtual void HandleOnPlayerDeactivated(CobraPlayer player)
        {
            Avatar avatar = GetAvatar(player);
            avatar.SetSelected(false);

            if (coroutines.ContainsKey(player.Id()))
            {
                foreach (Coroutine co in coroutines[player.Id()])
                {
                    StopCoroutine(co);
                }
                coroutines[player.Id()].Clear();
            }

            if (lastAction.ContainsKey(player.Id()))
            {
                lastAction[player.Id()] = null;
            }

            if (player.IsMe())
            {
                GotDeactivated();
            }
        }

        protected virtual void GotDeactivated()
        {

        }

        /// <summary>
        /// The return button stops the game before leaving the scene.
        /// </summary>
        protected virtual void HandleOnConnectionLost(Services services, string reason)
        {
            UIAlertView.Singleton.Clear();
            UIAlertView.Singleton.SetText("game.unexcpectedconnectionlost");
            UIAlertView.Singleton.SetPrimaryButton("general.popup.return", () =>
            {
                GameManager.Singleton.StopGame();
                GameManager.Singleton.ExitGameScene();
            });
            UIAlertView.Singleton.Show();
        }

        /// <summary>
        /// Only CMD_ROUND_FINISHED is acted on; other commands are ignored. Any exception is logged
        /// instead of leaving the handler.
        /// </summary>
        protected virtual void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
        {
            try
            {
                if (data.ContainsKey(COMMAND))
                {
                    string cmd = data.GetString(COMMAND);
                    switch (cmd)
                    {
                        case CMD_ROUND_FINISHED:
                            HandleRoundFinished();
                            break;
                    }
                }
                else
                {
                    DebugConsole.Log("HandleOnRoomMessage::NoCommandFound");
                }
            }
            catch (Exception e)
            {
                DebugConsole.LogException(e);
            }
        }

        /// <summary>
        /// Can be called on any client, but the coroutine sends only when this client is master,
        /// after waiting 1.2 seconds.
        /// </summary>
        protected void SendRoundFinishedMessage()
        {
            DebugConsole.Log("should SendRoundFinishedMessage");
            StartCoroutine(SendRoundFinishedMessageCoroutine());
        }

        private IEnumerator SendRoundFinishedMessageCoroutine()
        {
            if (CGManager.IsMaster)
            {
                yield return new WaitForSeconds(1.2f);
                // set round finished for all players
                DebugConsole.Log("did SendRoundFinishedMessage");
                CobraObject data = new CobraObject();
                data.Put(COMMAND, CMD_ROUND_FINISHED);
                CGManager.SendRoomMessage(data, true);
            }
        }

        /// <summary>
        /// Scores and winnings are calculated before PrepareGameData, because the score screen and
        /// game entry values are read from the updated points.
        /// </summary>
        protected virtual void HandleRoundFinished()
        {
            DebugConsole.Log("HandleRoundFinished");
            CalculateScores();
            CalculatePlayerWinnings();

            PrepareGameData();
            UpdateGameEntryData(GameEntryUser.FINISHED);

            if (CGManager.Room != null && CGManager.Room.ContainsVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY))
            {
                // Stores the room's game entry key so the feedback screen can refer to this game.
                SendFeedback.GameEntryKey = GameManager.Singleton.CurrentRoom.GetStringVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
            }

            LoadScoreScene();
        }

        protected virtual void LoadScoreScene()
        {
            BulldogAppManager.Singleton.LoadScene("Game_Score", false);
        }

        /// <summary>
        /// The theme flag makes the next game of this theme continue points. The score screen info
        /// is built by the subclass's generator from the current state.
        /// </summary>
        protected virtual void PrepareGameData()
        {
            GameManager.Singleton.GameData[GameManager.Singleton.CurrentGame.Theme.Key] = true;
            GameManager.Singleton.GameData["GameScore.ScreenInfo"] = ScoreScreenInfoGenerater.Generate(this);
        }

        /// <summary>
        /// Each player becomes a one-member team, ordered by total points: ascending, then reversed
        /// when highToLow is true.
        /// </summary>
        public class ScoreScreenInfoGeneraterSortedNoTeams : IScoreScreenInfoGenerater
        {
            private bool reversed = true;
            public ScoreScreenInfoGeneraterSortedNoTeams(bool highToLow)
            {
                this.reversed = highToLow;
            }

            public GameScore.ScreenInfo Generate(BaseGame game)
            {
                int value2 = game.GetGameEntryDataValue2(game.CGManager.Me);
                GameScore.ScreenInfo info = new GameScore.ScreenInfo(value2)
                {
                    showTotal = true
                };

                List<CobraPlayer> players = new List<CobraPlayer>(game.CGManager.Room.Players);
                // Example: totals of 10, 30 and 20 sort to 10, 20, 30, and reversal gives 30, 20,
                // 10. List.Sort is not stable, so players with equal points may appear in any
                // order.
                players.Sort((p1, p2) => GameManager.Singleton.PointManager.GetPoints(p1).CompareTo(GameManager.Singleton.PointManager.GetPoints(p2)));
                if (reversed)
                {
                    players.Reverse();
                }

                foreach (CobraPlayer player in players)
                {
                    GameScore.TeamInfo teamInfo = new GameScore.TeamInfo
                    {
                        line1 = GameManager.Singleton.PointManager.GetPointsLastRound(player).ToString(),
                        total1 = GameManager.Singleton.PointManager.GetPoints(player).ToString()
                    };
                    teamInfo.members.Add(new GameScore.MemberInfo { player = player });
                    info.teams.Add(teamInfo);
                }
                return info;
            }
        }

        /// <summary>
        /// Builds one entry per team in CGManager.TeamList. The team's numbers come from its first
        /// member, while each member also gets their own total.
        /// </summary>
        public class ScoreScreenInfoGeneraterTeamsSimple : IScoreScreenInfoGenerater
        {
            /// <summary>
            /// The parameterless constructor turns on both the shared total and the team titles.
            /// </summary>
            public ScoreScreenInfoGeneraterTeamsSimple() : this(true, true)
            {

            }

            private bool sharedTotal = true;
            private bool teamNames = true;

            public ScoreScreenInfoGeneraterTeamsSimple(bool sharedTotal, bool teamNames)
            {
                this.sharedTotal = sharedTotal;
                this.teamNames = teamNames;
            }

            public GameScore.ScreenInfo Generate(BaseGame game)
            {
                int value2 = game.GetGameEntryDataValue2(game.CGManager.Me);
                GameScore.ScreenInfo info = new GameScore.ScreenInfo(value2)
                {
                    showTotal = true
                };

                foreach (Team team in game.CGManager.TeamList)
                {
                    // The local player's team is inserted at index 0; the others keep their
                    // TeamList order after it.
                    bool usToUs = team.Contains(game.CGManager.Me);
                    GameScore.TeamInfo teamInfo = new GameScore.TeamInfo
                    {
                        sharedTotal = sharedTotal,
                        line1 = GameManager.Singleton.PointManager.GetPointsLastRound(team.MemberList[0].Player).ToString(),
                        total1 = GameManager.Singleton.PointManager.GetPoints(team.MemberList[0].Player).ToString()
                    };
                    if (teamNames)
                    {
                        // The title is a localisation key: "us" for the local player's team,
                        // "them" for any other.
                        teamInfo.title = !usToUs ? "game.scorescreen.them" : "game.scorescreen.us";
                    }
                    foreach (TeamMember member in team.MemberList)
                    {
                        GameScore.MemberInfo memberInfo = new GameScore.MemberInfo();
                        memberInfo.player = member.Player;
                        memberInfo.total1 = GameManager.Singleton.PointManager.GetPoints(member.Player).ToString();
                        teamInfo.members.Add(memberInfo);
                    }
                    if (usToUs)
                    {
                        info.teams.Insert(0, teamInfo);
                    }
                    else
                    {
                        info.teams.Add(teamInfo);
                    }
                }
                return info;
            }
        }

        public interface IScoreScreenInfoGenerater
        {
            GameScore.ScreenInfo Generate(BaseGame g);
        }

        /// <summary>
        /// Handlers are removed before the manager's GameObject is destroyed. The sleep timeout
        /// goes back to the system setting that Start overrode.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (CGManager != null)
            {
                UnsubscribeToEventHandlers();
                Destroy(CGManager.gameObject);
            }

            //Reset sleeptimeout, so that the ipad returns to normal
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            GameManager.Singleton.UnregisterEvents();
        }

        /// <summary>
        /// When the app resumes during a deal with more than one real player, the subclass may
        /// finish the deal that went on while this client was paused.
        /// </summary>
        protected virtual void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                GameManager.Singleton.PauseGame();
            }
            else
            {
                GameManager.Singleton.UnPauseGame();

                if (CGManager != null && CGManager.IsDealing && CGManager.Room.NumRealPlayers > 1)
                {
                    CompleteDealIfNeeded();
                }
            }
        }

        /// <summary>
        /// The abandon update is wrapped so a failure there still lets the manager handle the quit
        /// and the game stop.
        /// </summary>
        private void OnApplicationQuit()
        {
            try
            {
                UpdateGameEntryData(GameEntryUser.ABANDONED);
            }
            catch (Exception e)
            {
                DebugConsole.Log("try UpdateGameEntryData failed: " + e);
            }
            CGManager.HandleApplicationQuit();
            GameManager.Singleton.StopGame();
        }

        /// <summary>
        /// Only the master reports. AI players are skipped, and each human gets the competition id
        /// recorded for them, if any. STARTED creates the entry without values; every other status
        /// sends value1 and value2 through UpdateGameEntry.
        /// </summary>
        protected void UpdateGameEntryData(int status)
        {
            if (CGManager.IsMaster)
            {
                List<GameEntryUser> gameEntryUsers = new List<GameEntryUser>();

                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    if (!player.IsAI())
                    {
                        string usersCompetitionId = null;
                        if (gameEntryCompetitions != null && gameEntryCompetitions.ContainsKey(player))
                        {
                            usersCompetitionId = gameEntryCompetitions[player];
                        }

                        GameEntryUser user = new GameEntryUser(player.User, usersCompetitionId);
                        user.SetStatus(status);

                        if (status != GameEntryUser.STARTED)
                        {
                            user.SetValue1(GetGameEntryDataValue1(player));
                            user.SetValue2(GetGameEntryDataValue2(player));
                        }

                        gameEntryUsers.Add(user);
                    }
                }

                if (status == GameEntryUser.STARTED)
                {
                    GameManager.Singleton.StartGameEntry(gameEntryUsers, GameStateUtil);
                }
                else
                {
                    GameManager.Singleton.UpdateGameEntry(gameEntryUsers, GameStateUtil);
                }
            }
        }

        /// <summary>
        /// Both values default to the player's points from the last round; subclasses override
        /// either one.
        /// </summary>
        public virtual int GetGameEntryDataValue1(CobraPlayer player)
        {
            return GameManager.Singleton.PointManager.GetPointsLastRound(player);
        }

        public virtual int GetGameEntryDataValue2(CobraPlayer player)
        {
            return GameManager.Singleton.PointManager.GetPointsLastRound(player);
        }

        /// <summary>
        /// Linear search over the avatars. Returns null when no avatar holds this player, for
        /// example a player with no avatar position in the XML.
        /// </summary>
        protected Avatar GetAvatar(CobraPlayer player)
        {
            foreach (Avatar avatar in avatars.Values)
            {
                if (avatar.GetPlayer() != null && avatar.GetPlayer().Id() == player.Id())
                {
                    return avatar;
                }
            }
            return null;
        }

        /// <summary>
        /// Players without an avatar are skipped.
        /// </summary>
        protected void ShowAllAvaters()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                Avatar avatar = GetAvatar(player);
                if (avatar != null)
                {
                    avatar.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Only deselects the avatar; it stays visible.
        /// </summary>
        protected void DisableAvatar(CobraPlayer player)
        {
            Avatar avatar = GetAvatar(player);
            if (avatar != null)
            {
                avatar.SetSelected(false);
            }
        }

        protected void DisableAllAvatars()
        {
            foreach (Avatar avatar in avatars.Values)
            {
                avatar.SetSelected(false);
            }
        }

        /// <summary>
        /// Reads the first positions element of the game XML. With none, the indexer returns null
        /// and nothing is positioned. Exceptions while parsing are logged, so setup continues
        /// without these positions.
        /// </summary>
        protected virtual void LayoutExtra(XmlDocument gameData)
        {
            DebugConsole.Log("Loading extra layout");
            try
            {
                int refWidth = CGManager.Game.ReferenceWidth;
                int refHeight = CGManager.Game.ReferenceHeight;

                XmlElement positions = (XmlElement)gameData.GetElementsByTagName("positions")[0];
                if (positions != null)
                {
                    XmlNodeList positionNodes = positions.GetElementsByTagName("position");
                    SetPositions(positionNodes, refWidth, refHeight);
                }
            }
            catch (Exception e)
            {
                DebugConsole.LogException(e);
            }
        }

        /// <summary>
        /// Types other than "avatar" and "deck" are ignored. A repeated avatar entry for the same
        /// player-id moves the existing avatar instead of creating another, and a repeated deck
        /// entry overwrites the earlier position.
        /// </summary>
        private void SetPositions(XmlNodeList positionNodes, int referenceWidth, int referenceHeight)
        {
            DebugConsole.Log("Loading positions");
            foreach (XmlElement position in positionNodes)
            {
                int playerId = XmlUtil.GetAttributeAsInt(position, "player-id");
                string type = position.GetAttribute("type");
                switch (type)
                {
                    case "avatar":
                        Avatar avatar = null;
                        if (!avatars.TryGetValue(playerId, out avatar))
                        {
                            // New avatars are parented to the avatar canvas at unit scale, with
                            // the icon hidden until ShowIcon is called.
                            avatar = ((GameObject)Instantiate(Resources.Load(avatarPrefabLocation))).GetComponent<Avatar>();
                            avatar.transform.SetParent(avatarContainer.transform);
                            avatar.transform.localScale = Vector3.one;
                            avatar.avatarView.ShowIcon = false;
                            avatars.Add(playerId, avatar);
                        }
                        avatar.transform.localPosition = ParsePosition(position, referenceWidth, referenceHeight, false);
                        ParseAvatar(avatar, position);
                        // Avatars stay hidden until ShowAllAvaters runs after setup.
                        avatar.gameObject.SetActive(false);
                        avatar.GetComponent<BulldogAvatarView>().IsGameAvatar = true;
                        break;
                    case REGION_ID_DECK:
                        // Deck positions are computed with the camera-based calculation, unlike
                        // avatars.
                        deckPositions[playerId] = ParsePosition(position, referenceWidth, referenceHeight, true);
                        break;
                }
            }
        }

        /// <summary>
        /// When _old_way is false, values are reference pixels measured from the region's edges,
        /// with the origin at the centre; top beats bottom and left beats right. Example: height
        /// 768 and top 100 give y = 384 - 100 = 284, and width 1024 with left 50 gives x = -512 +
        /// 50 = -462. Reference sizes are halved with integer division.
        /// </summary>
        private Vector3 ParsePosition(XmlElement position, int referenceWidth, int referenceHeight, bool _old_way)
        {
            Vector3 pos = new Vector3(0, 0, 0);

            int? top = XmlUtil.TryGetAttributeAsInt(position, "top");
            int? bottom = XmlUtil.TryGetAttributeAsInt(position, "bottom");
            int? left = XmlUtil.TryGetAttributeAsInt(position, "left");
            int? right = XmlUtil.TryGetAttributeAsInt(position, "right");

            if (!_old_way)
            {
                if (top != null)
                {
                    pos.y = referenceHeight / 2 - top.Value;
                }
                else if (bottom != null)
                {
                    pos.y = -(referenceHeight / 2) + bottom.Value;
                }
                if (left != null)
                {
                    pos.x = -(referenceWidth / 2) + left.Value;
                }
                else if (right != null)
                {
                    pos.x = referenceWidth / 2 - right.Value;
                }

                return pos;
            }

            // DEPRECATED
            Vector4 dataRect = GeneralUtil.GetDataRect(Camera.main.gameObject);

            // The camera-based calculation uses the data rect's y, w, x and z as the top, bottom,
            // left and right edges. With both top and bottom set, the two offsets are averaged.
            // Example: y = 5 and height 768 with top 384 translates to 1, giving y = 4.
            if (top != null && bottom != null)
            {
                float yTop = TranslatePosY(top.Value, referenceHeight);
                float yBottom = TranslatePosY(bottom.Value, referenceHeight);
                pos.y = (dataRect.y - yTop + (dataRect.w + yBottom)) / 2;
            }
            else if (top != null)
            {
                float yTop = TranslatePosY(top.Value, referenceHeight);
                pos.y = dataRect.y - yTop;
            }
            else if (bottom != null)
            {
                float yBottom = TranslatePosY(bottom.Value, referenceHeight);
                pos.y = dataRect.w + yBottom;
            }

            if (left != null && right != null)
            {
                float xLeft = TranslatePosX(left.Value, referenceWidth);
                float xRight = TranslatePosX(right.Value, referenceWidth);
                pos.x = (dataRect.x + xLeft + (dataRect.z - xRight)) / 2;
            }
            else if (left != null)
            {
                float xLeft = TranslatePosX(left.Value, referenceWidth);
                pos.x = dataRect.x + xLeft;
            }
            else if (right != null)
            {
                float xRight = TranslatePosX(right.Value, referenceWidth);
                pos.x = dataRect.z - xRight;
            }

            return pos;
        }

        /// <summary>
        /// Turns reference pixels into a fraction of the half width, scaled by the camera aspect.
        /// Example: 256 of width 1024 gives 0.5, and with aspect 1.5 gives 0.75.
        /// </summary>
        private float TranslatePosX(int value, int referenceWidth)
        {
            return ((1f * value) / (referenceWidth / 2f)) * Camera.main.aspect;
        }

        /// <summary>
        /// Same conversion for height, without the aspect: 192 of height 768 gives 0.5.
        /// </summary>
        private float TranslatePosY(int value, int referenceHeight)
        {
            return ((1f * value) / (referenceHeight / 2f));
        }

        /// <summary>
        /// Any anchor value other than the two handled leaves the avatar's anchor unchanged. Quick
        /// chat is enabled only when enableQuickChat reads true.
        /// </summary>
        private void ParseAvatar(Avatar avatar, XmlElement node)
        {
            string anchor = node.GetAttribute("anchor");
            if (anchor.Equals("upperright"))
            {
                avatar.SetAnchor(Avatar.MESSAGE_BOX_ANCHOR.UPPER_RIGHT);
            }
            else if (anchor.Equals("lowerleft"))
            {
                avatar.SetAnchor(Avatar.MESSAGE_BOX_ANCHOR.LOWER_LEFT);
            }

            if (XmlUtil.GetAttributeAsBool(node, "enableQuickChat"))
            {
                avatar.EnableQuickChat();
            }
            else
            {
                avatar.DisableQuickChat();
            }
        }

        /// <summary>
        /// Moves the deck region to the given player's deck position and recentres its cards there.
        /// </summary>
        protected void RepositionDeck(CobraPlayer player)
        {
            Vector3 pos = GetDeckPosition(player);
            IRegion deckRegion = CGManager.GetRegion(REGION_ID_DECK);
            deckRegion.Position = pos;
            CGManager.CenterCardsInRegion(deckRegion);
        }

        /// <summary>
        /// Player ids without a deck entry get Vector3.zero, because TryGetValue writes the default
        /// value.
        /// </summary>
        protected Vector3 GetDeckPosition(CobraPlayer player)
        {
            int playerId = CGManager.GetRegion(player, REGION_NAME_HAND).GetData().PlayerId;
            Vector3 pos = Vector3.zero;
            deckPositions.TryGetValue(playerId, out pos);
            return pos;
        }

        /// <summary>
        /// Chooses the prompt text. Practice games use their own text, and an inactivity timeout in
        /// kiosk mode shows the inactivity text and starts a 10-step auto-quit countdown.
        /// </summary>
        public virtual void QuitGame()
        {
            AudioManager.Instance.ChannelGameInterface.Play("Sounds/game/quit_screen_appear");
            string confirmMessage = "game.confirmquit";

            if (GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER)
            {
                confirmMessage = "game.confirmquit.practice";
            }

            if (BulldogAppManager.Singleton.KioskMode && !checkInactivity)
            {
                confirmMessage = "game.inactivity";
                checkCoroutine = StartCoroutine(CountdownAutoQuit(10));
            }

            UIAlertView.Singleton.Clear();
            UIAlertView.Singleton.SetTitle("general.quit");
            UIAlertView.Singleton.SetText(confirmMessage);
            // In inactivity mode, yes means keep playing: it resets the timer, resumes counting
            // and stops the countdown. In every other case yes quits.
            UIAlertView.Singleton.SetPrimaryButton("general.popup.yes", () =>
            {
                if (BulldogAppManager.Singleton.KioskMode)
                {
                    if (!checkInactivity)
                    {
                        inactiveTime = 0;
                        checkInactivity = true;
                        StopCoroutine(checkCoroutine);
                    }
                    else
                    {
                        ConfirmQuitGame();
                    }
                }
                else
                {
                    ConfirmQuitGame();
                }
            });
            // No only quits during the inactivity prompt; otherwise it just closes the alert.
            UIAlertView.Singleton.SetSecondaryButton("general.popup.no", () => 
            { 
                if (BulldogAppManager.Singleton.KioskMode && !checkInactivity)
                {
                    ConfirmQuitGame();
                }
            });
            UIAlertView.Singleton.Show();
        }

        /// <summary>
        /// Updates the no button once a second. Starting at 10, it shows 10 down to 0 over about 11
        /// seconds, leaves the loop at -1, then closes the alert and quits.
        /// </summary>
        private IEnumerator CountdownAutoQuit(int countDown)
        {
            while (countDown >= 0)
            {
                yield return new WaitForSeconds(1f);
                UIAlertView.Singleton.SetSecondaryButtonText(LanguageManager.Singleton.GetValue("general.popup.no") + " (" + countDown + ")");
                countDown--;
            }

            if (countDown <= 0)
            {
                UIAlertView.Singleton.Close();
                ConfirmQuitGame();
            }
        }

        /// <summary>
        /// Reports the abandon before stopping, so the master's game entry is updated while the
        /// room is still current.
        /// </summary>
        protected void ConfirmQuitGame()
        {
            UpdateGameEntryData(GameEntryUser.ABANDONED);
            GameManager.Singleton.StopGame();
            GameManager.Singleton.ExitGameScene();
        }

        /// <summary>
        /// Yes abandons and stops the game, stores the room's game entry key if there is one,
        /// restarts random backgrounds and opens the feedback scene. No has no callback.
        /// </summary>
        public void SendFeedbackClick()
        {
            UIAlertView.Singleton.Show(
                "sendfeedback.ingame",
                false,
                "general.popup.yes", () =>
                {
                    UpdateGameEntryData(GameEntryUser.ABANDONED);
                    GameManager.Singleton.StopGame();
                    SendFeedback.GoToGameDashboard = true;
                    CobraRoom room = GameManager.Singleton.CurrentRoom;

                    if (room != null && room.ContainsVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY))
                    {
                        SendFeedback.GameEntryKey = room.GetStringVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
                    }

                    BackgroundManager.Instance.StartRandomBackgroundSelection(true);
                    BulldogAppManager.Singleton.LoadScene("SendFeedback");
                },
                "general.popup.no",
                null);
        }

        /// <summary>
        /// Shows the dealer icon on the avatar of the manager's current dealer.
        /// </summary>
        public virtual void ShowDealerIcon()
        {
            ShowDealerIcon(CGManager.Dealer);
        }

        protected virtual void ShowDealerIcon(CobraPlayer player)
        {
            ShowIcon(player, "dealer");
        }

        /// <summary>
        /// Show a icon in an avatar
        /// </summary>
        /// <param name="player">The player</param>
        /// <param name="icon">The icon to show</param>
        protected virtual void ShowIcon(CobraPlayer player, Sprite icon)
        {
            // GetAvatar returns null for a player without an avatar, so callers should only pass
            // players shown on the board.
            Avatar avatar = GetAvatar(player);
            avatar.avatarView.SetIcon(icon);
        }

        /// <summary>
        /// Show a icon in an avatar
        /// </summary>
        /// <param name="player">The player</param>
        /// <param name="iconSpriteName">The name of the icon to show</param>
        protected virtual void ShowIcon(CobraPlayer player, string iconSpriteName)
        {
            // Same lookup as the sprite overload, with the icon picked by sprite name.
            Avatar avatar = GetAvatar(player);
            avatar.avatarView.SetIcon(iconSpriteName);
        }

        /// <summary>
        /// Hides the icon without clearing it.
        /// </summary>
        protected virtual void HideIcon(CobraPlayer player)
        {
            Avatar avatar = GetAvatar(player);
            avatar.avatarView.ShowIcon = false;
        }

        /// <summary>
        /// Uses the singular key only for exactly 1; 0 and every other count use the plural key.
        /// </summary>
        protected virtual void SetLabelTricks(CobraPlayer player, int tricks)
        {
            string key = "game.tricks";
            if (tricks == 1)
                key = "game.trick";
            SetLabelKey(player, key, tricks.ToString());
        }

        protected virtual void SetLabelPoints(CobraPlayer player, int points)
        {
            string key = "game.points";
            if (points == 1)
                key = "game.point";
            SetLabelKey(player, key, points.ToString());
        }

        /// <summary>
        /// Sets the avatar label to a localisation key with the given format arguments.
        /// </summary>
        protected virtual void SetLabelKey(CobraPlayer player, string key, params string[] args)
        {
            GetAvatar(player).avatarView.LabelText.SetKey(key, args);
        }

        protected virtual void HandleOnCardHandlingSound(CardHandlingSoundType type, int numCards)
        {
            if (type == CardHandlingSoundType.DEAL)
            {
                // The integer Random.Range excludes its upper bound, so this picks a suffix from 1
                // to 4. The shove and pick-up sounds pick from 1 to 3, and the discard sound from
                // 1 to 2. Other sound types play nothing.
                AudioManager.Instance.ChannelGameEngine.Play("Sounds/cardhandling/deal_cards_0" + UnityEngine.Random.Range(1, 5));
            }
            else if (type == CardHandlingSoundType.SHOVE_CARD)
            {
                AudioManager.Instance.ChannelGameEngine.Play("Sounds/cardhandling/shove_cards_0" + UnityEngine.Random.Range(1, 4));
            }
            else if (type == CardHandlingSoundType.PICK_UP_CARD)
            {
                AudioManager.Instance.ChannelGameEngine.Play("Sounds/cardhandling/take_one_card_0" + UnityEngine.Random.Range(1, 4));
            }
            else if (type == CardHandlingSoundType.DISCARD_CARDS)
            {
                AudioManager.Instance.ChannelGameEngine.Play("Sounds/cardhandling/discard_4_cards_0" + UnityEngine.Random.Range(1, 3));
            }
        }
        //---------------------------------------------------------------------------
        // Unity engine methods
        //---------------------------------------------------------------------------
        protected virtual void Update()
        {
            // In kiosk mode, 20 seconds without activity stops the counting and opens the
            // inactivity prompt.
            if (BulldogAppManager.Singleton.KioskMode)
            {
                if (checkInactivity)
                {
                    inactiveTime += Time.deltaTime;
                    if (inactiveTime > 20f)
                    {
                        checkInactivity = false;
                        QuitGame();
                    }
                }
            }

            // Escape opens the quit prompt only when no alert is already showing.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!UIAlertView.Singleton.Visible)
                {
                    QuitGame();
                }
            }

            if (loader != null)
            {
                // Spins the loader a full turn per second.
                loader.transform.Rotate(Vector3.back, 360 * Time.deltaTime);
            }

            if (GameStateUtil != null)
            {
                // The game state util is advanced once per frame when the subclass provides one.
                GameStateUtil.Update();
            }
        }

        //----------------------------------------------------------------
        // Utility methods
        //----------------------------------------------------------------
        protected Coroutine StartPlayerCoroutine(CobraPlayer player, IEnumerator coroutine)
        {
            // Tracked coroutines can be stopped by deactivation or an AI change. An Id() that was
            // never seeded makes the indexer throw.
            Coroutine co = StartCoroutine(coroutine);
            coroutines[player.Id()].Add(co);
            return co;
        }

        /// <summary>
        /// Stops the player's tracked coroutines but leaves their handles in the list.
        /// </summary>
        protected void StopPlayerCoroutines(CobraPlayer player)
        {
            foreach (Coroutine co in coroutines[player.Id()])
            {
                StopCoroutine(co);
            }
        }

        /// <summary>
        /// Returns null both for an untracked player and for a player with no current action.
        /// </summary>
        protected string GetPlayerLastAction(CobraPlayer player)
        {
            if (lastAction.ContainsKey(player.Id()))
            {
                return lastAction[player.Id()];
            }
            return null;
        }

        protected void BoardMessage(string key, params string[] args)
        {
            if (text != null)
            {
                text.SetKey(key, args);
            }
        }

        /// <summary>
        /// An empty key clears the board text.
        /// </summary>
        protected void ClearBoardMessage()
        {
            BoardMessage(string.Empty, null);
        }

        /// <summary>
        /// Moves the board message to the world origin.
        /// </summary>
        protected void CenterBoardMessage()
        {
            text.transform.position = Vector3.zero;
        }

        /// <summary>
        /// The region's last card, or null for an empty region, is the position reference.
        /// </summary>
        protected void PlayCardToRegion(IRegionObject card, IRegion toRegion)
        {
            IRegionObject posRefCard = toRegion.GetRegionObjectList().LastOrDefault();
            PlayCardToRegion(card, toRegion, posRefCard);
        }

        /// <summary>
        /// With a reference card, the new card lands within -0.2 to 0.2 of it on each axis and is
        /// clamped inside the region by half the card size. Example: x 1.0 plus 0.15 is 1.15, and a
        /// right edge of 1.2 with half width 0.1 clamps it to 1.1. Without a reference card the
        /// position is random inside the region.
        /// </summary>
        protected void PlayCardToRegion(IRegionObject card, IRegion toRegion, IRegionObject posRefCard)
        {
            Vector3 pos;
            Vector3 rot = Vector3.zero;
            float x, y;
            float margin = -0.2f;
            float rand = 0.2f;

            float cardWidthHalf = card.GetBounds().size.x / 2;
            float cardHeightHalf = card.GetBounds().size.y / 2;

            if (posRefCard != null) //just put the card next to the last one in the current region
            {
                Vector3 posRef = posRefCard.GetQueuedPosition();
                x = posRef.x + UnityEngine.Random.Range(margin, rand);
                x = Mathf.Max(x, toRegion.TopLeft.x + cardWidthHalf); //force position on the right of the left edge
                x = Mathf.Min(x, toRegion.BottomRight.x - cardWidthHalf); //force position on the left of the right edge
                y = posRef.y + UnityEngine.Random.Range(margin, rand);
                y = Mathf.Min(y, toRegion.TopLeft.y + cardHeightHalf); //force position underneath the top of the pile
                y = Mathf.Max(y, toRegion.BottomRight.y - cardHeightHalf); //force position on top of the bottom of the pile

                pos = new Vector3(x, y, toRegion.Position.z);
            }
            else //put the card in a random position within the region
            {
                x = UnityEngine.Random.Range(toRegion.TopLeft.x + cardWidthHalf, toRegion.BottomRight.x - cardWidthHalf);
                y = UnityEngine.Random.Range(toRegion.TopLeft.y - cardHeightHalf, toRegion.BottomRight.y + cardHeightHalf);

                pos = new Vector3(x, y, toRegion.Position.z);
            }

            // The integer Random.Range gives a whole-degree tilt from -35 to 34.
            rot = new Vector3(0f, 0f, UnityEngine.Random.Range(-35, 35));

            CGManager.MoveCardToRegion(card, toRegion, pos, rot);
            // The shove sound is played directly instead of waiting for a manager event.
            HandleOnCardHandlingSound(CardHandlingSoundType.SHOVE_CARD, 1);
        }

        protected CobraPlayer GetPlayerRefFromCobraObject(CobraObject data, string fieldname = "player")
        {
            // The manager updates the player from the object stored under the field name and
            // returns it.
            return CGManager.UpdateAndGetPlayer(data.GetObject(fieldname));
        }

        /// <summary>
        /// Humans get the master's time, and AI players a random delay capped by it. Example: with
        /// 20 seconds, an AI delay of 3.2 stays 3.2; with a master time of 2 it becomes 2.
        /// </summary>
        protected float GetPlayerTime(CobraPlayer player, float masterPlayerTime, int numCardsAtStart = 8)
        {
            float time = masterPlayerTime;
            if (player.IsAI())
            {
                time = GetRandomDelay(player, numCardsAtStart);
            }
            return Mathf.Min(time, masterPlayerTime);
        }

        protected float GetRandomDelay(CobraPlayer player, int totalCards)
        {
            // Both delay bounds grow with the share of cards still in hand. Example: 4 of 8 cards
            // gives 0.5, so the delay is picked between 1.625 and 3 seconds. Mathf.Lerp clamps the
            // share, so more cards than totalCards gives the full-hand range.
            int numCards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
            return UnityEngine.Random.Range(
                Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, ((float)numCards / (float)totalCards)),
                Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, ((float)numCards / (float)totalCards)));
        }

        /// <summary>
        /// Enabled cards have a white front; disabled cards are tinted gray.
        /// </summary>
        public void EnableCard(IRegionObject card, bool enable)
        {
            if (enable)
            {
                EnableCard(card);
            }
            else
            {
                DisableCard(card);
            }
        }

        public void EnableCard(IRegionObject card)
        {
            card.Enable();
            card.SetFrontColor(Color.white);
        }

        public void DisableCard(IRegionObject card)
        {
            card.Disable();
            card.SetFrontColor(Color.gray);
        }

        /// <summary>
        /// Fades the button from transparent to opaque over fadeTime seconds.
        /// </summary>
        public void FadeIn(BaseGameButton button, float fadeTime = 0.3f)
        {
            StartCoroutine(FadeCoroutine(button, fadeTime, 0f, 1f));
        }

        public void FadeOut(BaseGameButton button, float fadeTime = 0.3f)
        {
            StartCoroutine(FadeCoroutine(button, fadeTime, 1f, 0f));
        }

        /// <summary>
        /// Progress grows by the frame time divided by fadeTime. Example: 0.3 seconds at 60 frames
        /// per second adds about 0.056 per frame, so the fade lasts about 18 frames.
        /// </summary>
        private IEnumerator FadeCoroutine(BaseGameButton button, float fadeTime, float startAlpha, float endAlpha)
        {
            float progress = 0f;
            while (progress <= 1f)
            {
                float alpha = Mathf.Lerp(startAlpha, endAlpha, progress);
                button.SetAlpha(alpha);
                yield return null;
                progress += Time.deltaTime / fadeTime;
            }
        }

        /// <summary>
        /// Parses the deck XML from Resources again into the running game's deck data.
        /// </summary>
        public void ReloadDeckData()
        {
            XmlDocument deckData = LoadXml(deckDataPath);
            CGManager.Game.ParseDeckDataFromXml(deckData);
        }

        /// <summary>
        /// Console command. rawArgs[0] is the command name and is dropped. No arguments or -cur
        /// return the current master, -prev the previous one, and ? a help text. Any other argument
        /// gets the invalid-arguments message.
        /// </summary>
        public object MasterCommand(params string[] rawArgs)
        {
            List<string> args = new List<string>(rawArgs);
            args.RemoveAt(0); //remove command name from args to simplify

            if (args.Count > 0)
            {
                if (args[0].Equals("?"))
                {
                    string result = string.Empty;
                    result += "No params\tWill show the current master." + Environment.NewLine;
                    result += Environment.NewLine;
                    result += "-cur\t\t(Optional) - show current master" + Environment.NewLine;
                    result += "-prev\t\t(Optional) - show previous master" + Environment.NewLine;
                    return result;
                }
                else if (args[0].Equals("-cur"))
                {
                    return CGManager.Master;
                }
                else if (args[0].Equals("-prev"))
                {
                    return CGManager.PreviousMaster;
                }
            }
            else
            {
                return CGManager.Master;
            }

            return "Invalid arguments. For more info use \"?\"";
        }

        /// <summary>
        /// Console command. show and hide call ShowCards, ? returns usage, and a missing or unknown
        /// argument returns the invalid-arguments message.
        /// </summary>
        public object CardsCommand(params string[] rawArgs)
        {
            List<string> args = new List<string>(rawArgs);
            args.RemoveAt(0); //remove command name from args to simplify

            if (args.Count > 0)
            {
                if (args[0].Equals("?"))
                {
                    return "command\tshow|hide";
                }
                else if (args[0].Equals("show"))
                {
                    ShowCards(true);
                    return "cards shown";
                }
                else if (args[0].Equals("hide"))
                {
                    ShowCards(false);
                    return "cards hidden";
                }
            }

            return "Invalid arguments. For more info use \"?\"";
        }

        /// <summary>
        /// Only regions whose first card belongs to another player are affected. Show sorts them by
        /// suit and rank and turns every card face up; hide turns off sorting and turns them face
        /// down. The player's own regions and regions with an unowned first card are left
        /// unchanged.
        /// </summary>
        protected void ShowCards(bool show)
        {
            List<IRegion> list = CGManager.GetRegions();

            foreach (IRegion region in list)
            {
                List<IRegionObject> roList = region.GetRegionObjectList();
                if (roList.Count > 0 && roList[0].GetOwner() != null && roList[0].GetOwner().Id() != CGManager.Me.Id())
                {
                    if (show)
                    {
                        region.SetSort("suit_rank");
                    }
                    else
                    {
                        region.SetSort("no_sort");
                    }

                    foreach (IRegionObject ro in roList)
                    {
                        if (show)
                        {
                            ro.FaceUp();
                        }
                        else
                        {
                            ro.FaceDown();
                        }
                    }
                }
            }
        }
    }
}
