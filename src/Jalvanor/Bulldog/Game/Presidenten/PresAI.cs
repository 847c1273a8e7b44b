/*
 * Chooses cards for an AI player in a Presidenten game. The constructor sizes an AiFlow from the
 * room's player count and the card count of the shared "deck" region, so both must be set up
 * before the AI is built. When asked for cards, it reads the player's "hand" region and the shared
 * "table" region from the game manager and passes both, with the room data, to that AiFlow, which
 * makes the choice.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using System.Linq;
using JalvaNor.Bulldog.Game.Presidenten.Utils;
using JalvaNor.Bulldog.Game.Presidenten.AI;

namespace JalvaNor.Bulldog.Game.Presidenten
{
    /// <summary>
    ///  A basic AI, executing the rules like the player.
    /// </summary>
    public class PresAI : IAIBehaviour
    {
        protected PresidentenGame game;
        private AiFlow _flowManager;

        public PresAI(PresidentenGame game)
        {
            this.game = game;
            // Both counts are read once, here: if players join or leave, or the deck changes size
            // later, this flow keeps the old numbers.
            _flowManager = new AiFlow(AiFlow.AiBehaviour.Defensive, game.CGManager.Room.Players.Count, game.CGManager.GetRegion("deck").GetRegionObjectList().Count);
        }

        private List<PlayerAIData> _players = new List<PlayerAIData>();	// Other player data
        private List<IRegionObject> _deck = new List<IRegionObject>();
        private List<IRegionObject> _playedCards = new List<IRegionObject>();   // cards played by other players

        public void ResetAI()
        {
            // Only the tracked lists are cleared; the AiFlow built in the constructor is kept.
            _players.Clear();
            _deck.Clear();
            _playedCards.Clear();
        }

        public void SetDeck(List<IRegionObject> d)
        {
            // Copies the list, so later adds or removes on the caller's list don't change _deck,
            // though both still hold the same card objects.
            _deck = new List<IRegionObject>(d);
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        { }

        #region AI Play card

        /// <summary>Tell AI to play a card.</summary>
        /// <param name="player">Player.</param>
        /// <param name="region">Region.</param>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            return null;
        }

        public virtual List<IRegionObject> GetCardsToPlayForPlayer(CobraPlayer player, List<IRegionObject> tableCards, RoomData roomData)
        {
            List<IRegionObject> ownerHand = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
            List<IRegionObject> tableDeck = game.CGManager.GetRegion("table").GetRegionObjectList();
            return _flowManager.GetCardsToPlay(game.CCGManager, ownerHand, tableDeck, roomData);
        }
        #endregion
    }
}
