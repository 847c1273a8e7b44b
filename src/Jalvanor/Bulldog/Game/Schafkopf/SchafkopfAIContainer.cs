/*
 * Routes each Schafkopf decision for a computer player to that player's own SchafkopfAI, found in
 * aiBehaviours by player.Id(). AssignPlayers must run first. Until then, or for an unregistered
 * player, every query method returns a neutral default instead of throwing. The Set methods push
 * shared round state, such as game type, trump suit and called suit, to every registered AI so
 * they all reason from the same facts.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Schafkopf
{

    public class SchafkopfAIContainer : BaseAIContainer<SchafkopfAI>
    {
        /// <summary>
        /// The same instance is handed to every SchafkopfAI built in AssignPlayers and is exposed
        /// through Game.
        /// </summary>
        private BaseGame game;

        public SchafkopfAIContainer(BaseGame game)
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

        /// <summary>
        /// Builds one AI per player, all sharing this container's game; any player not in this list
        /// gets only the default answers below.
        /// </summary>
        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer player in players)
            {
                aiBehaviours.Add(player.Id(), new SchafkopfAI(game));
            }
        }

        public bool AnnounceGame(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            // The && short-circuits, so an unknown player yields false without any AI being
            // consulted.
            return aiBehaviours.TryGetValue(player.Id(), out behaviour) && behaviour.AnnounceGame(player);
        }

        public SCHAFKOPFGAMETYPE ChooseGametype(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
            {
                return behaviour.ChooseGametype(player);
            }
            // UNDEFINED signals that no AI is registered for this player.
            return SCHAFKOPFGAMETYPE.UNDEFINED;
        }

        public SUIT CallAce(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
            {
                return behaviour.CallAce(player);
            }
            return SUIT.NONE;
        }

        public SUIT ChooseSuit(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
            {
                return behaviour.ChooseSuit(player);
            }
            return SUIT.NONE;
        }

        public bool ChooseContra(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            return aiBehaviours.TryGetValue(player.Id(), out behaviour) && behaviour.ChooseContra(player);
        }

        public bool ChooseRetour(CobraPlayer player)
        {
            SchafkopfAI behaviour;
            return aiBehaviours.TryGetValue(player.Id(), out behaviour) && behaviour.ChooseRetour(player);
        }

        /// <summary>
        /// Updates only the AIs present now, so an AI added by a later AssignPlayers call misses
        /// this and the other broadcasts unless they are sent again.
        /// </summary>
        public void SetLowestGametypeToPlay(SCHAFKOPFGAMETYPE gametype)
        {
            foreach (SchafkopfAI behaviour in aiBehaviours.Values)
            {
                behaviour.SetLowestGameToPlay(gametype);
            }
        }

        public void SetChosenGametype(SCHAFKOPFGAMETYPE gametype)
        {
            foreach (SchafkopfAI behaviour in aiBehaviours.Values)
            {
                behaviour.SetChosenGametype(gametype);
            }
        }

        public void SetTrumpSuit(SUIT suit)
        {
            foreach (SchafkopfAI behaviour in aiBehaviours.Values)
            {
                behaviour.SetTrumpSuit(suit);
            }
        }

        public void SetCalledSuit(SUIT suit)
        {
            foreach (SchafkopfAI behaviour in aiBehaviours.Values)
            {
                behaviour.SetCalledSuit(suit);
            }
        }

        /// <summary>
        /// Tells every AI whether the called ace has already been played in this round.
        /// </summary>
        public void SetCalledAceFallen(bool calledAceFallen)
        {
            foreach (SchafkopfAI behaviour in aiBehaviours.Values)
            {
                behaviour.SetCalledAceFallen(calledAceFallen);
            }
        }
    }
}
