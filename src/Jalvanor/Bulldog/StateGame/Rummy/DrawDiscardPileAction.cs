using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Rummy
{
	public class DrawDiscardPileAction : CardAction
	{
		/// <summary>
		/// Default constructor
		/// Use this constructor in testing scnearios.
		/// </summary>
		public DrawDiscardPileAction() { }

		public DrawDiscardPileAction(Card card, CardRegion region) : base(card, region) { }

		public override void Execute(GameState state, GamePlayer player, bool sim)
		{
			base.Execute(state, player, sim);

			RummyGame game = (RummyGame)state.GameData;

			//if player needs to draw from the discard pile, the cards from discard pile are known to everyone
			game.SetCardsAsKnown(CardList, true);

			// Kept so later steps know which card came from the discard pile this turn; a stock
			// draw clears it.
			game.LastDrawnDiscardCard = CardList[0];

			ReturnState(new PlayCardState((RummyGame)state.GameData));

		}
	}
}
