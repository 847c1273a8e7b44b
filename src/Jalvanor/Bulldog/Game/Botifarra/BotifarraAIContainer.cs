/*
 * Keeps one BotifarraAI per player id, each built against the same game, and forwards hand checks,
 * trump announcements, trump choice and raise decisions to them. AssignPlayers has to run before
 * the per-player lookups, since a player without an entry gets SUIT.NONE or false.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Botifarra
{
    public class BotifarraAIContainer : BaseAIContainer<BotifarraAI>
    {
        private BotifarraGame game;

        public BotifarraAIContainer(BotifarraGame game)
        {
            this.game = game;
        }

        public override BaseGame Game { get { return game; } }

        public override void AssignPlayers(List<CobraPlayer> players)
        {
            // The indexer replaces any earlier AI when a player id repeats, so calling this again
            // does not throw.
            foreach (CobraPlayer p in players)
                aiBehaviours[p.Id()] = new BotifarraAI(game);
        }

        public void CheckOwnHands()
        {
            foreach (KeyValuePair<int, BotifarraAI> ai in aiBehaviours)
                ai.Value.CheckOwnHands(Game.CGManager.GetPlayerById(ai.Key));
        }

        public void SetTrumpSuit(SUIT s)
        {
            // Every registered AI receives the same suit, keeping their view of trumps consistent.
            foreach (BotifarraAI ai in aiBehaviours.Values)
                ai.SetTrumpSuit(s);
        }

        public SUIT ChooseTrumps(CobraPlayer player, List<IRegionObject> pCards)
        {
            BotifarraAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai))
                return ai.ChooseTrumps(pCards);

            return SUIT.NONE;
        }

        public bool CheckIfShouldRaise(CobraPlayer player, List<IRegionObject> cards, SUIT trump)
        {
            BotifarraAI ai = null;
            // The && short-circuits, so for an unregistered player no AI is consulted and the
            // answer is false.
            return (aiBehaviours.TryGetValue(player.Id(), out ai) && ai.CheckIfShouldRaise(cards, trump));
        }
    }
}
