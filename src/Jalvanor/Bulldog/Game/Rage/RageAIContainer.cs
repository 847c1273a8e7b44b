/*
 * Keeps one RageAI per player id and sends bid and trump-suit requests to the AI of the given
 * player.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Rage
{
	public class RageAIContainer : BaseAIContainer<RageAI>
	{
		public RageAIContainer(RageGame game)
		{
			this.game = game;
		}

		public override BaseGame Game
		{
			get { return this.game; }
		}

		public override void AssignPlayers(List<CobraPlayer> players)
		{
			foreach (CobraPlayer player in players)
			{
				// A new behaviour is created for every listed player, replacing any entry already
				// stored under the same id.
				aiBehaviours[player.Id()] = new RageAI(game);
			}
		}

		public int GetBid(CobraPlayer player)
		{
			RageAI behaviour = null;
			if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
			{
				return behaviour.GetBid(player);
			}
			// Players with no registered AI bid 0.
			return 0;
		}

		public string GetSuit(CobraPlayer player)
		{
			RageAI behaviour = null;
			if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
			{
				return behaviour.GetSuit(player);
			}
			// Players with no registered AI name suit "0".
			return "0";
		}

		RageGame game;
	}
}
