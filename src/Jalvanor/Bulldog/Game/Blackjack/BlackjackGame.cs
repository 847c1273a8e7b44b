/*
 * Runs a multiplayer blackjack round: player hands and the dealer region are dealt from the deck,
 * players choose to stand or take, and the dealer draws until 17. Decisions travel as room
 * messages that HandleOnRoomMessage handles on every client, while only the master activates
 * players, runs automated turns and draws dealer cards. Turn order lives in nextPlayerIndex and
 * playerTaking, read through GetNextPlayer. Each dealer card after the deal starts HandleEndRound,
 * which resumes player turns, continues the dealer phase or ends the game. CalculateScores turns
 * hand comparisons into points and score-screen data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Blackjack
{
    public class BlackjackGame : ClassicGame
    {
        /// <summary>
        /// Created anew in StartDealingCards and null until then, so GameStateUtil returns null
        /// before the deal starts.
        /// </summary>
        protected BlackjackStateUtil _gameStateUtil;

        public const String DEALER_REGION = "dealerRegion";
        private const String PLAYER_ACTION_STAND_OR_TAKE = "standOrTake";

        public BaseGameButton StandButton;
        public BaseGameButton TakeButton;

        private BlackjackUtil _blackjackUtil = new BlackjackUtil();

        /// <summary>
        /// Index into the room's player list of the player last considered for a turn;
        /// GetNextPlayer advances it and wraps it to 0 after the last player, and HandleEndRound
        /// resets it to -1 so the next search starts at index 0.
        /// </summary>
        private int nextPlayerIndex;
        /// <summary>
        /// One flag per room player, in the order of the room's Players list; filled with true in
        /// StartDealingCards and cleared for a player by HandleStand.
        /// </summary>
        private List<bool> playerTaking = new List<bool>();

        /// <summary>
        /// Stays true until a dealerStand message arrives; HandleEndRound only ends the game once
        /// it is false.
        /// </summary>
        private bool dealerTaking = true;

        #region implemented abstract members of BaseGame

        public override GameStateUtil GameStateUtil
        {
            get { return _gameStateUtil; }
        }

        public override IAIContainer AIContainer
        {
            get { return null; }
        }
        
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater { get => new ScoreScreenInfoGeneraterBlackjack(); }

        #endregion

        #region public implemented abstract members of ClassicGame

        protected override void Awake()
        {
            base.Awake();

            // The layout file is chosen by player count, so 3 players load Blackjack_3.
            gameDataPath = "GameConfig/Layout/Blackjack_" + GameManager.Singleton.CurrentRoom.Players.Count;
            deckDataPath = "GameConfig/DeckData/Blackjack_data";
            regionPrefabLocation = "CardGameEngine/Prefabs/Region";
            cardPrefabLocation = "CardGameEngine/Prefabs/ClassicCard";

            // The deck region is the source for both the shuffle and the deal.
            startRegion = REGION_ID_DECK;
        }

        protected override void ApplyPreLayout()
        {
            base.ApplyPreLayout();
        }

        protected override void AssignPlayersToRegions()
        {
            // Rotates seating so the local player takes layout player id 0: with 4 players and Me
            // at index 2, player 2 maps to 0, player 3 to 1, player 0 to 2 and player 1 to 3.
            int myStart = GameManager.Singleton.CurrentRoom.Players.IndexOf(GameManager.Singleton.Me);
            
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                int index = (i + GameManager.Singleton.CurrentRoom.Players.Count - myStart) % GameManager.Singleton.CurrentRoom.Players.Count;
                
                foreach (IRegion region in cgManager.GetRegionsByPlayerId(index))
                {
                    region.SetPlayer(GameManager.Singleton.CurrentRoom.Players[i]);
                }
            }
        }

        protected override void AssignPlayersToAvatars()
        {
            foreach (CobraPlayer player in cgManager.Room.Players)
            {
                IRegion handRegionOfPlayer = cgManager.GetRegion(player, REGION_NAME_HAND);
                // The avatar index is the hand region's layout player id, so avatars follow the
                // rotation set in AssignPlayersToRegions.
                int index = handRegionOfPlayer.GetData().PlayerId;

                avatars[index].SetPlayer(handRegionOfPlayer.GetPlayer());
            }

            ShowAllAvaters();
        }

        protected override void StartGame()
        {
            cgManager.ShuffleCards(startRegion, ShuffleType.FULL);
        }

        protected override void StartDealingCards()
        {
            DebugConsole.Log("Start dealing cards");
            // A fresh state log per deal; HandleOnDealFinished and the later turn handlers write
            // into it.
            _gameStateUtil = new BlackjackStateUtil("1.0");
            _gameStateUtil.GameStarted(GameManager.Singleton.CurrentRoom.Players[0]);
            
            for (int i = 0; i < GameManager.Singleton.CurrentRoom.Players.Count; i++)
            {
                playerTaking.Add(true);
            }

            List<string> regions = new List<string>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                regions.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
            }

            // The dealer region is dealt last, after every player hand in room order.
            regions.Add(DEALER_REGION);

            cgManager.Deal(startRegion, 1, new[] {2}, regions.ToArray(), DELAY_BETWEEN_EACH_DEALT_REGION,
                DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
        }

        protected override void CompleteDealIfNeeded()
        {
            // Runs at most once: returns any dealt cards to the deck and redoes the deal instantly
            // to the same regions, so the deal completes without the animation.
            if (!dealIsFinished)
            {
                dealIsFinished = true;

                ReturnAllCardsToDeck();

                List<String> regions = new List<String>();
                foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
                {
                    regions.Add(cgManager.GetRegion(player, REGION_NAME_HAND).GetData().Id);
                }

                regions.Add(cgManager.GetRegion(DEALER_REGION).GetData().Id);

                cgManager.InstantDeal(REGION_ID_DECK, 1, new[] {2}, regions.ToArray());
            }
        }

        protected override void HandleOnDealFinished(IRegion fromRegion)
        {
            base.HandleOnDealFinished(fromRegion);
            // Logs the opening player hands and dealer cards before any turn starts.
            _gameStateUtil.SetPlayerInfo(cgManager, true);
            _gameStateUtil.SetDealerInfo(cgManager);
            
            //Last card of the dealer is turned face up
            IRegion dealerRegion = cgManager.GetRegion(DEALER_REGION);
            // Only the last dealer card is turned up; the first stays hidden until HandleEndGame.
            // Switching the region's CARD_ENTER behaviour from FACE_DOWN to FACE_UP makes cards
            // drawn in the dealer phase arrive face up.
            dealerRegion.GetRegionObjectList().Last().FaceUp();
            dealerRegion.GetData().RemoveBehaviour("CARD_ENTER", "FACE_DOWN");
            dealerRegion.GetData().AddBehaviour("CARD_ENTER", "FACE_UP");


            // Only the master starts turns; on a fresh instance nextPlayerIndex is 0, so the first
            // room player acts first.
            if (cgManager.IsMaster)
                cgManager.ActivatePlayer(GameManager.Singleton.CurrentRoom.Players[nextPlayerIndex],
                    PLAYER_ACTION_STAND_OR_TAKE,
                    DEFAULT_ACTION_TIME, false);
        }

        /// <summary>
        /// Master-only resumption of turn flow: an active player gets automated handling again with
        /// their remaining time; with no active player after the deal, the next eligible player is
        /// activated or the dealer phase is broadcast.
        /// </summary>
        protected override void DetermineAIHandling()
        {
            if (!cgManager.IsMaster)
            {
                return;
            }

            if (cgManager.ActivePlayer != null)
            {
                ActivateAIHandling(cgManager.ActivePlayer, GetPlayerLastAction(cgManager.ActivePlayer),
                    GetAvatar(cgManager.ActivePlayer).GetRemainingTime());
            }
            else if (dealIsFinished)
            {
                CobraPlayer nextPlayer = GetNextPlayer();
                if (nextPlayer != null)
                    cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_STAND_OR_TAKE, DEFAULT_ACTION_TIME, true);
                else
                {
                    var gameData = new CobraObject();
                    gameData.Put(COMMAND, "dealerPhase");
                    cgManager.SendRoomMessage(gameData, true);
                }
            }
        }

        protected override void ActivateAIHandling(CobraPlayer player, string action, float time)
        {
            if (!cgManager.IsMaster)
            {
                return;
            }

            // Automated moves apply to AI players and to every player in quick play; an AI waits a
            // random time between 0 and the allowed time, while a quick-play human is decided for
            // once the full time has passed.
            if (player.IsAI() || GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY)
            {
                if (player.IsAI())
                    time = UnityEngine.Random.Range(0f, time);

                Debug.Log("bj action time: " + time);
                switch (action)
                {
                    case PLAYER_ACTION_STAND_OR_TAKE:
                        StartPlayerCoroutine(player, TakeOrStand(time, player));
                        break;
                }
            }
        }

        /// <summary>
        /// Automated players follow the dealer rule: a hand of 16 takes, 17 or more stands. The
        /// decision is made after the wait, so it uses the hand as it is then.
        /// </summary>
        private IEnumerator TakeOrStand(float time, CobraPlayer player)
        {
            yield return new WaitForSeconds(time);

            bool stand = _blackjackUtil.DealerShouldStand(
                _blackjackUtil.GetValue(cgManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()));

            if (stand)
                Stand(player);
            else
                Take(player);
        }

        protected override void HandleOnPlayerActivatedWithAction(CobraPlayer player, string action, float time)
        {
            base.HandleOnPlayerActivatedWithAction(player, action, time);

            switch (action)
            {
                case PLAYER_ACTION_STAND_OR_TAKE:
                    // Buttons appear only on the client whose own player was activated.
                    if (player.IsMe())
                        ActivateButtons();
                    break;
            }
        }

        /// <summary>
        /// For each player, adds -1, 0 or 1 points from the comparison with the dealer hand, stores
        /// the hand total as a string under the player id in GameData for the score screen, and
        /// keeps the result for the state log.
        /// </summary>
        protected override void CalculateScores()
        {
            var roundScore = new Dictionary<CobraPlayer, string>();
            
            IRegion dealer = cgManager.GetRegion(DEALER_REGION);

            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                IRegion player1Region = cgManager.GetRegion(player, REGION_NAME_HAND);

                GameManager.Singleton.PointManager.AddPoints(player,
                    _blackjackUtil.GetGameValue(player1Region.GetRegionObjectList(),
                        dealer.GetRegionObjectList()));

                // Removing any earlier entry first keeps Add from meeting a key left by a previous
                // round.
                if (GameManager.Singleton.GameData.ContainsKey(player.Id().ToString()))
                {
                    GameManager.Singleton.GameData.Remove(player.Id().ToString());
                }

                GameManager.Singleton.GameData.Add(player.Id().ToString(),
                    _blackjackUtil.GetValue(player1Region.GetRegionObjectList()).ToString());
                
                if (roundScore.ContainsKey(player))
                {
                    roundScore.Remove(player);
                }

                roundScore.Add(player, _blackjackUtil.GetGameValue(player1Region.GetRegionObjectList(),
                    dealer.GetRegionObjectList()).ToString());
            }

            if (GameManager.Singleton.GameData.ContainsKey("dealer"))
            {
                GameManager.Singleton.GameData.Remove("dealer");
            }

            // The dealer total is stored as an int under the key "dealer", while player totals are
            // stored as strings.
            GameManager.Singleton.GameData.Add("dealer", _blackjackUtil.GetValue(dealer.GetRegionObjectList()));
            
            _gameStateUtil.GameEnded(roundScore);
            DebugConsole.Log(_gameStateUtil.ToString());
        }

        protected override void CalculatePlayerWinnings()
        {
            // The game counts as gained for the local player only when this round gave them a
            // positive point, that is, a win.
            if (GameManager.Singleton.PointManager.GetPointsLastRound(cgManager.Me) > 0)
                GameManager.Singleton.GainCurrentGame();
        }

        public override List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, IRegion region)
        {
            return new List<IRegionObject>();
        }

        #endregion

        protected override bool HandleOnRequestCardMoveToRegion(CobraPlayer player, IRegionObject card, IRegion region,
            Vector3 pos, Vector3 rot)
        {
            // Answers false for every request.
            return false;
        }

        protected override void HandleOnCardEnterRegion(IRegion region, IRegionObject obj)
        {
            base.HandleOnCardEnterRegion(region, obj);
            switch (region.GetData().Id)
            {
                case DEALER_REGION:
                    // Dealer cards from the deal are ignored; afterwards each dealer card is
                    // logged and starts HandleEndRound, which decides the next step.
                    if (dealIsFinished)
                    {
                        _gameStateUtil.AddDealerTakeNode(obj);
                        StartCoroutine(HandleEndRound());
                    }
                    break;
            }

            switch (region.GetData().Name)
            {
                case REGION_NAME_HAND:
                    // Player takes are logged under the card's owner, and only after the deal.
                    if (dealIsFinished)
                    {
                        _gameStateUtil.AddTakeNode(obj.GetOwner(), obj);
                    }

                    break;
            }
        }

        public void Stand()
        {
            Stand(CGManager.Me);
        }

        /// <summary>
        /// Broadcasts the stand with the player attached; HandleOnRoomMessage turns the "stand"
        /// message into HandleStand.
        /// </summary>
        public void Stand(CobraPlayer player)
        {
            var m = new CobraObject();
            m.Put(COMMAND, "stand");
            m.Put("player", player.ToCobraObject());
            cgManager.SendRoomMessage(m, true);
        }

        private void HandleStand(CobraPlayer player)
        {
            _gameStateUtil.AddStandNode(player);
            DeactivateButtons();
            // GetNextPlayer runs on every client so each keeps nextPlayerIndex in step, though
            // only the master acts on the result.
            CobraPlayer nextPlayer = GetNextPlayer();
            playerTaking[GameManager.Singleton.CurrentRoom.Players.IndexOf(player)] = false;
            if (cgManager.IsMaster)
            {
                // The master stops coroutines running on this component and clears the active
                // player before activating the next one.
                StopAllCoroutines();
                cgManager.DeactivateAllPlayers();
                ActivateNextPlayer(nextPlayer);
            }
        }

        public void Take()
        {
            Take(CGManager.Me);
        }

        public void Take(CobraPlayer player)
        {
            // The top card is the last object in the deck region's list; it is moved before the
            // "take" message is broadcast, so the message carries no card.
            cgManager.MoveCardToRegion(cgManager.GetRegion(REGION_ID_DECK).GetRegionObjectList().Last(),
                cgManager.GetRegion(player, REGION_NAME_HAND));

            var m = new CobraObject();
            m.Put(COMMAND, "take");
            cgManager.SendRoomMessage(m, true);
        }

        private void HandleTake()
        {
            DeactivateButtons();

            // As in HandleStand, every client advances nextPlayerIndex, and only the master acts.
            CobraPlayer nextPlayer = GetNextPlayer();
            if (cgManager.IsMaster)
            {
                StopAllCoroutines();
                cgManager.DeactivateAllPlayers();
                ActivateNextPlayer(nextPlayer);
            }
        }

        /// <summary>
        /// With no eligible player left, broadcasts "dealerPhase" so every client starts
        /// HandleDealerPhase.
        /// </summary>
        private void ActivateNextPlayer(CobraPlayer nextPlayer)
        {
            if (nextPlayer != null)
                cgManager.ActivatePlayer(nextPlayer, PLAYER_ACTION_STAND_OR_TAKE, DEFAULT_ACTION_TIME, true);
            else
            {
                var gameData = new CobraObject();
                gameData.Put(COMMAND, "dealerPhase");
                cgManager.SendRoomMessage(gameData, true);
            }
        }

        /// <summary>
        /// After a 2 second pause, the master broadcasts dealerStand when the dealer total is 17 or
        /// more, or otherwise draws the deck's last card into the dealer region, which leads to
        /// HandleEndRound through HandleOnCardEnterRegion. On other clients the condition is false
        /// and the inner master check does nothing.
        /// </summary>
        private IEnumerator HandleDealerPhase()
        {
            yield return new WaitForSeconds(2f);
            if (cgManager.IsMaster && _blackjackUtil.DealerShouldStand(
                _blackjackUtil.GetValue(cgManager.GetRegion(DEALER_REGION).GetRegionObjectList())))
            {
                var dealerStand = new CobraObject();
                dealerStand.Put(COMMAND, "dealerStand");
                cgManager.SendRoomMessage(dealerStand, true);
            }
            else
            {
                if (cgManager.IsMaster)
                {
                    IRegion dealerRegion = CGManager.GetRegion(DEALER_REGION);
                    IRegion deckRegion = CGManager.GetRegion(REGION_ID_DECK);
                    cgManager.MoveCardToRegion(deckRegion.GetRegionObjectList().Last(), dealerRegion);
                }
            }
        }

        private void HandleDealerStand()
        {
            // Clearing dealerTaking sends the HandleEndRound started next to the end of the game.
            dealerTaking = false;
            StartCoroutine(HandleEndRound());
            _gameStateUtil.AddDealerStandNode();
        }

        IEnumerator HandleEndRound()
        {
            yield return new WaitForSeconds(2f);
            // Resetting to -1 makes GetNextPlayer scan from index 0, so after each dealer card
            // every player still taking and under 21 gets another turn before the dealer draws
            // again.
            nextPlayerIndex = -1;
            CobraPlayer player = GetNextPlayer();
            // Player turns continue only while the dealer still takes.
            if (player != null && dealerTaking)
            {
                DebugConsole.Log("still players playing");
                if (cgManager.IsMaster)
                {
                    DebugConsole.Log("Activating next player:" + player);
                    cgManager.ActivatePlayer(player, PLAYER_ACTION_STAND_OR_TAKE, DEFAULT_ACTION_TIME, true);
                }
            }
            else if (dealerTaking)
            {
                DebugConsole.Log("dealer still taking");
                StartCoroutine(HandleDealerPhase());
            }
            else
            {
                DebugConsole.Log("no one taking");
                StartCoroutine(HandleEndGame());
            }
        }

        IEnumerator HandleEndGame()
        {
            yield return new WaitForSeconds(.5f);
            // Reveals the first dealer card, the one not turned up in HandleOnDealFinished.
            cgManager.GetRegion(DEALER_REGION).GetRegionObjectList().First().FaceUp();

            yield return new WaitForSeconds(2f);
            if (cgManager.IsMaster)
            {
                // Only the master ends the round for everyone.
                SendRoundFinishedMessage();
            }
        }


        private void ActivateButtons()
        {
            StandButton.gameObject.SetActive(true);
            TakeButton.gameObject.SetActive(true);
        }

        private void DeactivateButtons()
        {
            StandButton.gameObject.SetActive(false);
            TakeButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Advances nextPlayerIndex and returns the first player from there who has not stood and
        /// whose hand is under 21, recursing past the others; passing the last player wraps the
        /// index to 0 and returns null. Example with 3 players from index -1, where player 0 stood
        /// and player 1 holds 21: both are skipped, and player 2 is returned if under 21, else
        /// null.
        /// </summary>
        protected CobraPlayer GetNextPlayer()
        {
            nextPlayerIndex++;
            if (nextPlayerIndex >= GameManager.Singleton.CurrentRoom.Players.Count)
            {
                nextPlayerIndex = 0;
                return null;
            }

            //Getting next player who is still taking and doesn't have 21
            if (playerTaking[nextPlayerIndex] &&
                _blackjackUtil.GetValue(
                    cgManager.GetRegion(GameManager.Singleton.CurrentRoom.Players[nextPlayerIndex], REGION_NAME_HAND)
                        .GetRegionObjectList()) < 21)
                return GameManager.Singleton.CurrentRoom.Players[nextPlayerIndex];

            return GetNextPlayer();
        }

        protected override void HandleOnRoomMessage(JalvaNor.Cobra.Core.Service.Services services,
            CobraRoom room, CobraPlayer sender,
            CobraObject data)
        {
            base.HandleOnRoomMessage(services, room, sender, data);
            // Every client handles these commands so turn state stays in step; "stand" carries the
            // player, while "take" needs none since the card move already happened.
            switch (data.GetString(COMMAND))
            {
                case "stand":
                    CobraPlayer player = GetPlayerRefFromCobraObject(data, "player");
                    HandleStand(player);
                    break;
                case "take":
                    HandleTake();
                    break;
                case "dealerPhase":
                    StartCoroutine(HandleDealerPhase());
                    break;
                case "dealerStand":
                    HandleDealerStand();
                    break;
            }
        }
        
        /// <summary>
        /// Builds the score screen with one team per room player, showing the hand total
        /// CalculateScores stored in GameData, with the overall total hidden.
        /// </summary>
        public class ScoreScreenInfoGeneraterBlackjack : IScoreScreenInfoGenerater
        {
            public GameScore.ScreenInfo Generate(BaseGame game)
            {
                int myDelta = game.GetGameEntryDataValue2(game.CGManager.Me);
                var info = new GameScore.ScreenInfo(myDelta);
                
                info.showTotal = false;
                foreach (var player in game.CGManager.Room.Players)
                {
                    var teamInfo = new GameScore.TeamInfo();
                    // Needs CalculateScores to have stored this player's entry first.
                    teamInfo.line1 = GameManager.Singleton.GameData[player.Id().ToString()].ToString();

                    teamInfo.members.Add(new GameScore.MemberInfo
                    {
                        player = player,
                    });
                    info.teams.Add(teamInfo);
                }
                
                return info;
            }
        }
    }
}
