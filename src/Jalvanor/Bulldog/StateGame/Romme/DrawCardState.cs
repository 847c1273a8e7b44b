/*
 * Start-of-turn Romme state in which the active player draws from the stock pile or the discard
 * pile. It keeps the RommeGame it was built with; after deserialization it takes that reference
 * from the game passed to FromCobraObject. It always offers exactly these two draw actions, each
 * moving a pile's last card into the player's hand.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class DrawCardState : GameState
    {
        private RommeGame game;
        
        /// <summary>
        /// The game field stays null until FromCobraObject assigns it.
        /// </summary>
        public DrawCardState()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public DrawCardState(RommeGame game)
        {
            this.game = game;
        }
        
        public override CardGame GameData => game;

        public override List<GameAction> GetPossibleActions(GamePlayer player)
        {
            var hand = game.GetRegion("hand", player);
            var stockPile = game.GetRegion("stock-pile");
            var discardPile = game.GetRegion("discard-pile");

            var actions = new List<GameAction>();
            // Both piles must hold at least one card here, because Last throws on an empty
            // sequence.
            actions.Add(new DrawStockPileAction(stockPile.Cards.Last(), hand));
            actions.Add(new DrawDiscardPileAction(discardPile.Cards.Last(), hand));
            
            return actions;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            base.FromCobraObject(data, game);
            // The restored game must be a RommeGame, or the cast throws.
            this.game = (RommeGame) game;
        }

    }
}
