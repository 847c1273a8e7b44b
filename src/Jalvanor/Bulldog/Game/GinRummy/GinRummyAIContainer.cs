/*
 * Routes gin rummy AI decisions and game events to per-player GinRummyAI objects held in the
 * inherited aiBehaviours map, keyed by player id. AssignPlayers must run first to fill that map.
 * Card events are then broadcast to every AI. Decision queries go only to the asked player's AI
 * and fall back to false, null or the default hand when that player has none.
 */
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.GinRummy.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.GinRummy {
    public class GinRummyAIContainer : BaseAIContainer<GinRummyAI> {
        private GinRummyGame game;

        public GinRummyAIContainer(GinRummyGame game) {
            this.game = game;
        }

        public override BaseGame Game { get { return game; } }

        public override void AssignPlayers(List<CobraPlayer> players) {
            foreach (CobraPlayer p in players) {
                // Indexer assignment replaces any AI already stored under the same id, so calling
                // this again with the same players rebuilds entries rather than adding duplicates.
                aiBehaviours[p.Id()] = new GinRummyAI(game, p);
            }
        }

       
        public void CardDiscardedByPlayer(IRegionObject cv, CobraPlayer p) {
            // Every registered AI is notified, including the one belonging to p itself.
            foreach (GinRummyAI ai in aiBehaviours.Values) {
                ai.CardDiscardedByPlayer(cv, p);
            }
        }

        public void CardDrawnFromStockPile(IRegionObject cv, CobraPlayer p) {
            foreach (GinRummyAI ai in aiBehaviours.Values) {
                ai.CardDrawnFromStockPile(cv, p);
            }
        }

        public void CardDrawnFromDiscardPile(IRegionObject cv, CobraPlayer p) {
            foreach (GinRummyAI ai in aiBehaviours.Values) {
                ai.CardDrawnFromDiscardPile(cv, p);
            }
        }

        public bool DrawCardFromDiscardPile(CobraPlayer player, IRegionObject discardPileCard, List<IRegionObject> cards) {
            GinRummyAI ai = null;
            // Short-circuits, so a player with no AI gets false and no AI is consulted.
            return aiBehaviours.TryGetValue(player.Id(), out ai) && ai.DrawCardFromDiscardPile(discardPileCard, cards);
        }

        public IRegionObject GetCardToDiscard(CobraPlayer player, List<IRegionObject> playerHand) {
            GinRummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.GetCardToDiscard(playerHand);
            }

            return null;
        }

        public IRegionObject GetCardToDiscardOnKnock(CobraPlayer player, List<IRegionObject> playerHand) {
            GinRummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.GetCardToDiscardOnKnock(playerHand);
            }

            return null;
        }

        public GinRummyHand GetPlayerHand(CobraPlayer player, List<IRegionObject> playerHand) {
            GinRummyAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.GetPlayerHand(playerHand);
            }
            // A player with no registered AI receives the default value of GinRummyHand.
            return default(GinRummyHand);
        }
    }
}
