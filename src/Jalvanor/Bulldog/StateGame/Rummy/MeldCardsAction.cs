using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Bulldog.StateGame.Romme;

namespace JalvaNor.Bulldog.StateGame.Rummy
{
	public class MeldCardsAction : CardAction
	{
		/// <summary>
		/// Default constructor
		/// Use this constructor in testing scnearios.
		/// </summary>
		public MeldCardsAction() { }

		public MeldCardsAction(List<Card> cardList, CardRegion region) : base(cardList, region) { }

		public override void Execute(GameState currentState, GamePlayer player, bool sim)
		{
			base.Execute(currentState, player, sim);

			RummyGame game = (RummyGame)currentState.GameData;

			// Records who melded this turn; a discard clears it.
			game.LastMeldPlayer = player;

			game.SetCardsAsKnown(CardList, true);

			// Merging is skipped in simulation, as with laying off.
			if (!sim)
			{
				game.TryMergeMelds();
			}


			//If no cards are left in hand, end the round
			if (game.GetRegion("hand", player).CardCount == 0)
			{
				game.DeactivateAllPlayers();
				ReturnState(new DelayedFinishedState(game, 1f));
			}
			else
			{
				//Continue playing the round
				ReturnState(new PlayCardState((RummyGame)currentState.GameData));
			}
		}
	}
}
