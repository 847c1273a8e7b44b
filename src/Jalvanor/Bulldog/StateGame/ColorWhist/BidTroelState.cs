using System.Collections.Generic;
using JalvaNor.Bulldog.StateGame.ColorWhist;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Core.Model;

/// <summary>
/// This is State to let the player bid a suit troel
/// </summary>
namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
	public class BidTroelState : GameState
	{
		/// <summary>
		/// This is the player that had been asked to troel. And should state troel now
		/// </summary>
		private GamePlayer player;
		private CardGame game;

		public BidTroelState()
		{
		}

		public BidTroelState(GamePlayer player, CardGame game)
		{
			this.game = game;
			this.player = player;
		}

		public override CardGame GameData
		{
			get { return game; }
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> list = new List<GameAction>();
			// Whoever asks, the only action is the stored player declaring troel.
			list.Add(new BidTroelAction(player));
			return list;
		}

		public override CobraObject ToCobraObject()
		{
			CobraObject cobraObject = base.ToCobraObject();
			// The player is stored by id so FromCobraObject can find it again through GetPlayer.
			cobraObject.Put("player", player.Data.Id());
			return cobraObject;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			player = game.GetPlayer(data.GetInt("player"));
			this.game = game;
		}
	}
}
