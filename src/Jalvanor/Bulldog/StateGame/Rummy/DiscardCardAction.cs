using System;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.StateGame.Romme;

namespace JalvaNor.Bulldog.StateGame.Rummy
{
	public class DiscardCardAction : CardAction
	{
		/// <summary>
		/// Default constructor
		/// Use this constructor in testing scnearios.
		/// </summary>
		public DiscardCardAction() { }

		public DiscardCardAction(Card card, CardRegion region) : base(card, region) { }
		public override bool Single
		{
			// Only a discard onto the discard pile counts as a single-card action.
			get { return ToRegion.Id == RommeDefines.DiscardPileId; }
		}

		public override void Execute(GameState currentState, GamePlayer player, bool sim)
		{
			base.Execute(currentState, player, sim);

			RummyGame game = (RummyGame)currentState.GameData;

			//The discarded cards are always known to each player.
			game.SetCardsAsKnown(CardList, true);


			//If no cards are left in hand, end the round
			if (game.GetRegion("hand", player).CardCount == 0)
			{
				game.DeactivateAllPlayers();
				ReturnState(new DelayedFinishedState(game, 1f));
			}
			else
			{
				//Go back to draw state for next player
				//Activate next player
				game.LastMeldPlayer = null;
				game.ActivatePlayer(game.GetNextPlayer(), true);
				ReturnState(new DrawCardState(game));
			}
		}

	}
}
