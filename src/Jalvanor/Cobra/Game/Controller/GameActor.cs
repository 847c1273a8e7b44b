/*
 * Source of actions for one player: GetAction starts a request for a state, and a subclass answers
 * through ReturnAction, which first cancels the pending request and then raises
 * OnGetActionComplete.
 */
using System;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.Controller {
    public abstract class GameActor {
        public event Action<GameActor, GameAction> OnGetActionComplete;

        public abstract GamePlayer Player { get; }

        public abstract void GetAction(GameState s);
        public abstract void CancelGetAction();

        protected virtual void ReturnAction(GameAction action) {
            CancelGetAction();
            if(OnGetActionComplete != null) {
                OnGetActionComplete(this, action);
            }
        }
    }
}
