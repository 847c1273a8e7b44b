/*
 * Holds the Rummy turn states. RummyDealState offers only RummyDealAction, which deals and then
 * returns its NextState. DrawCardState offers drawing the top card of the stock pile or the
 * discard pile. PlayCardState builds meld, lay-off and discard actions from RummyGame queries. The
 * draw and play states keep a typed RummyGame reference, which FromCobraObject restores by a cast
 * when a state is rebuilt from serialized data.
 */
using System.Collections.Generic;
using System.Linq;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Rummy {

	public class DrawCardState : GameState {
		private RummyGame game;

		/// <summary>
		/// This leaves game null until FromCobraObject sets it.
		/// </summary>
		public DrawCardState() {
		}

		public DrawCardState(RummyGame game) {
			this.game = game;
		}

		public override CardGame GameData {
			get { return game; }
		}

        public override List<GameAction> GetPossibleActions(GamePlayer player) {
            CardRegion hand = game.GetRegion("hand", player);
            CardRegion stockPile = game.GetRegion("stock-pile");
			CardRegion discardPile = game.GetRegion("discard-pile");

            List<GameAction> actions = new List<GameAction>();
            // Both piles must hold cards, because Last() throws on an empty list; only the top
            // card of each pile is offered.
            actions.Add(new DrawStockPileAction(stockPile.Cards.Last(), hand));
            actions.Add(new DrawDiscardPileAction(discardPile.Cards.Last(), hand));

            return actions;
        }

        public override void FromCobraObject(CobraObject data, CardGame game) {
            base.FromCobraObject(data, game);

            // The cast throws if the restored game is not a RummyGame.
            this.game = (RummyGame)game;
        }
    }

	public class PlayCardState : GameState {
		private RummyGame game;

		public PlayCardState() {
		}

		public PlayCardState(RummyGame game) {
			this.game = game;
		}

		public override CardGame GameData {
			get { return game; }
		}

		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);

			this.game = (RummyGame)game;
		}

		public override List<GameAction> GetPossibleActions(GamePlayer player) {
			List<GameAction> actions = new List<GameAction>();
			//Return all the possible actions for this state

			//Discarding the card into the discardpile
			CardRegion discardPile = game.GetRegion("discard-pile");
			// A player who made the most recent meld is offered no new meld, but can still lay off
			// and discard.
			if (game.LastMeldPlayer != player) {
				// MELD ACTION
				List<List<Card>> possibleMelds = game.GetValidMelds(player);
				// An AI pairs each meld only with the first empty region, while a human gets every
				// pairing. With 3 melds and 4 empty regions, that is 3 actions for an AI and 12
				// for a human.
				if (player.IsAI) {
					foreach (List<Card> meld in possibleMelds) {
						List<CardRegion> emptyMeldRegions = game.GetEmptyMeldRegions();
						if (emptyMeldRegions.Count > 0) {
							actions.Add(new MeldCardsAction(meld, emptyMeldRegions[0]));
						}
					}
				} else {
					foreach (List<Card> meld in possibleMelds) {
						foreach (CardRegion meldRegion in game.GetEmptyMeldRegions()) {
							actions.Add(new MeldCardsAction(meld, meldRegion));
						}
					}
				}
			}

			// LAY OFF ACTION
			List<Card> layOffCards;
			List<CardRegion> layOffRegions;
			// The two out lists are parallel: card i is laid off onto region i.
			game.GetValidLayoffCards(player, out layOffCards, out layOffRegions);

			// sanity check
			if (layOffCards.Count == layOffRegions.Count) {
				for (int i = 0; i < layOffCards.Count; i++) {
					actions.Add(new LayOffCardsAction(layOffCards[i], layOffRegions[i]));
				}
			}

			// DISCARD ACTION
			foreach (Card card in game.GetValidDiscardCards(player)) {
				// Each valid discard card becomes one action onto the discard pile.
				actions.Add(new DiscardCardAction(card, discardPile));
			}

			return actions;
		}
	}

	public class RummyDealState : DealState {
		public RummyDealState() : this(null) {
		}

		public RummyDealState(CardGame game) : base(game) {
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p) {
			List<GameAction> actions = new List<GameAction>();

			// The deal state offers exactly one action, whoever the player is.
			actions.Add(new RummyDealAction());

			return actions;
		}

		public override CobraObject ToCobraObject() {
			return base.ToCobraObject();
		}

		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
		}
	}
}
