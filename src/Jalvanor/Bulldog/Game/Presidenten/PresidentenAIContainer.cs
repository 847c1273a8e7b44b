/*
 * Keeps one PresAI per AI player, keyed by player id, and routes card requests to the right one.
 * AssignPlayers stores a new PresAI under each given player's id, and GetCardsToPlayForPlayer asks
 * that instance for its cards.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Presidenten.Utils;
using JalvaNor.Bulldog.Game.AI;

namespace JalvaNor.Bulldog.Game.Presidenten
{
    public class PresidentenAIContainer : BaseAIContainer<PresAI>
    {
        private PresidentenGame game;

        public PresidentenAIContainer(PresidentenGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get
            {
                return game;
            }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (var player in players)
            {
                aiBehaviours[player.Id()] = new PresAI(game);
            }
        }

        public List<IRegionObject> GetCardsToPlayForPlayer(CobraPlayer player, List<IRegionObject> tableCards, RoomData roomData)
        {
            PresAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetCardsToPlayForPlayer(player, tableCards, roomData);
            }
            // A player with no AI assigned gets an empty list rather than null, so callers can
            // loop over the result without a check.
            return new List<IRegionObject>();
        }
    }
}
