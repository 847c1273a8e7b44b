/*
 * Old Maid state entered after dealing and after each taken card; in it the player either drops
 * matching cards or passes. GetPossibleActions scans a copy of the player's hand and offers
 * exactly one action: a DropDoublesAction moving the found cards to the table, or a PassAction
 * leading to a PlayerState for the next player with cards.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.OldMaid {
    class FindDoubleState : GameState {

        OldMaidGame game;

        public FindDoubleState() { }

        public FindDoubleState(OldMaidGame game) {
            this.game = game;
        }

        public override CardGame GameData {
            get {
                return game;
            }
        }

        public override List<GameAction> GetPossibleActions(GamePlayer player) {
            List<GameAction> result = new List<GameAction>();
            // The hand's card list is copied into a new list before searching.
            List<Card> doubles = FindDoubles(new List<Card>(game.GetRegion("hand", player).Cards));
            if (doubles.Count == 0) {
                result.Add(new PassAction(new PlayerState(game), game.GetNextPlayerWithCards()));
            } else {
                result.Add(new DropDoublesAction(doubles, game.GetRegion("table")));
            }
            return result;
        }

		/// <summary>
		/// After deserialization, the game reference is restored from the supplied game, cast to
		/// OldMaidGame.
		/// </summary>
		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject (data, game);
			this.game = (OldMaidGame)game;
		}

        /// <summary>
        /// For each card, appends the first card in the hand whose rank property equals its own and
        /// whose suit shares its color; the same card can be appended more than once.
        /// </summary>
        private List<Card> FindDoubles(List<Card> hand) {
            List<Card> result = new List<Card>();

            // Look for doubles.
            foreach (Card card in hand) {
                Card same = hand.Find(item => item.Data.GetProperty("rank") == card.Data.GetProperty("rank") && IsSameColor(item, card));
                if (same != null) {
                    result.Add(same);
                }
            }

            return result;
        }

        /// <summary>
        /// Both cards must carry ClassicCard data, or the casts throw.
        /// </summary>
        private bool IsSameColor(Card card1, Card card2) {
            ClassicCard cc1 = (ClassicCard) card1.Data;
            ClassicCard cc2 = (ClassicCard) card2.Data;

            return SuitHelper.SameColor(cc1.Suit, cc2.Suit);
        }
    }
}
