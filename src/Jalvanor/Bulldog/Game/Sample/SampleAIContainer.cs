/*
 * Gives every player passed to AssignPlayers a new SampleAI and exposes the game it was built
 * with. The inherited aiBehaviours map is keyed by player Id, so a repeated Id replaces the
 * earlier entry.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Sample
{
    public class SampleAIContainer : BaseAIContainer<SampleAI>
    {
        private BaseGame game;

        public SampleAIContainer(BaseGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get { return game; }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (var p in players)
            {
                aiBehaviours[p.Id()] = new SampleAI();
            }
        }
    }
}
