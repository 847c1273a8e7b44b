using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Manager;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    /// <summary>
    /// Base class for actions which should take some time to execute.
    /// </summary>
    public abstract class TimedAction : GameAction
    {
		protected TimedAction() {}

        /// <summary>
        /// Wrapper for <see cref="CoroutineManager.StartCoroutine"/>.
        /// </summary>
        /// <param name="routine">The routine to run.</param>
        protected void StartCoroutine(IEnumerator routine, bool sim)
        {
            // The sim flag is handed to CoroutineManager unchanged; how it runs the routine in
            // simulation is decided there.
            CoroutineManager.StartCoroutine(routine, sim);
        }

        /// <summary>
        /// Creates a new UnityEngine.WaitForSeconds for the given time.
        /// </summary>
        protected WaitForSeconds WaitForSeconds(float t)
        {
            // Returns a fresh object for every yield.
            return new WaitForSeconds(t);
        }
    }
}
