/*
 * A game action that applies a MauMau player's chosen suit, leaves a pending colour-change state,
 * passes the turn and returns a PlayerState. The chosen suit is serialised as an int under
 * "color".
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau {
	public class ChooseColorAction : GameAction {


		public ChooseColorAction () {
		}

		public ChooseColorAction (SUIT color) {
			Color = color;
		}

		/// <summary>
		/// Gets the color that the player chose.
		/// </summary>
		public SUIT Color { get; private set; }

		/// <summary>
		/// Executes this action.
		/// </summary>
		/// <param name="currentState">The current state.</param>
		/// <param name="player">The player.</param>
		public override void Execute (GameState currentState, GamePlayer player, bool sim) {
			// assuming currentState is PlayerState
			var gameData = (MauMauGame)currentState.GameData;
			gameData.SetColor(Color, true);
			// Only COLOR_CHANGE is reset. A TAKE_4_CARDS state set by DiscardCardAction stays in
			// place.
			if (gameData.CurrentState == MauMauGame.State.COLOR_CHANGE) {
				gameData.CurrentState = MauMauGame.State.NORMAL;
			}
			gameData.ActivateNextPlayer();
			ReturnState(new PlayerState(gameData));
		}

		/// <summary>
		/// The hash depends on Color alone.
		/// </summary>
		public override int GetHashCode () {
			return (int)Color*397;
		}

		public override CobraObject ToCobraObject () {
			var attrs = base.ToCobraObject();
			attrs.Put("color", (int)Color);
			return attrs;
		}

		public override void FromCobraObject (CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
			Color = (SUIT)data.GetInt("color");
		}
	}
}
