/*
 * Supplies cribbage AI players by exposing the game and giving each assigned player a CribbageAI.
 */
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Bulldog.Game.AI;

namespace JalvaNor.Bulldog.Game.Cribbage
{
    public class CribbageAIContainer : BaseAIContainer<CribbageAI>
    {
        CribbageGame game;

        public CribbageAIContainer(CribbageGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get { return game; }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach(CobraPlayer player in players)
            {

                // Each player gets its own CribbageAI, so remembered crib pairs are never shared;
                // an entry under the same Id() is replaced.
                aiBehaviours[player.Id()] = new CribbageAI(game);
                
            }
        }
    }
}
