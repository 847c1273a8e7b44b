/*
 * Keeps one BigTwoAI per player, keyed by the player's Id, and forwards each per-player query or
 * update to that player's AI. AssignPlayers has to run first. A player without an entry gets
 * false, no action, or an empty list instead of an exception. RemoveFromDeck is the one call that
 * reaches every AI at once.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.AI;

using Hand = System.Collections.Generic.List<JalvaNor.Cobra.Game.View.RegionObject.IRegionObject>;

namespace JalvaNor.Bulldog.Game.BigTwo {
    public class BigTwoAIContainer : BaseAIContainer<BigTwoAI> {

        BaseGame game;
        /// <summary>
        /// Returned for unknown players by GetCardsToPlayForPlayer. The same instance goes back on
        /// every miss, so any change a caller makes to it shows up in later results.
        /// </summary>
        List<IRegionObject> dummyList = new List<IRegionObject>();

        public BigTwoAIContainer(BaseGame game) {
            this.game = game;
        }
        
        public override BaseGame Game { get { return game; } }

        public override void AssignPlayers(List<CobraPlayer> players) {
            foreach (CobraPlayer player in players) {
                // The indexer overwrites rather than adds. Calling AssignPlayers again replaces
                // each listed player's AI, and a repeated Id keeps only the last instance. Every
                // AI is built with the same game.
                aiBehaviours[player.Id()] = new BigTwoAI(this.Game);
            }
        }

		public bool IsHighestCard(CobraPlayer player, IRegionObject card) {
            BigTwoAI ai = null;
            // TryGetValue turns a missing player into the false branch below rather than a
            // KeyNotFoundException.
            if(aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.IsHighestCard(card);
            }
			return false;
		}
        public bool IsHighestPair(CobraPlayer player, List<IRegionObject> pair) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.IsHighestPair(pair);
            }
            return false;
        }
		public bool IsHighestThreeOfAKind(CobraPlayer player, List<IRegionObject> threeOfAKind) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.IsHighestThreeOfAKind(threeOfAKind);
            }
            return false;
		}
        public void MakeCombinations(CobraPlayer player, List<IRegionObject> cards) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                ai.MakeCombinations(cards);
            }
        }
        public void Make5CardCombinations(CobraPlayer player, List<IRegionObject> cards) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                ai.Make5CardCombinations(cards);
            }
        }
        public void RemoveCombinations(CobraPlayer player, List<IRegionObject> cards) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                ai.RemoveCombinations(cards);
            }
        }
        public void RemoveFromDeck(List<IRegionObject> cards) { 
            // Every AI gets the cards, not only one player's, so all of them see the same cards
            // leave play.
            foreach(BigTwoAI ai in aiBehaviours.Values) {
                ai.RemoveFromDeck(cards);
            }
        }

        #region AI START
        public List<IRegionObject> GetCardsToPlayForPlayer(CobraPlayer player, List<IRegionObject> lastPlayedTrick, List<IRegionObject> cardsOfPlayer, bool isFirstTurn) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.GetCardsToPlayForPlayer(player, lastPlayedTrick, cardsOfPlayer, isFirstTurn);
            }
            return dummyList;
        }
        public List<List<IRegionObject>> GetAllPossibleCombinations(CobraPlayer player) {
            BigTwoAI ai = null;
            if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
                return ai.AllPossibleCombinations;
            }
            // Unlike the miss case in GetCardsToPlayForPlayer, each miss here builds a fresh empty
            // list.
            return new List<List<IRegionObject>>();
        }
        #endregion AI END
    }
}
