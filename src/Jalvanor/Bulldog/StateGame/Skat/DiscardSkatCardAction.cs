using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Skat {

	/// <summary>
	/// This action performs the discarding of cards in the Skat game.
	/// </summary>
	public class DiscardSkatCardAction : CardAction {

		// Is this the second time the player discards a card.
		private bool discardOneMore;

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public DiscardSkatCardAction() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.StateGame.Skat.DiscardSkatCardAction"/> class.
		/// </summary>
		/// <param name="cards">The cards to discard.</param>
		/// <param name="region">The region to discard the cards.</param>
		/// <param name="discardOneMore">If set to <c>true</c> then the player has to discard another card.</param>
		public DiscardSkatCardAction(List<Card> cards, CardRegion region, bool discardOneMore)
			: base(cards, region) {
			// True for the first discard, so one more discard state follows; the second discard,
			// built with false, goes to the contract choice.
			this.discardOneMore = discardOneMore;
		}

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			base.Execute(currentState, player, sim);
			if (discardOneMore) {
				// Passing false makes the next discard the last one.
				ReturnState(new DiscardSkatCardsState((SkatGame) currentState.GameData, false));
			} else {
				ReturnState(new ContractState((SkatGame) currentState.GameData));
			}
		}

		/// <inheritdoc cref="GameObject"/>
		public override CobraObject ToCobraObject() {
			CobraObject obj = base.ToCobraObject();
			obj.Put("discardOneMore", discardOneMore);
			return obj;
		}

		/// <inheritdoc cref="GameObject"/>
		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
			discardOneMore = data.GetBool("discardOneMore");
		}
	} 
}
