/*
 * Runs one client's side of a networked Big Two card game on a shared card-table framework: it
 * deals the hands, tracks the cards placed on the table each turn, and keeps pass, turn and round
 * state. Every client sends requests as room messages. Only the master checks them and broadcasts
 * Pass, End turn or Invalid turn, and each client then applies that result to its own copies of
 * the current attempt, the last trick and the pass flags. The master also drives AI and quick-play
 * seats through coroutines, and it activates the next player after each resolved pass, trick or
 * round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.Region;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.Game.BigTwo
{
    public class BigTwoGame : ClassicGame
    {
        #region FIELDS
        #region STATIC FIELDS

        #region STATIC FIELDS (Room Commands)

        /// <summary>
        /// Key under which every room message of this game stores its command name;
        /// HandleOnRoomMessage switches on the value read back from it.
        /// </summary>
        public const string RoomCmd = "cmd";

        /// <summary>
        /// Request commands are sent by any client and only acted on by the master; the plain
        /// commands are the master's broadcast answers, which every client applies.
        /// </summary>
        public const string RoomCmdRequestPass = "RequestPass";
        public const string RoomCmdPass = "Pass";

        public const string RoomCmdRequestEndTurn = "RequestEndTurn";
        public const string RoomCmdEndTurn = "End turn";
        public const string RoomCmdInvalidTurn = "Invalid turn";

        #endregion

        /// <summary>
        /// Action passed to ActivatePlayer for the opening turn, when the player must lead with the
        /// three of diamonds; handled beside the base PLAYER_ACTION_THROW_CARD.
        /// </summary>
        const string PLAYER_ACTION_DIAMOND_THREE = "play_diamond_three";

        /// <summary>
        /// QuickChat message keys shown over a player's avatar when they pass, end a round or have
        /// a turn rejected.
        /// </summary>
        const string BIG_TWO_PASS = "game.bigtwo.pass";
        const string BIG_TWO_END_ROUND = "game.bigtwo.endround";
        const string BIG_TWO_INVALID_TURN = "game.bigtwo.invalidturn";

        #endregion

        #region NON-STATIC FIELDS

        #region NON-STATIC FIELDS (Additional game objects)

        /// <summary>
        /// Scene buttons; the pass button is shown while nothing is placed on the table, and
        /// AdjustCards swaps it for the done button once the local active player drops a first
        /// card.
        /// </summary>
        public GameObject passButton;
        public GameObject doneButton;

        #endregion

        protected BigTwoStateUtil gameStateUtil;
        protected BigTwoAIContainer aiContainer;

        #region NON-STATIC FIELDS (Called cards)

        /// <summary>
        /// Set on every client when the diamond-three action is activated and cleared on every
        /// client when an End turn message arrives, so it is true only for the opening play.
        /// </summary>
        bool isFirstTurn = false;

        /// <summary>
        /// Filled in after the deal; CalculateScores uses them to override normal hand-size scoring
        /// with 0 for the holder and 39 for everyone else.
        /// </summary>
        bool playerHasDragon = false;
        CobraPlayer playerWithDragon = null;

        /// <summary>
        /// AI cards chosen for the current throw, held while they are moved to the table;
        /// DetermineAIHandling reads its count to choose the wasBot branch of FindOtherCardsToPlay.
        /// </summary>
        List<IRegionObject> cardsToBeThrown = new List<IRegionObject>();

        #endregion

        #region NON-STATIC FIELDS (Cards played by player)

        /// <summary>
        /// Cards placed on the table this turn but not yet confirmed; AdjustCards adds and removes
        /// entries as cards enter the table or return to the owner's hand.
        /// </summary>
        List<IRegionObject> cardsPlayedByPlayer = new List<IRegionObject>();
        /// <summary>
        /// Trick the next play must beat. An empty list means a free lead, which HandleEndRound
        /// restores and which AdjustCards treats as any combination being allowed.
        /// </summary>
        List<IRegionObject> lastPlayedTrick = new List<IRegionObject>();

        #endregion

        /// <summary>
        /// Pass flag per player, keyed by player Id; created in HandleOnDealFinished and cleared by
        /// ResetPasses whenever a trick is accepted or a round ends.
        /// </summary>
        Dictionary<int, bool> PlayerPassed { get; set; }

        /// <summary>
        /// Counts the true flags. With four players, for example, HandlePass ends the round only
        /// when this reaches 4.
        /// </summary>
        public int Passes
        {
            get
            {
                int amount = 0;
                foreach (bool pass in PlayerPassed.Values.ToList())
                {
                    amount += (!pass ? 0 : 1);
                }

                return amount;
            }
        }

        /// <summary>
        /// Round counter written into the game-state log with each accepted trick; HandleEndRound
        /// increments it.
        /// </summary>
        int trick = 0;

        /// <summary>
        /// True while HandleEndRound moves the table to the discard pile, so
        /// HandleOnCardEnterRegion skips AdjustCards for card-enter events raised in that window.
        /// </summary>
        bool discarding = false;

        #endregion
        #endregion

        #region METHODS
        #region STATIC FIELDS

        /// <summary>
        /// Returns the field built in Awake, so the base game sees the Big Two specific state
        /// logger and AI container.
        /// </summary>
        public override GameStateUtil GameStateUtil
        {
            get { return gameStateUtil; }
        }

        public override IAIContainer AIContainer
        {
            get { return aiContainer; }
        }

        public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // A new generator is built on each read; the scores are shown sorted with no
                // teams.
                return new BaseGame.ScoreScreenInfoGeneraterSortedNoTeams(false);
            }
        }

        #endregion

        #region NON-STATIC FIELDS

        /// <summary>
        /// base.Awake runs first, then the layout and deck paths are set and the state logger and
        /// AI container are created before any later layout or deal step uses them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            gameDataPath = "GameConfig/Layout/BigTwo";
            deckDataPath = "GameConfig/DeckData/BigTwo_data";
            gameStateUtil = new BigTwoStateUtil("1.0");
            // The logger records the start of the game with the first player in the room list.
            gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
            aiContainer = new BigTwoAIContainer(this);
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
            // Both buttons stay hidden until a player is activated with an action.
            passButton.SetActive(false);
            doneButton.SetActive(false);

            // Hand sort order: spades, hearts, clubs, diamonds for suits, and rank 2 first, then
            // 1, then 13 down to 3.
            CCGManager.SuitSortIndex = new List<SUIT>() { SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS };
            CCGManager.RankSortIndex = new List<int>() { 2, 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3 };
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();
        }
        #region LOGIC

        /// <summary>
        /// Seats each player relative to the local player, so the local player's regions are always
        /// those of table index 0.
        /// </summary>
        protected override void AssignPlayersToRegions()
        {
            int myPlayerId = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);


            // tableIndex = (current + count - mine) % count; with four players and the local
            // player at index 2, players 2, 3, 0 and 1 land on tables 0, 1, 2 and 3.
            for (int currentPlayer = 0; currentPlayer < GameManager.Singleton.CurrentRoom.Players.Count; currentPlayer++)
            {
                //Every player gets assigned to his own table
                int tableIndex = (currentPlayer + GameManager.Singleton.CurrentRoom.Players.Count - myPlayerId) %
                                 GameManager.Singleton.CurrentRoom.Players.Count;
                foreach (IRegion region in cgManager.GetRegionsByPlayerId(tableIndex))
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[currentPlayer]);
                }
            }
        }

        /// <summary>
        /// Uses the same rotation as AssignPlayersToRegions; seats with no avatar entry are
        /// skipped.
        /// </summary>
        protected override void AssignPlayersToAvatars()
        {
            int myPlayerId = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int currentPlayer = 0; currentPlayer < GameManager.Singleton.CurrentRoom.Players.Count; currentPlayer++)
            {
                //Every player gets assigned to his own table
                int tableIndex = (currentPlayer + GameManager.Singleton.CurrentRoom.Players.Count - myPlayerId) %
                                 GameManager.Singleton.CurrentRoom.Players.Count;
                if (avatars.ContainsKey(tableIndex))
                {
                    avatars[tableIndex].SetPlayer(GameManager.Singleton.CurrentRoom.Players[currentPlayer]);
                }
            }
        }

        protected override void StartGame()
        {
            // Random.Range with int arguments excludes the upper bound, so the dealer is picked
            // from room indices 0 to 3.
            int randomPlayer = Random.Range(0, 4);
            cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[randomPlayer];
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        /// <summary>
        /// Builds the hand region Ids in room-player order and deals the start region into them
        /// with the delays between regions and between cards.
        /// </summary>
        protected override void StartDealingCards()
        {
            List<string> handRegionIds = new List<string>();
            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                handRegionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
            }
            cgManager.Deal(startRegion, 1, new[] { 4, 5, 4 }, handRegionIds.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        /// <summary>
        /// Runs once the deal ends. It resets the pass flags, sorts every hand, checks each hand
        /// for a dragon and builds that player's AI combinations, then logs the player info and
        /// looks for the holder of the three of diamonds.
        /// </summary>
        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);

            // A fresh dictionary is created on each deal, so no pass flags carry over from a
            // previous game.
            PlayerPassed = new Dictionary<int, bool>();

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                cgManager.GetRegion(player, REGION_NAME_HAND).SetSort("rank_suit");
            }

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                PlayerPassed.Add(player.Id(), false);
                // A dragon hand sets playerHasDragon and stores that player as playerWithDragon,
                // and that value decides scoring.
                if (BigTwoUtil.IsDragon(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()))
                {
                    playerHasDragon = true;

                    if (playerWithDragon != null && BigTwoUtil.IsCardHigher(BigTwoUtil.GetHighestCard(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()),
                                                    BigTwoUtil.GetHighestCard(cgManager.GetRegion(playerWithDragon, REGION_NAME_HAND).GetRegionObjectList())))
                    {
                        playerWithDragon = player;
                    }
                    playerWithDragon = player;
                }
                aiContainer.MakeCombinations(player, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            }

            // A dragon ends the round straight away; CalculateScores then scores 0 for the holder
            // and 39 for the rest.
            if (playerWithDragon != null)
            {
                SendRoundFinishedMessage();
            }

            gameStateUtil.SetPlayerInfo(cgManager, true);
            DetermineFirstPlayer();
        }

        /// <summary>
        /// Finishes an interrupted deal at once: it marks the deal as done, gathers all cards back
        /// into the deck, then instantly deals them to the same hand regions with the same pattern
        /// as StartDealingCards.
        /// </summary>
        protected override void CompleteDealIfNeeded()
        {
            if (!dealIsFinished)
            {
                dealIsFinished = true;

                ReturnAllCardsToDeck();

                List<string> handRegionIds = new List<string>();
                foreach (var player in GameManager.Singleton.CurrentRoom.Players)
                {
                    handRegionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
                }
                cgManager.InstantDeal(REGION_ID_DECK, 1, new[] { 4, 5, 4 }, handRegionIds.ToArray());
            }
        }

        /// <summary>
        /// Cards may go into the mover's own hand only if they were placed on the table this turn
        /// and belong to that player, which lets a player take back a card they are still deciding
        /// on. Moves into any other region are allowed here; the trick itself is checked on
        /// RequestEndTurn.
        /// </summary>
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            if (region.Equals(cgManager.GetRegion(player, REGION_NAME_HAND)))
            {
                if (cardsPlayedByPlayer.Contains(card) && card.GetOwner() == player)
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each card that enters a region after the deal, outside a discard, updates the
        /// played-card list and the local card highlighting through AdjustCards.
        /// </summary>
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);

            CobraPlayer player = card.GetOwner();
            string regionId = region.GetData().Id;

            if (dealIsFinished && !discarding)
            {
                AdjustCards(player, card, regionId, true);
            }
        }

        /// <summary>
        /// Runs only on the master and picks the next automatic step from the current state: find
        /// the first player when none is active, finish or confirm cards already on the table, or
        /// start an AI action for an empty table.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (cgManager.IsMaster) //server
            {
                if (cgManager.ActivePlayer == null)
                {
                    DetermineFirstPlayer();
                    //server determines first player
                }
                else if (cardsPlayedByPlayer.Count > 0)
                {
                    // The list is refreshed from the table region, so the master checks what is
                    // actually lying there rather than only the cards its own enter events
                    // recorded.
                    cardsPlayedByPlayer = new List<IRegionObject>(cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList());

                    if(!BigTwoUtil.CheckIfTrickIsValid(lastPlayedTrick, cardsPlayedByPlayer))
                    {
                        // An invalid table set is completed or replaced; a non-empty
                        // cardsToBeThrown means an AI throw was still in progress.
                        StartCoroutine(FindOtherCardsToPlay(cardsToBeThrown.Count != 0));
                    }
                    else
                    {
                        SendRequestEndTurn(cgManager.ActivePlayer);
                    }
                }
                else if (cardsPlayedByPlayer.Count == 0)
                {
                    if (isFirstTurn)
                    {
                        // The avatar's remaining turn time becomes the wait before a quick-play
                        // human seat is played automatically; AI seats get a random delay in
                        // ActivateAIHandling.
                        float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                        ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_DIAMOND_THREE, time);
                    }
                    else
                    {
                        float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                        ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, time);
                    }
                }
            }
        }

        /// <summary>
        /// On the master, starts the coroutine for AI seats, and for human seats when the game is
        /// in quick play. An AI waits a random delay based on its hand size; a human waits the
        /// given time, so their turn is played only after their own time has run out.
        /// </summary>
        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if(!cgManager.IsMaster)
            {
                return;
            }

            float delay = time;
            if (player.IsAI())
            {
                delay = GetRandomDelay(player, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count);
            }

            if(player.IsAI() || QuickPlay())
            {
                switch (action)
                {
                    case PLAYER_ACTION_THROW_CARD:
                        {
                            StartPlayerCoroutine(player, ThrowCardOrPass(player, delay));
                            break;
                        }
                    case PLAYER_ACTION_DIAMOND_THREE:
                        {
                            StartPlayerCoroutine(player, AutoPlayDiamondThree(player, delay));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Runs on every client when a player is activated. Only the local player gets card input,
        /// while isFirstTurn is set everywhere so the master's RequestEndTurn check and AdjustCards
        /// agree on the diamond-three rule.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);
            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    {
                        if(player.IsMe())
                        {
                            EnableCardPlaying(player);
                        }
                        break;
                    }
                case PLAYER_ACTION_DIAMOND_THREE:
                    {
                        isFirstTurn = true;
                        if(player.IsMe())
                        {
                            OnMustPlayDiamondThree(player, time);
                        } 
                        break;
                    }
            }
        }

        #region MESSAGES
        /// <summary>
        /// Sent by the player who wants to pass, through the OnPass button or the AI coroutine; the
        /// master answers with HandleRequestPass.
        /// </summary>
        void SendRequestPass(CobraPlayer player)
        {
            CobraObject msg = new CobraObject();
            msg.Put(RoomCmd, RoomCmdRequestPass);
            msg.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(msg, true);
        }

        /// <summary>
        /// Master side: broadcasts the confirmed pass so every client, the master included, runs
        /// HandlePass.
        /// </summary>
        void HandleRequestPass(CobraPlayer player)
        {
            CobraObject msg = new CobraObject();
            msg.Put(RoomCmd, RoomCmdPass);
            msg.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(msg, true);
        }

        /// <summary>
        /// Asks the master to check the cards now on the table as this player's trick.
        /// </summary>
        void SendRequestEndTurn(CobraPlayer player)
        {
            CobraObject msg = new CobraObject();
            msg.Put(RoomCmd, RoomCmdRequestEndTurn);
            msg.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(msg, true);
        }

        /// <summary>
        /// Master side: broadcasts that the trick was accepted, so every client runs HandleEndTurn.
        /// </summary>
        void HandleRequestEndTurn(CobraPlayer player)
        {
            CobraObject msg = new CobraObject();
            msg.Put(RoomCmd, RoomCmdEndTurn);
            msg.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(msg, true);
        }

        /// <summary>
        /// Rejections are broadcast only for the active player; a request naming anyone else is
        /// ignored.
        /// </summary>
        void HandleInvalidTurn(CobraPlayer player)
        {
            if (player == cgManager.ActivePlayer)
            {
                CobraObject msg = new CobraObject();
                msg.Put(RoomCmd, RoomCmdInvalidTurn);
                msg.Put("player", player.ToCobraObject());
                cgManager.SendRoomMessage(msg, true);
            }
        }

        /// <summary>
        /// Dispatches this game's room commands after the base handling. Request commands are
        /// checked only on the master, while Pass, End turn and Invalid turn are applied on every
        /// client in the order they arrive.
        /// </summary>
        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);

            string cmd = data.GetString(RoomCmd);
            switch (cmd)
            {
                case RoomCmdRequestPass:
                    {
                        if (cgManager.IsMaster)
                        {
                            CobraPlayer requestPassPlayer = GetPlayerRefFromCobraObject(data, "player");
                            // The request is honoured when it came from the local (master) client
                            // or from the player it names.
                            if (IsSentByPlayerOrMaster(player, requestPassPlayer))
                            {
                                HandleRequestPass(requestPassPlayer);
                            }
                        }
                        break;
                    }
                case RoomCmdPass:
                    {
                        CobraPlayer passPlayer = GetPlayerRefFromCobraObject(data, "player");
                        HandlePass(passPlayer);
                        break;
                    }
                case RoomCmdRequestEndTurn:
                    {
                        if(cgManager.IsMaster)
                        {
                            CobraPlayer requestEndTurnPlayer = GetPlayerRefFromCobraObject(data, "player");
                            if (!IsSentByPlayerOrMaster(player, requestEndTurnPlayer))
                            {
                                break;
                            }
                            // On the first turn the set must include the three of diamonds, or the
                            // turn is rejected before the trick is checked at all.
                            KeyValuePair<SUIT, int> diamondThree = new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3);
                            List<ClassicCard> cardsPlayedList = BigTwoUtil.ClassicConvertList(cardsPlayedByPlayer);
                            if (isFirstTurn && !cardsPlayedList.Exists(card => card.Rank == diamondThree.Value && card.Suit == diamondThree.Key))
                            {
                                HandleInvalidTurn(requestEndTurnPlayer);
                                break;
                            }

                            // An empty hand combined with a valid trick means the player has gone
                            // out: the played cards are turned face up and the round-finished
                            // message is sent instead of an End turn.
                            if (cgManager.GetRegion(requestEndTurnPlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0 &&
                                    BigTwoUtil.CheckIfTrickIsValid(lastPlayedTrick, cardsPlayedByPlayer))
                            {
                                foreach (IRegionObject playerCard in cardsPlayedByPlayer)
                                {
                                    playerCard.FaceUp();
                                }
                                SendRoundFinishedMessage();
                            }
                            else if(BigTwoUtil.CheckIfTrickIsValid(lastPlayedTrick, cardsPlayedByPlayer))
                            {
                                HandleRequestEndTurn(requestEndTurnPlayer);
                            }
                            else
                            {
                                HandleInvalidTurn(requestEndTurnPlayer);

                                // player is the sender here, so the local buttons are reset only
                                // when the master is itself the active player and made the
                                // request; pass is offered only when there is a trick to pass on.
                                if(cgManager.ActivePlayer.IsMe() && player.IsMe())
                                {
                                    if (lastPlayedTrick.Count != 0)
                                    {
                                        passButton.SetActive(true);
                                        doneButton.SetActive(false);
                                    }
                                    else
                                    {
                                        passButton.SetActive(false);
                                        doneButton.SetActive(false);
                                    }
                                }
                            }
                        }
 
                        break;
                    }
                case RoomCmdEndTurn:
                    {
                        // Cleared before HandleEndTurn, so the opening-turn rule stops once the
                        // first accepted trick is applied on each client.
                        isFirstTurn = false;
                        CobraPlayer endTurnPlayer = GetPlayerRefFromCobraObject(data, "player");
                        HandleEndTurn(endTurnPlayer);
                        break;
                    }
                case RoomCmdInvalidTurn:
                    {
                        CobraPlayer invalidPlayer = GetPlayerRefFromCobraObject(data, "player");
                        QuickChat.Instance.Say(invalidPlayer, false, BIG_TWO_INVALID_TURN);
                        // Every client moves the rejected cards back and clears its own list, so
                        // all copies of the current attempt become empty again.
                        ReturnCardsToHand(invalidPlayer, cardsPlayedByPlayer);
                        cardsPlayedByPlayer.Clear();

                        if(invalidPlayer.IsMe() && cgManager.ActivePlayer.IsMe())
                        {
                            // Calling with cardOnTable false disables the hand and enables only
                            // the cards that may still be played.
                            AdjustCards(invalidPlayer, null, null, false);
                            if (isFirstTurn)
                            {
                                passButton.gameObject.SetActive(false);
                                doneButton.gameObject.SetActive(false);
                            }
                            else if (lastPlayedTrick.Count != 0)
                            {
                                passButton.SetActive(true);
                                doneButton.SetActive(false);
                            }
                            else
                            {
                                passButton.SetActive(false);
                                doneButton.SetActive(false);
                            }
                        }
   
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Checks that the sender may act for the requested player; either player missing means the
        /// request is refused.
        /// </summary>
        private bool IsSentByPlayerOrMaster(CobraPlayer sender, CobraPlayer requestedPlayer)
        {
            if (sender == null || requestedPlayer == null)
            {
                return false;
            }
            return sender.IsMe() || sender.Id() == requestedPlayer.Id();
        }

        /// <summary>
        /// Applied on every client once the master confirms a pass. It marks the flag and rebuilds
        /// the passer's AI 5-card combinations. It then ends the round once more flags are set than
        /// there are players minus one, and otherwise logs the pass and lets the master activate
        /// the next player.
        /// </summary>
        void HandlePass(CobraPlayer player)
        {
            Log(cgManager.ActivePlayer.Name() + " is passing.");
            Avatar avatar = GetAvatar(player);
            float time = avatar.DefaultDisplayTime;
            // The display time is changed and restored straight away, so the avatar keeps its
            // previous value.
            avatar.DefaultDisplayTime = 2f;
            avatar.DefaultDisplayTime = time;

            PlayerPassed[player.Id()] = true;
            aiContainer.Make5CardCombinations(player, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());

            if (player.IsMe())
            {
                DisableUI(player);
                TurnCardsWhite(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            }

            if(Passes > GameManager.Singleton.CurrentRoom.Players.Count - 1)
            {
                QuickChat.Instance.Say(player, false, BIG_TWO_END_ROUND);
                HandleEndRound(player);
            }
            else
            {
                QuickChat.Instance.Say(player, false, BIG_TWO_PASS);
                // The passer's attempt is cleared, but lastPlayedTrick is kept, so the next player
                // must still beat it.
                cardsPlayedByPlayer.Clear();

                gameStateUtil.AddPassOnTurnNode(player);

                if (cgManager.IsMaster)
                {
                    CobraPlayer playerWhoIsNext = GetNextPlayer(player);
                    cgManager.ActivatePlayer(playerWhoIsNext, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        /// <summary>
        /// Applied on every client once the master accepts a trick. The played cards become the new
        /// trick to beat and all pass flags are reset, so only passes made after this play count
        /// toward ending the round.
        /// </summary>
        void HandleEndTurn(CobraPlayer player)
        {
            lastPlayedTrick.Clear();
            // ToList makes a new list, so clearing cardsPlayedByPlayer next does not empty the
            // stored trick.
            lastPlayedTrick = cardsPlayedByPlayer.ToList();

            cardsPlayedByPlayer.Clear();
            ResetPasses();
            aiContainer.Make5CardCombinations(player, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());

            if (player.IsMe())
            {
                DisableUI(cgManager.ActivePlayer);
                TurnCardsWhite(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            }

            foreach (IRegionObject card in lastPlayedTrick)
            {
                card.FaceUp();
            }

            Log("Is highest trick: " + IsHighestTrick(player));
            // A trick the AI container judges unbeatable ends the round after a short pause; the
            // AI bookkeeping and the turn advance are then left to HandleEndRound.
            if (IsHighestTrick(player))
            {
                Log("Is highest trick now: " + IsHighestTrick(player));
                StartCoroutine(HandleEndRoundEarly(player));
            }
            else
            {
                aiContainer.RemoveFromDeck(lastPlayedTrick);
                aiContainer.RemoveCombinations(cgManager.ActivePlayer, lastPlayedTrick);

                gameStateUtil.AddCardsNode(lastPlayedTrick, trick, player);

                if (cgManager.IsMaster)
                {
                    CobraPlayer playerWhoIsNext = GetNextPlayer(player);
                    cgManager.ActivatePlayer(playerWhoIsNext, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
                }
            }
        }

        /// <summary>
        /// The 1.5 second wait keeps the unbeatable trick visible before the table is cleared.
        /// </summary>
        IEnumerator HandleEndRoundEarly(CobraPlayer player)
        {

            yield return new WaitForSeconds(1.5f);

            QuickChat.Instance.Say(player, false, BIG_TWO_END_ROUND);
            HandleEndRound(player);
        }

        /// <summary>
        /// Closes a round: moves every card on the table to the discard pile, updates the AI's view
        /// of the cards, hides all icons and clears the trick, the attempt and the passes. The
        /// given player then leads the next round with a free play: from HandlePass that is the
        /// player whose pass completed the count, and from HandleEndRoundEarly the player whose
        /// trick could not be beaten.
        /// </summary>
        void HandleEndRound(CobraPlayer player)
        {
            // The number of objects on the table is passed as the deal count, so the whole table
            // goes to the discard pile.
            int tableStacks = CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count;

            discarding = true;
            cgManager.Deal(REGION_ID_TABLE, tableStacks, new[] { 1 }, new[] { REGION_NAME_DISCARD_PILE }, DELAY_BETWEEN_EACH_DEALT_REGION, 0.005f, true, false, false);
            discarding = false;

            aiContainer.RemoveCombinations(cgManager.ActivePlayer, lastPlayedTrick);
            aiContainer.RemoveFromDeck(lastPlayedTrick);

            foreach (CobraPlayer otherPlayer in GameManager.Singleton.CurrentRoom.Players)
            {
                HideIcon(otherPlayer);
            }

            lastPlayedTrick.Clear();
            cardsPlayedByPlayer.Clear();
            ResetPasses();

            // The counter goes up before AddTrickNode, so the next round's card nodes carry the
            // new round number.
            trick++;
            gameStateUtil.AddTrickNode(player);

            if (cgManager.IsMaster)
            {
                cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, true);
            }
        }

        #region COROUTINES

        /// <summary>
        /// Master-side AI turn. After the delay it confirms any valid set that is already on the
        /// table. Otherwise it returns those cards to the hand and asks the AI container for a play
        /// that beats lastPlayedTrick. An empty answer becomes a pass request, and any other answer
        /// is moved to the table and submitted.
        /// </summary>
        IEnumerator ThrowCardOrPass(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            bool moveWasAlreadyValid = false;
            if (cardsPlayedByPlayer.Count > 0) //AI already found one or more cards to play
            {
                if (BigTwoUtil.CheckIfTrickIsValid(lastPlayedTrick, cardsPlayedByPlayer))
                {
                    moveWasAlreadyValid = true;
                    SendRequestEndTurn(player);
                }
                else //returns all cards to hand when the combination is invalid
                {
                    ReturnCardsToHand(player, cardsPlayedByPlayer);
                    cardsPlayedByPlayer.Clear();
                }
            }

            if(!moveWasAlreadyValid)
            {
                List<IRegionObject> cardsToPlay = aiContainer.GetCardsToPlayForPlayer(player, lastPlayedTrick, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(), isFirstTurn);
                if (cardsToPlay.Count == 0)
                {
                    SendRequestPass(player);
                }
                else
                {
                    // A copy is kept while the cards move, so DetermineAIHandling can tell that an
                    // AI throw is in progress.
                    cardsToBeThrown = new List<IRegionObject>(cardsToPlay);

                    foreach (IRegionObject card in cardsToPlay)
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                    }

                    cardsToBeThrown.Clear();

                    SendRequestEndTurn(player);
                }
            }
        }

        /// <summary>
        /// Opening AI play: the AI chooses with isFirstTurn true and its cards are moved to the
        /// table 0.8 seconds apart before the end-turn request is sent.
        /// </summary>
        IEnumerator AutoPlayDiamondThree(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            List<IRegionObject> playableCards = aiContainer.GetCardsToPlayForPlayer(player, lastPlayedTrick, cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(), isFirstTurn);
            cardsToBeThrown = new List<IRegionObject>(playableCards);

            foreach (IRegionObject card in playableCards)
            {
                PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                yield return new WaitForSeconds(0.8f);
            }

            cardsToBeThrown.Clear();

            SendRequestEndTurn(player);
        }

        /// <summary>
        /// Local-only prompt for the opening play. Passing is hidden, the table accepts drops, and
        /// every card in the hand except the three of diamonds is disabled. The delay argument is
        /// not read.
        /// </summary>
        void OnMustPlayDiamondThree(CobraPlayer player, float delay) {

            if (player.IsMe())
            {
                passButton.SetActive(false);

                List<IRegionObject> cards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
                // All cards are enabled first, so cards disabled by an earlier call cannot stay
                // disabled, and then everything but the one required card is disabled again.
                EnableCards(cards);

                foreach (IRegionObject card in cards)
                {
                    if(((ClassicCard)card.GetData()).Rank != 3 || ((ClassicCard)card.GetData()).Suit != SUIT.DIAMONDS) {
                        DisableCard(card);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each player's points for the round, then logs them as strings and closes the
        /// game-state log.
        /// </summary>
        protected override void CalculateScores()
        {
            int amount;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (playerHasDragon)
                {
                    if (playerWithDragon == player)
                    {
                        amount = 0;
                    }
                    else
                    {
                        amount = 39;
                    }
                }
                else
                {
                    int cardSize = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;

                    // Remaining cards decide the points: up to 8 cards count once, 9 to 12 cards
                    // count double, and a full hand of 13 scores 39. For example, 5 cards give 5
                    // points, 10 cards give 20 and 13 cards give 39.
                    if (cardSize < 9)
                    {
                        amount = cardSize;
                    }
                    else if (cardSize < 13)
                    {
                        amount = cardSize * 2;
                    }
                    else
                    {
                        amount = 39;
                    }
                }

                GameManager.Singleton.PointManager.SetPoints(player, amount);
            }

            {
                Dictionary<CobraPlayer, string> pointsStrings = new Dictionary<CobraPlayer, string>();

                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    pointsStrings.Add(player, GameManager.Singleton.PointManager.GetPoints(player) + string.Empty);
                }

                gameStateUtil.GameEnded(pointsStrings);
                Debug.Log(gameStateUtil.ToString());
            }
        }

        /// <summary>
        /// The local player gains the current game only when they finished with 0 points.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            if(GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) == 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        public override int GetGameEntryDataValue1(CobraPlayer player)
        {
            return GameManager.Singleton.PointManager.GetPointsLastRound(player);
        }

        /// <summary>
        /// The player with 0 points receives the sum of everyone's points from the last round;
        /// everyone else receives minus their own points. For example, with rounds of 0, 5, 20 and
        /// 39, the winner gets 64 and the player on 20 gets -20.
        /// </summary>
        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            if (GameManager.Singleton.PointManager.GetPointsLastRound(player) == 0)
            {
                int amountGained = 0;
                foreach (CobraPlayer g_player in GameManager.Singleton.CurrentRoom.Players)
                {
                    amountGained += GameManager.Singleton.PointManager.GetPointsLastRound(g_player);
                }
                return amountGained;
            }
            else
            {
                return -GameManager.Singleton.PointManager.GetPointsLastRound(player);
            }
        }

        // Any card of the hand may be picked into a combination; the combination itself is
        // checked when the trick is played.
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // A new list is returned, so the caller can change it without altering the hand
            // region's own list.
            return new List<IRegionObject>(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
        }

        #endregion

        /// <summary>
        /// Pass button handler: the local UI is disabled straight away while the request goes to
        /// the master.
        /// </summary>
        private void OnPass()
        {
            if (cgManager.ActivePlayer.IsMe())
            {
                DisableUI(cgManager.Me);
            }
            
            SendRequestPass(cgManager.Me);
        }

        /// <summary>
        /// Done button handler: asks the master to check the cards the local player has placed on
        /// the table.
        /// </summary>
        private void OnFinish()
        {
            CobraPlayer finisher = cgManager.Me;
            SendRequestEndTurn(finisher);
        }

        #region UNITY METHODS

        private void Log(string msg)
        {
            DebugConsole.Log(msg);
        }
        #endregion

        #region UTILS

        void DisableCards(List<IRegionObject> cards)
        {
            foreach (var card in cards)
            {
                DisableCard(card);
            }
        }

        void EnableCards(List<IRegionObject> cards)
        {
            foreach (var card in cards)
            {
                EnableCard(card);
            }
        }

        void TurnCardsWhite(List<IRegionObject> cards)
        {
            foreach (var card in cards)
            {
                card.SetFrontColor(Color.white);
            }
        }

        /// <summary>
        /// Ends local input: the table stops accepting drops, the hand is enabled again so no card
        /// stays greyed out, and both buttons are hidden.
        /// </summary>
        void DisableUI(CobraPlayer player)
        {
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
            EnableCards(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            passButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns a float picked at random between min and max.
        /// </summary>
        public float GetRandomDelay(float min, float max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// Adding count - 1 and taking the remainder selects the previous index in the room list.
        /// With four players, index 0 is followed by 3 and index 2 by 1.
        /// </summary>
        private CobraPlayer GetNextPlayer(CobraPlayer currentPlayer)
        {
            var activePlayerId = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(currentPlayer.Id()));
            activePlayerId += GameManager.Singleton.CurrentRoom.Players.Count - 1; //playerindex - 1

            var playerWhoIsNext = GameManager.Singleton.CurrentRoom.Players[activePlayerId % GameManager.Singleton.CurrentRoom.Players.Count];
            return playerWhoIsNext;
        }

        /// <summary>
        /// Starts a local turn: the playable cards are highlighted first, then the table accepts
        /// drops and only passing is offered until a card is placed.
        /// </summary>
        void EnableCardPlaying(CobraPlayer player)
        {
            AdjustCards(player, null, null, false);
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;

            passButton.SetActive(true);
            doneButton.SetActive(false);
        }

        /// <summary>
        /// Asks the AI container whether the trick just played cannot be beaten. Only singles,
        /// pairs and three of a kinds are checked; 5-card and other sizes return false and never
        /// end a round early.
        /// </summary>
        bool IsHighestTrick(CobraPlayer player)
        {
            switch (lastPlayedTrick.Count)
            {
                case 1:
                    return aiContainer.IsHighestCard(player, lastPlayedTrick[0]);
                case 2:
                    return aiContainer.IsHighestPair(player, lastPlayedTrick);
                case 3:
                    return aiContainer.IsHighestThreeOfAKind(player, lastPlayedTrick);
            }

            return false;
        }

        /// <summary>
        /// Keeps cardsPlayedByPlayer and the local highlighting in line with the table. With
        /// cardOnTable true it handles one card entering a region: it records or unrecords the
        /// card, then for the local active player narrows the enabled cards to those that can still
        /// complete a legal play. With cardOnTable false it sets the starting highlight for a fresh
        /// turn.
        /// </summary>
        void AdjustCards(CobraPlayer player, IRegionObject card, string regionId, bool cardOnTable)
        {
            if (cardOnTable) 
            {
                // The hand read here belongs to the active player, not necessarily the card's
                // owner.
                List<IRegionObject> playerDeck = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();

                if (regionId.Equals(REGION_ID_TABLE))
                {
                    // The first card dropped by the local active player swaps the pass button for
                    // the done button.
                    if(player.IsMe() && cgManager.ActivePlayer.IsMe() && cardsPlayedByPlayer.Count == 0)
                    {
                        passButton.SetActive(false);
                        doneButton.SetActive(true);
                    }

                    cardsPlayedByPlayer.Add(card);
                    card.SetFrontColor(Color.white);
                }
                else if (cgManager.GetRegion(regionId).GetPlayer() != null &&
                    cgManager.GetRegion(regionId).GetPlayer() == player &&
                    cgManager.GetRegion(regionId).Equals(cgManager.GetRegion(player, REGION_NAME_HAND)))
                {
                    // A card taken back from the table into its owner's hand is no longer part of
                    // the attempt.
                    if(cardsPlayedByPlayer.Contains(card)) {
                        cardsPlayedByPlayer.Remove(card);
                    }
                    Log("De speler " + player.Name() + " neemt de kaart " + ((ClassicCard)card.GetData()).Rank + " of " + ((ClassicCard)card.GetData()).Suit + " terug in zijn hand");
                }

                if(player.IsMe() && cgManager.ActivePlayer.IsMe())
                {
                    if (isFirstTurn)
                    {
                        // On the opening turn the hand stays limited to the three of diamonds
                        // until it is placed; after that only cards from combinations containing
                        // it are enabled.
                        if (cardsPlayedByPlayer.Count == 0)
                        {
                            doneButton.SetActive(false);
                            OnMustPlayDiamondThree(player, DEFAULT_ACTION_TIME);
                        }
                        if(cardsPlayedByPlayer.Count >= 1)
                        {
                            KeyValuePair<SUIT, int> diamondThree = new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3);
                            if (!cardsPlayedByPlayer.Exists(c => ((ClassicCard)c.GetData()).Rank == diamondThree.Value && ((ClassicCard)c.GetData()).Suit == diamondThree.Key))
                            {
                                OnMustPlayDiamondThree(player, DEFAULT_ACTION_TIME);
                            }
                            else
                            {
                                AdjustToPossibleCombinations(player, true);
                            }
                        }
                        
                    }
                    else if(lastPlayedTrick.Count == cardsPlayedByPlayer.Count && lastPlayedTrick.Count != 0)
                    {
                        DisableCards(playerDeck);
                    }
                    else if (cardsPlayedByPlayer.Count == 0)
                    {
                        passButton.SetActive(true);
                        doneButton.SetActive(false);

                        // Nothing placed yet: only cards from combinations that beat the last
                        // trick are enabled.
                        DisableCards(playerDeck);
                        List<List<IRegionObject>> playableCombinations = BigTwoUtil.GetPlayableCards(new List<IRegionObject>(lastPlayedTrick), playerDeck);
                        foreach(List<IRegionObject> playableCombination in playableCombinations)
                        {
                            EnableCards(playableCombination);
                        }
                    }
                    else if (lastPlayedTrick.Count == 0)
                    {
                        EnableCards(playerDeck);

                        if(cardsPlayedByPlayer.Count > 0)
                        {
                            AdjustToPossibleCombinations(player, true);
                        }
                    }
                    else if(lastPlayedTrick.Count == 2 || lastPlayedTrick.Count == 3)
                    {
                        EnableCards(playerDeck);
                        if(cardsPlayedByPlayer.Count > 0)
                        {
                            foreach(IRegionObject currentCard in playerDeck)
                            {
                                // Against a pair or three of a kind, only cards of the rank just
                                // moved stay enabled. For example, with a pair of sevens to beat,
                                // dropping a nine leaves only the other nines enabled.
                                if(((ClassicCard)currentCard.GetData()).Rank != ((ClassicCard)card.GetData()).Rank)
                                {
                                    DisableCard(currentCard);
                                }
                            }
                        }
                    }
                    else if(lastPlayedTrick.Count == 5 && cardsPlayedByPlayer.Count > 0)
                    {
                        AdjustToPossibleCombinations(player, false);
                    }
                }
            }
            else 
            {
                // playedCards refers to the same list object as lastPlayedTrick.
                List<IRegionObject> playedCards = lastPlayedTrick;
                List<IRegionObject> playerDeck = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();

                DisableCards(playerDeck);

                if(isFirstTurn)
                {
                    OnMustPlayDiamondThree(player, DEFAULT_ACTION_TIME);
                    return;
                }
                else if (lastPlayedTrick.Count == 0 && playedCards.Count == 0)
                {
                    EnableCards(playerDeck);
                    return;
                }

                List<List<IRegionObject>> playableCombinations = BigTwoUtil.GetPlayableCards(playedCards, playerDeck);

                // When nothing can beat the trick the whole hand stays disabled and only passing
                // is left.
                if (playableCombinations.Count == 0 && playedCards.Count != 0)
                {
                    return;
                }

                foreach (List<IRegionObject> col in playableCombinations)
                {
                    EnableCards(col);
                }
            }
        }

        /// <summary>
        /// Enables the hand cards that can complete a combination together with the cards already
        /// placed. With allCombinations true it uses every combination the AI container holds for
        /// the player; otherwise it uses only 5-card combinations higher than lastPlayedTrick,
        /// built from the hand plus the placed cards.
        /// </summary>
        void AdjustToPossibleCombinations(CobraPlayer player, bool allCombinations)
        {
            if (allCombinations)
            {
                List<IRegionObject> playerDeck = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                DisableCards(playerDeck);
                List<IRegionObject> playerDeckPlusCard = new List<IRegionObject>(playerDeck);
                playerDeckPlusCard.AddRange(cardsPlayedByPlayer);
                List<List<IRegionObject>> allPossibleCombinations = aiContainer.GetAllPossibleCombinations(player);
                List<IRegionObject> newDeck = new List<IRegionObject>();
                // Looping backwards keeps the remaining indices valid while non-matching
                // combinations are removed. For example, with 5♠ placed and combinations {5♠,5♥},
                // {6♣,6♦} and {5♠,5♥,5♣}, the second is dropped and 5♥ and 5♣ are enabled.
                for (int i = allPossibleCombinations.Count - 1; i >= 0; i--)
                {
                    foreach (IRegionObject directCard in cardsPlayedByPlayer)
                    {
                        if (!allPossibleCombinations[i].Contains(directCard))
                        {
                            allPossibleCombinations.Remove(allPossibleCombinations[i]);
                            break;
                        }
                    }
                }
                foreach (List<IRegionObject> combination in allPossibleCombinations)
                {
                    foreach (IRegionObject card in combination)
                    {
                        if (!cardsPlayedByPlayer.Contains(card) && !newDeck.Contains(card))
                        {
                            newDeck.Add(card);
                        }
                    }
                }
                EnableCards(newDeck);
            }
            else
            {
                List<IRegionObject> playerDeck = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                DisableCards(playerDeck);
                List<IRegionObject> playerDeckPlusCard = new List<IRegionObject>(playerDeck);
                playerDeckPlusCard.AddRange(cardsPlayedByPlayer);
                List<List<IRegionObject>> higher5CardCombinations = BigTwoUtil.GetHigher5CardCombinations(lastPlayedTrick, playerDeckPlusCard);
                List<IRegionObject> newDeck = new List<IRegionObject>();
                for (int i = higher5CardCombinations.Count - 1; i >= 0; i--)
                {
                    foreach (IRegionObject directCard in cardsPlayedByPlayer)
                    {
                        if (!higher5CardCombinations[i].Contains(directCard))
                        {
                            higher5CardCombinations.Remove(higher5CardCombinations[i]);
                            break;
                        }
                    }
                }
                foreach (List<IRegionObject> combination in higher5CardCombinations)
                {
                    foreach (IRegionObject card in combination)
                    {
                        if (!cardsPlayedByPlayer.Contains(card) && !newDeck.Contains(card))
                        {
                            newDeck.Add(card);
                        }
                    }
                }
                EnableCards(newDeck);
            }
        }

        /// <summary>
        /// Moves the given cards back into the player's hand. Iterating from the end keeps the
        /// remaining indices valid if a move removes the card from the list passed in, as
        /// AdjustCards does with cardsPlayedByPlayer when a card re-enters its owner's hand.
        /// </summary>
        void ReturnCardsToHand(CobraPlayer player, List<IRegionObject> cards)
        {
            IRegion playerLand = cgManager.GetRegion(player, REGION_NAME_HAND);
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                cgManager.MoveCardToRegion(cards[i], playerLand);
            }
        }

        /// <summary>
        /// Scans every hand for the three of diamonds: every client shows the icon, and the master
        /// activates the holder with the opening action.
        /// </summary>
        void DetermineFirstPlayer()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                List<IRegionObject> cards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                foreach(IRegionObject card in cards)
                {
                    if (((ClassicCard)card.GetData()).Rank == 3 && ((ClassicCard)card.GetData()).Suit == SUIT.DIAMONDS)
                    {
                        ShowIcon(player, SUIT.DIAMONDS);

                        if (cgManager.IsMaster)
                        {
                            cgManager.ActivatePlayer(player, PLAYER_ACTION_DIAMOND_THREE, DEFAULT_ACTION_TIME, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Master-side repair when the cards on the table do not form a valid trick. An interrupted
        /// AI throw is completed from cardsToBeThrown. Otherwise, based on the size of the trick to
        /// beat, it picks a combination containing the placed cards and adds the missing ones 0.8
        /// seconds apart before requesting the end of the turn. A trick of any other size gets no
        /// action here.
        /// </summary>
        IEnumerator FindOtherCardsToPlay(bool wasBot)
        {
            if (wasBot)
            {
                foreach(IRegionObject card in cardsToBeThrown)
                {
                    if(!cardsPlayedByPlayer.Contains(card))
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                        yield return new WaitForSeconds(0.8f);
                    }
                }
                cardsToBeThrown.Clear();
                SendRequestEndTurn(cgManager.ActivePlayer);
            }
            else if (lastPlayedTrick.Count == 0)
            {
                // Free lead: any combination the AI knows for the player may be chosen, as long as
                // it contains what is already on the table.
                List<List<IRegionObject>> allCombinations = aiContainer.GetAllPossibleCombinations(cgManager.ActivePlayer);
                List<IRegionObject> combinationToThrow = BigTwoUtil.GetCombinationWithCards(cardsPlayedByPlayer, allCombinations);

                foreach(IRegionObject card in combinationToThrow)
                {
                    if(!cardsPlayedByPlayer.Contains(card))
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                        yield return new WaitForSeconds(0.8f);
                    }
                }

                cardsToBeThrown.Clear();
                SendRequestEndTurn(cgManager.ActivePlayer);
            }
            else if (lastPlayedTrick.Count == 1)
            {
                // No single beats the last one with these cards: they go back and the AI plays or passes.
                StartCoroutine(ThrowCardOrPass(cgManager.ActivePlayer, 0f));
            }
            else if (lastPlayedTrick.Count == 2)
            {
                // Pairs, three of a kinds and 5-card tricks use the same steps: the beating
                // combinations come from the active player's hand, and the one containing the
                // placed cards is completed.
                List<List<IRegionObject>> possiblePairs = BigTwoUtil.GetPlayableCards(lastPlayedTrick, cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());
                List<IRegionObject> combinationToThrow = BigTwoUtil.GetCombinationWithCards(cardsPlayedByPlayer, possiblePairs);

                foreach (IRegionObject card in combinationToThrow)
                {
                    if(!cardsPlayedByPlayer.Contains(card))
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                        yield return new WaitForSeconds(0.8f);
                    }
                }

                cardsToBeThrown.Clear();
                SendRequestEndTurn(cgManager.ActivePlayer);
            }
            else if (lastPlayedTrick.Count == 3)
            {
                List<List<IRegionObject>> possibleThreeOfAKinds = BigTwoUtil.GetPlayableCards(lastPlayedTrick, cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());
                List<IRegionObject> combinationToThrow = BigTwoUtil.GetCombinationWithCards(cardsPlayedByPlayer, possibleThreeOfAKinds);

                foreach (IRegionObject card in combinationToThrow)
                {
                    if(!cardsPlayedByPlayer.Contains(card))
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                        yield return new WaitForSeconds(0.8f);
                    }
                }

                cardsToBeThrown.Clear();
                SendRequestEndTurn(cgManager.ActivePlayer);
            }
            else if (lastPlayedTrick.Count == 5)
            {
                List<List<IRegionObject>> possibleCombinations = BigTwoUtil.GetPlayableCards(lastPlayedTrick, cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList());
                List<IRegionObject> combinationToThrow = BigTwoUtil.GetCombinationWithCards(cardsPlayedByPlayer, possibleCombinations);

                foreach (IRegionObject card in combinationToThrow)
                {
                    if(!cardsPlayedByPlayer.Contains(card))
                    {
                        PlayCardToRegion(card, cgManager.GetRegion(REGION_ID_TABLE));
                        yield return new WaitForSeconds(0.8f);
                    }
                }

                cardsToBeThrown.Clear();
                SendRequestEndTurn(cgManager.ActivePlayer);
            }
        }

        /// <summary>
        /// A snapshot of the keys is enumerated, so the loop can assign values without changing the
        /// collection it is walking through.
        /// </summary>
        public void ResetPasses()
        {
            foreach (int playerIndex in PlayerPassed.Keys.ToList())
            {
                PlayerPassed[playerIndex] = false;
            }
        }

        /// <summary>
        /// Quick play lets ActivateAIHandling play human seats automatically once their time runs
        /// out.
        /// </summary>
        public bool QuickPlay() {
            return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
        }

        #endregion

        #endregion
        #endregion
        #endregion
    }
}
