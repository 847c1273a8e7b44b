/*
 * After the base move of the taken card, control passes to FindDoubleState so the taker's hand is
 * checked for pairs.
 */
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.OldMaid {
    class TakeCardAction : CardAction {

        public TakeCardAction() { }

        public TakeCardAction(Card card, CardRegion region) : base(card, region) { }

        public override void Execute(GameState state, GamePlayer player, bool sim) {
            base.Execute(state, player, sim);

            ReturnState(new FindDoubleState((OldMaidGame)state.GameData));
        }
    }
}
