/*
 * Keeps one SixNimmtAI per player, keyed by player Id, and routes row choices to the instance of
 * the player asking.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.SixNimmt
{
    public class SixNimmtAIContainer : BaseAIContainer<SixNimmtAI>
    {
        #region Properties

        private BaseGame game;
        public override BaseGame Game { get { return game; } }

        #endregion

        #region Public methods
        public SixNimmtAIContainer(BaseGame game)
        {
            this.game = game;
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer player in players)
            {
                // Each player gets a fresh instance sharing the same game; assigning an Id again
                // replaces its instance.
                aiBehaviours[player.Id()] = new SixNimmtAI(game);
            }
        }

        public string GetRowToChoose(CobraPlayer player)
        {
            SixNimmtAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetRowToChoose(player);
            }
            // Players with no assigned AI always get "row-1".
            return "row-1";
        }
        #endregion
    }
}
