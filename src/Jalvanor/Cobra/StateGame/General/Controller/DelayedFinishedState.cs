/*
 * A state that is not final and offers one DelayedFinishedAction carrying its delay. That action
 * waits the delay in seconds and then returns a FinishedState. The delay is saved and restored
 * with the state.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    /// <summary>
    /// FinishedState with a delay.
    /// </summary>
	public class DelayedFinishedState : GameState
	{
		public DelayedFinishedState() {}
        private CardGame game;
        private float delay;

        public DelayedFinishedState(CardGame game, float delay)
        {
            this.game = game;
            this.delay = delay;
        }

		public override CardGame GameData {
			get {
                return game;
			}
		}

		public override bool IsFinal {
			get {
				// False so that play continues into the action that performs the wait.
				return false;
			}
		}

		/** {@inheritDoc} */
		public override List<GameAction> GetPossibleActions (GamePlayer player)
		{
            return new List<GameAction>() { new DelayedFinishedAction(delay) };
		}
		
		/** {@inheritDoc} */
		public override CobraObject ToCobraObject ()
		{
            CobraObject result = base.ToCobraObject();
            result.Put("delay", (double)delay);
            return result;
		}
		
		/** {@inheritDoc} */
		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			base.FromCobraObject (data, game);
			this.game = game;
            // Unlike DelayedFinishedAction, this reads the delay without first checking that the
            // key exists.
            delay = data.GetFloat("delay");
		}
	}
}
