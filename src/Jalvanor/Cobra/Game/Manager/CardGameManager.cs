/*
 * Builds and runs a card table in Unity. Game and deck configuration is parsed from XML, then one
 * GameObject is made for each region and card, with positions converted from reference-resolution
 * pixels to world units. Cards move between regions in three ways: directly, through coroutines
 * (deals, delayed moves), or through CardGameService, whose broadcasts come back as room messages.
 * Handlers attached when Service is assigned decode the internal commands in those messages
 * (teams, turns, dealer, shuffles, moves, removals) and apply them to regionList, activePlayers,
 * teamList and dealer, which all paths share. The game and deck fields must be set, and config
 * loaded, before LayoutGame; Service and Room must be set before any networked call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Service;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Core.Model;
using System;
using System.Linq;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Service;
using System.Reflection;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region.Sort;

namespace JalvaNor.Cobra.Game.Manager
{
    /// <summary>
    /// Unity adds a CardInputManager to the same GameObject whenever this component is added. The
    /// CardInputManager property fetches that component with GetComponent on every access instead
    /// of caching it.
    /// </summary>
    [RequireComponent(typeof(CardInputManager))]
    public abstract class CardGameManager : MonoBehaviour
    {
        /// <summary>
        /// Receives one entry per human player whose ready flag was read, mapped to the competition
        /// key they sent or null. The offline path passes an empty dictionary.
        /// </summary>
        public delegate void AllClientsAreReady (Dictionary<CobraPlayer, string> competitionKeys);
        public delegate void DealerChanged (CobraPlayer dealer);
        public delegate void PlayerActivated (CobraPlayer player);
        /// <summary>
        /// The float is the activation timeout that ActivatePlayer passes to the service and the
        /// ActivatePlayer room message carries back.
        /// </summary>
        public delegate void PlayerActivatedWithAction(CobraPlayer player, string action, float time);
        public delegate void PlayerDeactivated (CobraPlayer player);
        public delegate void ActivePlayerReplaced (CobraPlayer oldActivePlayer, CobraPlayer newActivePlayer);
        public delegate void ShuffleFinished ();
        /// <summary>
        /// The array holds the cards in the order their ids appeared in the RemoveCards message.
        /// </summary>
        public delegate void CardsRemoved (IRegionObject[] removedCards);
        public delegate void DealFinished (IRegion fromRegion);
        public delegate void CardEnterRegion (IRegion region, IRegionObject obj);
        public delegate void CardExitRegion (IRegion region, IRegionObject obj);
        public delegate void CardClicked (IRegionObject obj);
        public delegate void CardStartTouch (IRegionObject obj);
        public delegate void CardStopTouch (IRegionObject obj);
        public delegate void CardsSwitched (IRegion r1, IRegion r2);
        public delegate void RegionClicked (IRegion obj);
        public delegate void TeamRegistered (List<Team> teamList);
        public delegate void SyncedWithPlayer (CobraPlayer player, CobraObject data);
        public delegate void CardHandlingSound (CardHandlingSoundType type, int data);
        /// <summary>
        /// Only the master evaluates this delegate, in the RequestCardMoveToRegion command.
        /// Returning false makes the master send a denial instead of moving the card.
        /// </summary>
        public delegate bool RequestCardMoveToRegion (CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot);
        
        public event AllClientsAreReady OnAllClientsAreReady;
        public event DealerChanged OnDealerChanged;
        public event PlayerActivated OnPlayerActivated;
        public event PlayerActivatedWithAction OnPlayerActivatedWithAction;
        public event PlayerDeactivated OnPlayerDeactivated;
        public event ActivePlayerReplaced OnActivePlayerReplaced;
        public event ShuffleFinished OnShuffleFinished;
        public event CardsRemoved OnCardsRemoved;
        public event DealFinished OnDealFinished;
        public event CardEnterRegion OnCardEnterRegion;
        public event CardExitRegion OnCardExitRegion;
        public event CardClicked OnCardClicked;
        public event CardStartTouch OnCardStartTouch;
        public event CardStopTouch OnCardStopTouch;
        public event CardsSwitched OnCardsSwitched;
        public event RegionClicked OnRegionClicked;
        public event TeamRegistered OnTeamRegistered;
        public event SyncedWithPlayer OnSyncedWithPlayer;
        public event CardHandlingSound OnCardHandlingSound;
        /// <summary>
        /// If several handlers are attached, C# multicast invocation returns only the last
        /// handler's bool, so earlier handlers cannot veto a move on their own.
        /// </summary>
        public event RequestCardMoveToRegion OnRequestCardMoveToRegion;

		/// <summary>
		/// These events re-publish the multiplayer service's own events after the manager has
		/// applied its bookkeeping. Game code can subscribe here instead of on the service.
		/// </summary>
		public event MultiplayerService.RoomMessageHandler OnRoomMessage;
        public event MultiplayerService.RoomVariablesUpdateHandler OnRoomVariablesUpdate;
        public event MultiplayerService.PlayerReplacedHandler OnPlayerReplaced;
        public event MultiplayerService.MasterChangedHandler OnMasterChanged;
        public event MultiplayerService.PlayerPauseChangedHandler OnPlayerPaused;
        public event MultiplayerService.UserExitQuickplayRoomHandler OnUserExitQuickplayRoom;
        public event MultiplayerService.ConnectionLostHandler OnConnectionLost;

        /// <summary>
        /// Serialized so it can be set in the inspector, but LayoutGame overwrites it with the
        /// container passed in.
        /// </summary>
        [SerializeField]
        protected GameObject Container;

        /// <summary>
        /// Resources paths stored by LoadBaseGameConfig and read by Resources.Load in LayoutGame,
        /// so config loading has to happen before layout.
        /// </summary>
        private string regionPrefabLocation;
        private string cardPrefabLocation;
        /// <summary>
        /// Never assigned in this class, yet LoadGameConfig, LayoutGame, the coordinate transforms
        /// and the id counters all dereference it. It must be set before any of them run.
        /// </summary>
        protected CardGameBase game;
        protected DeckBase deck;
        protected CardGameService service;
        /// <summary>
        /// Ordered list of active players; ActivePlayer is its first entry. It changes only through
        /// the ActivatePlayer, DeactivatePlayer and ReplaceActivePlayer room messages and through
        /// player replacement, never directly through ActivatePlayer calls.
        /// </summary>
        protected List<CobraPlayer> activePlayers = new List<CobraPlayer>();
        /// <summary>
        /// The master-side member id and team id of this client, set when a RegisterTeams message
        /// names this client. GetClientPlayerId and GetClientTeamId subtract them to rotate ids
        /// into this client's seating.
        /// </summary>
        protected int myPlayerId;
        protected int myTeamId;
        protected CobraRoom room;
        protected CobraPlayer previousMaster;
        protected CobraPlayer master;
        /// <summary>
        /// Registries keyed by lower-cased names. GetLayout and GetSort create a fresh instance of
        /// the stored type on every lookup.
        /// </summary>
        protected Dictionary<string, System.Type> layouts;
        protected Dictionary<string, System.Type> sorts;
        protected Dictionary<string, List<string>> propertySortIndex;
		/// <summary>
		/// Multiplies the upper-right anchor's world position in GetScreenSize to get screenSize in
		/// pixels.
		/// </summary>
		protected int targetHeight;
		/// <summary>
		/// Screen size in pixels, computed in LayoutGame. Every Transform*Position method divides
		/// by it, so those methods give nonsense results before LayoutGame has run.
		/// </summary>
		protected Vector2 screenSize;
        /// <summary>
        /// Null until LayoutGame builds it. Every region lookup, card lookup and player-replacement
        /// pass iterates it.
        /// </summary>
        protected List<IRegion> regionList;
        protected CobraPlayer dealer;
        /// <summary>
        /// Null until a RegisterTeams room message arrives. The team helpers iterate it without a
        /// null check, except OnInternalPlayerReplaced.
        /// </summary>
        protected List<Team> teamList;
        
        /// <summary>
        /// True while a DealCard coroutine is running. A second concurrent deal shares this flag
        /// and completeDeal.
        /// </summary>
        private bool isDealing;
        /// <summary>
        /// Cleared during a full sync so that the region enter and exit callbacks set up in
        /// LayoutGame do not raise OnCardEnterRegion or OnCardExitRegion.
        /// </summary>
        private bool dispatchEvents = true;
        /// <summary>
        /// A stop request raised by CompleteCurrentDeal. DealCard checks it after each of its
        /// waits, then stops and resets it.
        /// </summary>
        private bool completeDeal = false;
        /// <summary>
        /// Latch that makes OnAllClientsAreReady fire at most once per manager instance from room
        /// variable updates. It is never reset here.
        /// </summary>
        private bool handledAllClientsReady;
        /// <summary>
        /// Counts texture-load callbacks of both outcomes, so AllCardTexturesLoaded means every
        /// card has reported back, not that every load succeeded.
        /// </summary>
        private int numLoadedCardTextures;

        public string UID = "default";

        /// <summary>
        /// Unity runs this constructor when it creates the component, so built-in layouts and sorts
        /// are registered before any other code can call AddLayout or AddSort. A later registration
        /// under one of these names is rejected, so the built-in type stays in place.
        /// </summary>
        public CardGameManager() {
            layouts = new Dictionary<string, System.Type>();
            AddLayout("free", typeof(FreeLayout));
            AddLayout("hand", typeof(HandLayout));
            AddLayout("advancedhand", typeof(AdvancedHandLayout));
            AddLayout("deck", typeof(DeckLayout));
            AddLayout("pile", typeof(PileLayout));
            AddLayout("trickpile", typeof(TrickPileLayout));
            AddLayout("openstack", typeof(OpenStackLayout));
            AddLayout("groupedhand", typeof(GroupHandLayout));
            AddLayout("dirtyhand", typeof(DirtyHandLayout));
            AddLayout("crosslayout", typeof(CrossLayout));

            sorts = new Dictionary<string, System.Type>();
            AddSort("no_sort", typeof(NoSort));
            AddSort("suit", typeof(SuitSort));
            AddSort("rank", typeof(RankSort));
            AddSort("suit_rank", typeof(SuitRankSort));
            AddSort("rank_suit", typeof(RankSuitSort));
            AddSort("random", typeof(RandomSort));

            propertySortIndex = new Dictionary<string, List<string>>();
        }

        public CardInputManager CardInputManager {
			get { return GetComponent<CardInputManager>(); }
		}
        public CardGameBase Game {
            get { return game; }
        }
        public bool IsDealing {
            get { return isDealing; }
        }

        /// <summary>
        /// Compares the number of callbacks received with the card count. For example, 52 cards
        /// with 50 callbacks received gives false, even if some of those 50 loads failed.
        /// </summary>
        public bool AllCardTexturesLoaded
        {
            get { return game.CardList.Count == numLoadedCardTextures; }
        }

        /// <summary>
        /// Disable and Enable only toggle input handling on the sibling CardInputManager;
        /// multiplayer handling keeps running.
        /// </summary>
        public void Disable() {
            CardInputManager.Disable();
        }

        public void Enable() {
            CardInputManager.Enable();
        }

        /// <summary>
        /// These Handle methods re-raise input from card and region objects as manager events.
        /// Nothing happens when no handler is attached.
        /// </summary>
        public void HandleCardClick(IRegionObject obj) {
            if (OnCardClicked != null) {
                OnCardClicked(obj);
            }
        }

        public void HandleCardStartTouch(IRegionObject obj) {
            if (OnCardStartTouch != null) {
                OnCardStartTouch (obj);
            }
        }

        public void HandleCardStopTouch(IRegionObject obj) {
            if (OnCardStopTouch != null) {
                OnCardStopTouch (obj);
            }
        }

        public void HandleRegionClick(IRegion region) {
            if (OnRegionClicked != null) {
                OnRegionClicked(region);
            }
        }

        /// <summary>
        /// The single-card overload reports a count of 1. DealCard uses the two-argument form to
        /// report the whole group size once.
        /// </summary>
        public void HandleCardHandlingSound(CardHandlingSoundType type) {
            HandleCardHandlingSound(type, 1);
        }

        public void HandleCardHandlingSound(CardHandlingSoundType type, int numCards) {
            if (OnCardHandlingSound != null) {
                OnCardHandlingSound(type, numCards);
            }
        }

        /// <summary>
        /// Load the game and deck configuration. see also: LoadBaseGameConfig
        /// </summary>
        /// <param name="gameData">The data representing the game configuration</param>
        /// <param name="deckData">The data representing the deck configuration</param>
        /// <param name="deckLayout">The data represnting the deck layour configuration</param>
        /// <param name="regionPrefab">The location of the RegionPrefab</param>
        /// <param name="cardPrefab">The location of the CardPrefab</param>
        public virtual void LoadGameConfig(XmlDocument gameData, XmlDocument deckData, XmlDocument deckLayout,
            string regionPrefabLocation, string cardPrefabLocation) {
            // After parsing, each game card takes its front and back images from the deck card
            // that GetEqualCard pairs with it. A game card without a match keeps whatever front
            // and back it already had, and only a warning is logged.
            LoadBaseGameConfig(gameData, deckData, deckLayout, regionPrefabLocation, cardPrefabLocation);

            foreach (RegionObjectBase cardData in game.CardList) {
                RegionObjectBase matchingDeckCardData = deck.GetEqualCard(cardData);
                if (matchingDeckCardData != null) {
                    cardData.Front = matchingDeckCardData.Front;
                    cardData.Back = matchingDeckCardData.Back;
                } else {
                    Debug.LogWarning("DeckCard not found for " + cardData.Id + 
                        ". This may cause problems if the front and back aren't set in the card.");
                }
            }
        }

        /// <summary>
        /// Base function for loading the xml configuration. This function allows a deck definition
        /// and a deck layout to be loaded seperatly. This function can be used for loading card definitions
        /// which come from other places then the default deckdefinition file.
        /// </summary>
        /// <param name="gameData">The data representing the game configuration</param>
        /// <param name="deckData">The data representing the deck configuration</param>
        /// <param name="deckLayout">The data represnting the deck layour configuration</param>
        /// <param name="regionPrefab">The location of the RegionPrefab</param>
        /// <param name="cardPrefab">The location of the CardPrefab</param>
        protected void LoadBaseGameConfig(XmlDocument gameData, XmlDocument deckData, XmlDocument deckLayout,
            string regionPrefabLocation, string cardPrefabLocation) {
            // Stored for LayoutGame, which loads both prefabs through Resources.Load with these
            // paths.
            this.regionPrefabLocation = regionPrefabLocation;
            this.cardPrefabLocation = cardPrefabLocation;

            // parse all xml
            game.ParseLayoutDataFromXml(gameData);
            game.ParseDeckDataFromXml(deckData);
            // The deck layout is parsed last. LoadGameConfig looks up deck cards right after this
            // returns, so the deck must be fully parsed by then.
            deck.ParseFromXml(deckLayout);
        }

        /// <summary>
        /// The name is lower-cased, so "Hand" and "hand" are the same key. The type must implement
        /// ILayoutBehaviour, and a name that is already registered is refused with an error, so the
        /// first registration wins. For example, AddLayout("HAND", typeof(X)) after construction
        /// logs an error and HandLayout stays.
        /// </summary>
        public void AddLayout(string name, System.Type layout) {
            name = name.ToLowerInvariant();

            if(! typeof(ILayoutBehaviour).IsAssignableFrom(layout)) {
                Debug.LogError("The layout (" + name + ") can not be added because it does not implement ILayoutBehaviour");
                return;
            }

            if(layouts.ContainsKey(name)) {
                Debug.LogError("The layout (" + name + ") is already registered with type: " + layouts[name]);
                return;
            }

            layouts.Add(name, layout);
        }

        /// <summary>
        /// A null or unknown name falls back to a new FreeLayout, and the unknown case logs an
        /// error. Activator.CreateInstance needs a public parameterless constructor on the
        /// registered type, and each call returns a separate instance.
        /// </summary>
        public ILayoutBehaviour GetLayout(string name) { 
            if(name == null) {
                return new FreeLayout();                
            }
            
            name = name.ToLowerInvariant();

            if(!layouts.ContainsKey(name)) {
                Debug.LogError("Layout (" + name + ") not registered in layouts");
                return new FreeLayout();
            }

            return Activator.CreateInstance(layouts[name]) as ILayoutBehaviour;
        }

        /// <summary>
        /// Same rules as AddLayout: the name is lower-cased, the type must implement
        /// ISortBehaviour, and a duplicate name is refused so the first type stays.
        /// </summary>
        public void AddSort(string name, System.Type sort) {
            name = name.ToLowerInvariant();

            if(! typeof(ISortBehaviour).IsAssignableFrom(sort)) {
                Debug.LogError("The sort (" + name + ") can not be added because it does not implement ISortBehaviour");
                return;
            }

            if(sorts.ContainsKey(name)) {
                Debug.LogError("The sort (" + name + ") is already registered with type: " + sorts[name])  ;
                return;
            }

            sorts.Add(name, sort);
        }

        /// <summary>
        /// A null or unknown name yields a new NoSort, and the unknown case logs an error.
        /// Otherwise a fresh instance of the registered type is created per call.
        /// </summary>
        public ISortBehaviour GetSort(string name) {
            if(name == null) {
                return new NoSort();                
            }
                        
            name = name.ToLowerInvariant();

            if(!sorts.ContainsKey(name)) {
                Debug.LogError("Sort (" + name + ") not registered in sorts");
                return new NoSort();
            }

            return Activator.CreateInstance(sorts[name]) as ISortBehaviour;
        }

        /// <summary>
        /// Overwrites any earlier index for the same lower-cased property. The list is stored as
        /// the same reference the caller passed in.
        /// </summary>
        public void SetSortIndex(string propertyName, List<string> sortIndex) {
            propertyName = propertyName.ToLowerInvariant();

            propertySortIndex[propertyName] = sortIndex;
        }

        /// <summary>
        /// An unknown property logs a warning and returns a new empty list that is not stored, so
        /// adding items to it has no lasting effect.
        /// </summary>
        public List<string> GetSortIndex(string propertyName) {
            List<string> sortIndex = null;

            propertyName = propertyName.ToLowerInvariant();

            if(!propertySortIndex.TryGetValue(propertyName, out sortIndex)) {
                DebugConsole.LogWarning("SortIndex not registered for property: " + propertyName);
                sortIndex = new List<string>();
            }

            return sortIndex;
        }

        /// <summary>
        /// The base function for layouting the game. This function should always
        /// be called after loading / changing the game configuration.
        /// </summary>
        /// <param name="container">The gameobject which is going to contain all region and card gameobjects.</param>
        /// <param name="startRegion">The name of the first region which will be active.</param>
        /// <param name="targetHeight">The height which should be reached before the cards are displayed.</param>
		public void LayoutGame(GameObject container, string startRegion, int targetHeight) {
            // Regions are built before cards because every card is first placed at the start
            // region's position. screenSize is computed next, from the targetHeight just assigned,
            // because each region's corner conversion divides by it.
            Container = container;
            this.targetHeight = targetHeight;

            // detect screensize
			screenSize = GetScreenSize();

            // initialize regionList and gameobjects
            regionList = new List<IRegion>(game.RegionList.Count);

            // Each region prefab instance is named after the region id and parented to the
            // container. The prefab must carry a component implementing IRegion, or the calls that
            // follow fail.
            foreach (RegionBase regionData in game.RegionList) {
                GameObject regionInstance = Instantiate(Resources.Load(regionPrefabLocation)) as GameObject;
                regionInstance.name = regionData.Id;
                regionInstance.transform.parent = container.transform;

                IRegion region = regionInstance.GetComponent(typeof(IRegion)) as IRegion;
                region.SetManager(this);
                // Both corners get the region's ZIndex as their z value. TopLeft comes from top
                // and left offsets and BottomRight from bottom and right insets; see the transform
                // methods below.
                region.TopLeft = TransformTopLeftPosition(regionData.Top, regionData.Left, regionData.ZIndex, container.transform.position.z);
                region.BottomRight = TransformBottomRightPosition(regionData.Bottom, regionData.Right, regionData.ZIndex, container.transform.position.z);
                // The region's position is the midpoint of its two corners. Cards are spawned at
                // this point and CenterCardsInRegion teleports cards to it.
                region.Position = (region.BottomRight + region.TopLeft) / 2;
                region.SetData(regionData);
                // The enter and leave callbacks forward to the manager events only while
                // dispatchEvents is true. During a sync they stay silent even though cards change
                // region.
                region.SubscribeRegionEnter((sender, obj) => {
                    if(OnCardEnterRegion != null && dispatchEvents) OnCardEnterRegion(sender, obj); 
                });
                region.SubscribeRegionLeave((sender, obj) => {
                    if(OnCardExitRegion != null && dispatchEvents) OnCardExitRegion(sender, obj); 
                });
                
                regionList.Add(region);
                // Each region is sorted and laid out as soon as it is added, while it may still
                // hold no cards.
                region.SortAndLayout();
            }

            // startRegion must name an existing region id, since its position and instance are
            // read for every card created below.
            IRegion startRegionInstance = GetRegion(startRegion);

            {
                // All card objects sit under one "_cards_container" child rather than under their
                // regions. Region membership is kept separately through SetCurrentRegion.
                GameObject containerGO = new GameObject();
                containerGO.name = "_cards_container";
                containerGO.transform.parent = container.gameObject.transform;

                // initialize cards
                foreach (RegionObjectBase cardData in game.CardList) {
                    // Each card spawns at the start region's x and y with z 0, and starts as a
                    // member of that region.
                    GameObject cardInstance = Instantiate(Resources.Load(cardPrefabLocation)) as GameObject;
                    cardInstance.name = cardData.Id;
                    cardInstance.transform.position = new Vector3(startRegionInstance.Position.x, startRegionInstance.Position.y, 0);
                    cardInstance.transform.parent = containerGO.transform;

                    IRegionObject cardObject = cardInstance.GetComponent(typeof(IRegionObject)) as IRegionObject;
                    cardObject.SetManager(this);
                    cardObject.SetCurrentRegion(startRegionInstance);
                    // The texture callback is attached before SetData. Every callback, successful
                    // or not, advances the counter behind AllCardTexturesLoaded.
                    cardObject.OnTextureLoaded += OnCardTextureLoaded;
                    cardObject.SetData(cardData);
                }
            }
        }

        /// <summary>
        /// Resizes a card so it takes up a configured share of the screen. CardHeight wins over
        /// CardWidth, a value of -1 means unset, and if both are -1 the card keeps its size. Failed
        /// loads skip resizing but are still counted.
        /// </summary>
        void OnCardTextureLoaded(IRegionObject iRegionObject, bool success)
        {
            if (success)
            {
                if (game.CardHeight != -1)
                {
                    // Resize correct card height
                    float bottomScreenY, topScreenY;
                    // The card's current on-screen height is measured from its bounds in screen
                    // pixels with the main camera.
                    bottomScreenY = Camera.main.WorldToScreenPoint(iRegionObject.GetBounds().min).y;
                    topScreenY = Camera.main.WorldToScreenPoint(iRegionObject.GetBounds().max).y;
                    float height = topScreenY - bottomScreenY;
                    // Target height in pixels. For example, CardHeight 192 with ReferenceHeight
                    // 768 on a 1536-pixel-high camera gives 384 px; if the card currently spans
                    // 128 px, resize is 3, so the base scale and the local scale both become 3.
                    float scale = (float)game.CardHeight / (float)game.ReferenceHeight * Camera.main.pixelHeight;
                    Vector3 resize = Vector3.one * scale / height;
                    // The same factor is applied on all three axes, so the width follows the
                    // card's own aspect ratio.
                    iRegionObject.SetBaseScale(resize.x);
                    iRegionObject.GetGameObject().transform.localScale = resize;
                }
                else if (game.CardWidth != -1)
                {
                    float leftScreenX, rightScreenX;
                    leftScreenX = Camera.main.WorldToScreenPoint(iRegionObject.GetBounds().min).x;
                    rightScreenX = Camera.main.WorldToScreenPoint(iRegionObject.GetBounds().max).x;
                    float width = rightScreenX - leftScreenX;
                    // Same calculation on the x axis. For example, CardWidth 100 with
                    // ReferenceWidth 1000 on a 2000-pixel-wide camera targets 200 px; a card
                    // measured at 50 px gets scale 4.
                    float scale = (float)game.CardWidth / (float)game.ReferenceWidth * Camera.main.pixelWidth;
                    Vector3 resize = Vector3.one * scale / width;
                    iRegionObject.SetBaseScale(resize.x);
                    iRegionObject.GetGameObject().transform.localScale = resize;
                }
            }

            // Incremented whatever the outcome, so the counter reaches the card count only once
            // every card has reported back.
            numLoadedCardTextures++;
        }

        /// <summary>
        /// Notify other game players you are ready.
        /// </summary>
        /// <param name="competition">Used noticed others players all are using the same competition definition</param>
        public void NotifyClientIsReady(CobraCompetition competition)
        {
            // Both checks throw instead of returning, so callers must have set Service and Room
            // first.
            if (service == null)
            {
                throw new Exception("Client can't be ready, missing 'Service'");
            }
            if (Room == null)
            {
                throw new Exception("Client can't be ready, missing 'Room'");
            }

            // Offline there are no other clients to wait for: OnAllClientsAreReady fires at once
            // with an empty key map, and handledAllClientsReady is not set.
            if (Room.IsOffline)
            {
                if (OnAllClientsAreReady != null)
                {
                    OnAllClientsAreReady(new Dictionary<CobraPlayer, string>());
                }
            }
            else
            {
                if (service != null && service.Services != null && service.Services.Multiplayer != null)
                {
                    CobraObject roomVariablesToSet = new CobraObject();
                    // The ready flag is keyed by this client's index in room.Players, and
                    // OnInternalRoomVariablesUpdate reads it back by index. Both therefore rely on
                    // every client seeing the same player order. The loop stops at the first seat
                    // that IsMe.
                    for (int i = 0; i < room.Players.Count; i++)
                    {
                        if (room.Players[i].IsMe())
                        {
                            roomVariablesToSet.Put("internal_cobra_var_player_ready_" + i, true);
                            if (competition != null)
                            {
                                roomVariablesToSet.Put("internal_cobra_var_player_ready_" + i + "_comp", competition.Key);
                            }
                            break;
                        }
                    }
                    service.Services.Multiplayer.SetRoomVariables(room, roomVariablesToSet);
                }
            }
        }

        /// <summary>
        /// Passes the data straight to the multiplayer service without the offline or null checks
        /// that NotifyClientIsReady makes.
        /// </summary>
        public void SetRoomVariables(CobraObject data)
        {
            service.Services.Multiplayer.SetRoomVariables(room, data);
        }

        /// <summary>
        /// A delay of exactly 0 moves all cards synchronously. Any other value starts a coroutine
        /// that waits that long and then moves one card at a time.
        /// </summary>
        public void MoveAllCardsToRegion(IRegion toRegion, float delay = 0f, bool dispatchMultiplayerEvent = false) {
            if (delay == 0f) {
                MoveAllCardsToRegion_Part2_Instant(toRegion, dispatchMultiplayerEvent);
            } else {
                StartCoroutine(MoveAllCardsToRegion_Part2(toRegion, delay, dispatchMultiplayerEvent));
            }
        }

        /// <summary>
        /// The target region is part of regionList, so its own cards are also visited. Each list is
        /// walked from the end, so the index stays valid if moving a card takes it out of that
        /// list.
        /// </summary>
        private void MoveAllCardsToRegion_Part2_Instant(IRegion toRegion, bool dispatchMultiplayerEvent) {
            foreach (IRegion r in regionList) {
                for (int i = r.GetRegionObjectList().Count - 1; i >= 0; i--)
                {
                    IRegionObject obj = r.GetRegionObjectList()[i];
                    // With dispatching on, each card goes through MoveCardToRegion, which informs
                    // the service and re-lays out both regions per card. With it off, only the
                    // membership changes, and the single SortAndLayout after the loop updates the
                    // target.
                    if (dispatchMultiplayerEvent) {
                        MoveCardToRegion(obj, toRegion);
                    } else {
                        obj.SetCurrentRegion(toRegion);
                    }
                }
            }

            if (!dispatchMultiplayerEvent) {
                toRegion.SortAndLayout();
            }
        }

        /// <summary>
        /// Coroutine form of the instant move. The list length and element are read again on each
        /// step because the lists can change during the waits between cards.
        /// </summary>
        private IEnumerator MoveAllCardsToRegion_Part2(IRegion toRegion, float delay, bool dispatchMultiplayerEvent) {
            yield return new WaitForSeconds(delay);

            foreach (IRegion r in regionList) {
                for (int i = r.GetRegionObjectList().Count - 1; i >= 0; i--) {
                    IRegionObject obj = r.GetRegionObjectList()[i];

                    // A short pause before each card staggers the movement. WaitForSeconds lasts
                    // at least one frame, so at 60 fps each step takes about 0.0167 s and 52 cards
                    // take roughly 0.87 s after the initial delay.
                    yield return new WaitForSeconds(0.01f);    
                    
                    if (dispatchMultiplayerEvent) {
                        MoveCardToRegion(obj, toRegion);
                    } else {
                        obj.SetCurrentRegion(toRegion);
                    }
                }
            }
            
            if (!dispatchMultiplayerEvent) {
                toRegion.SortAndLayout();
            }
        }
        /// <summary>
        /// Assigning a service with non-null Services subscribes eight internal handlers to its
        /// multiplayer events. The setter never unsubscribes, so assigning the same service again
        /// adds them again; OnDisable is the only place they are removed.
        /// </summary>
        public CardGameService Service
        {
            get { return service; }
            set {
                service = value;

                if (service != null && service.Services != null) {
                    service.Services.Multiplayer.RoomMessage += OnInternalRoomMessage;
                    service.Services.Multiplayer.RoomVariablesUpdate += OnInternalRoomVariablesUpdate;
                    service.Services.Multiplayer.PlayerReplaced += OnInternalPlayerReplaced;
                    service.Services.Multiplayer.MasterChanged += OnInternalMasterChanged;
                    service.Services.Multiplayer.PlayerPauseChanged += OnInternalPlayerPauseChanged;
                    service.Services.Multiplayer.UserExitQuickplayRoom += OnInternalUserExitQuickplayRoom;
                    service.Services.Multiplayer.ConnectionLost += OnInternalConnectionLost;
                    service.Services.Multiplayer.UserMessage += OnInternalUserMessage;
                }
            }
        }

        /// <summary>
        /// Handles direct user messages. A sync message rebuilds this client's state from another
        /// player's snapshot, made by SyncPlayer, by replaying its parts through
        /// OnInternalRoomMessage. A denial makes the refused card's region lay out again.
        /// </summary>
        private void OnInternalUserMessage(Services services, CobraPlayer sender, string message, CobraObject data)
        {
            if (message == "internal_cobra_command_sync") {
                // Region enter and exit events are muted during the replay. The flag is set back
                // after the catch, so a failed sync also restores normal event dispatch.
                dispatchEvents = false;
                try {
					CobraObject userData = data.GetObject("user-data");
					CobraObject engineData = data.GetObject("engine-data");

                    service.Services.Log ("SYNC WITH PLAYER: " + sender + ", room:" + room);

                    // The team part of the snapshot is fed in as a room message, so its internal
                    // command decides what is applied.
                    OnInternalRoomMessage(services, room, sender, engineData.GetObject ("team"));
                    
                    CobraObject[] cardList = engineData.GetObjectArray ("cardList");
                    // Each card entry first gets its owner refreshed from the payload, then is
                    // replayed as a room message of its own. GetObject finds the card only if it
                    // is currently in some region's list.
                    foreach (CobraObject card in cardList) {
                        IRegionObject obj = GetObject (card.GetString ("cardId"));

                        if (card.ContainsKey ("owner")) {
							obj.SetOwner(UpdateAndGetPlayer (card.GetObject("owner")));
                        }

                        OnInternalRoomMessage (services, room, sender, card);
                    }

                    if (OnSyncedWithPlayer != null) {
                        OnSyncedWithPlayer (sender, userData);
                    }

                } catch (Exception e) {
                    // Any failure during sync is shown in an alert with its message and stack
                    // trace instead of being rethrown.
                    UIAlertView.Singleton.Show(e.Message + " - " + e.StackTrace, false);
                }
                dispatchEvents = true;
            } else if (message == "DenyRequestCardMoveToRegion") {
                IRegionObject card = GetObject (data.GetString ("cardId"));

                // Sent back by the master when it refuses a requested move. Laying out the card's
                // current region again returns the card to that region's arrangement.
                card.GetCurrentRegion ().SortAndLayout ();
            }
        }

        /// <summary>
        /// Unity calls this when the component is disabled. It dereferences service.Services
        /// without a null check, so Service must have been assigned by then.
        /// </summary>
        private void OnDisable() {
            service.Services.Multiplayer.RoomMessage -= OnInternalRoomMessage;
            service.Services.Multiplayer.RoomVariablesUpdate -= OnInternalRoomVariablesUpdate;
            service.Services.Multiplayer.PlayerReplaced -= OnInternalPlayerReplaced;
            service.Services.Multiplayer.MasterChanged -= OnInternalMasterChanged;
            service.Services.Multiplayer.PlayerPauseChanged -= OnInternalPlayerPauseChanged;
            service.Services.Multiplayer.UserExitQuickplayRoom -= OnInternalUserExitQuickplayRoom;
            service.Services.Multiplayer.ConnectionLost -= OnInternalConnectionLost;
            service.Services.Multiplayer.UserMessage -= OnInternalUserMessage;
		}

        /// <summary>
        /// Swaps every reference to the old player, matched by Id, for the new one: in team
        /// members, region owners, card owners, the dealer and the active-player list. regionList
        /// must already exist. The dealer field is written directly, so no ChangeDealer message is
        /// sent.
        /// </summary>
        private void OnInternalPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            if (teamList != null)
            {
                foreach (Team team in teamList)
                {
                    foreach (TeamMember member in team.MemberList)
                    {
                        if (member.Player.Id() == oldPlayer.Id())
                        {
                            member.Player = newPlayer;
                        }
					}
				}
            }
            for (int i = 0; i < regionList.Count; i++)
            {
                IRegion region = regionList[i];
                if (region.GetPlayer() != null && region.GetPlayer().Id() == oldPlayer.Id())
                {
                    region.SetPlayer(newPlayer);
                }
                List<IRegionObject> objList = region.GetRegionObjectList();
                foreach (IRegionObject obj in objList)
                {
                    if (obj.GetOwner() != null && obj.GetOwner().Id() == oldPlayer.Id())
                    {
                        obj.SetOwner(newPlayer);
                    }
                }

            }
            if (Dealer != null && Dealer.Id() == oldPlayer.Id())
            {
                dealer = newPlayer;
            }

            // Each matching active entry is replaced in place, so its turn order is kept.
            // OnActivePlayerReplaced fires once per match before the general OnPlayerReplaced.
            for (int i = 0; i < activePlayers.Count; i++)
            {
                CobraPlayer player = activePlayers[i];
                if (player.Id() == oldPlayer.Id())
                {
                    activePlayers[i] = newPlayer;
                    if (OnActivePlayerReplaced != null)
                    {
                        OnActivePlayerReplaced(oldPlayer, newPlayer);
                    }
                }
            }

            if (OnPlayerReplaced != null)
            {
                OnPlayerReplaced(services, room, newPlayer, oldPlayer);
            }
        }

        private void OnInternalUserExitQuickplayRoom(Services services, CobraRoom room, CobraPlayer player) {
            if (OnUserExitQuickplayRoom != null) {
                OnUserExitQuickplayRoom(services, room, player);
            }
        }

        private void OnInternalConnectionLost(Services services, string reason)
        {
            if (OnConnectionLost != null)
            {
                OnConnectionLost(services, reason);
            }
        }

        /// <summary>
        /// Reports this client's pause state to the service, which needs room to be set.
        /// </summary>
        public void HandleApplicationPause(bool pauseStatus)
        {
            Debug.Log("Application is paused :: " + pauseStatus);
            service.PausePlayer(room, Me, pauseStatus);
        }

        public void HandleApplicationQuit()
        {
            Debug.Log("app quit");
        }

        /// <summary>
        /// Checks on every room-variable change whether each human seat has flagged ready, and then
        /// raises OnAllClientsAreReady once. AI seats are skipped. For example, with four seats
        /// where seat 2 is AI, the flags for indices 0, 1 and 3 are read.
        /// </summary>
        private void OnInternalRoomVariablesUpdate(Services services, CobraRoom room, System.Collections.ArrayList changedVars)
        {
            bool allPlayersAreReady = true;

            Dictionary<CobraPlayer, string> competitionKeys = new Dictionary<CobraPlayer, string>();

            for (int i = 0; i < room.Players.Count; i++)
            {
                CobraPlayer player = room.Players[i];
                try
                {
                    // A human seat without a flag, or with a false flag, ends the scan early. The
                    // key map then holds only the seats read before the break.
                    if (!player.IsAI())
                    {
                        if (room.ContainsVariable("internal_cobra_var_player_ready_" + i))
                        {
                            bool playerIsReady = room.GetBoolVariable("internal_cobra_var_player_ready_" + i);
                            string competitionKeyForPlayer = "internal_cobra_var_player_ready_" + i + "_comp";
                            string competitionKey = room.ContainsVariable(competitionKeyForPlayer) ? room.GetStringVariable(competitionKeyForPlayer) : null;
                            competitionKeys.Add(player, competitionKey);
                            service.Services.Log(player + " ready :: " + playerIsReady + " :: for competition: " + competitionKey);

                            if (!playerIsReady)
                            {
                                allPlayersAreReady = false;
                                break;
                            }
                        }
                        else
                        {
                            allPlayersAreReady = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    service.Services.Log(player + " client isn't ready :: THIS SHOULD NEVER HAPPEN");
                    allPlayersAreReady = false;
                    break;
                }
            }

            // The latch is set only when a handler exists, so if nobody is subscribed yet, a later
            // update can still fire the event.
            if (!handledAllClientsReady)
            {
                if (allPlayersAreReady && OnAllClientsAreReady != null)
                {
                    service.Services.Log("All clients are ready");
                    handledAllClientsReady = true;
                    try
                    {
                        OnAllClientsAreReady(competitionKeys);
                    }
                    catch (Exception e)
                    {
                        service.Services.LogException(e);
                    }
                    // After everyone is ready, the master writes false to every human's ready
                    // flag, so later variable updates find players not ready until they notify
                    // again.
                    if (Master.IsMe())
                    {
                        try
                        {
                            CobraObject roomVariablesToSet = new CobraObject();
                            for (int i = 0; i < room.Players.Count; i++)
                            {
                                if (!room.Players[i].IsAI())
                                {
                                    roomVariablesToSet.Put("internal_cobra_var_player_ready_" + i, false);
                                }
                            }
                            service.Services.Multiplayer.SetRoomVariables(room, roomVariablesToSet);
                        }
                        catch (Exception e)
                        {
                            service.Services.LogException(e);
                        }
                    }
                }
            }

            // Subscribers get every variable update, whether or not it completed the ready check.
            if (OnRoomVariablesUpdate != null)
            {
                OnRoomVariablesUpdate(services, room, changedVars);
            }
        }

        /// <summary>
        /// Registration goes through the service. The local teamList is replaced only when the
        /// resulting RegisterTeams room message reaches OnInternalRoomMessage.
        /// </summary>
        public void RegisterTeams(List<Team> teamList) {
            RegisterTeams(teamList, true);
        }
        public void RegisterTeams(List<Team> teamList, bool updateRegions)
        {
            service.RegisterTeams(room, teamList, updateRegions);
        }

        /// <summary>
        /// Every player in the returned list must own a region with this name, because a null entry
        /// throws when its data is read here.
        /// </summary>
        public List<string> GetDealRegionIds(CobraPlayer currentPlayer, string regionName) {
            List<string> regionIds = new List<string>();
            List<IRegion> regions = GetDealRegions(currentPlayer, regionName);

            foreach (IRegion region in regions) {
                regionIds.Add(region.GetData().Id);
            }
            return regionIds;
        }

        /// <summary>
        /// Walks the room seats from the one after currentPlayer around to currentPlayer itself.
        /// For players A, B, C with current player B, the result is the regions of C, A, B. A
        /// player without a matching region adds a null entry.
        /// </summary>
        public List<IRegion> GetDealRegions(CobraPlayer currentPlayer, string regionName) {
            List<IRegion> regions = new List<IRegion>();
            var count = 0;
            var fallbackCounter = 0;
            while (count <= Room.Players.Count) {
                foreach (CobraPlayer player in Room.Players) {
                    if (count != 0) {
                        count++;
                        regions.Add(GetRegion(player, regionName));
                    } else if(player.Id() == currentPlayer.Id()) {
                       count++;
                    }
                    if (count > Room.Players.Count) {
                        break;
                    }
                }
                // If currentPlayer is not in the room, count never leaves 0. After four passes the
                // loop gives up with a warning and an empty list.
                if (++fallbackCounter > 3) {
                    DebugConsole.LogWarning("Not all deal regions we're found, only "+ regions.Count+" with counter "+count);
                    break;
                }
            }
            return regions;
        }

        /// <summary>
        /// Counts all team members, then steps that many times through GetNextPlayerByTeams
        /// starting after currentPlayer. For teams [A, C] and [B, D] with current player A, the ids
        /// come out in the order B, C, D, A. Each visited player must own a region with this name.
        /// </summary>
        public List<string> GetDealRegionsByTeam(CobraPlayer currentPlayer, string regionName)
        {
            List<string> regions = new List<string>();
            int num = 0;
            for (int i = 0; i < teamList.Count; i++)
            {
                Team team = teamList[i];
                foreach (TeamMember member in team.MemberList)
                {
                    num++;
                }
            }
            while(num > 0)
            {
                currentPlayer = GetNextPlayerByTeams(currentPlayer);
                regions.Add(GetRegion(currentPlayer, regionName).GetData().Id);
                num--;
            }
            return regions;
        }

        /// <summary>
        /// The first active player is used as the previous one. With no active player, a random
        /// seat is chosen.
        /// </summary>
        public CobraPlayer GetNextPlayer() {
            return GetNextPlayer(ActivePlayer);
        }

        public CobraPlayer GetNextPlayer(CobraPlayer prev) {
            if (prev == null) {
                return Room.Players.GetRandom();
            } else {
                // The next seat wraps around with modulo. A player not found in the room has index
                // -1, so the first seat is returned.
                int prevIndex = Room.Players.IndexOf(prev);
                return Room.Players[(prevIndex + 1) % Room.Players.Count];
            }
        }

        /// <summary>
        /// Returns null when nobody is active, instead of choosing a random player.
        /// </summary>
        public CobraPlayer GetNextPlayerByTeams()
        {
            if (activePlayers.Count > 0) {
                return GetNextPlayerByTeams(ActivePlayer);
            } else {
                return null;
            }
        }
        
        /// <summary>
        /// Alternates between teams, moving one member slot further each time the last team wraps
        /// to the first. Examples: member 0 of team 0 goes to member 0 of team 1; member 0 of the
        /// last team goes to member 1 of team 0. A player not found in any team yields null.
        /// </summary>
        public CobraPlayer GetNextPlayerByTeams(CobraPlayer currentPlayer)
        {
            for (int i = 0; i < teamList.Count; i++)
            {
                Team team = teamList[i];

                for (int j = 0; j < team.MemberList.Count; j++)
                {
                    TeamMember member = team.MemberList[j];
                    if (member.Player.Id() == currentPlayer.Id())
                    {
                        int nextTeamIndex = (i + 1);
                        int nextMemberIndex = j;
                        if (nextTeamIndex == teamList.Count)
                        {
                            // The member slot is advanced and wrapped using the size of the
                            // current player's team, then used to index another team. The next
                            // team must therefore have at least that many members.
                            nextMemberIndex++;
                            if (nextMemberIndex > team.MemberList.Count - 1)
                            {
                                nextMemberIndex = 0;
                            }
                        }
                        if (nextTeamIndex > teamList.Count - 1) nextTeamIndex = 0;

                        return teamList[nextTeamIndex].MemberList[nextMemberIndex].Player;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists every team member who is not a teammate of player. player is left out only if they
        /// belong to a team; a player without a team gets every member back.
        /// </summary>
        public List<CobraPlayer> GetOpponents(CobraPlayer player)
        {
            List<CobraPlayer> opponents = new List<CobraPlayer>();
            foreach (Team team in teamList)
            {
                foreach (TeamMember member in team.MemberList)
                {
                    if (!AreTeamMates(player, member.Player))
                    {
                        opponents.Add(member.Player);
                    }
                }
            }
            return opponents;
        }

        public CobraPlayer GetPlayerById(int id)
        {
            foreach (CobraPlayer player in room.Players)
            {
                if (player.Id() == id)
                {
                    return player;
                }
            }
            return null;
        }

        public Team GetTeamById(int id)
        {
            foreach (Team team in teamList)
            {
                if (team.Id == id)
                {
                    return team;
                }
            }
            return null;
        }

        /// <summary>
        /// A null player, or one found in no team, yields null. Team.Contains decides membership.
        /// </summary>
        public Team GetTeamByPlayer(CobraPlayer player)
        {
            if (player == null)
            {
                return null;
            }
            foreach (Team team in teamList)
            {
                if (team.Contains(player))
                {
                    return team;
                }
            }
            return null;
        }

        /// <summary>
        /// Throws if player belongs to no team, because the null team returned by GetTeamByPlayer
        /// is dereferenced.
        /// </summary>
        public bool PlayerIsPartOfTeam(CobraPlayer player, Team team)
        {
            return GetTeamByPlayer(player).Id == team.Id;
        }

        /// <summary>
        /// Plain negation of AreTeamMates, so a player without a team counts as an opponent of
        /// everyone, themselves included.
        /// </summary>
        public bool AreOpponents(CobraPlayer player1, CobraPlayer player2)
        {
            return !AreTeamMates(player1, player2);
        }

        /// <summary>
        /// True only when both players have a team and the team ids match. A null or teamless
        /// player is never anyone's teammate.
        /// </summary>
        public bool AreTeamMates(CobraPlayer player1, CobraPlayer player2)
        {
            var team1 = GetTeamByPlayer(player1);
            var team2 = GetTeamByPlayer(player2);
            return team1 != null && team2 != null && team1.Id == team2.Id;
        }

        /// <summary>
        /// An id with no player in the room becomes null, so the result is false.
        /// </summary>
        public bool AreTeamMates(int player1ID, int player2ID)
        {
            return AreTeamMates(GetPlayerById(player1ID), GetPlayerById(player2ID));

        }

        /// <summary>
        /// Compares references, not ids, so a Team object rebuilt from a message with the same id
        /// returns -1.
        /// </summary>
        public int GetTeamIndex(Team team)
        {
            for (int i = 0; i < teamList.Count; i++)
            {
                if (team == teamList[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the other members of player's team, leaving out player by id. A player without a
        /// team gets an empty list.
        /// </summary>
        public List<TeamMember> GetTeamMatesByPlayer(CobraPlayer player)
        {
            Team team = GetTeamByPlayer(player);
            List<TeamMember> teammates = new List<TeamMember>();
            if (team != null)
            {
                foreach (TeamMember member in team.MemberList)
                {
                    if (member.Player.Id() != player.Id())
                    {
                        teammates.Add(member);
                    }
                }
            }
            return teammates;
        }

        /// <summary>
        /// By default the message is not echoed back to the sender.
        /// </summary>
        public void SendRoomMessage(CobraObject data)
        {
            SendRoomMessage(data, false);
        }

        /// <summary>
        /// Does nothing without a room. Offline, nothing is sent; if an echo is requested, the
        /// message is handed to the service's event manager as if Me had sent it, for local
        /// handlers. Online, the message goes to the room with the echo flag passed on.
        /// </summary>
        public void SendRoomMessage(CobraObject data, bool receiveOnThisClient)
        {

            if (room == null) return;

            if (room.IsOffline)
            {
                if (receiveOnThisClient)
                {
                    service.Services.Multiplayer.EventManager.DispatchRoomMessageHandler(Me, room, data);
                }
            }
            else
            {
                service.Services.Multiplayer.SendMessageToRoom(room, data, receiveOnThisClient);
            }
        }

        /// <summary>
        /// Shuffle all the cards in a specific region
        /// </summary>
        /// <param name="region">The region name for which the cards should be shuffled</param>
        /// <param name="shuffleType">How the cards should be shuffled</param>
        public void ShuffleCards(string region, ShuffleType type = ShuffleType.FULL) {
            // The region is looked up by id. An unknown id gives null, and the shuffle then fails.
            IRegion regionInstance = GetRegion(region);
            ShuffleCards(regionInstance, type);
        }

        /// <summary>
        /// Shuffle all the cards in a specific region
        /// </summary>
        /// <param name="region">The region for which the cards should be shuffled</param>
        /// <param name="shuffleType">How the cards should be shuffled</param>
        public void ShuffleCards(IRegion region, ShuffleType type) {
            // Shuffles locally first, then passes the resulting card order to the service, so
            // other clients can reproduce it in their CardsShuffled handler. The local finish
            // event fires immediately.
            region.Shuffle(type);
            service.CardsShuffled(room, region.GetRegionObjectList());

            if (OnShuffleFinished != null) {
                OnShuffleFinished();
            }
        }

        public void CenterCardsInRegion(IRegion reg)
        {
            // Moves every card of the region to the region's centre at once, without animation.
            TeleportCards(reg.Position, reg.GetRegionObjectList().ToArray());
        }

		public void TeleportCards(Vector3 worldPosition, params IRegionObject[] cards)
		{
			foreach (IRegionObject card in cards)
			{
                // Any running tween is stopped before the position is set, so it cannot carry on
                // moving the card after the jump.
                card.StopiTweenMoveTo();
				card.GetGameObject().transform.position = worldPosition;
			}
		}

        /// <summary>
        /// Switches the cards of region 1 with those of region 2
        /// </summary>
        /// <param name="region1">first region for which the cards will be switched</param>
        /// <param name="region2">second region for which the cards will be switched</param>
        public void SwitchCards(IRegion region1, IRegion region2) {
            // Local swap only: no multiplayer message is sent.
            SwitchCards(region1, region2, false);
        }

        private void SwitchCards(IRegion region1, IRegion region2, bool dispatchMultiplayer) {
            // The two regions exchange the list objects themselves, not copies. Each moved card
            // then has its region set and its owner set to the new region's player, which is null
            // for an unowned region.
            List<IRegionObject> tempList1 = region1.GetRegionObjectList();
            List<IRegionObject> tempList2 = region2.GetRegionObjectList();

            region1.__SetRegionObjectList(tempList2);
            region2.__SetRegionObjectList(tempList1);

            foreach (IRegionObject tempObj in tempList1) {
                tempObj.SetCurrentRegion(region2);
                tempObj.SetOwner(region2.GetPlayer());
            }

            foreach (IRegionObject tempObj in tempList2)
            {
                tempObj.SetCurrentRegion(region1);
                tempObj.SetOwner(region1.GetPlayer());
            }

            region1.SortAndLayout();
            region2.SortAndLayout();

            // OnCardsSwitched fires after a fixed wait, not when the layout animation actually
            // ends.
            StartCoroutine(WaitUntilSortAndLayoutFinished(() => {
                if (OnCardsSwitched != null)
                {
                    OnCardsSwitched(region1, region2);
                }
            }));
        }

        /// <summary>
        /// Move certain card(s) to another region
        /// </summary>
        /// <param name="fromRegion">the source region.</param>
        /// <param name="toRegion">the target region.</param>
        /// <param name="finished">called when the movement is finished.</param>
        public void MoveCards(IRegion fromRegion, IRegion toRegion, Action finished) {
            // Cloning..
            List<IRegionObject> tempList = new List<IRegionObject>(fromRegion.GetRegionObjectList());

            // The cards were copied into tempList first because the source list is cleared right
            // after. The lists are edited directly, then each card's region is set. Only the
            // target is laid out again, and finished must not be null.
            toRegion.GetRegionObjectList().AddRange(tempList);
            fromRegion.GetRegionObjectList().Clear();

            foreach (IRegionObject obj in tempList) {
                obj.SetCurrentRegion(toRegion);
            }
        
            toRegion.SortAndLayout();
            StartCoroutine(WaitUntilSortAndLayoutFinished(finished));
        }

        /// <summary>
        /// Waits a fixed 1.2 s, then queues the callback on the main thread through Loom. Every
        /// "after layout" callback in this class is timed this way.
        /// </summary>
        private IEnumerator WaitUntilSortAndLayoutFinished(Action finished)
        {            
            yield return new WaitForSeconds(1.2f);
            Loom.QueueOnMainThread(() => {
                finished();
            });
        }

        /// <summary>
        /// Move a card to the region
        /// </summary>
        /// <param name="card">the card to be moved.</param>
        /// <param name="regionView">the target region</param>
        public void MoveCardToRegion(IRegionObject card, IRegion regionView) {
			// No placement is requested, so the zero vectors are ignored.
			MoveCardToRegion(card, regionView, Vector3.zero, Vector3.zero, false);
        }
		
        /// <summary>
        /// Move a card to the region and place it at the given position
        /// </summary>
        /// <param name="card">the card to be moved.</param>
        /// <param name="regionView">the target region</param>
        /// <param name="toPos">the position on the screen (0,0) top-left, (region.width, region.height) bottom-right</param>
        /// <param name="toRotation">the rotation of the card after the movement.</param>
		public void MoveCardToRegion(IRegionObject card, IRegion regionView, Vector3 toPos, Vector3 toRotation) {
			// Requests placement at toPos and toRotation, which the private overload honours only
			// for a FreeLayout target.
			MoveCardToRegion(card, regionView, toPos, toRotation, true);
		}
		
        private void MoveCardToRegion(IRegionObject card, IRegion regionView, Vector3 toPos, Vector3 toRotation, bool doPlace) {
            // Any target whose layout is not FreeLayout cancels placement, because its layout
            // positions the cards itself.
            if (!(regionView.LayoutBehavior is FreeLayout)) {
                if (doPlace) {
                    doPlace = false;
                }
            }

            // The source region is read before SetCurrentRegion changes it. It is then laid out
            // again only if its id differs from the target's, while the target is always laid out
            // again.
            IRegion fromRegion = card.GetCurrentRegion();

            if (doPlace) {
                card.SetQueuedPosition(toPos);
                card.SetQueuedRotation(toRotation);
            }

            // The service is told about the move before the local change.
            service.CardMoved(room, card, regionView);

            card.SetCurrentRegion(regionView);

            if (fromRegion != null && fromRegion.GetData().Id != regionView.GetData().Id) {
                fromRegion.SortAndLayout();
            }

            regionView.SortAndLayout();
        }

        /// <summary>
        /// Stops the deal corouting from continuing.
        /// </summary>
        public void CompleteCurrentDeal() {
            // Only sets a flag, and only while a deal is running. DealCard stops at its next check
            // without raising OnDealFinished, and cards already dealt stay where they are.
            if (isDealing) {
                completeDeal = true;
            }
        }


        /// <summary>
        /// Perform the deal on the manager. The animation will cascade down the dealpattern
        /// </summary>
        /// <param name="fromRegion">the region from wich the cards will be dealt</param>
        /// <param name="dealTimes">the number of times the deal pattern should dispatched</param>
        /// <param name="dealPattern">a list of integers indication how many cards should be dealt at the destination</param>
        /// <param name="toRegionList">a list of regions where the cards are mapped to.</param>
        /// <param name="delayBetweenEachRegion">the delay between the dealpattern reaches the end and the
        /// rotation to the next region</param>
        /// <param name="dispatchFinish">indicate if the finish event should be dispatched after the deal is complete</param>
        public void Deal(
            string fromRegion, int dealTimes, int[] dealPattern, string[] toRegionList,
            float delayBetweenEachRegion, float delayBetweenEachCard, bool dispatchFinish = true, bool dispatchMultiplayerEvent = false, bool dispatchFinishMultiplayerEvent = false) {

            // Region ids are resolved here. An unknown id becomes null and the deal fails once it
            // starts.
            IRegion fromRegionInstance = GetRegion(fromRegion);

            List<IRegion> toRegionInstances = new List<IRegion>(toRegionList.Length);
            foreach (string toRegion in toRegionList)
            {
                toRegionInstances.Add(GetRegion(toRegion));
            }

            Deal(fromRegionInstance, dealTimes, dealPattern, toRegionInstances.ToArray(),
                delayBetweenEachRegion, delayBetweenEachCard, dispatchFinish,
                dispatchMultiplayerEvent, dispatchFinishMultiplayerEvent);
        }

        /// <summary>
        /// Perform the deal on the manager. The animation will cascade down the dealpattern
        /// </summary>
        /// <param name="fromRegion">the region from wich the cards will be dealt</param>
        /// <param name="dealTimes">the number of times the deal pattern should dispatched</param>
        /// <param name="dealPattern">a list of integers indication how many cards should be dealt at the destination</param>
        /// <param name="toRegionList">a list of regions where the cards are mapped to.</param>
        /// <param name="delayBetweenEachRegion">the delay between the dealpattern reaches the end and the
        /// rotation to the next region</param>
        /// <param name="dispatchFinish">indicate if the finish event should be dispatched after the deal is complete</param>
        public void Deal(
            IRegion fromRegion, int dealTimes, int[] dealPattern, IRegion[] toRegionList,
            float delayBetweenEachRegion, float delayBetweenEachCard, bool dispatchFinish = true, bool dispatchMultiplayerEvent = false, bool dispatchFinishMultiplayerEvent = false) {
            
            // Starts the deal as a coroutine and returns at once; IsDealing tells whether it is
            // still running.
            StartCoroutine(DealCard(
                    fromRegion, dealTimes, dealPattern, toRegionList,
                    delayBetweenEachRegion, delayBetweenEachCard, 
                    dispatchFinish, dispatchMultiplayerEvent, dispatchFinishMultiplayerEvent));
        }
        
        /// <summary>
        /// Deals in this order: for each round, for each pattern entry, every target region in turn
        /// receives that many cards. With pattern {3, 2} and regions N, E, S, W, each gets 3 cards,
        /// then each gets 2. Cards come off the end of the source list.
        /// </summary>
        private IEnumerator DealCard(IRegion fromRegion, int dealTimes, int[] dealPattern, IRegion[] toRegionList,
            float delayBetweenEachRegion, float delayBetweenEachCard, bool dispatchFinish, bool dispatchCardMultiplayerEvent, bool dispatchFinishMultiplayerEvent) {
            
            isDealing = true;
            // This is the source region's live list. Each step takes its last element, so progress
            // depends on SetCurrentRegion removing the card from this list.
            List<IRegionObject> cards = fromRegion.GetRegionObjectList();

            int totalCardsToDeal = 0;
            foreach (int i in dealPattern) {
                totalCardsToDeal += i;
            }
            // The planned total is the sum of the pattern times rounds times targets. For example,
            // {3, 2} with 1 round and 4 targets gives 20. A total above the source size only logs
            // a warning.
            totalCardsToDeal *= dealTimes * toRegionList.Length;

            if (totalCardsToDeal > cards.Count) {
                Debug.LogWarning("invalid dealpattern: not enough cards in region '" + fromRegion + "'");
            }

            for (int dealTime = 0; dealTime < dealTimes; dealTime++) {
                foreach (int numCards in dealPattern) {
                    foreach (IRegion toRegion in toRegionList) {
                        for (int i = 0; i < numCards; i++) {
                            // When the source runs dry, the coroutine waits 1.2 s for layouts to
                            // settle, sends DealFinished through the service if asked, raises
                            // OnDealFinished if dispatchFinish is set, and ends.
                            if (cards.Count <= 0)
                            {
                                yield return new WaitForSeconds(1.2f);
                                if (completeDeal) {
                                    isDealing = false;
                                    completeDeal = false;
                                    yield break;
                                }
                                if (dispatchFinishMultiplayerEvent) {
                                    service.DealFinished(room, fromRegion.GetData().Id);
                                }
                                isDealing = false;
                                if (OnDealFinished != null) {
                                    if (dispatchFinish)
                                    {
                                        isDealing = false;
                                        OnDealFinished(fromRegion);
                                    }
                                }
                                yield break;
                            }
                            IRegionObject card = cards.Last();

                            //// always sound for all cards in deal
                            if (i == 0) {
                                // The sound is sent once per group, at its first card, with the
                                // group size as the card count.
                                HandleCardHandlingSound(CardHandlingSoundType.DEAL, numCards); 
                            }
                            if (dispatchCardMultiplayerEvent) {
                                service.CardMoved(room, card, toRegion);
                            }

                            // The card's starting z is the smaller of the game's FloatZ and the z
                            // for its future index in the target. It is set before the region
                            // change.
                            float dealStartZ = Mathf.Min(GetData().FloatZ, card.GetCardZPosForIndex(toRegion.GetRegionObjectList().Count + 1));
                            
                            card.SetZpos(dealStartZ);
                            card.SetCurrentRegion(toRegion);

                            // Both regions are laid out again after every single card.
                            fromRegion.SortAndLayout();
                            toRegion.SortAndLayout();

                            // Reached at the last planned card. After 1.2 s the finish is reported
                            // here, and the loop then runs its normal last wait. A pattern whose
                            // total is 0 never reaches this point, so no finish event fires.
                            if (totalCardsToDeal == 1) {
                                yield return new WaitForSeconds(1.2f);

                                if (completeDeal) {
                                    isDealing = false;
                                    completeDeal = false;
                                    yield break;
                                }
                                if (dispatchFinishMultiplayerEvent) {
                                    service.DealFinished(room, fromRegion.GetData().Id);
                                }
                                if (OnDealFinished != null) {
                                    if (dispatchFinish) {
                                        // isDealing is cleared here only when a handler exists and
                                        // dispatchFinish is set; otherwise the coroutine clears it
                                        // when the loops end.
                                        isDealing = false;
                                        OnDealFinished(fromRegion);
                                    }
                                }
                            }
                            totalCardsToDeal -= 1;
                            yield return new WaitForSeconds(delayBetweenEachCard);
                            if (completeDeal) {
                                isDealing = false;
                                completeDeal = false;
                                yield break;
                            }
                        }
                        // After each region's group, the coroutine pauses before the next region
                        // and checks again for a stop request.
                        yield return new WaitForSeconds(delayBetweenEachRegion);
                        if (completeDeal) {
                                isDealing = false;
                                completeDeal = false;
                                yield break;
                            }
                    }
                }
            }

            // Normal end of the loops. Any finish event was already raised in the last-card
            // branch.
            isDealing = false;
        }

        /// <summary>
        /// Perform an instant deal on the manager.
        /// </summary>
        /// <param name="fromRegion">the region from wich the cards will be dealt</param>
        /// <param name="dealTimes">the number of times the deal pattern should dispatched</param>
        /// <param name="dealPattern">a list of integers indication how many cards should be dealt at the destination</param>
        /// <param name="toRegionList">a list of regions where the cards are mapped to.</param>
        public void InstantDeal(string fromRegion, int dealTimes, int[] dealPattern, string[] toRegionList) {

            // Region ids are resolved here; an unknown id becomes null.
            IRegion fromRegionInstance = GetRegion(fromRegion);

            List<IRegion> toRegionInstances = new List<IRegion>(toRegionList.Length);
            foreach (string toRegion in toRegionList)
            {
                toRegionInstances.Add(GetRegion(toRegion));
            }

            InstantDeal(fromRegionInstance, dealTimes, dealPattern, toRegionInstances.ToArray());
        }
        

        /// <summary>
        /// Perform an instant deal on the manager.
        /// </summary>
        /// <param name="fromRegion">the region from wich the cards will be dealt</param>
        /// <param name="dealTimes">the number of times the deal pattern should dispatched</param>
        /// <param name="dealPattern">a list of integers indication how many cards should be dealt at the destination</param>
        /// <param name="toRegionList">a list of regions where the cards are mapped to.</param>
        public void InstantDeal(
            IRegion fromRegion, int dealTimes, int[] dealPattern, IRegion[] toRegionList) {
            // Same dealing order as DealCard, but without delays, sounds, events or service
            // messages. An empty source only skips the rest of the current group. Every region is
            // laid out once at the end, not just the two involved.
            List<IRegionObject> cards = fromRegion.GetRegionObjectList();
            for (int dealTime = 0; dealTime < dealTimes; dealTime++) {
                foreach (int numCards in dealPattern) {
                    foreach (IRegion toRegion in toRegionList) {
                        for (int i = 0; i < numCards; i++) {
                            if (cards.Count <= 0) {
                                break;
                            }
                            IRegionObject card = cards.Last();
                            float dealStartZ = Mathf.Min(GetData().FloatZ, card.GetCardZPosForIndex(toRegion.GetRegionObjectList().Count + 1));
                            card.SetZpos(dealStartZ);
                            card.SetCurrentRegion(toRegion);
                        }
                    }
                }
            }
            foreach (IRegion r in regionList) {
                r.SortAndLayout();
            }
        }

        /// <summary>
        /// Replaces the team list. When asked, each team's master-side id, and then each member's,
        /// is rotated into this client's id space and used to tag regions. Errors are logged per
        /// team or member, so one bad entry does not stop the others. OnTeamRegistered fires either
        /// way.
        /// </summary>
        private void SetTeamList(List<Team> teamList, bool updateRegions)
        {
            this.teamList = teamList;

            if (updateRegions)
            {
                foreach (Team team in teamList)
                {
                    try
                    {
                        int teamId = GetClientTeamId(team.Id);
                        List<IRegion> regions = GetRegionsByTeamId(teamId);
                        foreach (IRegion region in regions)
                        {
                            service.Services.Log("Region " + region.GetData().Id + " belongs to " + team.Name);
                            region.SetTeam(team);
                        }
                    }
                    catch (Exception e)
                    {
                        service.Services.LogException(e);
                    }
                    foreach (TeamMember member in team.MemberList)
                    {
                        try
                        {
                            int playerId = GetClientPlayerId(member.PlayerId);
                            List<IRegion> regions = GetRegionsByPlayerId(playerId);
                            foreach (IRegion region in regions)
                            {
                                service.Services.Log("Region " + region.GetData().Id + " belongs to " + member.Player);
                                region.SetPlayer(member.Player);
                            }
                        }
                        catch (Exception e)
                        {
                            service.Services.LogException(e);
                        }
                    }
                }
            }

            if (OnTeamRegistered != null) {
                OnTeamRegistered(teamList);
            }
        }

        /// <summary>
        /// Syncs a specific player with the current state of the game
        /// </summary>
        /// <param name="player">the player to sync with</param>
        /// <param name="data">additional userdata to put into the custom sync route</param>
        public void SyncPlayer(CobraPlayer player, CobraObject data) {
            // Snapshots the team data and the region of every card in every region under
            // "engine-data", plus the caller's data under "user-data". OnInternalUserMessage on
            // the receiving client reads back these same keys.
            CobraObject syncData = new CobraObject();

            CobraObject engineData = new CobraObject ();
            List<CobraObject> moveDataList = new List<CobraObject> ();

            foreach (IRegion region in regionList) {
                foreach (IRegionObject card in region.GetRegionObjectList()) {
                    moveDataList.Add (service.ParseCardMoveData (card, region));
                }
            }

            engineData.Put ("team", service.ParseRegisterTeamData (teamList, true));
            engineData.Put ("cardList", moveDataList.ToArray ());

            syncData.Put ("engine-data", engineData);
            syncData.Put ("user-data", data);

            service.SyncWithPlayer(player, syncData);
        }

        /// <summary>
        /// Activates a player to perform its action
        /// </summary>
        /// <param name="player">player to be activated</param>
        /// <param name="action">string description of the action</param>
        /// <param name="time">the timeout value before the deactivateplayer is dispatched</param>
        /// <param name="deactivateAllPlayers">Indicates if all other players must be deactivated</param>
        public void ActivatePlayer(CobraPlayer player, string action, float time, bool deactivateAllPlayers = false)
        {
            // activePlayers does not change here. It changes only when the service's
            // ActivatePlayer message comes back through OnInternalRoomMessage.
            if (deactivateAllPlayers) {
                DeactivateAllPlayers();
            }
            service.ActivatePlayer(room, player, action, time);
        }

        public void DeactivateAllPlayers() {
            // Sends one deactivation per active player, walking from the end so the loop stays
            // valid if a deactivation removes entries from activePlayers while it runs.
            for (int i = activePlayers.Count - 1; i >= 0; i--) {
                service.DeactivatePlayer(room, activePlayers[i]);
            }
        }
        /// <summary>
        /// Activates a player to perform its action
        /// </summary>
        /// <param name="player">player to be activated</param>
        /// <param name="action">string description of the action</param>
        /// <param name="time">the timeout value before the deactivateplayer is dispatched</param>
        /// <param name="delay">the wait from the moment the method is called </param>
        /// <param name="deactivateAllPlayers">Indicates if all other players must be deactivated</param>
        public void ActivatePlayer(CobraPlayer player, string action, float time, float delay, bool deactivateAllPlayers = false)
        {
            // The delayed overloads wait with WaitForSeconds, then make the ordinary call.
            StartCoroutine(ActivatePlayerCoroutine(player, action, time, delay, deactivateAllPlayers));
        }
        private IEnumerator ActivatePlayerCoroutine(CobraPlayer player, string action, float time, float delay, bool deactivateAllPlayers = false) {
            yield return new WaitForSeconds(delay);
            ActivatePlayer(player, action, time, deactivateAllPlayers);
        }

        /// <summary>
        /// Deactivates a player . Required to manually deactivate a player when
        /// ActivatePlayer is called with time == 0f.
        /// </summary>
        /// <param name="player">player to be deactivated</param>
        public void DeactivatePlayer(CobraPlayer player) {
            // Like activation, this only asks the service; the local list changes when the
            // DeactivatePlayer message arrives.
            service.DeactivatePlayer(room, player);
        }

        /// <summary>
        /// Deactivates a player . Required to manually deactivate a player when
        /// ActivatePlayer is called with time == 0f.
        /// </summary>
        /// <param name="player">player to be deactivated</param>
        /// <param name="delay">the wait from the moment the method is called </param>
        public void DeactivatePlayer(CobraPlayer player, float delay) {
            StartCoroutine(DeactivatePlayerCoroutine(player, delay));            
        }

        private IEnumerator DeactivatePlayerCoroutine(CobraPlayer player, float delay) {
             yield return new WaitForSeconds(delay);
             DeactivatePlayer(player);
        }

        /// <summary>
        /// Rotates a master-side player id so that this client's own id becomes 0. For example,
        /// with 4 distinct player ids and myPlayerId 2, master ids 2, 3, 0 and 1 become 0, 1, 2 and
        /// 3.
        /// </summary>
        private int GetClientPlayerId(int masterPlayerId) {
            int clientPlayerId = masterPlayerId - myPlayerId;
            if (clientPlayerId < 0) {
                clientPlayerId = NumPlayerIds + clientPlayerId;
            }
            return clientPlayerId;
        }

        /// <summary>
        /// Same rotation for team ids. For example, with 2 teams and myTeamId 1, master team 1
        /// becomes 0 and master team 0 becomes 1.
        /// </summary>
        private int GetClientTeamId(int masterTeamId) {
            int clientTeamId = masterTeamId - myTeamId;
            if (clientTeamId < 0) {
                clientTeamId = NumTeamIds + clientTeamId;
            }
            return clientTeamId;
        }

        #region member properties

        public List<Team> TeamList
        {
            get
            {
                return teamList;
            }
        }

        public CardGameBase GetData() {
            return game;
        }

        #endregion

        #region member info

        /// <summary>
        /// Must be set before any networked call. Most members read room without a null check.
        /// </summary>
        public CobraRoom Room {
            set { room = value; }
            get { return room; }
        }

        private void OnInternalMasterChanged(Services services, CobraRoom room, CobraPlayer master)
        {
			service.Services.Log("OnInternalMasterChanged");
            if (OnMasterChanged != null)
            {
                OnMasterChanged(services, room, master);
            }
        }
        private void OnInternalPlayerPauseChanged(Services services, CobraPlayer player, bool pauseStatus) {
			if (OnPlayerPaused != null) {
				OnPlayerPaused(services, player, pauseStatus);
			}
		}

        /// <summary>
        /// Moves one seat left or right with wrap-around. The direction is reduced to its sign, so
        /// -3 acts as -1, and 0 throws a DivideByZeroException in the integer division.
        /// </summary>
        public CobraPlayer GetPlayerNextTo(CobraPlayer player, int direction) {
			DebugConsole.Log ("GetPlayerNextTo - player: " + player + " direction: " + direction);
			direction /= Mathf.Abs (direction);
			int playerRoomIndex = room.Players.IndexOf(player);
			int newPlayerRoomIndex = playerRoomIndex + direction;
			UnityEngine.Debug.Log ("GetPlayerNextTo - playerRoomIndex: " + playerRoomIndex + " newPlayerRoomIndex: " + newPlayerRoomIndex + " room: " + room + " countPlayers: " + room.Players.Count);
			// Indices past either end wrap to the opposite end. A player not in the room has index
			// -1, so direction +1 gives the first seat and -1 gives the last.
			if (newPlayerRoomIndex >= room.Players.Count) {
				return room.Players [0];
			} else if(newPlayerRoomIndex < 0) {
				return room.Players [room.Players.Count - 1];
			} else {
				return room.Players [newPlayerRoomIndex];
			}
        }

        /// <summary>
        /// Me, Master and PreviousMaster read straight from room and throw if Room has not been
        /// set.
        /// </summary>
        public CobraPlayer Me
        {
            get
            {
                return room.Me;
            }
        }

		public CobraPlayer Master
		{
			get
			{
                return room.Master;
			}
		}

        public CobraPlayer PreviousMaster
        {
            get
            {
                return room.PreviousMaster;
            }
        }

        public bool IsMaster
        {
            get
            {
                // Counts as master when there is no room, no Me or no Master, so offline or
                // not-yet-joined play behaves like the master.
                return room == null || room.Me == null || room.Master == null || room.Me.Id() == room.Master.Id();
            }
        }

        /// <summary>
        /// Counts the distinct non-negative-one PlayerId values across the configured regions, and
        /// recounts on every call. For example, regions tagged 0, 0, 1, 2 and -1 give 3.
        /// </summary>
        private int NumPlayerIds {
            get {
                int count = 0;
                Dictionary<int, bool> playerIds = new Dictionary<int, bool>();

                for (int i = 0; i < game.RegionList.Count; ++i) {
                    int playerId = game.RegionList[i].PlayerId;
                    if (playerId != -1) {
                        if (!playerIds.ContainsKey(playerId)) {
                            count++;
                            playerIds.Add(playerId, true);
                        }
                    }
                }
                return count;
            }

        }

        /// <summary>
        /// Same count as NumPlayerIds, applied to the regions' TeamId values.
        /// </summary>
        private int NumTeamIds {
            get {
                int count = 0;

                Dictionary<int, bool> foundTeamIds = new Dictionary<int, bool>();

                for (int i = 0; i < game.RegionList.Count; ++i) {
                    int teamId = game.RegionList[i].TeamId;
					if (teamId != -1) {
                        if (!foundTeamIds.ContainsKey(teamId)) {
                            count++;
                            foundTeamIds.Add(teamId, true);
                        }
                    }
                }

                return count;
            }

        }

        public CobraPlayer ActivePlayer  {
            // The first active player, or null when nobody is active.
            get { return ActivePlayers.FirstOrDefault(); }
        }

        public List<CobraPlayer> ActivePlayers {
            get { return activePlayers; }
        }

        public CobraPlayer Dealer
        {
            get
            {
                return dealer;
            }
            // The setter also notifies the service. Incoming DealerChanged messages write the
            // field directly, so they do not call ChangeDealer again.
            set
            {
                dealer = value;
                Service.ChangeDealer(room, value);
            }
        }

        #endregion

        #region racks getters

        /// <summary>
        /// Linear search through the card lists of all regions. A card that is in no region's list
        /// is not found and null is returned.
        /// </summary>
        public IRegionObject GetObject(string id) {
            foreach (IRegion region in regionList) {
                foreach (IRegionObject card in region.GetRegionObjectList()) {
                    if (card.GetData().Id == id) {
                        return card;
                    }
                }
            }

            return null;
        }

        public List<IRegion> GetRegions()
        {
            return regionList;
        }

        /// <summary>
        /// Matches on the region's data id and returns the first match, or null.
        /// </summary>
        public IRegion GetRegion(string id)
        {
            for (int i = 0; i < regionList.Count; i++)
            {
                if (regionList[i].GetData().Id == id)
                {
                    return regionList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on owner id and region Name together, so several players can each have a region
        /// with the same name. player must not be null.
        /// </summary>
        public IRegion GetRegion(CobraPlayer player, string name) {
            for (int i = 0; i < regionList.Count; i++) {
                IRegion region = regionList[i];
                if (region.GetPlayer() != null && region.GetPlayer().Id() == player.Id() && region.GetData().Name == name) {
                    return region;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as the player form, keyed by team id and region Name.
        /// </summary>
        public IRegion GetRegion(Team team, string name) {
            for (int i = 0; i < regionList.Count; i++) {
                IRegion region = regionList[i];
                if (region.GetTeam() != null && region.GetTeam().Id == team.Id && region.GetData().Name == name) {
                    return regionList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares against the configured, client-relative PlayerId, not the id of a CobraPlayer.
        /// </summary>
        public List<IRegion> GetRegionsByPlayerId(int playerId)
        {
            List<IRegion> regions = new List<IRegion>();
            for (int i = 0; i < regionList.Count; i++)
            {
                if (regionList[i].GetData().PlayerId == playerId)
                {
                    regions.Add(regionList[i]);
                }
            }
            return regions;
        }

        private List<IRegion> GetRegionsByTeamId(int teamId)
        {
            List<IRegion> regions = new List<IRegion>();
            for (int i = 0; i < regionList.Count; i++)
            {
                // -1 marks a region of no team, so a team id that maps below 0 owns no region.
                if (teamId >= 0 && regionList[i].GetData().TeamId == teamId)
                {
                    regions.Add(regionList[i]);
                }
            }
            return regions;
        }

		/// <summary>
		/// Anchor world position times targetHeight. For example, an upper-right anchor at (1.333,
		/// 1) with targetHeight 768 gives 1024 × 768.
		/// </summary>
		protected Vector2 GetScreenSize() {
			tk2dCameraAnchor r = GetUpperRightAnchor();
			return new Vector2(r.transform.position.x * targetHeight, r.transform.position.y * targetHeight);
		}

		/// <summary>
		/// Takes the first UpperRight anchor among the main camera's children and throws if there
		/// is none.
		/// </summary>
		tk2dCameraAnchor GetUpperRightAnchor() {
			tk2dCameraAnchor [] anchors = Camera.main.GetComponentsInChildren<tk2dCameraAnchor>();
			for (int i = 0; i < anchors.Length; i++) {
				if (anchors[i].AnchorPoint == global::tk2dBaseSprite.Anchor.UpperRight) {
					return anchors[i];
				}
			}
			throw new System.Exception("The camera must have a Upper Right Camera Anchor.");
		}

        #endregion

        #region translatePositions

        /// <summary>
        /// Scales x and y from reference pixels to screen pixels, then divides by half the screen
        /// height. No offset is applied, so (0, 0) stays at the world origin.
        /// </summary>
        public Vector3 TransformCenterPosition(float x, float y)
        {
            x = (screenSize.x / game.ReferenceWidth * x);
            y = (screenSize.y / game.ReferenceHeight * y);
            float halfScreenHeight = screenSize.y / 2;
            
            return new Vector3(x / halfScreenHeight, y / halfScreenHeight, 0);
        }


        /// <summary>
        /// left and top are offsets from the top-left edge. With the reference and screen both 1024
        /// × 768, (top 0, left 0) maps to (-1.333, 1), meaning half the screen height spans one
        /// world unit. top is negated because reference y grows downward.
        /// </summary>
        public Vector3 TransformTopLeftPosition(float top, float left, float z, float containerZ)
        {
            left = (screenSize.x / game.ReferenceWidth * left) - (screenSize.x / 2);
            top = (screenSize.y / game.ReferenceHeight * -top) + (screenSize.y / 2);
            float halfScreenHeight = screenSize.y / 2;

            return new Vector3(left / halfScreenHeight, top / halfScreenHeight, z);
        }

        /// <summary>
        /// bottom and right are insets from the bottom and right edges. With reference equal to
        /// screen at 1024 × 768, insets of 0 give (1.333, -1), and bottom 100 gives y = (100 − 384)
        /// / 384 ≈ -0.74.
        /// </summary>
        public Vector3 TransformBottomRightPosition(float bottom, float right, float z, float containerZ)
        {
            bottom = (screenSize.y / game.ReferenceHeight * bottom) - (screenSize.y / 2);
            right = (screenSize.x / game.ReferenceWidth * -right) + (screenSize.x / 2);
            float halfScreenHeight = screenSize.y / 2;

            return new Vector3(right / halfScreenHeight, bottom / halfScreenHeight, z);
        }

        #endregion

        #region roommessageHandling
        /// <summary>
        /// Dispatches room messages. Those with an internal command are applied to local state, and
        /// unknown commands are ignored. All other messages go to OnRoomMessage. Any exception is
        /// logged, so one bad message cannot break the handler chain.
        /// </summary>
        protected virtual void OnInternalRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            try
            {
                if (data.ContainsKey("internal_cobra_command"))
                {
                    string cardObjCommand = data.GetString("internal_cobra_command");
                    switch (cardObjCommand)
                    {
                        // Rebuilds the teams from the payload and records this client's member and
                        // team ids before SetTeamList, because the region mapping rotates ids by
                        // them. If no member is Me, the earlier ids stay.
                        case "RegisterTeams":
                            bool updateRegionsWithTeamInfo = data.GetBool("updateRegions");
                            CobraObject[] teamData = data.GetObjectArray("teamList");
                            List<Team> teamList = new List<Team>();
                            for (int i = 0; i < teamData.Length; i++)
                            {
                                teamList.Add(Team.FromCobraObject(teamData[i], service.Services));
                            }

                            foreach (Team team in teamList) {
                                foreach (TeamMember member in team.MemberList) {
                                    if (member.Player.IsMe()) {
                                        myPlayerId = member.PlayerId;
                                        myTeamId = team.Id;
                                        break;
                                    }
                                }
                            }

                            SetTeamList (teamList, updateRegionsWithTeamInfo);

                            break;

                        // Other clients learn that a deal finished through this message. The
                        // region is looked up by id.
                        case "DealFinished":
                        if (OnDealFinished != null) {
                            IRegion fromRegion = GetRegion (data.GetString("fromRegion"));
                            OnDealFinished(fromRegion);
                        }
                        break;

                        case "ActivatePlayer":
                            // The room's player object is refreshed from the payload. A player who
                            // is already active is ignored without an event. Without both action
                            // and time, the plain activation event is used.
                            if (data.ContainsKey ("player")) {
								CobraPlayer playerVO = UpdateAndGetPlayer(data.GetObject ("player"));
                                CobraPlayer activePlayerVO = activePlayers.Find (value => value.Id () == playerVO.Id ());
                                if (activePlayerVO == null) {
                                    activePlayers.Add (playerVO);
                                    if (OnPlayerActivatedWithAction != null && data.ContainsKey("action") && data.ContainsKey("time")) {
                                        OnPlayerActivatedWithAction (playerVO, data.GetString ("action"), data.GetFloat ("time"));
                                    } 
                                    else if (OnPlayerActivated != null) {
                                        OnPlayerActivated (playerVO);
                                    }
                                }
                            }
                            break;

                        case "DeactivatePlayer":
                            // Removes the player from the active list only if present, and fires
                            // the event only then.
                            if (data.ContainsKey ("player")) {
								CobraPlayer playerVO = UpdateAndGetPlayer(data.GetObject ("player"));
                                CobraPlayer activePlayerVO = activePlayers.Find (value => value.Id () == playerVO.Id ());
                                if (activePlayerVO != null) {
                                    activePlayers.Remove (activePlayerVO);
                                    if (OnPlayerDeactivated != null) {
                                        OnPlayerDeactivated (playerVO);
                                    }
                                }
                            }
                            break;

                        case "ReplaceActivePlayer":
                            {
                                // Keeps the turn position by writing the new player into the old
                                // player's slot. An old player who is not active makes this a
                                // no-op.
                                CobraPlayer oldPlayer = UpdateAndGetPlayer(data.GetObject("oldActivePlayer"));
                                CobraPlayer newPlayer = UpdateAndGetPlayer(data.GetObject("newActivePlayer"));
                                int activePlayerIndex = activePlayers.FindIndex(value => value.Id() == oldPlayer.Id());
                                if (activePlayerIndex != -1)
                                {
                                    activePlayers[activePlayerIndex] = newPlayer;
                                    if (OnActivePlayerReplaced != null)
                                    {
                                        OnActivePlayerReplaced(oldPlayer, newPlayer);
                                    }
                                }
                                break;
                            }

                        case "DealerChanged":
                            {
                                dealer = UpdateAndGetPlayer(data.GetObject("player"));
                                if (OnDealerChanged != null)
                                {
                                    OnDealerChanged(dealer);
                                }
                                break;
                            }
                        
                        case "CardsShuffled":
                            // The target region is taken from the first card entry. The card
                            // objects are then collected in the sent order and handed to the
                            // region's shuffle. An empty list leaves region null, and the
                            // resulting exception is logged.
                            CobraObject[] cardList = data.GetObjectArray("cardList");
                            List<IRegionObject> sortedCards = new List<IRegionObject>();
                            IRegion region = null;
                            for(int i = 0; i < cardList.Length; i ++)
                            {
                                if (region == null)
                                {
                                    region = GetRegionFromMultiplayerData(cardList[i]);
                                }
                                string cardId = cardList[i].GetString("cardId");
                                IRegionObject cardObj = GetObject(cardId);
                                sortedCards.Add(cardObj);
                            }
                            region.Shuffle(sortedCards);
                            if (OnShuffleFinished != null)
                            {
                                OnShuffleFinished();
                            }
                            break;

                        case "RequestCardMoveToRegion":
                            // Only the master decides on move requests. The requested position is
                            // first rescaled to the local region size, and the veto delegate may
                            // refuse. A refusal goes back to the requesting player as a denial.
                            if (IsMaster) {
                                bool allowMovement = true;
                                string cardId = data.GetString("cardId");
                                IRegionObject card = GetObject(cardId);
                                IRegion toRegionView = GetRegionFromMultiplayerData(data);
                                
                                Vector3[] posAndRot = GetQueuedPositionAndRotation(data, toRegionView);
                                
                                if(OnRequestCardMoveToRegion != null) {
                                    allowMovement = OnRequestCardMoveToRegion(player, card, toRegionView, posAndRot[0], posAndRot[1]);
                                }

                                if (allowMovement) {
                                    // Placement is used only when the target lays cards out
                                    // freely; other layouts get a plain move. Either path informs
                                    // the service again.
                                    if ((toRegionView.LayoutBehavior) is FreeLayout) {
                                        MoveCardToRegion(card, toRegionView, posAndRot[0], posAndRot[1], true);
                                    } else {
                                        MoveCardToRegion(card, toRegionView);
                                    }
                                } else {
                                    service.DenyRequestCardMove(Room, player, card);
                                }
                            }
                            break;

                        case "CardMovedToRegion":
                            {
                                // Applies a move that another client has already broadcast.
                                // SetCurrentRegion is used instead of MoveCardToRegion so the move
                                // is not sent to the service again. Both regions are laid out
                                // again, even when they are the same region.
                                string cardId = data.GetString("cardId");
                                IRegionObject card = GetObject(cardId);
                                IRegion toRegionView = GetRegionFromMultiplayerData(data);
                                IRegion fromRegion = card.GetCurrentRegion();

                                card.SetCurrentRegion(toRegionView);
                                if (data.ContainsKey("hasQueuedLayout") &&  data.GetBool ("hasQueuedLayout")) {
                                    Vector3[] posAndRot = GetQueuedPositionAndRotation(data, toRegionView);
                                    card.SetQueuedPosition (posAndRot[0]);
                                    card.SetQueuedRotation (posAndRot[1]);
                                }
                            
                                fromRegion.SortAndLayout();
                                toRegionView.SortAndLayout();

                                break;
                            }
                        case "CardRotated":
                            {
                                string cardId = data.GetString("cardId");
                                IRegionObject card = GetObject(cardId);
                                card.Rotate(false);
                                break;
                            }
                        // Takes each listed card out of its current region, then reports all of
                        // them together in one event.
                        case "RemoveCards":
                            {
                                string[] cardIds = data.GetStringArray("cardIds");
                                List<IRegionObject> removeCards = new List<IRegionObject>();
                                foreach (string cardId in cardIds)
                                {
                                    IRegionObject card = GetObject(cardId);
                                    IRegion cardRegion = card.GetCurrentRegion();
                                    cardRegion.Remove(card);
                                    removeCards.Add(card);
                                }
                                if (OnCardsRemoved != null)
                                {
                                    OnCardsRemoved(removeCards.ToArray());
                                }
                                break;
                            }
                    }
                }
                else
                {
                    if (OnRoomMessage != null)
                    {
                        OnRoomMessage(services, room, player, data);
                    }
                }
            }
            catch (Exception e)
            {
                service.Services.LogException(e);
            }
        }

        private Vector3[] GetQueuedPositionAndRotation(CobraObject data, IRegion regionView) {
            //recalculating the queued position with the current size of the new region
            if (data.ContainsKey ("hasQueuedLayout") && data.GetBool ("hasQueuedLayout")) {
                // Rescales the sender's position by the ratio of the local region size to the size
                // the sender reported. For example, x 0.5 in a width of 2 becomes 0.75 in a local
                // width of 3. z and rotation are passed through unchanged.
                Vector3 position = new Vector3 (data.GetFloat ("positionX"), data.GetFloat ("positionY"), data.GetFloat ("positionZ"));
                Vector3 rotation = new Vector3 (data.GetFloat ("rotationX"), data.GetFloat ("rotationY"), data.GetFloat ("rotationZ"));
                float beginRegionWidth = data.GetFloat("toRegionWidth");
                float endRegionWidth = regionView.BottomRight.x - regionView.TopLeft.x;
                float beginRegionHeight = data.GetFloat("toRegionHeight");
                float endRegionHeight = regionView.BottomRight.y - regionView.TopLeft.y;
            
                position = new Vector3 (position.x / beginRegionWidth * endRegionWidth, position.y / beginRegionHeight * endRegionHeight, position.z);
            
                return new Vector3[] {position, rotation};
            } else {
                // Without queued layout data both vectors are zero, which the move paths then
                // ignore.
                return new Vector3[] {Vector3.zero, Vector3.zero};
            }
        }

        /// <summary>
        /// Finds the room's own player object by id and updates it in place from the payload, so
        /// every existing reference to that player sees the new values.
        /// </summary>
        public CobraPlayer UpdateAndGetPlayer (CobraObject data) {
            int playerId = data.GetInt ("id");
            CobraPlayer playerVO = room.GetPlayerById (playerId);
            playerVO.FromCobraObject (data, service.Services);
            return playerVO;
        }

        /// <summary>
        /// Resolves the target region in order of precedence: by player and region name, then by
        /// team and region name, then by region id. The player or team built from the payload is
        /// used only for its id in the lookup.
        /// </summary>
        private IRegion GetRegionFromMultiplayerData(CobraObject cardData) {
            string regionId = cardData.GetString("toRegionId");
            CobraPlayer toPlayer = null;
            Team toTeam = null;
            IRegion toRegionView = null;
            if (cardData.ContainsKey("toPlayer"))
            {
                toPlayer = new CobraPlayer(cardData.GetObject("toPlayer"), service.Services);
            }
            if (cardData.ContainsKey("toTeam"))
            {
                toTeam = Team.FromCobraObject(cardData.GetObject("toTeam"), service.Services);
            }
            if (toPlayer != null)
            {
                string regionName = cardData.GetString("toRegionName");
                toRegionView = GetRegion(toPlayer, regionName);
            }
            else if (toTeam != null)
            {
                string regionName = cardData.GetString("toRegionName");
                toRegionView = GetRegion(toTeam, regionName);
            }
            else
            {
                toRegionView = GetRegion(regionId);
            }
            return toRegionView;
        }

        // drops all cards the user is currently holding
        public void DropHoldingCards() {
            // Releases every touch, so any held cards are dropped.
            CardInputManager.ReleaseAllTouches();
        }

        public void CancelTouchOnHoldingCard(IRegionObject card)
        {
            // Cancels only the touches on the given card.
            CardInputManager.CancelTouches(card);
        }

        // cancels the touches on all cards the user is currently holding
        public void CancelTouchOnHoldingCards()
        {
            CardInputManager.CancelAllTouches();
        }
        // stops whatever the card is currently doing
        public void StopAllMovement() {
            // Only cards that are in some region's list are stopped.
            foreach (IRegion region in regionList) {
                foreach (IRegionObject obj in region.GetRegionObjectList()) {
                    obj.StopMovement();
                }
            }
        }
        #endregion
    }
}
