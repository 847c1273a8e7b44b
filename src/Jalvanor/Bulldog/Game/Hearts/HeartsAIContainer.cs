/*
 * Gives each player of a Hearts game its own HeartsAI, stored under the player's id, and hands
 * card-passing requests to the AI held for that player.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Hearts
{
    public class HeartsAIContainer : BaseAIContainer<HeartsAI>
    {
        private HeartsGame game;

        public HeartsAIContainer(HeartsGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get { return game; }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            for (int i = 0; i < players.Count; i++)
            {
                // Each player gets a separate HeartsAI, and all of them share the same game
                // instance.
                aiBehaviours[players[i].Id()] = new HeartsAI(game);
            }
        }

        public List<IRegionObject> GetCardsToPassForPlayer(CobraPlayer player, int cardCountToPass)
        {
            HeartsAI aiBehaviour = null;

            if (aiBehaviours.TryGetValue(player.Id(), out aiBehaviour))
            {
                return aiBehaviour.GetCardsToPassForPlayer(player, cardCountToPass);
            }

            // A player with no assigned AI gets an empty list rather than null, so nothing is
            // passed.
            return new List<IRegionObject>();
        }
    }
}
