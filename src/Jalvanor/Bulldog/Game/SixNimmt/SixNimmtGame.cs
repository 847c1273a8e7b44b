/*
 * Runs a multiplayer card game in which every player throws one card onto a shared table, the
 * cards move to per-player played-card regions, and then, lowest first, each card is placed on one
 * of four rows. The master client drives play. It broadcasts room messages for state changes,
 * row-choice UI and chosen rows, and every client applies them through HandleOnRoomMessage, so
 * currentState, cardWithoutRow and regionSelect stay aligned across clients. The order is:
 * StartGame shuffles, the deal runs, each human client reports its finished deal, and the master
 * lays out the starting rows and activates everyone to throw. After that, player deactivations
 * chain each card onto a row until hands are empty. Cards taken from rows go to a player's
 * bullhead stack, and their Value is subtracted from that player's score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.SixNimmt
{
    public class SixNimmtGame : ClassicGame
    {
        // CONSTANTS
        private const string PLAYER_ACTION_CHOOSE_ROW = "chooseRowAction";
        private const string PLAYER_ACTION_MOVE_TO_ROW = "moveToRowAction";

        /// <summary>
        /// Command names placed under the COMMAND key of room messages and dispatched in
        /// HandleOnRoomMessage.
        /// </summary>
        private const string CMD_CHOOSE_ROW = "chooseRowCommand";
        private const string CMD_REQUEST_CHOOSE_ROW = "requestChooseRowCommand";
        private const string CMD_INIT_LABELS = "setLabelCommand";
        private const string CMD_SHOW_ROW_SELECT_UI = "showRowSelectUICommand";
        private const string CMD_HIDE_ROW_SELECT_UI = "hideRowSelectUICommand";

        /// <summary>
        /// Region name looked up per player; it holds the card a player threw once all table cards
        /// have been collected.
        /// </summary>
        private const string PLAYED_CARD_REGION = "played-card";

        /// <summary>
        /// Carries one of the STATE_ values below; receiving it only updates currentState on each
        /// client.
        /// </summary>
        private const string CMD_SET_STATE = "setStateCommand";

        /// <summary>
        /// Phases stored in currentState, which DetermineAIHandling and cardMovedToRow switch on to
        /// decide what to resume or do next.
        /// </summary>
        private const string STATE_PLAY_CARDS = "playCardState";
        private const string STATE_MOVE_CARDS_TO_PLAYED = "movePlayedCardsState";
        private const string STATE_MOVE_CARDS_TO_ROWS = "moveCardsToRowState";
        private const string STATE_STARTING_ROWS = "startingrowsState";

        /// <summary>
        /// Each human client sends this once after its own deal; the master counts these messages
        /// in finishedDeals.
        /// </summary>
        private const string CMD_DEAL_FINISHED = "cmdDealFinished";

        /// <summary>
        /// Message keys shown by BoardMessage, depending on whether the local player or someone
        /// else must pick a row.
        /// </summary>
        private const string MESSAGE_CHOOSE_ROW = "game.sixnimmt.chooserow";
        private const string MESSAGE_OTHER_PLAYER_CHOOSING_ROW = "game.sixnimmt.otherplayerchoosing";

        // DATA
        private readonly int[] DEAL_PATTERN = new [] {3, 4, 3};

        /// <summary>
        /// True while a card that fits no row is waiting for a row choice; it gates OnRegionClicked
        /// and selects the take-the-whole-row branch in HandleCardEnterRow.
        /// </summary>
        private bool regionSelect;
        /// <summary>
        /// The played card that fit no row. The master sets it before showing the row UI, other
        /// clients set it from CMD_SHOW_ROW_SELECT_UI, and HandleChooseRow moves it. It is cleared
        /// once the row has been emptied.
        /// </summary>
        private IRegionObject cardWithoutRow;
        /// <summary>
        /// Running score per layout PlayerId, starting at 0 and lowered by each card's Value when
        /// the card enters that player's bullhead stack.
        /// </summary>
        private int[] scores;
        /// <summary>
        /// Master-only count of CMD_DEAL_FINISHED messages received, compared with the number of
        /// human players.
        /// </summary>
        private int finishedDeals;
        /// <summary>
        /// Last phase received through CMD_SET_STATE; only the master sends that command.
        /// </summary>
        private string currentState;
        /// <summary>
        /// AI helper that picks cards and rows for AI players and records thrown cards.
        /// </summary>
        protected SixNimmtAIContainer aiContainer;

        public SixNimmtGame()
        {
        }

        /// <summary>
        /// This game exposes no state utility object.
        /// </summary>
        public override GameStateUtil GameStateUtil { get { return null; } }
        public override JalvaNor.Cobra.Game.AI.IAIContainer AIContainer { get { return aiContainer; } }
        /// <summary>
        /// The score screen uses the sorted, no-teams generator.
        /// </summary>
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get { return new ScoreScreenInfoGeneraterSortedNoTeams(true); } }

        /// <summary>
        /// Chooses a layout file matching the room's player count and sizes the score array before
        /// any deal or scoring runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            gameDataPath = "GameConfig/Layout/SixNimmt_" + GameManager.Singleton.CurrentRoom.Players.Count;
            deckDataPath = "GameConfig/DeckData/SixNimmt_data";
            startRegion = REGION_ID_DECK;
            // One slot per player, indexed by the layout PlayerId of each region.
            scores = new int[GameManager.Singleton.CurrentRoom.Players.Count];
            for(int i = 0; i < scores.Length; i++)
                scores[i] = 0;

            aiContainer = new SixNimmtAIContainer(this);
        }

        /// <summary>
        /// Defines the rank sort order as the integers 1 through 104 in ascending order.
        /// </summary>
        protected override void ApplyPreLayout()
        {
            // init card rank sortings
            base.ApplyPreLayout();
            List<int> cardIndices = new List<int>(104);
            for (int i = 1; i <= 104; ++i)
            {
                cardIndices.Add(i);
            }
            CCGManager.RankSortIndex = cardIndices;
        }

        /// <summary>
        /// Disables the collider on every region whose name is not "row", so only row regions keep
        /// colliders for the row-choice clicks handled in OnRegionClicked.
        /// </summary>
        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();

            List<IRegion> regions = CGManager.GetRegions();
            foreach (IRegion region in regions)
            {
                RegionView view = region as RegionView;
                if (region.GetData().Name != "row")
                {
                    view.GetComponent<Collider>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Adds the region-click handler to the base subscriptions; UnsubscribeToEventHandlers
        /// removes it again.
        /// </summary>
        protected override void SubscribeToEventHandlers()
        {
            base.SubscribeToEventHandlers();
            cgManager.OnRegionClicked += OnRegionClicked;                

        }

        /// <summary>
        /// Turns a click on a row into a row request, but only while row selection is open and the
        /// waiting card belongs to the local player. Players are deactivated locally right after
        /// sending, before the master answers.
        /// </summary>
        private void OnRegionClicked(IRegion obj)
        {
            Debug.Log("OnRegionClicked, regionSelect: " + regionSelect);
            if (!regionSelect)
            {
                return;
            }
            if (cardWithoutRow.GetOwner() == this.cgManager.Me)
            {
                Debug.Log("OnRegionClicked, name: " + obj.GetData().Name);
                switch (obj.GetData().Name)
                {
                    case "row":
                        SendRequestChooseRow(this.cgManager.Me, obj.GetData().Id);
                        cgManager.DeactivateAllPlayers();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEventHandlers so the click handler is detached.
        /// </summary>
        protected override void UnsubscribeToEventHandlers()
        {
            base.UnsubscribeToEventHandlers();
            cgManager.OnRegionClicked -= OnRegionClicked;
        }

        /// <summary>
        /// Rotates room seats so the local player always maps to layout slot 0. For example, with 4
        /// players and meIndex 2, seats 2, 3, 0 and 1 map to slots 0, 1, 2 and 3. Every region of a
        /// slot is given that seat's player.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {
            int meIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int index = (i + GameManager.Singleton.CurrentRoom.Players.Count - meIndex)%(GameManager.Singleton.CurrentRoom.Players.Count);
                List<IRegion> regionsByPlayerId = cgManager.GetRegionsByPlayerId(index);
                foreach(IRegion region in regionsByPlayerId)
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        /// <summary>
        /// Uses the same rotation as AssignPlayersToRegions so each avatar matches its regions;
        /// slots without an avatar entry are skipped.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            int meIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for(int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int index = (i + GameManager.Singleton.CurrentRoom.Players.Count - meIndex)%(GameManager.Singleton.CurrentRoom.Players.Count);

                if (avatars.ContainsKey(index))
                {
                    avatars[index].avatarView.ShowLabel = true;
                    avatars[index].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        /// <summary>
        /// Broadcasts the label reset to all clients, then shuffles the deck region.
        /// </summary>
        protected override void StartGame()
        {
            SendInitLabels();
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        /// <summary>
        /// Deals from the deck to each player's hand region in room player order, using
        /// DEAL_PATTERN and the base class delays.
        /// </summary>
        protected override void StartDealingCards()
        {
            List<string> destRegionsIds = new List<string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                destRegionsIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
            }
            cgManager.Deal(startRegion, 1, DEAL_PATTERN, destRegionsIds.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        /// <summary>
        /// Finishes the deal at once if the animated deal has not completed. All cards go back to
        /// the deck first, so the instant deal repeats the same pattern from a full deck. Setting
        /// dealIsFinished first makes this run at most once.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                dealIsFinished = true;
                ReturnAllCardsToDeck();
                List<string> destRegionsIds = new List<string>();
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    destRegionsIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
                }
                cgManager.InstantDeal(REGION_ID_DECK, 1, DEAL_PATTERN, destRegionsIds.ToArray());
            }
        }

        /// <summary>
        /// Sorts the local hand by rank, then tells the master this client is done dealing.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("rank");
            SendDealFinished();
        }


        /// <summary>
        /// Master-side coroutine that places cardList[0] to cardList[n-1] into "row-1" to "row-n",
        /// half a second apart. The state is set first so that a master takeover during this phase
        /// can fill any rows still empty. The final state change and activation are guarded by
        /// IsMaster.
        /// </summary>
        private IEnumerator StartRows(List<IRegionObject> cardList)
        {
            SendSetState(STATE_STARTING_ROWS);
            yield return new WaitForSeconds(0.5f);
            for (int i = 1; i < cardList.Count + 1; i++)
            {
                this.cgManager.MoveCardToRegion(cardList[i - 1], this.CGManager.GetRegion("row-" + i));
                yield return new WaitForSeconds(0.5f);
            }
            if(this.cgManager.IsMaster)
            {
                SendSetState(STATE_PLAY_CARDS);
                foreach(CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    this.cgManager.DeactivatePlayer(player);
                    this.cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, BaseGame.DEFAULT_ACTION_TIME);
                }
            }
            yield return null;
        }
        
        /// <summary>
        /// Runs when this client must take over as master. It stops every running coroutine,
        /// deactivates all players, and restarts the step matching currentState, so no
        /// half-finished coroutine keeps acting on stale card lists.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (!CGManager.IsMaster) return;
            
            DebugConsole.Log("SixNimmtGame::ActivateAIHandling()\nI'm master, taking over AI control!");
            StopAllCoroutines();

            // reset...
            cgManager.DeactivateAllPlayers();

            // check what was going on (when client lost connection)
            switch (this.currentState)
            {
                    // Cards are still on the table, so collect them into played-card regions
                    // again.
                    case STATE_MOVE_CARDS_TO_PLAYED:
                        List<IRegionObject> cardList = this.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                        StartCoroutine(MovePlayedCards(cardList));
                        break;
                    // Closes any open row selection, then restarts placing the lowest played card.
                    case STATE_MOVE_CARDS_TO_ROWS:
                        this.regionSelect = false;
                        StartCoroutine(MoveCardsToRows());
                        break;
                    // Reactivates only players who have no card of their own on the table, so
                    // players who already threw are not asked again.
                    case STATE_PLAY_CARDS:
                        List<IRegionObject> cards = this.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

                        foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                        {
                            if (cards.FindAll(delegate(IRegionObject item) { return item.GetOwner() == player; }).Count == 0)
                            {
                                this.cgManager.DeactivatePlayer(player);
                                this.cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                            }
                        }
                        break;
                    // Fills each still-empty row with the last card of the deck, then starts the
                    // throw phase for everyone.
                    case STATE_STARTING_ROWS:
                        List<IRegion> startLocal = this.cgManager.GetRegions().FindAll(delegate(IRegion item) { return item.GetData().Name == "row"; }).ToList();
                        foreach(IRegion startRow in startLocal)
                        {
                            if (startRow.GetRegionObjectList().Count == 0)
                            {
                                cgManager.MoveCardToRegion(cgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Last(), startRow);
                            }
                        }
                        SendSetState(STATE_PLAY_CARDS);
                        foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                        {
                            this.cgManager.DeactivatePlayer(player);
                            this.cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                        }
                        break;
                    default:
                        break;
                }
        }

        /// <summary>
        /// Master only. For AI players, or for anyone in quick play, schedules the automatic move
        /// after the computed delay (at least the 10 ms minimum passed to GetPlayerTime). A row
        /// choice is always made for the owner of cardWithoutRow, whichever player was passed in.
        /// </summary>
        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (!CGManager.IsMaster) return;
            int minMilliSeconds = 10;

            time = GetPlayerTime(player, time, minMilliSeconds);
            if (player.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
            {
                switch (action)
                {
                    case PLAYER_ACTION_THROW_CARD:
                        StartPlayerCoroutine(player, AutoThrowCard(player, time));
                        break;
                    case PLAYER_ACTION_CHOOSE_ROW:
                        StartPlayerCoroutine(this.cardWithoutRow.GetOwner(), AutoChooseRow(this.cardWithoutRow.GetOwner(), time));
                        break;
                }
            }
        }

        /// <summary>
        /// Each deactivation clears the board message and schedules cardMovedToRow. During the
        /// move-to-rows phase, this chains the next card placement.
        /// </summary>
        protected override void HandleOnPlayerDeactivated(CobraPlayer player)
        {
            ClearBoardMessage();
            base.HandleOnPlayerDeactivated(player);
            StartCoroutine(cardMovedToRow());
        }

        /// <summary>
        /// When MOVE_TO_ROW is activated, the master places the player's played card on its
        /// matching row. If no row fits, the master opens a row choice for the card's owner
        /// instead. Every client shows the choose-row prompt for the local or the other player.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    break;
                case PLAYER_ACTION_MOVE_TO_ROW:
                    if (CGManager.IsMaster)
                    {
                        // The played-card region holds one card per round, so First() is that
                        // player's card.
                        IRegionObject card = this.CGManager.GetRegion(player, PLAYED_CARD_REGION).GetRegionObjectList().First();
                        IRegion cardRow = this.GetRowForCard(card);
                        if (cardRow != null)
                        {
                            cgManager.MoveCardToRegion(card, cardRow);
                            // This deactivation triggers HandleOnPlayerDeactivated, which moves on
                            // to the next lowest played card.
                            this.CGManager.DeactivatePlayer(this.CGManager.ActivePlayer);
                        }
                        else
                        {
                            // user has to choose different row
                            this.cardWithoutRow = card;
                            this.SendShowRowSelectUI();
                            this.cgManager.ActivatePlayer(card.GetOwner(), PLAYER_ACTION_CHOOSE_ROW, DEFAULT_ACTION_TIME, true);
                            // Set after broadcasting, so the master's own click handler also
                            // accepts the choice.
                            this.regionSelect = true;
                        }
                    }
                    break;
                case PLAYER_ACTION_CHOOSE_ROW:
                    if (player.IsMe())
                    {
                        BoardMessage(MESSAGE_CHOOSE_ROW);
                    }
                    else
                    {
                        BoardMessage(MESSAGE_OTHER_PLAYER_CHOOSING_ROW);
                    }
                    break;
            }
        }


        /// <summary>
        /// Move-to-row activations skip base handling entirely. A throw activation opens the table
        /// for drops.
        /// </summary>
        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
            if (action == PLAYER_ACTION_MOVE_TO_ROW)  //No Need to unpause timer
            {
                return;
            }

            base.GotActivated(player, action, time);

            if (action == PLAYER_ACTION_THROW_CARD)
            {
                cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
            }
        }

        /// <summary>
        /// Closes the table to drops whenever the local player is deactivated.
        /// </summary>
        protected override void GotDeactivated()
        {
            base.GotDeactivated();

            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
        }

        /// <summary>
        /// Entry point for choosing a row on a player's behalf; it goes through the same request
        /// path as a click.
        /// </summary>
        public void ChooseRow(CobraPlayer player, string rowId)
        {
            SendRequestChooseRow(player, rowId);
        }

        /// <summary>
        /// Every client applies broadcast commands here. Choose-row requests are filtered by
        /// sender, and the master then validates them again in HandleRequestChooseRow before
        /// broadcasting the actual choice.
        /// </summary>
        protected override void HandleOnRoomMessage(JalvaNor.Cobra.Core.Service.Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, sender, data);

            if (data.ContainsKey(COMMAND))
            {
                switch (data.GetString(COMMAND))
                {                    
                    case CMD_REQUEST_CHOOSE_ROW:
                        CobraPlayer playerReq = GetPlayerRefFromCobraObject(data, "player");
                        string idReq = data.GetString("rowId");
                        // a player may only choose for itself; the master also chooses for AI and timed-out players
                        if (sender == playerReq || sender == CGManager.Me)
                        {
                            HandleRequestChooseRow(playerReq, idReq);
                        }
                        else
                        {
                            DebugConsole.Log("invalid request: choose row");
                        }
                        break;
                    case CMD_CHOOSE_ROW:
                        CobraPlayer player = GetPlayerRefFromCobraObject(data, "player");
                        string id = data.GetString("rowId");
                        HandleChooseRow(player, id);
                        break;
                    case CMD_INIT_LABELS:
                        HandleInitLabels();
                        break;
                    case CMD_SHOW_ROW_SELECT_UI:
                        CobraPlayer player2 = GetPlayerRefFromCobraObject(data, "player");
                        // Non-master clients learn which card is waiting from the player's
                        // played-card region.
                        this.cardWithoutRow = this.cgManager.GetRegion(player2, PLAYED_CARD_REGION).GetRegionObjectList().First();
                        HandleRowSelectUI();
                        break;
                    case CMD_HIDE_ROW_SELECT_UI:
                        HandleHideRowSelectUI();
                        break;
                    case CMD_SET_STATE:
                        // Handles both the logic and AI states
                        HandleSetState(data.GetString("state"));
                        break;
                    case CMD_DEAL_FINISHED:
                        HandleDealFinishedMessage();
                        break;
                }
            }
        }

        private void SendDealFinished()
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_DEAL_FINISHED);
            CGManager.SendRoomMessage(data, true);
        }

        /// <summary>
        /// The master counts finished-deal reports and, once the count equals the number of human
        /// players, starts the rows with the deck's last four cards. For example, a deck of 74
        /// gives Skip(70), leaving 4 cards; a deck of 3 or fewer gives Skip(0), leaving all of
        /// them.
        /// </summary>
        private void HandleDealFinishedMessage()
        {
            if (!CGManager.IsMaster) return;
            this.finishedDeals++;
            int numHumanPlayers = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (!player.IsAI())
                {
                    numHumanPlayers++;
                }
            }
			if(this.finishedDeals == numHumanPlayers)
            {
                StartCoroutine(StartRows(this.cgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Skip(Math.Max(0, this.cgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Count - 4)).ToList()));
            }
        }


        /// <summary>
        /// Only the master broadcasts a state; each client, the master included, stores it in
        /// HandleSetState.
        /// </summary>
        private void SendSetState(string state)
        {
            if (!CGManager.IsMaster) return;

            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_SET_STATE);
            data.Put("state", state);
            CGManager.SendRoomMessage(data, true);
        }

        private void HandleSetState(string state)
        {
            this.currentState = state;
        }

        private void SendInitLabels()
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_INIT_LABELS);
            CGManager.SendRoomMessage(data, true);
        }

        /// <summary>
        /// Resets every player's point label to 0 and moves the text object up by a fixed offset
        /// that depends on whether the game is set for 3 players.
        /// </summary>
        private void HandleInitLabels()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                SetLabelPoints(player, 0);
            }

            if (GameManager.Singleton.CurrentGame.SettingsNumPlayers == 3)
            {
                this.text.transform.position += new Vector3(0, 0.398f, 0);
            }
            else
            {
                this.text.transform.position += new Vector3(0, 0.183f, 0);
            }
        }

        /// <summary>
        /// Sends the owner of cardWithoutRow, so receivers can find the waiting card in that
        /// player's played-card region.
        /// </summary>
        private void SendShowRowSelectUI()
        {
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_SHOW_ROW_SELECT_UI);
            data.Put("player", this.cardWithoutRow.GetOwner().ToCobraObject());
            CGManager.SendRoomMessage(data, true);
        }

        /// <summary>
        /// Opens row selection locally and activates the "Background" child of every row view as
        /// the selection highlight.
        /// </summary>
        private void HandleRowSelectUI()
        {
            this.regionSelect = true;
            List<IRegion> rowRegionList = this.cgManager.GetRegions().FindAll(delegate(IRegion item) { return item.GetData().Name == "row"; }).ToList();
            foreach (IRegion rowRegion in rowRegionList)
            {
                RegionView regionView = rowRegion as RegionView;
                GameObject l = regionView.transform.Find("Background").gameObject;
                l.SetActive(true);
            }
        }

        /// <summary>
        /// Closes row selection on the sender immediately; receivers hide the highlights in
        /// HandleHideRowSelectUI.
        /// </summary>
        private void SendHideRowSelectUI()
        {
            this.regionSelect = false;
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_HIDE_ROW_SELECT_UI);
            CGManager.SendRoomMessage(data, true);
        }

        /// <summary>
        /// Deactivates the "Background" highlight on every row view.
        /// </summary>
        private void HandleHideRowSelectUI()
        {
            List<IRegion> rowRegionList = this.cgManager.GetRegions().FindAll(delegate(IRegion item) { return item.GetData().Name == "row"; }).ToList();
            foreach (IRegion rowRegion in rowRegionList)
            {
                RegionView regionView = rowRegion as RegionView;
                GameObject l = regionView.transform.Find("Background").gameObject;
                l.SetActive(false);
            }
        }

        /// <summary>
        /// Any client, or the master acting for AI, sends this request; the master turns it into
        /// CMD_CHOOSE_ROW.
        /// </summary>
        private void SendRequestChooseRow(CobraPlayer player, string rowId)
        {
            Debug.Log("SendRequestChooseRow");
            CobraObject data = new CobraObject();
            data.Put(BaseGame.COMMAND, CMD_REQUEST_CHOOSE_ROW);
            data.Put("player", player.ToCobraObject());
            data.Put("rowId", rowId);
            CGManager.SendRoomMessage(data, true);
        }
        
        /// <summary>
        /// On the master, only the owner of the waiting card may choose a row; any other request is
        /// only logged.
        /// </summary>
        private void HandleRequestChooseRow(CobraPlayer player, string rowId)
        {
            Debug.Log("HandleRequestChooseRow");
            if (!CGManager.IsMaster) return;

            if (player == this.cardWithoutRow.GetOwner())
            {
                CobraObject data = new CobraObject();
                data.Put(BaseGame.COMMAND, CMD_CHOOSE_ROW);
                data.Put("player", player.ToCobraObject());
                data.Put("rowId", rowId);
                CGManager.SendRoomMessage(data, true);
            }
            else
            {
                DebugConsole.Log("invalid request: choose row");
            }
        }

        /// <summary>
        /// Every client moves the waiting card into the chosen row. HandleCardEnterRow then takes
        /// the row's older cards because regionSelect is still set.
        /// </summary>
        private void HandleChooseRow(CobraPlayer player, string rowId)
        {            
            Debug.Log("HandleChooseRow");
            IRegion row = this.cgManager.GetRegion(rowId);
            this.cgManager.MoveCardToRegion(this.cardWithoutRow, row);
        }

        /// <summary>
        /// Copies each bullhead stack's accumulated score into the point manager for that stack's
        /// player.
        /// </summary>
        protected override void CalculateScores()
        {
            List<IRegion> bullheadStackRegions = CGManager.GetRegions();
            foreach (IRegion region in bullheadStackRegions)
            {
                if (region.GetData().Name == "bullhead-stack")
                {
                    GameManager.Singleton.PointManager.SetPoints(region.GetPlayer(), this.scores[region.GetData().PlayerId]);
                }
            }
        }

        /// <summary>
        /// The local player gains the game only if the point manager shows more than 0 points for
        /// the last round.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            if (GameManager.Singleton.PointManager.GetPointsLastRound(CGManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        /// <summary>
        /// Ranks players by score, highest first. Scores only go down from 0, so the top entry has
        /// lost the fewest points. A sole leader gets NumPlayers - 1, for example 3 with 4 players.
        /// A leader tied with second place, and that second player, each get (NumPlayers - 1) / 2
        /// with integer division, for example 1 with 4 players. Everyone else gets -1. At least two
        /// players are needed, because index 1 is read.
        /// </summary>
        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            List<KeyValuePair<CobraPlayer, int>> playerScores = new List<KeyValuePair<CobraPlayer, int>>();
            foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
            {
                // The score index comes from the layout PlayerId of the player's hand region, the
                // same index the bullhead stacks use.
                playerScores.Add(new KeyValuePair<CobraPlayer, int>(p, this.scores[CGManager.GetRegion(p,REGION_NAME_HAND).GetData().PlayerId]));
            }
            playerScores = playerScores.OrderByDescending(item => item.Value).ToList();
            if (player == playerScores.First().Key)
            {
                KeyValuePair<CobraPlayer, int> second = playerScores[1];
                if (second.Value == playerScores[0].Value)
                {
                    return (GameManager.Singleton.CurrentRoom.NumPlayers - 1) / 2;
                }
                else
                {
                    return GameManager.Singleton.CurrentRoom.NumPlayers - 1;
                }
            }
            else if (player == playerScores[1].Key)
            {
                KeyValuePair<CobraPlayer, int> first = playerScores[0];
                if (first.Value == playerScores[1].Value)
                {
                    return (GameManager.Singleton.CurrentRoom.NumPlayers - 1) / 2;
                }
            }
            return -1;
        }

        /// <summary>
        /// Any card in the player's hand may be played; the region argument is not used.
        /// </summary>
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            return CGManager.GetRegion(player,REGION_NAME_HAND).GetRegionObjectList();
        }

        /// <summary>
        /// Allows a card move only to the table, and only by a currently active player.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {

            Debug.Log("Request card move\nplayer: " + player + "\ncard: " + card + "\nregion: "+region);
            if(CGManager.ActivePlayers.Contains(player) && region.GetData().Id == REGION_ID_TABLE)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Reacts to cards arriving in regions by id and then by name. Table arrivals drive the
        /// throw phase, row arrivals take cards off full or chosen rows, and stack arrivals update
        /// scores.
        /// </summary>
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            base.HandleOnCardEnterRegion(region, obj);
            switch (region.GetData().Id)
            {
                case REGION_ID_TABLE:
                    if (CGManager.IsMaster)
                    {
                        HandleCardEnterTable(obj);
                    }
                    // Runs on every client, not just the master, and adds the card's Value to its
                    // owner in the point manager.
                    GameManager.Singleton.PointManager.AddPoints(obj.GetOwner(), obj.GetData().Value);
                    break;
                case "row-1":
                case "row-2":
                case "row-3":
                case "row-4":
                    // The row is looked up again by id and handled in a coroutine so cards can
                    // move one at a time.
                    StartCoroutine(HandleCardEnterRow(CGManager.GetRegion(region.GetData().Id)));
                    break;
                default:
                    break;

            }

            switch (region.GetData().Name)
            {
                case "bullhead-stack":
                    UpdatePoints(region, obj);
                    break;
                case PLAYED_CARD_REGION:
                    // Tells the AI which card each player threw once the cards reach the
                    // played-card regions.
                    aiContainer.CardThrownByPlayer(obj, obj.GetOwner(), CGManager.GetRegion(REGION_ID_TABLE));
                    break;
            }
        }

        /// <summary>
        /// Subtracts the card's Value from the stack owner's score and shows the new total on that
        /// player's label.
        /// </summary>
        private void UpdatePoints(IRegion region, IRegionObject obj)
        {
            scores[region.GetData().PlayerId] -= obj.GetData().Value;
            SetLabelPoints(region.GetPlayer(), scores[region.GetData().PlayerId]);
        }

        /// <summary>
        /// Collects the single card from each player's played-card region. Players whose region is
        /// empty, because their card is already on a row or still waiting for a row choice, are
        /// skipped when First() throws and the catch ignores it.
        /// </summary>
        public List<IRegionObject> getPlayedCards()
        {
            List<IRegionObject> playedCards = new List<IRegionObject>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                List<IRegionObject> cards = this.cgManager.GetRegion(player, PLAYED_CARD_REGION).GetRegionObjectList();
                if (cards.Count > 1 || cards.Count < 0)
                {
                    Debug.LogError("not exactly one card in played card area " + player.Id());
                    foreach (IRegionObject card in cards)
                    {
                        Debug.Log(card);
                    }
                }
                try
                {
                    playedCards.Add(cards.First());
                }
                catch
                {
                    //player did not play a card, but has to choose a row
                }
            }
            return playedCards;
        }

        /// <summary>
        /// Waits the AI delay, then plays the card the AI container picks onto the table.
        /// </summary>
        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);

            IRegion reg = this.CGManager.GetRegion(REGION_ID_TABLE);
            IRegionObject card = aiContainer.GetCardToPlay(player, reg);
            this.PlayCardToRegion(card, reg);
        }

        /// <summary>
        /// Waits the AI delay, sends the AI's row through the normal request path, and deactivates
        /// everyone locally.
        /// </summary>
        private IEnumerator AutoChooseRow(CobraPlayer player, float delay)
        {
            Debug.Log("chooserow before " + delay);
            yield return new WaitForSeconds(delay);
            Debug.Log("after delay chooserow");
            string rowId = this.aiContainer.GetRowToChoose(player);
            SendRequestChooseRow(player, rowId);
            this.cgManager.DeactivateAllPlayers();
        }

        /// <summary>
        /// On the master, each arriving card deactivates its owner. When the table holds as many
        /// cards as there are players, the round moves to collecting the played cards.
        /// </summary>
        private void HandleCardEnterTable(IRegionObject card)
        {
            if (!CGManager.IsMaster) return;
            this.CGManager.DeactivatePlayer(card.GetOwner());
            List<IRegionObject> cardList = this.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            if (cardList.Count == GameManager.Singleton.CurrentRoom.Players.Count)
            {
                SendSetState(STATE_MOVE_CARDS_TO_PLAYED);
                StartCoroutine(MovePlayedCards(cardList));
            }
        }

        /// <summary>
        /// Runs one second after any deactivation and acts only in the move-to-rows phase. If
        /// played cards remain, it activates the owner of the lowest-ranked one to move it. If none
        /// remain and hands still hold cards, a new throw round starts. If hands are empty, the
        /// round ends.
        /// </summary>
        private IEnumerator cardMovedToRow()
        {
            yield return new WaitForSeconds(1);            
            switch (this.currentState)
            {
                case STATE_MOVE_CARDS_TO_ROWS:
                    List<IRegionObject> cards = getPlayedCards();
                    if (cards.Count != 0)
                    {
                        this.cgManager.ActivatePlayer(cards.OrderBy(item => item.GetData().GetPropertyAsInt("rank")).First().GetOwner(), PLAYER_ACTION_MOVE_TO_ROW, DEFAULT_ACTION_TIME);
                    }
                    else
                    {
                        int numCardsLeft = 0;
                        foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
                        {
                            numCardsLeft += this.cgManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count;
                        }
                        if (numCardsLeft > 0)
                        {
                            SendSetState(STATE_PLAY_CARDS);
                            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                            {
                                this.cgManager.DeactivatePlayer(player);
                                this.cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                            }
                        }
                        else if (numCardsLeft == 0)
                        {
                            SendRoundFinishedMessage();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Master only. After a 2 second pause, activates the owner of the played card with the
        /// lowest numeric Id, which starts the chain of row placements.
        /// </summary>
        private IEnumerator MoveCardsToRows()
        {
            if (this.CGManager.IsMaster)
            {

                yield return new WaitForSeconds(2);
                List<IRegionObject> playedCards = getPlayedCards();
                playedCards = playedCards.OrderBy(item => Int32.Parse(item.GetData().Id)).ToList();
                IRegionObject card = playedCards.First();
                cgManager.ActivatePlayer(card.GetOwner(), PLAYER_ACTION_MOVE_TO_ROW, DEFAULT_ACTION_TIME, true);
                yield return null;
            }
        }

        /// <summary>
        /// Returns the row whose last card has the highest Id still below the card's Id, or null if
        /// every row ends higher. For example, with card 23 and rows ending 10, 20, 30 and 5, the
        /// candidates differ by 13, 3 and 18, so the row ending 20 is chosen. Each row is expected
        /// to hold at least one card, because Last() is called on it.
        /// </summary>
        public IRegion GetRowForCard(IRegionObject card)
        {
            List<IRegion> rowList = this.cgManager.GetRegions().FindAll(delegate(IRegion item) { return item.GetData().Name == "row"; }).ToList();
            IRegion regionWithMINDifference = null;
            foreach (IRegion row in rowList)
            {
                if (Int32.Parse(card.GetData().Id) > Int32.Parse(row.GetRegionObjectList().Last().GetData().Id))
                {
                    if (regionWithMINDifference == null)
                    {
                        regionWithMINDifference = row;
                    }
                    else if (Int32.Parse(card.GetData().Id) - Int32.Parse(row.GetRegionObjectList().Last().GetData().Id) < Int32.Parse(card.GetData().Id) - Int32.Parse(regionWithMINDifference.GetRegionObjectList().Last().GetData().Id))
                    {
                        regionWithMINDifference = row;
                    }
                }
            }
            return regionWithMINDifference;
        }

        /// <summary>
        /// After 2 seconds, cancels held touches and stops movement so no card is mid-drag. It then
        /// moves each table card into its owner's played-card region, switches to the move-to-rows
        /// phase, and waits for the first placement.
        /// </summary>
        private IEnumerator MovePlayedCards(List<IRegionObject> cardList)
        {
            yield return new WaitForSeconds(2);
            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();

            for (int i = cardList.Count - 1; i >= 0; i--)
                cgManager.MoveCardToRegion(cardList[i], cgManager.GetRegion(cardList[i].GetOwner(), PLAYED_CARD_REGION));
            
            SendSetState(STATE_MOVE_CARDS_TO_ROWS);
            yield return StartCoroutine(MoveCardsToRows());
        }

        /// <summary>
        /// A card reaching a row in the middle of a row choice takes every older card in that row,
        /// 0.2 s apart, into the placing player's bullhead stack, then closes the choice.
        /// Otherwise, a row that has reached 6 cards gives its first five to the player who placed
        /// the sixth, leaving that card as the row's new start.
        /// </summary>
        private IEnumerator HandleCardEnterRow(IRegion row)
        {
            if (regionSelect)
            {
                this.SendHideRowSelectUI();
                IRegionObject lastCard = row.GetRegionObjectList().Last();
                List<IRegionObject> cardsToRemove = row.GetRegionObjectList().Take(row.GetRegionObjectList().Count - 1).ToList();

                foreach (IRegionObject card in cardsToRemove)
                {
                    cgManager.MoveCardToRegion(card, cgManager.GetRegion(lastCard.GetOwner(), "bullhead-stack"));
                    yield return new WaitForSeconds(0.2f);
                }
                this.cardWithoutRow = null;
                this.regionSelect = false;
            }
            else if (row.GetRegionObjectList().Count == 6)
            {
                IRegionObject lastCard = row.GetRegionObjectList().Last();
                List<IRegionObject> cardsToRemove = row.GetRegionObjectList().Take(5).ToList();

                foreach (IRegionObject card in cardsToRemove)
                {
                    cgManager.MoveCardToRegion(card, cgManager.GetRegion(lastCard.GetOwner(), "bullhead-stack"));
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        /// <summary>
        /// After 2 seconds, cancels held touches, stops movement, and moves every listed card into
        /// toRegion in list order.
        /// </summary>
        private IEnumerator Discard(List<IRegionObject> cardList, IRegion toRegion)
        {
            yield return new WaitForSeconds(2);
            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();

            for (int i = 0; i < cardList.Count; i++)
                    cgManager.MoveCardToRegion(cardList[i], toRegion);
            yield return null;
        }
    }
}
