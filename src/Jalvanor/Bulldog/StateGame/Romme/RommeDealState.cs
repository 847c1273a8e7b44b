/*
 * A Romme deal phase that offers any player one move, a new RommeDealAction. Saving and loading go
 * straight to DealState.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.StateGame.Romme
{
	public class RommeDealState : DealState
	{
		/// <summary>
		/// Chains to the game constructor with a null game.
		/// </summary>
		public RommeDealState() : this(null)
		{
		}

		public RommeDealState (CardGame game) : base (game)
		{
		}

		public override List<GameAction> GetPossibleActions (GamePlayer p)
		{
			List<GameAction> list = new List<GameAction>();
			list.Add(new RommeDealAction());
			return list;
		}

		public override CobraObject ToCobraObject ()
		{
			return base.ToCobraObject ();
		}

		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
		}
	}
}
