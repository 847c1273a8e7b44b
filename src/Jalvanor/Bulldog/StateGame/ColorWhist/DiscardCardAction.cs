/*
 * Handles a card discard in the small misere phase. The base CardAction's Execute runs first, then
 * the discarding player is deactivated. It then returns a TableFullState over the small misere
 * discard pile that lists only the winning bid's start player.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class DiscardCardAction : CardAction
    {
        public DiscardCardAction() : base()
        {
        }
        
        public DiscardCardAction(Card card, CardRegion region) : base(card, region)
        {
            
        }
        
        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            // The base Execute runs before this action deactivates the player and moves on.
            base.Execute(currentState, player, sim);
            ColorWhistGame game = (ColorWhistGame)currentState.GameData;
            CardRegion discardPile = game.GetRegion(ColorWhistDefines.RegionIdDiscardSmallMisere);
            // The start player from the winning bid is the only player passed to TableFullState.
            List<GamePlayer> players = new List<GamePlayer> { game.Bids.GetStartPlayer() };
            // Only the player who just discarded is deactivated; any others stay active.
            game.DeactivatePlayer(player);
            ReturnState(new TableFullState(game, players, discardPile));
        }
        
        public override string ToString()
        {
            // A single card is shown by name, and larger discards are shown by card count.
            if (CardList.Count == 1)
                return string.Format("[DiscardCardAction: {0}, {1}]", CardList[0], ToRegion);
            return string.Format("[DiscardCardAction: {0}, {1}]", CardList.Count, ToRegion);
        }
    }
}
