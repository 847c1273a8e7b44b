/*
 * Keeps one KleurenwiezenAI for each AI player, keyed by player id, and routes game events and
 * requests to the right one. Players without an entry get a Pass bid, get null, or are ignored.
 * AssignPlayers must run before anything else can reach a player's AI.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;

using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen {
    public class KleurenwiezenAIContainer : BaseAIContainer<KleurenwiezenAI>
    {
        private KleurenwiezenGame game;

        public KleurenwiezenAIContainer(KleurenwiezenGame game) {
            this.game = game;
        }

        public override BaseGame Game {
            get {
                return this.game;
            }
        }

        /// <summary>
        /// Assigning by indexer replaces any AI already stored for that id, so a repeat call gives
        /// fresh, reset state.
        /// </summary>
        public override void AssignPlayers(System.Collections.Generic.List<CobraPlayer> players) {
            foreach (CobraPlayer p in players) {
                this.aiBehaviours[p.Id()] = new KleurenwiezenAI(this.game, p);
            }
        }

        /// <summary>
        /// Each stored id is resolved to its player object through the game, and that AI then
        /// evaluates its own hand.
        /// </summary>
        public void CheckOwnHands() {
            foreach (System.Collections.Generic.KeyValuePair<int, KleurenwiezenAI> kv in this.aiBehaviours) {
                kv.Value.CheckOwnHands(this.Game.CGManager.GetPlayerById(kv.Key));
            }
        }
        
        public void DetermineMiseriePlayer() {
            foreach (KleurenwiezenAI ai in this.aiBehaviours.Values) {
                ai.DetermineMiseriePlayer();
            }
        }
        
        /// <summary>
        /// A player who is not an AI always gets Pass.
        /// </summary>
        public Bid GetBidForPlayer(CobraPlayer p) {
            KleurenwiezenAI ai = null;

            if(aiBehaviours.TryGetValue(p.Id(), out ai)) {
                return ai.GetBidForPlayer(p);
            }

            // if player is not an AI player, return a Pass bid.
            return new Bid(Bid.Type.Pass);
        }

        /// <summary>
        /// Null means that the player has no AI entry.
        /// </summary>
        public global::JalvaNor.Cobra.Game.View.RegionObject.IRegionObject GetCardToDiscardForPlayer(CobraPlayer player) {
            KleurenwiezenAI ai = null;

            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.GetCardToDiscardForPlayer(player);
            }

            return null;
        }

        public void SetNumOfTricks(CobraPlayer player, int numTricks) {
            KleurenwiezenAI ai = null;

            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                ai.pNumTricks = numTricks;
            }
        }

        public void SetSuitToPlay(CobraPlayer player, SUIT playSuit) {
            KleurenwiezenAI ai = null;

            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                ai.pToPlay = playSuit;
            }
        }

        /// <summary>
        /// aiPlayer picks whose knowledge is updated; player is the bidder whose suit choice it
        /// records.
        /// </summary>
        public void AddBidChoice(CobraPlayer aiPlayer, CobraPlayer player, SUIT suit) {
            KleurenwiezenAI ai = null;

            if (aiBehaviours.TryGetValue(aiPlayer.Id(), out ai)) {
                ai.AddBidChoice(player, suit);
            }
        }

        /// <summary>
        /// Callers must handle null for players that are not AI players.
        /// </summary>
        public KleurenwiezenAI GetAi(CobraPlayer player) {
            KleurenwiezenAI ai = null;
            
            aiBehaviours.TryGetValue(player.Id(), out ai); // maybe null return is expected here, if player not AI...

            return ai;
        }

    }
}
