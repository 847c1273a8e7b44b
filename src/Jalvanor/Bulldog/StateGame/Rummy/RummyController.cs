/*
 * Runs a Rummy round on top of the shared controller base. It lazily creates the game model and
 * interaction panel, and registers sort orders and a layout before the base start. On the master
 * it shuffles the deck and picks a dealer, then builds one actor chain per player and a deal state
 * that hands over to DrawCardState. The dealer carries over between rounds through the gameData
 * dictionary: PrepareGameData writes "prevDealer" and Init reads it back. Scores and ranking
 * points both come from the game's CurrentReward for each player.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region.Sort;

using JalvaNor.Cobra.StateGame.General.Controller;


using JalvaNor.Bulldog.StateGame.Controller;

namespace JalvaNor.Bulldog.StateGame.Rummy {
	public class RummyController : BaseController {
		private RummyGame game;
		private RummyInteractionPanel iaPanel;

		/// <summary>
		/// Several methods read the field game directly, so they see a non-null value only once
		/// this getter has run; Start reaches it first through Game.SetSortIndex.
		/// </summary>
		public override CardGame Game {
			get {
				if (game == null) {
					game = new RummyGame();
				}
				return game;
			}
		}

		public override IHumanInteraction InteractionPanel {
			get {
				if (iaPanel == null) {
					// The cast throws InvalidCastException if the base panel is some other
					// IHumanInteraction type.
					iaPanel = new RummyInteractionPanel((InteractionPanel)base.InteractionPanel);
				}
				return iaPanel;
			}
		}

		public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater {
			// A new generator is built on every access rather than cached.
			get { return new ScoreScreenInfoGeneraterSortedNoTeams(false); }
		}

		protected override string GameName {
			get { return "rummy"; }
		}

		protected override string GameVersion {
			get { return "2.0"; }
		}

		protected override string LayoutDataPath {
			get { return "GameConfig/Layout/rummy"; }
		}

		protected override string DeckDataPath {
			get { return "GameConfig/DeckData/rummy_data"; }
		}

		protected override CardRegion StartRegion {
			get {
				// This deck is the region Init shuffles and the deal state draws from.
				return Game.GetRegion("deck");
			}
		}

		public override void Start() {
			// Suits sort as spades, hearts, clubs, diamonds, and ranks as "1" to "13"; both orders
			// are registered before base.Start runs.
			Game.SetSortIndex("suit", new List<string>() {
				SuitHelper.NameFromSuit(SUIT.SPADES),
				SuitHelper.NameFromSuit(SUIT.HEARTS),
				SuitHelper.NameFromSuit(SUIT.CLUBS),
				SuitHelper.NameFromSuit(SUIT.DIAMONDS)});
			Game.SetSortIndex("rank", new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13" });

			AddLayout("rummy_layout", typeof(RummyLayout));

			base.Start();
		}
        
        protected override void Init(Dictionary<string, object> gameData) {
            base.Init(gameData);

            // Only the master shuffles and chooses the dealer, so other peers never reorder the
            // deck on their own.
            if (IsMaster) {
                StartRegion.Shuffle(CardRegion.ShuffleType.FULL);
                object prevDealer = null;
                if (gameData != null) {
                    // If the key is missing, prevDealer stays null; the `as` cast on the next line
                    // also yields null if the stored value is not a GamePlayer.
                    gameData.TryGetValue("prevDealer", out prevDealer);
                }
                Game.Dealer = Game.GetNextPlayer(prevDealer as GamePlayer);
            }
        }

        protected override List<GameActor> CreateGameActors() {
            List<GameActor> actors = new List<GameActor>();

            foreach (GamePlayer player in Game.Players) {
                // Each player gets its own start actor and its own end actor. The end actor is
                // wrapped so that only the master runs it, after a delay.
                ThreadStartActor startActor = new RummyStartActor(Game.Players, 1.4f);
                GameActor endActor = new DelayedActor(new MasterOnlyActor(new ThreadEndActor(startActor, player)), this);

                GameActor actor = null;

                if (player.IsMe) {
                    actor = new HumanCardPlayingActor(player, endActor, Game, this, InteractionPanel);
                    IHaveHumanActor = true;
				} else {
                    actor = new NetworkActor(endActor);
                }

                // The inner actor exists only after the branch above, so the start actor is linked
                // to it here, before it is added to the list.
                startActor.Actor = actor;

                actors.Add(startActor);
            } 

            return actors;
        }

		protected override void LoadCompleted() {
			base.LoadCompleted();
		}

		// Create the initial state of your game controller (required)
		protected override GameState CreateInitialState() {

            RummyDealState deal = new RummyDealState(this.Game);
            deal.FromRegion = game.GetRegion("deck");
			deal.ToRegions = game.GetDealRegions(this.Game.Dealer, "hand");
            // DealPattern {1} gives one card per hand per round, so DealTimes is the hand size.
            // For example, 4 players get 7 rounds, which deals 28 cards. Any other player count
            // leaves DealTimes at the base default.
            if (Game.Players.Count == 2) {
                deal.DealTimes = 10;
            } else if (Game.Players.Count == 3 || Game.Players.Count == 4) {
                deal.DealTimes = 7;
            } else if(Game.Players.Count == 5 || Game.Players.Count == 6) {
				deal.DealTimes = 6;
			}
			deal.DealPattern = new List<int>() {1};
			deal.DelayBetweenEachCard = 0.1f;
			deal.DelayBetweenEachRegion = 0.1f;
			deal.NextState = new DrawCardState(game);
			// Play opens with the player after the dealer, and the deal then moves on to the draw
			// state.
			deal.NextPlayer = game.GetNextPlayer(game.Dealer);
			return deal;
		}

		protected override void GameActionReceived(GameActor actor, GameAction action) {
			base.GameActionReceived(actor, action);
		}

		protected override void GameStateChanged(GameState oldState, GameState newState) {
			base.GameStateChanged(oldState, newState);

			// After the deal, only the local player's own regions switch to suit-then-rank
			// sorting. After a play turn, every meld region does.
			if (oldState is DealState) {
				foreach (CardRegion region in Game.Regions) {
					if (region.Owner != null && region.Owner.IsMe) {
						// hack to enable intervals because sorting in player is off for this game
						region.Sort = new SuitRankSort();
					}
				}
			} else if (oldState is PlayCardState) {
				foreach (CardRegion meldRegion in game.GetMeldRegions()) {
                    meldRegion.Sort = new SuitRankSort();
				}
			}
		}

        protected override void CalculateScores() {
            foreach(GamePlayer player in game.Players) {
                // Each player's points are overwritten with the game's current reward, not added
                // to it.
                PointManager.SetPoints(player.Data, game.CurrentReward(player));
            }
        }

        protected override void PrepareGameData(Dictionary<string, object> gameData) {
            base.PrepareGameData(gameData);

            // Init of the next round reads this value so that the dealer role moves to the
            // following player.
            gameData["prevDealer"] = game.Dealer;
        }

        protected override int CalculateRankingPoints(GamePlayer player) {
            return game.CurrentReward(player);
        }
    }
}
