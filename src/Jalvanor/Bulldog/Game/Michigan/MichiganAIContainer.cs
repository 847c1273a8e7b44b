/*
 * Creates one MichiganAI per player, all sharing the same game object, and stores them under each
 * player's id in the inherited aiBehaviours.
 */
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.AI;

namespace JalvaNor.Bulldog.Game.Michigan
{
    /*
     * Container for the Michigan AI's, one per player.
     * */
    public class MichiganAIContainer : BaseAIContainer<MichiganAI>
    {
        private BaseGame game;
        
        public MichiganAIContainer(BaseGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get { return game;}
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer player in players)
            {
                // Each call builds new MichiganAI objects for the listed players.
                aiBehaviours[player.Id()] = new MichiganAI(game);
            }
        }
    }
}
