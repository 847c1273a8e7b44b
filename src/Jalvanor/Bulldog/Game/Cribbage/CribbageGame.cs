/*
 * Runs a cribbage round for two players on top of ClassicGame. Six cards are dealt to each hand,
 * and players take turns throwing cards onto the table until four lie there, after which the
 * master moves them into the dealer's crib. A start card is turned, then cards are played one at a
 * time with the running table count kept at 31 or below, and finally each hand and the crib are
 * shown and scored. The master client drives turns by calling ActivatePlayer with one of two
 * request actions; card-enter events then advance the phase kept in _gameState through
 * HandleOnCardEnterRegion. Points flow through AddPoints into the PointManager, the score list
 * behind the grid view and the avatar labels, and room commands are logged in _actions so
 * DetermineAIHandling can resume an unfinished step when a new master takes over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using Random = UnityEngine.Random;
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable FieldCanBeMadeReadOnly.Global
namespace JalvaNor.Bulldog.Game.Cribbage
{
	public class CribbageGame : ClassicGame
    {
        /// <summary>
        /// Drives the click-by-click show sequence; each step removes its own handler from the
        /// button's OnClick and adds the next one, so one click advances exactly one step.
        /// </summary>
        public BaseGameButton _nextButton;

        /// <summary>
        /// Opens and closes _scoreScreen through ToggleScoreScreen, which InitializeScoreScreen
        /// hooks to this button once.
        /// </summary>
        public BaseGameButton _showScoreButton;
        public GameObject _scoreScreen;

        /// <summary>
        /// Lists _scoreList newest first; its row and count callbacks are set in
        /// InitializeScoreScreen, and AddPoints calls RefreshData after every entry.
        /// </summary>
        public UILegacyGridView _gridview;

        /// <summary>
        /// Switched on at the first click-driven show step; the five value labels below are
        /// rewritten by SetCombinationTable for each scored hand or crib.
        /// </summary>
        public GameObject _combinationTable;
        public LocalizedUIText _pairsValue;
        public LocalizedUIText _runsValue;
        public LocalizedUIText _fifteensValue;
        public LocalizedUIText _hisKnobsValue;
        public LocalizedUIText _flushValue;

        /// <summary>
        /// Mirrors whether _scoreScreen is active; only ToggleScoreScreen flips it, so it must stay
        /// in step with the object's real state.
        /// </summary>
        private bool _scoreScreenIsActive;

        /// <summary>
        /// Every score entry passed through AddPoints, in the order earned; the grid view reads it
        /// from the end so the newest row comes first.
        /// </summary>
        private List<CribbageScoreData> _scoreList = new List<CribbageScoreData>();

        /// <summary>
        /// History of every room command received, appended before the command is validated.
        /// DetermineAIHandling compares the last entry with the discard-start command to tell
        /// whether a table clear was under way when the master changed.
        /// </summary>
        private List<string> _actions = new List<string>();

        /// <summary>
        /// Cards entering this region trigger the his-heels check and the master's first play
        /// request.
        /// </summary>
        const string REGION_ID_STARTCARD = "StartCard";
        public const string REGION_ID_CRIB = "crib";

        /// <summary>
        /// The two request actions let HandleOnCardEnterRegion tell, through the active player's
        /// last action, whether a card on the table is a crib throw or a played card. The start and
        /// end discard commands bracket each table clear as room messages.
        /// </summary>
        const string MASTER_REQUEST_ACTION_THROW_CRIBCARD = "RequestThrowCribCard";
        const string MASTER_REQUEST_ACTION_THROW_PLAYCARD = "RequestThrowPlayCard";
        const string MASTER_ACTION_START_DISCARD_TO_DISCARDPILES = "StartDiscardToDiscardPile";
        const string MASTER_ACTION_END_DISCARD_TO_DISCARDPILES = "DoneDiscardToDiscardPile";

        /// <summary>
        /// Counts cards arriving in hands during the show phase; on the eighth arrival ShowScores
        /// starts. With two players each keeping four cards after the crib throws, eight is the
        /// number GiveCardsBackToPlayer returns from the discard piles.
        /// </summary>
        int _countInHand = 0;

        PointManager _pointManager;
        CribbageUtil _cribbageUtil;

        CribbageAIContainer _aiContainer;
        GameStateUtil _gameStateUtil;
        /// <summary>
        /// Returns a new sorted, team-free generator on every read.
        /// </summary>
        public override BaseGame.IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get { return new BaseGame.ScoreScreenInfoGeneraterSortedNoTeams(true); }
        }
        public override GameStateUtil GameStateUtil
        {
            get { return _gameStateUtil; }
        }
        public override IAIContainer AIContainer
        {
            get { return _aiContainer; }
        }
        


        /// <summary>
        /// Gates only the private Log helper; direct DebugConsole.Log and Debug.Log calls print
        /// regardless.
        /// </summary>
        private bool _isDebugging = true;

        /// <summary>
        /// Tracks the current phase (crib, play or show), the dealer's crib region name set by
        /// StartCribPhase, and the flag that decides whether a go still earns a point.
        /// </summary>
        private CribbageGameState _gameState = new CribbageGameState();
        
        
        /// <summary>
        /// Shared turn pointer. SetNextPlayer and ActivateNextPlayerDuringPlayRound set it,
        /// ShowScores reuses it to credit the crib to the dealer, and DetermineAIHandling passes it
        /// to StartNextPlayRound when resuming a table clear. Null after SetNextPlayer means
        /// neither player can play.
        /// </summary>
        private CobraPlayer _nextPlayer;
        /// <summary>
        /// Numbers the counts of the play phase for the state log; starts at 1, and the master
        /// raises it before each new count.
        /// </summary>
        private int _sequence = 1;

        /// <summary>
        /// Show-phase total per player. MoveCardsForShows adds to any existing entry, so the dealer
        /// ends with hand plus crib.
        /// </summary>
        private Dictionary<CobraPlayer, int> _showScoreDictionary = new Dictionary<CobraPlayer, int>();

        public CribbageGameState GameState
        {
            get { return _gameState; }
        }

        /// <summary>
        /// Sets the layout and deck paths, starts the state log (passing the first player in the
        /// room), builds the AI container and caches the PointManager that every AddPoints call
        /// uses.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            gameDataPath = "GameConfig/Layout/Cribbage";
            deckDataPath = "GameConfig/DeckData/Cribbage_data";

            _gameStateUtil = new CribbageStateUtil("1.0");
            _gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
            _aiContainer = new CribbageAIContainer(this);
            _pointManager = GameManager.Singleton.PointManager;
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
            // Rank order runs from 13 down to 1, so higher ranks sort first; suits go spades,
            // hearts, clubs, diamonds.
            CCGManager.RankSortIndex = new List<int>(){13,12,11,10,9,8,7,6,5,4,3,2,1};
            CCGManager.SuitSortIndex = new List<SUIT> {SUIT.SPADES,SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS};
            // Hooks the score button and the grid view callbacks so later AddPoints refreshes can
            // build rows.
            InitializeScoreScreen();

            
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();
            
            // Turns off the collider of every region except the one whose name equals
            // _gameState.RegionNameCrib. The foreach casts each IRegion to RegionView, which
            // throws if a region is of another type.
            List<IRegion> regions = cgManager.GetRegions();
            foreach (RegionView regionView in regions)
            {
                if (regionView.GetData().Name != _gameState.RegionNameCrib)
                {
                    regionView.GetComponent<Collider>().enabled = false;
                }
            }
            
        }

        protected override void AssignPlayersToRegions()
        {
            // Rotates seats so the local player lands on layout player id 0. For two players with
            // myIndex 1: i = 0 gives cur = (0 + 2 - 1) % 2 = 1, and i = 1 gives cur = 0. Adding
            // Count before subtracting keeps cur non-negative.
            int myIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int cur = (i + GameManager.Singleton.CurrentRoom.Players.Count - myIndex) % GameManager.Singleton.CurrentRoom.Players.Count;
                foreach (IRegion region in cgManager.GetRegionsByPlayerId(cur))
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }


       protected override void AssignPlayersToAvatars()
        {
            // The avatar slot is the seat id of the player's hand region, so avatars follow the
            // rotation done in AssignPlayersToRegions; each label starts from the player's
            // last-round points.
            foreach (CobraPlayer player in cgManager.Room.Players)
            {
                IRegion hand = cgManager.GetRegion(player, REGION_NAME_HAND);
                int seat = hand.GetData().PlayerId;
                avatars[seat].avatarView.ShowLabel = true;
                avatars[seat].SetPlayer(hand.GetPlayer());
                SetLabelPoints(player,_pointManager.GetPointsLastRound(player));
            }
            ShowAllAvaters();
        }

        protected override void StartGame()
        {
            // The dealer saved by PrepareGameData is read back and the player after it becomes
            // dealer, so the deal passes on from one game to the next.
            object value = null;
            GameManager.Singleton.GameData.TryGetValue("dealer", out value);
            CobraPlayer dealer = value as CobraPlayer;
            CGManager.Dealer = CGManager.GetNextPlayer(dealer);
            CGManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        protected override void StartDealingCards()
        {
            ShowDealerIcon();
            // Hand region ids are collected in room order, and Deal sends six cards to each of
            // them from startRegion.
            List<String> regionIds = new List<string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                regionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
            }

            cgManager.Deal(startRegion, 6, new int[] { 1 }, regionIds.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        protected override void CompleteDealIfNeeded()
        {
            // Finishes an interrupted animated deal at once: every card goes back to the deck and
            // six are dealt instantly from the deck region to each hand. The flag is set first, so
            // a second call does nothing.
            if (!dealIsFinished)
            {
                dealIsFinished = true;
                ReturnAllCardsToDeck();

                List<String> regionIds = new List<string>();
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    regionIds.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
                }
                cgManager.InstantDeal(REGION_ID_DECK, 6, new int[] { 1 }, regionIds.ToArray());
            }
        }



        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);
            // _cribbageUtil is created only here; DeterminePlayableCards and
            // GetPossibleCardsToPlay read it, so EnableUI below must come after this line.
            _cribbageUtil = new CribbageUtil(CCGManager, true);
            _gameStateUtil.SetPlayerInfo(cgManager, false);
            // Only the local hand is sorted by rank.
            CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND).SetSort("rank");


            EnableUI(true);

            if (cgManager.IsMaster)
            {
                // Only the master starts the crib phase, asking the player after the dealer to
                // throw first.
                cgManager.ActivatePlayer(GetNotDealingPlayer(), MASTER_REQUEST_ACTION_THROW_CRIBCARD, DEFAULT_ACTION_TIME, false);
            }
            string dealerCribRegionId = cgManager.GetRegion(cgManager.Dealer, REGION_ID_CRIB).GetData().Id;
            // Recorded outside the master check, so non-master clients also know the dealer's crib
            // region for the crib move, the crib-full check and the crib show.
            _gameState.StartCribPhase(dealerCribRegionId);

        }

        //MASTER DRIVEN ACTIONS (MASTER ASKS A PLAYER TO 'THROW' A CARD
        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            // Runs whenever a player is activated. Any action other than the two throw requests
            // raises an exception, so a new request type must be added to this check.
            base.HandleOnPlayerActivatedWithAction(player, action, time);
            EnableUI(true);
            if (MASTER_REQUEST_ACTION_THROW_CRIBCARD.Equals(action) || MASTER_REQUEST_ACTION_THROW_PLAYCARD.Equals(action))
            {
                Log("Getting cards for ai");
                _aiContainer.GetCardToPlay(player,cgManager.GetRegion(REGION_ID_TABLE));
                OnPlayerMustThrowCard(player);
                
            }
            else
            {
                throw new Exception("You used an unsupported action: " + action);
            }


        }

        void OnPlayerMustThrowCard(CobraPlayer player)
        {
            // On the local player's turn, holds and card movement are cancelled before playable
            // cards are worked out; on an opponent's turn every local card is disabled so nothing
            // can be thrown out of turn.
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                
                DeterminePlayableCards();
 
            }
            else
            {
                List<IRegionObject> cards = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND).GetRegionObjectList();
                foreach (IRegionObject card in cards)
                {
                    DisableCard(card);
                }
            }

        }

        public void DeterminePlayableCards()
        {
            List<IRegionObject> cards = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND).GetRegionObjectList();
            // In the play phase a card stays playable only if the count would stay at 31 or below:
            // with the table at 25, a card of value 6 makes 31 and stays enabled, while a card of
            // value 7 makes 32 and is disabled. Outside the play phase every card is enabled.
            int tableValue = _cribbageUtil.GetTableValue();
            foreach (IRegionObject card in cards)
            {
                if (_gameState.IsPlayPhase() && tableValue + ((ClassicCard)(card.GetData())).Value > 31)
                {
                    DisableCard(card);
                }
                else
                {
                    // The table is opened for drops here only when at least one card is enabled;
                    // if none is, CanDropCards keeps its current value unless EnableUI sets it
                    // afterwards.
                    cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
                    EnableCard(card);
                }
            }
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            // Non-master clients return at once; only the master schedules automatic throws.
            if (!cgManager.IsMaster)
            {
                return;
            }
            if (player.IsAI())
            {
                DebugConsole.Log("ActivateAIHandling() : Starting AI");
                int countInHand = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
                // The AI delay scales with hand size through t = (cards - 1) / 7, so six cards
                // give 5/7 and one card gives 0. Mathf.Lerp clamps t to 0..1, so an empty hand (t
                // = -1/7) uses the no-cards bounds.
                float minValue = Mathf.Lerp(DELAY_AI_MIN_NO_CARDS, DELAY_AI_MIN_ALL_CARDS, (countInHand - 1) / 7f);
                float maxValue = Mathf.Lerp(DELAY_AI_MAX_NO_CARDS, DELAY_AI_MAX_ALL_CARDS, (countInHand - 1) / 7f);
                // Random.Range picks a float between the two bounds; Mathf.Min with a single
                // argument returns it unchanged.
                float delay = Mathf.Min(Random.Range(minValue, maxValue));

                StartPlayerCoroutine(player, AutoThrowCard(player, delay));
            }
            else if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
            {
                // A human in quick play has a card thrown for them once the given action time runs
                // out.
                StartPlayerCoroutine(player, AutoThrowCard(player, time));
            }
        }

        /// <summary>
        /// Points are booked as they are earned, through AddPoints, so nothing is totalled here.
        /// </summary>
        protected override void CalculateScores()
        {

        }

        IEnumerator ShowScores()
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);

            // Shows run in order: the non-dealer's hand, the dealer's hand, then the crib. Each is
            // awaited with yield return StartCoroutine, so it finishes before the next starts.
            // _nextPlayer is still the dealer for the crib show, so the crib score goes to the
            // dealer.
            _nextPlayer = GetNotDealingPlayer();
            List<IRegionObject> cards = cgManager.GetRegion(_nextPlayer, REGION_NAME_HAND).GetRegionObjectList();
            yield return StartCoroutine(MoveCardsForShows(cards, cgManager.GetRegion(_nextPlayer, REGION_NAME_HAND).GetData().Id, _nextPlayer));

            _nextPlayer = cgManager.Dealer;
            cards = cgManager.GetRegion(_nextPlayer, REGION_NAME_HAND).GetRegionObjectList();
            yield return StartCoroutine(MoveCardsForShows(cards, cgManager.GetRegion(_nextPlayer, REGION_NAME_HAND).GetData().Id, _nextPlayer));
            cards = cgManager.GetRegion(_gameState.RegionNameCrib).GetRegionObjectList();
            yield return StartCoroutine(MoveCardsForShows(cards, cgManager.GetRegion(_gameState.RegionNameCrib).GetData().Id, _nextPlayer));
            ((CribbageStateUtil)_gameStateUtil).AddShowScoreNode(_showScoreDictionary);
            // The show node is recorded outside the master check; only the master sends the
            // round-finished message.
            if (cgManager.IsMaster)
            {
             
                yield return StartCoroutine(EndRound());
            }
        }


        IEnumerator MoveCardsForShows(List<IRegionObject> cards, string region, CobraPlayer player)
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
            // Four slots, so at most four cards can be laid out; a fifth card would index past
            // xPos.
            int[] xPos = new[] { -225, -75, 75, 225 };
            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].FaceUp();

                Place(cards[cardIndex], cardIndex);
                cards[cardIndex].Place(cgManager.TransformCenterPosition(xPos[cardIndex], 0f), GetRandomRotation());
                
            }
            // Scores the region's cards together with the start card; AddPoints books each entry,
            // and the entries are summed for the show total.
            List<CribbageScoreData> scoreList = _cribbageUtil.CalculateShowScore(region, REGION_ID_STARTCARD);

            AddPoints(scoreList);
            int score = 0;
            foreach (CribbageScoreData data in scoreList)
            {
                score += data.Score;
            }
            // A player already in the dictionary has the earlier show added in: a dealer with 8
            // from the hand and 4 from the crib ends with 12.
            if (_showScoreDictionary.ContainsKey(player))
            {
                score += _showScoreDictionary[player];
                _showScoreDictionary.Remove(player);
            }
            _showScoreDictionary.Add(player, score);
            SetCombinationTable(scoreList);
            yield return new WaitForSeconds(DELAY_BEFORE_AUTO_HIDE_LAST_TRICK);
            // After a pause the cards are moved off screen to x = 1000, last card first.
            for (int cardIndex = cards.Count - 1; cardIndex >= 0; cardIndex--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].Place(cgManager.TransformCenterPosition(1000f, 0f), GetRandomRotation());
            }

        }

        IEnumerator EndRound()
        {
            // Waits one frame before reporting the round finished.
            yield return null;
            SendRoundFinishedMessage();
        }

        protected override void CalculatePlayerWinnings()
        {
            // maxScore starts at -1, so the first non-negative score replaces it. For two players
            // with 30 and 22, 30 sets the maximum and 22 is lower, so there is no draw; with 30
            // and 30 the second equals the maximum and marks a draw.
            int maxScore = -1;
            bool draw = false;
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                if (_pointManager.GetPointsLastRound(player) > maxScore)
                {
                    maxScore = _pointManager.GetPointsLastRound(player);
                }
                else if (_pointManager.GetPointsLastRound(player) == maxScore)
                {
                    draw = true;
                }

            // The game is credited only to the local player, and only when they hold the top score
            // without a draw.
            if (!draw && _pointManager.GetPointsLastRound(cgManager.Me) == maxScore)
            {
                Log("GainCurrentGame for :" + cgManager.Me + "with score : " + _pointManager.GetPointsLastRound(cgManager.Me) + " and maxscore = " + maxScore);
                GameManager.Singleton.GainCurrentGame();
            }

            // Final scores go to the state log as strings, one per player in room order.
            Dictionary<CobraPlayer, string> scoreDictionary = new Dictionary<CobraPlayer, string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                scoreDictionary.Add(player, GameManager.Singleton.PointManager.GetPointsLastRound(player) + string.Empty);
            }
            _gameStateUtil.GameEnded(scoreDictionary);
            Debug.Log(_gameStateUtil.ToString());

        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();
            // Saved so the next StartGame can pass the deal to the following player.
            GameManager.Singleton.GameData["dealer"] = cgManager.Dealer;
        }

        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            // Starts from the int extremes so the first player sets both bounds.
            int maxScore = Int32.MinValue;
            int minScore = Int32.MaxValue;
            foreach (CobraPlayer currentPlayer in GameManager.Singleton.CurrentRoom.Players)
            {
                int score = _pointManager.GetPointsLastRound(currentPlayer);
                maxScore = Mathf.Max(maxScore, score);
                minScore = Mathf.Min(minScore, score);
            }
            // For example, scores of 30 and 22 give a gap of 8. The lowest-scoring player gets
            // the negative value.
            int scoreGap = maxScore - minScore;
            Log("MedScore that GetGameEntryDataValue2 returns: " + scoreGap);
            
            // On a tie every score equals minScore and the gap is 0, so the sign makes no
            // difference.
            if(_pointManager.GetPointsLastRound(player) == minScore)
                return scoreGap * -1;
            return  scoreGap;
        }



        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            // The same 31 rule as DeterminePlayableCards, written the other way round: a card is
            // kept when the phase is not play or the count stays at 31 or below. An empty hand
            // gives an empty list.
            List<IRegionObject> cards = CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> playableCards = new List<IRegionObject>();

            int tableValue = _cribbageUtil.GetTableValue();
            foreach (IRegionObject card in cards)
            {
                if (!_gameState.IsPlayPhase() || tableValue + ((ClassicCard)(card.GetData())).Value <= 31)
                {
                    playableCards.Add(card);
                }
            }

            return playableCards;
        }

        //REQUEST HANDLING
        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
        {
            Debug.Log("HandleOnRequestCardMoveToRegion(): Request card move\nplayer: " + player + "\ncard: " + card + "\nregion: " + region);

            // Only the active player may move a card, and only onto the table; any other region or
            // player gets false.
            if (player == cgManager.ActivePlayer)
            {
                if (region.GetData().Id == REGION_ID_TABLE)
                {

                    DebugConsole.Log("HandleOnRequestCardMoveToRegion() : Calculating tableValue: " + (_cribbageUtil.GetTableValue() + ((ClassicCard)card.GetData()).Value));
                    if (_gameState.IsPlayPhase() && _cribbageUtil.GetTableValue() + ((ClassicCard)(card.GetData())).Value > 31)
                    {
                        DebugConsole.Log("HandleOnRequestCardMoveToRegion() : Can't drop this card because table value would be higher than 31.");
                        return false;
                    }
                    // Besides repeating the 31 rule, the Contains check requires the card to be in
                    // the requesting player's own hand.
                    return GetPossibleCardsToPlay(player, region).Contains(card);

                }
            }
            return false;
        }


        //RECIEVE MESSAGES AS RESULT
        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);
            // Each arrival closes the table for drops until the next activation reopens it through
            // EnableUI or DeterminePlayableCards.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;

            switch (region.GetData().Id)
            {


                case REGION_ID_TABLE:
                    // The same table region receives crib throws and played cards, so the active
                    // player's last requested action decides which handler runs.
                    switch (GetPlayerLastAction(cgManager.ActivePlayer))
                    {
                        case MASTER_REQUEST_ACTION_THROW_CRIBCARD:
                            HandleCribCardEnterTable(card);
                            break;
                        case MASTER_REQUEST_ACTION_THROW_PLAYCARD:
                            HandlePlayCardEnterTable(card);
                            break;
                        default:
                        {
                            DebugConsole.Log("<color=red>Card thrown with the last action not being a master request: " + _actions.LastOrDefault() + "</color>");
                            break;
                        }
                    }
                    break;
                case REGION_ID_STARTCARD:
                    // A null from HisHeels is treated as no points: AddPoints skips it and the
                    // state log gets 0; otherwise the log gets the first entry's score.
                    AddPoints(_cribbageUtil.HisHeels(card));
                    if (_cribbageUtil.HisHeels(card) != null)
                    {
                        ((CribbageStateUtil)_gameStateUtil).AddStartCardNode(card, cgManager.Dealer, _cribbageUtil.HisHeels(card).First().Score);
                    }
                    else
                    {
                        ((CribbageStateUtil)_gameStateUtil).AddStartCardNode(card, cgManager.Dealer, 0);
                    }
                    // After the start card is placed, the master asks the non-dealer to lead the
                    // play.
                    if (cgManager.IsMaster)
                    {
                        cgManager.ActivatePlayer(GetNotDealingPlayer(), MASTER_REQUEST_ACTION_THROW_PLAYCARD, DEFAULT_ACTION_TIME, true);
                    }
                    break;
            }
            // The second switch keys on region name rather than id, so one case covers the hand
            // region of either player.
            switch (region.GetData().Name)
            {
                case REGION_NAME_HAND:
                    // Hand arrivals count only in the show phase, so the deal into hands never
                    // starts the show.
                    if (_gameState.IsShowPhase())
                    {
                        _countInHand++;
                        if (_countInHand == 8)
                        {
                            StartCoroutine(ShowScores());
                        }
                    }
                    break;

                case REGION_ID_CRIB:
                    // When the crib holds four cards the play phase begins; inside StartPlayPhase
                    // only the master turns the start card.
                    if (region.GetRegionObjectList().Count == 4)
                    {
                        StartPlayPhase();
                    }
                    break;
            }

        }

        void HandleCribCardEnterTable(IRegionObject card)
        {
            ((CribbageStateUtil)_gameStateUtil).AddCribNode(card, card.GetOwner());
            List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();

            // With two players the master alternates throws until four cards lie on the table:
            // non-dealer, dealer, non-dealer, dealer. At four, every region stops taking cards and
            // the master moves them into the crib.
            if (cardsOnTable.Count < 4)
            {
                if (cgManager.IsMaster)
                {
                    EnableUI(true);
                    _nextPlayer = cgManager.GetNextPlayer();
                    cgManager.ActivatePlayer(_nextPlayer, MASTER_REQUEST_ACTION_THROW_CRIBCARD, DEFAULT_ACTION_TIME, true);
                }
            }
            else
            {
                List<IRegion> regions = cgManager.GetRegions();
                foreach (IRegion region in regions)
                {
                    region.GetData().CanTakeCards = false;
                }


                if (cgManager.IsMaster)
                {


                    StartCoroutine(MoveCardsToCrib(cardsOnTable));
                }
            }
        }

        IEnumerator MoveCardsToCrib(List<IRegionObject> cardsOnTable)
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);

            IRegion reg = CGManager.GetRegion(_gameState.RegionNameCrib);
            // The loop needs each MoveCardToRegion to take the card out of the list returned by
            // GetRegionObjectList; otherwise it never ends. CanTakeCards is restored once the
            // table is empty.
            while (cardsOnTable.Count > 0)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cgManager.MoveCardToRegion(cardsOnTable[0], reg);
            }

            List<IRegion> regions = cgManager.GetRegions();
            foreach (IRegion region in regions)
            {
                region.GetData().CanTakeCards = true;
            }
        }

        void HandlePlayCardEnterTable(IRegionObject card)
        {

            List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();


            // The running count is announced for the active player before the table is scored.
            MonoSingleton<QuickChat>.Instance.Say(cgManager.ActivePlayer, false, "game.cribbage.tableValueIs", (_cribbageUtil.GetTableValue() + string.Empty));
            // Play-phase combinations are scored from every card now on the table; the same
            // calculation runs again to get the total for the log entry.
            AddPoints(_cribbageUtil.CalculatePlayPhaseScore(cardsOnTable));
            ((CribbageStateUtil)_gameStateUtil).AddPlayCardNode(_sequence, card.GetOwner(), card, _cribbageUtil.CalculatePlayPhaseScore(cardsOnTable).Sum(value => value.Score));
            ActivateNextPlayerDuringPlayRound();
        }

        void ActivateNextPlayerDuringPlayRound()
        {
            // Stops every coroutine on this component, which cancels a pending AutoThrowCard so a
            // timed throw cannot land after the card already played.
            StopAllCoroutines();
            SetNextPlayer();
            // A non-null next player means someone can still play in this count.
            if (_nextPlayer != null)
            {
                if (cgManager.IsMaster)
                {
                    DebugConsole.Log("Activating next player: " + _nextPlayer);
                    cgManager.ActivatePlayer(_nextPlayer, MASTER_REQUEST_ACTION_THROW_PLAYCARD, DEFAULT_ACTION_TIME, true);
                }
            }
            else
            {
                // Nobody can play, so the count ends. Each player with an empty hand is marked,
                // and FirstPlayerIsGo is called for it.
                int countOfPlayersWithValidCards = 0;
                _gameState.ResetFirstGo();
                // One slot per player, so this block handles at most two players.
                bool[] emptyHand = {false, false};
                for (int i = 0; i < CGManager.Room.Players.Count; i++)
                {
                   CobraPlayer player = CGManager.Room.Players[i];
                    List<IRegionObject> cardsInHand = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                    DebugConsole.Log("cards In hand during StartNextPlayRound: " + CombinationUtil.CardsToString(cardsInHand));
                    if (cardsInHand.Count == 0)
                    {
                        _gameState.FirstPlayerIsGo();
                        emptyHand[i] = true;
                    }
                    else
                    {
                        countOfPlayersWithValidCards++;
                    }
                }

                // A point goes to each player still holding cards, but only when exactly one such
                // player remains and IsFirstGo is false after the loop.
                if (!_gameState.IsFirstGo() && countOfPlayersWithValidCards == 1)
                {
                    for (int i = 0; i < CGManager.Room.Players.Count; i++)
                    {
                        CobraPlayer player = CGManager.Room.Players[i];
                        bool emptyHand1 = emptyHand[i];
                        if (!emptyHand1)
                        {
                            AddPoints(new CribbageScoreData(player, "game.cribbage.go", 1));
                            DebugConsole.Log("Adding point for starting the playround alone to " + player);
                        }
                    }
                }


                // The next count is led by the active player if they still hold cards, otherwise
                // by the player after them.
                _nextPlayer = cgManager.ActivePlayer;
                List<IRegionObject> cardsForActivePlayer = cgManager.GetRegion(_nextPlayer, REGION_NAME_HAND).GetRegionObjectList();
                if (cardsForActivePlayer.Count <= 0)
                {
                    _nextPlayer = cgManager.GetNextPlayer();
                }

                Log("_nextPlayer : " + _nextPlayer);
                
                DebugConsole.Log("countOfPlayersWithValidCards = "+countOfPlayersWithValidCards);
                // If any cards remain, only the master raises _sequence and starts the next count;
                // when every hand is empty, the show phase starts outside the master check.
                if (countOfPlayersWithValidCards > 0)
                {
                    DebugConsole.Log("New round starting with _gameState.IsFirstGo() = " + _gameState.IsFirstGo());
                    if (cgManager.IsMaster)
                    {
                        _sequence++;
                        StartCoroutine(StartNextPlayRound(_nextPlayer));
                    }
                }
                else
                {
                    StartCoroutine(StartShowPhase());
                }
            }
        }

        IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            cgManager.CancelTouchOnHoldingCards();
			cgManager.StopAllMovement();
            // The AI chooses the card, for AI players and for timed-out humans alike, and it goes
            // onto the table through PlayCardToRegion.
            IRegion reg = CGManager.GetRegion(REGION_ID_TABLE);
            IRegionObject card = _aiContainer.GetCardToPlay(player,reg);
            PlayCardToRegion(card, reg);
        }

        void SetNextPlayer()
        {
            // If the opponent cannot play without passing 31, that is a go and the turn comes back
            // around. The point for the go is only added while IsFirstGo still holds (no go yet in
            // this count).
            _nextPlayer = cgManager.GetNextPlayer();
            // Two-player trace: A has just played, so next is B. If B cannot play, the turn comes
            // back to A, who gets the go point only while IsFirstGo holds. If A cannot play
            // either, _nextPlayer becomes null and the count ends.
            bool go = CheckForGo(_nextPlayer);
            if (go)
            {
                _nextPlayer = cgManager.GetNextPlayer(_nextPlayer);
                if (_gameState.IsFirstGo())
                {
                    DebugConsole.Log("Adding 1 point for first go");
                    AddPoints(new CribbageScoreData(_nextPlayer, "game.cribbage.go", 1));
                    _gameState.FirstPlayerIsGo();
                }
                go = CheckForGo(_nextPlayer);
                if (go)
                {
                    _nextPlayer = null;
                }
            }
        }



        IEnumerator GenerateStartingCard()
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);

            List<IRegionObject> _deckList = cgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList();
            // Integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can
            // be picked; an empty deck would fail on the index.
            IRegionObject _startCard = _deckList[Random.Range(0, _deckList.Count)];

            IRegion reg = CGManager.GetRegion(REGION_ID_STARTCARD);
            // Moving the card into the start-card region fires HandleOnCardEnterRegion, which
            // scores his heels and asks for the first play.
            cgManager.MoveCardToRegion(_startCard, reg);


            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);

            List<IRegion> regions = cgManager.GetRegions();
            foreach (IRegion region in regions)
            {
                // Regions were closed to taking cards when the crib filled; they reopen here after
                // the start card settles.
                region.GetData().CanTakeCards = true;
            }
        }

        bool CheckForGo(CobraPlayer player)
        {

            List<IRegionObject> cardsInHand = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            // A go is when HasValidCards finds nothing playable in the hand.
            return !_cribbageUtil.HasValidCards(cardsInHand);
        }

        IEnumerator StartNextPlayRound(CobraPlayer nextPlayer)
        {

            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
            DebugConsole.Log("StartNextPlayRound()");
            CobraObject data = new CobraObject();

            // One message object is sent twice with COMMAND overwritten, bracketing the clear so a
            // new master can tell from _actions whether it finished.
            data.Put(COMMAND, MASTER_ACTION_START_DISCARD_TO_DISCARDPILES);
            cgManager.SendRoomMessage(data);



            List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            while (cardsOnTable.Count > 0)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);

                IRegionObject card = cardsOnTable[0];
                // Each table card goes to its owner's discard region, where GiveCardsBackToPlayer
                // later collects it for the show.
                cgManager.MoveCardToRegion(card, cgManager.GetRegion(card.GetOwner(), "discard"));
            }

            data.Put(COMMAND, MASTER_ACTION_END_DISCARD_TO_DISCARDPILES);
            cgManager.SendRoomMessage(data);
            // The new count starts with the player picked by ActivateNextPlayerDuringPlayRound.
            cgManager.ActivatePlayer(nextPlayer, MASTER_REQUEST_ACTION_THROW_PLAYCARD, DEFAULT_ACTION_TIME, true);




        }

        void StartPlayPhase()
        {

            _gameState.StartPlayPhase();
            // Crib throws land face down; from the play phase on, cards entering the table turn
            // face up.
            cgManager.GetRegion(REGION_ID_TABLE).GetData().RemoveBehaviour("CARD_ENTER", "FACE_DOWN");
            cgManager.GetRegion(REGION_ID_TABLE).GetData().AddBehaviour("CARD_ENTER", "FACE_UP");
            if (cgManager.IsMaster)
            {
                StartCoroutine(GenerateStartingCard());
            }
        }

        IEnumerator StartShowPhase()
        {
            // Not guarded by IsMaster: regions close, and after the delay the phase switches
            // before the master moves any card, so the hand arrivals from GiveCardsBackToPlayer
            // count toward ShowScores.
            List<IRegion> regions = cgManager.GetRegions();
            foreach (IRegion region in regions)
            {
                region.GetData().CanTakeCards = false;
            }

            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
            _gameState.StartShowPhase();

            if (cgManager.IsMaster)
            {
                CobraObject data = new CobraObject();

                data.Put(COMMAND, MASTER_ACTION_START_DISCARD_TO_DISCARDPILES);
                cgManager.SendRoomMessage(data);

                List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                while (cardsOnTable.Count > 0)
                {
                    yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);

                    IRegionObject card = cardsOnTable[0];
                    cgManager.MoveCardToRegion(card, cgManager.GetRegion(card.GetOwner(), "discard"));
                }

                data.Put(COMMAND, MASTER_ACTION_END_DISCARD_TO_DISCARDPILES);
                cgManager.SendRoomMessage(data);

                DebugConsole.Log("StartShowPhase(): GiveCardsBackToPlayer");
                StartCoroutine(GiveCardsBackToPlayer());
            }

        }

        IEnumerator GiveCardsBackToPlayer()
        {
            yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                IRegion hand = cgManager.GetRegion(player, REGION_NAME_HAND);

                List<IRegionObject> cardsInDiscard = cgManager.GetRegion(player, "discard").GetRegionObjectList();
                DebugConsole.Log("giving " + cardsInDiscard.Count + " back to " + player);

                // As in MoveCardsToCrib, each move must take the card out of cardsInDiscard for
                // the loop to end. Each card arriving in a hand here adds to _countInHand.
                while (cardsInDiscard.Count > 0)
                {
                    yield return new WaitForSeconds(DELAY_BETWEEN_EACH_DEALT_CARD);

                    IRegionObject card = cardsInDiscard[0];
                    cgManager.MoveCardToRegion(card, hand);
                }
            }
        }

        //HELPER METHODS
        CobraPlayer GetNotDealingPlayer()
        {
            // With two players this is the one not dealing, who throws first in the crib phase and
            // leads the play.
            return cgManager.GetNextPlayer(cgManager.Dealer);
        }




        //OVERRIDE DEFAULT MANAGEMENT /// CALL AFTER CALLING BASE.METHOD
        protected override void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
        {
            // Every command is logged in _actions before the switch, so even an unsupported one
            // becomes the last action. Unsupported commands throw inside the try and are only
            // logged, never passed on to the caller.
            base.HandleOnRoomMessage(services, room, sender, data);
            try
            {
                if (data.ContainsKey(COMMAND))
                {
                    string command = data.GetString(COMMAND);
                    _actions.Add(command);
                    switch (command)
                    {

                        case CMD_ROUND_FINISHED:
                        case MASTER_ACTION_START_DISCARD_TO_DISCARDPILES:
                        case MASTER_ACTION_END_DISCARD_TO_DISCARDPILES:
                            break;
                        default: throw new Exception("You send an unsupported SendRoomMessage:" + command);
                    }

                }
            }
            catch (Exception ex)
            {
                DebugConsole.LogException(ex);
            }
        }
        private void AddPoints(CribbageScoreData scoreData)
        {
            _pointManager.AddPoints(scoreData.Player, scoreData.Score);
            _scoreList.Add(scoreData);
            _gridview.RefreshData();
            SetLabelPoints(scoreData.Player, _pointManager.GetPointsLastRound(scoreData.Player));
        }

        private void AddPoints(List<CribbageScoreData> scoreList)
        {
            // Null or empty lists are ignored; the grid and the player's label are refreshed after
            // each entry.
            if (scoreList != null && scoreList.Count > 0)
            {
                foreach (CribbageScoreData scoreData in scoreList)
                {
                    _pointManager.AddPoints(scoreData.Player, scoreData.Score);
                    _scoreList.Add(scoreData);
                    _gridview.RefreshData();
                    SetLabelPoints(scoreData.Player, _pointManager.GetPointsLastRound(scoreData.Player));
                }
            }
        }


        protected override void DetermineAIHandling()
        {
            // Runs when this client becomes master and resumes whatever step the previous master
            // left unfinished, chosen by phase.
            if (!cgManager.IsMaster)
            {
                return;
            }
            Log("I'm the master now and I'm taking over control");

            if (_gameState.IsCribPhase())
            {
                Log("We're in cribphase");

                // No active player means the crib phase never got going, so the non-dealer is
                // asked again; otherwise the AI throws for the active player within their
                // remaining time.
                if (cgManager.ActivePlayer == null)
                {
                    Log("There was no active player so we activate the nonedealer");
                    cgManager.ActivatePlayer(GetNotDealingPlayer(), MASTER_REQUEST_ACTION_THROW_CRIBCARD, DEFAULT_ACTION_TIME, true);
                }
                else
                {
                    Log("Someone was active so we activate his AI for the remaining time");
                    float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, MASTER_REQUEST_ACTION_THROW_CRIBCARD, time);
                }
            }
            else if (_gameState.IsPlayPhase())
            {
                Log("We're in PlayPhase");
                List<IRegionObject> cardsInCrib = cgManager.GetRegion(_gameState.RegionNameCrib).GetRegionObjectList();
                List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                // Crib not yet full: the table cards are moved into the crib. Otherwise, with no
                // one active the non-dealer leads; if the last command started a table clear, the
                // clear is redone for _nextPlayer; else the AI plays for the active player with
                // the remaining time.
                if (cardsInCrib.Count < 4)
                {
                    StartCoroutine(MoveCardsToCrib(cardsOnTable));
                }
                else if (cgManager.ActivePlayer == null)
                {
                    cgManager.ActivatePlayer(GetNotDealingPlayer(), MASTER_REQUEST_ACTION_THROW_PLAYCARD, DEFAULT_ACTION_TIME, true);
                }
                else if (_actions.LastOrDefault() == MASTER_ACTION_START_DISCARD_TO_DISCARDPILES)
                {
                    StartCoroutine(StartNextPlayRound(_nextPlayer));
                }

                else
                {
                    float time = GetAvatar(cgManager.ActivePlayer).GetRemainingTime();
                    ActivateAIHandling(cgManager.ActivePlayer, MASTER_REQUEST_ACTION_THROW_CRIBCARD, time);
                }





            }
            else if (_gameState.IsShowPhase())
            {
                // If the last command was the start of a discard, the table is cleared at once
                // without any delay. Either way, the cards then go back to the hands.
                if (_actions.LastOrDefault() == MASTER_ACTION_START_DISCARD_TO_DISCARDPILES)
                {
                    List<IRegionObject> cardsOnTable = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                    while (cardsOnTable.Count > 0)
                    {
                        IRegionObject card = cardsOnTable[0];
                        int index = GameManager.Singleton.CurrentRoom.Players.IndexOf(card.GetOwner());
                        cgManager.MoveCardToRegion(card, CGManager.GetRegion("discard" + index));
                    }
                    StartCoroutine(GiveCardsBackToPlayer());
                }
                else
                {
                    StartCoroutine(GiveCardsBackToPlayer());
                }
            }
            else
            {
                // Still dealing: the deal is completed at once and the deal-finished handling runs
                // with a null region.
                CompleteDealIfNeeded();
                HandleOnDealFinished(null);
            }

        }

        IEnumerator EndRoundSinglePlayer(List<IRegionObject> cards)
        {
            yield return null;
            // The button is hidden while the crib cards leave the screen, then the round is
            // reported finished.
            _nextButton.gameObject.SetActive(false);
            for (int cardIndex = cards.Count - 1; cardIndex >= 0; cardIndex--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].Place(cgManager.TransformCenterPosition(1000f, 0f), GetRandomRotation());
            }
            SendRoundFinishedMessage();
        }

        void WrapperEndRoundSinglePlayer()
        {
            Log("WrapperEndRoundSinglePlayer");
            // Last click of the chain: sweeps the crib cards off and ends the round.
            IRegion cribRegions = cgManager.GetRegion(_gameState.RegionNameCrib);
            List<IRegionObject> cribCards = cribRegions.GetRegionObjectList();
            StartCoroutine(EndRoundSinglePlayer(cribCards));
        }


        IEnumerator MoveCardsForFirstShowSinglePlayer()
        {
            yield return null;
            // First click of the chain: the non-dealer's hand is turned face up, laid in the four
            // slots and scored, and the combination table is shown.
            _nextButton.gameObject.SetActive(false);

            CobraPlayer player = GetNotDealingPlayer();
            List<IRegionObject> cards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            Log("Moving cards: " + CombinationUtil.CardsToString(cards));
            string region = cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id;

            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].FaceUp();
                this.Place(cards[cardIndex], cardIndex);
            }
            Log("Moving cards: " + CombinationUtil.CardsToString(cards));
            cards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            Log("Moving cards: " + CombinationUtil.CardsToString(cards));
            _combinationTable.SetActive(true);
            List<CribbageScoreData> scoreList = _cribbageUtil.CalculateShowScore(region, REGION_ID_STARTCARD);
            AddPoints(scoreList);
            SetCombinationTable(scoreList);

            _nextButton.Text.Key = "game.cribbage.showNext";
            // Swaps the click handler to the second step, so the next click shows the dealer's
            // hand.
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick -= this.WrapperMoveCardsForFirstShowSinglePayer;
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick += this.WrapperMoveCardsForSecondShowSinglePayer;
            _nextButton.gameObject.SetActive(true);
        }

        void WrapperMoveCardsForFirstShowSinglePayer()
        {
            Log("WrapperMoveCardsForFirstShowSinglePayer");
            StartCoroutine(MoveCardsForFirstShowSinglePlayer());
        }

        IEnumerator MoveCardsForSecondShowSinglePlayer(List<IRegionObject> cards)
        {
            yield return null;
            Log("Moving cards: " + CombinationUtil.CardsToString(cards));

            _nextButton.gameObject.SetActive(false);
            // Sweeps away the cards of the previous show, then lays out and scores the dealer's
            // hand.
            for (int cardIndex = cards.Count - 1; cardIndex >= 0; cardIndex--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].Place(cgManager.TransformCenterPosition(1000f, 0f), GetRandomRotation());
            }

            CobraPlayer player = cgManager.Dealer;
            string region = cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id;
            cards = cgManager.GetRegion(region).GetRegionObjectList();

            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].FaceUp();
                this.Place(cards[cardIndex], cardIndex);
            }

            List<CribbageScoreData> scoreList = _cribbageUtil.CalculateShowScore(region, REGION_ID_STARTCARD);
            AddPoints(scoreList);
            SetCombinationTable(scoreList);

            _nextButton.Text.Key = "game.cribbage.showNext";
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick -= this.WrapperMoveCardsForSecondShowSinglePayer;
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick += this.WrapperMoveCardsForThirdShowSinglePayer;
            _nextButton.gameObject.SetActive(true);
        }

        void WrapperMoveCardsForSecondShowSinglePayer()
        {
            Log("WrapperMoveCardsForSecondShowSinglePayer");
            // The cards passed on are the non-dealing player's hand, which the second step clears
            // before showing the dealer's hand.
            CobraPlayer dealer = GetNotDealingPlayer();
            List<IRegionObject> cards = cgManager.GetRegion(dealer, REGION_NAME_HAND).GetRegionObjectList();
            Log("Moving cards: " + CombinationUtil.CardsToString(cards));
            StartCoroutine(MoveCardsForSecondShowSinglePlayer(cards));
        }


        IEnumerator MoveCardsForThirdShowSinglePlayer(List<IRegionObject> cards)
        {
            yield return null;
            _nextButton.gameObject.SetActive(false);
            // Sweeps the dealer's hand, then shows and scores the dealer's crib; the final click
            // handler ends the round.
            for (int cardIndex = cards.Count - 1; cardIndex >= 0; cardIndex--)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].Place(cgManager.TransformCenterPosition(1000f, 0f), GetRandomRotation());
            }

            CobraPlayer player = cgManager.Dealer;
            string region = cgManager.GetRegion(player, REGION_ID_CRIB).GetData().Id;
            cards = cgManager.GetRegion(region).GetRegionObjectList();
            Log("MoveCardsForThirdShowSinglePlayer cards: " + CombinationUtil.CardsToString(cards));
            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                yield return new WaitForSeconds(DELAY_BETWEEN_EACH_CARD_DISCARD);
                cards[cardIndex].FaceUp();
                this.Place(cards[cardIndex], cardIndex);
            }
            List<CribbageScoreData> scoreList = _cribbageUtil.CalculateShowScore(region, REGION_ID_STARTCARD);
            AddPoints(_cribbageUtil.CalculateShowScore(region, REGION_ID_STARTCARD));
            SetCombinationTable(scoreList);


            _nextButton.Text.Key = "game.cribbage.endRound";
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick -= this.WrapperMoveCardsForThirdShowSinglePayer;
            _nextButton.Button.GetComponent<tk2dUIItem>().OnClick += this.WrapperEndRoundSinglePlayer;
            _nextButton.gameObject.SetActive(true);

        }

        void WrapperMoveCardsForThirdShowSinglePayer()
        {
            Log("WrapperMoveCardsForThirdShowSinglePayer");
            CobraPlayer dealer = cgManager.Dealer;
            IRegion region = cgManager.GetRegion(dealer, REGION_NAME_HAND);
            List<IRegionObject> cards = region.GetRegionObjectList();
            StartCoroutine(MoveCardsForThirdShowSinglePlayer(cards));

        }

        void Place(IRegionObject card, int index)
        {
            // Same four slots as MoveCardsForShows, with a small random offset. Integer
            // Random.Range excludes its maximum, so the x and y offsets run from -5 to 4, while
            // the float rotation runs from -5 to 5.
            float[] xPos = new[] { -225f, -75f, 75f, 225f };
            int xFluctuation = Random.Range(-5, 5);
            int yFluctuation = Random.Range(-5, 5);
            float rotFluctuation = Random.Range(-5f, 5f);
            card.Place(cgManager.TransformCenterPosition(xPos[index] + xFluctuation, yFluctuation), new Vector3(0f, 0f, rotFluctuation));
        }

        Vector3 GetRandomRotation()
        {
            // Float Random.Range includes both ends, so the tilt around z lies between -5 and 5.
            float rotation = Random.Range(-5f, 5.0f);
            return new Vector3(0f, 0f, rotation);
        }





        void ToggleScoreScreen()
        {
            if (_scoreScreenIsActive)
            {
                _scoreScreen.gameObject.SetActive(false);
                _scoreScreenIsActive = false;
            }
            else
            {
                _scoreScreen.gameObject.SetActive(true);
                _scoreScreenIsActive = true;
            }
        }

        void InitializeScoreScreen()
        {
            _showScoreButton.Button.GetComponent<tk2dUIItem>().OnClick += ToggleScoreScreen;
            _gridview.OnRectTransformAtIndex += delegate(UILegacyGridView uiGridView, RectTransform rt, int index)
            {
                // Rows are reversed so the newest entry is on top: with three entries, row 0 shows
                // _scoreList[2] and row 2 shows _scoreList[0].
                index = _scoreList.Count - 1 - index;
                CribbageRow row = rt.GetComponent<CribbageRow>();
                row.left.Key = _scoreList[index].Player.Name();
                row.right.SetKey(_scoreList[index].Message, (_scoreList[index].Score + string.Empty));
            };

            _gridview.OnNumberOfRectTransforms += delegate(UILegacyGridView uiGridView)
            {
                return _scoreList.Count;

            };

            _gridview.Init();
        }

        void SetCombinationTable(List<CribbageScoreData> scoreList)
        {
            // Every label is reset to "0" first, so combinations this hand lacks show zero.
            _runsValue.SetKey("0");
            _pairsValue.SetKey("0");
            _hisKnobsValue.SetKey("0");
            _flushValue.SetKey("0");
            _fifteensValue.SetKey("0");

            foreach (CribbageScoreData scoreData in scoreList)
            {
                switch (scoreData.Message)
                {
                    case "game.cribbage.pair":
                        // Pairs show as total = count times 2; a score of 4 gives "4 = 2* 2".
                        _pairsValue.SetKey(scoreData.Score + " = " + scoreData.Score / 2 + "* 2");
                        break;
                    case "game.cribbage.run":
                        // Divisibility by 3 is tested first, then 4, then 5: a score of 8 shows "8
                        // = 2*4", 12 shows "12 = 4*3", and a score such as 7 matches none and
                        // leaves "0".
                        if (scoreData.Score % 3 == 0)
                        {
                            _runsValue.SetKey(scoreData.Score + " = " + scoreData.Score / 3 + "*3");
                        }
                        else if (scoreData.Score % 4 == 0)
                        {
                            _runsValue.SetKey(scoreData.Score + " = " + scoreData.Score / 4 + "*4");
                        }
                        else if (scoreData.Score % 5 == 0)
                        {
                            _runsValue.SetKey(scoreData.Score + " = " + scoreData.Score / 5 + "*5");
                        }
                        break;

                    case "game.cribbage.flush":
                        _flushValue.SetKey(scoreData.Score + string.Empty);
                        break;

                    case "game.cribbage.hisKnobs":
                        _hisKnobsValue.SetKey(scoreData.Score + string.Empty);
                        break;

                    case "game.cribbage.fifteen":
                        // Fifteens are shown the same way as pairs; when several entries share one
                        // message, the last one written wins.
                        _fifteensValue.SetKey(scoreData.Score + " = " + scoreData.Score / 2 + "* 2");
                        break;
                }
            }
        }

        void Log(string message)
        {
            if (_isDebugging)
            {
                DebugConsole.Log(message);
            }
        }


        void EnableUI(bool enable)
        {
            // Enabling recomputes which local cards are playable; CanDropCards is then set to the
            // flag at the end, overriding whatever DeterminePlayableCards left.
            if (enable)
            {

                DeterminePlayableCards();


            }
            else
            {
                IRegion region = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
                if (region != null)
                {
                    List<IRegionObject> cards = region.GetRegionObjectList();
                    foreach (IRegionObject card in cards)
                    {
                        EnableCard(card);
                    }
                }
            }

            cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = enable;
        }         
    }
}
