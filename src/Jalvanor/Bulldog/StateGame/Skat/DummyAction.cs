using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Skat {
	/// <summary>
	/// DUmmmmmy action
	/// </summary>
	public class DummyAction : GameAction {

		/// <summary>
		/// Default contructor
		/// </summary>
		/// <param name="type">type</param>
		public DummyAction (string type) {
            // Type is only stored; Execute does nothing, so running this action leaves the state
            // unchanged and returns no new state.
            Type = type;
		}


		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public string Type {
			get; private set;
		}

		/// <summary>
		/// Execute the specified currentState, player and sim.
		/// </summary>
		/// <param name="currentState">Current state.</param>
		/// <param name="player">Player.</param>
		/// <param name="sim">If set to <c>true</c> sim.</param>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
		}
	}
}
