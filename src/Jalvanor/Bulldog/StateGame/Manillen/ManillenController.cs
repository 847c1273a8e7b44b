/*
 * Runs a two-team trick game on top of BaseController. It supplies the game model, config paths,
 * team pairing and an initial deal that hands off to DecideTrumpState. Init wires trump and raise
 * events to quick-chat and avatar updates, and hooks each team's discard pile. Each card that
 * lands in a pile updates that team's point label and records the latest pile. That pile feeds a
 * last-trick viewer, which a button toggles and a three-second coroutine hides; the viewer shares
 * showingTrickRoutine with HideLastTrick. Scores are clamped at zero, and the dealer is carried to
 * the next round through gameData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Util;

namespace JalvaNor.Bulldog.StateGame.Manillen
{
    public class ManillenController: BaseController
    {
        /// <summary>
        /// Created lazily by the Game property. CreateTeamList, Init and the handlers read this
        /// field directly, so Game must have been read before them.
        /// </summary>
        private ManillenGame game;
        /// <summary>
        /// Team discard pile that most recently received a card. It is null until the first
        /// discard, and that null is what gates creating the last-trick button.
        /// </summary>
        private CardRegion lastDiscardPile = null;
        /// <summary>
        /// Holds the running auto-hide coroutine while the last trick is on screen, otherwise null.
        /// ShowLastTrick uses it as a toggle flag and HideLastTrick stops it.
        /// </summary>
        private IEnumerator showingTrickRoutine = null;
        private ManillenInteractionPanel iaPanel;

        public ManillenController()
        {
        }

        public override CardGame Game
        {
            get
            {
                // The model is created once; every later read returns the same instance.
                if (game == null)
                {
                    game = new ManillenGame();
                }
                return game;
            }
        }

        public override IHumanInteraction InteractionPanel
        {
            get
            {
                if (iaPanel == null)
                {
                    // The base panel is wrapped once. The explicit cast throws if the base panel
                    // is not an InteractionPanel.
                    iaPanel = new ManillenInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return iaPanel;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // A new generator is built on every read.
                return new ScoreScreenInfoGeneraterTeamsSimple();
            }
        }

        protected override string GameName
        {
            get
            {
                return "manillen";
            }
        }

        protected override string GameVersion
        {
            get
            {
                return "2.0";
            }
        }

        protected override string LayoutDataPath
        {
            get
            {
                return "GameConfig/Layout/manillen";
            }
        }

        protected override string DeckDataPath
        {
            get
            {
                return "GameConfig/DeckData/manillen_data";
            }
        }

        protected override CardRegion StartRegion
        {
            get
            {
                return Game.GetRegion("deck");
            }
        }

        protected override List<GameTeam> CreateTeamList()
        {
            // Seats 0 and 2 form team 0 and seats 1 and 3 form team 1, so partners alternate in
            // player order. This needs at least four entries in game.Players.
            List<GameTeam> list = new List<GameTeam>();
            GameTeam team0 = new GameTeam(0);
            team0.AddPlayer(this.game.Players[0]);
            team0.AddPlayer(this.game.Players[2]);
            GameTeam team1 = new GameTeam(1);
            team1.AddPlayer(this.game.Players[1]);
            team1.AddPlayer(this.game.Players[3]);
            list.Add(team0);
            list.Add(team1);
            return list;
        }

        public override void Start()
        {
            // Sort orders are registered before base.Start runs. Suits are ordered spades, hearts,
            // clubs, diamonds.
            this.Game.SetSortIndex("suit", new List<string>
            {
                SuitHelper.NameFromSuit(SUIT.SPADES),
                SuitHelper.NameFromSuit(SUIT.HEARTS),
                SuitHelper.NameFromSuit(SUIT.CLUBS),
                SuitHelper.NameFromSuit(SUIT.DIAMONDS)
            });
            // Rank strings are ordered with "10" first, "1" second and "7" last.
            this.Game.SetSortIndex("rank", new List<string>
            {
                "10",
                "1",
                "13",
                "12",
                "11",
                "9",
                "8",
                "7"
            });
            base.Start();
        }

        protected override void Init(Dictionary<string, object> gameData)
        {
            base.Init(gameData);
            CardRegion region = this.Game.GetRegion("last-trick");
            // The last-trick region's collider is switched off so the displayed trick receives no
            // pointer hits.
            GetView(region).GetComponent<Collider2D>().enabled = false;
            // Only the master shuffles the deck and picks the dealer.
            if (IsMaster)
            {
                this.StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
                object value = null;
                if (gameData != null)
                {
                    // prevDealer is written by PrepareGameData. If gameData is null, the key is
                    // absent, or the value is not a GamePlayer, GetNextPlayer receives null.
                    gameData.TryGetValue("prevDealer", out value);
                }
                this.Game.Dealer = this.Game.GetNextPlayer(value as GamePlayer);
            }
            game.OnTrumpChanged += HandleOnTrumpChanged;
            game.OnRaised += HandleOnRaised;
            foreach (GameTeam team in game.Teams)
            {
                // Each team's label starts at 0, and its discard pile reports every arriving card
                // to HandleOnCardEnterDiscard.
                this.SetLabelPoints(team, 0);
                CardRegion discardRegion = game.GetRegion("discard-pile", team);
                discardRegion.OnCardEnter += HandleOnCardEnterDiscard;
            }
        }
        protected override void LoadCompleted()
        {
            // The score panel is parented to the canvas as its first sibling, so it draws behind
            // the other canvas children. It is offset 16 units left and 16 up from its anchor.
            GameObject prefab = UnityEngine.Object.Instantiate(Resources.Load("ManillenScorePanel")) as GameObject;
            prefab.transform.SetParent(this.canvas.transform);
            prefab.transform.SetAsFirstSibling();
            prefab.transform.localPosition = Vector3.zero;
            prefab.transform.localScale = Vector3.one;
            prefab.GetComponent<RectTransform>().anchoredPosition = new Vector2(-16, 16);
            var spc = prefab.GetComponent<ScorePanel>();
            // Setup binds the panel to game before base.LoadCompleted runs.
            spc.Setup(game);
            base.LoadCompleted();
        }

        protected override GameState CreateInitialState()
        {
            // Deals from the deck into the hand regions returned by GetDealRegions for the dealer,
            // then moves to DecideTrumpState with the dealer as next player.
            DealState s = new DealState(this.Game);
            s.FromRegion = game.GetRegion("deck");
            s.ToRegions = game.GetDealRegions(game.Dealer,"hand");
            s.DealTimes = 1;
            s.DealPattern = new List<int>() { 3, 2, 3 };
            s.DelayBetweenEachCard = 0.1f;
            s.DelayBetweenEachRegion = 0.1f;
            s.NextState = new DecideTrumpState(game);
            s.NextPlayer = game.Dealer;
            return s;
        }
        private void HandleOnTrumpChanged(SUIT suit)
        {
            DebugConsole.Log("trump: " + suit);
            // The chosen suit is announced as an automated quick-chat from the dealer and shown as
            // the dealer's avatar icon.
            MonoSingleton<QuickChat>.Instance.Send(Game.Dealer.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, SuitHelper.NameFromSuit(suit));
            Avatar avatar = GetAvatar(Game.Dealer);
            avatar.avatarView.SetIcon(SuitHelper.NameFromSuit(suit));

        }
        private void HandleOnRaised(GamePlayer player)
        {
            DebugConsole.Log(player.Name + " raised");
            // The first raise sends the go-along message and every later raise sends the counter
            // message. These keys match ManillenDefines.TextQuickChatGoAlong and
            // TextQuickChatCounter.
            if (game.RaiseCount == 1)
            {
                //goalong
                MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.manillen.quickchat.goalong");

            }
            else
            {
                //counter
                MonoSingleton<QuickChat>.Instance.Send(player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.manillen.quickchat.counter");
            }

        }
        protected override void GameActionReceived(GameActor actor, GameAction action)
        {
            base.GameActionReceived(actor, action);

            // Only actions by the local player are checked, and only while a game, a state and an
            // active player all exist.
            if (game != null && CurrentState != null && game.ActivePlayer != null && actor.Player.IsMe)
            {
                // True when the active player is on the local player's team, which includes the
                // local player themself.
                bool isTeammate = game.GetTeam(game.ActivePlayer).Contains(Me);

                if (isTeammate && CurrentState is RaiseState)
                {
                    InteractionPanel.Show(ManillenDefines.TextWaiForTeammate);
                }
            }
        }
        protected override void GameStateChanged(GameState oldState, GameState newState)
        {
            // The panel is cleared first so each state starts without a message; the branches
            // below show a new one where needed.
            this.InteractionPanel.Hide();
            base.GameStateChanged(oldState, newState);
            // Once dealing ends, every region owned by the local player gets SuitRankSort.
            if (oldState is DealState)
            {
                foreach (var region in Game.Regions)
                {
                    if (region.Owner != null && region.Owner.IsMe)
                    {
                        region.Sort = new SuitRankSort();
                    }
                }
            }

            // True when the local player is among those allowed to act in the new state.
            bool myRelatief = game.ActivePlayers.Contains(Me);
            if (newState is RaiseState && !myRelatief)
            {
                InteractionPanel.Show(ManillenDefines.TextWaitForRaise);
            }
            else if (newState is DecideTrumpState && !myRelatief)
            {
                InteractionPanel.Show(ManillenDefines.TextTrumpBeingChosen);
            }
            else if (showingTrickRoutine != null)
                InteractionPanel.Show(string.Empty);
        }
        private void HandleOnCardEnterDiscard(CardRegion region, Card card)
        {
            // A new discard first ends any last-trick display and restores the pile layout.
            HideLastTrick();
            // The last-trick button is created only on the first discard, while lastDiscardPile is
            // still null.
            if (lastDiscardPile == null)
            {
                var ic = SpriteDictionary.GameIcons.Get("last_trick");
                CreateButton("lastTrick", ic);
            }
            lastDiscardPile = region;

            GameTeam team = region.Team;
            // The label shows GetUnRaisedPoints for the team that owns the pile.
            int reward = game.GetUnRaisedPoints(team);
            this.SetLabelPoints(team, reward);
        }
        protected override void CalculateScores()
        {
            // Assumes exactly two teams at indices 0 and 1.
            var t0 = this.game.Teams[0];
            var t1 = this.game.Teams[1];
            int p0 = game.CurrentReward(t0);
            int p1 = game.CurrentReward(t1);

            // Negative rewards are clamped to zero, so -20 becomes 0. Every player on a team gets
            // the team's value.
            p0 = Math.Max(0, p0);
            p1 = Math.Max(0, p1);

            foreach (GamePlayer player in t0.PlayerList)
            {
                PointManager.SetPoints(player.Data, p0);
            }
            foreach (GamePlayer player in t1.PlayerList)
            {
                PointManager.SetPoints(player.Data, p1);
            }
        }
        protected override void PrepareGameData(Dictionary<string, object> gameData)
        {
            base.PrepareGameData(gameData);
            // The dealer is saved so the next Init makes the following player dealer.
            gameData["prevDealer"] = this.game.Dealer;
        }

        protected override int CalculateRankingPoints(GamePlayer player)
        {
            // A player with 0 last-round points is treated as a loser and gets the negative of
            // the other team's first player's points.
            int loserPoints = PointManager.GetPointsLastRound(player.Data);
            // alleen bepalen of speler verloren heeft,
            // echte score is toch verkeerd.
            if (loserPoints == 0)
            {
                // The first team that does not contain the player is taken as the opponent. For
                // example, if that team's first player scored 40 last round, this returns -40.
                GameTeam team = null;
                foreach (GameTeam teem in game.Teams)
                {
                    if (!teem.Contains(player))
                    {
                        team = teem;
                        break;
                    }
                }
                return -PointManager.GetPointsLastRound(team.PlayerList[0].Data);
            }
            return loserPoints;
        }
        public override void HandleButtonClicked(string buttonId)
        {
            // The lastTrick button toggles the view; every other id goes to the base controller.
            if (buttonId == "lastTrick")
            {
                ShowLastTrick();
            }
            else
            {
                base.HandleButtonClicked(buttonId);
            }
        }

        private void ShowLastTrick()
        {
            // A second click while the trick is shown hides it instead.
            if (showingTrickRoutine != null)
            {
                HideLastTrick();
                return;
            }
            // While the trick's cards are collected, the callback tints each one white and turns
            // it face up.
            var last = GetLastTrick((c) =>
             {
                 GetView(c).Color = Color.white;
                 c.IsFacingUp = true;
             });
            // Nothing is shown when no card has been discarded or the pile is partway through a
            // trick.
            if (last == null)
            {
                return;
            }
            CardRegion region = this.Game.GetRegion("last-trick");
            var view = GetView(region);
            // The trick's cards are laid out in the last-trick view but stay in the discard pile.
            // HideLastTrick lays out the pile again to put them back.
            view.LayoutBehaviour.Layout(view, last, view.LayoutProperties, SizeInfo);

            InteractionPanel.Show(string.Empty);

            // The handle is kept so a second click or a new discard can stop the coroutine early.
            showingTrickRoutine = AutoHideLastTrick();
            StartCoroutine(showingTrickRoutine);

        }
        private IEnumerator AutoHideLastTrick()
        {
            yield return new WaitForSeconds(3);
            // The field is cleared before HideLastTrick so that it does not stop the coroutine
            // that is running it.
            showingTrickRoutine = null;
            HideLastTrick();
        }
        private void HideLastTrick()
        {
            if (showingTrickRoutine != null)
            {
                StopCoroutine(showingTrickRoutine);
                showingTrickRoutine = null;
            }
            if (lastDiscardPile != null)
            {
                // Laying out the discard pile again returns the trick's cards to their pile
                // positions; they are then turned face down.
                GetView(lastDiscardPile).Layout();
                GetLastTrick((c) =>
                {
                    c.IsFacingUp = false;
                });
            }
            InteractionPanel.Hide();
        }
        /// <summary>
        /// returns ordered cards form last trick
        /// </summary>
        private List<Card> GetLastTrick(Action<Card> addCardToTrickAction)
        {
            if (lastDiscardPile == null)
            {
                return null;
            }

            int discardCount = lastDiscardPile.Cards.Count;
            int pCount = this.game.Players.Count;

            // The pile holds whole tricks in order. With 6 cards and 4 players, 6 % 4 = 2, so the
            // pile is mid-trick and the method returns null.
            if (discardCount == 0 || discardCount % pCount > 0)
            {
                return null;
            }
            List<Card> last = new List<Card>(pCount);

            for (int i = 0; i < pCount; i++)
            {
                // The last trick is the final pCount cards. For example, 8 cards and 4 players
                // gives indices 4 to 7, oldest first.
                int index = discardCount - pCount + i;
                var card = lastDiscardPile.Cards[index];
                if (addCardToTrickAction != null)
                {
                    addCardToTrickAction(card);
                }
                last.Add(card);
            }
            return last;
        }
    }
}
