/*
 * Moves the chosen stock cards into the player's hand through the base CardAction. It then clears
 * every pending effect (take penalty, Mau player and prevent flag), runs CheckStock, and hands the
 * turn to the next player with a new PlayerState.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;

using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    public class TakeCardsAction : CardAction
    {
        public TakeCardsAction() : base() { }

        public TakeCardsAction(List<Card> cardList, CardRegion region) : base(cardList, region) { }

        public TakeCardsAction(Card card, CardRegion region) : base(card, region) { }

        public override void Execute(GameState currentState, GamePlayer player, bool sim) {

            base.Execute(currentState, player, sim); // executes the action itself

            MauMauGame game = (MauMauGame)currentState.GameData;
            // Taking cards ends any take-two or take-four chain, so the penalty count goes back to
            // zero and the state to NORMAL.
            game.CurrentState = MauMauGame.State.NORMAL;
            game.TakeCardCount = 0;
            game.MauMauPlayer = null;
            game.PreventMauMauPlayer = false;

            // CheckStock is called with 1 after the cards are taken and before the turn passes.
            game.CheckStock(1);

            game.ActivateNextPlayer();
            ReturnState(new PlayerState(game));
        }
    }
}
