/*
 * Runs one Wiezen round on top of the classic card-game base. It sets the layout and seating,
 * shuffles and deals the deck in packets, then drives bidding, trump choice, trick play and
 * scoring. Room messages carry play between clients: a client sends a request command, the master
 * checks it and broadcasts the matching confirmed command, and every client applies that confirmed
 * command, so bid and trump state match everywhere. Only the master turns a finished deal, a
 * placed bid or a full table into the next active player, and only the master starts the delayed
 * coroutines that choose bids, trumps and cards for AI players. The trump card, the count of
 * played cards and the last-trick flags are shared by these handlers, and a redeal clears them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// Adds Wiezen bidding, troel detection, trump display and last-trick viewing to the classic
    /// game flow, mostly by overriding its event handlers.
    /// </summary>
    public class WiezenGame : ClassicGame
    {
        #region CONSTs
        /// <summary>
        /// Static rather than const, so it can be changed at runtime. It is the action time given
        /// to each bidder and to the trump chooser, and the fallback AI delay when no player is
        /// active during bidding.
        /// </summary>
        public static float DELAY_BEFORE_AUTO_DETERMINE_BID = 20;
        /// <summary>
        /// Action names passed to ActivatePlayer and ActivateAIHandling. The switches in
        /// ActivateAIHandling and HandleOnPlayerActivatedWithAction match on them.
        /// </summary>
        public const string PLAYER_ACTION_DETERMINE_BID = "determine-bid";
        public const string PLAYER_ACTION_DETERMINE_TRUMP = "determine-trump";
        /// <summary>
        /// Packet sizes used by both the animated deal and the instant deal. 4 + 4 + 5 = 13 cards
        /// per hand, the same as MAX_TRICKS.
        /// </summary>
        public static readonly int[] DEAL_PATTERN = new int[] { 4, 4, 5 };

        public const string CMD_CANCELTOUCHONHOLDINGCARDS = "CancelTouchOnHoldingCards";
        public const string CMD_SETTROELPARTNER = "SetTroelPartner";
        /// <summary>
        /// Request commands are acted on only by the master. It answers with the MakeBid or
        /// MakeTrump broadcast that every client applies.
        /// </summary>
        public const string CMD_REQUESTMAKEBID = "RequestMakeBid";
        public const string CMD_REQUESTMAKETRUMP = "RequestMakeTrump";
        public const string CMD_MAKEBID = "MakeBid";
        public const string CMD_MAKETRUMP = "MakeTrump";
        public const string CMD_REDEAL = "ReDeal";

        /// <summary>
        /// Passed to GetPlayerTime as the hand length when the time for an AI action is worked out.
        /// </summary>
        public const int MAX_TRICKS = 13;
        #endregion CONSTs

        /// <summary>
        /// Id of the discard pile that most recently received a card straight from the table.
        /// ShowLastTrick and HideLastTrick move cards between this pile and the last-trick region.
        /// </summary>
        private string lastDiscardPileRegionId = string.Empty;
        /// <summary>
        /// Cleared when a fourth card lands on the table. It is set again once the trick has gone
        /// to a discard pile, so the last-trick toggle is ignored while a trick is being collected.
        /// </summary>
        private bool canViewLastTrick = true;



        #region PROPERTIES
        protected WiezenStateUtil gameStateUtil;
        /// <summary>
        /// Both this override and WiezenStateUtil return the same object, created in Awake. The
        /// second keeps the concrete type for the Wiezen-specific Bid, Redeal and trick calls.
        /// </summary>
        public override GameStateUtil GameStateUtil
        {
            get
            {
                return gameStateUtil;
            }
        }
        public WiezenStateUtil WiezenStateUtil
        {
            get
            {
                return gameStateUtil;
            }
        }

        protected WiezenAIContainer aiContainer;
        public override IAIContainer AIContainer
        {
            get
            {
                return aiContainer;
            }
        }



        public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // A new generator is built on every get. It is the team-based simple variant with
                // both options turned off.
                return new BaseGame.ScoreScreenInfoGeneraterTeamsSimple(false, false);
            }
        }


        /// <summary>
        /// Bidding state for the round. It is created once in Awake, reset for each deal in
        /// StartDealingCards, and updated from room messages.
        /// </summary>
        BidWrapper bids;
        public BidWrapper Bids
        {
            get
            {
                return bids;
            }
        }

        Util util;
        public Util Util
        {
            get
            {
                return util;
            }
        }

        /// <summary>
        /// Counts cards that entered the table during trick play; trump-card moves during bidding
        /// return before the count. It is divided by four to label the trick node in the state log,
        /// and ReDealCards resets it to zero.
        /// </summary>
        int cardsPlayed = 0;
        public int CardsPlayed
        {
            get
            {
                return cardsPlayed;
            }
        }
        #endregion



        #region STATES


        #endregion STATES



        #region EVENTS


        #endregion EVENTS



        #region AUDIO CLIPS


        #endregion AUDIO CLIPS



        #region VIEW
        [SerializeField]
        GameObject contractBoard;
        [SerializeField]
        Transform chosenTrumpIconPlaceHolder;
        [SerializeField]
        LocalizedTextMeshPro bidtypeText;
        [SerializeField]
        GameObject lastTrickButton;
        /// <summary>
        /// Copy of one of the bid screen's suit buttons, shown on the contract board. ShowTrumpIcon
        /// fades out the old copy and replaces it.
        /// </summary>
        protected BaseGameButton chosenTrumpIcon;
        /// <summary>
        /// Both flags are changed by ShowLastTrick and HideLastTrick. HandleOnDealFinished clears
        /// isAnimatingLastTrick once a deal to or from the last-trick area ends, and until then
        /// ToggleViewLastTrick ignores input.
        /// </summary>
        bool isShowingLastTrick;
        bool isAnimatingLastTrick;
        [SerializeField]
        BidScreen bidScreen;
        #endregion VIEW



        #region MODEL
        /// <summary>
        /// During bidding, holds the card turned face up on the table. OnTeamRegistered moves it
        /// back to the dealer's hand and clears this field, and ReDealCards clears it too.
        /// </summary>
        IRegionObject trumpCard;
        public ClassicCard TrumpCard
        {
            get
            {
                // Casts the region object's data to ClassicCard. It can only be read while
                // trumpCard is set, because a null field throws here.
                return (ClassicCard)trumpCard.GetData();
            }
        }
        #endregion MODEL



        #region SETUP
        protected override void Awake()
        {
            // The base Awake runs first. The config paths and start region are then set here,
            // before the base class uses them later in setup.
            base.Awake();
            gameDataPath = "GameConfig/Layout/Wiezen";
            deckDataPath = "GameConfig/DeckData/Wiezen_data";
            startRegion = REGION_ID_DECK;

            gameStateUtil = new WiezenStateUtil("1.0");
            gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
            // The AI container, bid wrapper and util each get this game instance. They are created
            // here, before SubscribeToEventHandlers hooks util's event.
            aiContainer = new WiezenAIContainer(this);
            bids = new BidWrapper(this);
            util = new Util(this);
        }
        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
            //sort order in hand and at table
            CCGManager.SuitSortIndex = new List<SUIT>(new SUIT[] { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES });
            CCGManager.RankSortIndex = new List<int>(new int[] { 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();
            List<IRegion> regionList = cgManager.GetRegions();
            // Turns off the collider on every region except discard piles. Only discard piles can
            // then be touched, which is how the last trick is opened.
            foreach (IRegion region in regionList)
            {
                if (region.GetData().Name != REGION_NAME_DISCARD_PILE)
                {
                    //visual
                    RegionView regionView = region as RegionView;
                    // Assumes each region here is also a RegionView, because the cast result is
                    // used without a check.
                    regionView.GetComponent<Collider>().enabled = false;
                }
            }
        }

        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            CGManager.OnTeamRegistered += OnTeamRegistered;
            // util raises AdjustPossibleCardsToPlay to ask the game to re-enable exactly the
            // playable cards in the active hand. It is unsubscribed again below.
            util.AdjustPossibleCardsToPlay += AdjustPossibleCardsToPlay; 
        }
        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            CGManager.OnTeamRegistered -= OnTeamRegistered;
            util.AdjustPossibleCardsToPlay -= AdjustPossibleCardsToPlay;
        }

        protected override void AssignPlayersToRegions()
        {
            List<CobraPlayer> lst = CGManager.Room.Players;
            // Rotates the seats so the local player always sits at table position 0. posIndex = (i
            // - meIndex) wrapped by the player count. For example, with 4 players and the local
            // player at index 2, player 0 maps to -2 + 4 = 2 and player 3 maps to 1.
            int meIndex = lst.FindIndex(plyr => plyr.IsMe());
            for (int i = 0; i < CGManager.Room.Players.Count; i++)
            {
                int posIndex = i - meIndex;
                if (posIndex < 0)
                {
                    posIndex += CGManager.Room.Players.Count;
                }
                // Each region set up for position posIndex is given the room player at index i.
                List<IRegion> regionList = CGManager.GetRegionsByPlayerId(posIndex);
                foreach (IRegion region in regionList)
                {
                    region.SetPlayer(CGManager.Room.Players[i]);
                }
            }
        }
        protected override void AssignPlayersToAvatars()
        {
            List<CobraPlayer> lst = CGManager.Room.Players;
            // Uses the same seat rotation as AssignPlayersToRegions, so each avatar sits at its
            // player's regions.
            int meIndex = lst.FindIndex(plyr => plyr.IsMe());
            for (int i = 0; i < CGManager.Room.Players.Count; i++)
            {
                int posIndex = i - meIndex;
                if (posIndex < 0)
                {
                    posIndex += CGManager.Room.Players.Count;
                }
                avatars[posIndex].SetPlayer(CGManager.Room.Players[i]);
                avatars[posIndex].avatarView.ShowLabel = true;
                // Each avatar gets a BidVisual that stays disabled until the deal finishes. The
                // visual is also registered with Bids so placed bids can be drawn on that avatar.
                BidVisual bv = avatars[posIndex].avatarView.gameObject.AddComponent<BidVisual>();
                bv.enabled = false;
                bv.AvatarView = avatars[posIndex].avatarView;
                // Starts every player's trick label at zero. HandleOnCardEnterRegion updates it as
                // discard piles fill.
                SetLabelTricks(CGManager.Room.Players[i], 0);

                Bids.AddVisual(CGManager.Room.Players[i], bv);
            }
        }
        #endregion SETUP



        #region GAME START
        protected override void StartGame()
        {
            DebugConsole.Log("StartGame");
            //quickPlay (continue) gets special treatment
            bool isQuickPlay = GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key);

            // SPLIT is kept when a redeal is needed or a saved deck order was restored. Every
            // other path falls back to FULL.
            ShuffleType shuffleType = ShuffleType.SPLIT;

            //skip this shit when we redeal
            if (!Bids.RedealNeeded)
            {
                //set dealer
                CobraPlayer newDealer = CGManager.GetNextPlayer(CGManager.Dealer);
                object go;
                if (isQuickPlay && GameManager.Singleton.GameData.TryGetValue("dealer", out go))
                {
                    newDealer = (CobraPlayer)go;

                    //set deck shuffle
                    if (GameManager.Singleton.GameData.TryGetValue(REGION_ID_DECK, out go))
                    {
                        List<string> deckIds = (List<string>)go;
                        IRegion deck = CGManager.GetRegion(REGION_ID_DECK);
                        List<IRegionObject> shuffledCards = deck.GetRegionObjectList();
                        // Sorts the deck by each card's position in the saved id list. OrderBy is
                        // stable, and ids missing from the list get IndexOf -1, so such cards come
                        // first in their current order.
                        shuffledCards = shuffledCards.OrderBy(card => deckIds.IndexOf(card.GetData().Id)).ToList();
                        deck.__SetRegionObjectList(shuffledCards);
                    }
                    else
                    {
                        shuffleType = ShuffleType.FULL;
                    }
                }
                else
                {
                    shuffleType = ShuffleType.FULL;
                }
                CGManager.Dealer = newDealer;
            }

            CGManager.ShuffleCards(REGION_ID_DECK, shuffleType);
        }

        protected override void StartDealingCards()
        {
            DebugConsole.Log("StartDealingCards");
            // Clears all bids before each deal and tells Bids who the dealer is. Whose turn it is
            // to bid is then worked out from the dealer.
            Bids.Reset(CGManager.Room.Players);
            Bids.SetDealer(CGManager.Dealer);

            // The hand regions come in deal order starting from the dealer, and the deck is dealt
            // into them in the DEAL_PATTERN packets.
            string[] dealRegions = CGManager.GetDealRegionIds(CGManager.Dealer, REGION_NAME_HAND).ToArray();
            CGManager.Deal(REGION_ID_DECK, 1, DEAL_PATTERN, dealRegions, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        /// <summary>
        /// Handles a room command that arrives while the animated deal is still running. All cards
        /// go back to the deck, the same pattern is dealt instantly, and the deal-finished handler
        /// runs, so the command sees full hands.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                ReturnAllCardsToDeck();

                string[] dealRegions = CGManager.GetDealRegionIds(CGManager.Dealer, REGION_NAME_HAND).ToArray();
                CGManager.InstantDeal(REGION_ID_DECK, 1, DEAL_PATTERN, dealRegions);

                HandleOnDealFinished(CGManager.GetRegion(REGION_ID_DECK));
            }

        }

        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            // Deals to or from a discard pile or the last-trick region come from ShowLastTrick and
            // HideLastTrick. They only end the last-trick animation and must not restart round
            // setup.
            if (fromRegion.GetData().Name == REGION_NAME_DISCARD_PILE || fromRegion.GetData().Id == REGION_NAME_LAST_TRICK)
            {
                DebugConsole.Log("HandleOnDealFinished from last trick");
                isAnimatingLastTrick = false;
            }
            else
            {
                DebugConsole.Log("HandleOnDealFinished");
                base.HandleOnDealFinished(fromRegion);
                foreach (Avatar a in avatars.Values)
                {
                    // Bid visuals are switched on only now, so they stay hidden during the deal.
                    a.avatarView.gameObject.GetComponent<BidVisual>().enabled = true;
                }
                gameStateUtil.SetPlayerInfo(CGManager, true);
                if (CGManager.IsMaster)
                {
                    // Only the master picks the trump card: the last card dealt to the dealer.
                    // Setting trumpCard before the move makes HandleOnCardEnterRegion return
                    // early, so the move is not counted as a played card.
                    List<IRegionObject> lastHand = CGManager.GetRegion(CGManager.Dealer, REGION_NAME_HAND).GetRegionObjectList();
                    trumpCard = lastHand.Last();
                    // Random.Range with ints excludes the maximum, so the card is turned by 0 to
                    // 359 degrees on the table.
                    Vector3 trumpCardRot = new Vector3(0, 0, UnityEngine.Random.Range(0, 360));
                    IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
                    CGManager.MoveCardToRegion(trumpCard, table, Vector3.zero, trumpCardRot);

                    // Troel is checked only once the trump card is known, because CheckTroel reads
                    // its suit.
                    CheckTroel();

                }
                CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
            }

        }

        #endregion GAME START



        #region COBRA BEHAVIOUR
        //implement dont-require 'has suit' rule
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // Hands the region's card list (the table, when called from AdjustPossibleCardsToPlay)
            // to Util, which applies the Wiezen rules for which cards may be played.
            return Util.GetPossibleCardsToPlay(player, region.GetRegionObjectList());
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);
            if (region.GetData().Name == REGION_NAME_DISCARD_PILE)
            {
                lastTrickButton.SetActive(true);
                // Each trick adds four cards to the winner's pile, so the label shows the pile
                // count divided by four. For example, 8 cards means 2 tricks.
                int rounds = region.GetRegionObjectList().Count / 4;
                SetLabelTricks(region.GetPlayer(), rounds);
            }
            string name = region.GetData().Name;
            string id = region.GetData().Id;

            // Only cards coming straight from the table mark the latest trick's pile. Cards
            // returning from the last-trick view are skipped. Viewing is allowed again once a
            // whole trick has arrived and the active player still holds cards.
            if (name == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE)
            {
                lastDiscardPileRegionId = id;
                int cardsLeftInHand = CGManager.GetRegion(CGManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count;
                if (region.GetRegionObjectList().Count % 4 == 0 && cardsLeftInHand != 0)
                {
                    canViewLastTrick = true;
                }
            }

            if (id == REGION_ID_TABLE)
            {
                // Non-master clients never set trumpCard in HandleOnDealFinished. The first card
                // reaching the table while no bid has won therefore becomes their trump card.
                if (trumpCard == null && !Bids.IsWinningBid)
                {
                    trumpCard = card;
                }
                // While a trump card lies on the table, nothing entering the table counts as a
                // played card. Counting starts after OnTeamRegistered clears the field.
                if (trumpCard != null)
                {
                    return;
                }

                DisableAvatar(card.GetOwner());

                List<IRegionObject> cardList = region.GetRegionObjectList();

                cardsPlayed++;
                // Integer division of the running count by four gives the trick index used for the
                // state node.
                int currentDistributionRound = cardsPlayed / 4;

                //state
                Dictionary<string, object> json = new Dictionary<string, object>();
                json.Add("card", gameStateUtil.CreateCardNode(card));
                gameStateUtil.AddDataToNode(gameStateUtil.AddNode("trick", currentDistributionRound.ToString(), "throw-card", card.GetOwner()), json);

                //ai
                aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

                DisableAllAvatars();
                if (CGManager.ActivePlayer.IsMe())
                {
                    // The local player's hand is locked once they have played.
                    // HandleOnPlayerActivatedWithAction enables it again on their next turn.
                    util.EnableCardsPlaying(false);
                }

               
                // A full table closes any open last-trick view. canViewLastTrick stays false until
                // the trick has been discarded.
                if (cardList.Count == 4)
                {
                    canViewLastTrick = false;
                    HideLastTrick();
                }

                HandleCardOnTable(cardList);

            }
        }

        protected override void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            // Moves the old player's bid to the new player before the base handler acts on the
            // replacement.
            Bids.Switch(oldPlayer, newPlayer);
            base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
        }

        protected override void DetermineAIHandling()
        {
            // Recovers play on the master only, and not during a deal. It finds the current phase
            // and restarts whatever action should be pending.
            if (!CGManager.IsMaster || CGManager.IsDealing)
            {
                return;
            }
            // The dealer is active but no bid has been placed yet, so bidding never started
            // properly. CheckTroel runs again to begin it.
            if (cgManager.ActivePlayer == cgManager.Dealer && !Bids.LastBidPlayerId.HasValue)
            {
                DebugConsole.Log("DetermineAIHandling::_ccgManager.ActivePlayer == _ccgManager.Dealer");
                CheckTroel();
            }
            else if (!Bids.IsWinningBid)
            {
                DebugConsole.Log("DetermineAIHandling::!Bids.IsWinningBid, active player: "+CGManager.ActivePlayer);
                // Uses the time left on the active player's avatar. With no active player, the
                // next bidder gets the full default delay.
                if (CGManager.ActivePlayer != null)
                {
                    float timeApprox = GetAvatar(CGManager.ActivePlayer).GetRemainingTime ();
                    ActivateAIHandling(CGManager.ActivePlayer, PLAYER_ACTION_DETERMINE_BID, timeApprox);
                }
                else
                {
                    ActivateAIHandling(Bids.GetNextPlayer(), PLAYER_ACTION_DETERMINE_BID, DELAY_BEFORE_AUTO_DETERMINE_BID);
                }
            }
            else if (CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4)
            {
                DebugConsole.Log("DetermineAIHandling::GetObjectListCountFromRegion(REGION_ID_TABLE) == 4");
                HandleCardOnTable(CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());
            }
            else if (CGManager.ActivePlayer != null)
            {
                // If the active player has already played, the turn moves on. Otherwise their AI
                // move is scheduled within their remaining time.
                if (util.HasThrownCard(CGManager.ActivePlayer))
                {
                    CGManager.ActivatePlayer(CGManager.GetNextPlayer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
                else
                {
                    // AI doesnt like last round barely having time
                    float timeApprox = GetAvatar(CGManager.ActivePlayer).GetRemainingTime ();
                    ActivateAIHandling(CGManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, timeApprox);
                }
            }
        }


        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (!CGManager.IsMaster)
            {
                return;
            }
            // GetPlayerTime adjusts the delay before the coroutine is chosen. The same player,
            // action and time then go to the matching auto-choose routine.
            time = GetPlayerTime(player, time, MAX_TRICKS);
            switch (action)
            {
                case PLAYER_ACTION_DETERMINE_BID:
                    CountDownAutoChoose(player, AutoChooseBid(player, time));
                    break;
                case PLAYER_ACTION_DETERMINE_TRUMP:
                    CountDownAutoChoose(player, AutoChooseTrump(player, time));
                    break;
                case PLAYER_ACTION_THROW_CARD:
                    CountDownAutoChoose(player, AutoThrowCard(player, time));
                    break;
            }
        }

        /// <summary>
        /// Coroutines run only for AI players or during quick play. A human in normal play is never
        /// auto-played here.
        /// </summary>
        void CountDownAutoChoose(CobraPlayer p, IEnumerator routine)
        {
            // Also start player coroutine while in quickplay to block other players
            if (p.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
                StartPlayerCoroutine(p, routine);
        }

        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            DebugConsole.Log("HandleOnPlayerActivatedWithAction: isMe: " + player.IsMe() + ", action: " + action + ", time: " + time);
            base.HandleOnPlayerActivatedWithAction(player, action, time);
            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    // Only the local active player's cards become playable. Everyone else's stay
                    // disabled.
                    util.EnableCardsPlaying(player.IsMe());
                    break;
                case PLAYER_ACTION_DETERMINE_BID:
                    // The bid screen shows either the choice for the local player or a waiting
                    // screen for the others.
                    if (player.IsMe())
                        bidScreen.ShowChooseBid();
                    else
                        bidScreen.ShowWaitingForBid();
                    break;
                case PLAYER_ACTION_DETERMINE_TRUMP:
                    if (player.IsMe())
                        bidScreen.ShowChooseTrump();
                    else
                        bidScreen.ShowWaitingForTrump();
                    break;
            }

        }


        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);
            if (data.ContainsKey(COMMAND))
            {
                //handle race condition
                CompleteDealIfNeeded();

                string command = data.GetString(COMMAND);
                switch (command)
                {
                    case CMD_CANCELTOUCHONHOLDINGCARDS:
                        CGManager.CancelTouchOnHoldingCards();
                        break;
                    case CMD_REQUESTMAKEBID:
                        // Only the master checks the request with IsBidPossible. An impossible bid
                        // gets no reply at all. A valid bid is rebroadcast with the master's
                        // current bid round, so every client applies the same round.
                        if (CGManager.IsMaster)
                        {
                            CobraPlayer p;
                            p = GetPlayerRefFromCobraObject(data, "player");
                            Bid b;
                            b = new Bid(data.GetObject("bid"));
                            if (Bids.IsBidPossible(p, b))
                            {
                                CobraObject cbo = new CobraObject();
                                cbo.Put(COMMAND, CMD_MAKEBID);
                                cbo.Put(data.Get("player"));
                                cbo.Put(data.Get("bid"));
                                cbo.Put("currentBidRound", Bids.CurrentBidRound);
                                CGManager.SendRoomMessage(cbo, true);
                            }
                        }
                        break;
                    // Every client applies the confirmed bid in the same order: bid round, bid,
                    // chat text, state log, avatar. CheckNextBiddingPlayer then continues only on
                    // the master.
                    case CMD_MAKEBID:
                        {
                            CobraPlayer p;
                            p = GetPlayerRefFromCobraObject(data, "player");
                            Bid b;
                            b = new Bid(data.GetObject("bid"));
                            Bids.CurrentBidRound = data.GetInt("currentBidRound");
                            Bids.PlaceBid(p, b);
                            DisplayBidPlaced(p, b);

                            //state
                            WiezenStateUtil.Bid(p, b);

                            DisableAvatar(p);
                            CheckNextBiddingPlayer();
                        }
                        break;
                    case CMD_REQUESTMAKETRUMP:
                        if (CGManager.IsMaster)
                        {
                            CobraPlayer p;
                            p = GetPlayerRefFromCobraObject(data, "player");
                            // Only the current winning bidder may pick trump. Requests from anyone
                            // else are dropped.
                            if (p == Bids.GetWinningPlayer())
                            {
                                CobraObject cbo = new CobraObject();
                                cbo.Put(COMMAND, CMD_MAKETRUMP);
                                cbo.Put(data.Get("player"));
                                cbo.Put(data.Get("suit"));
                                CGManager.SendRoomMessage(cbo, true);
                            }
                        }
                        break;
                    case CMD_MAKETRUMP:
                        {
                            CobraPlayer p;
                            p = GetPlayerRefFromCobraObject(data, "player");
                            SUIT s;
                            // The suit arrives as an int, the same cast ChooseTrump used to send
                            // it.
                            s = (SUIT)data.GetInt("suit");
                            // The winning bid gets its suit in place and is stored again as that
                            // player's bid before the playing teams are registered.
                            Bids.WinningBid.suit = s;
                            Bids.SetBid(p, Bids.WinningBid);
                            DisplayBidPlaced(p, Bids.WinningBid);
                            Bids.RegisterPlayingTeams();
                        }
                        break;
                    case CMD_SETTROELPARTNER:
                        {
                            CobraPlayer p;
                            p = GetPlayerRefFromCobraObject(data, "player");
                            // The troel partner is given the winning bid, so both players show it
                            // and the wrapper treats them as bidders.
                            Bids.SetBid(p, Bids.WinningBid);
                            DisplayBidPlaced(p, Bids.WinningBid);
                        }
                        break;
                    case CMD_REDEAL:
                        //state
                        WiezenStateUtil.Redeal();
                        bidScreen.RemoveScreens();
                        ReDealCards();
                        break;
                }
            }
        }

        protected override void CalculateScores()
        {
            // PointsUtil writes the round's points. The loop then reads each player's last-round
            // points back as strings for the state log.
            PointsUtil.CalculateScores(this);

            //state
            Dictionary<CobraPlayer, string> scores = new Dictionary<CobraPlayer, string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                Debug.Log(player + " points last round: " + GameManager.Singleton.PointManager.GetPointsLastRound(player));
                scores.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player).ToString());
            }

            WiezenStateUtil.GameEnded(scores);
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            // Saves the next dealer and the deck order so a quick-play continue can start the next
            // round from them. StartGame reads both back.
            GameManager.Singleton.GameData["dealer"] = CGManager.GetNextPlayer(CGManager.Dealer);

            shuffleState = null;
            // Every card goes back to the deck first, so the saved id list covers the whole deck
            // in its current order.
            ReturnAllCardsToDeck();

            List<string> top8CardIds = new List<string>();
            IRegion deck = CGManager.GetRegion(REGION_ID_DECK);
            foreach (IRegionObject card in deck.GetRegionObjectList())
            {
                top8CardIds.Add(card.GetData().Id);
            }
            GameManager.Singleton.GameData[REGION_ID_DECK] = top8CardIds;
        }

        protected override void CalculatePlayerWinnings()
        {
            // The current game counts as won only when the local player's last-round points are
            // above zero. Zero or less gains nothing.
            if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }
        #endregion COBRA BEHAVIOUR



        #region DYNAMICS

        private void CheckTroel()
        {
            IRegion dealerHand = CGManager.GetRegion(CGManager.Dealer, REGION_NAME_HAND);
            // The trump card lies on the table, so it is put back into the dealer's hand for the
            // check. Util then sees all 13 dealer cards, and the card is removed again so the
            // region list matches the table.
            dealerHand.GetRegionObjectList().Add(trumpCard);
            CobraPlayer troelPlayer = Util.CheckTroel();
            dealerHand.GetRegionObjectList().Remove(trumpCard);
            if (troelPlayer != null)
            {
                // A troel bid uses the trump card's suit for 8 tricks. With four aces it is
                // changed to hearts and 9 tricks, which InitTrumpForGameLayout shows with the
                // troela text.
                Bid troelBid = new Bid(Bid.Type.Troel, TrumpCard.Suit, 8);
                int aces = Util.CountAces(troelPlayer);
                if (aces == 4)
                {
                    troelBid.suit = SUIT.HEARTS;
                    troelBid.tricks = 9;
                }
                ChooseBid(troelPlayer, troelBid);
            }
            else
            {
                // With no troel, normal bidding starts at the player Bids returns as next.
                troelPlayer = Bids.GetNextPlayer();
                cgManager.ActivatePlayer(troelPlayer, PLAYER_ACTION_DETERMINE_BID, DELAY_BEFORE_AUTO_DETERMINE_BID, true);
            }
        }

        private void OnTeamRegistered(List<JalvaNor.Cobra.Game.Model.Team> teamList)
        {
            if (Bids.WinningBid == null)
            {
                Debug.LogError("WinningBid is null? How is this possible?");
            }
            // The trump card goes back to the dealer's hand before play starts. Clearing the field
            // makes later table entries count as played cards.
            if (trumpCard != null)
            {
                IRegion r = CGManager.GetRegion(CGManager.Dealer, REGION_NAME_HAND);
                CGManager.MoveCardToRegion(trumpCard, r);
                trumpCard = null;
            }

            // When open misère is the highest bid, each player who bid it has their hand sorted
            // and turned face up.
            if (Bids.HighestBid.type == Bid.Type.OpenMisere)
            {
                foreach (CobraPlayer plyr in CGManager.Room.Players)
                {
                    if (Bids.GetBid(plyr).type != Bid.Type.OpenMisere)
                    {
                        continue;
                    }
                    IRegion misereHand = CGManager.GetRegion(plyr, REGION_NAME_HAND);
                    misereHand.SetSort("suit_rank");
                    foreach (IRegionObject card in misereHand.GetRegionObjectList())
                    {
                        card.FaceUp();
                    }
                }
            }

            bidScreen.RemoveScreens();

            InitTrumpForGameLayout();


            if (CGManager.IsMaster)
            {
                // Only the master starts trick play. It activates the start player Bids reports,
                // and the error is only logged if that player is null.
                CobraPlayer startPlayer = Bids.GetStartPlayer();
                if (startPlayer == null)
                {
                    DebugConsole.LogError("the start player is not supposed to be NULL", this.gameObject);
                }
                CGManager.ActivatePlayer(startPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }



        }

        private void CheckNextBiddingPlayer()
        {
            // GetNextPlayer is called on every client before the master check. Only the master
            // acts on the result.
            CobraPlayer nextBiddingPlayer = Bids.GetNextPlayer();

            // Other players are considered AI players from the main game
            if (!CGManager.IsMaster)
            {
                return;
            }

            if (nextBiddingPlayer != null)
            {
                DebugConsole.Log("CheckNextBiddingPlayer: " + nextBiddingPlayer);
                // The bidder before stays active until told otherwise; a player asked again while
                // still active would get no turn.
                CGManager.ActivatePlayer(nextBiddingPlayer, PLAYER_ACTION_DETERMINE_BID, DELAY_BEFORE_AUTO_DETERMINE_BID, true);
            }
            else
            {
                DebugConsole.Log("ALLRIGHT! It's almost working? "+Bids.IsWinningBid+" - "+Bids.RedealNeeded);
                if (Bids.IsWinningBid)
                {
                    // An abondance or solo that won without a suit needs a trump choice first. The
                    // early return skips team registration, which the MakeTrump command does
                    // later.
                    if (Bids.WinningBid.type == Bid.Type.Abondance || Bids.WinningBid.type == Bid.Type.Solo)
                    {
                        if (Bids.WinningBid.suit == SUIT.NONE)
                        {
                            nextBiddingPlayer = Bids.GetWinningPlayer();
                            CGManager.ActivatePlayer(nextBiddingPlayer, PLAYER_ACTION_DETERMINE_TRUMP, DELAY_BEFORE_AUTO_DETERMINE_BID, true);
                            return;
                        }
                    }
                    if (Bids.WinningBid.type == Bid.Type.Troel)
                    {
                        // The trump card is put into the dealer's hand only while the partner is
                        // looked up, as in CheckTroel. The partner is then broadcast so every
                        // client sets the same bid.
                        IRegion dealerHand = CGManager.GetRegion(CGManager.Dealer, REGION_NAME_HAND);
                        dealerHand.GetRegionObjectList().Add(trumpCard);
                        CobraPlayer troelPartner = Bids.GetTroelPartner();
                        dealerHand.GetRegionObjectList().Remove(trumpCard);
                        CobraObject cbo = new CobraObject();
                        cbo.Put(COMMAND, CMD_SETTROELPARTNER);
                        cbo.Put("player", troelPartner.ToCobraObject());
                        CGManager.SendRoomMessage(cbo, true);
                    }

                    Bids.RegisterPlayingTeams();
                }
                else if (Bids.RedealNeeded)
                {
                    DisableAllAvatars();
                    CobraObject cbo = new CobraObject();
                    cbo.Put(COMMAND, CMD_REDEAL);
                    CGManager.SendRoomMessage(cbo, true);
                }

            }
        }

        IEnumerator AutoChooseBid(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            // After the delay, the AI container's bid is sent through the same request path a
            // human bid uses.
            ChooseBid(player, aiContainer.GetBidForPlayer(player));
        }

        public void ChooseBid(CobraPlayer player, Bid.Type t)
        {
            ChooseBid(player, new Bid(t));
        }
        public void ChooseBid(CobraPlayer player, Bid b)
        {
            DebugConsole.Log("Core::ChooseBid: " + (Bids.LastBidPlayerId == player.Id() && Bids.LastBidPlayerId != null) + " && " + (b == Bids.GetBid(player)));
            // Skips a repeat request, meaning the same player who bid last sends a bid equal (by
            // ==) to the one already stored for them.
            if (Bids.LastBidPlayerId == player.Id() && Bids.LastBidPlayerId != null && b == Bids.GetBid(player))
            {
                return;
            }
            CobraObject cbo = new CobraObject();
            cbo.Put(COMMAND, CMD_REQUESTMAKEBID);
            cbo.Put("player", player.ToCobraObject());
            cbo.Put("bid", b.ToCobraObject());
            // Sent as a request only. Bids change when the master's MakeBid broadcast comes back.
            CGManager.SendRoomMessage(cbo, true);

        }

        IEnumerator AutoChooseTrump(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            // After the delay, the AI container's suit is sent through the normal trump request.
            ChooseTrump(player, aiContainer.GetTrumpForPlayer(player));
        }

        public void ChooseTrump(CobraPlayer player, SUIT s)
        {
            CobraObject cbo = new CobraObject();
            cbo.Put(COMMAND, CMD_REQUESTMAKETRUMP);
            cbo.Put("player", player.ToCobraObject());
            // The suit is sent as its int value and cast back to SUIT by the MakeTrump handler.
            cbo.Put("suit", (int)s);
            CGManager.SendRoomMessage(cbo, true);

        }

        private void AdjustPossibleCardsToPlay()
        {
            IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
            List<IRegionObject> cards = CGManager.GetRegion(CGManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();
            // Every card in the active hand is disabled first, then only the cards the rules allow
            // are enabled again.
            foreach (IRegionObject c in cards)
            {
                DisableCard(c);
            }
            List<IRegionObject> possibleCards = GetPossibleCardsToPlay(CGManager.ActivePlayer, table);
            foreach (IRegionObject card in possibleCards)
            {
                EnableCard(card);
            }
        }

        private void HandleCardOnTable(List<IRegionObject> cardList)
        {
            // Every client records the trick winner in its state log. Only the master moves the
            // cards and activates the next player.
            if (cardList.Count == 4)
            {
                // The winning card is found with the winning bid's suit as trump, and its owner
                // wins the trick.
                CobraPlayer winningPlayer = Util.GetWinningCard(cardList, Bids.WinningBid.suit).GetOwner();

                //state
                WiezenStateUtil.AddTrickNode(winningPlayer);
            }

            if (CGManager.IsMaster)
            {
                if (cardList.Count == 4)
                {
                    DebugConsole.Log("HandleCardOnTable: DiscardCardsAndActivatePlayer");
                    IRegionObject winningCard = Util.GetWinningCard(cardList, Bids.WinningBid.suit);
                    CobraPlayer winner = winningCard.GetOwner();
                    IRegion winnerDiscardPile = CGManager.GetRegion(winner, REGION_NAME_DISCARD_PILE);
                    StartCoroutine(DiscardCardsAndActivatePlayer(cardList, winnerDiscardPile, winner));
                }
                else
                {
                    DebugConsole.Log("HandleCardOnTable: ActivatePlayer");
                    // A table that is not yet full passes the turn to the next player in order.
                    CGManager.ActivatePlayer(CGManager.GetNextPlayer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }
        private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player)
        {
            // The routine does nothing on other clients, so the card moves and the next activation
            // happen once.
            if (!CGManager.IsMaster)
            {
                yield break;
            }
            // Waits for both the discard delay and the last-trick hide delay, so players can see
            // the full trick.
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);
            foreach (IRegionObject card in cardList)
            {
                card.Disable();
            }
            // Cards are moved last-first, one per DELAY_BETWEEN_EACH_CARD_DISCARD, into the
            // winner's pile.
            for (int i = cardList.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                CGManager.MoveCardToRegion(cardList[i], toRegion);
            }
            int handCount = CGManager.GetRegion(CGManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count;
            // The round ends when the active player's hand is empty or Bids reports an early
            // failure. Otherwise the trick winner leads the next trick.
            if (CGManager.ActivePlayer != null && (handCount == 0 || Bids.CheckEarlyFail()))
            {
                DebugConsole.Log("DiscardCardsAndActivatePlayer: FINISHED GAME");
                SendRoundFinishedMessage();
            }
            else
            {
                DebugConsole.Log("DiscardCardsAndActivatePlayer: ActivatePlayer");
                // push toplayer to player when he/she has played 3 cards
                CobraObject cbo = new CobraObject();
                cbo.Put(COMMAND, CMD_CANCELTOUCHONHOLDINGCARDS);
                CGManager.SendRoomMessage(cbo, true);

                // Last-trick viewing is allowed again, and the winner is activated to lead.
                canViewLastTrick = true;
                CGManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
            // Random.Range with ints excludes 3, so one of two discard sounds plays.
            Jalvanor.Thylacine.Commons.Util.MonoSingleton<AudioManager>.Instance.ChannelGameEngine.Play("Sounds/cardhandling/discard_4_cards_0" + UnityEngine.Random.Range(1, 3));
        }


        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            InternAutoThrowCard(player);
        }

        private void InternAutoThrowCard(CobraPlayer player)
        {
            IRegion table = CGManager.GetRegion(REGION_ID_TABLE);
            // The AI container picks the card for the table, and it is played like a human move.
            IRegionObject card = aiContainer.GetCardToPlay(player, table);
            PlayCardToRegion(card, table);
        }
        private void ReDealCards()
        {
            // Clears round state so the next deal starts clean. Without clearing trumpCard, new
            // table cards would be ignored as trump moves.
            cardsPlayed = 0;
            trumpCard = null;
            ShowDealerIcon();
            bidScreen.RemoveScreens();
            IRegion me = CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND);
            me.SetSort("no_sort");
            // Waits 0.5 seconds before returning the cards to the deck and another 2.5 seconds
            // before dealing again.
            StartCoroutine(RestartGame(.5f, 2.5f));
        }

        IEnumerator RestartGame(float d1, float d2)
        {
            // wait random delay for ai players to prevent 4 players trying to redeal at once
            yield return new WaitForSeconds(d1);
            shuffleState = null;
            ReturnAllCardsToDeck();
            yield return new WaitForSeconds(d2);
            // With dealIsFinished false, CompleteDealIfNeeded deals instantly if a command arrives
            // before the new animated deal ends.
            dealIsFinished = false;
            if (CGManager.IsMaster)
            {
                // While Bids.RedealNeeded holds, StartGame keeps the dealer and uses a split
                // shuffle.
                StartGame();
            }

        }
        #endregion DYNAMICS


        #region VIEW DYNAMICS

        public void ToggleViewLastTrick()
        {
            // Ignored while a deal to or from the last-trick area is running, or while viewing is
            // blocked during trick collection.
            if (canViewLastTrick && !isAnimatingLastTrick && lastDiscardPileRegionId != null)
            {
                if (!isShowingLastTrick)
                {
                    ShowLastTrick();
                }
                else
                {
                    HideLastTrick();
                }
            }
        }

        void ShowLastTrick()
        {
            if (!isShowingLastTrick)
            {
                // Tells the other players that the local player opened the last trick, then covers
                // the table with an empty bid screen.
                QuickChat.Instance.Send(CGManager.Me, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, "game.whist.quickchat.openlasttrick");
                bidScreen.ShowEmptyScreen();
                isAnimatingLastTrick = true;
                isShowingLastTrick = true;
                // Deals from the latest trick's discard pile into the last-trick region.
                // HandleOnDealFinished clears isAnimatingLastTrick when this deal ends.
                CGManager.Deal(lastDiscardPileRegionId, 4, new int[] { 1 }, new string[] { REGION_NAME_LAST_TRICK }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
                // The view closes by itself after DELAY_BEFORE_AUTO_HIDE_LAST_TRICK. A manual hide
                // cancels this timer.
                Invoke("HideLastTrick", DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
                AnalyticsUtil.TrackEvent("Game", GameManager.Singleton.CurrentGame.GameScene, "Show last trick");
            }
        }
        void HideLastTrick()
        {
            if (isShowingLastTrick)
            {
                bidScreen.RemoveScreens();
                isAnimatingLastTrick = true;
                isShowingLastTrick = false;
                // Deals the cards back into the same discard pile they came from.
                CGManager.Deal(REGION_NAME_LAST_TRICK, 4, new int[] { 1 }, new string[] { lastDiscardPileRegionId }, DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
            }
            // Runs even when nothing is showing, so a pending auto-hide never fires late.
            CancelInvoke("HideLastTrick");
        }

        private void DisplayBidPlaced(CobraPlayer plyr, Bid bid)
        {
            string currentBid = LanguageManager.Singleton.GetValue(bid.TypeName());
            string currentSuit = LanguageManager.Singleton.GetValue(SuitHelper.NameFromSuit(bid.suit)).ToLower();
            // The suit appears in the chat for any bid with a suit, and for solo even without one.
            // The tricks count is added only when above zero. For example, a solo with SUIT.NONE
            // and 0 tricks uses the bid-trump key with the name of SUIT.NONE.
            if (bid.suit != SUIT.NONE || bid.type == Bid.Type.Solo)
            {
                if (bid.tricks > 0)
                {
                    QuickChat.Instance.Send(plyr, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.whist.bidtrumptricks", new string[] { currentBid, currentSuit, bid.tricks.ToString() });
                }
                else
                {
                    QuickChat.Instance.Send(plyr, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.whist.bidtrump", new string[] { currentBid, currentSuit });
                }
            }
            else
            {
                if (bid.tricks > 0)
                {
                    QuickChat.Instance.Send(plyr, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.whist.bidtricks", new string[] { currentBid, bid.tricks.ToString() });
                }
                else
                {
                    QuickChat.Instance.Send(plyr, QuickChat.QuickChatType.PERSONAL_MESSAGE, "game.whist.bid", new string[] { currentBid });
                }
            }
        }

        void InitTrumpForGameLayout()
        {
            contractBoard.SetActive(true);
            Bid finalBid = Bids.WinningBid;
            // Suit stays hidden for piccolo, misère and open misère, and for troel without a suit.
            // In those cases ShowTrumpIcon shows the specials button.
            bool suitPossible = false;
            SUIT suit = SUIT.NONE;
            if (finalBid != null)
            {
                suit = finalBid.suit;
                switch (finalBid.type)
                {
                    case Bid.Type.Piccolo:
                        bidtypeText.Key = "game.whist.bidtype.display.piccolo";
                        break;
                    case Bid.Type.Misere:
                        bidtypeText.Key = "game.whist.bidtype.display.misere";
                        break;
                    case Bid.Type.OpenMisere:
                        bidtypeText.Key = "game.whist.bidtype.display.openmisere";
                        break;
                    case Bid.Type.Troel:
                        suitPossible = (suit != SUIT.NONE);
                        bidtypeText.Key = "game.whist.bidtype.display.troel";
                        // Tricks above 8 only arise from the four-ace troel bid in CheckTroel,
                        // which sets 9.
                        if (finalBid.tricks > 8)
                        {
                            bidtypeText.Key = "game.whist.bidtype.display.troela";
                        }
                        break;
                    case Bid.Type.AskAccept:
                        suitPossible = true;
                        bidtypeText.SetKey("game.whist.bidtype.display.askaccept", new string[] { finalBid.tricks.ToString() });
                        break;
                    case Bid.Type.Alone:
                        suitPossible = true;
                        bidtypeText.SetKey("game.whist.bidtype.display.alone", new string[] { finalBid.tricks.ToString() });
                        break;
                    case Bid.Type.Abondance:
                        suitPossible = true;
                        bidtypeText.SetKey("game.whist.bidtype.display.abondance", new string[] { finalBid.tricks.ToString() });
                        break;
                    case Bid.Type.Solo:
                        suitPossible = true;
                        bidtypeText.Key = "game.whist.bidtype.display.solo";
                        break;
                    case Bid.Type.Slam:
                        suitPossible = true;
                        bidtypeText.Key = "game.whist.bidtype.display.slam";
                        break;
                }
            }
            ShowTrumpIcon(suitPossible, suit);
        }

        void ShowTrumpIcon(bool showSuit, SUIT suit)
        {
            // Defaults to the specials button. A suit button replaces it only when the suit should
            // be shown.
            BaseGameButton gb = bidScreen.SpecialsButton;
            if (showSuit)
            {
                if (suit == SUIT.CLUBS)
                {
                    gb = bidScreen.ClubsButton;
                }
                else if (suit == SUIT.HEARTS)
                {
                    gb = bidScreen.HeartsButton;
                }
                else if (suit == SUIT.DIAMONDS)
                {
                    gb = bidScreen.DiamondsButton;
                }
                else if (suit == SUIT.SPADES)
                {
                    gb = bidScreen.SpadesButton;
                }
                else if (suit == SUIT.NONE)
                {
                    gb = bidScreen.NoneButton;
                }
            }
            if (chosenTrumpIcon != null)
            {
                // The previous icon is only faded out here and is not destroyed.
                FadeOut(chosenTrumpIcon, .3f);
            }
            chosenTrumpIcon = GameObject.Instantiate(gb);
            bidScreen.EnableButton(chosenTrumpIcon);
            // The copy is display only: its collider is off and its label is hidden. It sits at
            // the placeholder's position under the same parent, at half scale.
            chosenTrumpIcon.Button.GetComponent<Collider>().enabled = false;
            chosenTrumpIcon.transform.parent = chosenTrumpIconPlaceHolder.parent;
            chosenTrumpIcon.transform.position = chosenTrumpIconPlaceHolder.position;
            chosenTrumpIcon.transform.localScale = new Vector3(.5f, .5f, .5f);
            chosenTrumpIcon.gameObject.SetActive(true);
            chosenTrumpIcon.Text.gameObject.SetActive(false);
            FadeIn(chosenTrumpIcon, .3f);
        }
        #endregion VIEW DYNAMICS
    }
}
