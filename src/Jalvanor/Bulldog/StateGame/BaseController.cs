/*
 * Runs the client side of a networked card game in a Unity scene. It builds region, card and
 * avatar views from XML resources, waits until every card view and the background have loaded,
 * then reports this client ready through the multiplayer service. Once every human player is
 * ready, it creates one actor chain per player and a GameController, and the master client sends
 * the initial state that HandleOnSetInitialState passes to the controller. Actor choices travel
 * through the service, are checked against the current state, and come back as actions that are
 * recorded in StateUtil and queued on the controller. When play completes, it scores the round,
 * writes the recorded states to a JSON file and loads the score scene, while subclasses supply the
 * model, data paths, initial state and scoring.
 */
using System.Collections;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.Region.Sort;
using UnityEngine;
using System;
using System.IO;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using System.Xml;
using JalvaNor.Cobra.Game.IO;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Service;
using JalvaNor.Cobra.Game.Manager;
using UnityEngine.UI;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Bulldog.StateGame.Controller;

namespace JalvaNor.Bulldog.StateGame
{
	/// <summary>
	/// Base for a concrete game's scene controller; it is the view info supplier given to every
	/// region and card view, and it is passed as the timer to each DelayedActor.
	/// </summary>
	public abstract class BaseController : MonoBehaviour, IViewInfoSupplier, IPlayerTimer
	{
		/// <summary>
		/// Records the game name, version, each state and action, and the end points; its ToString
		/// output is what GameFinished writes to the .json file, and it is also given to the game
		/// entry calls.
		/// </summary>
		protected StateGameGameStateUtil StateUtil;

		public GameObject avatarContainer;

		public GameObject customButtonsContainer;

		public Canvas canvas;

		public RectTransform regionVisuals;

		/// <summary>
		/// Set in Start from the scene's InteractionPanel; the InteractionPanel property returns it
		/// unless a subclass overrides that property.
		/// </summary>
		private IHumanInteraction interactionPanel;

		// Made here, so a game can register its own layouts before Start builds the regions.
		private Dictionary<string, Type> layouts = new Dictionary<string, Type>();

		/// <summary>
		/// Created in Start just before AddCustomSorts, so a subclass must register its sorts in
		/// that hook or later, not in a field initializer.
		/// </summary>
		private Dictionary<string, Type> sorts;

		/// <summary>
		/// Filled by CreateCardRegionViews; GetView searches it linearly and GameExecuteActions
		/// resets the layouting list of every entry.
		/// </summary>
		private List<CardRegionView> regionViews;

		/// <summary>
		/// Filled by CreateCardViews; its count is the deck size behind TotalCardCount and
		/// StartingHandCardsCount, and WaitForPlayerReady waits until each entry has loaded.
		/// </summary>
		private List<CardView> cardViews;

		/// <summary>
		/// Set by the background callback in ParseData; WaitForPlayerReady polls it each frame
		/// before reporting ready.
		/// </summary>
		private bool backgroundReady;

		protected StateGameService service;

		protected GameController controller;

		/// <summary>
		/// True once CreateGameActors has given the local player a human actor; StartTiming and
		/// GetRemainingTime use it to tell a local human turn from the others.
		/// </summary>
		protected bool IHaveHumanActor;

		/// <summary>
		/// When false, even the local player gets a NetworkActor.
		/// </summary>
		private bool useHumanActor = true;


		/// <summary>
		/// One avatar per player, filled by SetPositions from layout entries of type avatar;
		/// GetAvatar throws for a player with no entry.
		/// </summary>
		private Dictionary<GamePlayer, Avatar> avatars = new Dictionary<GamePlayer, Avatar>();

		/// <summary>
		/// Deck anchor per player, taken from layout entries of type deck; HandleOnDealerChanged
		/// moves the start region there.
		/// </summary>
		private Dictionary<GamePlayer, Vector3> deckPositions = new Dictionary<GamePlayer, Vector3>();

		/// <summary>
		/// Think time drawn once per AI turn by GetRemainingTime; StartTiming and StopTiming remove
		/// the entry, so the next turn draws a new one.
		/// </summary>
		private Dictionary<GamePlayer, float> aiThinkTimes = new Dictionary<GamePlayer, float>();

		/// <summary>
		/// Competition reported by each ready player; its count against the number of human players
		/// decides when play starts, and UpdateGameEntryData reads the value for each human.
		/// </summary>
		private Dictionary<GamePlayer, string> readyPlayers = new Dictionary<GamePlayer, string>();

		/// <summary>
		/// Delay ranges in seconds used by GetRandomDelay: turns with a single action, turns with
		/// several actions, and the two ends that the card-count interpolation runs between.
		/// </summary>
		protected float delayMinSingleAction = 0.75f;

		protected float delayMaxSingleAction = 2f;

		protected float delayMinMultiActions = 5f;

		protected float delayMaxMultiActions = 7.5f;

		protected float delayMinNoCards = 0.75f;

		protected float delayMaxNoCards = 1f;

		protected float delayMinAllCards = 2.5f;

		protected float delayMaxAllCards = 5f;

		#region Events

		/// <summary>
		/// Raised by LoadCompleted just before the object is activated.
		/// </summary>
		public event Action OnLoadComplete;

		/// <summary>
		/// Raised by CreateButton; listeners build the requested custom button.
		/// </summary>
		public event Action<string, Sprite> OnRequestButtonCreate;

		#endregion

		#region Properties

		/// <summary>
		/// Resource paths loaded with Resources.Load; subclasses may override them to use other
		/// prefabs.
		/// </summary>
		protected virtual string RegionPrefabLocation
		{
			get
			{
				return "CardGameEngine/Prefabs/CardRegionView";
			}
		}

		protected virtual string RegionVisualPrefabLocation
		{
			get
			{
				return "CardGameEngine/Prefabs/RegionVisual";
			}
		}

		protected virtual string CardPrefabLocation
		{
			get
			{
				return "CardGameEngine/Prefabs/CardView";
			}
		}

		protected virtual string AvatarPrefabLocation
		{
			get
			{
				return "CardGameEngine/Prefabs/BulldogUIAvatar";
			}
		}

		/// <summary>
		/// Built in ParseData from BulldogAppManager.TARGET_HEIGHT, so it stays null until the deck
		/// layout callback has run.
		/// </summary>
		public GameSizeInfo SizeInfo { get; private set; }

		public PropertyBasedData Properties { get; private set; }

		public virtual IHumanInteraction InteractionPanel
		{
			get { return interactionPanel; }
		}

		/// <summary>
		/// Null until InitGame creates the controller.
		/// </summary>
		public GameState CurrentState
		{
			get { return controller == null ? null : controller.CurrentState; }
		}

		public PointManager PointManager { get; private set; }

		public CobraRoom Room { get; private set; }

		/// <summary>
		/// Returns the shared GameManager data only when it already holds a key for the current
		/// theme, which PrepareGameData sets when a game ends. Otherwise it returns null, so Init
		/// starts a new game on the first play and the next round afterwards.
		/// </summary>
		public Dictionary<string, object> GameData
		{
			get
			{
				Dictionary<string, object> gameData = null;
				if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
				{
					gameData = GameManager.Singleton.GameData;
				}
				return gameData;
			}
		}

		/// <summary>
		/// A client with no room or no room master counts as master, so an offline game runs all
		/// master-only steps locally.
		/// </summary>
		public bool IsMaster { get { return Room == null || Room.Master == null || Room.Master.IsMe(); } }

		/// <summary>
		/// Returns null if no player is flagged as local.
		/// </summary>
		public GamePlayer Me { get { return Game.Players.Find(p => p.IsMe); } }

		public int TotalCardCount
		{
			get
			{
				return cardViews.Count;
			}
		}

		/// <summary>
		/// Uses integer division: 52 cards and 4 players give 13, and 53 cards with 4 players also
		/// give 13. With no players it throws DivideByZeroException.
		/// </summary>
		public virtual int StartingHandCardsCount
		{
			get
			{
				return this.TotalCardCount / Game.Players.Count;
			}
		}

		public bool IsQuickPlay { get { return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY; } }

		public abstract CardGame Game { get; }

		protected abstract string LayoutDataPath { get; }

		protected abstract string DeckDataPath { get; }

		protected abstract string GameName { get; }

		protected abstract string GameVersion { get; }

		protected abstract CardRegion StartRegion { get; }

		public abstract IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get; }


		#endregion

		/// <summary>
		/// Keeps the object inactive until LoadCompleted. It subscribes to the service before any
		/// message can arrive, registers layouts and sorts before regions are built, and creates
		/// players and teams before StateUtil, which is given the game. Loading continues in
		/// GetDeckLayoutComplete once the theme delivers the deck layout.
		/// </summary>
		public virtual void Start()
		{
			this.gameObject.SetActive(false);
			this.PointManager = GameManager.Singleton.PointManager;
			this.Room = GameManager.Singleton.CurrentRoom;
			service = new StateGameService(BulldogAppManager.Singleton.Service.Services.Multiplayer, Room, Game);
			service.OnSetInitialState += HandleOnSetInitialState;
			service.OnSetDealer += HandleOnSetDealer;
			service.OnPlayerReady += HandleOnPlayerReady;
			service.OnCardsShuffled += HandleOnCardsShuffled;
			service.OnRequestAction += HandleOnRequestAction;
			service.OnAction += HandleOnAction;
			service.OnPlayerReplaced += HandleOnPlayerReplaced;

			sorts = new Dictionary<string, Type>();
			AddCustomSorts();
			AddLayout("free", typeof(FreeLayout));
			AddLayout("hand", typeof(HandLayout));
			AddLayout("advancedhand", typeof(AdvancedHandLayout));
			AddLayout("deck", typeof(DeckLayout));
			AddLayout("pile", typeof(PileLayout));
			AddLayout("trickpile", typeof(TrickPileLayout));
			AddLayout("openstack", typeof(OpenStackLayout));
			AddLayout("groupedhand", typeof(GroupHandLayout));
			AddLayout("dirtyhand", typeof(DirtyHandLayout));
			// CrossLayout lays out only the classic game's regions, so a state table that names it
			// is piled like the other state tables.
			AddLayout("crosslayout", typeof(PileLayout));
			AddSort("no_sort", typeof(NoSort));
			AddSort("suit", typeof(SuitSort));
			AddSort("rank", typeof(RankSort));
			AddSort("random", typeof(RandomSort));
			AddSort("suit_rank", typeof(SuitRankSort));
			AddSort("rank_suit", typeof(RankSuitSort));

			this.Game.Players = CreatePlayerList();
			this.Game.Teams = CreateTeamList();
			this.StateUtil = new StateGameGameStateUtil(GameName, GameVersion, this.Game);

			// The local variable shadows the field; SetPanel receives the InteractionPanel
			// property, so a subclass override of that property is the panel that is shown.
			var interactionPanel = FindObjectOfType<InteractionPanel>();
			this.interactionPanel = interactionPanel;
			interactionPanel.Hide();
			interactionPanel.SetPanel(InteractionPanel);

			// Loading continues asynchronously: the success callback reads the XML and builds the
			// views, and the error callback shows the failure popup and leaves the scene.
			GameManager.Singleton.CurrentGame.Theme.GetDeckLayout(GetDeckLayoutComplete, OnGameCreationError);
		}

		/// <summary>
		/// Hook called after sorts exists and before the built-in sorts are added; because
		/// duplicate names are refused, a sort a subclass registers here under a built-in name
		/// keeps the subclass type.
		/// </summary>
		protected virtual void AddCustomSorts()
		{
		}

		public virtual void Update()
		{
			this.StateUtil.Update();
		}

		/// <summary>
		/// Creates one GamePlayer per room player, in room order; SetPositions reaches these
		/// entries by index through GetClientPlayerIndex.
		/// </summary>
		protected virtual List<GamePlayer> CreatePlayerList()
		{
			List<GamePlayer> playerList = new List<GamePlayer>();
			foreach (CobraPlayer p in this.Room.Players)
			{
				playerList.Add(new GamePlayer(p));
			}
			return playerList;
		}

		/// <summary>
		/// Default of no teams; subclasses that use teams override it.
		/// </summary>
		protected virtual List<GameTeam> CreateTeamList()
		{
			return null;
		}

		protected virtual void GetDeckLayoutComplete(XmlDocument deckLayout)
		{
			XmlDocument layoutData = LoadXmlFromResources(LayoutDataPath);
			XmlDocument deckData = LoadXmlFromResources(DeckDataPath);
			ParseData(layoutData, deckData, deckLayout);
		}

		/// <summary>
		/// Throws NullReferenceException if no TextAsset exists at the path, and XmlException if
		/// the text is not well-formed XML.
		/// </summary>
		protected XmlDocument LoadXmlFromResources(string path)
		{
			string source = null;
			var textAsset = Resources.Load(path) as TextAsset;
			source = textAsset.text;
			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(source);
			return xmlDocument;
		}

		/// <summary>
		/// Order matters here. SizeInfo and Properties must exist before LayoutParser runs, region
		/// views must exist before any card is placed, and LayoutExtra needs the avatar container
		/// and the players. Every card is then put in StartRegion and the background is requested.
		/// The ready check runs on the shared CoroutineManager because this object is still
		/// inactive, and Unity does not start coroutines on inactive objects.
		/// </summary>
		protected virtual void ParseData(XmlDocument layoutData, XmlDocument deckData, XmlDocument deckLayout)
		{
			this.SizeInfo = new JalvaNor.Cobra.Game.View.GameSizeInfo(BulldogAppManager.TARGET_HEIGHT);
			this.Properties = new PropertyBasedData();
			List<CardRegionViewInfo> regionInfoList = LayoutParser.Parse(layoutData, this.Game, SizeInfo, Properties);
			List<Card> cardList = DeckParser.Parse(deckData, deckLayout, StartRegion, this.Game);
			CreateCardRegionViews(base.transform, regionInfoList);
			CreateCardViews(cardList);
			LayoutExtra(layoutData, SizeInfo);
			foreach (Card c in cardList)
			{
				c.Region = StartRegion;
			}
			MonoSingleton<BackgroundManager>.Instance.StopRandomBackgroundSelection();
			DebugConsole.Log("loadingbackground");
			GameManager.Singleton.CurrentGame.Theme.GetGameBackground(
				delegate (Texture2D tex) {
					MonoSingleton<BackgroundManager>.Instance.SelectBackground(tex, 0f);
					this.backgroundReady = true;
				}, OnGameCreationError);
			MonoSingleton<Jalvanor.Thylacine.Commons.Managers.CoroutineManager>.Instance.StartCoroutine(WaitForPlayerReady());
		}

		/// <summary>
		/// Polls once per frame until every card view reports IsLoaded and the background has been
		/// set, then reports this client ready with the current competition. With no cards, only
		/// the background is awaited.
		/// </summary>
		IEnumerator WaitForPlayerReady()
		{
			foreach (CardView cardView in cardViews)
			{
				while (!cardView.IsLoaded)
				{
					yield return null;
				}
			}
			DebugConsole.Log("WaitForPlayerReady - All cardviews are ready");
			while (!this.backgroundReady)
			{
				yield return null;
			}
			DebugConsole.Log("WaitForPlayerReady - Background loaded");
			this.service.SetPlayerReady(GameManager.Singleton.CurrentCompetition);
		}

		/// <summary>
		/// Play starts when the number of ready reports equals the number of non-AI players; for
		/// example, with two humans and two AI it starts on the second report. A second report for
		/// the same player makes Dictionary.Add throw, so each player must report only once.
		/// </summary>
		private void HandleOnPlayerReady(GamePlayer player, string competition)
		{
			this.readyPlayers.Add(player, competition);
			int humanPlayersInRoom = 0;
			foreach (GamePlayer p in this.Game.Players)
			{
				if (!p.IsAI)
				{
					humanPlayersInRoom++;
				}
			}
			if (humanPlayersInRoom == this.readyPlayers.Count)
			{
				// Runs only on the report that completes the set, so payment and the STARTED entry
				// happen once; InitGame must come before StartGame because the initial state
				// handler uses the controller.
				GameManager.Singleton.PayCurrentGame();
				StateUtil.GameStarted(Room.Players[0]);
				UpdateGameEntryData(GameEntryUser.STARTED);
				InitGame();
				StartGame();
			}
		}

		/// <summary>
		/// Subscribes to dealer and activation changes, then starts either a new game (when there
		/// is no game data) or the next round, and copies that round into the game.
		/// </summary>
		protected virtual void Init(Dictionary<string, object> gameData)
		{
			this.Game.OnDealerChanged += HandleOnDealerChanged;
			this.Game.OnPlayerActivated += HandleOnPlayerActivated;
			this.Game.OnPlayerDeactivated += HandleOnPlayerDeactivated;
			if (gameData == null)
			{
				this.PointManager.StartNewGame(this.Room);
			}
			else
			{
				this.PointManager.StartNextRound(this.Room);
			}
			this.Game.CurrentRound = this.PointManager.CurrentRound;
		}

		/// <summary>
		/// Builds one chain per player. The outer MCTSStartActor wraps either a
		/// HumanCardPlayingActor for the local player or a NetworkActor, and both end in a
		/// DelayedActor over a MasterOnlyActor over a ThreadEndActor that points back to the same
		/// start actor. That loop is why the start actor is created first and its Actor assigned
		/// last. The list keeps Game.Players order.
		/// </summary>
		protected virtual List<GameActor> CreateGameActors()
		{
			List<GameActor> actors = new List<GameActor>();
			foreach (GamePlayer player in this.Game.Players)
			{
				ThreadStartActor mctsStartActor = new MCTSStartActor(this.Game.Players, 1.4f);
				GameActor endActor = new DelayedActor(new MasterOnlyActor(new ThreadEndActor(mctsStartActor, player)), this);
				GameActor actor = null;
				if (player.IsMe && useHumanActor)
				{
					actor = new HumanCardPlayingActor(player, endActor, this.Game, this, InteractionPanel);
					IHaveHumanActor = true;
				}
				else
				{
					actor = new NetworkActor(endActor);
				}
				mctsStartActor.Actor = actor;
				actors.Add(mctsStartActor);
			}
			return actors;
		}

		protected virtual void InitGame()
		{
			this.Init(GameData);
			
			List<GameActor> actors = CreateGameActors();
			// The controller's own actor is a MasterOnlyActor around a DummyActor.
			GameActor masterActor = new MasterOnlyActor(new DummyActor());
			// Events are hooked right after construction; Play is called only later, from
			// HandleOnSetInitialState.
			controller = new GameController(actors, masterActor, false);
			controller.OnActionReceived += GameActionReceived;
			controller.OnExecuteActions += GameExecuteActions;
			controller.OnStateChanged += GameStateChanged;
			controller.OnPlayComplete += GameFinished;
		}

		/// <summary>
		/// LoadCompleted activates the view on every client; only the master builds and sends the
		/// initial state, which reaches controller.Play through HandleOnSetInitialState.
		/// </summary>
		protected virtual void StartGame()
		{
			LoadCompleted();
			if (IsMaster)
			{
				var state = CreateInitialState();
				service.SetInitialState(state);
			}
		}

		protected virtual void LoadCompleted()
		{
			if (OnLoadComplete != null)
				OnLoadComplete();
			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// Requires InitGame to have run, since the controller is used without a null check.
		/// </summary>
		private void HandleOnSetInitialState(GameState initialState)
		{
			controller.Play(initialState);
		}

		/// <summary>
		/// Used as the error callback for both theme requests; it stops the game and shows a popup
		/// whose OK button leaves the game scene.
		/// </summary>
		protected void OnGameCreationError(string error)
		{
			DebugConsole.LogError(error);
			GameManager.Singleton.StopGame();
			UIAlertView.Singleton.Clear();
			UIAlertView.Singleton.SetText("game.create.failed");
			UIAlertView.Singleton.SetPrimaryButton("general.popup.ok", () =>
			{
				MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/button_click");
				GameManager.Singleton.ExitGameScene();
			});
			UIAlertView.Singleton.Show();
		}

		protected abstract GameState CreateInitialState();

		/// <summary>
		/// Moves the start region to the new dealer's deck position, or to the origin when
		/// SetPositions stored none for that dealer. It then moves the dealer icon from the old
		/// dealer's avatar to the new one's, and on the master it broadcasts the dealer. A null
		/// dealer changes nothing.
		/// </summary>
		protected virtual void HandleOnDealerChanged(GamePlayer previousDealer, GamePlayer dealer)
		{
			if (dealer == null)
			{
				return;
			}
			//move the deck
			CardRegionView crv = GetView(StartRegion);
			Vector3 v = Vector3.zero;
			deckPositions.TryGetValue(dealer, out v);
			crv.transform.position = v;

			//remove the dealer icon on the avatar of the old dealer
			if (previousDealer != null)
			{
				Avatar previousDealerAvatar = GetAvatar(previousDealer);
				previousDealerAvatar.avatarView.ShowIcon = false;
			}
			//put the dealer label on the avatar of the new dealer
			Avatar dealerAvatar = GetAvatar(dealer);
			dealerAvatar.avatarView.SetIcon("dealer");

			if (IsMaster)
			{
				service.SetDealer(dealer);
			}
		}

		/// <summary>
		/// Receives the dealer sent through the service and applies it to the game model.
		/// </summary>
		private void HandleOnSetDealer(GamePlayer dealer)
		{
			this.Game.Dealer = dealer;
		}

		protected abstract void CalculateScores();

		/// <summary>
		/// Starts the avatar spinner for every activated player; only the local player gets the
		/// turn sound and the automated chat message, through GotActivated.
		/// </summary>
		protected virtual void HandleOnPlayerActivated(GamePlayer player)
		{
			GetAvatar(player).StartSpinning();
			if (player.IsMe)
			{
				GotActivated(player);
			}
		}

		protected virtual void HandleOnPlayerDeactivated(GamePlayer player)
		{
			GetAvatar(player).SetSelected(false);
			if (player.IsMe)
			{
				GotDeactivated(player);
			}
		}

		protected virtual void GotActivated(GamePlayer player)
		{
			// Silent during a DealState, so dealing does not announce each turn.
			if (CurrentState is DealState)
			{
				return;
			}
            MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/your_turn");
            MonoSingleton<QuickChat>.Instance.Send(Me.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");

        }

		protected virtual void GotDeactivated(GamePlayer player)
		{
		}

		/// <summary>
		/// Subscribed on every region in CreateCardRegionViews; a local shuffle is sent through the
		/// service, and the shuffled list comes back in HandleOnCardsShuffled.
		/// </summary>
		private void HandleOnCardsShuffledClientSide(CardRegion region)
		{
			service.CardsShuffled(region);
		}

		/// <summary>
		/// The region's view is laid out in the shuffled order, so the card on top is the one the
		/// game takes next.
		/// </summary>
		private void HandleOnCardsShuffled(CardRegion region, List<Card> cardList)
		{
			region.__UpdateCardList(cardList);
			GetView(region).ResetLayoutingList();
			GetView(region).Layout();
		}

		/// <summary>
		/// Actor choices do not change the game directly; they go to the service as requests.
		/// </summary>
		protected virtual void GameActionReceived(GameActor actor, GameAction action)
		{
			service.RequestAction(actor.Player, action);
		}

		/// <summary>
		/// Checks a requested action against the current state; a valid one is sent on as an
		/// action, while an invalid one is only logged and dropped.
		/// </summary>
		private void HandleOnRequestAction(GamePlayer player, GameAction action)
		{
			if (CurrentState.IsPossibleAction(player, action))
			{
				service.Action(player, action);
			}
			else
			{
				DebugConsole.LogError(string.Format("Illegal action ({1}) requested by {0} in state {2}", player, action, CurrentState));
			}
		}

		/// <summary>
		/// Records an accepted action in StateUtil, then queues it on the controller for that
		/// player's actor. Deal actions also get a group handler for the deal sound; both handlers
		/// are removed again in HandleOnExecuteComplete.
		/// </summary>
		protected virtual void HandleOnAction(GamePlayer player, GameAction action)
		{
			GameActor actor = controller.GetActor(player);
			if (action is DealAction)
			{
				DealAction dealAction = (DealAction)action;
				dealAction.OnDealCardGroup += HandleOnDealCardGroup;
			}
			action.OnExecuteComplete += HandleOnExecuteComplete;
			StateUtil.AddAction(player, action);
			controller.AddAction(actor, action);
		}

		/// <summary>
		/// Called by the controller when it executes actions; the layouting list of every region
		/// view is reset.
		/// </summary>
		private void GameExecuteActions(GameState currentState)
		{
			foreach (CardRegionView crv in regionViews)
			{
				crv.ResetLayoutingList();
			}
		}

		private void HandleOnPlayerReplaced(GamePlayer updatedPlayer)
		{
			GetAvatar(updatedPlayer).SetPlayer(updatedPlayer.Data);
		}

		private void HandleOnDealCardGroup(GameAction action, CardRegion region, int cardCount)
		{
			HandleOnCardHandlingSound(CardHandlingSoundType.DEAL, cardCount);
		}

		/// <summary>
		/// Runs once per action. After a deal, the player info is stored and the deal handler
		/// removed; after a card action, one shove sound plays. In every case this handler
		/// unsubscribes itself.
		/// </summary>
		private void HandleOnExecuteComplete(GameAction action, GameState gameState)
		{
			if (action is DealAction)
			{
				DealAction dealAction = (DealAction)action;
				StateUtil.SetPlayerInfo(this.Game, true);
				dealAction.OnDealCardGroup -= HandleOnDealCardGroup;
			}
			else if (action is CardAction)
			{
				HandleOnCardHandlingSound(CardHandlingSoundType.SHOVE_CARD, 1);
			}
			action.OnExecuteComplete -= HandleOnExecuteComplete;
		}

		protected virtual void GameStateChanged(GameState oldState, GameState newState)
		{
			StateUtil.AddState(newState);
		}

		/// <summary>
		/// Unity's int Random.Range excludes its maximum, so the clip suffixes are 01 to 04 for
		/// dealing, 01 to 03 for shoving and taking, and 01 to 02 for discarding. Other types play
		/// nothing.
		/// </summary>
		protected virtual void HandleOnCardHandlingSound(CardHandlingSoundType type, int numCards)
		{
			if (type == CardHandlingSoundType.DEAL)
			{
        MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/deal_cards_0" + UnityEngine.Random.Range(1, 5));
			}
			else if (type == CardHandlingSoundType.SHOVE_CARD)
			{
        MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/shove_cards_0" + UnityEngine.Random.Range(1, 4));
			}
			else if (type == CardHandlingSoundType.TAKE_CARD)
			{
        MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/take_one_card_0" + UnityEngine.Random.Range(1, 4));
			}
			else if (type == CardHandlingSoundType.DISCARD_CARDS)
			{
        MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/discard_4_cards_0" + UnityEngine.Random.Range(1, 3));
			}
		}

		/// <summary>
		/// Default turn length of 20 seconds, which StartTiming passes to the avatar countdown.
		/// </summary>
		protected virtual float GetPlayerActionTime(GamePlayer player, GameState state)
		{
			return 20f;
		}

		/// <summary>
		/// Picks a simulated think time. One possible action gives 0.75 to 2 seconds and several
		/// give 5 to 7.5. If any of them is a card action, the range is interpolated by the number
		/// of actions over StartingHandCardsCount: for example, 6 card actions with 13 starting
		/// cards give 0.46, so min is about 1.56 and max about 2.85. The final check lifts any
		/// minimum below 2 to the range 2 to 3, so both single actions and that example end in 2 to
		/// 3, while 13 of 13 gives 2.5 to 5.
		/// </summary>
		protected virtual float GetRandomDelay(GamePlayer player)
		{
			float minDelay = delayMinSingleAction;
			float maxDelay = delayMaxSingleAction;
			if(CurrentState != null)
			{
				List<GameAction> possibleActions = CurrentState.GetPossibleActions(player);
				if (possibleActions.Count > 1)
				{
					minDelay = delayMinMultiActions;
					maxDelay = delayMaxMultiActions;
					bool cardsInHand = false;
					// The loop stops only at the first card action, so cardsInHand is true when
					// any possible action is a card action.
					foreach (GameAction action in possibleActions)
					{
						cardsInHand = action is CardAction;
						if(cardsInHand)
						{
							break;
						}
					}
					if(cardsInHand)
					{
						int max = StartingHandCardsCount;
						// Mathf.Lerp clamps its factor to 0..1, so more actions than starting
						// cards use the all-cards range.
						float percentCardsInHand = (float)possibleActions.Count / max;

						minDelay = Mathf.Lerp(delayMinNoCards, delayMinAllCards, percentCardsInHand);
						maxDelay = Mathf.Lerp(delayMaxNoCards, delayMaxAllCards, percentCardsInHand);
					}
				}
			}
			if(minDelay < 2)
			{
				minDelay = 2;
				maxDelay = 3;
			}
			return UnityEngine.Random.Range(minDelay,maxDelay);
		}

		/// <summary>
		/// Starts the avatar countdown for a turn and returns the time the caller gets. fastMode is
		/// true outside quick play; there the spinner starts, and the local human with a human
		/// actor gets -1. In quick play the local player gets a 5 second grace. Any cached AI think
		/// time is cleared so that GetRemainingTime draws a new one.
		/// </summary>
		public float StartTiming(GamePlayer player, GameState state)
		{
			bool fastMode = !IsQuickPlay;
			Avatar avatar = GetAvatar(player);
			float timeoutTime = GetPlayerActionTime(player, state);
			float grace = 0f;
			if (player.IsMe && !fastMode)
			{
				grace = 5f;
			}
			avatar.CountDown(timeoutTime, grace);
			if (fastMode)
			{
				avatar.StartSpinning();
				if (player.IsMe && IHaveHumanActor)
				{
					return -1f;
				}
			}
			aiThinkTimes.Remove(player);
			return avatar.GetRemainingTime();
		}

		public void StopTiming(GamePlayer player)
		{
			GetAvatar(player).SetSelected(false);
			aiThinkTimes.Remove(player);
		}

		/// <summary>
		/// Outside quick play, every human turn except that of a local player without a human actor
		/// reports 1, so it never runs out. AI players see the avatar time until their drawn think
		/// time has passed, then 0. For example, with a total of 20 and a drawn delay of 2.6, after
		/// 3 seconds 17 remain, and since 3 exceeds 2.6, 0 is returned.
		/// </summary>
		public float GetRemainingTime(GamePlayer player)
		{
			if (!IsQuickPlay && !player.IsAI)
			{
				if ((player.IsMe && IHaveHumanActor) || !player.IsMe)
				{
					return 1f;
				}
			}
			Avatar avatar = GetAvatar(player);
			float remainingTime = avatar.GetRemainingTime();
			if (player.IsAI)
			{
				float totalTime = avatar.GetTotalTime();
				float timeActive = totalTime - remainingTime;
				float targetThinkTime = 0f;
				if (!aiThinkTimes.TryGetValue(player, out targetThinkTime))
				{
					targetThinkTime = GetRandomDelay(player);
					// A delay longer than the whole turn is capped to the turn length.
					if (targetThinkTime > totalTime)
					{
						targetThinkTime = totalTime;
					}
					aiThinkTimes.Add(player, targetThinkTime);
				}
				if (timeActive > targetThinkTime)
				{
					return 0f;
				}
			}
			return remainingTime;
		}

		/// <summary>
		/// Scores are calculated before the win check and PrepareGameData read them. The end is
		/// then recorded with each player's last-round points, the record is saved as JSON under
		/// the temporary cache path, the FINISHED entry is sent, and the score scene loads last.
		/// </summary>
		protected virtual void GameFinished(GameState state)
		{
			DebugConsole.Log("HandleRoundFinished");
			CalculateScores();
			if (HasPlayerWinings(Me))
			{
				GameManager.Singleton.GainCurrentGame();
			}
			PrepareGameData(GameManager.Singleton.GameData);
			
			Dictionary<CobraPlayer, string> dict = new Dictionary<CobraPlayer, string>();
			foreach(GamePlayer player in Game.Players)
			{
				dict.Add(player.Data, PointManager.GetPointsLastRound(player.Data) + "");
			}
			
			StateUtil.GameEnded(dict);
			string dir = UnityEngine.Application.temporaryCachePath + "/game-data";
			// The name is game name, version and whole Unix seconds in UTC, so two games with the
			// same name ending in the same second write to one file, and StreamWriter overwrites
			// it.
			string filename = GameName + "_v" + GameVersion + "_" + (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds +".json";
			Directory.CreateDirectory(dir);
            using (var sw = new StreamWriter(dir + "/" + filename)) {
				sw.Write(StateUtil.ToString());
			}
			Debug.Log(dir + "/" + filename);

			UpdateGameEntryData(GameEntryUser.FINISHED);
			if(Room != null && Room.ContainsVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY))
			{
				SendFeedback.GameEntryKey = Room.GetStringVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
			}
			
			LoadScoreScene();
		}

		/// <summary>
		/// Any positive last-round points count as winnings; zero or less does not.
		/// </summary>
		protected virtual bool HasPlayerWinings(GamePlayer player)
		{
			return PointManager.GetPointsLastRound(player.Data) > 0;
		}

		protected virtual int CalculateRankingPoints(GamePlayer player)
		{
			return PointManager.GetPointsLastRound(player.Data);
		}

		/// <summary>
		/// Marks the theme key true, which makes GameData non-null for the next game, and stores
		/// the score screen data computed for the local player.
		/// </summary>
		protected virtual void PrepareGameData(Dictionary<string, object> gameData)
		{
			gameData[GameManager.Singleton.CurrentGame.Theme.Key] = true;
			gameData["GameScore.ScreenInfo"] = ScoreScreenInfoGenerater.Generate(this.Game, CalculateRankingPoints(Me));
		}

		/// <summary>
		/// Only the master reports. Each human player becomes a GameEntryUser with the competition
		/// from readyPlayers, so every human must already be in that dictionary or the indexer
		/// throws. Finished entries also carry last-round points and ranking points. STARTED opens
		/// the entry, and any other status updates it.
		/// </summary>
		protected void UpdateGameEntryData(int status)
		{
			if (IsMaster)
			{
				List<GameEntryUser> participants = new List<GameEntryUser>();
				foreach (GamePlayer player in this.Game.Players)
				{
					if (!player.IsAI)
					{
						GameEntryUser user = new GameEntryUser(player.Data.User, readyPlayers[player]);
						user.SetStatus(status);
						if (status == GameEntryUser.FINISHED)
						{
							user.SetValue1(this.PointManager.GetPointsLastRound(player.Data));
							user.SetValue2(CalculateRankingPoints(player));
						}
						participants.Add(user);						
					}
				}
				if (status == GameEntryUser.STARTED)
				{
					GameManager.Singleton.StartGameEntry(participants, this.StateUtil);
				}
				else
				{
					GameManager.Singleton.UpdateGameEntry(participants, this.StateUtil);
				}
			}
		}

		protected virtual void LoadScoreScene()
		{
            BulldogAppManager.Singleton.LoadScene("Game_Score");
		}

		/// <summary>
		/// Stops the controller only if InitGame created it.
		/// </summary>
		protected virtual void OnDestroy()
		{
			service.Destroy();
			if (controller != null)
			{
				controller.Stop();
			}
		}

		#region View serving

		/// <summary>
		/// Each layout info becomes one region view: its corners are converted by SizeInfo, and the
		/// view is centered between them and sized by their absolute difference. For example,
		/// top-left (-2, 1) and bottom-right (2, -1) give center (0, 0) and size (4, 2). Layout and
		/// sort are resolved by name, and each enabled visual info adds a UI overlay.
		/// </summary>
		public void CreateCardRegionViews(Transform container, List<CardRegionViewInfo> infoList)
		{
			regionViews = new List<CardRegionView>(infoList.Count);
			var prefab = Resources.Load(RegionPrefabLocation) as GameObject;
			foreach (var info in infoList)
			{
				var positionTopLeft = SizeInfo.TransformTopLeftPosition(info.Top, info.Left, info.ZIndex, container.transform.position.z);
				var positionBottomRight = SizeInfo.TransformBottomRightPosition(info.Bottom, info.Right, info.ZIndex, container.transform.position.z);

				var topRegion = Instantiate(prefab);
				topRegion.transform.parent = container;
				topRegion.name = info.Region.Id;
				topRegion.transform.position = (positionTopLeft + positionBottomRight) / 2f;
				var sv = (Vector2)(positionTopLeft - positionBottomRight);
				sv.x = Mathf.Abs(sv.x);
				sv.y = Mathf.Abs(sv.y);
				var regionView = topRegion.GetComponent<CardRegionView>();
				regionView.Model = info.Region;
				regionView.ViewInfoSupplier = this;
				regionView.Size = sv;
				regionViews.Add(regionView);
				regionView.LayoutBehaviour = GetLayout(info.LayoutBehaviour);
				regionView.LayoutProperties = info.LayoutProperties;
				// The sort is set on the model, not the view; an unknown or missing sort name
				// leaves it null.
				info.Region.Sort = GetSort(info.SortBehaviour);
				info.Region.OnCardsShuffled += HandleOnCardsShuffledClientSide;
				regionView.BehaviourList = info.BehaviourList;

				// Check region visuals
				if (info.VisualRegionViewInfo != null && info.VisualRegionViewInfo.Enabled)
				{
					var visualRegionPrefab = Resources.Load<CardRegionVisual>(RegionVisualPrefabLocation);
					CardRegionVisual visual = Instantiate(visualRegionPrefab);
					visual.transform.SetParent(regionVisuals);
					visual.transform.localScale = Vector3.one;
					visual.transform.localPosition = Vector3.zero;

					if (regionVisuals.GetComponent<AspectRatioFitter>() != null)
					{
						regionVisuals.GetComponent<AspectRatioFitter>().aspectRatio = (1f * SizeInfo.ReferenceWidth) / SizeInfo.ReferenceHeight;
					}
					// The same layout numbers inset the overlay from the parent's edges: right and
					// top shrink offsetMax, while left and bottom grow offsetMin.
					visual.GetComponent<RectTransform>().offsetMax = new Vector2(-info.Right, -info.Top);
					visual.GetComponent<RectTransform>().offsetMin = new Vector2(info.Left, info.Bottom);

					visual.SetText(info.VisualRegionViewInfo.Name);
					visual.SetRotation(info.VisualRegionViewInfo.Rotation);
					visual.SetMargin(info.VisualRegionViewInfo.MarginLeft, info.VisualRegionViewInfo.MarginTop, info.VisualRegionViewInfo.MarginRight, info.VisualRegionViewInfo.MarginBottom);
					visual.SetAlignment(info.VisualRegionViewInfo.TextAnchor);
				}
			}
		}

		/// <summary>
		/// Creates one view per card, named by the card data Id and sharing the scene's
		/// CardInputManager; a TAKE_CARD sound plays whenever a card view starts following.
		/// </summary>
		public void CreateCardViews(List<Card> cardList)
		{
			cardViews = new List<CardView>(cardList.Count);
			CardInputManager inputHandler = FindObjectOfType<CardInputManager>();
			var prefab = Resources.Load(CardPrefabLocation) as GameObject;
			foreach (var c in cardList)
			{
				var go = Instantiate(prefab);
				go.name = c.Data.Id;
				var cardView = go.GetComponent<CardView>();
				cardView.ViewInfoSupplier = this;
				cardView.CardInputManager = inputHandler;
				cardView.Model = c;
				cardView.OnStartFollow += HandleOnStartFollow;
				cardViews.Add(cardView);
			}
		}

		private void HandleOnStartFollow(CardView cardView)
		{
			HandleOnCardHandlingSound(CardHandlingSoundType.TAKE_CARD, 1);
		}

		/// <summary>
		/// Linear search; returns null when no view has that model.
		/// </summary>
		public CardView GetView(Card card)
		{
			return cardViews.Find(cv => cv.Model == card);
		}

		/// <summary>
		/// Linear search; returns null for a region with no view.
		/// </summary>
		public CardRegionView GetView(CardRegion region)
		{
			return regionViews.Find(crv => crv.Model == region);
		}

		/// <summary>
		/// Throws KeyNotFoundException instead of returning null, so the timers, label setters and
		/// dealer handler need an avatar for every player they pass.
		/// </summary>
		public Avatar GetAvatar(GamePlayer player)
		{
			Avatar avatar = null;
			if (avatars.TryGetValue(player, out avatar))
			{
				return avatar;
			}
			throw new KeyNotFoundException("No avatar for player " + player.Name);
		}

		protected virtual void SetLabelPoints(GameTeam team, int points)
		{
			foreach (GamePlayer p in team.PlayerList)
			{
				SetLabelPoints(p, points);
			}
		}

		/// <summary>
		/// Picks the singular key only for exactly 1; 0 and negative values use the plural. The
		/// number is passed as the single format argument.
		/// </summary>
		protected virtual void SetLabelPoints(GamePlayer player, int points)
		{
			string key = "game.points";
			if (points == 1)
			{
				key = "game.point";
			}
			SetLabelKey(player, key, points + "");
		}

		protected virtual void SetLabelTricks(GamePlayer player, int tricks)
		{
			string key = "game.tricks";
			if (tricks == 1)
			{
				key = "game.trick";
			}
			SetLabelKey(player, key, tricks + "");
		}

		/// <summary>
		/// An empty or null key hides the label, and the key is still passed to SetKey.
		/// </summary>
		protected virtual void SetLabelKey(GamePlayer player, string key, params string[] args)
		{
			Avatar avatar = GetAvatar(player);
			avatar.avatarView.ShowLabel = !string.IsNullOrEmpty(key);
			avatar.avatarView.LabelText.SetKey(key, args);
		}

		/// <summary>
		/// Names are lowercased, so registration and lookup ignore case. A type that does not
		/// implement ILayoutBehaviour, or a name already taken, is logged and ignored, so the first
		/// registration wins.
		/// </summary>
		public void AddLayout(string name, Type layout)
		{
			name = name.ToLowerInvariant();
			if (!typeof(ILayoutBehaviour).IsAssignableFrom(layout))
			{
				DebugConsole.LogError("The layout (" + name + ") can not be added because it does not implement ILayoutBehaviour");
				return;
			}
			if (layouts.ContainsKey(name))
			{
				DebugConsole.LogError("The layout (" + name + ") is already registered with type: " + layouts[name]);
				return;
			}
			layouts.Add(name, layout);
		}

		/// <summary>
		/// Returns a new instance on each call, so regions never share a layout object. A null or
		/// unknown name falls back to FreeLayout, and the unknown case also logs an error.
		/// </summary>
		public ILayoutBehaviour GetLayout(string name)
		{
			if (name == null)
			{
				return new FreeLayout();
			}
			name = name.ToLowerInvariant();
			if (!layouts.ContainsKey(name))
			{
				DebugConsole.LogError("Layout (" + name + ") not registered in layouts");
				return new FreeLayout();
			}
			return Activator.CreateInstance(layouts[name]) as ILayoutBehaviour;
		}

		/// <summary>
		/// Same rules as AddLayout, applied to ISortBehaviour.
		/// </summary>
		public void AddSort(string name, Type sort)
		{
			name = name.ToLowerInvariant();
			if (!typeof(ISortBehaviour).IsAssignableFrom(sort))
			{
				DebugConsole.LogError("The sort (" + name + ") can not be added because it does not implement ISortBehaviour");
				return;
			}
			if (sorts.ContainsKey(name))
			{
				DebugConsole.LogError("The sort (" + name + ") is already registered with type: " + sorts[name]);
				return;
			}
			sorts.Add(name, sort);
		}

		/// <summary>
		/// Unlike GetLayout, a null or unknown name returns null rather than a default; a known
		/// name gives a new instance on each call.
		/// </summary>
		public ISortBehaviour GetSort(string name)
		{
			if (name == null)
			{
				return null;
			}
			name = name.ToLowerInvariant();
			if (!sorts.ContainsKey(name))
			{
				DebugConsole.LogError("Sort (" + name + ") not registered in sorts");
				return null;
			}
			return Activator.CreateInstance(sorts[name]) as ISortBehaviour;
		}

		/// <summary>
		/// Does nothing when nothing is subscribed.
		/// </summary>
		public void CreateButton(string buttonId, Sprite visual)
		{
			if(OnRequestButtonCreate != null)
			{
				OnRequestButtonCreate(buttonId, visual);
			}
		}

		/// <summary>
		/// Only quit and feedback are handled; other ids are ignored, so subclasses override this
		/// to add their own.
		/// </summary>
		public virtual void HandleButtonClicked(string buttonId)
		{
			switch (buttonId)
			{
				case "quit":
					QuitGame();
					break;
				case "feedback":
					SendFeedbackClick();
					break;
				default:
					break;

			}
		}

		/// <summary>
		/// Shows a yes/no confirmation, with practice wording for single-player games. Yes abandons
		/// the game; no only closes the popup.
		/// </summary>
		public void QuitGame()
		{
			MonoSingleton<AudioManager>.Instance.ChannelGameInterface.Play("Sounds/game/quit_screen_appear");
			string text = "game.confirmquit";
			if (GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER)
			{
				text = "game.confirmquit.practice";
			}
			UIAlertView.Singleton.Clear();
			UIAlertView.Singleton.SetTitle("general.quit");
			UIAlertView.Singleton.SetText(text);
			UIAlertView.Singleton.SetPrimaryButton("general.popup.yes", () => {
				ConfirmQuitGame();
			});
			UIAlertView.Singleton.SetSecondaryButton("general.popup.no", () => {
				// nothing to do
			});
			UIAlertView.Singleton.Show();
		}

		/// <summary>
		/// The ABANDONED entry is sent first, then the game is stopped and the scene left.
		/// </summary>
		private void ConfirmQuitGame()
		{
			UpdateGameEntryData(GameEntryUser.ABANDONED);
			GameManager.Singleton.StopGame();
			GameManager.Singleton.ExitGameScene();
		}

		/// <summary>
		/// On yes, the game is abandoned and stopped as in a quit, the room's game entry key is
		/// passed to SendFeedback when present, and the feedback scene loads.
		/// </summary>
		public void SendFeedbackClick()
		{
			UIAlertView.Singleton.Show("sendfeedback.ingame",
									   false,
									   "general.popup.yes",
								  () =>
								  {
								UpdateGameEntryData(GameEntryUser.ABANDONED);
								GameManager.Singleton.StopGame();
								SendFeedback.GoToGameDashboard = true;
								CobraRoom room = GameManager.Singleton.CurrentRoom;
								if(room != null && room.ContainsVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY))
								{
									SendFeedback.GameEntryKey = room.GetStringVariable(GameManager.ROOM_VARIABLE_GAME_ENTRY_UUID_KEY);
								}
								BulldogAppManager.Singleton.LoadScene("SendFeedback");
							},
									   "general.popup.no",
									   null);
		}

		/// <summary>
		/// Reads only the first positions element. XmlNodeList returns null for index 0 when there
		/// is none, so a layout without it is skipped. Any exception while placing is logged, and
		/// loading continues with whatever was already placed.
		/// </summary>
		private void LayoutExtra(XmlDocument gameData, GameSizeInfo sizeInfo)
		{
			DebugConsole.Log("Loading extra layout");
			try
			{
				int referenceWidth = sizeInfo.ReferenceWidth;
				int referenceHeight = sizeInfo.ReferenceHeight;
				XmlElement extraNode = (XmlElement)gameData.GetElementsByTagName("positions")[0];
				if (extraNode != null)
				{
					XmlNodeList positionNodes = extraNode.GetElementsByTagName("position");
					SetPositions(positionNodes, referenceWidth, referenceHeight);
				}
			}
			catch (Exception e)
			{
				DebugConsole.LogException(e);
			}
		}

		/// <summary>
		/// Each position entry maps its player-id through GetClientPlayerIndex to a Game.Players
		/// index, and an out-of-range index gives a null player. Avatar entries create or reuse
		/// that player's avatar, anchor it by the pixel offsets and show it only when a player
		/// exists; deck entries store the world coordinate. Other types are ignored.
		/// </summary>
		private void SetPositions(XmlNodeList positionNodes, int referenceWidth, int referenceHeight)
		{
			DebugConsole.Log("Loading positions");
			foreach (XmlElement position in positionNodes)
			{
				Vector3 coordinate = ParsePosition(position, avatarContainer.transform, referenceWidth, referenceHeight);
				int playerId = position.GetAttributeAsInt("player-id");
				playerId = Game.GetClientPlayerIndex(playerId);
				GamePlayer player = Game.Players.ElementAtOrDefault(playerId);
				string type = position.GetAttribute("type");
				switch (type)
				{
					case "avatar":
						Avatar avatar = null;
						if (player == null || !avatars.TryGetValue(player, out avatar))
						{
							avatar = ((GameObject)Instantiate(Resources.Load(AvatarPrefabLocation))).GetComponent<Avatar>();
							avatar.transform.SetParent(avatarContainer.transform);
							avatar.transform.localScale = Vector3.one;
							avatar.transform.localPosition = Vector3.zero;
							avatar.avatarView.ShowIcon = false;
							if (player != null) avatars.Add(player, avatar);
						}
						ParseAvatar(avatar, position);
						avatar.avatarView.IsGameAvatar = true;
						// Bottom wins over top, and left wins over right. Each side pins the
						// anchor to that edge and turns the offset into an anchored position,
						// negated for top and right so it points inward.
						if (position.HasAttribute("bottom"))
						{
							int yPos = position.GetAttributeAsInt("bottom");
							avatar.GetComponent<RectTransform>().anchorMin = new Vector2(avatar.GetComponent<RectTransform>().anchorMin.x, 0f);
							avatar.GetComponent<RectTransform>().anchorMax = new Vector2(avatar.GetComponent<RectTransform>().anchorMax.x, 0f);
							avatar.GetComponent<RectTransform>().anchoredPosition = new Vector2(avatar.GetComponent<RectTransform>().anchoredPosition.x, yPos);
						}
						else if (position.HasAttribute("top"))
						{
							int yPos = position.GetAttributeAsInt("top");
							avatar.GetComponent<RectTransform>().anchorMin = new Vector2(avatar.GetComponent<RectTransform>().anchorMin.x, 1f);
							avatar.GetComponent<RectTransform>().anchorMax = new Vector2(avatar.GetComponent<RectTransform>().anchorMax.x, 1f);
							avatar.GetComponent<RectTransform>().anchoredPosition = new Vector2(avatar.GetComponent<RectTransform>().anchoredPosition.x, -yPos);
						}

						if (position.HasAttribute("left"))
						{
							int xPos = position.GetAttributeAsInt("left");
							avatar.GetComponent<RectTransform>().anchorMin = new Vector2(0f, avatar.GetComponent<RectTransform>().anchorMin.y);
							avatar.GetComponent<RectTransform>().anchorMax = new Vector2(0f, avatar.GetComponent<RectTransform>().anchorMax.y);
							avatar.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos, avatar.GetComponent<RectTransform>().anchoredPosition.y);
						}
						else if (position.HasAttribute("right"))
						{
							int xPos = position.GetAttributeAsInt("right");
							avatar.GetComponent<RectTransform>().anchorMin = new Vector2(1f, avatar.GetComponent<RectTransform>().anchorMin.y);
							avatar.GetComponent<RectTransform>().anchorMax = new Vector2(1f, avatar.GetComponent<RectTransform>().anchorMax.y);
							avatar.GetComponent<RectTransform>().anchoredPosition = new Vector2(-xPos, avatar.GetComponent<RectTransform>().anchoredPosition.y);
						}

						avatar.gameObject.SetActive(player != null);
						if (player != null) avatar.SetPlayer(player.Data);
						break;
					case "deck":
						if (player != null) this.deckPositions[player] = coordinate;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Converts pixel offsets to a position against the camera's visible rectangle, which the
		/// code reads as x left, y top, z right and w bottom. With both top and bottom the result
		/// is the midpoint of the two inset edges; with one, it is inset from that edge; with
		/// neither, the axis stays 0. The z value comes from the container.
		/// </summary>
		private Vector3 ParsePosition(XmlElement position, Transform container, int referenceWidth, int referenceHeight)
		{
            Vector4 visibleWindow = GeneralUtil.GetDataRect(Camera.main.gameObject);
			Vector3 v = new Vector3(0f, 0f, container.position.z);
            int? topPos = position.TryGetAttributeAsInt("top");
            int? bottomPos = position.TryGetAttributeAsInt("bottom");
            if (topPos.HasValue && bottomPos.HasValue)
            {
                float pos1 = TranslatePosY(topPos.Value, referenceHeight);
                float pos2 = TranslatePosY(bottomPos.Value, referenceHeight);
                v.y = (visibleWindow.y - pos1 + visibleWindow.w + pos2) / 2;
            }
            else if (topPos.HasValue)
            {
                v.y = visibleWindow.y - TranslatePosY(topPos.Value, referenceHeight);
            }
            else if (bottomPos.HasValue)
            {
                v.y = visibleWindow.w + TranslatePosY(bottomPos.Value, referenceHeight);
            }
            int? leftPos = position.TryGetAttributeAsInt("left");
            int? rightPos = position.TryGetAttributeAsInt("right");
            if (leftPos.HasValue && rightPos.HasValue)
            {
                float pos1 = TranslatePosX(leftPos.Value, referenceWidth);
                float pos2 = TranslatePosX(rightPos.Value, referenceWidth);
                v.x = (visibleWindow.x + pos1 + visibleWindow.z - pos2) / 2;
            }
            else if (leftPos.HasValue)
            {
                float posLeft = TranslatePosX(leftPos.Value, referenceWidth);
                v.x = visibleWindow.x + posLeft;
            }
            else if (rightPos.HasValue)
            {
                float posRight = TranslatePosX(rightPos.Value, referenceWidth);
                v.x = visibleWindow.z - posRight;
            }
            return v;
        }

		/// <summary>
		/// Half the reference width maps to the aspect ratio; for example, 960 of 1920 gives 1
		/// times Camera.main.aspect.
		/// </summary>
		private float TranslatePosX(int value, int referenceWidth)
		{
			return (1f*value / (referenceWidth / 2f)) * Camera.main.aspect;
		}

		/// <summary>
		/// Half the reference height maps to 1; for example, 540 of 1080 gives 1.0.
		/// </summary>
		private float TranslatePosY(int value, int referenceHeight)
		{
			return (1f * value / (referenceHeight / 2f));
		}

		/// <summary>
		/// Anchor values other than upperright and lowerleft leave the message box anchor
		/// unchanged; quick chat follows the enableQuickChat attribute.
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

			if (node.GetAttributeAsBool("enableQuickChat"))
			{
				avatar.EnableQuickChat();
			}
			else
			{
				avatar.DisableQuickChat();
			}
		}

		/// <summary>
		/// Console command: rawArgs[0] is the command name and is dropped, so it needs at least one
		/// entry. The argument show or hide reveals or conceals other players' cards, ? returns
		/// usage, and anything else returns the error text.
		/// </summary>
		public object CardsCommand(params string[] rawArgs)
		{
			List<string> args = new List<string>(rawArgs);
			args.RemoveAt(0);
			if (args.Count > 0)
			{
				if (args[0].Equals("?"))
				{
					string help = "command\tshow|hide";
					return help;
				}
				if (args[0].Equals("show"))
				{
					this.ShowCards(true);
					return "cards shown";
				}
				if (args[0].Equals("hide"))
				{
					this.ShowCards(false);
					return "cards hidden";
				}
			}
			return "Invalid arguments. For more info use \"?\"";
		}

		/// <summary>
		/// Only regions owned by a player other than the local one change. Showing sorts them by
		/// suit and rank and turns their cards face up; hiding sets NoSort and turns them face
		/// down. Unowned and local regions keep their state.
		/// </summary>
		private void ShowCards(bool show)
		{
			foreach (CardRegion region in Game.Regions)
			{
				if (region.Owner != null && !region.Owner.IsMe)
				{
					if (show)
					{
						region.Sort = new SuitRankSort();
					}
					else
					{
						region.Sort = new NoSort();
					}
					foreach (Card c in region.Cards)
					{
						c.IsFacingUp = show;
					}
				}
			}
		}
		#endregion
	}
}
