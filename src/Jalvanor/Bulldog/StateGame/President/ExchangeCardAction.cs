/*
 * President card exchange step. After the base card move, the first seated player is activated. An
 * exchange made while Scum is true leads to a second ExchangeCardState with Scum false; an
 * exchange made when Scum is false leads to PlayCardsState.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President {
    public class ExchangeCardAction : CardAction {

        public ExchangeCardAction() : base() { }

        public ExchangeCardAction(Card card, CardRegion region) : base(card, region) { }

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            // The state is cast before base.Execute, and the cast throws if this action runs in
            // any other state type.
            ExchangeCardState exState = (ExchangeCardState)currentState;

            CardGame game = currentState.GameData;

            base.Execute(currentState, player, sim);
            game.ActivatePlayer(game.Players[0], true);
            if (exState.Scum) {
                ReturnState(new ExchangeCardState(game, false));
            } else {
                ReturnState(new PlayCardsState(game));
            }
        }
    }
}
