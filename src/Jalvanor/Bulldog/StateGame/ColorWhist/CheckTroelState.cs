/*
 * Game state that gives each player a single CheckTroelAction, used to find out whether anyone
 * wants to troel. The controller's initial deal moves into it once the cards are out, and the game
 * it holds is put back when the state is restored from a CobraObject.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

/// <summary>
/// CheckTroelState is used to check if anybody wants to troel or not
/// </summary>

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
	public class CheckTroelState : GameState
	{
		private CardGame game;

		public CheckTroelState()
		{
		}

		public CheckTroelState(CardGame game)
		{
			this.game = game;
		}

		public override CardGame GameData
		{
			get { return game; }
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> list = new List<GameAction>();
			list.Add(new CheckTroelAction());
			return list;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = game;
		}
	}
}
