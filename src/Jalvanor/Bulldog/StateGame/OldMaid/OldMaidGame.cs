/*
 * Old Maid game model over BaseGame with ClassicCard data. Its helpers find neighbors who still
 * hold cards and count such players. Reward is 1 for an empty hand and 0 otherwise.
 */
using System;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.OldMaid {
    public class OldMaidGame : BaseGame {

        public OldMaidGame() { }

        public OldMaidGame(OldMaidGame game) : base(game) { }

        public override Type CardDataType {
            get {
                return typeof(ClassicCard);
            }
        }

        public override int CurrentReward(GamePlayer p) {
            if (GetRegion("hand", p).Cards.Count == 0) {
                return 1;
            }
            return 0;
        }

        public override CardGame Copy() {
            return new OldMaidGame(this);
        }

        /// <summary>
        /// Steps forward from ActivePlayer, skipping players with empty hands. Returns null after a
        /// full lap back to ActivePlayer, so the active player is never returned, even when they
        /// hold cards.
        /// </summary>
        public GamePlayer GetNextPlayerWithCards() {
            GamePlayer nextPlayer = ActivePlayer;
            do {
                nextPlayer = GetNextPlayer(nextPlayer);
                if (nextPlayer == ActivePlayer) {
                    return null;
                }
            } while (GetRegion("hand", nextPlayer).Cards.Count <= 0);
            return nextPlayer;
        }

        /// <summary>
        /// Mirrors GetNextPlayerWithCards using GetPreviousPlayer, and likewise returns null when
        /// it laps back to the active player.
        /// </summary>
        public GamePlayer GetPreviousPlayerWithCards() {
            GamePlayer prevPlayer = ActivePlayer;
            do {
                prevPlayer = GetPreviousPlayer(prevPlayer);
                if (prevPlayer == ActivePlayer) {
                    return null;
                }
            } while (GetRegion("hand", prevPlayer).Cards.Count <= 0);
            return prevPlayer;
        }

        public int CountPlayersWithCards() {
            int result = 0;

            foreach (GamePlayer p in Players) {
                if (GetRegion("hand", p).Cards.Count > 0) {
                    result++;
                }
            }
            return result;
        }
    }
}
