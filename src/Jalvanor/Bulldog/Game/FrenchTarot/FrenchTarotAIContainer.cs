				/*
				 * Keeps one FrenchTarotAI per player, keyed by player id in the inherited
				 * aiBehaviours dictionary, and passes game events and decision requests to them.
				 * AssignPlayers fills the dictionary, so the other calls find an AI only for
				 * players assigned beforehand. Events every player can see, such as a chien card
				 * being discarded or shown, are broadcast to every AI. Decisions like bidding, the
				 * poignee and the chien discard go only to the asking player's AI. A player
				 * without an AI gets a neutral default rather than an error.
				 */
				using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.FrenchTarot;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.FrenchTarot {

	public class FrenchTarotAIContainer : JalvaNor.Bulldog.Game.AI.BaseAIContainer<FrenchTarotAI> {
		BaseGame game;
				
		public FrenchTarotAIContainer(BaseGame game) {
			this.game = game;
		}
				
		public override BaseGame Game {
			get {
				return game;
			}
		}
				
		/// <summary>
		/// Creates a fresh AI for each listed player; if an id is already present, its entry is
		/// replaced and that AI's earlier state is lost.
		/// </summary>
		public override void AssignPlayers(List<CobraPlayer> players) {
			foreach (CobraPlayer p in players) {
				aiBehaviours[p.Id()] = new FrenchTarotAI(game);
			}
		}

		public void CheckOwnHands() {
			foreach (KeyValuePair<int, FrenchTarotAI> fp in aiBehaviours) {
				// The dictionary key is a player id, so each AI receives its own player, looked up
				// through the game's CGManager.
				fp.Value.CheckOwnHands(this.Game.CGManager.GetPlayerById(fp.Key));
			}
		}
		
		public void ChienCardDiscard(IRegionObject card, CobraPlayer cobraPlayer, bool canEvryOneKnowIt) {
			foreach (KeyValuePair<int, FrenchTarotAI> fp in aiBehaviours) {
				fp.Value.ChienCardDiscard(card, cobraPlayer, canEvryOneKnowIt);
			}
		}
		
		public void ChienCardShowedToEveryOne(IRegionObject card, CobraPlayer highestbidPlayer, List<CobraPlayer> players) {
			foreach (KeyValuePair<int, FrenchTarotAI> fp in aiBehaviours) {
				fp.Value.ChienCardShowedToEveryOne(card, highestbidPlayer, players);
			}
		}
		
		/// <summary>
		/// Stores the discard work in this player's AI; GetChienCardToDiscard later reads the
		/// result back from that same instance.
		/// </summary>
		public void PrepareChienCardToDiscard(CobraPlayer player, List<IRegionObject> handCards, int size) {
			FrenchTarotAI fAI = null;
			if (aiBehaviours.TryGetValue(player.Id(),out fAI)) {
				fAI.PrepareChienCardToDiscard(handCards, size);
			}
		}
		
		public List<IRegionObject> GetChienCardToDiscard(CobraPlayer player) {
			FrenchTarotAI fAI = null;
			if (aiBehaviours.TryGetValue(player.Id(),out fAI)) {
				return fAI.GetChienCardToDiscardIfEnded();
			}		
			
			// Without an AI for this player, an empty list means no cards are discarded.
			return new List<IRegionObject>();
		}
		
		public bool ChoosePoignee(CobraPlayer player, List<IRegionObject> handCardsTrumps, List<int> minimumPoignee) {
			FrenchTarotAI fAI = null;
			if (aiBehaviours.TryGetValue(player.Id(),out fAI)) {
				return fAI.ChoosePoignee(handCardsTrumps, minimumPoignee, true);
			}
			
			return false;
		}
		
		public FrenchTarotGame.BID ChooseBid(CobraPlayer player, List<IRegionObject> pCards, FrenchTarotGame.BID highestBidUntilNow) {
			FrenchTarotAI fAI = null;
			if (aiBehaviours.TryGetValue(player.Id(), out fAI)) {
				return fAI.ChooseBid(pCards, highestBidUntilNow);
			}
			
			return FrenchTarotGame.BID.NONE;
		}
	}
}
