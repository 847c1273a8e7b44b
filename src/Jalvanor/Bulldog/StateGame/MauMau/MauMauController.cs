/*
 * Drives a Mau Mau round. It lazily builds the game model and interaction panel, sets the card
 * sort order, and adds a "Mau" button. It relays Mau calls as room messages, deals seven cards
 * each from a shuffled deck, and scores by whether a hand is empty. The master client shuffles,
 * picks the dealer and plays the call state. Every client applies the Mau flag changes from
 * received messages. PrepareGameData records a dealer that the next Init reads back.
 */
using JalvaNor.Cobra.StateGame.General.Controller;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Service;
using System;
using JalvaNor.Cobra.Game.Controller;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Bulldog.StateGame.Controller;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using Jalvanor.Thylacine.Commons.Managers;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    public class MauMauController : BaseController
    {
        /// <summary>
        /// Created on first read of Game. Members that use this field directly expect Game to have
        /// been read already.
        /// </summary>
        private MauMauGame game = null;
        public override CardGame Game {
            get {
                if (game == null) {
                    game = new MauMauGame();
                }
                return game;
            }
        }


        private MauMauInteractionPanel iaPanel = null;
        public override IHumanInteraction InteractionPanel {
            get {
                if (iaPanel == null) {
                    // Wraps the base panel, so the base panel must be an InteractionPanel or this
                    // cast throws.
                    iaPanel = new MauMauInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return iaPanel;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
            get {
                return new ScoreScreenInfoGeneraterSortedNoTeams(true);
            }
        }

        protected override string GameName {
            get {
                return "maumau";
            }
        }

        protected override string GameVersion {
            get {
                return "2.0";
            }
        }

        protected override string LayoutDataPath {
            get {
                // The layout depends on the player count, so three players load
                // "GameConfig/Layout/maumau_3".
                return string.Format("GameConfig/Layout/maumau_{0}", game.Players.Count);
            }
        }

        protected override string DeckDataPath {
            get {
                return "GameConfig/DeckData/maumau_data";
            }
        }

        protected override CardRegion StartRegion {
            get {
                return Game.GetRegion("deck");
            }
        }

        /// <summary>
        /// The sort indexes are set before base.Start. The button and the message handler are added
        /// after it.
        /// </summary>
        public override void Start() {
            Game.SetSortIndex("suit", new List<string>() { 
                SuitHelper.NameFromSuit(SUIT.HEARTS),
                SuitHelper.NameFromSuit(SUIT.DIAMONDS),
                SuitHelper.NameFromSuit(SUIT.CLUBS),
                SuitHelper.NameFromSuit(SUIT.SPADES)
            });

            // Ranks are listed high to low, so hands sort from 14 down to 1.
            Game.SetSortIndex("rank", new List<string>() { 
                "14", "13", "12", "11", "10", "9", "8", "7", "6", "5", "4", "3", "2", "1"
            });

            base.Start();

            CreateExtraButtons();

            // The handler runs on every client, so each one applies the Mau flag changes to its
            // own game model.
            service.OnDefaultRoomMessage += Service_OnDefaultRoomMessage;
        }

        private void CreateExtraButtons() {
            var prefab = Resources.Load<Button>("Mau button");
            var instance = GameObject.Instantiate(prefab);

            instance.transform.SetParent(customButtonsContainer.transform);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;

            instance.onClick.AddListener(OnMauButtonClicked);
        }

        /// <summary>
        /// The first two cases send the same reset. One covers the active player when no Mau player
        /// exists yet; the other covers the current Mau player clearing itself. The third case lets
        /// any other player call out the Mau player, except while that player is the one on turn.
        /// In every other case, nothing is sent.
        /// </summary>
        private void OnMauButtonClicked() {
            if (game.MauMauPlayer == null && game.ActivePlayer.IsMe) {
                QuickChat.Instance.Send(Me.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.maumau.resetmauplayer", new string[0]);
                service.SendCustomMessage(Me, "reset_mau_player");
            } else if (game.MauMauPlayer != null && game.MauMauPlayer.IsMe) {
                QuickChat.Instance.Send(Me.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.maumau.resetmauplayer", new string[0]);
                service.SendCustomMessage(Me, "reset_mau_player");
            } else if (game.MauMauPlayer != null && !game.MauMauPlayer.IsMe && game.ActivePlayer != game.MauMauPlayer) {
                QuickChat.Instance.Send(Me.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.maumau.callmauplayer", new string[] { game.MauMauPlayer.Name });
                service.SendCustomMessage(Me, "call_mau_player");
            }
        }

        private void Service_OnDefaultRoomMessage(GamePlayer player, string command, CobraObject data) {
            switch (command) {
                // Being the active player is checked first, so the active player only sets the
                // prevent flag, even when it is also the Mau player.
                case "reset_mau_player": {
                        if (player == game.ActivePlayer) {
                            Debug.Log(player + " has prevented himself from becoming the mau player");
                            game.PreventMauMauPlayer = true;
                        } else if (player == game.MauMauPlayer) {
                            Debug.Log(player + " has cleared himself from being the mau player");
                            game.MauMauPlayer = null;
                        }
                        break;
                    }

                case "call_mau_player": {
                        // Only the master plays the call state, so it is entered once and not on
                        // every client. A player cannot call itself.
                        if (player != game.MauMauPlayer && game.MauMauPlayer != null && IsMaster) {
                            Debug.Log(player + " is calling the mau player " + game.MauMauPlayer);
                            controller.Play(new MauMauCallState(game));
                        }
                        break;
                    }
            }
        }

        protected override void GameStateChanged(GameState oldState, GameState newState) {
            base.GameStateChanged(oldState, newState);
            // The prevent flag lasts one turn: it is cleared whenever a new PlayerState begins.
            if (newState is PlayerState) {
                game.PreventMauMauPlayer = false;
                Debug.Log("Prevent has been reset");
            }
        }

        protected override void Init(Dictionary<string, object> gameData) {
            base.Init(gameData);

            // The colour chat handler is attached on every client. Shuffling and choosing a dealer
            // are done only on the master.
            game.OnColorChanged += Game_OnColorChanged;
            if (IsMaster) {
                StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
                GamePlayer dealer = Game.GetNextPlayer();
                // A dealer saved by PrepareGameData in an earlier round replaces the one from
                // GetNextPlayer. If the value is not a GamePlayer, the as-cast gives null.
                if (gameData != null && gameData.ContainsKey("dealer")) {
                    dealer = gameData["dealer"] as GamePlayer;
                }
                Game.Dealer = dealer;
            }
        }

        protected override List<GameActor> CreateGameActors() {

            List<GameActor> gameActors = new List<GameActor>();

            // Every seat gets its own MauMauActor. The result list holds these start actors, and
            // each one points to the human actor for the local player or a network actor for
            // everyone else.
            foreach (GamePlayer player in Game.Players) {
                ThreadStartActor startActor = new MauMauActor(Game.Players, 1.4f);
                // The search actor is wrapped from the inside out: thread end, then master only,
                // then delayed.
                GameActor actor = new DelayedActor(new MasterOnlyActor(new ThreadEndActor(startActor, player)), this);

                GameActor humanActor = null;
                if (player.IsMe) {
                    humanActor = new HumanCardPlayingActor(player, actor, Game, this, InteractionPanel);
                    IHaveHumanActor = true;
                } else {
                    humanActor = new NetworkActor(actor);
                }

                startActor.Actor = humanActor;
                gameActors.Add(startActor);
            }

            return gameActors;
        }

        protected override GameState CreateInitialState() {
            MauMauDealState dealstate = new MauMauDealState(Game);

            dealstate.FromRegion = game.GetRegion("deck");
            // Hand regions are taken in order starting from the dealer, and each one gets a single
            // pass of the 2, 3, 2 pattern. That makes seven cards per hand: with four players, 28
            // cards leave the deck before the start card is turned.
            dealstate.ToRegions = game.GetDealRegions(game.Dealer, "hand");
            dealstate.DealTimes = 1; 
            dealstate.DealPattern = new List<int>() { 2, 3, 2 };
            dealstate.DelayBetweenEachCard = .1f;
            dealstate.DelayBetweenEachRegion = .1f;

            return dealstate;
        }

        protected override void HandleOnDealerChanged(GamePlayer previousDealer, GamePlayer dealer) {
            base.HandleOnDealerChanged(previousDealer, dealer);
        }

        private void Game_OnColorChanged(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT color) {
            // The chat message is sent as the active player and names the new suit using its
            // localized text in lower case.
            QuickChat.Instance.Send(game.ActivePlayer.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.maumau.changecolor", new string[] { LanguageManager.Singleton.GetValue("game.maumau." + SuitHelper.NameFromSuit(color)).ToLower() });
        }

        protected override void CalculateScores() {

            foreach (GamePlayer player in game.Players) {
                int handCount = game.GetRegion("hand", player).CardCount;
                if (handCount == 0) {
                    // A player with an empty hand gets one point for each opponent, and everyone
                    // else gets minus one. With four players and one winner, the scores are 3, -1,
                    // -1 and -1, which add up to zero.
                    PointManager.SetPoints(player.Data, game.Players.Count -1);
                } else {
                    PointManager.SetPoints(player.Data, -1);
                }
            }
        }

        protected override void PrepareGameData(Dictionary<string, object> gameData) {
            base.PrepareGameData(gameData);

            // The first player in Players order who still holds cards is stored as the next
            // dealer. If every hand is empty, no dealer key is written.
            foreach (GamePlayer p in game.Players) {
                int count = game.GetRegion("hand", p).Cards.Count;
                if (count > 0) {
                    gameData["dealer"] = p;
                    break;
                }
            }
        }
    }
}
