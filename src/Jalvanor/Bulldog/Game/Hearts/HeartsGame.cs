/*
 * Runs a four-seat Hearts round on top of the shared classic card-game base: dealing thirteen
 * cards each, an optional three-card pass, then tricks led from the two of clubs until the hands
 * are empty. The room master drives every turn by activating players and starting AI coroutines,
 * and other clients follow through room messages (ready-for-passing, AI take-over, complete deal,
 * starting-player icon). The flags _cardPassing and _cardPassingDone, the ready counter and
 * _roundCount are shared state that decide which branch DetermineAIHandling and the region
 * callbacks take. Each throw, trick and pass is also written into a GameStateUtil record, and
 * round scores sum the card values collected in each player's discard pile.
 */
namespace JalvaNor.Bulldog.Game.Hearts
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using JalvaNor.Cobra.Core.Model;
    using JalvaNor.Cobra.Game.View.Region;
    using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
    using JalvaNor.Cobra.Game.View.RegionObject;
    using JalvaNor.Cobra.Game.AI;
    using JalvaNor.Cobra.Game.Manager;
    using Jalvanor.Thylacine.Commons.Util;
    using JalvaNor.Cobra.Core.Service;

    /// <summary>
    /// Game-specific overrides plug into the base class's deal, region, activation and room-message
    /// callbacks; helper methods below hold the Hearts rules that those callbacks route to.
    /// </summary>
    public class HeartsGame : ClassicGame
    {
        /// <summary>
        /// Records throws, tricks, passes and final results for the round; created once in Awake
        /// and shared by every scoring and passing step.
        /// </summary>
        protected GameStateUtil _gameStateUtil;
        /// <summary>
        /// Chooses the card to throw and the cards to pass for any player the master auto-plays,
        /// and is told about each thrown card so it can track the trick.
        /// </summary>
        protected HeartsAIContainer _aiContainer;
        public Jalvanor.Thylacine.Commons.View.LocalizedTextMeshPro _passingText;
        public GameObject DoneButton;

        /// <summary>
        /// Id of the local player's hand region; seat ids run from player-1 upward and the passing
        /// helpers build neighbouring ids from this pattern.
        /// </summary>
        public const string REGION_PLAYER_1 = "player-1";

        /// <summary>
        /// The holder of this card (two of clubs) leads the first trick; see
        /// SearchForStartingPlayer.
        /// </summary>
        public const int STARTING_CARD_RANK = 2;
        public const SUIT STARTING_CARD_SUIT = SUIT.CLUBS;

        public const string PLAYER_ACTION_PASS_CARDS = "PLAYER_ACTION_PASS_CARDS";

        public const string REGION_NAME_CARD_PASSING = "card-passing-region";
        public const string REGION_ID_CARD_PASSING_PLAYER_1 = "card-passing-region-player-1";

        public const string ADD_PLAYER_READY = "AddPlayerReady";
        public const string COMPLETE_DEAL = "CompleteDeal";
        public const string AI_TAKE_OVER_PLAYER_CARD_PASSING = "AITakeOverPlayerCardPassing";
        public const string SHOW_ICON_STARTING_PLAYER = "ShowIconStartingPlayer";

        public const string PLAYER = "player";

        /// <summary>
        /// Passed as the action time whenever a player is activated to throw; static so it can be
        /// tuned without a rebuild of the constants.
        /// </summary>
        public static float DELAY_BEFORE_AUTO_PICK = 20.0f;
        public static float DELAY_BEFORE_DONE_PASSING = 1.5f;

        public static float DELAY_BETWEEN_EACH_DEALT_REGION = 0.03f;

        private const string keyPrevDealer = "prevDealer";

        /// <summary>
        /// True from the moment passing starts in DetermineFirstActionOfRound until all four
        /// players are ready; it blocks the table and routes hand drops to the Done-button check.
        /// </summary>
        private bool _cardPassing;
        /// <summary>
        /// Set once passing has finished (or was skipped in a no-pass round); with _cardPassing it
        /// lets DetermineAIHandling tell "not started" from "passing over".
        /// </summary>
        private bool _cardPassingDone;
        /// <summary>
        /// Incremented on every client for each ADD_PLAYER_READY message; passing resolves only
        /// when it reaches exactly four.
        /// </summary>
        private int _playersReadyForPassing;
        /// <summary>
        /// Owner of the discard pile that last received a complete trick; used to reactivate the
        /// leader when no one is active and the table is empty.
        /// </summary>
        private CobraPlayer _winnerLastTrick;
        /// <summary>
        /// One-based round number; its value modulo 4 picks the passing direction, with multiples
        /// of 4 meaning no pass.
        /// </summary>
        private int _roundCount = 1;
        /// <summary>
        /// Makes the starting-card broadcast go out once per round, on the first activation to
        /// throw.
        /// </summary>
        private bool _firstThrowOfFirstTrick = true;

        #region Virtual Methods

        public override GameStateUtil GameStateUtil
        {
            get
            {
                return _gameStateUtil;
            }
        }

        public override IAIContainer AIContainer
        {
            get
            {
                return _aiContainer;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // Built fresh on each access; the true argument is passed straight to the sorted,
                // team-less generator.
                return new ScoreScreenInfoGeneraterSortedNoTeams(true);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            this.gameDataPath = "GameConfig/Layout/Hearts";
            this.deckDataPath = "GameConfig/DeckData/Hearts_data";
            this.startRegion = REGION_ID_DECK;

            this._gameStateUtil = new GameStateUtil("hearts", "1.0");
            // The game-state record is started in the name of the first room player, whichever
            // seat that is.
            this._gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

            this._aiContainer = new HeartsAIContainer(this);
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            // Hand sort order for "suit_rank": clubs, diamonds, spades, hearts.
            CCGManager.SuitSortIndex = new List<SUIT>(new SUIT[] { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES, SUIT.HEARTS });
            // Ace (rank 1) is placed after the king so it sorts as the highest card.
            CCGManager.RankSortIndex = new List<int>(new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 1 });
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();

            // Every region except discard piles loses its collider, so only discard piles stay
            // hit-testable after layout.
            List<IRegion> regions = cgManager.GetRegions();

            foreach (IRegion region in regions)
            {
                if (region.GetData().Name != REGION_NAME_DISCARD_PILE)
                {
                    RegionView regionView = region as RegionView;

                    // Set colliders to false (not automatically set to false unfortunateley :( )
                    regionView.GetComponent<Collider>().enabled = false;
                }
            }
        }

        protected override void AssignPlayersToRegions()
        {
            // Region player ids are relative to the local player, so the local seat always maps to
            // id 0.
            int myIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Rotates room index i so the local player lands at 0; e.g. with 4 players and
                // myIndex 2, room players 2,3,0,1 get ids 0,1,2,3.
                int id = (i + GameManager.Singleton.CurrentRoom.Players.Count - myIndex) % GameManager.Singleton.CurrentRoom.Players.Count;

                IEnumerable<IRegion> myRegions = cgManager.GetRegionsByPlayerId(id);

                foreach (IRegion region in myRegions)
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void AssignPlayersToAvatars()
        {
            int myIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Same rotation as AssignPlayersToRegions, so each avatar sits beside that
                // player's regions; every shown label starts at 0 points.
                int index = (i + GameManager.Singleton.CurrentRoom.Players.Count - myIndex) % GameManager.Singleton.CurrentRoom.Players.Count;

                if (avatars.ContainsKey(index))
                {
                    avatars[index].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                    avatars[index].avatarView.ShowLabel = true;
                    SetLabelPoints(GameManager.Singleton.CurrentRoom.Players[i], 0);
                }
            }
        }

        protected override void StartGame()
        {
            // The previous dealer is read only when GameData holds the current theme's key;
            // otherwise prevDealer stays null and that null is handed to GetNextPlayer.
            bool settledPreviousDealer = GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key);

            object prevDealer = null;
            if (settledPreviousDealer)
            {
                GameManager.Singleton.GameData.TryGetValue(keyPrevDealer, out prevDealer);
            }

            // Stored by PrepareGameData at the end of the previous game, so the deal rotates to
            // the next player.
            this.CGManager.Dealer = this.CGManager.GetNextPlayer(prevDealer as JalvaNor.Cobra.Core.Model.CobraPlayer);
            this.CGManager.ShuffleCards(this.startRegion, ShuffleType.FULL);

            // PointManager counts finished rounds, so the first round gets _roundCount 1 (pass
            // left).
            this._roundCount = GameManager.Singleton.PointManager.CurrentRound + 1;
            Log("Current round: " + this._roundCount);

            // Clears per-suit "cannot follow" flags and the hearts-broken state left in HeartsUtil
            // by the previous round, along with the first-throw flag below.
            foreach (SUIT suit in new List<SUIT>() { SUIT.HEARTS, SUIT.DIAMONDS, SUIT.CLUBS, SUIT.SPADES })
            {
                HeartsUtil.SetPlayersCanFollowSuit(suit, true);
            }

            HeartsUtil.ResetHeartsBroken();
            this._firstThrowOfFirstTrick = true;
        }

        protected override void StartDealingCards()
        {
            Log("Start dealing cards");
            // One hand region id per room player, in room order, as the deal targets.
            List<string> cardRegions = new List<string>();

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                cardRegions.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
            }

            // Animated deal from the deck with an array of thirteen 1s, matching the 13-card hands
            // that AllPlayersHave13CardsInHand expects to total 52.
            cgManager.Deal(this.startRegion, 1, new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, cardRegions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        protected override void CompleteDealIfNeeded()
        {
            // Guarded by dealIsFinished so a repeated COMPLETE_DEAL message or a local finish
            // cannot deal twice.
            if (!dealIsFinished)
            {
                dealIsFinished = true;

                // Pulls back whatever the animated deal had moved so the instant deal starts from
                // a full deck in the deck region.
                ReturnAllCardsToDeck();

                List<string> cardRegions = new List<string>();

                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    cardRegions.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
                }

                // Same targets and per-region counts as StartDealingCards, but without animation,
                // so every client ends with the same hands.
                CGManager.InstantDeal(REGION_ID_DECK, 1, new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, cardRegions.ToArray());

                CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
            }
        }

        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);

            // Snapshots each player's dealt hand into the game state before any passing changes
            // it.
            this._gameStateUtil.SetPlayerInfo(cgManager, true);

            // Starts either the pass or the first trick, depending on the round number.
            DetermineFirstActionOfRound();
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            return HeartsUtil.GetPossibleCardsToPlay(CCGManager, player, region.GetRegionObjectList());
        }

        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            // Moves by anyone other than an active player are refused; only the region checks
            // below can approve a move.
            if (cgManager.ActivePlayers.Contains(player))
            {
                if (region.GetData().Id == REGION_ID_TABLE)
                {
                    return base.HandleOnRequestCardMoveToRegion(player, card, region, pos, rot);
                }
                else if (region.GetData().Name == REGION_NAME_CARD_PASSING)
                {
                    // The player's passing pile accepts a card only while it holds fewer than
                    // three, so it can never exceed three.
                    int numCards = cgManager.GetRegion(player, REGION_NAME_CARD_PASSING).GetRegionObjectList().Count;
                    if (numCards < 3)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (region.GetData().Name == REGION_NAME_HAND)
                {
                    // Cards may return to the hand when the player owns the card and still has
                    // time, or at any time outside quick play.
                    if ((card.GetOwner() == player && GetAvatar(player).GetRemainingTime() > 0.0f) || !GameTypeIsQuickPlay())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);

            string regionId = region.GetData().Id;
            string regionName = region.GetData().Name;

            if (regionId == REGION_ID_TABLE)
            {
                // Trick index is the number of completed tricks so far, so all four throws of one
                // trick share the same index.
                int trickIndex = _gameStateUtil.GetNumTricks();
                var cardJsonObject = new Dictionary<string, object>()
                {
                    { "card", _gameStateUtil.CreateCardNode(card) }
                };
                _gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trick", trickIndex + string.Empty, "throw-card", card.GetOwner()),
                    cardJsonObject);

                _aiContainer.CardThrownByPlayer(card, card.GetOwner(), region);

                // The local player's hand is turned off once their card lands; every avatar timer
                // is then stopped until the next activation.
                if (cgManager.ActivePlayer.IsMe())
                {
                    EnableUI(false);
                }

                DisableAllAvatars();

                // Only the master cancels the thrower's pending auto-play coroutine and decides
                // what happens next, so the turn advances once.
                if (cgManager.IsMaster)
                {
                    StopPlayerCoroutines(cgManager.ActivePlayer);

                    HandleCardOnTable();
                }
            }
            else if (regionName == REGION_NAME_DISCARD_PILE && card.GetPreviousRegion().GetData().Id == REGION_ID_TABLE)
            {
                RemoveIconsFromPlayers();

                // A trick is complete in this pile once its count is a multiple of 4 (the pile
                // only grows by whole tricks); labels then show each player's pile total and the
                // pile owner becomes the last trick winner.
                if (region.GetRegionObjectList().Count % 4 == 0)
                {
                    foreach (CobraPlayer player in cgManager.Room.Players)
                    {
                        SetLabelPoints(player, GetPlayerPoints(player));
                    }

                    _winnerLastTrick = region.GetPlayer();
                }
            }

            else if (regionId == REGION_ID_CARD_PASSING_PLAYER_1)
            {
                HandleCardOnPassPile();
            }

            else if (regionId == REGION_PLAYER_1 && _cardPassing)
            {
                HandleCardOnPassPile();
            }
        }

        /// <summary>
        /// Recovers the game when the master must take over, for example after activation timeouts
        /// or a master switch: branches are checked in order from deal completion through passing,
        /// trick resolution and round end.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (cgManager.IsMaster)
            {
                // Neither passing flag is set, so the round never got past the deal: all clients
                // are told to finish the deal, then the round is started.
                if (!_cardPassingDone && !_cardPassing)
                {
                    CobraObject cobraObject = new CobraObject();
                    cobraObject.Put(COMMAND, COMPLETE_DEAL);
                    cgManager.SendRoomMessage(cobraObject, true);

                    DetermineFirstActionOfRound();
                }
                else if (_cardPassing)
                {
                    foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                    {
                        // Every player who hasn't sent ready yet gets AI handling; the count
                        // passed on is 3 minus what is already on the pile.
                        if (cgManager.ActivePlayers.Contains(player) && cgManager.GetRegion(player, REGION_NAME_CARD_PASSING).GetRegionObjectList().Count <= 3)
                        {
                            float remainingTimeForAction = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                            ActivateAIHandling(player, PLAYER_ACTION_PASS_CARDS, remainingTimeForAction);
                        }
                    }
                }
                else if (!_cardPassing && CardsInDiscardPilesForPassing())
                {
                    StartCoroutine(PassCardsToOtherPlayers());
                }
                else if (!_cardPassing && AllPlayersHave13CardsInHand() && _cardPassingDone)
                {
                    ActivateStartingPlayer();
                }
                else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 4)
                {
                    HandleCardOnTable();
                }
                else
                {
                    int pileCount = cgManager.GetRegion("discard-pile-player-0").GetRegionObjectList().Count;
                    // If the four discard piles together do not hold a multiple of 4 cards, part
                    // of a trick was moved before the process stopped.
                    if ((cgManager.GetRegion("discard-pile-player-0").GetRegionObjectList().Count + cgManager.GetRegion("discard-pile-player-1").GetRegionObjectList().Count + cgManager.GetRegion("discard-pile-player-2").GetRegionObjectList().Count + cgManager.GetRegion("discard-pile-player-3").GetRegionObjectList().Count) % 4 != 0)
                    {
                        // The master was interrupted while discarding the cards of a trick
                        DebugConsole.Log("The master was discarding cards...");
                        // Starts from player-0's remainder; if that pile holds part of a trick the
                        // loop below breaks at once and that pile is used.
                        int currentCount = pileCount % 4;

                        string lastPileRegion = "discard-pile-player-0";

                        List<CobraPlayer> players = GameManager.Singleton.CurrentRoom.Players;
                        for (int i = 0; i < players.Count; i++)
                        {
                            // Don't iterate any further --> Most likely the last pile that has cards
                            if (currentCount != 0)
                                break;

                            // Reads each room player's pile in turn; the break above stops at the
                            // first pile holding part of a trick.
                            currentCount = cgManager.GetRegion(players[i], REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count % 4;
                            lastPileRegion = cgManager.GetRegion(players[i], REGION_NAME_DISCARD_PILE).GetData().Id;
                        }

                        List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                        List<IRegionObject> lastPileCards = cgManager.GetRegion(lastPileRegion).GetRegionObjectList();

                        List<IRegionObject> cardsToDiscard = new List<IRegionObject>();

                        // Takes the last currentCount cards of that pile, newest first; e.g. a
                        // pile of 6 gives 6 % 4 = 2, so its last two cards plus the two still on
                        // the table are rescored as one trick.
                        for (int i = lastPileCards.Count - 1; i >= lastPileCards.Count - currentCount; i--)
                        {
                            cardsToDiscard.Add(lastPileCards[i]);
                        }
                        cardsToDiscard.AddRange(tableCards);
                        DetermineScore(cardsToDiscard);
                    }
                    else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 0 && cgManager.GetRegion(REGION_PLAYER_1).GetRegionObjectList().Count == 0)
                    {
                        SendRoundFinishedMessage();
                    }
                    else if (cgManager.ActivePlayer != null && HasThrownCard(cgManager.ActivePlayer))
                    {
                        CobraPlayer nextPlayer = CGManager.GetNextPlayer();
                        cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                    }
                    else if (cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList().Count == 0 && cgManager.ActivePlayers.Count == 0)
                    {
                        cgManager.ActivatePlayer(_winnerLastTrick, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
                    }
                    else
                    {
                        // Otherwise the active player simply has not thrown yet and gets auto-play
                        // with the time left on their avatar.
                        float remainingTimeForAction = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                        ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, remainingTimeForAction);
                    }
                }
            }
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            // Only the master starts auto-play coroutines, so each automatic move is made once for
            // the whole room.
            if (!cgManager.IsMaster)
                return;

            // GetPlayerTime adjusts the delay with 13 as an extra argument, and that adjusted
            // value replaces the incoming time.
            time = GetPlayerTime(player, time, 13);

            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    // Human players outside quick play are only activated; nothing moves for them
                    // automatically here.
                    if (player.IsAI() || GameTypeIsQuickPlay())
                    {
                        StartPlayerCoroutine(player, AutoThrowCardForPlayer(time));
                    }
                    break;
                case PLAYER_ACTION_PASS_CARDS:
                    if (player.IsAI() || GameTypeIsQuickPlay())
                    {
                        StartPlayerCoroutine(player, AutoPassCardsForPlayer(player, time));
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on every client when a player is activated; per-action handlers below adjust the
        /// local UI.
        /// </summary>
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            DebugConsole.Log("HandleOnPlayerActivatedWithAction: " + player.Name() + " , " + action + ", " + time);

            switch (action)
            {
                case PLAYER_ACTION_THROW_CARD:
                    OnPlayerMustThrowCard(player);
                    break;
                case PLAYER_ACTION_PASS_CARDS:
                    OnPlayersMustPassCards(player);
                    break;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Master-only: finds the two-of-clubs holder, activates them and broadcasts the icon so
        /// other clients show it via SHOW_ICON_STARTING_PLAYER.
        /// </summary>
        private void ActivateStartingPlayer()
        {
            if (cgManager.IsMaster)
            {
                CobraPlayer startingPlayer = SearchForStartingPlayer();
                cgManager.ActivatePlayer(startingPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);

                ShowIcon(startingPlayer, SUIT.CLUBS);

                CobraObject spData = new CobraObject();
                spData.Put(COMMAND, SHOW_ICON_STARTING_PLAYER);
                spData.Put(PLAYER, startingPlayer.ToCobraObject());
                cgManager.SendRoomMessage(spData);
            }
        }

        /// <summary>
        /// Disables the active player's whole hand first, then re-enables only the cards HeartsUtil
        /// allows against the cards on the table, so illegal cards cannot be dragged.
        /// </summary>
        public void DeterminePlayableCards()
        {
            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            List<IRegionObject> playerCards = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();

            foreach (IRegionObject card in playerCards)
            {
                DisableCard(card);
            }

            List<IRegionObject> playableCards = HeartsUtil.GetPossibleCardsToPlay(CCGManager, cgManager.ActivePlayer, tableCards);
            Log("Valid cards that get enabled: (Hearts are broken: " + HeartsUtil.HeartsBroken(CCGManager) + ")");
            foreach (IRegionObject card in playableCards)
            {
                Log("\t• " + HeartsUtil.CardToString(card));
                EnableCard(card);
            }
        }      

        /// <summary>
        /// Waits the given delay and then throws for whoever is active at that moment, not a
        /// captured player.
        /// </summary>
        private IEnumerator AutoThrowCardForPlayer(float delay)
        {
            yield return new WaitForSeconds(delay);
            AutoThrowCard(cgManager.ActivePlayer);
        }

        /// <summary>
        /// Asks the AI container for a legal card and plays it onto the table, which triggers
        /// HandleOnCardEnterRegion like a human throw.
        /// </summary>
        private void AutoThrowCard(CobraPlayer player)
        {
            IRegion tableRegion = CGManager.GetRegion(REGION_ID_TABLE);
            IRegionObject card = _aiContainer.GetCardToPlay(player, tableRegion);
            PlayCardToRegion(card, tableRegion);
        }

        /// <summary>
        /// The local player gets sorted cards and only legal cards enabled; everyone else's turn
        /// leaves the local hand disabled.
        /// </summary>
        private void OnPlayerMustThrowCard(CobraPlayer player)
        {
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();

                // The "my turn" chat is skipped on the round's first throw because the
                // starting-card broadcast below replaces it.
                if (!_firstThrowOfFirstTrick)
                {
                    MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
                }

                EnableUI(true);
            }
            else
            {
                EnableUI(false);
            }

            if (_firstThrowOfFirstTrick)
            {
                MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.AUTOMATED_MESSAGE_BROADCAST, "game.hearts.startingCard");
                _firstThrowOfFirstTrick = false;
            }
        }

        /// <summary>
        /// After each throw: four cards on the table score the trick, fewer activate the next
        /// player.
        /// </summary>
        private void HandleCardOnTable()
        {
            List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

            if (cardList.Count == 4)
            {
                DetermineScore(cardList);
            }
            else
            {
                CobraPlayer nextPlayer = CGManager.GetNextPlayer();
                cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
            }
        }

        /// <summary>
        /// Winner comes from the lead suit rules in HeartsUtil; the score written to the game state
        /// is the sum of the four card values.
        /// </summary>
        private void DetermineScore(List<IRegionObject> cardList)
        {
            IRegionObject winningCard = GetWinningCard(cardList);
            Log("The winning card of this round: " + HeartsUtil.CardToString(winningCard) + " - " + winningCard.GetOwner().Name());
            
            CobraPlayer winningPlayer = winningCard.GetOwner();

            var trickJsonObject = new Dictionary<string, object>();
            int score = 0;
            // Sums card Value fields, so only cards with a nonzero value (as set in the deck data)
            // add points.
            cardList.ForEach(c => score += ((ClassicCard)c.GetData()).Value);
            trickJsonObject.Add("score", score);
            _gameStateUtil.AddDataToNode(_gameStateUtil.AddTrickNode(winningPlayer), trickJsonObject);

            IRegion discardPile = cgManager.GetRegion(winningPlayer, REGION_NAME_DISCARD_PILE);

            // Discarding runs as a coroutine so the finished trick stays visible for a moment
            // before it moves.
            StartCoroutine(DiscardCardsAndActivatePlayer(cardList, discardPile, winningPlayer));
        }

        private IEnumerator AutoPassCardsForPlayer(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            StartPlayerCoroutine(player, AutoPassCards(player));
        }

        /// <summary>
        /// A human's pass is taken over when time runs out: all clients are told first so the local
        /// player's passing regions lock before cards move.
        /// </summary>
        private IEnumerator AutoPassCards(CobraPlayer player)
        {
            if (!player.IsAI())
            {
                CobraObject cobraObject = new CobraObject();
                cobraObject.Put(COMMAND, AI_TAKE_OVER_PLAYER_CARD_PASSING);
                cobraObject.Put(PLAYER, player.ToCobraObject());
                cgManager.SendRoomMessage(cobraObject, true);
            }

            IRegion passPile = cgManager.GetRegion(player, REGION_NAME_CARD_PASSING);
            int cardsOnPile = passPile.GetRegionObjectList().Count;

            // Only the shortfall is chosen; e.g. a human who already placed one card gets two more
            // picked by the AI.
            List<IRegionObject> cardsToPass = _aiContainer.GetCardsToPassForPlayer(player, 3 - cardsOnPile);

            Log(string.Format("AI needs to pass another {0} cards.", 3 - cardsOnPile));
            Log("Cards that the AI chose to pass:\n--------------------");
            foreach (IRegionObject card in cardsToPass)
            {
                Log(string.Format("••• {0} •••", HeartsUtil.CardToString(card)));
            }
            Log("------------------------------");

            for (int i = 0; i < cardsToPass.Count; i++)
            {
                // The first card moves at once; each later card waits a random delay so the pass
                // looks manual.
                if (i != 0)
                {
                    yield return new WaitForSeconds(GetRandomDelay(player, 13));
                }
                cgManager.MoveCardToRegion(cardsToPass[i], passPile);
                HandleOnCardHandlingSound(CardHandlingSoundType.SHOVE_CARD, 1);
            }

            // After a short pause the same ready message the Done button sends is broadcast, so AI
            // and human passes finish the same way.
            yield return new WaitForSeconds(DELAY_BEFORE_DONE_PASSING);
            CobraObject playerReadyData = new CobraObject();
            playerReadyData.Put(COMMAND, ADD_PLAYER_READY);
            playerReadyData.Put(PLAYER, player.ToCobraObject());
            cgManager.SendRoomMessage(playerReadyData, true);
        }

        private void OnPlayersMustPassCards(CobraPlayer player)
        {
            if (player.IsMe())
            {
                // Round 1, 5, 9… pass left, 2, 6… right, 3, 7… opposite; multiples of 4 have no
                // pass and show no message.
                switch (_roundCount % 4)
                {
                    case 1:
                        CardPassingMessage("game.hearts.passThreeCardsLeft", null);
                        break;
                    case 2:
                        CardPassingMessage("game.hearts.passThreeCardsRight", null);
                        break;
                    case 3:
                        CardPassingMessage("game.hearts.passThreeCardsOpposite", null);
                        break;
                }

                // Opens both the passing pile and the hand for dragging in either direction, so
                // the player can change their choice before pressing Done.
                cgManager.GetRegion(player, REGION_NAME_CARD_PASSING).GetData().CanTakeCards = true;
                cgManager.GetRegion(player, REGION_NAME_CARD_PASSING).GetData().CanDropCards = true;
                cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanTakeCards = true;
                cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanDropCards = true;

                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
                MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");
            }
        }

        /// <summary>
        /// The Done button shows only when exactly three cards are on the local passing pile.
        /// </summary>
        private void HandleCardOnPassPile()
        {
            ClearCardPassingMessage();

            List<IRegionObject> cardList = cgManager.GetRegion(REGION_ID_CARD_PASSING_PLAYER_1).GetRegionObjectList();

            if (cardList.Count == 3)
            {
                DoneButton.SetActive(true);
            }
            else
            {
                DoneButton.SetActive(false);
            }
        }

        /// <summary>
        /// Locks the local passing pile and stops drops into the local hand once the player is done
        /// or AI has taken over.
        /// </summary>
        private void DisableRegionsAfterPassing()
        {
            cgManager.GetRegion(REGION_ID_CARD_PASSING_PLAYER_1).GetData().CanDropCards = false;
            cgManager.GetRegion(REGION_ID_CARD_PASSING_PLAYER_1).GetData().CanTakeCards = false;

            cgManager.GetRegion(REGION_PLAYER_1).SortAndLayout();
            cgManager.GetRegion(REGION_PLAYER_1).GetData().CanDropCards = false;
        }

        /// <summary>
        /// Runs on every client after each ready message; at four, passing ends everywhere but only
        /// the master moves the cards.
        /// </summary>
        private void HandlePlayerReadyForPassing()
        {
            if (_playersReadyForPassing == 4)
            {
                Log("Players ready for passing: " + _playersReadyForPassing);

                _cardPassing = false;
                _cardPassingDone = true;

                if (cgManager.IsMaster)
                {
                    StartCoroutine(PassCardsToOtherPlayers());
                }
            }
        }

        /// <summary>
        /// Moves every passing pile's cards into the target hand region and records who passed
        /// what, then starts the first trick.
        /// </summary>
        private IEnumerator PassCardsToOtherPlayers()
        {
            PASS_DIRECTION passingDirection = HeartsUtil.GetCardPassingDirection(_roundCount);

            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();

            Dictionary<CobraPlayer, ArrayList> passedCardsByPlayer = new Dictionary<CobraPlayer, ArrayList>();
            foreach (IRegion region in cgManager.GetRegions())
            {
                if (region.GetData().Name == REGION_NAME_CARD_PASSING)
                {
                    // The target is derived from the seat number at the end of the passing region
                    // id.
                    IRegion toRegion = CGManager.GetRegion(GetToRegionFromPassDirection(passingDirection, region.GetData().Id));
                    Log("Move cards from " + region.GetData().Id + " to " + toRegion);

                    // Iterates a copy so moving cards out of the pile does not change the list
                    // being enumerated.
                    foreach (IRegionObject card in new List<IRegionObject>(cgManager.GetRegion(region.GetData().Id).GetRegionObjectList()))
                    {
                        yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                        Log("Moving card: " + ((ClassicCard)card.GetData()).Rank + " of " + ((ClassicCard)card.GetData()).Suit);
                        cgManager.MoveCardToRegion(card, toRegion);

                        CobraPlayer player = region.GetPlayer();
                        if (!passedCardsByPlayer.ContainsKey(player))
                        {
                            passedCardsByPlayer.Add(player, new ArrayList());
                        }
                        passedCardsByPlayer[player].Add(_gameStateUtil.CreateCardNode(card));
                    }
                }
            }

            // Written after all moves so each player's node holds their full set of passed cards.
            WritePassedCardsToGameState(passedCardsByPlayer, passingDirection);

            ActivateStartingPlayer();
        }

        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, sender, data);

            // A failing command is logged rather than thrown, so one bad message does not stop
            // later room messages being handled.
            try
            {
                if (data.ContainsKey(COMMAND))
                {
                    string aCommand = data.GetString(COMMAND);

                    if (aCommand == ADD_PLAYER_READY)
                    {
                        CobraPlayer player = GetPlayerRefFromCobraObject(data, PLAYER);

                        if (cgManager.IsMaster)
                        {
                            // Only the master deactivates, so the player's activation timer ends
                            // once for the room.
                            cgManager.DeactivatePlayer(player);
                        }

                        if (player.IsMe())
                        {
                            DoneButton.SetActive(false);
                        }

                        _playersReadyForPassing++;

                        HandlePlayerReadyForPassing();
                    }
                    else if (aCommand == AI_TAKE_OVER_PLAYER_CARD_PASSING)
                    {
                        CobraPlayer player = GetPlayerRefFromCobraObject(data, PLAYER);

                        Log("Deactivating player discard passing region because AI is taking over");
                        if (player.IsMe())
                        {
                            cgManager.CancelTouchOnHoldingCards();
                            cgManager.StopAllMovement();
                            DisableRegionsAfterPassing();
                        }
                    }
                    else if (aCommand == COMPLETE_DEAL)
                    {
                        CompleteDealIfNeeded();
                    }
                    else if (aCommand == SHOW_ICON_STARTING_PLAYER)
                    {
                        CobraPlayer player = GetPlayerRefFromCobraObject(data, PLAYER);
                        ShowIcon(player, SUIT.CLUBS);
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugConsole.LogException(e);
            }
        }

        /// <summary>
        /// The first card in the list is treated as the lead; an empty list yields null.
        /// </summary>
        private IRegionObject GetWinningCard(List<IRegionObject> cardList)
        {
            if (cardList.Count == 0)
            {
                return null;
            }

            IRegionObject startCard = cardList[0];
            SUIT startSuit = ((ClassicCard)startCard.GetData()).Suit;
            IRegionObject largestCard = HeartsUtil.CalculateWinningCard(cardList, startSuit);

            return largestCard;
        }

        private void PlayerCouldFollowStartSuit(SUIT startSuit)
        {
            foreach (IRegionObject card in cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList())
            {
                if (((ClassicCard)card.GetData()).Suit != startSuit)
                {
                    HeartsUtil.SetPlayersCanFollowSuit(startSuit, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Cards are disabled before moving so they cannot be grabbed mid-discard, then moved from
        /// last to first with a small delay each.
        /// </summary>
        private IEnumerator DiscardCardsAndActivatePlayer(List<IRegionObject> cardList, IRegion toRegion, CobraPlayer player)
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING + DELAY_BEFORE_HIDE_LAST_TRICK_BECAUSE_OF_TABLE_FULL);

            cgManager.CancelTouchOnHoldingCards();
            cgManager.StopAllMovement();

            foreach (IRegionObject c in cardList)
            {
                c.Disable();
            }

            for (int i = cardList.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cgManager.MoveCardToRegion(cardList[i], toRegion);
            }

            // An empty hand on the active player means this was the last trick, so the round ends
            // instead of activating the winner.
            if (cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList().Count == 0)
            {
                SendRoundFinishedMessage();
            }
            else
            {
                cgManager.ActivatePlayer(player, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
            }

            HandleOnCardHandlingSound(CardHandlingSoundType.DISCARD_CARDS, 4);
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            // Saved for StartGame of the next game, which deals from the player after this dealer.
            GameManager.Singleton.GameData[keyPrevDealer] = this.CGManager.Dealer;
        }

        /// <summary>
        /// Each player's round score is the sum of card values in their discard pile, the same
        /// total GetPlayerPoints shows on labels.
        /// </summary>
        protected override void CalculateScores()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                int playerScore = 0;

                List<IRegionObject> playerPileCards = cgManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList();

                foreach (IRegionObject card in playerPileCards)
                {
                    playerScore += ((ClassicCard)card.GetData()).Value;
                }

                Log("Score for player [" + player.Name() + "] is " + playerScore);
                GameManager.Singleton.PointManager.SetPoints(player, playerScore);
            }

            /// Submit points to game state util
            {
                Dictionary<CobraPlayer, string> playerResults = new Dictionary<CobraPlayer, string>();
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    // Results are read back from PointManager as strings, keyed by player, and
                    // close the game-state record.
                    playerResults.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty);
                }
                _gameStateUtil.GameEnded(playerResults);

                UnityEngine.Debug.Log(_gameStateUtil.ToString());
            }
        }

        /// <summary>
        /// Lowest score wins; ties all count, e.g. scores 5, 0, 0, 21 give 0 and either player with
        /// 0 gains the game if they are the local player.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            int lowestScore = GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Players[0]);

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (GameManager.Singleton.PointManager.GetPointsLastRound(player) <= lowestScore)
                {
                    lowestScore = GameManager.Singleton.PointManager.GetPointsLastRound(player);
                }
            }

            if (GameManager.Singleton.PointManager.GetPointsLastRound(GameManager.Singleton.CurrentRoom.Me) == lowestScore)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            return HeartsUtil.GetRankingForPlayer(player);
        }

        #endregion

        #region Logging methods

        private void Log(string msg)
        {
            DebugConsole.Log(msg);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Quick play enables timed auto-play for humans as well as AI.
        /// </summary>
        private bool GameTypeIsQuickPlay()
        {
            return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
        }

        /// <summary>
        /// Enabling shows only legal cards; disabling re-enables every card in the local hand.
        /// Either way the Done button hides and table drops follow the flag.
        /// </summary>
        private void EnableUI(bool enable)
        {
            if (enable)
            {
                DeterminePlayableCards();
            }
            else
            {
                IRegion hand = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
                if (hand != null)
                {
                    List<IRegionObject> cards = hand.GetRegionObjectList();
                    foreach (IRegionObject card in cards)
                    {
                        EnableCard(card);
                    }
                }
            }

            DoneButton.SetActive(false);
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
        }

        /// <summary>
        /// Reads the last character of the region id as the seat number, so ids must end in a
        /// single digit, e.g. card-passing-region-player-3 gives seat 3; an unknown direction
        /// yields an empty id.
        /// </summary>
        private string GetToRegionFromPassDirection(PASS_DIRECTION passDirection, string currentRegion)
        {
            string subString = currentRegion.Substring(currentRegion.Length - 1);
            int currIndex = System.Convert.ToInt32(subString);

            switch (passDirection)
            {
                case PASS_DIRECTION.LEFT:
                    {
                        return GetNextRegionFromPlayerIndex(currIndex);
                    }
                case PASS_DIRECTION.RIGHT:
                    {
                        return GetNextRegionFromPlayerIndex(currIndex, true);
                    }
                case PASS_DIRECTION.OPPOSITE:
                    {
                        return GetOppositeRegionFromPlayerIndex(currIndex);
                    }
            }
            return string.Empty;
        }

        /// <summary>
        /// Left (clockwise) goes to the next seat, wrapping from the last seat to player-1; e.g.
        /// with 4 players seat 4 passes to player-1.
        /// </summary>
        private string GetNextRegionFromPlayerIndex(int playerIndex, bool counterClockwise = false)
        {
            int maxPlayers = GameManager.Singleton.CurrentRoom.Players.Count;

            if (counterClockwise)
            {
                string lastPlayer = string.Format("player-{0}", maxPlayers);

                // Passing right from seat 1 wraps around to the hand region of the last seat.
                return (playerIndex > 1) ? string.Format("player-{0}", --playerIndex) : lastPlayer;
            }
            else
            {
                return (playerIndex < maxPlayers) ? string.Format("player-{0}", ++playerIndex) : REGION_PLAYER_1;
            }
        }

        /// <summary>
        /// With an even player count the opposite seat is half the count away; for 4 players mid is
        /// 2, so 1→3, 2→4, 3→1, 4→2. Odd counts fall back to passing left.
        /// </summary>
        private string GetOppositeRegionFromPlayerIndex(int playerIndex)
        {
            Log("Current player index: " + playerIndex);
            if (GameManager.Singleton.CurrentRoom.Players.Count % 2 != 0)
            {
                return GetNextRegionFromPlayerIndex(playerIndex);
            }
            else
            {
                int mid = GameManager.Singleton.CurrentRoom.Players.Count / 2;
                playerIndex += (playerIndex <= mid) ? mid : -mid;
            }

            Log("Opposite passing index: " + playerIndex);

            return string.Format("player-{0}", playerIndex);
        }

        /// <summary>
        /// Live total of card values in the player's discard pile, used for the score labels after
        /// each trick.
        /// </summary>
        private int GetPlayerPoints(CobraPlayer player)
        {
            List<IRegionObject> playerPoints = cgManager.GetRegion(player, REGION_NAME_DISCARD_PILE).GetRegionObjectList();

            int playerScore = 0;

            foreach (IRegionObject card in playerPoints)
            {
                playerScore += ((ClassicCard)card.GetData()).Value;
            }

            return playerScore;
        }

        /// <summary>
        /// Compares by player Id, so a matching card on the table means this player already threw
        /// in the current trick.
        /// </summary>
        private bool HasThrownCard(CobraPlayer player)
        {
            List<IRegionObject> tableCards = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

            foreach (IRegionObject card in tableCards)
            {
                if (card.GetOwner().Id() == player.Id())
                {
                    return true;
                }
            }

            return false;
        }

        private void RemoveIconsFromPlayers()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                HideIcon(player);
            }
        }

        /// <summary>
        /// Checks the card-passing regions, not discard piles: any card still waiting there means
        /// the exchange has not run.
        /// </summary>
        private bool CardsInDiscardPilesForPassing()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (cgManager.GetRegion(player, REGION_NAME_CARD_PASSING).GetRegionObjectList().Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Four hands of thirteen give 52, which is only reached before any card is played.
        /// </summary>
        private bool AllPlayersHave13CardsInHand()
        {
            int numCardsInHands = 0;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                numCardsInHands += cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
            }

            return numCardsInHands == 52;
        }

        private void DetermineFirstActionOfRound()
        {
            // No card passing at all --> start with starting player
            if (_roundCount % 4 == 0)
            {
                // Marking passing as done lets DetermineAIHandling skip the passing branches in
                // no-pass rounds.
                _cardPassingDone = true;
                ActivateStartingPlayer();
            }
            else
            {
                if (cgManager.IsMaster)
                {
                    foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                    {
                        // Every player is activated for passing at once, with false as the last
                        // argument where throws pass true.
                        cgManager.ActivatePlayer(player, PLAYER_ACTION_PASS_CARDS, DELAY_BEFORE_AUTO_PICK, false);
                    }
                }
            }

            // Passing rounds keep the table closed so no card can be played before the exchange is
            // finished.
            if (_roundCount % 4 != 0)
            {
                _cardPassing = true;
                cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
            }

            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("suit_rank");
        }

        /// <summary>
        /// Scans hands in room order and returns the first holder of the two of clubs; null if no
        /// hand has it.
        /// </summary>
        private CobraPlayer SearchForStartingPlayer()
        {
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                List<IRegionObject> playerCardList = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                foreach (IRegionObject card in playerCardList)
                {
                    if (((ClassicCard)card.GetData()).Rank == STARTING_CARD_RANK
                        && ((ClassicCard)card.GetData()).Suit == STARTING_CARD_SUIT)
                    {
                        Log(string.Format("Player {0} has the card {1} of {2} and can start the trick.",
                            player.Name(), STARTING_CARD_RANK, STARTING_CARD_SUIT));

                        return player;
                    }
                }
            }

            return null;
        }

        private void WritePassedCardsToGameState(Dictionary<CobraPlayer, ArrayList> passedCardsByPlayer, PASS_DIRECTION direction)
        {
            foreach (CobraPlayer player in passedCardsByPlayer.Keys)
            {
                JSONObject node = _gameStateUtil.CreateNode("players-passed-cards", null, PLAYER_ACTION_PASS_CARDS, player);
                var jsonObject = new Dictionary<string, object>()
                {
                    { "direction", direction.ToString() }
                };
                foreach (JSONObject card in passedCardsByPlayer[player])
                {
                    // Keys are card-1, card-2, card-3, numbered by position in the player's list
                    // via IndexOf.
                    jsonObject.Add("card-"+(passedCardsByPlayer[player].IndexOf(card) + 1), card);
                }
                _gameStateUtil.AddDataToNode(node, jsonObject);
                _gameStateUtil.AddNode(node);
            }
        }

        /// <summary>
        /// Handler for the Done button; ignored once passing is over, otherwise it locks the local
        /// regions and announces readiness like AutoPassCards does.
        /// </summary>
        private void OnDone()
        {
            if (_cardPassing)
            {
                DoneButton.SetActive(false);
                DisableRegionsAfterPassing();

                CobraObject playerReadyData = new CobraObject();
                playerReadyData.Put(COMMAND, ADD_PLAYER_READY);
                playerReadyData.Put(PLAYER, cgManager.Me.ToCobraObject());
                cgManager.SendRoomMessage(playerReadyData, true);
            }
        }

        // Card Passing Message.
        protected void CardPassingMessage(string key, params string[] args)
        {
            // The passing text is optional; without it the message is silently skipped.
            if (_passingText != null) _passingText.SetKey(key, args);
        }

        protected void ClearCardPassingMessage()
        {
            // Setting an empty key clears the passing message once a card moves onto the local
            // pile.
            CardPassingMessage(string.Empty, null);
        }

        #endregion
    }
}
