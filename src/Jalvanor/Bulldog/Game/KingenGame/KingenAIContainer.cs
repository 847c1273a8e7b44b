/*
 * Returns the game it was built with and gives each player a new KingenAI.
 */
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.AI;

namespace JalvaNor.Bulldog.Game.KingenGame
{
    public class KingenAIContainer : BaseAIContainer<KingenAI>
    {
        private BaseGame game;

        public KingenAIContainer (BaseGame game)
        {
            this.game = game;
        }

        public override BaseGame Game {
            get {
                return game;
            }
        }

        public override void AssignPlayers (List<CobraPlayer> players)
        {
            foreach (CobraPlayer p in players)
            {
                // Entries are keyed by player Id, so a repeated Id or a second call replaces the
                // earlier instance.
                aiBehaviours [p.Id ()] = new KingenAI ();
            }
        }
    }
}
