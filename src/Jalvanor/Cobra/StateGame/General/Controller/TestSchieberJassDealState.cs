using System.Collections.Generic;
using UnityEngine;
namespace JalvaNor.Cobra.StateGame.General.Controller
{
	using JalvaNor.Cobra.Game.Controller;
	using JalvaNor.Cobra.Game.Model;
	/// <summary>
	/// Deal state that offers only the fixed test deal.
	/// </summary>
	public class TestSchieberJassDealState : DealState
	{
		#region constructors
		public TestSchieberJassDealState()
		{ }

		public TestSchieberJassDealState(CardGame game) : base(game)
		{ }
		#endregion

		#region public functions

		#region data conversion

		/// <summary>
		/// Returns all possible actions on this state
		/// </summary>
		/// <returns> list of possible <see cref="GameAction"/>s</returns>
		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> actions = new List<GameAction>();

			actions.Add(new TestSchieberJassDealAction());

			return actions;
		}
		#endregion
		#endregion
	}
}
