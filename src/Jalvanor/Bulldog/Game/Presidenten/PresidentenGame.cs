/*
 * Runs a Presidenten round on top of the classic card game base: it lays out regions, deals, runs
 * an optional pre-game debt swap between the first and last player, then the trick-playing phase,
 * and finally scores players by finishing order. Gameplay moves as room messages: a client sends a
 * Request command, the master checks it against the active player and the table, and then
 * broadcasts the confirmed command, which every client applies. All round state lives in
 * `_roomData`: play order, debts, passes, finished order and the current phase. `ApplyPostLayout`
 * must build it before regions and avatars are assigned or cards dealt. The master alone activates
 * players and starts the automatic coroutines for AI or quick-play players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalvaNor.Bulldog.Game.Presidenten.View;
using JalvaNor.Bulldog.Game.Presidenten.Utils;
using Jalvanor.Thylacine.Commons.View;
using Jalvanor.Thylacine.Commons.Managers;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;

using JalvaNor.Cobra.Game.AI;

namespace JalvaNor.Bulldog.Game.Presidenten
{
    public class PresidentenGame : ClassicGame
    {

        /// <summary>
        /// Seconds the auto-pay coroutine waits for a PAY_DEBT action; unlike swap and throw
        /// actions, this delay is not scaled by the avatar's remaining time.
        /// </summary>
        protected static float DELAY_BEFORE_AUTO_PAY_DEBT = 4f;
        protected static float DELAY_BEFORE_AI_AUTO_PICK = 2f;
        protected static float DELAY_BETWEEN_DISCARD_AND_SORT = 0.5f;

        /// <summary>
        /// Shown on the last-ranked player's avatar from the second round on, and handed to the
        /// score screen generator for the last row.
        /// </summary>
        [SerializeField()]
        private Sprite scumIcon;

        /// <summary>
        /// Shown on the first-ranked player's avatar from the second round on, and handed to the
        /// score screen generator for the first row.
        /// </summary>
        [SerializeField()]
        private Sprite presidentIcon;

        /// <summary>
        /// Created in Awake as a PresidentenStateUtil; pass, throw, swap and trick bookkeeping cast
        /// it back to that type.
        /// </summary>
        protected GameStateUtil gameStateUtil;

        /// <summary>
        /// Chooses which cards an automatic turn plays in AutoThrowCard.
        /// </summary>
        protected PresidentenAIContainer aiContainer;

        /// <summary>
        /// Optional status text; GameTextMessage does nothing when it is unassigned.
        /// </summary>
        public LocalizedTextMeshPro _gameText;

        /// <summary>
        /// Shown when the local player is activated to throw and hidden as soon as they place a
        /// card or the UI is disabled.
        /// </summary>
        public GameObject _passButton;

        /// <summary>
        /// Shown only once the local player's cards on the table are enough to finish the turn (see
        /// HandleOnCardEnterRegion).
        /// </summary>
        public GameObject _finishTurnButton;

        /// <summary>
        /// Built in ApplyPostLayout and shared by every later step: play order, region mapping,
        /// debts, passes, finished order and the phase (PRE_GAME or GAME_4_REEL).
        /// </summary>
        private RoomData _roomData;

        /// <summary>
        /// Action names passed to ActivatePlayer and compared in the activation and AI handlers;
        /// the throw action comes from the base class.
        /// </summary>
        private static string PLAYER_ACTION_SWAP_CARDS = "swap_cards";
        private static string PLAYER_ACTION_PAY_DEBT = "pay_debt";

        /// <summary>
        /// Key under which every room message carries its command. Request commands are answered
        /// only by the master, which re-sends the matching confirmed command to all clients.
        /// </summary>
        public const string RoomCmd = "cmd";
        public const string RoomCmdEndTrick = "EndTrick";
        public const string RoomCmdDebtsPayed = "DebtsPayed";
        public const string RoomCmdSendRules = "SendRules";
        public const string RoomCmdRulesSet = "RulesSet";
        public const string RoomCmdRequestPass = "RequestPass";
        public const string RoomCmdPass = "Pass";
        public const string RoomCmdRequestEndTurn = "RequestEndTurn";
        public const string RoomCmdEndTurn = "EndTurn";
        public const string RoomCmdUpdateFinishedOrder = "UpdateFinishedOrder";
        public const string RoomKeyData = "RoomData";
        public const string RoomKeyAllowHigherAmount = "AllowHigherAmount";
        public const string RoomKeyAllowSameValue = "AllowSameValue";
        public const string RoomKeyAddSameValue = "AddSameValue";
        public const string RoomKeySinglePassPerTrick = "SinglePassPerTrick";

        private System.DateTime _previousTime;

        /// <summary>
        /// Read afresh from the table region on each access, so it always reflects cards moved
        /// since the last read.
        /// </summary>
        List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> TableCards
        {
            get
            {
                return cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            }
        }

        List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject> DiscardCards
        {
            get
            {
                return cgManager.GetRegion(REGION_NAME_DISCARD_PILE).GetRegionObjectList();
            }
        }

        public override GameStateUtil GameStateUtil
        {
            get { return gameStateUtil; }
        }
        public override IAIContainer AIContainer
        {
            get { return aiContainer; }
        }

        /// <summary>
        /// A new generator is built on each read, carrying the current icon sprites.
        /// </summary>
        public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterPresidenten(presidentIcon, scumIcon);
            }
        }

        /// <summary>
        /// The layout file depends on the player count, e.g. four players load "presidenten_4". The
        /// state util is told the game started with the room's first player, and Util.Game is
        /// pointed at this instance for the static helpers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Util.Game = this;

            gameDataPath = "GameConfig/Layout/presidenten_" + GameManager.Singleton.CurrentRoom.Players.Count;
            deckDataPath = "GameConfig/DeckData/presidenten_data";

            DELAY_BETWEEN_EACH_DEALT_CARD = 0.1f;

            gameStateUtil = new PresidentenStateUtil();
            gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            aiContainer = new PresidentenAIContainer(this);
        }

        /// <summary>
        /// Sort order for hands: 2 ranks first, then ace (1), king (13), and down to 3, so hands
        /// sort by Presidenten strength rather than face value.
        /// </summary>
        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            CCGManager.SuitSortIndex = new List<SUIT> { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES };
            CCGManager.RankSortIndex = new List<int> { 2, 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3 };
        }

        /// <summary>
        /// Prepares the round once regions exist. It turns off colliders so that only the discard
        /// pile takes input and hides both buttons. It then builds the play order: a stored
        /// "PlayOrderByID" from the previous round means a repeat round, which starts in PRE_GAME
        /// with card debts worked out; otherwise play starts directly in GAME_4_REEL in room order.
        /// </summary>
        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();

            // prevent players interacting with other regions then their own and the discard stack
            var regions = cgManager.GetRegions();
            foreach( var region in regions )
            {
                if( region.GetData().Name != REGION_NAME_DISCARD_PILE )
                {
                    // Each non-discard region is assumed to be a RegionView with a Collider
                    // attached.
                    var view = region as RegionView;
                    view.GetComponent<Collider>().enabled = false;
                }
            }

            _passButton.gameObject.SetActive(false);
            _finishTurnButton.gameObject.SetActive(false);

            List<CobraPlayer> playOrder = new List<CobraPlayer>();

            // Written by PrepareGameData at the end of a round, so its presence marks a follow-up
            // round.
            if( GameManager.Singleton.GameData.ContainsKey( "PlayOrderByID" ) )
            {
                var playerIDs = (List<int>)GameManager.Singleton.GameData["PlayOrderByID"];
                foreach( var id in playerIDs )
                {
                    playOrder.Add( cgManager.GetPlayerById(id) );
                    DebugConsole.Log( "Reorder: " + cgManager.GetPlayerById(id).Name());
                }
            }
            else
            {
                playOrder = cgManager.Room.Players;
            }

            _roomData = new RoomData( CCGManager, playOrder );
            _roomData.RuleVoting = false;
            // With this rule present, HandleCardOnTable leaves the pass count alone, so passes add
            // up over the whole trick instead of resetting on each play.
            _roomData.AddRule( Rules.NoMultiPass );

            if( GameManager.Singleton.GameData.ContainsKey( "PlayOrderByID" ) )
            {
                _roomData.State = RoomData.PRE_GAME;
                _roomData.CalculateCardDebt();
                DebugConsole.Log("Setting PRE_GAME");
            }
            else
            {
                _roomData.State = RoomData.GAME_4_REEL;
            }

            // Region "player-0" is the local player's, because AssignPlayersToRegions rotates the
            // local player to offset 0; grouping by value keeps sets of equal cards together in
            // that hand.
            GroupHandLayout hand = cgManager.GetRegion( "player-0").LayoutBehavior as GroupHandLayout;

            hand.GroupedSort = new GroupByValueSort();
        }

        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            Util.AdjustCardsToPlay += SetPlayableCards;
        }

        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            Util.AdjustCardsToPlay -= SetPlayableCards;
        }

        /// <summary>
        /// Rotates seats so the local player sits at region offset 0 while the play order is kept.
        /// Example: order [7,3,9,5] with local id 9 at index 2; j=0 gives offset -2+4=2, j=2 gives
        /// 0. Each region's id is recorded per player so AutoSwapCard can find a debt collector's
        /// region.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {

            for( int j = 0; j < cgManager.Room.Players.Count; j++ )
            {
                int offset = j - _roomData.PlayOrderByID.IndexOf( cgManager.Me.Id() );
                if( offset < 0 )
                    offset += cgManager.Room.Players.Count;
                var regions = cgManager.GetRegionsByPlayerId( offset );
              
                foreach( var region in regions )
                {
                    region.SetPlayer( cgManager.GetPlayerById( _roomData.PlayOrderByID[j] ) );
                    _roomData.PlayerIdWithRegion.Add( _roomData.PlayOrderByID[j], region.GetData().Id );
                }
            }
        }

        /// <summary>
        /// Uses the same rotation as the regions so avatars line up with seats. From the second
        /// round on, play-order index 0 gets the president icon and the last index the scum icon.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            int totalPlayers = cgManager.Room.Players.Count;
            for( int i = 0; i < totalPlayers; i++ )
            {
                int offset = i - _roomData.PlayOrderByID.IndexOf( cgManager.Me.Id() );
                if( offset < 0 )
                    offset += totalPlayers;
                CobraPlayer player = cgManager.GetPlayerById( _roomData.PlayOrderByID[i] );
                avatars[offset].SetPlayer( player );

                // if there are rounds have passed
                if( GameManager.Singleton.PointManager.CurrentRound > 0 )
                {
                    //put the correct icon on the special players
                    if( i == 0 )
                    {
                        ShowIcon( player, presidentIcon );
                    }
                    if( i == totalPlayers-1 )
                    {
                        ShowIcon( player, scumIcon );
                    }
                }
            }
        }

        /// <summary>
        /// Only the master picks the dealer (the last player in play order) and shuffles; the other
        /// clients receive the result.
        /// </summary>
        protected override void StartGame()
        {
            if( ! cgManager.IsMaster )
                return;

            cgManager.Dealer = _roomData.LastPlayer;
            cgManager.ShuffleCards( REGION_ID_DECK, ShuffleType.FULL );
        }

        /// <summary>
        /// The dealer icon is shown only in the first round. Cards go to the room data's deal
        /// regions in the pattern Util returns for the player count.
        /// </summary>
        protected override void StartDealingCards()
        {
            if( GameManager.Singleton.PointManager.CurrentRound == 0 )
            {
                ShowDealerIcon();
            }

            int[] pattern = Util.GetDealPattern( cgManager.Room.Players.Count );

            // Can't use true, true, because that makes all the cards top facing, which is inaccurate.
            cgManager.Deal( REGION_ID_DECK, 1, pattern, _roomData.DealRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false );
        }

        /// <summary>
        /// Called when a pass or end-turn request arrives before the dealing animation has
        /// finished: the cards go back to the deck and are dealt again instantly with the same
        /// pattern, so every hand is complete before the request is handled.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if( !dealIsFinished )
            {
                dealIsFinished = true;

                ReturnAllCardsToDeck();

                int[] pattern = Util.GetDealPattern( cgManager.Room.Players.Count );
                cgManager.InstantDeal( REGION_ID_DECK, 1, pattern, _roomData.DealRegions.ToArray() );
            }
        }

        /// <summary>
        /// When dealing ends, every client records player info and order and sorts its own hand by
        /// rank. The master then starts the first action: the scum pays debt in PRE_GAME, or the
        /// first player throws in GAME_4_REEL.
        /// </summary>
        protected override void HandleOnDealFinished( IRegion fromRegion )
        {
            base.HandleOnDealFinished( fromRegion ); // don't delete!

            gameStateUtil.SetPlayerInfo( cgManager, true );
            (gameStateUtil as PresidentenStateUtil).SetPlayerOrder( cgManager, _roomData );

            CGManager.GetRegion( CGManager.Me, REGION_NAME_HAND ).SetSort( "rank" );

            if( CGManager.Master.IsMe() )
            {
                if( _roomData.State == RoomData.PRE_GAME )
                {
                    cgManager.ActivatePlayer( _roomData.LastPlayer, PLAYER_ACTION_PAY_DEBT, DEFAULT_ACTION_TIME );
                }
                else if( _roomData.State == RoomData.GAME_4_REEL )
                {
                    cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME );
                }
            }
        }

        /// <summary>
        /// Hand arrivals count toward debts only in PRE_GAME and only after dealing, so dealt cards
        /// are not mistaken for swaps.
        /// </summary>
        protected override void HandleOnCardEnterRegion( IRegion region, IRegionObject card )
        {
            
            base.HandleOnCardEnterRegion(region, card); // don't delete!
            if( region.GetData().Name == REGION_NAME_HAND )
            {
                if( _roomData.State == RoomData.PRE_GAME && !cgManager.IsDealing )
                {
                    OnPreGameEnterHandRegion( region, card );
                }
            }
            else if( region.GetData().Id == REGION_ID_TABLE )
            {
                // Table cards are enabled; a card placed by the local player also updates its
                // buttons.
                card.Enable();

                if( card.GetOwner().IsMe() )
                {
                    // Finishing needs as many cards of the played value as there are of the
                    // highest value found on the table. Example: if the highest value has two
                    // cards there, the first card gives 1 < 2 and keeps Finish hidden; a second
                    // matching card gives 2 >= 2 and shows it.
                    int highestValue = Util.GetHighestValue( TableCards, card.GetData().Value );

                    int highestAmount = Util.GetAmountWithValue( TableCards, highestValue );
                    int cardAmount = Util.GetAmountWithValue( TableCards, card.GetData().Value );

                    bool canEnd = cardAmount >= highestAmount;

                    DebugConsole.Log( "canEnd: " + canEnd );

                    _passButton.gameObject.SetActive( false );
                    _finishTurnButton.gameObject.SetActive( canEnd );

                    // Card play stays enabled so the player can add more cards of the same value
                    // before finishing.
                    Util.EnableCardPlay( CCGManager, true );
                }

                if( CGManager.IsMaster )
                    HandleCardOnTable( card );
            }
        }

        /// <summary>
        /// Candidates come from the active player's hand, checked against the cards in the given
        /// region and the room rules.
        /// </summary>
        public override List<IRegionObject> GetPossibleCardsToPlay( CobraPlayer player, IRegion region )
        {
            List<IRegionObject> hand = cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetRegionObjectList();

            return Util.GetValidCards( cgManager.ActivePlayer, region.GetRegionObjectList(), hand, _roomData );
        }

        /// <summary>
        /// In GAME_4_REEL, a move to the table by the active player who has not passed is accepted
        /// only if the card is among the currently valid cards. In PRE_GAME, a drop by the active
        /// player into a hand returns early when that player's debt accepts the hand's owner. Every
        /// other path ends in the final true.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion( CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot )
        {
            DebugConsole.Log( "HandleOnRequestCardMoveToRegion: " + player.Name() + " - " + card.GetData().Id + " - " + region.GetData().Id );

            if( _roomData.State == RoomData.PRE_GAME )
            {
                if( CGManager.ActivePlayer == player && region.GetData().Name == REGION_NAME_HAND )
                {
                    if( _roomData.PlayerDebts[player.Id()].ValidateDebt(region.GetPlayer().Id()) )
                        return true;
                }
            }
            else if( _roomData.State == RoomData.GAME_4_REEL )
            {
                if( CGManager.ActivePlayer == player && region.GetData().Id == REGION_ID_TABLE && !_roomData.PlayerPassed[player.Id()] )
                {
                    List<IRegionObject> hand = cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetRegionObjectList();
                    var validCards = Util.GetValidCards( cgManager.ActivePlayer, TableCards, hand, _roomData );

                    if( validCards.Contains( card ) )
                        return true;

                    DebugConsole.Log( "NOT playable card" );

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Room data is updated first, so anything the base handler triggers already sees the
        /// replacement player in `_roomData`.
        /// </summary>
        protected override void HandleOnPlayerReplaced( Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer )
        {
            _roomData.ReplacePlayer( newPlayer, oldPlayer );
            base.HandleOnPlayerReplaced( services, room, newPlayer, oldPlayer );
        }

        /// <summary>
        /// The master decides what happens for the active player once dealing is over. With no
        /// active player, it starts the same first action as HandleOnDealFinished. In PRE_GAME, an
        /// unpaid scum or president debt is settled automatically within the avatar's remaining
        /// time. A paid scum debt passes the turn to the president to swap, and a paid president
        /// debt starts the president's throw. In GAME_4_REEL, the active player gets an automatic
        /// throw.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if( cgManager.IsMaster )
            {
                DebugConsole.Log( "DetermineAIHandling" );

                if( cgManager.IsDealing )
                    return;

                if( cgManager.ActivePlayer == null )
                {
                    DebugConsole.Log( "Activating player for first action" );
                    if( _roomData.State == RoomData.PRE_GAME )
                    {
                        cgManager.ActivatePlayer( _roomData.LastPlayer, PLAYER_ACTION_PAY_DEBT, DEFAULT_ACTION_TIME );
                    }
                    else if( _roomData.State == RoomData.GAME_4_REEL )
                    {
                        cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME );
                    }
                }
                else
                {
                    if( _roomData.State == RoomData.PRE_GAME )
                    {
                        DebugConsole.Log( "Checking pre_game" );

                        Debt debt;

                        if( cgManager.ActivePlayer == _roomData.LastPlayer )
                        {
                            DebugConsole.Log( "last player active (Scum)" );

                            debt = _roomData.PlayerDebts[_roomData.LastPlayer.Id()];

                            if( debt.DebtsPayed != debt.DebtAmount )
                            {
                                DebugConsole.Log( "Scum debt not payed: do auto-pay-debt" );
                                float time = GetAvatar( _roomData.LastPlayer ).GetRemainingTime();
                                ActivateAIHandling( _roomData.LastPlayer, PLAYER_ACTION_SWAP_CARDS, time );
                            }
                            else
                            {
                                DebugConsole.Log( "Scum debt payed: activate President for swapping" );
                                cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_SWAP_CARDS, DEFAULT_ACTION_TIME, true );
                            }
                        }
                        else if( cgManager.ActivePlayer == _roomData.FirstPlayer )
                        {
                            DebugConsole.Log( "first player active (President)" );

                            debt = _roomData.PlayerDebts[_roomData.FirstPlayer.Id()];

                            if( debt.DebtsPayed != debt.DebtAmount )
                            {
                                DebugConsole.Log( "President debt not payed: do auto-pay-debt" );
                                float time = GetAvatar( _roomData.FirstPlayer ).GetRemainingTime();
                                ActivateAIHandling( _roomData.FirstPlayer, PLAYER_ACTION_SWAP_CARDS, time );
                            }
                            else
                            {
                                DebugConsole.Log( "President debt payed: activate President for card throwing" );
                                cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true );
                            }
                        }
                    }
                    else if( _roomData.State == RoomData.GAME_4_REEL )
                    {
                        DebugConsole.Log( "Checking game 4 reel - do auto throw card for active player" );

                        float time = GetAvatar( cgManager.ActivePlayer ).GetRemainingTime();
                        ActivateAIHandling( cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, time );
                    }
                }
            }
        }

        /// <summary>
        /// Only the master runs automatic actions. The time is scaled by the total cards in one
        /// deal (the sum of the deal pattern). Debt payment always runs after the fixed delay,
        /// while swaps and throws run automatically only for AI players or in quick play.
        /// </summary>
        protected override void ActivateAIHandling( CobraPlayer player, string action, float time )
        {
            if( !cgManager.IsMaster )
                return;

            // Determine the total number of cards in a deal
            int cardsInDeal = Util.GetDealPattern( CGManager.Room.Players.Count ).Sum();

            // Scale the time based on number of cards to swap / throw
            time = GetPlayerTime( player, time, cardsInDeal );

            if( PLAYER_ACTION_PAY_DEBT == action )
            {
                StartPlayerCoroutine( player, AutoSwapCard( player, DELAY_BEFORE_AUTO_PAY_DEBT ) );
            }
            else if( PLAYER_ACTION_SWAP_CARDS == action )
            {
                if( player.IsAI() || Util.IsQuickPlay() )
                    StartPlayerCoroutine( player, AutoSwapCard( player, time ) );
            }
            else if( PLAYER_ACTION_THROW_CARD == action )
            {
                if( player.IsAI() || Util.IsQuickPlay() )
                    StartPlayerCoroutine( player, AutoThrowCard( player, time ) );
            }
        }

        /// <summary>
        /// Updates the status text and input for the activated action: the paying and receiving
        /// sides see different messages, the local president gets swap input, and the local thrower
        /// gets card play and the pass button.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction( CobraPlayer player, string action, float time )
        {
            base.HandleOnPlayerActivatedWithAction( player, action, time );
            DebugConsole.Log( "HandleOnPlayerActivatedWithAction: " + player.Name() + " , " + action + ", " + time );
            if( PLAYER_ACTION_PAY_DEBT == action )
            {
                GetAvatar( player ).SetSelected( false );

                if( player.IsMe() )
                {
                    GameTextMessage( "game.presidenten.scum.pay.debt" );
                }
                else
                {

                    GameTextMessage( "game.presidenten.scum.paying.debt" );
                }
            }
            else if( PLAYER_ACTION_SWAP_CARDS == action )
            {
                if( player.IsMe() )
                {
                    EnableCardSwapping( player );
                    GameTextMessage( "game.presidenten.president.pay.debt" );
                }
                else
                {
                    GameTextMessage( "game.presidenten.president.paying.debt" );
                }
            }
            else if( PLAYER_ACTION_THROW_CARD == action )
            {
                if( player.IsMe() )
                    EnableCardPlaying( player );
            }
        }

        /// <summary>
        /// The base activation is skipped for PAY_DEBT, so debt payment is driven only by this
        /// class's handlers.
        /// </summary>
        protected override void GotActivated( CobraPlayer player, string action, float time )
        {
            // wait for debt swapping first
            if( !PLAYER_ACTION_PAY_DEBT.Equals( action ) )
                base.GotActivated( player, action, time );
        }

        /// <summary>
        /// Routes Presidenten commands. Request commands first complete any unfinished deal on
        /// every client, then only the master validates and confirms them. Confirmed commands
        /// (Pass, EndTurn, EndTrick, finished order) are applied by every client. A message with no
        /// command, or an unknown one, goes to the base handler.
        /// </summary>
        protected override void HandleOnRoomMessage( Services services, CobraRoom room, CobraPlayer player, CobraObject data )
        {
            string cmd = data.GetString( RoomCmd );

            if( cmd != null )
            {
                switch( cmd )
                {
                    case RoomCmdRequestPass:
                        {
                            CompleteDealIfNeeded();

                            if( cgManager.IsMaster )
                            {
                                CobraPlayer playerRef = GetPlayerRefFromCobraObject( data, "player" );
                                HandleRequestPass( playerRef );
                            }
                        }
                        return;
                    case RoomCmdPass:
                        {
                            CobraPlayer playerRef = GetPlayerRefFromCobraObject( data, "player" );
                            HandlePass( playerRef );
                        }
                        return;

                    case RoomCmdRequestEndTurn:
                        {
                            CompleteDealIfNeeded();

                            if( cgManager.IsMaster )
                            {
                                CobraPlayer playerRef = GetPlayerRefFromCobraObject( data, "player" );
                                HandleRequestEndTurn( playerRef );
                            }
                        }
                        return;
                    case RoomCmdEndTurn:
                        {
                            CobraPlayer playerRef = GetPlayerRefFromCobraObject( data, "player" );
                            HandleEndTurn( playerRef );
                        }
                        return;

                    case RoomCmdEndTrick:
                        HandleEndTrick();
                        return;

                    case RoomCmdUpdateFinishedOrder:
                        HandleUpdateFinishedOrder(new List<int>(data.GetIntArray("FinishedOrderByID")));
                        return;

                    case RoomCmdSendRules:
                        {
                            return;
                        }
                    case RoomCmdRulesSet:
                        {
                            CountVotes( data );
                        }
                        return;
                }
            }

            base.HandleOnRoomMessage( services, room, player, data );
        }

        void OnUserExitQuickplayRoom( Services services, CobraRoom room, CobraPlayer player )
        {
            if( !Util.IsQuickPlay() && !cgManager.IsMaster )
                return;

            CobraPlayer aiPlayer = CobraPlayer.CreateAIPlayer( player.Name() );

            aiPlayer.SetStringVariable( "picture", player.User.ProfileData.GetString( "picture" ) );
        }

        /// <summary>
        /// Awards points in finishing order: first +2, second +1, last -3, all others 0.
        /// totalPlayers is the last index, so four players score 2, 1, 0, -3, and three players
        /// score 2, 1, -3. With two players, the second place is caught by the vice-president check
        /// first and nobody is scum. Non-master clients first replace their play order with the
        /// finished order received from the master.
        /// </summary>
        protected override void CalculateScores()
        {
            int scoreRank = 0;//go from king to slave

            int scoreTotal;

            int totalPlayers = _roomData.PlayOrderByID.Count - 1;

            if( ! cgManager.IsMaster )
            {
                _roomData.PlayOrderByID = _roomData.FinishedOrderByID;
            }

            Dictionary<CobraPlayer, string> roundResults = new Dictionary<CobraPlayer, string>();

            foreach( var id in _roomData.PlayOrderByID )
            {
                CobraPlayer winner = cgManager.GetPlayerById( id );

                DebugConsole.Log( "ENDED ----- " + scoreRank + " - " + cgManager.GetPlayerById( id ).Name() + " -----" );
                //assign scores
                if( scoreRank == 0 )
                {
                    roundResults.Add( winner, "president" );
                    scoreTotal = 2;
                }
                else if( scoreRank == 1 )
                {
                    roundResults.Add( winner, "vice-president" );
                    scoreTotal = 1;
                }
                else if( scoreRank == totalPlayers )
                {
                    roundResults.Add( winner, "scum" );
                    scoreTotal = -3;
                }
                else
                {
                    roundResults.Add( winner, "citizen" );
                    scoreTotal = 0;
                }

                GameManager.Singleton.PointManager.SetPoints( winner, scoreTotal );
                scoreRank++;
            }

            gameStateUtil.GameEnded( roundResults );

            Debug.Log( gameStateUtil.ToString() );
        }

        /// <summary>
        /// Only a positive score last round counts as a win, which means president or
        /// vice-president.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            if( GameManager.Singleton.PointManager.GetPointsLastRound( cgManager.Me ) > 0 )
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        /// <summary>
        /// Stores the final order for the next round's ApplyPostLayout, which seats players and
        /// works out debts from it. The master stores its own play order, while others store the
        /// finished order the master last sent.
        /// </summary>
        protected override void PrepareGameData()
        {
            if( cgManager.IsMaster )
            {
                GameManager.Singleton.GameData["PlayOrderByID"] = _roomData.PlayOrderByID;
            }
            else
            {
                GameManager.Singleton.GameData["PlayOrderByID"] = _roomData.FinishedOrderByID;
            }
            base.PrepareGameData();
        }

        #region Network Commands GUI

        /// <summary>
        /// The UI is disabled before sending, so the player cannot act again while the request is
        /// on its way to the master.
        /// </summary>
        private void OnPass()
        {
            DisableUI();
            SendRequestPass( cgManager.Me );
        }

        private void OnDoneTurn()
        {
            DisableUI();
            SendRequestEndTurn( cgManager.Me );
        }
        #endregion

        /// <summary>
        /// Only the master acts on this request, in HandleRequestPass.
        /// </summary>
        private void SendRequestPass( CobraPlayer player )
        {
            CobraObject cmd = new CobraObject();
            cmd.Put( RoomCmd, RoomCmdRequestPass );
            cmd.Put( "player", player.ToCobraObject() );
            cgManager.SendRoomMessage(cmd, true);

        }

        /// <summary>
        /// A pass from anyone but the active player is dropped without a reply.
        /// </summary>
        private void HandleRequestPass( CobraPlayer player )
        {
            if( player == CGManager.ActivePlayer )
            {
                CobraObject cmd = new CobraObject();
                cmd.Put( RoomCmd, RoomCmdPass );
                cmd.Put( "player", player.ToCobraObject() );
                cgManager.SendRoomMessage(cmd, true);
            }
        }

        /// <summary>
        /// Applied on every client: it records the pass, shows a short quick-chat bubble and marks
        /// the active player as passed. The master then ends the trick once passes reach one fewer
        /// than the active players (e.g. 3 passes with 4 active). Otherwise it broadcasts the
        /// finished order and activates the next active player.
        /// </summary>
        private void HandlePass( CobraPlayer player )
        {
            (gameStateUtil as PresidentenStateUtil).Pass( player );

            DebugConsole.Log( cgManager.ActivePlayer.Name() + " is passing." );

            var avatar = GetAvatar(player);
            var time = avatar.DefaultDisplayTime;

            // we don't want to leave the quickchat up for too long. temporarily change it.
            avatar.DefaultDisplayTime = 2.0f;
            QuickChat.Instance.Say( player, false, "game.presidenten.pass" );
            avatar.DefaultDisplayTime = time;

            _roomData.PlayerPassed[cgManager.ActivePlayer.Id()] = true;
            if( player.IsMe())
                DisableUI();

            if( cgManager.IsMaster )
            {
                DebugConsole.Log("_roomData.Passes: " + _roomData.Passes);
                if( _roomData.Passes >= _roomData.ActivePlayers - 1 )
                {
                    SendEndTrick();
                }
                else
                {
                    CobraPlayer player2 = _roomData.GetNextActivePlayer( cgManager.ActivePlayer.Id() );
                    SendFinishedOrder();
                    if( player2 != null )
                    {
                        DebugConsole.Log( "nextPlayer: " + player2.Name() );
                        cgManager.ActivatePlayer( player2, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true );
                    }
                    else
                    {
                        DebugConsole.Log( "no next player - game is finished - should not come here I think..." );
                        SendRoundFinishedMessage();
                    }
                }
            }
        }

        /// <summary>
        /// Only the master acts on this request, in HandleRequestEndTurn.
        /// </summary>
        private void SendRequestEndTurn( CobraPlayer player )
        {
            CobraObject cmd = new CobraObject();
            cmd.Put( RoomCmd, RoomCmdRequestEndTurn );
            cmd.Put( "player", player.ToCobraObject() );
            cgManager.SendRoomMessage(cmd, true);
        }

        /// <summary>
        /// Ending a turn is confirmed only for the active player and only when the table holds at
        /// least one card.
        /// </summary>
        private void HandleRequestEndTurn( CobraPlayer player )
        {
            if( player == CGManager.ActivePlayer && TableCards.Count > 0 )
            {
                CobraObject cmd = new CobraObject();
                cmd.Put( RoomCmd, RoomCmdEndTurn );
                cmd.Put( "player", player.ToCobraObject() );
                cgManager.SendRoomMessage(cmd, true);
            }
        }

        /// <summary>
        /// On every client, the cards this player put down this turn are collected by walking the
        /// table from the top card down until a card owned by someone else appears. Example: table
        /// [A5, A5, B8, B8] ending B's turn yields the two 8s. The master then either ends the
        /// trick or activates the next player.
        /// </summary>
        private void HandleEndTurn( CobraPlayer player )
        {
            DebugConsole.Log( cgManager.ActivePlayer.Name() + " ending turn." );

            if( player.IsMe() )
                DisableUI();

            DebugConsole.Log( CombinationUtil.CardsToString( TableCards ) );

            List<IRegionObject> list = new List<IRegionObject>( TableCards );
            List<IRegionObject> cardsToThrow = new List<IRegionObject>();

            list.Reverse();

            for( int i = 0; i < list.Count; i++ )
            {
                if( list[i].GetOwner() != player )
                {
                    break;
                }
                else
                {
                    IRegionObject card = list[i];
                    cardsToThrow.Add( card );
                }
            }

            // add the cards in the current trick 
            ( gameStateUtil as PresidentenStateUtil).ThrowCards( cardsToThrow );

            if( CGManager.IsMaster )
            {
                CobraPlayer player2;

                // check for 2 on table
                var testcard = (ClassicCard)TableCards.Last().GetData();
                if( testcard.Rank == 2 )
                {
                    // issue command to end trick a little bit later for all clients
                    Invoke( "SendEndTrick", 2.0f );
                    return;
                }

                player2 = _roomData.GetNextActivePlayer( cgManager.ActivePlayer.Id() );
                SendFinishedOrder();
                if( player2 != null )
                {
                    DebugConsole.Log( "nextPlayer: " + player2.Name() );
                    cgManager.ActivatePlayer( player2, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true );
                }
                else
                {
                    DebugConsole.Log( "no next player - game is finished" );
                    SendRoundFinishedMessage();
                }
            }
        }

        /// <summary>
        /// Before anyone has finished, the play order is sent in place of the finished order, so
        /// clients never receive an empty list.
        /// </summary>
        private void SendFinishedOrder()
        {
            CobraObject cmd = new CobraObject();
            cmd.Put(RoomCmd, RoomCmdUpdateFinishedOrder);

            List<int> tempFinOrder;
            if (_roomData.FinishedOrderByID.Count == 0)
            {
                tempFinOrder = _roomData.PlayOrderByID;
            }
            else
            {
                tempFinOrder = _roomData.FinishedOrderByID;
            }
            cmd.Put("FinishedOrderByID", tempFinOrder.ToArray());
            cgManager.SendRoomMessage(cmd, true);
        }

        /// <summary>
        /// Only non-master clients take the received order; the master keeps its own.
        /// </summary>
        private void HandleUpdateFinishedOrder(List<int> finishedOrderByID)
        {
            foreach (int id in finishedOrderByID)
            {
                Debug.Log("finished order ID: " + id);
            }
            if (!cgManager.IsMaster)
            {
                _roomData.FinishedOrderByID = finishedOrderByID;
            }
        }

        private void SendEndTrick()
        {
            DebugConsole.Log( "Send command end trick" );

            CobraObject cmd = new CobraObject();
            cmd.Put( RoomCmd, RoomCmdEndTrick );
            cgManager.SendRoomMessage(cmd, true);
        }

        /// <summary>
        /// On every client: the owner of the top table card wins the trick, and all table cards
        /// move to the discard pile, walking from the last index down so indices stay valid if each
        /// move shrinks the list. Passes are reset. The master lets the winner lead, or the next
        /// active player if the winner has already run out of cards.
        /// </summary>
        private void HandleEndTrick()
        {
            CobraPlayer player = TableCards.Last().GetOwner();
            ( gameStateUtil as PresidentenStateUtil).NextTrick( player );

            // move cards from table to discard stack
            IRegion rToRegion = CGManager.GetRegion( REGION_NAME_DISCARD_PILE );
            for( int i = TableCards.Count - 1; i >= 0; i-- )
            {
                cgManager.MoveCardToRegion( TableCards[i], rToRegion );
            }

            _roomData.ResetPasses();

            if( cgManager.IsMaster )
            {
                CobraPlayer playerToUse = player;

                // check if player played all cards - then activate next player
                if( _roomData.FinishedOrderByID.Contains(player.Id()))
                {
                    playerToUse = _roomData.GetNextActivePlayer(player.Id());
                    SendFinishedOrder();
                }
                cgManager.ActivatePlayer( playerToUse, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true );
            }
        }

        /// <summary>
        /// The master's hook for each card reaching the table; passes are reset only when the
        /// NoMultiPass rule is absent.
        /// </summary>
        private void HandleCardOnTable( IRegionObject card )
        {
            if( !_roomData.ContainsRule( Rules.NoMultiPass ) )
            {
                _roomData.ResetPasses();
            }
        }

        #region PreGame

        /// <summary>
        /// Counts pre-game swaps by the new owner of each card that reaches a hand. A card reaching
        /// the president counts toward the scum's debt, and a card reaching the scum counts toward
        /// the president's debt.
        /// </summary>
        private void OnPreGameEnterHandRegion( IRegion region, IRegionObject card )
        {
            if( card.GetOwner() == _roomData.FirstPlayer )
            {
                (gameStateUtil as PresidentenStateUtil).SwitchCard( "scum-to-president", card );
                Debt debt = _roomData.PlayerDebts[_roomData.LastPlayer.Id()];
                debt.DebtsPayed++;

                ClearGameTextMessage();
            }
            else if( card.GetOwner() == _roomData.LastPlayer )
            {
                (gameStateUtil as PresidentenStateUtil).SwitchCard( "president-to-scum", card );
                Debt debt = _roomData.PlayerDebts[_roomData.FirstPlayer.Id()];
                debt.DebtsPayed++;

                // The card that completes the president's debt ends the pre-game. The scum's hand
                // is closed to further drops and the president is activated to lead the first
                // trick.
                if( debt.DebtsPayed >= Mathf.Abs( debt.DebtAmount ) )
                {
                    _roomData.State = RoomData.GAME_4_REEL;

                    cgManager.GetRegion( _roomData.LastPlayer, REGION_NAME_HAND ).GetData().CanDropCards = false;

                    if( cgManager.IsMaster )
                    {
                        cgManager.ActivatePlayer(_roomData.FirstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                    }
                }

                ClearGameTextMessage();
            }
        }

        /// <summary>
        /// Automatic debt payment after the given delay. A negative debt is the scum's: it gives
        /// its highest |amount| cards (e.g. -2 gives two) to the collector's region, then the
        /// president is activated to swap. A positive debt is the president's: it gives its lowest
        /// cards, then the president is activated to throw.
        /// </summary>
        private IEnumerator AutoSwapCard( CobraPlayer player, float delay )
        {
            yield return new WaitForSeconds( delay );

            DebugConsole.Log( "AutoSwapCard for " + player.Id() );

            Debt debt = _roomData.PlayerDebts[player.Id()];
            List<IRegionObject> cardsInHand = cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList();

            if( debt.DebtAmount < 0 ) // scum gives
            {
                IRegion regionToUse = CGManager.GetRegion( _roomData.PlayerIdWithRegion[debt.DebtCollectorID] );

                for( int i = 0; i < Mathf.Abs( debt.DebtAmount ); i++ )
                {
                    DebugConsole.Log( "Giving highest card " + (i + 1) + "/" + Mathf.Abs( debt.DebtAmount ) + " to: " + debt.DebtCollectorID + " PlayerIdWithRegion: " + _roomData.PlayerIdWithRegion[debt.DebtCollectorID] );
                    IRegionObject card = Util.GetHighestValueCard( cardsInHand );
                    cgManager.MoveCardToRegion( card, regionToUse );
                }

                cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_SWAP_CARDS, DEFAULT_ACTION_TIME, true );
            }
            else if( debt.DebtAmount > 0 ) // president gives
            {
                IRegion regionToUse = CGManager.GetRegion( _roomData.PlayerIdWithRegion[debt.DebtCollectorID] );

                for( int i = 0; i < Mathf.Abs( debt.DebtAmount ); i++ )
                {
                    DebugConsole.Log( "Giving lowest card " + (i + 1) + "/" + Mathf.Abs( debt.DebtAmount ) + " to: " + debt.DebtCollectorID );
                    IRegionObject card = Util.GetLowestValueCard( cardsInHand );
                    cgManager.MoveCardToRegion( card, regionToUse );
                }

                cgManager.ActivatePlayer( _roomData.FirstPlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true );
            }
        }

        #endregion
        /// <summary>
        /// Automatic turn after the delay. With no playable cards it calls the master-side pass
        /// check directly; this runs only on the master, since ActivateAIHandling starts it there.
        /// Otherwise it plays the chosen cards from last to first and then asks to end the turn,
        /// which succeeds only if the table is not empty.
        /// </summary>
        private IEnumerator AutoThrowCard( CobraPlayer player, float delay )
        {
            yield return new WaitForSeconds( delay );

            DebugConsole.Log( "Autothrowing for " + player.Name() + " (AI: " + player.IsAI() + " )" );

            List<IRegionObject> playableCards = aiContainer.GetCardsToPlayForPlayer( player, TableCards, _roomData );
            if( playableCards.Count <= 0 )
            {
                DebugConsole.Log( "Requesting auto-pass" );
                HandleRequestPass( cgManager.ActivePlayer );
            }
            else
            {
                IRegion reg = CGManager.GetRegion( REGION_ID_TABLE );

                for( int i = playableCards.Count - 1; i >= 0; i-- )
                {
                    IRegionObject card = playableCards[i];
                    PlayCardToRegion( card, reg );
                }

                HandleRequestEndTurn( cgManager.ActivePlayer );
            }
        }

        /// <summary>
        /// Swapping is enabled only for a positive debt (the president's side), targeting the hand
        /// of the debt's collector.
        /// </summary>
        private void EnableCardSwapping( CobraPlayer player )
        {
            if( _roomData.PlayerDebts.ContainsKey( player.Id() ) )
            {
                Debt debt = _roomData.PlayerDebts[player.Id()];

                if( debt.DebtAmount > 0 )
                {
                    Util.EnableCardSwap( CCGManager, cgManager.GetPlayerById( debt.DebtCollectorID ), false );
                }
            }
        }

        /// <summary>
        /// Card play follows whether the player is local, and the pass button appears for the new
        /// turn.
        /// </summary>
        private void EnableCardPlaying( CobraPlayer player )
        {
            Util.EnableCardPlay( CCGManager, player.IsMe() );

            _passButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Called through Util.AdjustCardsToPlay: each card in the active player's hand is enabled
        /// if it is currently valid against the table and rules, and disabled otherwise.
        /// </summary>
        private void SetPlayableCards()
        {
            List<IRegionObject> table = TableCards;
            List<IRegionObject> hand = cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetRegionObjectList();
            List<IRegionObject> cards = new List<IRegionObject>();

            cards = Util.GetValidCards( cgManager.ActivePlayer, table, hand, _roomData );

            foreach( var c in hand )
                EnableCard( c, cards.Contains( c ) );
        }

        /// <summary>
        /// Hides both buttons and blocks card play; it is called whenever the local player's turn
        /// action has been sent or applied.
        /// </summary>
        private void DisableUI()
        {
            _passButton.gameObject.SetActive( false );
            _finishTurnButton.gameObject.SetActive( false );
            Util.EnableCardPlay( CCGManager, false );
        }

        private void InitRules()
        {
            DebugConsole.LogWarning( "Rules not yet implemented." );
        }

        private void CountVotes( CobraObject data )
        {
            DebugConsole.LogWarning( "Rules not yet implemented." );
            if( !_roomData.RuleVoting )
                return;
        }

        private void HideVoteScreen()
        {
            DebugConsole.LogWarning( "Rules not yet implemented." );
        }

        private void ShowVoteScreen()
        {

            DebugConsole.LogWarning( "Rules not yet implemented." );
        }

        /// <summary>
        /// The message is shown only if a text component is assigned; args fill the localized key.
        /// </summary>
        void GameTextMessage( string key, params string[] args )
        {
            if( _gameText != null )
                _gameText.SetKey( key, args );
        }

        void ClearGameTextMessage()
        {
            GameTextMessage( string.Empty );
        }

        /// <summary>
        /// Builds the score screen from the stored "PlayOrderByID" order. Row 0 gets the president
        /// icon and title, row 1 vice-president, and the last row the scum icon and title, with
        /// citizen for the rest; with two players, row 1 is vice-president. The title is set to
        /// neutral and the total is hidden.
        /// </summary>
        public class ScoreScreenInfoGeneraterPresidenten : BaseGame.IScoreScreenInfoGenerater
        {
            Sprite presidentIcon;
            Sprite scumIcon;

            public ScoreScreenInfoGeneraterPresidenten( Sprite presidentIcon, Sprite scumIcon )
            {
                this.presidentIcon = presidentIcon;
                this.scumIcon = scumIcon;
            }

            public GameScore.ScreenInfo Generate(BaseGame game)
            {

                int i = game.GetGameEntryDataValue2( game.CGManager.Me );
                var res = new GameScore.ScreenInfo( i );

                // change the result screen title to neutral
                res.keyDraw = "game.scorescreen.title.neutral";
                // hide the total
                res.showTotal = false;

                // define the order the resultscreen-lines.positions are going to appear in
                var gameData = GameManager.Singleton.GameData;

                List<int> resultOrder = (List<int>)gameData["PlayOrderByID"];

                for( int j = 0; j < resultOrder.Count; j++ )
                {
                    CobraPlayer player = game.CGManager.GetPlayerById( resultOrder[j] );
                    var ti = new GameScore.TeamInfo();

                    var m = new GameScore.MemberInfo();
                    m.player = player;

                    string title = LanguageManager.Singleton.GetValue( "game.presidenten.citizen" );
                    if( j == 0 )
                    {
                        ti.icon = presidentIcon;

                        title = LanguageManager.Singleton.GetValue( "game.presidenten.president" );
                    }
                    else if( j == 1 )
                    {
                        title = LanguageManager.Singleton.GetValue( "game.presidenten.vicepresident" );
                    }
                    else if( j == resultOrder.Count - 1 )
                    {
                        ti.icon = scumIcon;

                        title = LanguageManager.Singleton.GetValue( "game.presidenten.scum" );
                    }

                    ti.line2 = title;
                    ti.members.Add( m );

                    res.teams.Add( ti );
                }

                return res;
            }
        }
    }
}
