/*
 * A deal state whose only possible action, for every player, is a new TestRummyDealAction.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using System.Collections.Generic;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    public class TestRummyDealState : DealState
    {
        /// <summary>
        /// This form chains to the game constructor with a null game.
        /// </summary>
        public TestRummyDealState()
            : this(null)
        { }

        public TestRummyDealState(CardGame game)
            : base(game)
        { }

        public override List<GameAction> GetPossibleActions(GamePlayer p)
        {
            // A new list is built on each call, so callers may change it freely.
            List<GameAction> actions = new List<GameAction>();
            actions.Add(new TestRummyDealAction());
            return actions;
        }
    }
}
