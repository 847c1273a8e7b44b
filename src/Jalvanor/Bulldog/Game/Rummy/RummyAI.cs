/*
 * A simple Rummy computer player. Its only real decision comes from GetCardsToPlay, which passes a
 * copy of the player's "hand" region to RummyUtil.GetGroupsAndSequences. It never draws from the
 * discard pile and discards the card at index 0 of the hand. Its reset, deck and card-thrown
 * callbacks keep no state.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Rummy
{
    public class RummyAI : IAIBehaviour
    {
        private BaseGame game;

        public const string REGION_NAME_HAND = "hand";

        public RummyAI(BaseGame game)
        {
            this.game = game;
        }

        public void ResetAI()
        {
        }

        public void SetDeck(List<IRegionObject> deck)
        {
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        public Dictionary<List<IRegionObject>, MeldType> GetCardsToPlay(CobraPlayer player, IRegion region)
        {
            // The hand is copied, so RummyUtil works on a separate list rather than the region's
            // own list.
            var hand = new List<IRegionObject>(game.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList());
            return RummyUtil.GetGroupsAndSequences(hand);
        }

        public bool DrawCardFromDiscardPile(CobraPlayer player, IRegionObject discardCard)
        {
            // Always false, so this AI always draws from the stock instead of the discard pile.
            return false;
        }

        public IRegionObject GetCardToDiscard(CobraPlayer player)
        {
            // Picks the element at index 0, so the hand must hold at least one card.
            return game.CGManager.GetRegion(player, REGION_NAME_HAND).GetRegionObjectList()[0];
        }

        /// <summary>
        /// The card a turn ends with is the discard.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            return GetCardToDiscard(player);
        }
    }
}
