using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using Assets.Games.Doppelkopf.Scripts;

namespace JalvaNor.Bulldog.StateGame.Doppelkopf
{
    /// <summary>
    /// Controller for a normal Doppelkopf round of four: 12 cards each, the player after the
    /// dealer leads, the trick winner leads the next trick. The parties are found from the queens
    /// of clubs and scored with the classic game's rules (DoppelkopfUtil), without announcements.
    /// </summary>
    public class DoppelkopfController : BaseController
    {
        private DoppelkopfGame game;
        private DefaultInteractionPanel iaPanel;

        public override CardGame Game
        {
            get
            {
                if (game == null)
                {
                    game = new DoppelkopfGame();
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
                    iaPanel = new DefaultInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return iaPanel;
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get { return new ScoreScreenInfoGeneraterSortedNoTeams(true); }
        }

        protected override string GameName
        {
            get { return "doppelkopf"; }
        }

        protected override string GameVersion
        {
            get { return "2.0"; }
        }

        protected override string LayoutDataPath
        {
            get { return "GameConfig/Layout/doppelkopf"; }
        }

        protected override string DeckDataPath
        {
            get { return "GameConfig/DeckData/doppelkopf_normal"; }
        }

        protected override CardRegion StartRegion
        {
            get { return Game.GetRegion("deck"); }
        }

        public override void Start()
        {
            // Trump first, then the plain suits; within each, the highest rank first.
            Game.SetSortIndex("suit", new List<string> { "trump", "clubs", "spades", "hearts", "diamonds" });
            Game.SetSortIndex("rank", new List<string> { "13", "12", "11", "10", "9", "8", "7", "6", "5", "4", "3", "2", "1" });
            base.Start();
        }

        protected override void Init(Dictionary<string, object> gameData)
        {
            base.Init(gameData);
            // Only the master shuffles and picks the dealer, so every client shares one deal.
            if (IsMaster)
            {
                StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
                object value = null;
                if (gameData != null)
                {
                    gameData.TryGetValue("prevDealer", out value);
                }
                Game.Dealer = Game.GetNextPlayer(value as GamePlayer);
            }
            foreach (GamePlayer player in Game.Players)
            {
                SetLabelPoints(player, 0);
                game.GetPlayerDiscardPile(player).OnCardEnter += HandleOnCardEnterDiscard;
            }
        }

        protected override GameState CreateInitialState()
        {
            DealState s = new DealState(Game);
            s.FromRegion = StartRegion;
            s.ToRegions = Game.GetDealRegions(Game.Dealer, "hand");
            s.DealTimes = 1;
            s.DealPattern = new List<int>() { 3, 3, 3, 3 };
            s.DelayBetweenEachCard = 0.05f;
            s.DelayBetweenEachRegion = 0.1f;
            s.NextState = new PlayCardState(Game);
            s.NextPlayer = Game.GetNextPlayer(Game.Dealer);
            return s;
        }

        protected override void GameStateChanged(GameState oldState, GameState newState)
        {
            base.GameStateChanged(oldState, newState);
            // The own hand is sorted once the deal is over, so cards are not reordered mid-deal.
            if (oldState is DealState)
            {
                Game.GetRegion("hand", Me).Sort = new JalvaNor.Cobra.Game.View.Region.Sort.SuitRankSort();
            }
        }

        private void HandleOnCardEnterDiscard(CardRegion region, Card card)
        {
            SetLabelPoints(region.Owner, game.GetCardPoints(new List<GamePlayer> { region.Owner }));
        }

        /// <summary>
        /// Re needs 121 card points, Kontra wins with 120 (DoppelkopfUtil.CheckIfWeSucceedTheBidding
        /// with no announcement). The game value is DoppelkopfUtil.CalCulateScore's, with "team1"
        /// the Kontra party as in the classic game. Each winner gets the value and each loser
        /// loses it; a player alone against three wins or loses it three times.
        /// </summary>
        protected override void CalculateScores()
        {
            List<GamePlayer> rePlayers = game.RePlayers;
            List<GamePlayer> kontraPlayers = game.KontraPlayers;
            Team kontra = CreateTeam(0, "team1", kontraPlayers);
            Team re = CreateTeam(1, "team2", rePlayers);
            Dictionary<Team, SpecialAction> bids = new Dictionary<Team, SpecialAction>();
            bids[kontra] = new OnNullButton();
            bids[re] = new OnNullButton();

            int rePoints = game.GetCardPoints(rePlayers);
            bool reWins = rePoints > 120;
            Team winner = reWins ? re : kontra;
            Team loser = reWins ? kontra : re;
            int winnerPoints = reWins ? rePoints : 240 - rePoints;
            int score = DoppelkopfUtil.CalCulateScore(winner, loser, winnerPoints, bids);

            List<GamePlayer> winners = reWins ? rePlayers : kontraPlayers;
            List<GamePlayer> losers = reWins ? kontraPlayers : rePlayers;
            foreach (GamePlayer p in winners)
            {
                PointManager.SetPoints(p.Data, score * System.Math.Max(1, losers.Count / winners.Count));
            }
            foreach (GamePlayer p in losers)
            {
                PointManager.SetPoints(p.Data, -score * System.Math.Max(1, winners.Count / losers.Count));
            }
        }

        private Team CreateTeam(int id, string name, List<GamePlayer> players)
        {
            Team team = new Team(id, name);
            foreach (GamePlayer p in players)
            {
                team.AddMember(new TeamMember(p.Data, Game.Players.IndexOf(p)));
            }
            return team;
        }

        protected override void PrepareGameData(Dictionary<string, object> gameData)
        {
            base.PrepareGameData(gameData);
            // Saved so the next round's Init passes the deal to the following seat.
            gameData["prevDealer"] = game.Dealer;
        }
    }
}
