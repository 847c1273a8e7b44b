using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Skat {

	/// <summary>
	/// Handles the taking cards action in Skat.
	/// </summary>
	public class TakeSkatCardsAction : CardAction {

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public TakeSkatCardsAction() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.StateGame.Skat.TakeSkatCardsAction"/> class.
		/// </summary>
		/// <param name="cards">The cards to take from the skat.</param>
		/// <param name="region">The region to take the cards from.</param>
		public TakeSkatCardsAction(List<Card> cards, CardRegion region) : base(cards, region) {}

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			base.Execute(currentState, player, sim);
			// Passing true starts the discard step in which one more card must follow, so taking
			// the skat always leads to two discards.
			ReturnState(new DiscardSkatCardsState((SkatGame) currentState.GameData, true));
		}
	}
}
