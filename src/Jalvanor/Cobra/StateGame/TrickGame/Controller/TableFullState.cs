/*
 * Game state reached when the table is full. Whatever the player, the only action offered is a
 * DiscardCardsAction carrying the stored player list and discard region, either of which may be
 * null. Serialization stores the players as an array of ids and the region as a nested object, and
 * restoring rebuilds both against the given game.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Model;

namespace JalvaNor.Cobra.StateGame.TrickGame.Controller
{
    public class TableFullState : GameState
    {
		private CardGame game;
		private IList<GamePlayer> playersToActivateOnTableFull;
		private CardRegion discardRegion;

        public TableFullState()
        {
        }

		public TableFullState(CardGame game, IList<GamePlayer> playersToActivateOnTableFull) : this(game, playersToActivateOnTableFull, null)
		{
		}
		
		public TableFullState(CardGame game, IList<GamePlayer> playersToActivateOnTableFull, CardRegion discardRegion)
		{
			this.game = game;
			this.playersToActivateOnTableFull = playersToActivateOnTableFull;
			this.discardRegion = discardRegion;
		}

		public override CardGame GameData
		{
			get { return this.game; }
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			List<GameAction> actions = new List<GameAction>();
			actions.Add(new DiscardCardsAction(playersToActivateOnTableFull, discardRegion));
            return actions;
		}

		public override CobraObject ToCobraObject()
		{
			CobraObject o = base.ToCobraObject();

			// Each entry is written only when its value is set, so a null list or null region is
			// stored by leaving its key out.
			if (this.playersToActivateOnTableFull != null)
			{				
				int[] playerIds = new int[this.playersToActivateOnTableFull.Count];

				for(int i = 0; i < this.playersToActivateOnTableFull.Count; i++)
				{
					playerIds[i] = this.playersToActivateOnTableFull[i].Data.Id();
				}

				o.Put("player-list", playerIds);
			}

			if (this.discardRegion != null)
			{
				o.Put("discard-region", this.discardRegion.ToCobraObject());
			}

			return o;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = game;

			// A missing key leaves its field as it was, which after the parameterless constructor
			// is null.
			if (data.ContainsKey("player-list"))
			{
				this.playersToActivateOnTableFull = new List<GamePlayer>();

				int[] playerIds = data.GetIntArray("player-list");
				
				for(int i = 0; i < playerIds.Length; i++)
				{
					int playerId = playerIds[i]; // Avoid closure referencing i directly
					// Players are matched by Data.Id() within game.Players, so the stored ids must
					// belong to the game being restored.
					GamePlayer player = this.game.Players.Find(p => p.Data.Id() == playerId);
					this.playersToActivateOnTableFull.Add(player);
				}
			}

			if (data.ContainsKey("discard-region"))
			{
				this.discardRegion = CardRegion.FromCobraObject(data.GetObject("discard-region"), game);
			}
		}
    }
}
