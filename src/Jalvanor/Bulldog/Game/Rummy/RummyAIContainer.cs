/*
 * Routes Rummy AI questions to a separate RummyAI for each player. AssignPlayers fills the
 * inherited aiBehaviours map keyed by player Id, so it must run before the lookup methods. After
 * that, each method forwards to the player's AI.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Rummy
{
    public class RummyAIContainer : BaseAIContainer<RummyAI>
    {
        private BaseGame game;

        public RummyAIContainer(BaseGame game)
        {
            this.game = game;
        }

        public override BaseGame Game => game;

        /// <summary>
        /// Assigning by index replaces any existing AI for the same Id instead of throwing.
        /// </summary>
        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (var p in players)
            {
                aiBehaviours[p.Id()] = new RummyAI(game);
            }
        }

        /// <summary>
        /// A player with no assigned AI never draws from the discard pile.
        /// </summary>
        public bool DrawCardFromDiscardPile(CobraPlayer player, IRegionObject topCardDiscardPile)
        {
            RummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.DrawCardFromDiscardPile(player, topCardDiscardPile);
            }

            return false;
        }

        /// <summary>
        /// Returns null for a player with no assigned AI. Callers must handle that.
        /// </summary>
        public IRegionObject GetCardToDiscard(CobraPlayer player)
        {
            RummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetCardToDiscard(player);
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of an empty dictionary when the player has no AI.
        /// </summary>
        public Dictionary<List<IRegionObject>, MeldType> GetCardsToPlay(CobraPlayer player, IRegion reg)
        {
            RummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetCardsToPlay(player, reg);
            }

            return null;
        }
    }
}
