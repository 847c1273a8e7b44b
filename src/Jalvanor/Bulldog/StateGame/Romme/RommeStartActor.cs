/*
 * MCTS-based start actor for Romme that passes its arguments to the base and caps the controller's
 * state search depth at 20.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    internal class RommeStartActor : MCTSStartActor
    {
        public RommeStartActor(List<GamePlayer> players, double ee) : base(players, ee)
        {
            controller.LimitStateDepth = 20;
        }
    }
}
