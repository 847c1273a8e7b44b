/*
 * Lays off one card from the hand onto an existing meld. The card is moved directly rather than
 * through base.Execute, then marked known. Play either ends the round on an empty hand or stays in
 * PlayCardState for the same player.
 */
using System.Linq;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;


namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class LayOffCardsAction : CardAction
    {
        public LayOffCardsAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public LayOffCardsAction(Card card, CardRegion region) : base(card, region)
        {

        }

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            // Only the first card is moved, and its position is left to the target region.
            // LayOffFrontCardsAction instead forces the card to index 0.
            CardList[0].Region = ToRegion;
            
            var game = (RommeGame)currentState.GameData;
            game.SetCardsAsKnown(CardList, true);

            if (game.GetRegion("hand", player).CardCount == 0)
            {
                game.DeactivateAllPlayers();
                ReturnState(new DelayedFinishedState(game, 1));
            }
            else
            {
                ReturnState(new PlayCardState(game));
            }
        }
        
    }
}
