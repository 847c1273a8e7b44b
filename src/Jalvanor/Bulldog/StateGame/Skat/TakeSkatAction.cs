using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Skat {

	/// <summary>
	/// This action determines whether the declarer will take the cards from the skat or not.
	/// </summary>
	public class TakeSkatAction : GameAction {

		// Indicates wether or not the declarer decided to take the skat.
		private bool takeSkat = true;

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public TakeSkatAction() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.StateGame.Skat.TakeSkatAction"/> class.
		/// </summary>
		/// <param name="takeSkat">If set to <c>true</c> the declarer will take the skat.</param>
		public TakeSkatAction(bool takeSkat) {
			this.takeSkat = takeSkat;
		}

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			((SkatGame) currentState.GameData).IsSkatGame = takeSkat;
			if(takeSkat) {
				ReturnState(new TakeSkatCardsState((SkatGame) currentState.GameData));
			} else {
				ReturnState(new ContractState((SkatGame) currentState.GameData));
			}
		}

		/// <inheritdoc cref="GameAction"/>
		public override int GetHashCode() {
			// Equals is not overridden here, so two actions differing only in takeSkat differ only
			// through this hash sum.
			return base.GetHashCode() + takeSkat.GetHashCode();
		}

		/// <inheritdoc cref="GameObject"/>
		public override CobraObject ToCobraObject() {
			CobraObject obj = base.ToCobraObject();
			obj.Put("takeSkat", takeSkat);
			return obj;
		}

		/// <inheritdoc cref="GameObject"/>
		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
			takeSkat = data.GetBool("takeSkat");
		}
		
		/// <summary>
		/// Gets a value indicating whether the declarer has taken the skat.
		/// </summary>
		/// <value><c>true</c> if the declarer decided to take the skat; otherwise, <c>false</c>.</value>
		public bool TakeSkat {
			get { return takeSkat; }
		}
	}
}
