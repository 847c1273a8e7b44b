/*
 * Keeps one BeloteAI per player, keyed by player id in the inherited aiBehaviours map, and routes
 * Belote game events to them. Trump facts (the suit, who holds the trump card, who set trump) go
 * to every AI, while each trump decision is asked only of the AI of the given player. Players must
 * be assigned before decisions are requested, or those calls return false.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Belote
{
    public class BeloteAIContainer : BaseAIContainer<BeloteAI>
    {
        private BaseGame m_game;

        // Publics
        public override BaseGame Game
        {
            get { return m_game; }
        }

        // Constructors
        public BeloteAIContainer(BaseGame game)
        {
            m_game = game;
        }

        // Events Handlers
        public override void AssignPlayers(List<CobraPlayer> players)
        {
            foreach (CobraPlayer player in players)
            {
                // Indexer assignment replaces any earlier AI under the same id, so reassigning a
                // player gives a fresh AI with no trump state.
                aiBehaviours[player.Id()] = new BeloteAI(Game, player);
            }
        }

        public override void PlayerReplaced(CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            // Base handling runs first; the AI then found under the new player's id, if any, is
            // pointed at that player.
            base.PlayerReplaced(newPlayer, oldPlayer);

            BeloteAI ai = null;
            if (aiBehaviours.TryGetValue(newPlayer.Id(), out ai))
            {
                ai.ReplacePlayer(newPlayer);
            }
        }

        public void SetTrumpSuit(SUIT s)
        {
            // Only AIs already assigned receive the suit; an AI created afterwards does not get
            // it.
            foreach (var AIbehaviours in aiBehaviours.Values)
            {
                AIbehaviours.SetTrumpSuit(s);
            }

        }

        public void SetPlayerWithTrumpCard(CobraPlayer player, IRegionObject trumpcard)
        {
            foreach (var AIbehaviours in aiBehaviours.Values)
            {
                AIbehaviours.SetPlayerWithTrumpCard(player, trumpcard);
            }
        }

        public void SetPLayerWhoSetTrump(CobraPlayer player)
        {
            foreach (var AIbehaviours in aiBehaviours.Values)
            {
                AIbehaviours.SetPLayerWhoSetTrump(player);
            }
        }

        public bool TakeTrump(CobraPlayer player, ClassicCard cardOnTable, List<IRegionObject> cardsInPlayerHand)
        {
            BeloteAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.TakeTrump(cardOnTable, cardsInPlayerHand);
            }

            // An unknown player id gives false instead of throwing.
            return false;
        }

        public bool ChooseTrump(CobraPlayer player, SUIT trumpsuit, List<IRegionObject> cardsInPlayerHand, ClassicCard cardOnTable)
        {
            BeloteAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
            {
                return ai.ChooseTrump(trumpsuit, cardsInPlayerHand, cardOnTable);
            }

            return false;
        }
    }
}
