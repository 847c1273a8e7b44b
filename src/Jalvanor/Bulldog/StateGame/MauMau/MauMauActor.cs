/*
 * Builds the per-player search actor for Mau Mau from the player list and the given value, capping
 * the controller's state search depth at twenty.
 */
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Bulldog.StateGame.Controller;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    class MauMauActor : MCTSStartActor
    {
        public MauMauActor(List<GamePlayer> players, double ee) : base(players, ee) {
            controller.LimitStateDepth = 20;
        }
    }
}
