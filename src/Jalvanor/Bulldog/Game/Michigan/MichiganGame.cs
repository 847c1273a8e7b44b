/*
 * Runs a networked Michigan card game on top of ClassicGame. It deals the deck to every hand plus
 * a widow region and collects antes onto four boodle piles. Players then chain same-suit cards
 * upward until someone empties their hand. Most turn activation, AI and auto-throw coroutines,
 * antes and round settlement are driven by the master client, which broadcasts room messages.
 * Every client applies those messages through HandleOnRoomMessage to its own dictionaries of
 * player points, rank points and boodle totals. Between games the totals, next dealer and reset
 * flag travel through GameManager.GameData: PrepareGameData writes them, and Awake, StartGame and
 * AssignPointsToBoodleCards read them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;
using UnityEngine;

#pragma warning disable 642

namespace JalvaNor.Bulldog.Game.Michigan
{
	public class MichiganGame : ClassicGame
	{
        /// <summary>
        /// Action time, in seconds, passed when HandleCardOnTable activates the next player; it is
        /// a mutable static, so a change affects every instance.
        /// </summary>
        public static float DELAY_BEFORE_AUTO_PICK = 20f;
        protected MichiganStateUtil _gameStateUtil;

        protected MichiganAIContainer _aiContainer;
        /// <summary>
        /// Chips on each boodle pile, keyed by the four boodle constants; AssignPointsToBoodleCards
        /// either replaces it with the saved dictionary or fills it with zeroes, so every key
        /// exists before the deal adds antes.
        /// </summary>
        private Dictionary<string, int> _pointsPerBoodleCard = new Dictionary<string, int>();
		/// <summary>
		/// Current chip count per player id; it is seeded in AssignPlayerPointsToLabels and
		/// afterwards changed by the room message handlers.
		/// </summary>
		private Dictionary<int, int> _pointsPerPlayer = new Dictionary<int, int>();
		/// <summary>
		/// Points each player carried into this game (0 for a fresh start), saved to GameData
		/// unchanged.
		/// </summary>
		private Dictionary<int, int> _oldPointsPerPlayer = new Dictionary<int, int>();
		/// <summary>
		/// Latest round delta per player id: the winner's take or minus the cards left; each
		/// PlayerRankScore message overwrites rather than adds, and CalculateScores reports it as
		/// cards left per player.
		/// </summary>
		private Dictionary<int, int> _rankPointsPerPlayer = new Dictionary<int, int>();
        private bool _resetGame;
        /// <summary>
        /// Last card that entered a table region; it is null at the start and after a stop card,
        /// which lets the next player lead any allowed card instead of the next card in sequence.
        /// </summary>
        private IRegionObject _lastPlayedCard;

        /// <summary>
        /// Keys of _pointsPerBoodleCard, compared against what MichiganUtil.IsBoodleCard returns;
        /// NO_BOODLE means the card is not a boodle card.
        /// </summary>
        public const string ACE_HEARTS_BOODLE = "ace-hearts-boodle";
        public const string KING_CLUBS_BOODLE = "king-clubs-boodle";
        public const string QUEEN_DIAMONDS_BOODLE = "queen-diamonds-boodle";
        public const string JACK_SPADES_BOODLE = "jack-spades-boodle";
        public const string NO_BOODLE = "no-boodle";
        public TextMeshPro aceHeartsPointsText;
        public TextMeshPro kingClubsPointsText;
        public TextMeshPro queenDiamondsPointsText;
        public TextMeshPro jackSpadesPointsText;
        public GameObject boodleCards;
		/// <summary>
		/// Starting stack; with antes of 4 for a non-dealer or 8 for the dealer, a fresh player can
		/// cover several rounds.
		/// </summary>
		public const int BEGINNING_POINTS = 25;
        public const int BET_ON_BOODLE = 1;
        private const string WIDOW_PLAYER = "player-widow";
        /// <summary>
        /// Substring matched against region Ids to recognise table regions in
        /// HandleOnCardEnterRegion, whereas TABLE_REGION_PLAYER_NAME is the region name used for
        /// lookups by player.
        /// </summary>
        private const string TABLE_REGION_PLAYER_ID = "card-table-region-player-";
        private const string TABLE_REGION_PLAYER_NAME = "card-table-region";
        public override GameStateUtil GameStateUtil => _gameStateUtil;

        public override IAIContainer AIContainer => _aiContainer;

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater => new ScoreScreenInfoGeneraterSortedNoTeams(true);

        protected override void Awake()
		{
			base.Awake();

			// Layout is chosen per player count, e.g. a room of 4 loads
			// "GameConfig/Layout/michigan_4".
			gameDataPath = "GameConfig/Layout/michigan_" + GameManager.Singleton.CurrentRoom.Players.Count;
			deckDataPath = "GameConfig/DeckData/michigan_data";
            _gameStateUtil = new MichiganStateUtil();
            _gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);

		    _aiContainer = new MichiganAIContainer(this);

            // The reset flag is read only when GameData holds an entry under the current theme
            // key; otherwise it keeps its default false.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                _resetGame = (bool) GameManager.Singleton.GameData["resetGame"];
            }
		}

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            // Hand sorting order used by "suit_rank": hearts, diamonds, clubs, spades, and within
            // a suit 1 first, then 13 down to 2.
            CCGManager.SuitSortIndex = new List<SUIT>{SUIT.HEARTS, SUIT.DIAMONDS, SUIT.CLUBS, SUIT.SPADES};
            CCGManager.RankSortIndex = new List<int>{1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2};
        }

        protected override void ApplyPostLayout()
        {
            base.ApplyPostLayout();

            var regions = cgManager.GetRegions();
            // Every region except the discard pile has its collider turned off; drops onto the
            // table are instead gated by CanDropCards in EnableUI.
            IEnumerable<IRegion> test = regions.Where(region => region.GetData().Name != REGION_NAME_DISCARD_PILE);
            foreach (var region in test.Select(region => region as RegionView))
            {
                region.GetComponent<Collider>().enabled = false;
            }

            AssignPointsToBoodleCards();
		}

        private void AssignPointsToBoodleCards()
        {
            // Saved boodle totals are reused only when saved data exists and no reset is pending;
            // the stored dictionary object itself becomes this game's field, so later antes and
            // payouts change it in place.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key) && !_resetGame)
            {
                _pointsPerBoodleCard = (Dictionary<string, int>) GameManager.Singleton.GameData["pointsPerBoodleCard"];
                UpdateBoodlePointLabels();
            }
            else
            {
                // A fresh or reset game starts all four piles at zero.
                _pointsPerBoodleCard.Add(ACE_HEARTS_BOODLE, 0);
                _pointsPerBoodleCard.Add(KING_CLUBS_BOODLE, 0);
                _pointsPerBoodleCard.Add(QUEEN_DIAMONDS_BOODLE, 0);
                _pointsPerBoodleCard.Add(JACK_SPADES_BOODLE, 0);

                UpdateBoodlePointLabels();
            }
        }

        protected override void AssignPlayersToRegions()
        {
            var myPlayerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            for (var i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Rotates seats so the local player always occupies region 0: with 4 players and
                // me at index 2, player 2 maps to region 0, player 3 to 1, player 0 to 2 and
                // player 1 to 3.
                var regionIndex = (i + GameManager.Singleton.CurrentRoom.Players.Count - myPlayerIndex) % GameManager.Singleton.CurrentRoom.Players.Count;
                var regionsForIndex = cgManager.GetRegionsByPlayerId(regionIndex);
                foreach (var regionForIndex in regionsForIndex)
                {
                    regionForIndex.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void AssignPlayersToAvatars()
        {
            foreach (var player in cgManager.Room.Players)
            {
                var region = cgManager.GetRegion(player, REGION_NAME_HAND);
                // The avatar slot is the hand region's PlayerId, i.e. the rotated seat from
                // AssignPlayersToRegions.
                var regionIndex = region.GetData().PlayerId;
                avatars[regionIndex].avatarView.ShowLabel = true;
                avatars[regionIndex].SetPlayer(region.GetPlayer());
            }

            ShowAllAvaters();
            // The per-player dictionaries get their entries here, so this must run before the deal
            // finishes, where antes index them by player id.
            AssignPlayerPointsToLabels();
        }

        /// <summary>
        /// Seeds the three per-player dictionaries from PointManager. A stored total of zero is
        /// treated as a new player, who starts at 25 with old points 0; otherwise current and old
        /// points both take the stored value. Rank points always start at 0. It expects to run once
        /// per game, since a second call would throw on duplicate ids in Add.
        /// </summary>
        private void AssignPlayerPointsToLabels()
        {
            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (_resetGame)
                {
                    // A pending reset wipes stored totals first, so every player falls into the
                    // zero branch below and restarts at BEGINNING_POINTS.
                    GameManager.Singleton.PointManager.ResetPoints(player);
                }

                var points = GameManager.Singleton.PointManager.GetPoints(player);
                _rankPointsPerPlayer.Add(player.Id(), 0);
                if (points == 0)
                {
                    _pointsPerPlayer.Add(player.Id(), BEGINNING_POINTS);
                    _oldPointsPerPlayer.Add(player.Id(), 0);
                    SetLabelPoints(player, BEGINNING_POINTS);
                }
                else
                {
                    _oldPointsPerPlayer[player.Id()] = points;
                    _pointsPerPlayer[player.Id()] = points;
                    SetLabelPoints(player, points);
                }
            }

            // The reset is consumed here, so PrepareGameData later stores false unless
            // HandleEndGame or a ResetGame message sets it again.
            if (_resetGame)
            {
                _resetGame = false;
            }
        }

        protected override void StartGame()
        {
            // The saved dealer is the player after the previous dealer, written by
            // PrepareGameData, so the deal rotates from game to game; with no saved data the first
            // room player deals.
            if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
            {
                cgManager.Dealer = (CobraPlayer) GameManager.Singleton.GameData["dealer"];
            }
            else {
                cgManager.Dealer = GameManager.Singleton.CurrentRoom.Players[0];
            }
            
            cgManager.ShuffleCards(REGION_ID_DECK, ShuffleType.FULL);
        }

        protected override void StartDealingCards()
        {
            boodleCards.gameObject.SetActive(true);
            ShowDealerIcon();

            // The deck is dealt along GetDealPattern into the widow region followed by every hand
            // in dealing order, dealer last.
            cgManager.Deal(
                REGION_ID_DECK,
                1,
                GetDealPattern(),
                GetDealRegionsInOrder().ToArray(),
                BaseGame.DELAY_BETWEEN_EACH_DEALT_REGION,
                BaseGame.DELAY_BETWEEN_EACH_DEALT_CARD);
        }
        
        protected override void CompleteDealIfNeeded()
        {
            DebugConsole.Log("Instant deal was needed");
            // Logs even when nothing needs doing; if the animated deal already finished this
            // returns, otherwise all cards go back to the deck and the same pattern and region
            // order are dealt instantly.
            if (dealIsFinished) return;

            dealIsFinished = true;
            ReturnAllCardsToDeck();
            cgManager.InstantDeal(REGION_ID_DECK, 1, GetDealPattern(), GetDealRegionsInOrder().ToArray());
        }

		protected override void HandleOnDealFinished(IRegion fromRegion)
        {
			base.HandleOnDealFinished(fromRegion);

            // Antes: the dealer pays 2 onto each of the four piles (8 total) and every other
            // player 1 each (4 total). For example, a dealer with 25 drops to 17, and with 4
            // players each pile grows by 2 + 1 + 1 + 1 = 5.
            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (cgManager.Dealer.Id() == player.Id())
                {
                    PutPointsOnTheBoodleCard(player, 2);
                } else
                {
                    PutPointsOnTheBoodleCard(player, 1);
                }
            }

            // Sort player cards
            var localPlayerCards = CGManager.GetRegion(CGManager.Me, REGION_NAME_HAND);
            // Only the local hand is sorted; suit and rank order come from the indexes set in
            // ApplyPreLayout.
            localPlayerCards.SetSort("suit_rank");

            _gameStateUtil.SetPlayerInfo(cgManager, true);

            // The master opens play with the player after the dealer, who leads freely because no
            // card has been played yet.
            if (cgManager.Master.IsMe())
            {
                cgManager.ActivatePlayer(GetPlayerNextToDealer(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME, false);
            }
        }

        /// <summary>
        /// Lets a client that has just become master resume the turn. With no active player it
        /// falls back to the owner of the last played card, and with neither it waits for the deal.
        /// After a stop card the owner of that card leads again; otherwise the player holding the
        /// next card in sequence is activated. An empty hand takes precedence and ends the round
        /// instead, and AI handling is then started for the resulting active player.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (!cgManager.IsMaster) return;
            DebugConsole.Log("DetermineAIHandling: I'm the master now!");

            var activePlayer = cgManager.ActivePlayer;
            if (activePlayer == null)
            {
                if (_lastPlayedCard != null)
                {
                    activePlayer = _lastPlayedCard.GetOwner();
                }
                else
                {
                    Debug.Log("There is no active and no last player, so wait till the deal is finished.");
                    return;
                }
            }
            if (_lastPlayedCard == null)
            {
                ActivateAIHandling(activePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                return;
            } else if (MichiganUtil.IsStopCard(cgManager, _lastPlayedCard))
            {
                if (IsAPlayerOutOfCards()) return;

                // The stop card's owner is already active, so only AI handling needs starting;
                // otherwise they are activated first and the call at the end runs for them.
                if (_lastPlayedCard.GetOwner().Id() == activePlayer.Id())
                {
                    ActivateAIHandling(activePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                    return;
                }
                else
                {
                    cgManager.ActivatePlayer(_lastPlayedCard.GetOwner(), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
                }
            }
            else
            {
                if (IsAPlayerOutOfCards()) return;
                
                cgManager.ActivatePlayer(GetPlayerWithNextCard(_lastPlayedCard), PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
            }

            ActivateAIHandling(cgManager.ActivePlayer, PLAYER_ACTION_THROW_CARD, DEFAULT_ACTION_TIME);
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (!cgManager.IsMaster) return;
            
            // Action time is adjusted with the deal pattern's sum, which is one more than the
            // cards per hand (14 with 4 players).
            time = GetPlayerTime(player, time, GetDealPattern().Sum());

            if (PLAYER_ACTION_THROW_CARD == action)
            {
                // In quick play every active seat, human or not, gets an automatic throw after the
                // delay.
                if(player.IsAI() || IsQuickPlay())
                    StartPlayerCoroutine(player, AutoThrowCard(player,time));
            }
        }

        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time) {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            if (PLAYER_ACTION_THROW_CARD.Equals(action)) {
                OnPlayerMustThrowCard(player);
            }
        }
        
        /// <summary>
        /// After the delay, plays for the player: a free lead takes the AI container's choice,
        /// otherwise the card one above the last played card in the same suit.
        /// HandleOnCardEnterRegion calls StopPlayerCoroutines on the master when a card lands,
        /// which is meant to cancel a pending throw.
        /// </summary>
        private IEnumerator AutoThrowCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);
            
            var activePlayerCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            var regionToPlayTo = cgManager.GetRegion (player, TABLE_REGION_PLAYER_NAME);
            var cardToPlay = _lastPlayedCard == null ? _aiContainer.GetCardToPlay(player, regionToPlayTo) : GetNextCard(activePlayerCards, _lastPlayedCard);
            PlayCardToRegion(cardToPlay, regionToPlayTo, null);
        }

        protected override void HandleOnPlayerReplaced(JalvaNor.Cobra.Core.Service.Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer) {
            base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
            // Broadcast so every client moves the replaced player's points, rank points and old
            // points to the new id.
            SendReplacePlayer(oldPlayer.Id(), newPlayer.Id());
        }

        protected override void HandleOnRoomMessage(JalvaNor.Cobra.Core.Service.Services services, CobraRoom room, CobraPlayer player, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, player, data);
            
            // Each command is matched independently. Any exception in a handler, such as a missing
            // key or an unknown player id, is logged and swallowed, so it does not escape to the
            // base message handling.
            try
            {
                if (!data.ContainsKey(COMMAND)) return;

                var command = data.GetString(COMMAND);
                if (command == "ReplacePlayer") {
                    var oldPlayerId = data.GetInt("old-player-id");
                    var newPlayerId = data.GetInt("new-player-id");
                    HandleReplacePlayer(oldPlayerId, newPlayerId);
                }
                if (command == "AddPointsPlayer")
                {
                    var points = data.GetInt("points");
                    var tempPlayer = GetPlayerRefFromCobraObject(data, "player");
                    HandleSetPointsPlayer(tempPlayer, points);
                }
                if (command == "PlayerPlayedBoodleCard")
                {
                    var boodlecard = data.GetString("boodle-card");
                    var tempPlayer = GetPlayerRefFromCobraObject(data, "player");
                    HandlePlayerPlayedBoodleCard(boodlecard, tempPlayer);
                }
                if (command == "ResetGame")
                {
                    HandleResetGame();
                }
                if (command == "PlayerRankScore")
                {
                    var rankPoints = data.GetInt("rank-points");
                    var tempPlayer = GetPlayerRefFromCobraObject(data, "player");
                    HandlePlayerRankScore(rankPoints, tempPlayer);
                }
            }
            catch (Exception e)
            {
                DebugConsole.LogException(e);
            }
        }
        /// <summary>
        /// Runs on every client when a card lands on a table. A boodle card broadcasts the payout
        /// of its pile to the active player and announces it in quick chat. A stop card keeps the
        /// turn with its player and clears the last card so they lead freely; otherwise the turn
        /// passes to whoever holds the next card up. Only the master then checks for an empty hand
        /// and activates the next player.
        /// </summary>
        private void HandleCardOnTable()
        {
            var cardBoodleType = MichiganUtil.IsBoodleCard(_lastPlayedCard);
            if (cardBoodleType != NO_BOODLE)
            {
                // Read before the message is sent, so the announcement shows the amount won even
                // after the handler has emptied the pile.
                var pointsOnBoodleCard = _pointsPerBoodleCard[cardBoodleType];
                SendPlayerPlayedBoodleCard(cardBoodleType, cgManager.ActivePlayer);

                string languageKeySuffix;
                switch (cardBoodleType) {
                    case ACE_HEARTS_BOODLE:
                        languageKeySuffix = "card.aceofhearts";
                        break;
                    case KING_CLUBS_BOODLE:
                        languageKeySuffix = "card.kingofclubs";
                        break;
                    case QUEEN_DIAMONDS_BOODLE:
                        languageKeySuffix = "card.queenofdiamonds";
                        break;
                    case JACK_SPADES_BOODLE:
                        languageKeySuffix = "card.jackofspades";
                        break;
                    default:
                        languageKeySuffix = string.Empty;
                        break;
                }
                var message = LanguageManager.Singleton.GetValue ("game.quickchat.boodlecardplayed", pointsOnBoodleCard, LanguageManager.Singleton.GetValue (languageKeySuffix));

                MonoSingleton<QuickChat>.Instance.Send(cgManager.ActivePlayer, QuickChat.QuickChatType.PERSONAL_MESSAGE_BROADCAST, message);

                LogPoints();
            }

            CobraPlayer nextPlayerToPlay;
            if (MichiganUtil.IsStopCard(cgManager, _lastPlayedCard)) {
                nextPlayerToPlay = cgManager.ActivePlayer;
                _lastPlayedCard = null;
            } else {
                nextPlayerToPlay = GetPlayerWithNextCard(_lastPlayedCard);
            }

            // detect if anyone is out of cards, activate players accordingly
            if (!cgManager.IsMaster) return;
            if (IsAPlayerOutOfCards()) return;
            // Nobody holds the next card up (for example it was dealt to the widow region), so the
            // current active player continues.
            if (nextPlayerToPlay == null)
            {
                if (cgManager.ActivePlayer != null)
                {
                    nextPlayerToPlay = cgManager.ActivePlayer;
                }
                else
                {
                    DebugConsole.Log("Something is going horribly wrong.");
                }
            }

            if (cgManager.IsMaster)
            {
                // Uses DELAY_BEFORE_AUTO_PICK as the action time rather than DEFAULT_ACTION_TIME.
                cgManager.ActivatePlayer(nextPlayerToPlay, PLAYER_ACTION_THROW_CARD, DELAY_BEFORE_AUTO_PICK, true);
            }
        }

        /// <summary>
        /// Settles a round on the master once a hand is empty. Each player still holding cards pays
        /// one point per card to the winner; for example, hands of 3 and 5 cards give the winner 8
        /// and record rank points of -3, -5 and +8. A player who cannot pay, whose recorded points
        /// are below 4 (a non-dealer ante), or who is next dealer with fewer than 8 (the dealer
        /// ante) triggers HandleEndGame, but the round is still settled.
        /// </summary>
        private void HandleEndRound()
        {
            if (!cgManager.IsMaster) return;

            var totalBalls = 0;
            CobraPlayer winner = null;
            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                var val = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;
                if (val != 0)
                {
                    if (val <= _pointsPerPlayer[player.Id()])
                    {
                        if (cgManager.Master.IsMe())
                        {
                            SendSetPointsPlayer(player, _pointsPerPlayer[player.Id()] - val);
                        }

                        totalBalls += val;
                        SendPlayerRankPoints(-val, player);

                        DebugConsole.Log("Player " + player.Name() + " had " + val + " cards in his hand. He gives " + val + " points to the winner, he now has only " + _pointsPerPlayer[player.Id()] + " points left.");

                        if (_pointsPerPlayer[player.Id()] < 4)
                        {
                            // if player has less than 4 ball, then the game is over. Else it'd be possible that less than zero balls are left etc... 
                            DebugConsole.Log("The game is completely over, player: " + player.Name() + " can't afford the next round.");
                            HandleEndGame();
                        }

                        // GetNextDealer names the same player that PrepareGameData saves as the
                        // next game's dealer.
                        if (GetNextDealer().Id() == player.Id() && _pointsPerPlayer[player.Id()] < 8)
                        {
                            DebugConsole.Log("The game is completely over, the next dealer: " + player.Name() + " can't afford the next round.");
                            HandleEndGame();
                        }
                    }
                    else
                    {
                        DebugConsole.Log("Player " + player.Name() + " doesn't have enough points to pay the winner, game ends");
                        HandleEndGame();
                    }
                }
                else
                {
                    // A player with no cards left is the winner and collects totalBalls below.
                    winner = player;
                }
            }

            SendSetPointsPlayer(winner, _pointsPerPlayer[winner.Id()] + totalBalls);
            SendPlayerRankPoints(totalBalls, winner);

            LogPoints();
            var statsParam = new Dictionary<string, object> {{"score", _pointsPerPlayer[winner.Id()]}};
            // Records a trick node for the winner carrying their score as currently recorded.
            _gameStateUtil.AddDataToNode(_gameStateUtil.AddTrickNode(winner), statsParam);

            DebugConsole.Log("Round is played!");             
            SendRoundFinishedMessage();
        }

        /// <summary>
        /// Marks the game for reset on every client; PrepareGameData saves the flag, and it makes
        /// the next game restore 25 points and empty boodle piles.
        /// </summary>
        private void HandleEndGame()
        {
            SendResetGame();
            _resetGame = true;

            DebugConsole.Log("End of the game!");
        }

        private void SendPlayerPlayedBoodleCard(string boodlecard, CobraPlayer player)
        {
            var cobraobject = new CobraObject();
            cobraobject.Put(COMMAND, "PlayerPlayedBoodleCard");
            cobraobject.Put("boodle-card", boodlecard);
            cobraobject.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(cobraobject, true);
        }

        /// <summary>
        /// Pays the whole pile of the played boodle card to the player and empties it; every client
        /// does this on the message, which keeps the piles in step.
        /// </summary>
        private void HandlePlayerPlayedBoodleCard(string boodlecard, CobraPlayer player)
        {
            var points = _pointsPerBoodleCard[boodlecard];
            _pointsPerPlayer[player.Id()] += points;

            _pointsPerBoodleCard[boodlecard] = 0;
            SetLabelPoints(player, _pointsPerPlayer[player.Id()]);

            UpdateBoodlePointLabels();
        }

        /// <summary>
        /// Carries the player's new absolute total rather than a change; HandleSetPointsPlayer
        /// overwrites the stored value with it.
        /// </summary>
        private void SendSetPointsPlayer(CobraPlayer player, int points)
        {
            var cobraobject = new CobraObject();
            cobraobject.Put(COMMAND, "AddPointsPlayer");
            cobraobject.Put("points", points);
            cobraobject.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(cobraobject, true);
        }

        private void HandleSetPointsPlayer(CobraPlayer player, int points)
        {
            _pointsPerPlayer[player.Id()] = points;
            SetLabelPoints(player, _pointsPerPlayer[player.Id()]);

            DebugConsole.Log($"Player points for {player.Name()}: {_pointsPerPlayer[player.Id()]}");
        }

        private void SendReplacePlayer(int oldPlayerId, int newPlayerId) {
            var cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, "ReplacePlayer");
            cobraObject.Put("old-player-id", oldPlayerId);
            cobraObject.Put("new-player-id", newPlayerId);
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// Moves each per-player entry from the old id to the new one; a missing old id or an
        /// already present new id throws, which HandleOnRoomMessage logs.
        /// </summary>
        private void HandleReplacePlayer(int oldPlayerId, int newPlayerId) {
            // Player points
            var points = _pointsPerPlayer[oldPlayerId];
            _pointsPerPlayer.Remove(oldPlayerId);
            _pointsPerPlayer.Add(newPlayerId, points);

            // Player rank points
            var rankPoints = _rankPointsPerPlayer[oldPlayerId];
            _rankPointsPerPlayer.Remove(oldPlayerId);
            _rankPointsPerPlayer.Add(newPlayerId, rankPoints);

            // Player old points
            var oldPoints = _oldPointsPerPlayer[oldPlayerId];
            _oldPointsPerPlayer.Remove(oldPlayerId);
            _oldPointsPerPlayer.Add(newPlayerId, oldPoints);
        }

        private void SendResetGame()
        {
            var cobraobject = new CobraObject();
            cobraobject.Put(COMMAND, "ResetGame");
            cgManager.SendRoomMessage(cobraobject, true);
        }

        /// <summary>
        /// Only sets the flag; it takes effect through PrepareGameData and the next game's setup.
        /// </summary>
        private void HandleResetGame()
        {
            _resetGame = true;
        }

        private void SendPlayerRankPoints(int rankPoints, CobraPlayer player)
        {
            var cobraObject = new CobraObject();
            cobraObject.Put(COMMAND, "PlayerRankScore");
            cobraObject.Put("rank-points", rankPoints);
            cobraObject.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(cobraObject, true);
        }

        /// <summary>
        /// Overwrites, so only the latest round's delta is kept per player.
        /// </summary>
        private void HandlePlayerRankScore(int rankPoints, CobraPlayer player)
        {
            _rankPointsPerPlayer[player.Id()] = rankPoints;
        }

        /// <summary>
        /// On the local player's turn, cancels held touches and movement, re-sorts the hand, posts
        /// the turn message and enables the playable cards; on anyone else's turn the local hand is
        /// disabled.
        /// </summary>
        private void OnPlayerMustThrowCard(CobraPlayer player)
        {
            // Enable UI or not:
            if (player.IsMe())
            {
                cgManager.CancelTouchOnHoldingCards();
                cgManager.StopAllMovement();
                cgManager.GetRegion(player, REGION_NAME_HAND).SortAndLayout();
                MonoSingleton<QuickChat>.Instance.Send(cgManager.Me, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.quickchat.myturn");

                EnableUI(true);
            }
            else
            {
                EnableUI(false);
            }
        }

        /// <summary>
        /// Playable cards are enabled only on the local turn, and table drops are allowed or
        /// blocked to match.
        /// </summary>
        private void EnableUI(bool enable)
        {
            // On your turn, cover the the active cards with an overlay, so you can see which cards to select.
            // The other way around, return the cards back to their original state.
            if (enable)
            {
                AdjustPossibleCardsToPlay();
            }
            else
            {
                var regionHand = cgManager.GetRegion(cgManager.Me, REGION_NAME_HAND);
                if (regionHand != null)
                {
                    List<IRegionObject> cards = regionHand.GetRegionObjectList();
                    foreach (IRegionObject rObject in cards)
                    {
                        DisableCard(rObject);
                    }
                }
            }

            // enable dropping cards on the table region
            cgManager.GetRegion(cgManager.Me, TABLE_REGION_PLAYER_NAME).GetData().CanDropCards = enable;
        }
        /// <summary>
        /// Pushes final points into PointManager, then gives GameStateUtil each player's points as
        /// the rank string and the round delta as cards left; a player missing from the rank
        /// dictionary is logged and left out.
        /// </summary>
        protected override void CalculateScores()
        {
            foreach (var id in _pointsPerPlayer.Keys)
            {
                GameManager.Singleton.PointManager.SetPoints(cgManager.GetPlayerById(id), _pointsPerPlayer[id]);
            }

            var ranks = new Dictionary<CobraPlayer, string>();
            var rankPointsPerPlayer = new Dictionary<CobraPlayer, int>();

            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                ranks.Add(player, _pointsPerPlayer[player.Id()] + string.Empty);

                if (_rankPointsPerPlayer.ContainsKey(player.Id()))
                {
                    rankPointsPerPlayer.Add(player, _rankPointsPerPlayer[player.Id()]);
                }
                else
                {
                    DebugConsole.LogError($"Player id is not found in rankpointsperplayer, player id:{player.Id()}the dictionary: {_rankPointsPerPlayer.Keys}");
                }
            }

            _gameStateUtil.SetCardsLeftPerPlayer(rankPointsPerPlayer);
			_gameStateUtil.GameEnded(ranks);

            Debug.Log(_gameStateUtil.ToString());

		}

        /// <summary>
        /// The game counts as gained only when the local player's last-round points are positive.
        /// </summary>
        protected override void CalculatePlayerWinnings()
        {
            if (GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        public override int GetGameEntryDataValue1(CobraPlayer player)
        {
            return GameManager.Singleton.PointManager.GetPointsLastRound(player);
        }

        public override int GetGameEntryDataValue2(CobraPlayer player)
        {
            // Before the dictionary is seeded it is empty and 0 is returned.
            return _rankPointsPerPlayer.Count > 0 ? _rankPointsPerPlayer[player.Id()] : 0;
        }

        /// <summary>
        /// Saves state for the next game: the player after the current dealer as the next dealer,
        /// the boodle pile dictionary itself, the reset flag, current points keyed by player
        /// objects, and old points still keyed by id.
        /// </summary>
        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            var playerNextToDealer = GetPlayerNextToDealer();
            GameManager.Singleton.GameData["dealer"] = playerNextToDealer;
            GameManager.Singleton.GameData["pointsPerBoodleCard"] = _pointsPerBoodleCard;
            GameManager.Singleton.GameData["resetGame"] = _resetGame;

            var points = new Dictionary<CobraPlayer, int>();
            foreach (var i in _pointsPerPlayer.Keys) points.Add(cgManager.GetPlayerById(i), _pointsPerPlayer[i]);
            GameManager.Singleton.GameData["pointsPerPlayer"] = points;
            GameManager.Singleton.GameData["oldPointsPerPlayer"] = _oldPointsPerPlayer;
        }

        /// <summary>
        /// Ignores the target region; only the player's hand and the last played card decide.
        /// </summary>
        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
		{
		    return GetValidCardsToPlay(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList(), _lastPlayedCard);
		}

		/// <summary>
		/// Reference comparisons: the request is accepted only from the active player and only onto
		/// a region owned by that player.
		/// </summary>
		protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region, Vector3 pos, Vector3 rot)
		{
			/* Only the active player can play */
			if (cgManager.ActivePlayer != player)
			{
				return false;
			}

		    /* Only cards to the player's own regions are accepted */
		    return region.GetPlayer() == player;
		}

	    protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject card)
        {
            base.HandleOnCardEnterRegion(region, card);

            /* Only cards on the table region are handled */
            if (region.GetData().Name == null || !region.GetData().Id.Contains(TABLE_REGION_PLAYER_ID)) return;

		    /* Unblock Card */
		    card.Enable();
		    // Every table card becomes the new sequence reference, including a stop card, which
		    // HandleCardOnTable then clears.
		    _lastPlayedCard = card;

            int numTricks = _gameStateUtil.GetNumTricks();
            var cardProperties = new Dictionary<string, object> {{"card", _gameStateUtil.CreateCardNode(card)}};
            // Logged as a throw-card entry under the current trick count.
            _gameStateUtil.AddDataToNode(_gameStateUtil.AddNode("trick", numTricks + string.Empty, "throw-card", card.GetOwner()), cardProperties);

            if (cgManager.IsMaster)
            {
                StopPlayerCoroutines(cgManager.ActivePlayer);
            }

            HandleCardOnTable();
        }

        /// <summary>
        /// Uses the active player's hand, which is the local hand because this runs only through
        /// OnPlayerMustThrowCard for the local player.
        /// </summary>
        private void AdjustPossibleCardsToPlay()
        {
            var localPlayerCards = cgManager.GetRegion(cgManager.ActivePlayer, REGION_NAME_HAND).GetRegionObjectList();

            // First disable cards
            foreach (var card in localPlayerCards)
            {
                DisableCard(card);
            }

            // Then enable valid ones
            var validCardsToPlay = GetValidCardsToPlay(localPlayerCards, _lastPlayedCard);
            foreach (var card in validCardsToPlay)
            {
                EnableCard(card);
            }
        }

        /// <summary>
        /// Returns the player after the dealer in room order, wrapping around: with 4 players and
        /// the dealer at index 3, (3 + 1) % 4 gives player 0. With no dealer the index -1 also
        /// yields player 0.
        /// </summary>
        private CobraPlayer GetNextDealer()
        {
            var curPlayerIndex = -1;
            if (cgManager.Dealer != null)
            {
                curPlayerIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(cgManager.Dealer.Id()));
            }

            return GameManager.Singleton.CurrentRoom.Players[(curPlayerIndex + 1) % GameManager.Singleton.CurrentRoom.Players.Count];
        }

        /// <summary>
        /// The widow region comes first, then the hands in dealing order with the dealer last.
        /// </summary>
        private List<string> GetDealRegionsInOrder()
        {
            var regions = new List<string> { WIDOW_PLAYER };
            regions.AddRange(GetPlayersInDealingOrder().Select(player => cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id));
            return regions;
        }

        /// <summary>
        /// Orders players starting just after the dealer and wrapping around, dealer last. Players
        /// before the dealer in room order are collected in playersAfterDealer and appended after
        /// those that follow the dealer, so with [P0, P1, P2, P3] and P1 dealing the result is [P2,
        /// P3, P0, P1].
        /// </summary>
        private List<CobraPlayer> GetPlayersInDealingOrder()
        {
            var sortedPlayer = new List<CobraPlayer>();
            var playersAfterDealer = new List<CobraPlayer>();
            var isAfterDealer = true;
            foreach (var player in GameManager.Singleton.CurrentRoom.Players)
            {
                if (player.Id() == cgManager.Dealer.Id())
                {
                    isAfterDealer = false;
                }
                else if (isAfterDealer)
                {
                    playersAfterDealer.Add(player);
                }
                else
                {
                    sortedPlayer.Add(player);
                }
            }

            sortedPlayer.AddRange(playersAfterDealer);
            sortedPlayer.Add(cgManager.Dealer);

            return sortedPlayer;
        }

        private CobraPlayer GetPlayerNextToDealer()
        {
            // The first entry is the same player GetNextDealer returns.
            return GetPlayersInDealingOrder()[0];
        }

        private static List<IRegionObject> GetValidCardsToPlay(List<IRegionObject> hand, IRegionObject lastPlayedCard)
        {
            // A free lead defers to MichiganUtil; otherwise at most one card qualifies, and null
            // is returned when the hand lacks it.
            if (lastPlayedCard == null) return MichiganUtil.GetPossibleCardsToPlay(hand);
            var nextCard = GetNextCard(hand, lastPlayedCard);
            return nextCard != null ? new List<IRegionObject> { nextCard } : null;
        }

        public static bool IsQuickPlay()
        {
            return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
        }

        /// <summary>
        /// Scans every hand for the same-suit card one InternalValue higher; returns null when no
        /// hand holds it, and the last matching player if several did.
        /// </summary>
        private CobraPlayer GetPlayerWithNextCard(IRegionObject card)
        {
            CobraPlayer result = null;

            GameManager.Singleton.CurrentRoom.Players.ForEach(player => {
                var cardList = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
                if (cardList.FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)card.GetData()).Suit && ((ClassicCard)x.GetData()).InternalValue ==
                    ((ClassicCard)card.GetData()).InternalValue +  1).Count > 0)
                {
                    result = player;
                }
            });

            return result;
        }

        /// <summary>
        /// A last card of hearts with InternalValue 7 matches only a hearts card with InternalValue
        /// 8; null when absent.
        /// </summary>
        private static IRegionObject GetNextCard(IEnumerable<IRegionObject> hand, IRegionObject lastCard)
        {
            var lastPlayedClassicCard = (ClassicCard)lastCard.GetData();
            var nextCard = hand.Cast<IRegionObject>()
                .Select(card => new { card, classicCard = (ClassicCard)card.GetData() })
                .Where(a => lastPlayedClassicCard.Suit == a.classicCard.Suit && lastPlayedClassicCard.InternalValue + 1 == a.classicCard.InternalValue)
                .Select(a => a.card)
                .FirstOrDefault();

            return nextCard;
        }

        /// <summary>
        /// Charges the player 4 times pointsPerBoodle, one stake per pile, and skips a player who
        /// cannot cover it. Only the master sends the new total, but every client adds the stake to
        /// each pile itself, so the piles stay in step without a message.
        /// </summary>
        private void PutPointsOnTheBoodleCard(CobraPlayer player, int pointsPerBoodle)
        {
            if (_pointsPerPlayer[player.Id()] < pointsPerBoodle * 4)
            {
                DebugConsole.Log("Game cannot come in here! He didn't check the player's balance at the end of the round!");
                return;
            }

            if (cgManager.IsMaster)
            {
                var subtractedPoints = _pointsPerPlayer[player.Id()] - (pointsPerBoodle * 4);
                SendSetPointsPlayer(player, subtractedPoints);

            }
            _pointsPerBoodleCard[ACE_HEARTS_BOODLE] = _pointsPerBoodleCard[ACE_HEARTS_BOODLE] + pointsPerBoodle;
            _pointsPerBoodleCard[KING_CLUBS_BOODLE] = _pointsPerBoodleCard[KING_CLUBS_BOODLE] + pointsPerBoodle;
            _pointsPerBoodleCard[QUEEN_DIAMONDS_BOODLE] = _pointsPerBoodleCard[QUEEN_DIAMONDS_BOODLE] + pointsPerBoodle;
            _pointsPerBoodleCard[JACK_SPADES_BOODLE] = _pointsPerBoodleCard[JACK_SPADES_BOODLE] + pointsPerBoodle;

            UpdateBoodlePointLabels();
        }

        private void UpdateBoodlePointLabels()
        {
            aceHeartsPointsText.text = _pointsPerBoodleCard[ACE_HEARTS_BOODLE] + string.Empty;
            kingClubsPointsText.text = _pointsPerBoodleCard[KING_CLUBS_BOODLE] + string.Empty;
            queenDiamondsPointsText.text = _pointsPerBoodleCard[QUEEN_DIAMONDS_BOODLE] + string.Empty;
            jackSpadesPointsText.text = _pointsPerBoodleCard[JACK_SPADES_BOODLE] + string.Empty;
        }

        /// <summary>
        /// Runs the round end once for each empty hand and reports whether any hand was empty; on
        /// non-master clients HandleEndRound returns at once, but the result is still true.
        /// </summary>
        private bool IsAPlayerOutOfCards()
        {
            bool result = false;

            var playersOutOfCards = GameManager.Singleton.CurrentRoom.Players.FindAll(player => cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count == 0);

            playersOutOfCards.ForEach(x => {
                HandleEndRound();
                LogPoints();
                result = true;
            });

            return result;
        }

        /// <summary>
        /// One entry per card in a hand plus one more: 52 / 4 = 13 gives 14 entries, and 52 / 3 =
        /// 17 gives 18 because integer division drops the remainder.
        /// </summary>
        private static int[] GetDealPattern()
        {
            var handValue = 52 / GameManager.Singleton.CurrentRoom.Players.Count;
            var dealPattern = new List<int>();
            for (var i = 0; i < handValue; i++)
            {
                dealPattern.Add(1);
            }

            dealPattern.Add(1);
            return dealPattern.ToArray();
        }

        /// <summary>
        /// Writes the boodle pile totals to the debug console.
        /// </summary>
        private void LogPoints()
	    {
	        var logMessage = new StringBuilder();
	        logMessage.AppendLine("---Click here for boodle en player points information---");

	        logMessage.AppendLine("---Boodle card points---");
            logMessage.AppendLine("Boodle card: " + ACE_HEARTS_BOODLE + ", has around " + _pointsPerBoodleCard[ACE_HEARTS_BOODLE] + " points.");
            logMessage.AppendLine("Boodle card: " + KING_CLUBS_BOODLE + ", has around " + _pointsPerBoodleCard[KING_CLUBS_BOODLE] + " points.");
            logMessage.AppendLine("Boodle card: " + QUEEN_DIAMONDS_BOODLE + ", has around " + _pointsPerBoodleCard[QUEEN_DIAMONDS_BOODLE] + " points.");
            logMessage.AppendLine("Boodle card: " + JACK_SPADES_BOODLE + ", has around " + _pointsPerBoodleCard[JACK_SPADES_BOODLE] + " points.");
            
            logMessage.AppendLine("---Player points---");
            DebugConsole.Log(logMessage.ToString());
	    }
    }
}
