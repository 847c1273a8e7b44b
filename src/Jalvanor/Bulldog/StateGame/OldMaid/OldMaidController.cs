/*
 * Wires Old Maid into the shared controller. It lazily creates the OldMaidGame and its panel,
 * picks layout and deck files by player count, sets the sort orders, deals from the deck one card
 * at a time, and starts play at FindDoubleState. At the end of a round, CalculateScores gives any
 * player still holding cards a negative score. PrepareGameData stores such a player under the
 * "oldMaid" key, and the next Init reads that key to make them dealer.
 * ScoreScreenInfoGeneraterPiekezot marks players with negative last-round points with the Old Maid
 * icon.
 */
using System;
using System.Collections.Generic;

using JalvaNor.Bulldog.StateGame.OldMaid;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.OldMaid {

    public class OldMaidController : BaseController {

        private OldMaidGame game;
        private OldMaidInteractionPanel iaPanel;

        public OldMaidController() { }

        /// <summary>
        /// Created on first access. Later methods read the private game field directly, and that
        /// field is only set once this getter has run.
        /// </summary>
        public override CardGame Game {
            get {
                if (game == null) {
                    game = new OldMaidGame();
                }
                return game;
            }
        }

        /// <summary>
        /// Wraps the base panel in an OldMaidInteractionPanel once and reuses it afterwards.
        /// </summary>
        public override IHumanInteraction InteractionPanel {
            get {
                if (iaPanel == null) {
                    iaPanel = new OldMaidInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return iaPanel;
            }
        }

        /// <summary>
        /// Loads the sprite dictionary through Resources.Load on every access.
        /// </summary>
        protected SpriteDictionary Sprites {
            get {
                return UnityEngine.Resources.Load<SpriteDictionary>("OldMaidSprites");
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
            get {
                return new ScoreScreenInfoGeneraterPiekezot(Sprites.Get("oldMaid"));
            }
        }

        protected override string GameName {
            get {
                return "oldmaid";
            }
        }

        protected override string GameVersion {
            get {
                return "2.0";
            }
        }

        /// <summary>
        /// For example, four players read "GameConfig/Layout/Piekezot_4".
        /// </summary>
        protected override string LayoutDataPath {
            get {
                return "GameConfig/Layout/Piekezot_" + Game.Players.Count;
            }
        }

        /// <summary>
        /// Three or four players use the 3-4 deck data; five or more use the 5-8 file.
        /// </summary>
        protected override string DeckDataPath {
            get {
                if (Game.Players.Count < 5) {
                    return "GameConfig/DeckData/Piekezot_data_3-4";
                } else {
                    return "GameConfig/DeckData/Piekezot_data_5-8";
                }
            }
        }

        protected override CardRegion StartRegion {
            get {
                return Game.GetRegion("deck");
            }
        }

        /// <summary>
        /// The sort indexes are set before base.Start runs: suits in the order hearts, diamonds,
        /// clubs, spades, and ranks from 13 down to 1.
        /// </summary>
        public override void Start() {
            Game.SetSortIndex("suit", new List<string> {
                    SuitHelper.NameFromSuit(SUIT.HEARTS),
                    SuitHelper.NameFromSuit(SUIT.DIAMONDS),
                    SuitHelper.NameFromSuit(SUIT.CLUBS),
                    SuitHelper.NameFromSuit(SUIT.SPADES)
            });

            Game.SetSortIndex("rank", new List<string> { "13", "12", "11", "10", "9", "8", "7", "6", "5", "4", "3", "2", "1" });

            base.Start();
        }

        /// <summary>
        /// Only the master shuffles the deck and picks the dealer. By default the dealer is the
        /// next player. An "oldMaid" entry from the previous round overrides that, and a value that
        /// is not a GamePlayer becomes null through the as cast.
        /// </summary>
        protected override void Init(Dictionary<string, object> gameData) {
            base.Init(gameData);

            if (IsMaster) {
                StartRegion.Shuffle(CardRegion.ShuffleType.FULL);

                GamePlayer dealer = Game.GetNextPlayer();

                if (gameData != null && gameData.ContainsKey("oldMaid")) {
                    dealer = gameData["oldMaid"] as GamePlayer;
                }

                Game.Dealer = dealer;
            }
        }

        /// <summary>
        /// Game is read first, which creates the game field used on the following lines. Cards go
        /// from the deck to the hand regions that GetDealRegions returns for the dealer, one card
        /// per region, with 0.1 second delays, TotalCardCount times; FindDoubleState follows.
        /// </summary>
        protected override GameState CreateInitialState() {
            DealState dealState = new DealState(Game);
            dealState.FromRegion = game.GetRegion("deck");
            dealState.ToRegions = game.GetDealRegions(game.Dealer, "hand");
            dealState.DealTimes = TotalCardCount;
            dealState.DealPattern = new List<int> { 1 };
            dealState.DelayBetweenEachCard = 0.1f;
            dealState.DelayBetweenEachRegion = 0.1f;
            dealState.NextPlayers = game.Players;
            dealState.NextState = new FindDoubleState(game);
            return dealState;
        }

        /// <summary>
        /// When game data exists, the new dealer's avatar gets the Old Maid icon.
        /// </summary>
        protected override void HandleOnDealerChanged(GamePlayer previousDealer, GamePlayer dealer) {
            base.HandleOnDealerChanged(previousDealer, dealer);
            if (GameData != null) {
                Avatar a = GetAvatar(dealer);
                a.avatarView.SetIcon(Sprites.Get("oldMaid"));
            }
        }

        /// <summary>
        /// A player with cards left scores 1 minus the player count; every other player scores 1.
        /// For example, with four players and one holder, the holder gets -3 and each of the other
        /// three gets +1, which sums to zero.
        /// </summary>
        protected override void CalculateScores() {

            foreach (GamePlayer player in game.Players) {
                int cardsLeftInHand = game.GetRegion("hand", player).Cards.Count;
                int points = cardsLeftInHand > 0 ? (1 - game.Players.Count) : 1;
                PointManager.SetPoints(player.Data, points);
            }
        }

        /// <summary>
        /// Stores the first player in seating order who still holds cards, which Init uses to pick
        /// the next dealer. If every hand is empty, no key is written.
        /// </summary>
        protected override void PrepareGameData(Dictionary<string, object> gameData) {
            base.PrepareGameData(gameData);

            foreach (GamePlayer player in game.Players) {
                int cardsLeftInHand = game.GetRegion("hand", player).Cards.Count;
                if (cardsLeftInHand > 0) {
                    gameData["oldMaid"] = player;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the score screen with one single-member team per player, a neutral title and no
        /// total.
        /// </summary>
        public class ScoreScreenInfoGeneraterPiekezot : IScoreScreenInfoGenerater {

            private UnityEngine.Sprite zwartepietIcon;

            public ScoreScreenInfoGeneraterPiekezot(UnityEngine.Sprite zwartepietIcon) {
                this.zwartepietIcon = zwartepietIcon;
            }

            public GameScore.ScreenInfo Generate(CardGame game, int rankingPoints) {
                GameScore.ScreenInfo screenInfo = new GameScore.ScreenInfo(rankingPoints);
                screenInfo.keyDraw = "game.scorescreen.title.neutral";
                screenInfo.showTotal = false;

                foreach (GamePlayer player in game.Players) {
                    GameScore.TeamInfo team = new GameScore.TeamInfo();
                    GameScore.MemberInfo member = new GameScore.MemberInfo();
                    member.player = player.Data;
                    int points = GameManager.Singleton.PointManager.GetPointsLastRound(player.Data);
                    // Negative points in the last round give the player the Old Maid icon.
                    if (points < 0) member.icon = this.zwartepietIcon;
                    team.members.Add(member);
                    screenInfo.teams.Add(team);
                }
                return screenInfo;
            }
        }
    }
}
