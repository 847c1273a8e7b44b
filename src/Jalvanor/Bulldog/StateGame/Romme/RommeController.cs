/*
 * Connects Romme to the shared controller. It lazily creates the game model and interaction panel,
 * supplies config paths, name and version, sets sort orders, and builds one actor chain per
 * player. On the master, Init shuffles the deck and chooses a dealer from the previous one, which
 * PrepareGameData carries between games under "prevDealer". The initial state deals 13 cards per
 * hand and then hands over to PlayCardState. After dealing, the local player's regions are sorted
 * by suit and rank. Scores and ranking points both come from CurrentReward.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.StateGame.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class RommeController : BaseController
    {
        private RommeGame game;
        private RommeInteractionPanel iaPanel;

        /// <summary>
        /// The model is created on first access. Members that use the game field directly depend on
        /// this getter having run at least once.
        /// </summary>
        public override CardGame Game
        {
            get
            {
                if (game == null)
                {
                    game = new RommeGame();
                }

                return game;
            }
        }
        
        /// <summary>
        /// The base panel is cast to InteractionPanel, and the cast throws if it has another type.
        /// The wrapper is created once and then cached.
        /// </summary>
        public override IHumanInteraction InteractionPanel
        {
            get
            {
                if (iaPanel == null)
                {
                    iaPanel = new RommeInteractionPanel((InteractionPanel)base.InteractionPanel);
                }
                return iaPanel;
            }
        }

        /// <summary>
        /// A new generator is returned on every access.
        /// </summary>
        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterSortedNoTeams(false);
            }
        }

        protected override string GameName
        {
            get
            {
                return "romme";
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
                return "GameConfig/Layout/romme";
            }
        }

        protected override string DeckDataPath
        {
            get
            {
                return "GameConfig/DeckData/romme_data";
            }
        }

        protected override CardRegion StartRegion
        {
            get
            {
                return Game.GetRegion("deck");
            }
        }
        
        public override void Start()
        {
            // Suit order is spades, hearts, clubs, diamonds, and rank order runs "1" to "13" as
            // strings. Both are set before the layout is added and base.Start runs.
            Game.SetSortIndex("suit", new List<string>(new []
            {
                SuitHelper.NameFromSuit(SUIT.SPADES),
                SuitHelper.NameFromSuit(SUIT.HEARTS),
                SuitHelper.NameFromSuit(SUIT.CLUBS),
                SuitHelper.NameFromSuit(SUIT.DIAMONDS)
            }));
            Game.SetSortIndex("rank", new List<string>(new[]
            {
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7",
                "8",
                "9",
                "10",
                "11",
                "12",
                "13"
            }));
            
            AddLayout("romme_layout", typeof(RommeLayout));
            base.Start();
        }

        protected override void Init(Dictionary<string, object> gameData)
        {
            base.Init(gameData);

            // Only the master shuffles and picks the dealer, so the other clients do neither.
            if (IsMaster)
            {
                StartRegion.Shuffle(CardRegion.ShuffleType.FULL);

                // Don't let the last dealer deal again.
                object prevDealer = null;
                // When gameData is null or lacks the key, prevDealer stays null and null is passed
                // to GetNextPlayer.
                gameData?.TryGetValue("prevDealer", out prevDealer);
                // The dealer is whatever GetNextPlayer returns for the previous dealer, rather
                // than the previous dealer itself.
                Game.Dealer = Game.GetNextPlayer(prevDealer as GamePlayer);
            }
        }
        
        protected override List<GameActor> CreateGameActors()
        {
            List<GameActor> actors = new List<GameActor>();
            var players = Game.Players;

            foreach (GamePlayer player in players)
            {
                // Every player gets a separate start actor, each built over the full player list.
                ThreadStartActor threadStartActor = new RommeStartActor(Game.Players,
                    1.3999999761581421
                    );
                // The chain runs from the start actor to the card actor, and then through this
                // delayed, master-only wrapper around the thread end actor for this player.
                GameActor actor = new DelayedActor(
                    new MasterOnlyActor(
                        new ThreadEndActor(threadStartActor, player)),
                    this);
                GameActor cardActor = null;
                // Only the local player gets the human actor and sets IHaveHumanActor. Every other
                // player gets a NetworkActor around the same wrapper chain.
                if (player.IsMe)
                {
                    cardActor = new RommeHumanCardPlayingActor(player, actor, Game, this, InteractionPanel);
                    IHaveHumanActor = true;
                }
                else
                {
                    cardActor = new JalvaNor.Cobra.Game.Controller.NetworkActor(actor);
                }
                // This is assigned after construction because the card actor is built from the
                // chain that already contains the start actor.
                threadStartActor.Actor = cardActor;
                actors.Add(threadStartActor);
            }
        
            return actors;
        }

        protected override void LoadCompleted()
        {
            base.LoadCompleted();
        }

        protected override GameState CreateInitialState()
        {
            // Reading Game here initialises the field that the lines below use directly.
            RommeDealState dealState = new RommeDealState(Game);
            dealState.FromRegion = game.GetRegion("deck");
            dealState.ToRegions = game.GetDealRegions(game.Dealer, "hand");
            // DealTimes 13 with pattern {1} gives one card to each hand per pass, so 13 cards per
            // hand; with 4 hands that is 52 cards. RommeDealAction then gives one extra card to
            // the next player.
            dealState.DealTimes = 13;
            dealState.DealPattern = new List<int> {1};
            dealState.DelayBetweenEachCard = 0.1f;
            dealState.DelayBetweenEachRegion = 0.1f;
            dealState.NextState = new PlayCardState(game);
            dealState.NextPlayer = game.GetNextPlayer(game.Dealer);
            return dealState;
        }
        
        protected override void GameActionReceived(GameActor actor, GameAction action)
        {
            base.GameActionReceived(actor, action);
        }

        protected override void GameStateChanged(GameState oldState, GameState newState)
        {
            base.GameStateChanged(oldState, newState);

            // Sorting is switched on once, when play leaves a DealState, and only for regions the
            // local player owns.
            if (oldState is DealState)
            {
                foreach(CardRegion region in Game.Regions)
                {
                    if(region.Owner != null && region.Owner.IsMe)
                    {
                        region.Sort = new SuitRankSort();
                    }
                }
            }
        }

        protected override void CalculateScores()
        {
            foreach (GamePlayer player in game.Players)
            {
                // The points stored for each player come from the same CurrentReward used for
                // ranking points.
                PointManager.SetPoints(player.Data, game.CurrentReward(player));
            }
        }

        protected override void PrepareGameData(Dictionary<string, object> gameData)
        {
            base.PrepareGameData(gameData);
            // The saved dealer is read back in the next Init so the same player does not deal
            // twice in a row.
            gameData["prevDealer"] = game.Dealer;
        }

        protected override int CalculateRankingPoints(GamePlayer player)
        {
            return game.CurrentReward(player);
        }
    }
}
