using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using Classic = JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Skat {

	/// <summary>
	/// Used to perform the chosen contract in the Skat game.
	/// </summary>
	public class ChooseContractAction : GameAction {

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public ChooseContractAction() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.StateGame.Skat.ChooseContractAction"/> class.
		/// </summary>
		/// <param name="contract">The contract to perform.</param>
		public ChooseContractAction(SkatContract contract) {
			Contract = contract;
		}

		/// <summary>
		/// Gets the contract sent by this action.
		/// </summary>
		/// <value>The contract.</value>
		public SkatContract Contract { get; private set; }

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			SkatGame game = currentState.GameData as SkatGame;
			game.Contract = Contract;
			
			// Announcements come before contract-set is dispatched; with no announcement the
			// contract is dispatched now and Forehand leads the first trick.
			if (game.CanAnnounce) {
				ReturnState(new AnnounceState(game));
			} else {
				game.DispatchContractSet();
				game.ActivatePlayer(game.Forehand, true);
				ReturnState(new PlayCardState(game));
			}
		}

		/// <inheritdoc cref="GameAction"/>
		public override bool Equals(GameAction other) {
			ChooseContractAction chooseContractAction = other as ChooseContractAction;
			if (chooseContractAction == null) {
				return false;
			}

			// A null Contract on this action throws here, while GetHashCode does allow a null
			// Contract.
			return Contract.Equals(chooseContractAction.Contract);
		}

		/// <inheritdoc cref="GameAction"/>
		public override int GetHashCode() {
			if (Contract == null) {
				return base.GetHashCode();
			}
			// Multiply binds tighter than xor, so this is (base * 397) ^ contract hash.
			return base.GetHashCode() * 397 ^ Contract.GetHashCode();
		}

		/// <inheritdoc cref="GameObject"/>
		public override CobraObject ToCobraObject() {
			CobraObject obj = base.ToCobraObject();
			if (Contract != null) {
				obj.Put("contract", Contract.ToCobraObject());
			}
			return obj;
		}

		/// <inheritdoc cref="GameObject"/>
		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
			// When no contract was saved, the action still gets a contract with no suit, so
			// Contract is never null after loading.
			Contract = new SkatContract(Classic.SUIT.NONE);
			if (data.ContainsKey("contract")) {
				Contract.FromCobraObject(data.GetObject("contract"));
			}
		}

		/// <inheritdoc cref="Object"/>
		public override string ToString() {
			return string.Format("[ChooseContractAction: Contract={0}]", Contract);
		}
	}
}
