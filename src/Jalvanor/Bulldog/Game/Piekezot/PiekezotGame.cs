/*
 * Runs a card game in which players discard pairs of equal card value to the table and then take
 * turns pulling a random card from the previous player's hand. Awake puts every player id in
 * _playersToDiscardFirst. After the deal, all players are activated at once to discard their first
 * pairs, and each one that finishes broadcasts COMMAND_FIRST_DISCARD_COMPLETE. When that list
 * empties it is set to null, which marks the pull-and-discard phase. In that phase, cards entering
 * a hand or the table drive the next activation, and only the master client starts activations and
 * AI coroutines. The round ends when a player's previous player (skipping empty hands) is that
 * player again; then every holder of cards scores negatively and becomes the next round's dealer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Piekezot
{
    public class PiekezotGame : ClassicGame
    {
        /// <summary>
        /// Builds the score screen: each player gets a one-member team, and any player who lost
        /// points last round is shown with the zwartepiet icon.
        /// </summary>
        public class ScoreScreenInfoGeneraterPiekezot: IScoreScreenInfoGenerater
        {
            private Sprite zwartepietIcon;
            public ScoreScreenInfoGeneraterPiekezot(Sprite zwartepietIcon)
            {
                this.zwartepietIcon = zwartepietIcon;
            }

            public GameScore.ScreenInfo Generate(BaseGame game)
            {
                // The header value is the local player's value read through
                // GetGameEntryDataValue2; the total row is hidden.
                int sum = game.GetGameEntryDataValue2(game.CGManager.Me);

                GameScore.ScreenInfo result = new GameScore.ScreenInfo(sum);
                result.keyDraw = "game.scorescreen.title.neutral";
                result.showTotal = false; 

                foreach (CobraPlayer player in game.CGManager.Room.Players)
                {

                    GameScore.TeamInfo team = new GameScore.TeamInfo();
                    GameScore.MemberInfo member = new GameScore.MemberInfo();
                    member.player = player;

                    // Negative last-round points are the losing case set by CalculateScores (1
                    // minus the player count), so only card holders get the icon.
                    int points = GameManager.Singleton.PointManager.GetPointsLastRound(player);
                    if (points < 0)
                    {
                        member.icon = zwartepietIcon; 
                    }

                    team.members.Add(member);

                    result.teams.Add(team);
                }

                return result;
            }
        }


        [SerializeField]
        private Sprite zwartepietIcon;

        /// <summary>
        /// These are passed to ActivatePlayer as the delay before the automatic action; the first
        /// discard gets twice as long because everyone acts at once.
        /// </summary>
        protected static float DELAY_BEFORE_AUTO_DISCARD_FIRST_CARD = 20;
        protected static float DELAY_BEFORE_AUTO_DISCARD_CARD = 10;
        protected static float DELAY_BEFORE_AUTO_PULL_CARD = 10;

        /// <summary>
        /// The wait in seconds before a player with nothing to discard is dismissed in the Auto
        /// coroutines.
        /// </summary>
        protected static float DELAY_BEFORE_DISMISS_NO_DISCARD_OPTION = 1;

        /// <summary>
        /// AI delays are drawn with Random.Range between each min and max, then capped by the
        /// avatar's remaining time, so an AI never waits past its timer.
        /// </summary>
        protected static float DELAY_AI_DISCARD_FIRST_MIN = 2;
        protected static float DELAY_AI_DISCARD_FIRST_MAX = 5;
        protected static float DELAY_AI_DISCARD_MIN = 2;
        protected static float DELAY_AI_DISCARD_MAX = 5;
        protected static float DELAY_AI_PULL_MIN = 2;
        protected static float DELAY_AI_PULL_MAX = 5;


        public const string COMMAND_FIRST_DISCARD_COMPLETE = "COMMAND_FIRST_DISCARD_COMPLETE";

        public const string PLAYER_ACTION_DISCARD_FIRST_CARDS = "PLAYER_ACTION_DISCARD_FIRST_CARDS";
        public const string PLAYER_ACTION_DISCARD_CARDS = "PLAYER_ACTION_DISCARD_CARDS";
        public const string PLAYER_ACTION_PULL_CARDS = "PLAYER_ACTION_PULL_CARDS";

        /// <summary>
        /// Records picks, discards and the game result for the round; it is created and started in
        /// Awake.
        /// </summary>
        protected PiekezotStateUtil _gameStateUtil;
        /// <summary>
        /// Ids of players who have not finished their first discard. Null or empty means the
        /// first-discard phase is over; HandleOnRoomMessage sets it to null once the last id is
        /// removed.
        /// </summary>
        private List<int> _playersToDiscardFirst = new List<int>();
        /// <summary>
        /// Set to the first puller when the first-discard phase ends; GetNextPlayer raises
        /// CurrentTurn each time it lands on this player.
        /// </summary>
        private CobraPlayer firstPlayer;

        public PiekezotGame()
            : base()
        {
        }

        public override GameStateUtil GameStateUtil
        {
            get
            {
                return _gameStateUtil;
            }
        }

        public override IAIContainer AIContainer
        {
            // No AI container is supplied; AI turns are driven by the coroutines started in
            // ActivateAIHandling.
            get { return null; }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            // A new generator is created on each read, carrying the serialized zwartepiet icon.
            get { return new ScoreScreenInfoGeneraterPiekezot(zwartepietIcon); }
        }

        override protected void Awake()
        {
            base.Awake();
            // The layout file is chosen by player count, e.g. four players load
            // "GameConfig/Layout/Piekezot_4".
            gameDataPath = "GameConfig/Layout/Piekezot_" + GameManager.Singleton.CurrentRoom.Players.Count;

            // Rooms of up to four players use the 3-4 deck data; five or more use the 5-8 data,
            // matching the 31 or 51 card totals in GetDealPattern.
            if (GameManager.Singleton.CurrentRoom.Players.Count < 5)
            {
                deckDataPath = "GameConfig/DeckData/Piekezot_data_3-4";
            }
            else
            {
                deckDataPath = "GameConfig/DeckData/Piekezot_data_5-8";
            }

            startRegion = REGION_ID_DECK;

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                // Every player must report COMMAND_FIRST_DISCARD_COMPLETE before the first pull is
                // activated.
                _playersToDiscardFirst.Add(player.Id());
            }

            _gameStateUtil = new PiekezotStateUtil();
            _gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();

            // Hands sort by this suit order, then by rank with 1 first, followed by 13 down to 2.
            CCGManager.SuitSortIndex = new List<SUIT>()
        {
			SUIT.HEARTS,
			SUIT.DIAMONDS,
			SUIT.CLUBS,
			SUIT.SPADES
        };

            CCGManager.RankSortIndex = new List<int>()
        {
			1,
			13,
			12,
			11,
			10,
			9,
			8,
			7,
			6,
			5,
			4,
			3,
			2
        };
        }

        protected override void AssignPlayersToRegions()
        {
            int indexOfMe = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);


            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // Seats are counted from the local player, who is always seat 0. Example with four
                // players and me at index 2: player 2 goes to seat 0, player 3 to seat 1, player 0
                // to seat 2 and player 1 to seat 3. Adding Count keeps the modulo operand
                // non-negative.
                int seatOffset = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexOfMe) % GameManager.Singleton.CurrentRoom.Players.Count;

                foreach (IRegion region in cgManager.GetRegionsByPlayerId(seatOffset))
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void AssignPlayersToAvatars()
        {
            int indexOfMe = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);

            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                // The same seat offset as AssignPlayersToRegions; seats without an avatar in the
                // layout are skipped.
                int seatOffset = (i + GameManager.Singleton.CurrentRoom.Players.Count - indexOfMe) % GameManager.Singleton.CurrentRoom.Players.Count;

                if (avatars.ContainsKey(seatOffset))
                {
                    avatars[seatOffset].SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void StartGame()
        {
            // The dealer is the first room player unless PrepareGameData stored last round's loser
            // under "Dealer".
            CobraPlayer dealer = cgManager.Room.Players[0];
            if (GameManager.Singleton.GameData.ContainsKey("Dealer"))
            {
                dealer = (CobraPlayer) GameManager.Singleton.GameData["Dealer"];
            }

            // RepositionDeck is called with the dealer before the icons are shown and the cards
            // shuffled.
            RepositionDeck(dealer);

            // In the first round the dealer gets the dealer icon; in later rounds the dealer is
            // the previous loser and gets the zwartepiet icon instead.
            if (GameManager.Singleton.PointManager.CurrentRound == 0)
            {
                ShowDealerIcon(dealer);
            }
            else
            {
                ShowIcon(dealer, zwartepietIcon);
            }

            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        protected override void StartDealingCards()
        {
            cgManager.Deal(startRegion, 1, GetDealPattern(), GetDealRegions(), DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        protected override void CompleteDealIfNeeded()
        {
            // The flag makes the instant completion run only once. All cards go back to the deck
            // first so the instant deal starts from a full deck with the same pattern and region
            // order as the animated deal.
            if (!dealIsFinished)
            {
                dealIsFinished = true;

                ReturnAllCardsToDeck();
                cgManager.InstantDeal(REGION_ID_DECK, 1, GetDealPattern(), GetDealRegions());
            }
        }

        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);

            // Only the master activates players, and it activates all of them together for the
            // simultaneous first discard.
            if (cgManager.IsMaster)
            {
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    cgManager.ActivatePlayer(player, PLAYER_ACTION_DISCARD_FIRST_CARDS, DELAY_BEFORE_AUTO_DISCARD_FIRST_CARD, 0.1f, false);
                }
            }
            _gameStateUtil.SetPlayerInfo(cgManager, true);

        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            // The owner is captured before the base handler runs; PickCard receives both this
            // value and the owner read afterwards.
            CobraPlayer sender = obj.GetOwner();
            base.HandleOnCardEnterRegion(region, obj);

            string regionName = region.GetData().Name;
            string regionId = region.GetData().Id;

            switch (regionId)
            {
                // A drop onto the table can end a player's turn: once the owner has no playable
                // cards left, the turn moves on. Which action follows depends on whether the
                // first-discard phase is still running.
                case REGION_ID_TABLE:
                    if (_playersToDiscardFirst == null || _playersToDiscardFirst.Count == 0)
                    {
                        if (GetPlayableCards(obj.GetOwner()).Count == 0)
                        {
                            // This runs on every client, not only the master, so each client's
                            // CurrentTurn advances when the next player is the first player.
                            CobraPlayer player = GetNextPlayer(obj.GetOwner());
                            if (cgManager.IsMaster)
                            {
                                cgManager.ActivatePlayer(player, PLAYER_ACTION_PULL_CARDS, DELAY_BEFORE_AUTO_PULL_CARD, 0.1f, true);
                            }
                        }
                    }
                    else if (_playersToDiscardFirst != null && _playersToDiscardFirst.Count > 0 && GetPlayableCards(obj.GetOwner()).Count == 0)
                    {
                        // In the first-discard phase, a player who has just dropped their last
                        // pair is deactivated and reported as finished; HandleOnRoomMessage
                        // removes their id.
                        if (cgManager.IsMaster)
                        {
                            cgManager.DeactivatePlayer(obj.GetOwner(), 0f);


                            CobraObject message = new CobraObject();
                            message.Put(COMMAND, COMMAND_FIRST_DISCARD_COMPLETE);
                            message.Put("ID", obj.GetOwner().Id());

                            cgManager.SendRoomMessage(message, true);
                        }
                    }
                    break;
            }

            switch (regionName)
            {
                // A card entering a hand is either dealt or pulled. While the first-discard list
                // is non-empty, which includes the whole deal, no discard activation is started.
                case REGION_NAME_HAND:
                    if (sender != null)
                    {
                        _gameStateUtil.PickCard(obj.GetOwner(), sender, obj);
                    }

                    if (cgManager.IsMaster)
                    {
                        // After a pull, the receiving player is activated to discard any pairs the
                        // new card made.
                        if (_playersToDiscardFirst == null || _playersToDiscardFirst.Count == 0)
                        {
                            cgManager.ActivatePlayer(region.GetPlayer(), PLAYER_ACTION_DISCARD_CARDS, DELAY_BEFORE_AUTO_DISCARD_CARD, 0.1f, true);
                        }
                    }
                    break;
            }
        }

        protected override bool HandleOnRequestCardMoveToRegion(
            CobraPlayer player,
            IRegionObject card,
            IRegion region,
            Vector3 pos,
            Vector3 rot)
        {
            // Table drops are checked by card value alone. If the moving card still sits in the
            // hand it is counted in sameHand, so a hand holding 7 and 7 gives sameHand 2.
            if (region.GetData().Id.Equals(REGION_ID_TABLE))
            {
                int cardValue = ((ClassicCard)card.GetData()).InternalValue;
                int sameHand = 0;

                foreach (IRegionObject handCard in cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList())
                {
                    if (((ClassicCard)handCard.GetData()).InternalValue == cardValue)
                    {
                        sameHand++;
                    }
                }

                int sameGround = 0;
                foreach (IRegionObject tableCard in cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList())
                {
                    if (((ClassicCard)tableCard.GetData()).InternalValue == cardValue)
                    {
                        sameGround++;
                    }
                }

                // A table drop is allowed when the hand holds two or more cards of this value, or
                // when the table holds exactly one.
                return (sameHand >= 2 || sameGround == 1);
            }

            // Cards may only move into a hand from another hand: the target hand's player must be
            // active, and the card must belong to that player's previous player with cards.
            if (REGION_NAME_HAND.Equals(region.GetData().Name))
            {
                if (!REGION_NAME_HAND.Equals(card.GetCurrentRegion().GetData().Name))
                {
                    return false;
                }
                else
                {
                    bool isCurrentPlayer = cgManager.ActivePlayers.Contains(region.GetPlayer());
                    bool isPreviousCardOwner = GetPreviousPlayer(region.GetPlayer()).Id() == card.GetOwner().Id();
                    return isCurrentPlayer && isPreviousCardOwner;
                }
            }

            return false;
        }

        protected override void HandleOnPlayerReplaced(Services services, CobraRoom room, CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            base.HandleOnPlayerReplaced(services, room, newPlayer, oldPlayer);
            // The replacement takes over the old player's role, so turn counting and the
            // first-discard list keep working with the new id.
            if (firstPlayer != null && firstPlayer.Id() == oldPlayer.Id())
            {
                firstPlayer = newPlayer;
            }

            if (_playersToDiscardFirst != null && _playersToDiscardFirst.Contains(oldPlayer.Id()))
            {
                // Without this swap, the completion message sent with the new id would not match,
                // and the list would never empty.
                _playersToDiscardFirst.Remove(oldPlayer.Id());
                _playersToDiscardFirst.Add(newPlayer.Id());
            }
        }


        override protected void DetermineAIHandling()
        {
            // Each active player's automatic handling is restarted from their last action and the
            // time left on their avatar.
            foreach (CobraPlayer player in cgManager.ActivePlayers)
            {
                string lastAction = GetPlayerLastAction(player);
                float remainingTime = GetAvatar(player).GetRemainingTime();

                ActivateAIHandling(player, lastAction, remainingTime);
            }
        }

        override protected void ActivateAIHandling(CobraPlayer player, string action, float time)
        {

            // Automatic moves run only on the master, which then moves cards that the other
            // clients receive.
            if (!cgManager.IsMaster)
            {
                return;
            }

            switch (action)
            {
                // AI players pull after a random 2 to 5 seconds, capped by the remaining time.
                // Human players are auto-pulled only in QUICK_PLAY, and only when their timer runs
                // out.
                case PLAYER_ACTION_PULL_CARDS:
                    if (player.IsAI())
                    {
                        StartPlayerCoroutine(player, AutoPullCard(player, Mathf.Min(UnityEngine.Random.Range(DELAY_AI_PULL_MIN, DELAY_AI_PULL_MAX), time)));
                    }
                    else
                    {
                        if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
                        {
                            StartPlayerCoroutine(player, AutoPullCard(player, time));
                        }
                    }
                    break;

                case PLAYER_ACTION_DISCARD_FIRST_CARDS:
                    if (!player.IsAI())
                    {
                        if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
                        {
                            StartPlayerCoroutine(player, AutoDiscardFirstCards(player, time));
                        }
                        else
                        {
                            // A human with no pairs never drops a card on the table, so the table
                            // handler would never report them finished; the coroutine dismisses
                            // them and sends the completion message instead.
                            if (GetPlayableCards(player).Count == 0)
                            {
                                StartPlayerCoroutine(player, AutoDiscardFirstCards(player, time));
                            }
                        }
                    }
                    else
                    {
                        StartPlayerCoroutine(player, AutoDiscardFirstCards(player, Mathf.Min(UnityEngine.Random.Range(DELAY_AI_DISCARD_FIRST_MIN, DELAY_AI_DISCARD_FIRST_MAX), time)));
                    }
                    break;

                case PLAYER_ACTION_DISCARD_CARDS:
                    if (!player.IsAI())
                    {

                        if (GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
                        {
                            StartPlayerCoroutine(player, AutoDiscardCards(player, time));
                        }
                        else
                        {
                            // A human with nothing to discard is passed on automatically, because
                            // no table drop will trigger the next pull.
                            if (GetPlayableCards(player).Count == 0)
                            {
                                StartPlayerCoroutine(player, AutoDiscardCards(player, time));
                            }
                        }
                    }
                    else
                    {
                        StartPlayerCoroutine(player, AutoDiscardCards(player, Mathf.Min(UnityEngine.Random.Range(DELAY_AI_DISCARD_MIN, DELAY_AI_DISCARD_MAX), time)));
                    }
                    break;
            }
        }

        override protected void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);
            switch (action)
            {
                case PLAYER_ACTION_PULL_CARDS:
                    // The previous player is the same player only when every other hand is empty.
                    // The first card in the remaining hand is recorded as the old maid card, and
                    // the master ends the round.
                    if (GetPreviousPlayer(player).Id() == player.Id())
                    {
                        _gameStateUtil.AddOldMaidCard(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().First());
                    }

                    if (cgManager.IsMaster && GetPreviousPlayer(player).Id() == player.Id())
                    {
                        SendRoundFinishedMessage();
                    }
                    else if (player.IsMe())
                    {
                        // The local puller's view is readied: the previous hand is re-sorted
                        // randomly so its card order gives nothing away, the own hand accepts
                        // drops, and the previous hand allows taking.
                        CobraPlayer previousPlayer = GetPreviousPlayer(player);

                        if (!previousPlayer.IsMe())
                        {
                            CGManager.GetRegion(previousPlayer, REGION_NAME_HAND).SetSort("random");
                        }

                        cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanDropCards = true;
                        cgManager.GetRegion(GetPreviousPlayer(player), REGION_NAME_HAND).GetData().CanTakeCards = true;
                    }
                    break;

                case PLAYER_ACTION_DISCARD_FIRST_CARDS:
                case PLAYER_ACTION_DISCARD_CARDS:
                    if (player.IsMe())
                    {
                        // Only cards from GetPlayableCards stay enabled. The nothing-to-do chat is
                        // left out during the first discard, where having no pairs is common.
                        AdjustPlayableCards(player);

                        List<IRegionObject> playableCards = GetPlayableCards(player);
                        if (playableCards.Count == 0 && action != PLAYER_ACTION_DISCARD_FIRST_CARDS)
                        {
                            QuickChat.Instance.Say(player, false, "game.piekezot.nothingtodo", null);
                        }

                        cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = true;
                    }

                    // Both discard actions record the playable set the player had at activation.
                    if (_gameStateUtil != null)
                    {
                        if (action.Equals(PLAYER_ACTION_DISCARD_FIRST_CARDS))
                        {
                            _gameStateUtil.DiscardFirstCards(player, GetPlayableCards(player));
                        } else if (action.Equals(PLAYER_ACTION_DISCARD_CARDS))
                        {
                            _gameStateUtil.DiscardCards(player, GetPlayableCards(player));
                        }
                    }
                    break;
            }
        }

        protected override void GotActivated(CobraPlayer player, string action, float time)
        {
            // Activations for PLAYER_ACTION_DISCARD_CARDS skip the base GotActivated; all other
            // actions go through it.
            if (action == PLAYER_ACTION_DISCARD_CARDS)
            {
                return;
            }

            base.GotActivated(player, action, time);
        }

        override protected void HandleOnPlayerDeactivated(CobraPlayer player)
        {
            base.HandleOnPlayerDeactivated(player);

            // Every hand card is re-enabled, undoing AdjustPlayableCards.
            foreach (IRegionObject playerCard in cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList())
            {
                EnableCard(playerCard);
            }

            // For the local player, all drop and take permissions that
            // HandleOnPlayerActivatedWithAction opened are closed again.
            if (player.IsMe())
            {
                cgManager.GetRegion(REGION_ID_TABLE).GetData().CanDropCards = false;
                cgManager.GetRegion(player, REGION_NAME_HAND).GetData().CanDropCards = false;

                foreach (CobraPlayer plyr in GameManager.Singleton.CurrentRoom.Players)
                {
                    if (!plyr.IsMe())
                    {
                        cgManager.GetRegion(plyr, REGION_NAME_HAND).GetData().CanTakeCards = false;
                    }
                }
            }
        }

        override protected void HandleOnRoomMessage(Services services, CobraRoom room, CobraPlayer sender, CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, sender, data);

            try
            {
                if (data.ContainsKey(COMMAND))
                {
                    switch (data.GetString(COMMAND))
                    {
                        case COMMAND_FIRST_DISCARD_COMPLETE:
                            // List<int>.Remove removes by value. A second completion for the same
                            // id, which can come from both the table handler and
                            // AutoDiscardFirstCards, finds nothing and changes nothing.
                            _playersToDiscardFirst.Remove(data.GetInt("ID"));

                            if (_playersToDiscardFirst != null && _playersToDiscardFirst.Count == 0)
                            {
                                // The first puller is the player after the dealer who still has
                                // cards, or the first room player when no dealer was stored.
                                CobraPlayer dealerPlayer = CGManager.Room.Players[0];

                                if (GameManager.Singleton.GameData.ContainsKey("Dealer"))
                                {
                                    dealerPlayer = GetNextPlayer((CobraPlayer) GameManager.Singleton.GameData["Dealer"]);
                                }

                                firstPlayer = dealerPlayer;
                                // Null marks the pull phase for HandleOnCardEnterRegion; the id
                                // list is not used again after this.
                                _playersToDiscardFirst = null;

                                if (cgManager.IsMaster)
                                {
                                    cgManager.ActivatePlayer(dealerPlayer, PLAYER_ACTION_PULL_CARDS, DELAY_BEFORE_AUTO_PULL_CARD, 0.1f, true);
                                }
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugConsole.LogException(ex);
            }
        }

        override protected void CalculateScores()
        {

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                int numberOfCards = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count;

                // A player with an empty hand scores 1, and any card holder scores 1 minus the
                // player count. With four players and one holder, the three empty hands get 1 each
                // and the holder gets -3, for a total of 0.
                GameManager.Singleton.PointManager.SetPoints(player, numberOfCards <= 0 ? 1 : 1 - GameManager.Singleton.CurrentRoom.Players.Count);
            }

            {
                Dictionary<CobraPlayer, string> endGameData = new Dictionary<CobraPlayer, string>();

                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    // Positive points count as a win; zero or negative points are recorded as
                    // "old-maid".
                    if (GameManager.Singleton.PointManager.GetPoints(player) > 0)
                    {
                        endGameData.Add(player, "won");
                    }
                    else
                    {
                        endGameData.Add(player, "old-maid");
                    }
                }

                _gameStateUtil.GameEnded(endGameData);
                DebugConsole.Log(_gameStateUtil.ToString());
            }
        }

        override protected void CalculatePlayerWinnings()
        {
            // Only the local player's last-round points decide whether the game is counted as
            // gained.
            if (GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0)
            {
                GameManager.Singleton.GainCurrentGame();
            }
        }

        protected override void PrepareGameData()
        {
            base.PrepareGameData();

            // The first player in room order with negative last-round points becomes the next
            // dealer. If no player scored negatively, the stored "Dealer" entry is left unchanged.
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                int pointsLastRound = GameManager.Singleton.PointManager.GetPointsLastRound(player);

                if (pointsLastRound < 0)
                {
                    GameManager.Singleton.GameData["Dealer"] = player;
                    break;
                }
            }
        }


        private string[] GetDealRegions()
        {
            // Dealing starts with the player after the dealer, so the dealer is served last.
            // Example with four players and dealer at index 1: the offset is 2, giving the order
            // 2, 3, 0, 1.
            int offset = 0;
            if (GameManager.Singleton.GameData.ContainsKey("Dealer"))
            {
                // The stored player is looked up again by id through cgManager so that IndexOf
                // finds the room's own instance.
                offset = GameManager.Singleton.CurrentRoom.Players.IndexOf(cgManager.GetPlayerById(((CobraPlayer) GameManager.Singleton.GameData["Dealer"]).Id())) + 1;
            }

            List<string> regions = new List<string>();

			for (int i=0; i<GameManager.Singleton.CurrentRoom.Players.Count;i++) {
				regions.Add (cgManager.GetRegion (GameManager.Singleton.CurrentRoom.Players [(offset + i) % GameManager.Singleton.CurrentRoom.Players.Count], REGION_NAME_HAND).GetData ().Id);
			}

            return regions.ToArray();
        }

        private int[] GetDealPattern()
        {
            // Cards per player use integer division. Three players give 31/3 = 10, cardsArg 5, and
            // the pattern {2,2,2,2,2,1}. Four players give 31/4 = 7, cardsArg 3, and the pattern
            // {2,2,2,1,1}. The pattern always sums to one more than cardsPerPlayer because of the
            // trailing 1.
            int cardsPerPlayer = (GameManager.Singleton.CurrentRoom.Players.Count >= 5 ? 51 : 31) / GameManager.Singleton.CurrentRoom.Players.Count;
            int timesToDeal = 2;
            int cardsArg = cardsPerPlayer / timesToDeal;

            DebugConsole.Log("cardsPerPlayer: " + cardsPerPlayer + ", timesToDeal " + timesToDeal + " cards: " + cardsArg);

            List<int> dealPattern = new List<int>();
            for (int i = 0; i < cardsArg; i++)
            {
                dealPattern.Add(timesToDeal);
            }

            if (cardsPerPlayer % 2 == 1)
            {
                dealPattern.Add(1);
            }

            dealPattern.Add(1);

            return dealPattern.ToArray();
        }



        /// <summary>
        /// A random card is moved from the previous hand to the player's own hand. Its arrival in
        /// the hand triggers the discard activation in HandleOnCardEnterRegion.
        /// </summary>
        private IEnumerator AutoPullCard(CobraPlayer player, float delay)
        {
            yield return new WaitForSeconds(delay);

            IRegion playerHand = cgManager.GetRegion(player, REGION_NAME_HAND);
            IRegion prevPlayerHand = cgManager.GetRegion(GetPreviousPlayer(player), REGION_NAME_HAND);
            IRegionObject card = GeneralUtil.GetRandom(prevPlayerHand.GetRegionObjectList());

            cgManager.MoveCardToRegion(card, playerHand);
        }

        private IEnumerator AutoDiscardFirstCards(CobraPlayer player, float delay)
        {
            // With nothing to discard, only the short dismiss delay is used; otherwise all pairs
            // are played after the given delay. Either way the completion message is sent and the
            // player deactivated.
            if (GetPlayableCards(player).Count == 0)
            {
                yield return new WaitForSeconds(DELAY_BEFORE_DISMISS_NO_DISCARD_OPTION);
            }
            else
            {
                yield return new WaitForSeconds(delay);
                DiscardCards(player);
            }


            CobraObject message = new CobraObject();
            message.Put(COMMAND, COMMAND_FIRST_DISCARD_COMPLETE);
            message.Put("ID", player.Id());

            cgManager.SendRoomMessage(message, true);
            cgManager.DeactivatePlayer(player, 0f);
        }

        private IEnumerator AutoDiscardCards(CobraPlayer player, float delay)
        {
            // With nothing to discard, the player is dismissed and the master hands the turn to
            // the next player with cards. Otherwise the pairs are played, and the next pull is
            // started by the table handler once the hand has none left.
            if (GetPlayableCards(player).Count == 0)
            {
                yield return new WaitForSeconds(DELAY_BEFORE_DISMISS_NO_DISCARD_OPTION);
                cgManager.DeactivatePlayer(player, 0f);

                if (cgManager.IsMaster)
                {
                    CobraPlayer nextPlayer = GetNextPlayer(player);
                    cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_PULL_CARDS, DELAY_BEFORE_AUTO_PULL_CARD, 0.1f, true);
                }
            }
            else
            {
                yield return new WaitForSeconds(delay);
                DiscardCards(player);
                cgManager.DeactivatePlayer(player, 0f);
            }
        }

        private void DiscardCards(CobraPlayer player)
        {
            IRegion table = CGManager.GetRegion(REGION_ID_TABLE);

            // The playable list is computed once, before any card moves, so playing cards during
            // the loop does not change which cards are played.
            foreach (IRegionObject playerCard in GetPlayableCards(player))
            {
                PlayCardToRegion(playerCard, table);
            }
        }

        private void AdjustPlayableCards(CobraPlayer player)
        {
            // All hand cards are disabled first, so only the cards that GetPlayableCards returns
            // can be chosen.
            List<IRegionObject> playerHand = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            foreach (IRegionObject playerCard in playerHand)
            {
                DisableCard(playerCard);
            }

            foreach (IRegionObject playableCard in GetPlayableCards(player))
            {
                EnableCard(playableCard);
            }
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            return GetPlayableCards(player);
        }

        /// <summary>
        /// Pairs are found by InternalValue. Each hand card not yet chosen is paired with the first
        /// later hand card of the same value; if it has no match in the hand, it is paired with the
        /// first table card of that value. Example: a hand of 3, 3, 9 with a 9 on the table gives
        /// [3, 3, hand 9, table 9]. The result can therefore include table cards, and an empty list
        /// means there is no move.
        /// </summary>
        private List<IRegionObject> GetPlayableCards(CobraPlayer player)
        {
            List<IRegionObject> hand = cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList();
            List<IRegionObject> cardsToDiscard = new List<IRegionObject>();

            for (int i = 0; i < hand.Count; i++)
            {
                IRegionObject cardA = hand[i];

                for (int j = i + 1; j < hand.Count; j++)
                {
                    if (!cardsToDiscard.Contains(cardA))
                    {
                        IRegionObject cardB = hand[j];

                        if (((ClassicCard)cardA.GetData()).InternalValue == ((ClassicCard)cardB.GetData()).InternalValue)
                        {
                            cardsToDiscard.Add(cardA);
                            cardsToDiscard.Add(cardB);
                            break;
                        }
                    }
                }

                if (!cardsToDiscard.Contains(cardA))
                {
                    List<IRegionObject> table = cgManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
                    foreach (IRegionObject cardB in table)
                    {
                        if (((ClassicCard)cardA.GetData()).InternalValue == ((ClassicCard)cardB.GetData()).InternalValue)
                        {
                            cardsToDiscard.Add(cardA);
                            cardsToDiscard.Add(cardB);
                            break;
                        }
                    }
                }
            }

            return cardsToDiscard;
        }

        private CobraPlayer GetNextPlayer(CobraPlayer currentPlayer)
        {
            // By default, players with empty hands are skipped.
            return GetNextPlayer(currentPlayer, true);
        }

        private CobraPlayer GetNextPlayer(CobraPlayer currentPlayer, bool shouldHaveCards)
        {
            // The index is found through the room's player looked up by id, so another instance of
            // the same player still resolves.
            int currentIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.CurrentRoom.GetPlayerById(currentPlayer.Id()));
            CobraPlayer player = null;

            do
            {
                // The index grows without wrapping, and modulo keeps it in range. Example with
                // four players, starting from index 3: the next index is 4 % 4 = 0.
                currentIndex++;
                player = GameManager.Singleton.CurrentRoom.Players[currentIndex % (GameManager.Singleton.CurrentRoom.Players.Count)];

                // Every time the search lands on firstPlayer, a new turn is counted, including
                // landings during skipping.
                if (firstPlayer != null && firstPlayer.Id() == player.Id())
                {
                    GameManager.Singleton.PointManager.CurrentTurn++;
                }
            } while (cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count == 0 && player.Id() != currentPlayer.Id() && shouldHaveCards != false);

            return player;
        }

        private CobraPlayer GetPreviousPlayer(CobraPlayer currentPlayer)
        {
            int currentIndex = CGManager.Room.Players.IndexOf(currentPlayer);
            // Adding Count before the modulo keeps the index non-negative. Example with four
            // players from index 0: (-1 + 4) % 4 = 3.
            CobraPlayer player = CGManager.Room.Players[(--currentIndex + CGManager.Room.Players.Count) % (CGManager.Room.Players.Count)];

            // Empty hands are skipped backwards until a player with cards is found. If every other
            // hand is empty the walk returns the starting player, which the pull handler treats as
            // the end of the round. The index never drops below the start minus Count, so it stays
            // in range.
            while (cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList().Count == 0 && player.Id() != currentPlayer.Id())
            {
                player = CGManager.Room.Players[(--currentIndex + CGManager.Room.Players.Count) % (CGManager.Room.Players.Count)];
            }

            return player;
        }
    }
}
