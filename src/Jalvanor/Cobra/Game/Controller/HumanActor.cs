/*
 * Lets a human pick an action through an IHumanInteraction panel. GetAction fetches the possible
 * actions from the state and shows them on the panel. The panel's OnActionSelected is wired to
 * ReturnAction until CancelGetAction unhooks it and hides the panel.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Cobra.Game.Controller{
	public class HumanActor : LinkedActor {
		
		IHumanInteraction iaPanel;
		GamePlayer player;
		
		public HumanActor(GamePlayer player, GameActor actor, IHumanInteraction hi) : base(actor, false){
			this.player = player;
			iaPanel = hi;
			iaPanel.Hide();
		}
		
		public override GamePlayer Player {
			get {
				return player;
			}
		}
		
		public override void GetAction(GameState state) {
			CancelGetAction();
			base.GetAction(state);
			List<GameAction> possibleActions = state.GetPossibleActions(Player);
			VisualizeActions(state, possibleActions); 
		}
		
		protected virtual void VisualizeActions(GameState state, List<GameAction> actions) {
			// Removing before adding keeps ReturnAction subscribed at most once across repeated
			// turns.
			iaPanel.OnActionSelected -= (ReturnAction);
			iaPanel.OnActionSelected += (ReturnAction);
			iaPanel.Show(state, Player, actions.ToArray());
		}
		
		public override void CancelGetAction() {
			iaPanel.OnActionSelected -= (ReturnAction);
			iaPanel.Hide();
			base.CancelGetAction();
		}
	}
}
