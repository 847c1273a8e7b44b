using System.Linq;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class DrawStockPileAction: CardAction
    {
        public DrawStockPileAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public DrawStockPileAction(Card card, CardRegion region) : base(card, region)
        {

        }

        public override void Execute(GameState state, GamePlayer player, bool sim)
        {
            base.Execute(state, player, sim);

            RommeGame game = (RommeGame) state.GameData;
            CardRegion pile = game.GetRegion("stock-pile");
            // When the stock is empty, the whole discard pile becomes the new stock before the
            // play phase.
            if (pile.CardCount == 0)
            {
                // restore stock-pile by transferring all discard cards back to stock-pile
                CardRegion region = game.GetRegion("discard-pile");
                while (region.Cards.Count > 0)
                {
                    // do NOT use 'First' when enumerating through 'Cards',
                    // since 'Card.Region = p' will change the content of 'Cards'
                    region.Cards.Last().Region = pile;
                }

                // The stock is reshuffled fully, so the old discard order is not kept.
                pile.Shuffle(CardRegion.ShuffleType.FULL);
            }

            // A stock draw takes no discard card, so the record of the last taken discard is
            // cleared.
            game.LastDrawnDiscardCard = null;
            ReturnState(new PlayCardState(game));
        }
    }
}
