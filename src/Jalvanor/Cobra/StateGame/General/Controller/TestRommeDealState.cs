/*
 * Deal state that offers every player exactly one action, a new TestRommeDealAction, which does a
 * fixed test deal. The parameterless constructor passes a null game.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public class TestRommeDealState : DealState
	{
		public TestRommeDealState() : this(null) { }

		public TestRommeDealState(CardGame game) : base(game) { }

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> actions = new List<GameAction>();

			actions.Add(new TestRommeDealAction());

			return actions;
		}
	}
}
