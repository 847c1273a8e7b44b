/*
 * Runs a Rummy round on top of ClassicGame. It loads the rummy layout and deck config and deals
 * hands from the deck, with the count set by the number of players. It then moves the rest of the
 * deck to the stock pile, flips one card onto the discard pile, and drives each turn through draw,
 * throw and discard phases. The master client advances turns with ActivatePlayer. Every client
 * reacts by setting a UI state, and HandleOnRequestCardMoveToRegion reads that state to allow or
 * refuse card moves. Cards laid this turn collect in cardsThrownOnTable until a room message
 * confirms them as a meld in cardsOnTable, and AI or quick-play turns run as coroutines started
 * only on the master.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using JalvaNor.Bulldog.Game.AI;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.Game.Rummy
{
    /// <summary>
    /// Adds Rummy rules to the classic card-game flow by overriding its deal, turn, move-validation
    /// and scoring hooks.
    /// </summary>
    public class RummyGame
        : ClassicGame
    {
        protected GameStateUtil gameStateUtil;
        protected RummyAIContainer aiContainer;

        /// <summary>
        /// Value written as the "group" property on each card laid toward a new meld. It is
        /// incremented whenever a meld is confirmed, so the next set of laid cards gets a fresh
        /// value. Cards laid off onto an existing meld copy that meld's value instead.
        /// </summary>
        private int newGroupIndex;

        private const string GROUP_KEY = "group";
        private const string REGION_STOCK_ID = "stock-pile";
        private const string REGION_DISCARD_ID = "discard-pile";
        private const string PLAYER_ACTION_PICK_CARD = "player_action_pick_card";
        private const string PLAYER_ACTION_DISCARD_CARD = "player_action_discard_card";

        /// <summary>
        /// False until the first HandleOnDealFinished pass, which moves the leftover deck to the
        /// stock. The second pass, reached through MoveCardsFinished, opens the discard pile and
        /// starts the first turn.
        /// </summary>
        private bool secondDealFinished;
        /// <summary>
        /// Set when dealing starts and cleared on the second deal-finished pass. While it is true,
        /// cards entering the discard pile do not advance the turn, and cards entering a hand are
        /// not treated as a draw.
        /// </summary>
        private bool isdealing;
        /// <summary>
        /// The card the active player took from the discard pile this turn, or null when they drew
        /// from the stock. The discard phase disables this card and refuses to let it be discarded.
        /// </summary>
        private IRegionObject lastDrawnCard;

        public GameObject PassButton;
        public GameObject ContinueButton;

        private const string DRAW_STATE = "draw";
        private const string THROW_STATE = "throw";
        private const string DISCARD_STATE = "discard";
        private const string OTHER_PLAYER_STATE = "other_player_state";

        private const float DEFAULT_PLAYER_ACTION_TIME = 0.25f;

        /// <summary>
        /// Confirmed melds keyed by their card list. List&lt;T&gt; keys compare by reference, so a
        /// meld is found by iterating Keys, never by building an equal list. Lay-offs append to the
        /// key list in place, which leaves its reference hash unchanged.
        /// </summary>
        private Dictionary<List<IRegionObject>, MeldType> cardsOnTable = new Dictionary<List<IRegionObject>, MeldType>();
        /// <summary>
        /// Cards laid on the table this turn that are not yet confirmed as a meld. Each of them
        /// carries the current newGroupIndex as its group property.
        /// </summary>
        private List<IRegionObject> cardsThrownOnTable = new List<IRegionObject>();

        #region INITIALIZE

        protected override void Awake()
        {
            base.Awake();

            gameDataPath = "GameConfig/Layout/rummy";
            deckDataPath = "GameConfig/DeckData/rummy_data";

            gameStateUtil = new GameStateUtil("rummy", "1.0");
            GameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            // The AI container gets this game so its draw, play and discard choices can read the
            // current table and hands.
            aiContainer = new RummyAIContainer( this );
        }

        public override GameStateUtil GameStateUtil
        {
            get { return gameStateUtil; }
        }

        public override IAIContainer AIContainer
        {
            get { return aiContainer; }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            // A new sorted, no-teams generator is built on every read.
            get { return new ScoreScreenInfoGeneraterSortedNoTeams( true ); }
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            CGManager.AddLayout( "rummy_layout", typeof(RummyLayout) );
            // Suit order used when hands are sorted. Ranks sort by internal value in ascending
            // order from 1 to 13.
            CCGManager.SuitSortIndex =
                new List<SUIT>()
                {
                    SUIT.HEARTS,
                    SUIT.CLUBS,
                    SUIT.DIAMONDS,
                    SUIT.SPADES
                };
            CCGManager.RankSortIndex = new List<int>()
            {
                1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13
            };
        }

        protected override void AssignPlayersToRegions()
        {
            // Rotates seats so the local player maps to layout player id 0. Example with 4 players
            // and Me at index 2: room index 2 maps to 0, 3 to 1, 0 to 2 and 1 to 3. Adding Count
            // before subtracting keeps the sum non-negative before the modulo.
            int masterIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf( GameManager.Singleton.Me );
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int relativeIndex =
                    ( i + GameManager.Singleton.CurrentRoom.Players.Count - masterIndex ) %
                    GameManager.Singleton.CurrentRoom.Players.Count;
                foreach (IRegion region in cgManager.GetRegionsByPlayerId( relativeIndex ))
                {
                    region.SetPlayer( GameManager.Singleton.CurrentRoom.Players[i] );
                }
            }
        }

        /// <summary>
        /// Uses the same seat rotation as AssignPlayersToRegions. Layout positions that have no
        /// avatar are skipped.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            int masterIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf( GameManager.Singleton.Me );
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int relativeIndex =
                    ( i + GameManager.Singleton.CurrentRoom.Players.Count - masterIndex ) %
                    GameManager.Singleton.CurrentRoom.Players.Count;
                if (avatars.ContainsKey( relativeIndex ))
                {
                    avatars[relativeIndex].SetPlayer( GameManager.Singleton.CurrentRoom.Players[i] );
                }
            }
        }

        #endregion

        #region HANDLE DEAL

        protected override void StartGame()
        {
            // When game data holds the theme key, the dealer is read from the "dealer" entry,
            // which PrepareGameData fills with the player after the previous dealer. Otherwise the
            // first room player deals.
            if (GameManager.Singleton.GameData.ContainsKey( GameManager.Singleton.CurrentGame.Theme.Key ))
            {
                cgManager.Dealer = (CobraPlayer)GameManager.Singleton.GameData["dealer"];
            }
            else
            {
                cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[0];
            }

            cgManager.ShuffleCards( startRegion, ShuffleType.FULL );
        }

        /// <summary>
        /// Hand region ids in plain room order, used by the instant deal. The animated deal uses
        /// GetDealRegionsInOrder instead.
        /// </summary>
        private List<string> GetDealRegions()
        {
            List<string> dealRegions = new List<string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                dealRegions.Add( cgManager.GetRegion( player, REGION_NAME_HAND ).GetData().Id );
            }
            return dealRegions;
        }

        /// <summary>
        /// Deals GetDealTimes rounds of one card to each hand. Hands are visited in dealing order,
        /// which starts with the player after the dealer and ends with the dealer.
        /// </summary>
        protected override void StartDealingCards()
        {
            DebugConsole.Log( "Start dealing cards" );
            isdealing = true;
            cgManager.Deal(
                REGION_ID_DECK,
                GetDealTimes(),
                new []{ 1 },
                GetDealRegionsInOrder().ToArray(),
                DELAY_BETWEEN_EACH_DEALT_REGION,
                DELAY_BETWEEN_EACH_DEALT_CARD,
                true,
                false,
                false );
        }

        /// <summary>
        /// Finds the 2, 3 and 4 of clubs, first in every hand and then in the stock, and moves each
        /// one found into the local hand. For each of the first six found, the local hand's first
        /// card goes back to the region the found card came from, so that region's count stays the
        /// same. countIndex is shared by both loops, so the cap of six counts finds from hands and
        /// stock together.
        /// </summary>
        private void GiveMeMyCards()
        {
            List<KeyValuePair<int, SUIT>> cardSeries = new List<KeyValuePair<int, SUIT>>()
            {
                new KeyValuePair<int, SUIT>(2,SUIT.CLUBS),
                new KeyValuePair<int, SUIT>(3,SUIT.CLUBS),
                new KeyValuePair<int, SUIT>(4,SUIT.CLUBS),
            };

            int countIndex = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                List<IRegionObject> playerCards = cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList();
                foreach (KeyValuePair<int, SUIT> keyValuePair in cardSeries)
                {
                    // ToList copies the hand, because the loop moves cards out of the list it
                    // walks.
                    foreach (IRegionObject regionObject in playerCards.ToList())
                    {
                        if (((ClassicCard)regionObject.GetData()).InternalValue == keyValuePair.Key &&
                            ((ClassicCard)regionObject.GetData()).Suit == keyValuePair.Value)
                        {
                            cgManager.MoveCardToRegion(
                                regionObject,
                                cgManager.GetRegion(
                                    cgManager.Me,
                                    REGION_NAME_HAND ) );
                            if (countIndex < 6)
                            {
                                cgManager.MoveCardToRegion(
                                    cgManager.GetRegion(
                                        cgManager.Me,
                                        REGION_NAME_HAND ).GetRegionObjectList()[0],
                                    cgManager.GetRegion(
                                        player,
                                        REGION_NAME_HAND ) );
                            }
                            countIndex++;
                        }
                    }
                }
            }

            foreach (KeyValuePair<int, SUIT> keyValuePair in cardSeries.ToList())
            {
                List<IRegionObject> playerCards = cgManager.GetRegion( REGION_STOCK_ID ).GetRegionObjectList();
                foreach (IRegionObject regionObject in playerCards.ToList())
                {
                    if (((ClassicCard)regionObject.GetData()).InternalValue == keyValuePair.Key &&
                        ((ClassicCard)regionObject.GetData()).Suit == keyValuePair.Value)
                    {
                        cgManager.MoveCardToRegion(
                            regionObject,
                            cgManager.GetRegion(
                                cgManager.Me,
                                REGION_NAME_HAND ) );
                        if (countIndex < 6)
                        {
                            cgManager.MoveCardToRegion(
                                cgManager.GetRegion(
                                    cgManager.Me,
                                    REGION_NAME_HAND ).GetRegionObjectList()[0],
                                cgManager.GetRegion( REGION_STOCK_ID ) );
                        }
                        countIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a deal that has not completed at once. Every card returns to the deck, each
        /// hand gets GetDealTimes cards in room order, and the remaining deck goes to the stock.
        /// The stock count asked for is one more than the deck holds, so the request covers every
        /// card left. The deal-finished handling is then invoked directly rather than waiting on an
        /// animation.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                ReturnAllCardsToDeck();
                List<string> dealRegions = GetDealRegions();
                cgManager.InstantDeal( REGION_ID_DECK, GetDealTimes(), new int[] { 1 }, dealRegions.ToArray() );

                CCGManager.InstantDeal(
                    REGION_ID_DECK,
                    1,
                    new int[] { cgManager.GetRegion( REGION_ID_DECK ).GetRegionObjectList().Count + 1 },
                    new[] { REGION_STOCK_ID } );

                // The local hand is sorted half a second later through a coroutine rather than
                // straight after the instant deal.
                StartCoroutine( DelayedSortAndLayout() );
                
                HandleOnDealFinished( CGManager.GetRegion( REGION_ID_DECK ) );
            }
        }

        private IEnumerator DelayedSortAndLayout()
        {
            yield return new WaitForSeconds( .5f );
            cgManager.GetRegion( CGManager.Me, REGION_NAME_HAND ).SortAndLayout();
        }

        #endregion

        /// <summary>
        /// Runs twice per deal. The first pass moves the leftover deck to the stock, and its
        /// completion callback re-enters here. The second pass has the master flip the stock's
        /// first card onto the discard pile and give the player after the dealer the first pick.
        /// </summary>
        protected override void HandleOnDealFinished( IRegion fromRegion )
        {
            base.HandleOnDealFinished( fromRegion );

            // Player info is refreshed on both passes.
            gameStateUtil.SetPlayerInfo( CGManager, true );

            if (!secondDealFinished)
            {
                secondDealFinished = true;
                cgManager.MoveCards( cgManager.GetRegion( REGION_ID_DECK ), cgManager.GetRegion( REGION_STOCK_ID ), MoveCardsFinished );
            }
            else
            { 
                if (cgManager.IsMaster)
                {
                    cgManager.MoveCardToRegion( cgManager.GetRegion( REGION_STOCK_ID ).GetRegionObjectList()[0],
                        cgManager.GetRegion( REGION_DISCARD_ID ) );

                    CobraPlayer player = GetPlayerNextToDealer();
                    cgManager.ActivatePlayer( player, PLAYER_ACTION_PICK_CARD, DEFAULT_PLAYER_ACTION_TIME, false );
                }

                isdealing = false;

                // From here the local hand sorts by suit, then rank.
                CGManager.GetRegion( CGManager.Me, REGION_NAME_HAND ).SetSort( "suit_rank" );
            }
        }

        private void MoveCardsFinished()
        {
            HandleOnDealFinished( cgManager.GetRegion( REGION_ID_DECK ) );
        }

        /// <summary>
        /// Handles the two Rummy room commands, which are checked independently. AddGroupOnTable
        /// turns the meld type name, sent with ToString by SendAddGroupOnTable, back into the enum.
        /// Any exception, such as Enum.Parse failing on an unknown name, is logged and not
        /// rethrown.
        /// </summary>
        protected override void HandleOnRoomMessage(
            Services services,
            CobraRoom room,
            CobraPlayer player,
            CobraObject data )
        {
            base.HandleOnRoomMessage( services, room, player, data );

            try
            {
                if (!data.ContainsKey( COMMAND ))
                    return;

                string command = data.GetString( COMMAND );
                if (command == "AddGroupOnTable")
                {
                    string type = data.GetString("meld_type");
                    MeldType meldType = (MeldType) Enum.Parse( typeof(MeldType), type );
                    HandleAddGroupOnTable( meldType );
                }
                if (command == "playerpassed")
                {
                    CobraPlayer passingPlayer = GetPlayerRefFromCobraObject( data, "player" );
                    HandlePlayerPassed( passingPlayer );
                }
            }
            catch (Exception e)
            {
                DebugConsole.LogException( e );
            }
        }

        #region HANDLE PLAYER TURN

        protected override void DetermineAIHandling()
        {
            DebugConsole.Log( "Rummy::ActivateAIHandling()\nI'm master, taking over AI control!" );
        }

        /// <summary>
        /// Runs only on the master. The time limit is adjusted by GetPlayerTime using the player's
        /// hand size, then the auto-move coroutine matching the action is chosen. Unknown actions
        /// do nothing.
        /// </summary>
        protected override void ActivateAIHandling( CobraPlayer player, string action, float time )
        {
            if (!cgManager.IsMaster)
                return;

            int cardCount = cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList().Count;
            time = GetPlayerTime( player, time, cardCount );

            switch (action)
            {
                case PLAYER_ACTION_PICK_CARD:
                    {
                        CountDownAutoChoose( player, AutoDrawCard( player, time ) );
                        break;
                    }
                case PLAYER_ACTION_THROW_CARD:
                    {
                        CountDownAutoChoose( player, AutoThrowCard( player, time ) );
                        break;
                    }
                case PLAYER_ACTION_DISCARD_CARD:
                    {
                        CountDownAutoChoose( player, AutoDiscardCard( player, time ) );
                        break;
                    }
            }
        }

        /// <summary>
        /// The auto-move starts only for AI players or in quick play, so human turns in other modes
        /// wait for real input.
        /// </summary>
        private void CountDownAutoChoose( CobraPlayer p, IEnumerator routine )
        {
            if (p.IsAI() || (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY))
                StartPlayerCoroutine( p, routine );
        }

        /// <summary>
        /// Every client maps the activated action to a UI state. The local player gets an active
        /// state and everyone else gets other_player_state.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction( CobraPlayer player, string action, float time )
        {
            base.HandleOnPlayerActivatedWithAction( player, action, time );
            switch (action)
            {
                case PLAYER_ACTION_PICK_CARD:
                {
                    OnPlayerMustDrawCard( player );
                    break;
                }
                case PLAYER_ACTION_THROW_CARD:
                {
                    OnPlayerMustThrowCard( player );
                    break;
                }
                case PLAYER_ACTION_DISCARD_CARD:
                {
                    OnPlayerMustDiscardCard( player );
                    break;
                }
            }
        }

        /// <summary>
        /// The table accepts dropped cards only while this client's player is active.
        /// GotDeactivated turns this back off.
        /// </summary>
        protected override void GotActivated( CobraPlayer player, string action, float time )
        {
            base.GotActivated( player, action, time );
            cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = true;
        }

        protected override void GotDeactivated()
        {
            base.GotDeactivated();
            cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = false;
        }

        /// <summary>
        /// The three OnPlayerMust methods differ only in the UI state they set. For the local
        /// player they cancel drags, stop card animations, re-lay the hand and post the automated
        /// "my turn" chat before switching state.
        /// </summary>
        private void OnPlayerMustDrawCard( CobraPlayer player )
        {
            //activating how to interact with your hand cards, can only draw now
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion( player, REGION_NAME_HAND ).SortAndLayout();
                QuickChat.Instance.Send( cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn" );
                SetUIToState( "draw" );
            }
            else
            {
                SetUIToState( "other_player_state" );
            }
        }

        private void OnPlayerMustThrowCard( CobraPlayer player )
        {
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion( player, REGION_NAME_HAND ).SortAndLayout();
                QuickChat.Instance.Send( cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn" );
                SetUIToState( "throw" );
            }
            else
            {
                SetUIToState( "other_player_state" );
            }
        }

        private void OnPlayerMustDiscardCard( CobraPlayer player )
        {
            if (player.IsMe())
            {
                
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion( player, REGION_NAME_HAND ).SortAndLayout();
                QuickChat.Instance.Send( cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn" );
                SetUIToState( "discard" );
            }
            else
            {
                SetUIToState( "other_player_state" );
            }
        }

        /// <summary>
        /// The last state passed to SetUIToState. HandleOnRequestCardMoveToRegion switches on it,
        /// so a move is judged by the phase this client is showing. Before the first state is set
        /// it is null, which matches no case, so every request is refused.
        /// </summary>
        private string currentState;
        /// <summary>
        /// Sets which hand cards are enabled, which buttons show, and which piles and table accept
        /// or give cards for the given phase. A state that matches no case only updates
        /// currentState.
        /// </summary>
        private void SetUIToState( string state )
        {
            IRegion playerHand = cgManager.GetRegion( cgManager.Me, REGION_NAME_HAND );
            RegionBase deckRegion = ( cgManager.GetRegion( REGION_STOCK_ID ) ).GetData();
            RegionBase discardRegion = ( cgManager.GetRegion( REGION_DISCARD_ID ) ).GetData();
            currentState = state;
            switch (state)
            {
                case "draw":
                    {
                        if (playerHand != null)
                        {
                            List<IRegionObject> playerCards = playerHand.GetRegionObjectList();
                            foreach (IRegionObject card in playerCards)
                            {
                                DisableCard( card );
                            }
                        }
                        cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = false;
                        PassButton.SetActive( false );
                        ContinueButton.SetActive( false );
                        deckRegion.CanTakeCards = true;
                        discardRegion.CanTakeCards = true;
                        discardRegion.CanDropCards = false;
                        cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = true;
                        break;
                    }
                case "throw":
                    {
                        PassButton.SetActive( true );
                        ContinueButton.SetActive( false );
                        deckRegion.CanTakeCards = false;
                        discardRegion.CanTakeCards = false;
                        discardRegion.CanDropCards = false;
                        cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = true;

                        // Once three or more cards are laid this turn, Continue replaces Pass.
                        // Both branches re-enable only the playable hand cards.
                        if (cardsThrownOnTable.Count >= 3)
                        {
                            AdjustPossibleCardsToPlay();
                            ContinueButton.SetActive( true );
                            PassButton.SetActive( false );
                        }
                        else
                        {
                            AdjustPossibleCardsToPlay();
                        }
                        break;
                    }
                case "discard":
                    {
                        if (playerHand != null)
                        {
                            List<IRegionObject> playerCards = playerHand.GetRegionObjectList();
                            foreach (IRegionObject card in playerCards)
                            {
                                // The card taken from the discard pile is disabled, which
                                // matches the move check that blocks discarding it.
                                if (lastDrawnCard == null || card.GetData().Id != lastDrawnCard.GetData().Id)
                                {
                                    EnableCard( card );
                                }
                                else
                                {
                                    DisableCard( card );
                                }
                            }
                        }
                        PassButton.SetActive( false );
                        ContinueButton.SetActive( false );
                        deckRegion.CanTakeCards = false;
                        discardRegion.CanTakeCards = false;
                        discardRegion.CanDropCards = true;
                        cgManager.GetRegion( REGION_ID_TABLE ).GetData().CanDropCards = false;
                        break;
                    }
                case "other_player_state":
                    {
                        foreach (IRegionObject card in cgManager.GetRegion( cgManager.Me, REGION_NAME_HAND ).GetRegionObjectList())
                        {
                            DisableCard( card );
                        }
                        PassButton.SetActive( false );
                        ContinueButton.SetActive( false );
                        deckRegion.CanTakeCards = false;
                        discardRegion.CanTakeCards = false;
                        discardRegion.CanDropCards = false;
                        break;
                    }
            }
        }

        public void OnPass()
        {
            // Cards laid this turn that form no meld go back to the hand, as on Done; left on the
            // table they would hold every later turn to cards that extend them.
            ReturnThrownCardsToHand();
            SendPlayerPassed( cgManager.ActivePlayer );
        }

        /// <summary>
        /// Moves each card laid this turn back to the active player's hand, then clears the list.
        /// These arrivals have the table as their previous region, so the draw check in
        /// HandleOnCardEnterRegion does not count them as a draw.
        /// </summary>
        private void ReturnThrownCardsToHand()
        {
            foreach (IRegionObject card in cardsThrownOnTable)
            {
                cgManager.MoveCardToRegion( card, cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ) );
            }
            cardsThrownOnTable.Clear();
        }

        /// <summary>
        /// Broadcasts the meld type of the cards laid this turn. Receivers record them in
        /// HandleAddGroupOnTable.
        /// </summary>
        public void SendAddGroupOnTable(MeldType type)
        {
            CobraObject aRoomMessageData = new CobraObject();
            aRoomMessageData.Put( COMMAND, "AddGroupOnTable" );
            aRoomMessageData.Put( "meld_type", type.ToString() );
            cgManager.SendRoomMessage( aRoomMessageData, true );
        }

        /// <summary>
        /// Copies the laid cards into a new list before clearing, so the stored meld is not
        /// emptied. Each call creates a new key instance, so Add never meets a duplicate key.
        /// </summary>
        private void HandleAddGroupOnTable(MeldType type)
        {
            cardsOnTable.Add( new List<IRegionObject>( cardsThrownOnTable ), type );
            cardsThrownOnTable.Clear();
            newGroupIndex++;
        }

        public void SendPlayerPassed(CobraPlayer player)
        {
            CobraObject aRoomMessageData = new CobraObject();
            aRoomMessageData.Put( COMMAND, "playerpassed" );
            aRoomMessageData.Put( "player", player.ToCobraObject() );
            cgManager.SendRoomMessage( aRoomMessageData, true );
        }

        /// <summary>
        /// Only the master acts. It reactivates the same active player with the discard action, so
        /// passing ends the throw phase but not the turn.
        /// </summary>
        private void HandlePlayerPassed( CobraPlayer player )
        {
            if (!cgManager.IsMaster)
                return;

            cgManager.ActivatePlayer(
                cgManager.ActivePlayer,
                PLAYER_ACTION_DISCARD_CARD,
                DEFAULT_PLAYER_ACTION_TIME,
                true );
        }

        /// <summary>
        /// Classifies the cards laid this turn with RummyUtil.GetMeldType. With no meld, the cards
        /// go back to the hand and the turn jumps straight to discard. Otherwise the meld is
        /// broadcast and the UI stays in throw so more cards can be laid.
        /// </summary>
        public void OnDone()
        {
            MeldType type = RummyUtil.GetMeldType( cardsThrownOnTable );
            //No valid meld, everything is back in the player hand
            if (type == MeldType.NO_MELD) 
            {
                ReturnThrownCardsToHand();
                Log.Error( "NO_MELD", "hier mogen we niet komen");
                SetUIToState( "discard" );
                return;
            }

            SendAddGroupOnTable( type );

            SetUIToState( "throw" );
        }

        #endregion

        #region HANDLE SCORES

        /// <summary>
        /// Each player's points come from RummyUtil.CalculatePoints over the cards left in their
        /// hand. The points are stored in the point manager and passed to GameEnded as strings.
        /// </summary>
        protected override void CalculateScores()
        {
            DebugConsole.Log( "Scores are calculated during the game" );
            Dictionary<CobraPlayer, string> scores = new Dictionary<CobraPlayer, string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                GameManager.Singleton.PointManager.SetPoints(
                    player,
                    RummyUtil.CalculatePoints( CGManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList() ) );
                scores.Add( player, GameManager.Singleton.PointManager.GetPointsLastRound( player ).ToString() );
            }
            GameStateUtil.GameEnded( scores );
        }

        protected override void CalculatePlayerWinnings()
        {
            // The current game is gained only when the local player's last-round points are above
            // zero.
            if (GameManager.Singleton.PointManager.GetPointsLastRound( cgManager.Me ) > 0)
                GameManager.Singleton.GainCurrentGame();
        }

        public override int GetGameEntryDataValue1( CobraPlayer player )
        {
            return GameManager.Singleton.PointManager.GetPointsLastRound( player );
        }

        public override int GetGameEntryDataValue2( CobraPlayer player )
        {
            return 0;
        }

        #endregion

        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            // Stores the player after the current dealer, which StartGame reads as the next
            // round's dealer.
            GameManager.Singleton.GameData["dealer"] = GetPlayerNextToDealer();
        }

        /// <summary>
        /// The region argument is not used. Playable hand cards depend only on the cards laid this
        /// turn and the confirmed melds.
        /// </summary>
        public override List<IRegionObject> GetPossibleCardsToPlay( CobraPlayer player, IRegion region )
        {
            return RummyUtil.GetPlayableCards( cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList(),
                cardsThrownOnTable, cardsOnTable );
        }

        /// <summary>
        /// Decides whether a requested move is allowed from currentState. In draw, the active
        /// player may move a card only into their own hand, from either pile. In throw, they may
        /// move a card only to the table. In discard, they may move one only to the discard pile.
        /// Anything else returns false.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion(
            CobraPlayer player,
            IRegionObject card,
            IRegion region,
            Vector3 pos,
            Vector3 rot )
        {
            Debug.Log(
                "Request card move" + "\n" +
                "player: " + player + "\n" +
                "card: " + card + "\n" +
                "region: " + region );

            switch (currentState)
            {
                case "draw":
                {
                    if (player == cgManager.ActivePlayer &&
                        cgManager.GetRegion( player, REGION_NAME_HAND ).GetData().Id == region.GetData().Id)
                    {
                        return true;
                    }
                    break;
                }
                case "throw":
                {
                    if (player == cgManager.ActivePlayer && region.GetData().Id == REGION_ID_TABLE)
                    {
                        Vector3 cardPos = card.GetPos();
                        MeldType type = MeldType.NO_MELD;
                        // Distance starts at int.MaxValue, so the first card checked becomes the
                        // nearest. After the loops, type and cardGroup belong to the meld that
                        // owns the closest card. With no melds on the table, the distance stays at
                        // that start value.
                        float distance = int.MaxValue;
                        List<IRegionObject> cardGroup = new List<IRegionObject>();
                        foreach(List<IRegionObject> group in cardsOnTable.Keys)
                        {
                            foreach (IRegionObject regionObject in group)
                            {
                                Vector3 objectPos = regionObject.GetPos();
                                float tempDistance = Vector3.Distance( cardPos, objectPos );
                                if (distance > tempDistance)
                                {
                                    distance = tempDistance;
                                    type = cardsOnTable[group];
                                    cardGroup = group;
                                }
                            }
                        }

                        if (distance < 4.0f)
                        {
                            // If cards were already laid this turn, a card near a meld is allowed
                            // only when GetPossibleCardsForPlayedCards says it fits those laid
                            // cards.
                            if (cardsThrownOnTable.Count > 0)
                            {
                                List<IRegionObject> possibleCards =
                                    RummyUtil.GetPossibleCardsForPlayedCards(
                                        cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList(),
                                        cardsThrownOnTable );
                                if (possibleCards.Contains( card ))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                bool possibleCard = false;
                                if (type == MeldType.GROUP)
                                {
                                    possibleCard = RummyUtil.IsValidGroupLayOff( cardGroup, card );

                                }
                                else if (type == MeldType.SEQUENCE)
                                {
                                    possibleCard = RummyUtil.IsValidSequenceLayOff( cardGroup, card );
                                }
                                return possibleCard || true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    break;
                }
                case "discard":
                {
                    // The reference check refuses discarding the card just taken from the discard
                    // pile.
                    if (player == cgManager.ActivePlayer && region.GetData().Id == REGION_DISCARD_ID)
                    {
                        return card != lastDrawnCard;
                    }
                    break;
                }
                case "other_player_state":
                {
                    // While another player is active, only that player's moves are allowed, to any
                    // region.
                    if (player == cgManager.ActivePlayer)
                    {
                        return true;
                    }
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Reacts to a card arriving in a region. A card reaching the discard pile after dealing
        /// ends the turn, and the master then checks for an empty hand and gives the next player
        /// the pick.
        /// </summary>
        protected override void HandleOnCardEnterRegion( IRegion region, IRegionObject card )
        {
            base.HandleOnCardEnterRegion( region, card );
            switch (region.GetData().Id)
            {
                case REGION_DISCARD_ID:
                {
                    if (!isdealing)
                    {
                        if (cgManager.IsMaster)
                        {
                            CheckIfRoundHasEnded();
                            cgManager.ActivatePlayer(
                                GetNextPlayer(),
                                PLAYER_ACTION_PICK_CARD,
                                DEFAULT_PLAYER_ACTION_TIME,
                                1.0f,
                                true );
                        }
                    }
                    break;
                }
                case REGION_ID_TABLE:
                {
                    // Uses the same nearest-meld search as the throw check, and also keeps the
                    // closest card so a lay-off can copy its group.
                    Vector3 cardPos = card.GetPos();
                    MeldType type = MeldType.NO_MELD;
                    IRegionObject closestCard = null;
                    float distance = int.MaxValue;
                    List<IRegionObject> cardGroup = new List<IRegionObject>();
                    foreach (List<IRegionObject> group in cardsOnTable.Keys)
                    {
                        foreach (IRegionObject regionObject in group)
                        {
                            Vector3 objectPos = regionObject.GetPos();
                            float tempDistance = Vector3.Distance( cardPos, objectPos );
                            if (distance > tempDistance)
                            {
                                distance = tempDistance;
                                closestCard = regionObject;
                                type = cardsOnTable[group];
                                cardGroup = group;
                            }
                        }
                    }

                    if (distance < 4.0f)
                    {
                        if (cardsThrownOnTable.Count > 0)
                        {
                            // The dropped card has already left the hand, so it is added back to
                            // the hand list before asking which cards fit the ones laid this turn.
                            List<IRegionObject> thrownCards = new List<IRegionObject>(cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetRegionObjectList());
                            thrownCards.Add( card );
                            List<IRegionObject> possibleCards =
                                RummyUtil.GetPossibleCardsForPlayedCards(
                                    thrownCards,
                                    cardsThrownOnTable );
                            if (possibleCards.Contains( card ))
                            {
                                // A fitting card joins the current set under newGroupIndex.
                                card.GetData().SetProperty( GROUP_KEY, newGroupIndex + "" );
                                cardsThrownOnTable.Add( card );
                            }
                        }
                        else
                        {
                            // With nothing laid yet this turn, the card is tested as a lay-off
                            // against the nearest meld by its type. Any meld type other than GROUP
                            // or SEQUENCE leaves possibleCard false.
                            bool possibleCard = false;
                            if (type == MeldType.GROUP)
                            {
                                possibleCard = RummyUtil.IsValidGroupLayOff( cardGroup, card );
                            }
                            else if (type == MeldType.SEQUENCE)
                            {
                                possibleCard = RummyUtil.IsValidSequenceLayOff( cardGroup, card );
                            }
                            if (possibleCard)
                            {
                                // A valid lay-off copies the closest card's group value and is
                                // appended directly to that meld's key list.
                                card.GetData().SetProperty( GROUP_KEY, closestCard.GetData().GetProperty( GROUP_KEY ) );

                                DebugConsole.LogWarning( "Cards on table saved" );
                                cardGroup.Add( card );
                            }
                            else
                            {
                                List<IRegionObject> thrownCards = new List<IRegionObject>( cardsThrownOnTable );
                                thrownCards.Add( card );
                                // A card near a meld that is not a valid lay-off starts a new set
                                // under newGroupIndex instead.
                                card.GetData().SetProperty( GROUP_KEY, newGroupIndex + "" );
                                cardsThrownOnTable.Add( card );
                            }
                        }
                    }
                    else
                    {
                        List<IRegionObject> thrownCards = new List<IRegionObject>( cardsThrownOnTable );
                        thrownCards.Add( card );
                        // A card dropped away from every meld starts or extends this turn's set.
                        card.GetData().SetProperty( GROUP_KEY, newGroupIndex + "" );
                        cardsThrownOnTable.Add( card );
                    }
                    if (cgManager.IsMaster)
                    {
                        // Laying a card can empty a hand, so the master checks for the end of the
                        // round here as well.
                        CheckIfRoundHasEnded();
                    }


                    if (cgManager.Me == cgManager.ActivePlayer)
                    {
                        // Refreshing the throw state recounts the laid cards, which switches Pass
                        // to Continue at three, and re-enables only the cards that are now
                        // playable.
                        SetUIToState( "throw" );
                    }

                    break;
                }
            }

            // After dealing, a card entering the active player's hand is their draw, unless it is
            // taken back from the table. This records where it came from and moves the turn into
            // the throw phase.
            if (!isdealing && 
                card.GetPreviousRegion().GetData().Id != REGION_ID_TABLE &&
                region.GetData().Name == REGION_NAME_HAND &&
                region.GetData().Id == cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetData().Id)
            {
                // A draw may have emptied the stock, so it is refilled from the discard pile
                // before the turn goes on.
                CheckStockPile();
                if (card.GetPreviousRegion().GetData().Id == cgManager.GetRegion( REGION_DISCARD_ID ).GetData().Id)
                {
                    lastDrawnCard = card;
                }
                else
                {
                    lastDrawnCard = null;
                }
                // The master moves the same player from draw to throw.
                if (cgManager.IsMaster)
                    cgManager.ActivatePlayer( cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_PLAYER_ACTION_TIME, true );
            }
        }

        /// <summary>
        /// Disables every card in the active hand, then enables only those
        /// RummyUtil.GetPlayableCards returns. It reports whether any card is playable.
        /// </summary>
        private bool AdjustPossibleCardsToPlay()
        {
            List<IRegionObject> playerCards = cgManager.GetRegion( cgManager.ActivePlayer, REGION_NAME_HAND ).GetRegionObjectList();
            foreach (IRegionObject card in playerCards)
            {
                DisableCard( card );
            }
            List<IRegionObject> cards = RummyUtil.GetPlayableCards( playerCards, cardsThrownOnTable, cardsOnTable );
            foreach (IRegionObject card in cards)
            {
                EnableCard( card );
            }
            return cards.Count > 0;
        }

        /// <summary>
        /// Cancels any held card and stops running animations before moving the card to the region
        /// looked up by id.
        /// </summary>
        private void AutoDrawOrDiscardCard( string toRegion, IRegionObject card, float delay )
        {
            CGManager.CancelTouchOnHoldingCards();
            CGManager.StopAllMovement();
            IRegion reg = CGManager.GetRegion( toRegion );

            cgManager.MoveCardToRegion( card, reg );
        }

        /// <summary>
        /// After the delay, the AI decides whether to take the discard pile's top card, which is
        /// the last in its list. Otherwise it takes the stock's last card. The card arriving in the
        /// hand triggers the draw handling that moves the turn to throw.
        /// </summary>
        private IEnumerator AutoDrawCard( CobraPlayer player, float delay )
        {
            yield return new WaitForSeconds( delay );

            IRegionObject topCardDiscardPile = cgManager.GetRegion( REGION_DISCARD_ID ).GetRegionObjectList().Last();
            if (aiContainer.DrawCardFromDiscardPile( cgManager.ActivePlayer, topCardDiscardPile ))
            {
                AutoDrawOrDiscardCard(
                    cgManager.GetRegion( player, REGION_NAME_HAND ).GetData().Id,
                    topCardDiscardPile,
                    delay );
            }
            else
            {
                AutoDrawOrDiscardCard(
                    cgManager.GetRegion( player, REGION_NAME_HAND ).GetData().Id,
                    cgManager.GetRegion( REGION_STOCK_ID ).GetRegionObjectList().Last(),
                    delay );
            }
        }

        /// <summary>
        /// After the delay, the AI returns card groups keyed by meld type. With none, the player
        /// passes. Otherwise each card is laid 0.8 seconds apart, and every group that is not a
        /// LAYOFF is broadcast as a meld so its cards are stored in cardsOnTable. The pass at the
        /// end sends the turn to the discard phase.
        /// </summary>
        private IEnumerator AutoThrowCard( CobraPlayer player, float delay )
        {
            yield return new WaitForSeconds( delay );

            IRegion reg = CGManager.GetRegion( REGION_ID_TABLE );

            Dictionary<List<IRegionObject>, MeldType> cards = aiContainer.GetCardsToPlay( player, reg );
            if (cards.Count == 0)
            {
                if (cgManager.IsMaster)
                {
                    SendPlayerPassed( cgManager.ActivePlayer );
                }
            }
            else
            {
                List<IRegionObject> cardsToBeThrown = new List<IRegionObject>();
                foreach (List<IRegionObject> cardGroup in cards.Keys)
                {
                    foreach (IRegionObject card in cardGroup)
                    {
                        PlayCardToRegion( card, cgManager.GetRegion( REGION_ID_TABLE ) );
                        yield return new WaitForSeconds( 0.8f );
                    }
                    if (cards[cardGroup] != MeldType.LAYOFF)
                    {
                        if (cgManager.IsMaster)
                        {
                            SendAddGroupOnTable( cards[cardGroup] );
                        }
                    }
                }
                cardsToBeThrown.Clear();
                SendPlayerPassed( cgManager.ActivePlayer );
            }
        }

        /// <summary>
        /// The AI picks a card to discard. Its arrival on the discard pile then hands the turn to
        /// the next player.
        /// </summary>
        private IEnumerator AutoDiscardCard( CobraPlayer player, float delay )
        {
            yield return new WaitForSeconds( delay );

            IRegionObject cardToDiscard = aiContainer.GetCardToDiscard( cgManager.ActivePlayer );
            AutoDrawOrDiscardCard( REGION_DISCARD_ID, cardToDiscard, delay );
        }

        #region HELPFUL METHODS

        private CobraPlayer GetPlayerNextToDealer()
        {
            return GetPlayersInDealingOrder()[0];
        }

        /// <summary>
        /// Returns the players after the dealer in room order, then those before the dealer, then
        /// the dealer. Example: room A, B, C, D with dealer C gives D, A, B, C. The list named
        /// lastPlayers holds the players seen before the dealer, and it is appended after
        /// firstPlayers.
        /// </summary>
        private List<CobraPlayer> GetPlayersInDealingOrder()
        {
            List<CobraPlayer> firstPlayers = new List<CobraPlayer>();
            List<CobraPlayer> lastPlayers = new List<CobraPlayer>();
            bool firstPlayersActive = true;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (player.Id() == cgManager.Dealer.Id())
                {
                    firstPlayersActive = false;
                }
                else if (firstPlayersActive)
                {
                    lastPlayers.Add( player );
                }
                else
                {
                    firstPlayers.Add( player );
                }
            }

            firstPlayers.AddRange( lastPlayers );
            firstPlayers.Add( cgManager.Dealer );

            return firstPlayers;
        }

        private List<string> GetDealRegionsInOrder()
        {
            List<string> dealRegionsInOrder = new List<string>();
            dealRegionsInOrder.AddRange( GetPlayersInDealingOrder().Select( player => cgManager.GetRegion( player, REGION_NAME_HAND ).GetData().Id ) );
            return dealRegionsInOrder;
        }

        /// <summary>
        /// Cards per hand by player count: 2 players get 10, 3 or 4 players get 7, 5 or more get 6,
        /// and fewer than 2 get 0.
        /// </summary>
        private int GetDealTimes()
        {
            int playerCount = GameManager.Singleton.CurrentRoom.Players.Count;
            if (playerCount == 2)
                return 10;
            if (playerCount > 2 && playerCount < 5)
                return 7;
            return playerCount >= 5 ? 6 : 0;
        }

        private CobraPlayer GetNextPlayer()
        {
            // Adding Count + 1 before the modulo wraps the last seat to the first. Example: 4
            // players with the active player at index 3 gives (3 + 5) % 4 = 0.
            int index = GameManager.Singleton.CurrentRoom.Players.IndexOf( GameManager.Singleton.CurrentRoom.GetPlayerById( cgManager.ActivePlayer.Id() ) );
            index += GameManager.Singleton.CurrentRoom.Players.Count + 1;
            return GameManager.Singleton.CurrentRoom.Players[index % GameManager.Singleton.CurrentRoom.Players.Count];
        }

        #endregion

        /// <summary>
        /// When the stock is empty, the top discard card is set aside and the whole discard pile
        /// moves to the stock face down. The set-aside card then returns to the discard pile face
        /// up, so the pile keeps its visible top card.
        /// </summary>
        private void CheckStockPile()
        {
            if (cgManager.GetRegion( REGION_STOCK_ID ).GetRegionObjectList().Count == 0)
            {
                StockPileIsEmpty();
                IRegionObject card = cgManager.GetRegion(REGION_DISCARD_ID).GetRegionObjectList().Last();
                cgManager.MoveCards( cgManager.GetRegion( REGION_DISCARD_ID ), cgManager.GetRegion( REGION_STOCK_ID ), delegate () { } );
                cgManager.GetRegion( REGION_STOCK_ID ).GetRegionObjectList().ForEach( delegate (IRegionObject x)
                {
                    x.FaceDown();
                } );
                cgManager.MoveCardToRegion( card, cgManager.GetRegion( REGION_DISCARD_ID ) );
                card.FaceUp();
            }
        }

        private IEnumerator StockPileIsEmpty()
        {
            yield return new WaitForSeconds( 1.2f );
        }

        /// <summary>
        /// Only the master checks. It sends the round-finished message for each player whose hand
        /// is empty.
        /// </summary>
        private void CheckIfRoundHasEnded()
        {
            if (!cgManager.IsMaster)
                return;

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (cgManager.GetRegion( player, REGION_NAME_HAND ).GetRegionObjectList().Count == 0)
                {
                    DebugConsole.Log( "Round is played!" );
                    SendRoundFinishedMessage();
                }
            }
        }
    }
}
