/*
 * Sets up a Monte Carlo tree search start actor for Rummy with its search depth capped at 20
 * states.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;


namespace JalvaNor.Bulldog.StateGame.Rummy {
    class RummyStartActor : MCTSStartActor {

        public RummyStartActor(List<GamePlayer> players, double ee) : base(players, ee) {
            controller.LimitStateDepth = 20;
        }
    }
}
