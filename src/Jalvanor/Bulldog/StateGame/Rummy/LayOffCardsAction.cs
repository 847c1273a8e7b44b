using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Rummy
{
	public class LayOffCardsAction : CardAction
	{
		/// <summary>
		/// Default constructor
		/// Use this constructor in testing scnearios.
		/// </summary>
		public LayOffCardsAction() { }

		public LayOffCardsAction(Card card, CardRegion region) : base(card, region) { }

		public override void Execute(GameState currentState, GamePlayer player, bool sim)
		{
			base.Execute(currentState, player, sim);

			RummyGame game = (RummyGame)currentState.GameData;

			//If cards are layed-off, they need to be known by everyone in order to properly play the game.
			game.SetCardsAsKnown(CardList, true);

			// Melds are merged only in real play, not when the move is simulated.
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
