/*
 * Lists the same seven contract choices for every player, whoever asks: one suit contract per
 * suit, and three contracts built from the boolean constructor with exactly one flag set. Like the
 * other Skat states, it keeps only the SkatGame reference, which FromCobraObject restores from
 * saved data.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class ContractState : GameState
	{
		private SkatGame game;
		
		public ContractState() : base() {
			this.game = null;
		}
		
		public ContractState(SkatGame game) : base() {
			this.game = game;
		}
		
		public override CardGame GameData { 
			get { return game; }
		}
		
		#region implemented abstract members of GameState
		
		public override List<GameAction> GetPossibleActions(GamePlayer p) {
			List<GameAction> ret = new List<GameAction>();
			ret.Add(new ChooseContractAction(new SkatContract(SUIT.DIAMONDS)));
			ret.Add(new ChooseContractAction(new SkatContract(SUIT.HEARTS)));
			ret.Add(new ChooseContractAction(new SkatContract(SUIT.SPADES)));
			ret.Add(new ChooseContractAction(new SkatContract(SUIT.CLUBS)));
			// These three differ only in which constructor flag is true; the suit contracts above
			// are built from the suit alone, and nothing here filters by hand or bid.
			ret.Add(new ChooseContractAction(new SkatContract(true, false, false)));
			ret.Add(new ChooseContractAction(new SkatContract(false, true, false)));
			ret.Add(new ChooseContractAction(new SkatContract(false, false, true)));
			return ret;
		}

		#endregion
		
		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = (SkatGame)game;
		}
	}
}
