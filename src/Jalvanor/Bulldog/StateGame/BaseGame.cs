/*
 * Base for card games that can be cloned for simulation: each copy records how many clone steps
 * separate it from the played game, and hidden-card regions are defined relative to a given
 * player.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame
{
    public abstract class BaseGame: CardGame
    {
        public BaseGame() {
            SimDepth = 0;
        }

        public BaseGame(BaseGame game) : base(game) {
            // A clone of a clone gets depth 2, while the played game stays at 0.
            SimDepth = game.SimDepth + 1;
        }
        
        public int SimDepth {
            get;
            private set;
        }
        
        /**
         * Is this game a simulation (a clone of another game) or actually played
         */
        public bool IsSim {
            get { return SimDepth > 0; }
        }

        protected override List<CardRegion> GetRandomizeRegions(GamePlayer player)
        {
            List<CardRegion> ret = new List<CardRegion>();
            ret.Add(GetRegion("deck"));
            foreach (GamePlayer otherGamePlayer in this.Players) {
                if (otherGamePlayer != player) {
                    ret.Add(GetRegion("hand", otherGamePlayer));
                }
            }
            return ret;
        }
    }
}
