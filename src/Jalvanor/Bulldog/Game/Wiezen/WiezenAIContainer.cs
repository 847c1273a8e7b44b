using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// Holds one WiezenAI per computer player, keyed by player id.
    /// </summary>
    public class WiezenAIContainer : BaseAIContainer<WiezenAI>
    {
        private WiezenGame game;

        public WiezenAIContainer(WiezenGame game)
        {
            this.game = game;
        }

        public override BaseGame Game
        {
            get { return game; }
        }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer p in players)
            {
                aiBehaviours[p.Id()] = new WiezenAI(game);
            }
        }

        /// <summary>
        /// A player without an AI (a person whose time ran out) passes.
        /// </summary>
        public Bid GetBidForPlayer(CobraPlayer player)
        {
            WiezenAI ai;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.GetBidForPlayer(player);
            }
            return new Bid(Bid.Type.Pass);
        }

        /// <summary>
        /// A player without an AI gets the trump an AI would name for the same hand.
        /// </summary>
        public SUIT GetTrumpForPlayer(CobraPlayer player)
        {
            WiezenAI ai;
            if (!aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                ai = new WiezenAI(game);
            }
            return ai.GetTrumpForPlayer(player);
        }
    }
}
