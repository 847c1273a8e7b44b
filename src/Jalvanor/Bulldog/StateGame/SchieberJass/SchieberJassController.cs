/*
 * Runs a four-player Schieber Jass round on top of the shared card-game controller. It lazily
 * creates the game model and interaction panel, registers the suit and rank orders used for
 * sorting, and pairs players 0 and 2 against 1 and 3. On Init the master instance shuffles the
 * deck and picks the dealer from the previous round's dealer. Every instance then subscribes to
 * trump, weis, table and discard-pile events that drive quick-chat messages, avatar icons and live
 * score labels. At round end each player's card points and meld points are packed together with
 * MergePointsAndMeld; the ranking delta and the score screen unpack them with SplitPointsAndMeld.
 */
using System;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Bulldog.Game.Jass.Sort;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
    /// <summary>
    /// Controller for one Schieber Jass game. It owns the SchieberJassGame model, the stock-card
    /// flags and the Jass-specific panel, and overrides the base controller's hooks for setup,
    /// dealing, scoring and ranking.
    /// </summary>
    public class SchieberJassController : BaseController
    {
        public override CardGame Game
        {
            get
            {
                // The model is created on first access. Start reads Game before it calls
                // base.Start, so the game field is set from then on for the methods that read the
                // field directly.
                if (this.game == null)
                {
                    this.game = new SchieberJassGame();
                }
                return this.game;
            }
        }

        public override IHumanInteraction InteractionPanel
        {
            get
            {
                if (this.iaPanel == null)
                {
                    // Wraps the base controller's panel. The cast throws InvalidCastException if
                    // the base property returns some other IHumanInteraction type.
                    this.iaPanel = new SchieberJassInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return this.iaPanel;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                // A new generator is returned on every read. This costs little because the
                // generator holds no state and reads everything it needs from the game passed to
                // Generate.
                return new ScoreScreenInfoGeneratorSchieberJass();
            }
        }

        protected override string GameName
        {
            get
            {
                return "jass";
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
                return "GameConfig/Layout/jass";
            }
        }

        protected override string DeckDataPath
        {
            get
            {
                return "GameConfig/DeckData/jass_data";
            }
        }

        protected override CardRegion StartRegion
        {
            get
            {
                // Dealing starts from the deck region, and that is the region the master shuffles
                // in Init.
                return this.Game.GetRegion("deck");
            }
        }

        protected override List<GameTeam> CreateTeamList()
        {
            // Two fixed teams: team 0 holds players 0 and 2, team 1 holds players 1 and 3. Players
            // is indexed up to 3, so it must already contain at least four players.
            List<GameTeam> list = new List<GameTeam>();
            GameTeam gameTeam = new GameTeam(0);
            gameTeam.AddPlayer(this.game.Players[0]);
            gameTeam.AddPlayer(this.game.Players[2]);
            GameTeam gameTeam2 = new GameTeam(1);
            gameTeam2.AddPlayer(this.game.Players[1]);
            gameTeam2.AddPlayer(this.game.Players[3]);
            list.Add(gameTeam);
            list.Add(gameTeam2);
            return list;
        }

        public override void Start()
        {
            // Each sort index is an ordered list, and a value's position sets its precedence. The
            // suit order here gives hands the sequence hearts, clubs, diamonds, spades.
            this.Game.SetSortIndex("suit", new List<string>
            {
                SuitHelper.NameFromSuit(SUIT.HEARTS),
                SuitHelper.NameFromSuit(SUIT.CLUBS),
                SuitHelper.NameFromSuit(SUIT.DIAMONDS),
                SuitHelper.NameFromSuit(SUIT.SPADES)
            });
            // Plain rank order from highest to lowest. The quartet keys further down show that "1"
            // is the ace, "11" the jack, "12" the queen and "13" the king, so this runs ace, king,
            // queen, jack, then 10 down to 6.
            this.Game.SetSortIndex("rank", new List<string>
            {
                "1",
                "13",
                "12",
                "11",
                "10",
                "9",
                "8",
                "7",
                "6"
            });
            // Order for the trump suit: jack first, then nine, then ace, king, queen, 10, 8, 7, 6.
            // Jack and nine therefore outrank the ace here.
            this.Game.SetSortIndex("trumprank", new List<string>
            {
                "11",
                "9",
                "1",
                "13",
                "12",
                "10",
                "8",
                "7",
                "6"
            });
            // Reversed order for the undenufe mode: 6 comes first and the ace comes last.
            this.Game.SetSortIndex("undenuferank", new List<string>
            {
                "6",
                "7",
                "8",
                "9",
                "10",
                "11",
                "12",
                "13",
                "1"
            });
            // Runs the shared start only after all four indexes are registered, so any sorting
            // triggered during startup already sees them.
            base.Start();
        }

        protected override void Init(Dictionary<string, object> gameData)
        {
			base.Init(gameData);
			// Only the master instance shuffles and chooses the dealer, so every client ends up
			// with a single deck order and a single dealer.
			if (IsMaster)
			{
				StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
				object obj = null;
				// gameData can be null on the first round. In that case, or when no "prevDealer"
				// entry exists, obj stays null.
				gameData?.TryGetValue("prevDealer", out obj);
				// "prevDealer" is written by PrepareGameData. The dealer is the next player
				// counter-clockwise from the previous one, so the deal rotates each round. The as
				// cast yields null if the stored value is not a GamePlayer.
				Game.Dealer = Game.GetNextPlayerCCW(obj as GamePlayer); 
			}
           
            // These subscriptions are made on every instance, master or not, so each client reacts
            // locally to trump, weis and card movements.
            this.game.OnTrumpChanged += new Action<SUIT>(this.HandleOnTrumpChanged);
            this.game.OnTrumpModeChanged += new Action<TRUMPMODE>(this.HandleOnTrumpModeChanged);

            this.game.OnAnnounceWeis += new Action<GamePlayer, SchieberJassWeis>(this.HandleOnAnnounceWeis);
            this.game.OnScoreWeis += new Action<GamePlayer, SchieberJassWeis>(this.HandleOnScoreWeis);

            this.game.Table.OnCardEnter += new Action<CardRegion, Card>(this.HandleOnCardEnterTable);

            // Each team's point label starts at zero, and its discard pile is watched so the label
            // can be refreshed whenever a card lands there.
            foreach (JalvaNor.Cobra.Game.Model.GameTeam team in this.game.Teams)
            {
                this.SetLabelPoints(team, 0);
                JalvaNor.Cobra.Game.Model.CardRegion region = this.game.GetRegion("discard-pile", team);
                region.OnCardEnter += new Action<JalvaNor.Cobra.Game.Model.CardRegion, JalvaNor.Cobra.Game.Model.Card>(this.HandleOnCardEnterDiscard);
            }
        }

        protected override void LoadCompleted()
        {
            // Finds the scene canvas, loads the score panel prefab from Resources and attaches it.
            // SetAsFirstSibling puts the panel first among the canvas children, so later siblings
            // draw over it.
            Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
            GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("SchieberJassScorePanel")) as GameObject;
            gameObject.transform.SetParent(canvas.transform);
            gameObject.transform.SetAsFirstSibling();
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localScale = Vector3.one;
            // After the position is reset, the panel is placed 16 units left of and 16 units above
            // its anchor.
            gameObject.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-16f, 16f);
            SchieberJassScorePanel component = gameObject.GetComponent<SchieberJassScorePanel>();
            // The panel receives the game model before base.LoadCompleted runs, so it is ready
            // when the shared load completion continues.
            component.Setup(this.game);
            base.LoadCompleted();
        }

        protected override GameState CreateInitialState()
        {
            // The first state of a round deals from the deck into each "hand" region, in
            // counter-clockwise order from the dealer, using a 3-3-3 pattern with 0.1 s delays
            // between cards and between regions.
            DealState dealState = new DealState(this.Game);
            dealState.FromRegion = this.game.GetRegion("deck");
            dealState.ToRegions = this.game.GetDealRegionsCCW(this.game.Dealer, "hand");
            dealState.DealTimes = 1;
            dealState.DealPattern = new List<int>
            {
                3,
                3,
                3
            };
            dealState.DelayBetweenEachCard = 0.1f;
            dealState.DelayBetweenEachRegion = 0.1f;
            // After dealing, control passes to FirstPlayerState. NextPlayers is set to an empty
            // list rather than null.
            dealState.NextState = new FirstPlayerState(this.game);
            dealState.NextPlayers = new List<GamePlayer>();
            return dealState;
        }

        /// <summary>
        /// A new trump suit changes card precedence, so the local player's hand is re-sorted. The
        /// choice is sent as an automated quick-chat message in the active player's name, and that
        /// player's avatar shows the suit icon.
        /// </summary>
        private void HandleOnTrumpChanged(SUIT suit)
        {
            Debug.Log("trump: " + suit);
            this.Game.GetRegion("hand", this.Me).DoSort();
            MonoSingleton<QuickChat>.Instance.Send(this.Game.ActivePlayer.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, LanguageManager.Singleton.GetValue("card.schieberjass." + SuitHelper.NameFromSuit(suit)));
            Avatar avatar = this.GetAvatar(this.Game.ActivePlayer);
            avatar.avatarView.SetIcon(JassSuitHelper.toIcon(JassSuitHelper.fromSUIT(suit)));
        }

        private void HandleOnTrumpModeChanged(TRUMPMODE trumpMode)
        {
            Debug.Log("trump mode: " + trumpMode);
            this.Game.GetRegion("hand", this.Me).DoSort();
            // The local hand is re-sorted for every mode. Only obenabe and undenufe also send a
            // chat message and set the avatar icon, and that icon is named after the mode.
            if (trumpMode == TRUMPMODE.OBENABE || trumpMode == TRUMPMODE.UNDENUFE)
            {
                MonoSingleton<QuickChat>.Instance.Send(this.Game.ActivePlayer.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, LanguageManager.Singleton.GetValue("game.schieberjass." + TrumpModeHelper.NameFromTrumpMode(trumpMode)));
                Avatar avatar = this.GetAvatar(this.Game.ActivePlayer);
                avatar.avatarView.SetIcon(TrumpModeHelper.NameFromTrumpMode(trumpMode));
            }
        }

        /// <summary>
        /// Maps an announced weis to a quick-chat key. Sequences use s3 to s9 by length, and
        /// quartets use q plus the rank number, for example a jack quartet gives q11 and an ace
        /// quartet gives q1. A null weis, or any kind not listed, sends nothing.
        /// </summary>
        private void HandleOnAnnounceWeis(GamePlayer p, SchieberJassWeis w)
        {
            Debug.Log("Handle announce weis\n" + w);
            if (w != null)
            {
                switch (w.Weis)
                {
                    case WEIS.SEQUENCE_THREE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s3");
                        break;
                    case WEIS.SEQUENCE_FOUR:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s4");
                        break;
                    case WEIS.SEQUENCE_FIVE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s5");
                        break;
                    case WEIS.SEQUENCE_SIX:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s6");
                        break;
                    case WEIS.SEQUENCE_SEVEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s7");
                        break;
                    case WEIS.SEQUENCE_EIGHT:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s8");
                        break;
                    case WEIS.SEQUENCE_NINE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.s9");
                        break;
                    case WEIS.QUARTET_NINE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q9");
                        break;
                    case WEIS.QUARTET_TEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q10");
                        break;
                    case WEIS.QUARTET_JACK:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q11");
                        break;
                    case WEIS.QUARTET_QUEEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q12");
                        break;
                    case WEIS.QUARTET_KING:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q13");
                        break;
                    case WEIS.QUARTET_ACE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceweis.q1");
                        break;
                }
            }
        }
        /// <summary>
        /// Stoecke weis will not be send here.
        /// </summary>
        private void HandleOnScoreWeis(GamePlayer p, SchieberJassWeis w)
        {
            Debug.Log("Handle score weis\n" + w);
            if (w != null)
            {
                // The first card of the weis supplies the suit and rank shown in sequence
                // messages. The cast runs before the switch, so Cards must be non-empty and hold
                // JassCard data even for quartets.
                JassCard jassCard = (JassCard)w.Cards[0].Data;
                switch (w.Weis)
                {
                    case WEIS.SEQUENCE_THREE:
                        // Sequence messages carry three arguments in this order: the localized
                        // suit name, the localized rank name of the first card, and the weis
                        // points.
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s3", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_FOUR:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s4", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_FIVE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s5", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_SIX:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s6", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_SEVEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s7", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_EIGHT:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s8", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.SEQUENCE_NINE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.s9", new[]
                        {
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.SuitString),
                            LanguageManager.Singleton.GetValue("card.schieberjass." + jassCard.Rank),
                            w.Points.ToString()
                        });
                        break;
                    // Quartet messages carry only the points, because the key itself already names
                    // the rank.
                    case WEIS.QUARTET_NINE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q9", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.QUARTET_TEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q10", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.QUARTET_JACK:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q11", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.QUARTET_QUEEN:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q12", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.QUARTET_KING:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q13", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                    case WEIS.QUARTET_ACE:
                        MonoSingleton<QuickChat>.Instance.Send(p.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.scoringweis.q1", new[]
                        {
                            w.Points.ToString()
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Announces a stockweis when neccesairy.
        /// </summary>
        private void HandleOnCardEnterTable(CardRegion region, Card card)
        {
            // Stock is tracked only while the game has a stock player. The two flags are fields,
            // so they keep their values between cards entering the table.
            if (this.game.StockPlayer != null)
            {
                JassCard jassCard = (JassCard)card.Data;
                // Only the trump queen (12) and trump king (13) pass this test. The inner checks
                // record which of the two arrived.
                if ((jassCard.Suit.Equals(this.game.Trump) && jassCard.Rank == 12) || (jassCard.Suit.Equals(this.game.Trump) && jassCard.Rank == 13))
                {
                    if (jassCard.Suit.Equals(this.game.Trump) && jassCard.Rank == 12)
                    {
                        this.stockQueenPlayed = true;
                    }
                    if (jassCard.Suit.Equals(this.game.Trump) && jassCard.Rank == 13)
                    {
                        this.stockKingPlayed = true;
                    }
                    // The announcement fires when the second of the pair arrives. For example, if
                    // the trump queen is played first, only stockQueenPlayed is set; when the
                    // trump king follows, both flags are true and the message goes out in the
                    // stock player's name.
                    if (this.stockQueenPlayed && this.stockKingPlayed)
                    {
                        MonoSingleton<QuickChat>.Instance.Send(this.game.StockPlayer.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, "game.schieberjass.quickchat.announceStock");
                    }
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base handling of received actions.
        /// </summary>
        protected override void GameActionReceived(GameActor actor, GameAction action)
        {
            base.GameActionReceived(actor, action);
        }

        protected override void GameStateChanged(GameState oldState, GameState newState)
        {
            // The panel is hidden before the base controller handles the new state, so nothing
            // left over from the previous state stays visible.
            this.InteractionPanel.Hide();
            base.GameStateChanged(oldState, newState);
            // Once dealing is finished, every region owned by the local player switches to
            // JassSort. Other players' regions keep their sort.
            if (oldState is DealState)
            {
                foreach (CardRegion cardRegion in this.Game.Regions)
                {
                    if (cardRegion.Owner != null && cardRegion.Owner.IsMe)
                    {
                        cardRegion.Sort = new JassSort();
                    }
                }
            }
        }

        /// <summary>
        /// Each card entering a team's discard pile recomputes that team's base points from the
        /// game and shows the new total on its label.
        /// </summary>
        private void HandleOnCardEnterDiscard(CardRegion region, Card card)
        {
            int basePoints = this.game.GetBasePoints(region.Team);
            this.SetLabelPoints(region.Team, basePoints);
        }

        /// <summary>
        /// Scores are stored per player. Card, all-trick and last-trick points form the raw part,
        /// and weis and stock points form the meld part. Both parts are multiplied by the same
        /// multiplier before they are merged and stored.
        /// </summary>
        protected override void CalculateScores()
        {
            foreach (GamePlayer gamePlayer in this.game.Players)
            {
                int cardPoints = this.game.GetCardPoints(gamePlayer);
                int allTrickPoints = this.game.GetAllTrickPoints(gamePlayer);
                int lastTrickPoints = this.game.GetLastTrickPoints(gamePlayer);
                int weisPoints = this.game.GetWeisPoints(gamePlayer);
                int stockPoints = this.game.GetStockPoints(gamePlayer);
                // Example: 100 card points, 0 all-trick points, 5 last-trick points and a
                // multiplier of 2 give a raw value of 210. With 20 weis points and 20 stock
                // points, the meld value is 80.
                int rawPoints = (cardPoints + allTrickPoints + lastTrickPoints) * this.game.GetScoreMultiplier();
                int meldPoints = (weisPoints + stockPoints) * this.game.GetScoreMultiplier();
                Debug.Log(string.Concat(new object[]
                {
                    gamePlayer,
                    " : ",
                    cardPoints,
                    " card points, ",
                    allTrickPoints,
                    " all trick points, ",
                    lastTrickPoints,
                    " last trick points, ",
                    weisPoints,
                    " weis points, ",
                    stockPoints,
                    " stock points"
                }));
                // Raw and meld points are stored as one value. CalculateRankingPoints and the
                // score screen recover the two parts with SplitPointsAndMeld.
                this.PointManager.SetPoints(
                    gamePlayer.Data, 
                    SchieberJassGame.MergePointsAndMeld(rawPoints, meldPoints)
                );
            }
        }
        protected override void PrepareGameData(Dictionary<string, object> gameData)
        {
            base.PrepareGameData(gameData);
            // Saves the current dealer so the next round's Init can move the deal on by one seat.
            gameData["prevDealer"] = this.game.Dealer;
        }

        protected override int CalculateRankingPoints(GamePlayer player)
        {
            // Works from the local player's team, whatever player is passed in. ownTeam is
            // whichever team contains Me, and otherTeam is the remaining one.
            GameTeam ownTeam = (!this.Game.Teams[0].Contains(this.Me)) ? this.Game.Teams[1] : this.Game.Teams[0];
            GameTeam otherTeam = (!this.Game.Teams[0].Contains(this.Me)) ? this.Game.Teams[0] : this.Game.Teams[1];
            int ownPoints = 0;
            int ownMeld = 0;
            // Each team's last-round score is read from its first member only.
            SchieberJassGame.SplitPointsAndMeld(this.PointManager.GetPointsLastRound(ownTeam.PlayerList[0].Data), out ownPoints, out ownMeld);
            int otherPoints = 0;
            int otherMeld = 0;
            SchieberJassGame.SplitPointsAndMeld(this.PointManager.GetPointsLastRound(otherTeam.PlayerList[0].Data), out otherPoints, out otherMeld);
            Debug.Log("Rank changes : " + ((ownPoints + ownMeld) - (otherPoints + otherMeld)));
            // The result is the local team's last-round total minus the other team's. For example,
            // 120 + 40 against 37 + 0 gives 123.
            return (ownPoints + ownMeld) - (otherPoints + otherMeld);
        }

        public override void HandleButtonClicked(string buttonId)
        {
            // Adds nothing to the base button handling.
            base.HandleButtonClicked(buttonId);
        }

        private SchieberJassGame game;

        private SchieberJassInteractionPanel iaPanel;

        /// <summary>
        /// Records whether the trump queen has entered the table. Used together with
        /// stockKingPlayed to decide when stock is announced.
        /// </summary>
        private bool stockQueenPlayed;

        private bool stockKingPlayed;

        /// <summary>
        /// Builds the end-of-round score screen: one entry per team listing its members, with
        /// last-round and running totals each shown as a sum and as "raw + meld".
        /// </summary>
        public class ScoreScreenInfoGeneratorSchieberJass : IScoreScreenInfoGenerater
        {
            public GameScore.ScreenInfo Generate(CardGame game, int rankingPoints)
            {
                GameScore.ScreenInfo result = new GameScore.ScreenInfo(rankingPoints);
                // The screen always uses the neutral title key, whatever the result, and showTotal
                // turns on the running-total lines.
                result.keyDraw = "game.scorescreen.title.neutral";
                result.showTotal = true;
                foreach (GameTeam team in game.Teams)
                {
                    GameScore.TeamInfo teamInfo = new GameScore.TeamInfo();
                    foreach (GamePlayer player in team.PlayerList)
                    {
                        GameScore.MemberInfo memberInfo = new GameScore.MemberInfo();
                        memberInfo.player = player.Data;
                        teamInfo.members.Add(memberInfo);
                    }
                    // Each team's title key is "us" if it contains the local player and "them"
                    // otherwise.
                    teamInfo.title = ((!team.Contains(game.Me))
                        ? "game.scorescreen.them"
                        : "game.scorescreen.us");
                    int finalRawRounds;
                    int finalMeldRounds;
                    // The last-round score is read from the team's first player. For a round of
                    // 120 raw points and 40 meld points, line1 shows "160" and line2 shows "120 +
                    // 40".
                    SchieberJassGame.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPointsLastRound(team.PlayerList[0].Data), out finalRawRounds, out finalMeldRounds);
                    int sum = finalRawRounds + finalMeldRounds;
                    teamInfo.line1 = sum.ToString();
                    teamInfo.line2 = (finalRawRounds).ToString() + " + " + finalMeldRounds.ToString();
                    int cP; 
                    int aMP;
                    // The same split applied to the accumulated points gives the running-total
                    // lines total1 and total2.
                    SchieberJassGame.SplitPointsAndMeld(GameManager.Singleton.PointManager.GetPoints(team.PlayerList[0].Data), out cP, out aMP);

                    teamInfo.total1 = (cP + aMP).ToString();
                    teamInfo.total2 = (cP).ToString() + " + " + aMP.ToString();
                    // The local player's team is inserted at index 0, so it appears first whatever
                    // order the game lists the teams in.
                    if (team.Contains(game.Me))
                    {
                        result.teams.Insert(0, teamInfo);
                    }
                    else
                    {
                        result.teams.Add(teamInfo);
                    }
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Game state in which the only moves are playing a valid card to the table. The game model
    /// comes from the constructor or from FromCobraObject.
    /// </summary>
    public class AnnouncedWeisState : GameState
    {
        /// <summary>
        /// The parameterless constructor leaves game null until FromCobraObject assigns it.
        /// GetPossibleActions needs game to be set.
        /// </summary>
        public AnnouncedWeisState()
        {
        }

        public AnnouncedWeisState(SchieberJassGame game)
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get
            {
                return this.game;
            }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            List<GameAction> list = new List<GameAction>();
            // The set of playable cards comes from the game's rules. The state turns each one into
            // a PlayCardAction that targets the table region.
            IList<Card> validCards = this.game.GetValidCards(player);
            foreach (Card card in validCards)
            {
                list.Add(new PlayCardAction(card, this.game.Table));
            }
            return list;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            // The base class restores the shared state first. The cast then throws if the supplied
            // game is not a SchieberJassGame.
            this.game = (SchieberJassGame)game;
        }

        private SchieberJassGame game;
    }
}
