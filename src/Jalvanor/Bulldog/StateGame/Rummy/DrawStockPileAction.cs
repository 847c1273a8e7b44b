using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Bulldog.StateGame.Romme;

namespace JalvaNor.Bulldog.StateGame.Rummy
{
	public class DrawStockPileAction : CardAction
	{
		
		/// <summary>
		/// Default constructor
		/// Use this constructor in testing scnearios.
		/// </summary>
		public DrawStockPileAction() { }

		public DrawStockPileAction(Card card, CardRegion region) : base(card, region) { }

		public override void Execute(GameState state, GamePlayer player, bool sim)
		{
			base.Execute(state, player, sim);

			RummyGame game = (RummyGame)state.GameData;

			CardRegion stockPile = game.GetRegion(RommeDefines.StockPileId);
			// Checked after the draw: an empty stock is refilled from the discard pile before the
			// next draw needs it.
			if (stockPile.CardCount == 0)
			{
				//if stock pile is empty, move the cards of the discard pile back to the stock pile
				CardRegion discardPile = game.GetRegion(RommeDefines.DiscardPileId);

				while (discardPile.Cards.Count > 0)
				{
					// Taking from the end moves the cards from top down, reversing their order
					// into the stock.
					discardPile.Cards.Last().Region = stockPile;
				}

				// The number of times the stock pile resetted
				game.StockResets += 1;
			}

			game.LastDrawnDiscardCard = null;

			ReturnState(new PlayCardState((RummyGame)state.GameData));

		}
	}
}
