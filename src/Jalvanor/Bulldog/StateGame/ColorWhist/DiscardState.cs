/*
 * Game state in which a player must put one card from their hand on the table. Each card in the
 * player's hand becomes one DiscardCardAction aimed at the table region. The controller prompts
 * the local player while this state is current.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
	public class DiscardState : GameState
	{
		private ColorWhistGame game;

		public DiscardState()
		{
		}

		public DiscardState(ColorWhistGame game)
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
			CardRegion tableRegion = game.GetRegion("table");
			// An empty hand gives an empty action list.
			foreach (Card card in game.GetRegion("hand", p).Cards)
			{
				list.Add(new DiscardCardAction(card, tableRegion));
			}
			return list;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (ColorWhistGame)game;
		}
	}
}
