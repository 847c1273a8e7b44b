/*
 * Holds one DoppelkopfAI per player ID in the inherited aiBehaviours dictionary and forwards each
 * decision to the AI of the given player. AssignPlayers must run first. A player with no entry
 * gets NORMAL for the bid, false for the teammate choice and an empty list for poverty cards.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Doppelkopf;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace Assets.Games.Doppelkopf.Scripts
{
	public class DoppelkopfAIContainer: BaseAIContainer<DoppelkopfAI>
	{
		private BaseGame game;

		public override BaseGame Game {
			get {
				return game;
			}
		}
		public DoppelkopfAIContainer(BaseGame game)
		{
			this.game = game;
		}

		public override void AssignPlayers(List<CobraPlayer> players){
			foreach (var p in players) {
				// Assigning through the indexer replaces any existing AI for that ID and drops the
				// cards it had tracked.
				aiBehaviours [p.Id ()] = new DoppelkopfAI (game);
			}
		}

		public void CheckOwnHands(){
			foreach (var kvp in aiBehaviours) {
				// Resolves each dictionary key back to its player, so each AI checks the hand of
				// the player it was assigned to.
				kvp.Value.CheckOwnHands (Game.CGManager.GetPlayerById (kvp.Key));
			}
		}

		public DoppelkopfGame.BID ChooseBid(CobraPlayer player, List<IRegionObject> handCards){
			DoppelkopfAI ai = null;
			if (aiBehaviours.TryGetValue (player.Id (), out ai)) {
				return ai.ChooseBid (handCards);
			}
			return DoppelkopfGame.BID.NORMAL;
		}

		public bool ChooseIfWantToBeTeammate(CobraPlayer player, List<IRegionObject> handCards){
			DoppelkopfAI ai = null;
			if (aiBehaviours.TryGetValue (player.Id (), out ai)) {
				return ai.ChooseIfWantToBeTeammate (handCards);
			}
			return false;
		}

		public List<IRegionObject> ChoosePovertyCards(CobraPlayer player, List<IRegionObject> handCards){
			DoppelkopfAI ai = null;
			if (aiBehaviours.TryGetValue (player.Id (), out ai)) {
				return ai.ChoosePovertyCards (handCards);
			}
			return new List<IRegionObject> ();
		}

		public List<IRegionObject> ChoosePovertyCardsForTeammate(CobraPlayer player, List<IRegionObject> handCards){
			DoppelkopfAI ai = null;
			if (aiBehaviours.TryGetValue (player.Id (), out ai)) {
				return ai.ChoosePovertyCardsForTeammate (handCards);
			}
			return new List<IRegionObject> ();
		}
	}
}
