using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Skat {
	/// <summary>
	/// Skactor class for Skat game
	/// </summary>
	internal class SkatActor : MCTSStartActor	{

        /// <summary>
        /// Initializes a new instance of the <see cref="SkatActor"/> class.
        /// </summary>
        /// <param name="players"></param>
        /// <param name="ee"></param>
        public SkatActor(List<GamePlayer> players, double ee)
            : base(players, ee) {
	    }

        /// <summary>
        /// Gets the action result.
        /// </summary>
        /// <returns>The action result.</returns>
        public override GameAction GetActionResult() {
            GameAction result = base.GetActionResult();
            //If the AI used his pass, check if he should pass or not
            if (this.currentState is BidState && this.actor.Player.IsAI) {
                List<GameAction> possibleActions = this.currentState.GetPossibleActions(this.Player);
                double maxValue = 0;
                GameAction passAction = null;
                BidAction maxBid = null;
                foreach (GameAction action in possibleActions) {
                    if (!(action as BidAction).Pass) {
                        // Children are keyed by the action's hash, so every non-pass bid of the
                        // same kind lands on the same node; the last bid in the list wins.
                        MCTSNode child = this.root.Children[action.GetHashCode()];
                        // Average utility per simulation, scaled by the maximum reward; for
                        // example 30 over 50 simulations with a maximum of 120 gives 72.
                        maxValue = child.AverageUtility[this.Player] / child.Simulations * this.currentState.GameData.MaxReward(this.Player);
                        maxBid = (action as BidAction);
                    } else {
                        passAction = (action as BidAction);
                    }
                }
                Debug.Log(maxValue);

                // A bid is kept only if its expected reward is higher than its value; if no bid
                // action was listed maxBid is null and this throws.
                if (maxValue > maxBid.Value) {
                    return maxBid;
                }
                return passAction;
            }



            return result;
		}

        /// <summary>
        /// Overrides UCB1 to handle the bidding action for Skat
        /// </summary>
        /// <param name="player"></param>
        /// <param name="state"></param>
        /// <param name="possibleActions"></param>
        /// <param name="actionTodo"></param>
        /// <returns></returns>
		protected override MCTSNode UCB1 (GamePlayer player, GameState state, List<GameAction> possibleActions, out GameAction actionTodo) {
            actionTodo = null;
            MCTSNode child = null;
            // While bidding, the search never picks by UCB1: it goes down the last non-pass child
            // found and falls back to pass only when no bid child exists.
            if (state is BidState && this.actor.Player.IsAI) {
                GameAction pass = null;
                MCTSNode passChild = null;
                foreach (GameAction action in possibleActions) {
                    MCTSNode tempChild = this.currentNode.FindChild(action);

                    if (!(action as BidAction).Pass) {
                        actionTodo = action;
                        child = tempChild;
                    } else {
                        pass = action;
                        passChild = tempChild;
                    }
                }

                if (child != null) {
                    return child;
                } else {
                    actionTodo = pass;
                    return passChild;
                }
            } else {
                return base.UCB1(player, state, possibleActions, out actionTodo);
            }
		}
	}
}
