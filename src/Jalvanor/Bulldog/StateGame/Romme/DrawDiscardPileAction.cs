/*
 * Takes the top discard card into the player's hand, marks it known, records it as the last drawn
 * discard card, and moves on to the play phase.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class DrawDiscardPileAction : CardAction
    {
        public DrawDiscardPileAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public DrawDiscardPileAction(Card card, CardRegion region) : base(card, region)
        {

        }

        public override void Execute(GameState state, GamePlayer player, bool sim)
        {
            base.Execute(state, player, sim);

            RommeGame game = (RommeGame)state.GameData;
            game.SetCardsAsKnown(CardList, true);

            // Draws from the stock pile set this to null, so it is non-null only after a
            // discard-pile draw.
            game.LastDrawnDiscardCard = CardList[0];
            ReturnState(new PlayCardState((RommeGame)state.GameData));
        }
    }
}
