/*
 * Old Maid turn state in which the active player takes one card from the previous player who still
 * holds cards.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.OldMaid {

    class PlayerState : GameState {

        OldMaidGame game;

        public PlayerState() { }

        public PlayerState(OldMaidGame game) {
            this.game = game;
        }

        public override CardGame GameData {
            get {
                return game;
            }
        }

        /// <summary>
        /// Offers one TakeCardAction per card in that neighbor's hand, each moving the card into
        /// p's hand; after any one of them runs, TakeCardAction leads to FindDoubleState.
        /// </summary>
        public override List<GameAction> GetPossibleActions(GamePlayer p) {
            GamePlayer prevPlayer = game.GetPreviousPlayerWithCards();
            CardRegion pHand = game.GetRegion("hand", p);
            CardRegion prevHand = game.GetRegion("hand", prevPlayer);

            List<GameAction> result = new List<GameAction>();
            foreach (Card card in prevHand.Cards) {
                result.Add(new TakeCardAction(card, pHand));
            }

            return result;
        }

        /// <summary>
        /// Restores only the game reference from the supplied game.
        /// </summary>
        public override void FromCobraObject(CobraObject data, CardGame game) {
            this.game = (OldMaidGame)game;
        }
    }
}
