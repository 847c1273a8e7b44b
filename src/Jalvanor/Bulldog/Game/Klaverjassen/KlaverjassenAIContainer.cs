/*
 * Keeps one KlaverjassenAI per player id and routes trump decisions to it. AssignPlayers fills the
 * map, then Init and SetTrump reach every assigned AI, while per-player queries give fixed answers
 * for players with no AI.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Klaverjassen
{
	public class KlaverjassenAIContainer : BaseAIContainer<KlaverjassenAI>
	{
		private BaseGame game;

		public KlaverjassenAIContainer (BaseGame game)
		{
			this.game = game;			
		}

		public override BaseGame Game 
		{
			get { return game; }
		}

		public override void AssignPlayers (List<CobraPlayer> players) 
		{
			foreach (CobraPlayer player in players) {
				// Assigning by index replaces any AI already stored under the same id, and the
				// cast throws if the game's manager is another type.
				aiBehaviours [player.Id ()] = new KlaverjassenAI((KlaverjassenGameManager)game.CGManager, player);
			}
		}

		public void Init()
		{
			foreach (KlaverjassenAI ai in aiBehaviours.Values) {
				ai.Init ();
			}
		}

		public SUIT GetTrump(CobraPlayer p)
		{
			KlaverjassenAI ai = null;
			if (aiBehaviours.TryGetValue (p.Id (), out ai)) {
				return ai.GetTrump (p);
			}
			// Players without an AI get spades.
			return SUIT.SPADES;
		}

		public bool TakeTrump(CobraPlayer p, SUIT trumpToPick)
		{
			KlaverjassenAI ai = null;
			if (aiBehaviours.TryGetValue (p.Id (), out ai)) {
				return ai.TakeTrump (p, trumpToPick);
			}

			return false;
		}

		public void SetTrump(SUIT trump)
		{
			foreach (KlaverjassenAI ai in aiBehaviours.Values) 
			{
				ai.SetTrump (trump);
			}
		}
	
	}
}
