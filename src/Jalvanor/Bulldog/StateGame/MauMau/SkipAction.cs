/*
 * Accepts a pending skip: it sets the state back to NORMAL, passes the turn to the next player and
 * returns a fresh PlayerState.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    public class SkipAction : GameAction
    {
        public SkipAction() : base() {

        }

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {
            MauMauGame game = currentState.GameData as MauMauGame;

            game.CurrentState = MauMauGame.State.NORMAL;
            game.ActivateNextPlayer();
            ReturnState( new PlayerState(game));
        }
    }
}
