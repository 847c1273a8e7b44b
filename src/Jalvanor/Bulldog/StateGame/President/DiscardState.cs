/*
 * Game state entered after a card of value 13 is played; it holds the shared CardGame and offers a
 * single DiscardAction to whichever player asks, whatever that player holds.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class DiscardState : GameState
    {
        private CardGame game;
        public DiscardState( CardGame game )
        {
            this.game = game;
        }

        public override CardGame GameData
        {
            get
            {
                return game;
            }
        }

        public override List<GameAction> GetPossibleActions( GamePlayer p )
        {
            return new List<GameAction>
            {
                new DiscardAction()
            };
        }
    }
}
