using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    /// <summary>
    /// FinishedAction with a delay.
    /// </summary>
	public class DelayedFinishedAction : TimedAction
	{
        private float delay;

        /// <summary>
        /// Generic no-args constructor.
        /// </summary>
        public DelayedFinishedAction() { }

        /// <summary>
        /// Creates a new DelayedFinishedAction with the specified delay.
        /// </summary>
        /// <param name="delay">The delay, in seconds, before the game state is set to the final state.</param>
		public DelayedFinishedAction(float delay) {
            this.delay = delay;
        }
		
		/** {@inheritDoc} */
		public override void Execute (GameState currentState, GamePlayer player, bool sim){
			StartCoroutine(ExecuteCoroutine(currentState.GameData), sim);
		}

        private IEnumerator ExecuteCoroutine(CardGame game) {
            // The wait runs before ReturnState, so the game stays in the current state for delay
            // seconds.
            yield return new UnityEngine.WaitForSeconds(delay);
            ReturnState(new FinishedState(game));
        }

        /** {@inheritDoc} */
        public override CobraObject ToCobraObject ()
        {
            CobraObject result = base.ToCobraObject();
            // Stored as double, the numeric form used for floats elsewhere in these objects, and
            // read back with GetFloat.
            result.Put("delay", (double)delay);
            return result;
        }
		
		/** {@inheritDoc} */
		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			// A missing key keeps the delay from the constructor, which is 0 for the no-args
			// constructor.
			if(data.ContainsKey("delay"))
				delay = data.GetFloat("delay");
		}

        /** {@inheritDoc} */
        public override JSONObject ToJSONObject(CardGame game)
        {
            JSONObject result = base.ToJSONObject(game);
            result.AddField("delay", delay);
            return result;
        }
	}
}
